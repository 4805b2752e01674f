// Stand-in of Unity's UI Toolkit (UnityEngine.UIElements): events, callbacks and their dispatch
// (trickle-down from the root to the target, then bubble-up back to the root), pointer capture.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
	public enum TrickleDown { NoTrickleDown, TrickleDown }
	public enum PropagationPhase { None, TrickleDown, AtTarget, DefaultActionAtTarget, BubbleUp, DefaultAction }
	public enum MouseButton { LeftMouse, RightMouse, MiddleMouse }

	public delegate void EventCallback<in TEventType>(TEventType evt);
	public delegate void EventCallback<in TEventType, in TCallbackArgs>(TEventType evt, TCallbackArgs userArgs);

	public interface IEventHandler
	{
		void SendEvent(EventBase e);
		void HandleEvent(EventBase evt);
	}

	public abstract class EventBase : IDisposable
	{
		public IEventHandler target { get; set; }
		public IEventHandler currentTarget { get; internal set; }
		public PropagationPhase propagationPhase { get; internal set; }
		public bool bubbles { get; protected set; } = true;
		public bool tricklesDown { get; protected set; } = true;
		public long timestamp { get; } = (long)(Time.realtimeSinceStartup * 1000);
		public bool isPropagationStopped { get; private set; }
		public bool isImmediatePropagationStopped { get; private set; }
		public bool isDefaultPrevented { get; private set; }

		public void StopPropagation() { isPropagationStopped = true; }
		public void StopImmediatePropagation() { isPropagationStopped = true; isImmediatePropagationStopped = true; }
		public void PreventDefault() { isDefaultPrevented = true; }
		public virtual void Dispose() { }
	}

	public abstract class EventBase<T> : EventBase where T : EventBase<T>, new()
	{
		/// <summary>
		/// Each call makes a new event, unlike Unity, which takes events from a pool and returns
		/// them to it on Dispose; here Dispose does nothing, so disposing or keeping an event has
		/// no effect on later GetPooled calls.
		/// </summary>
		public static T GetPooled() => new T();
	}

	#region Pointer and mouse events

	public static class PointerId
	{
		public const int mousePointerId = 0;
	}

	public interface IPointerEvent
	{
		int pointerId { get; }
		int button { get; }
		Vector3 position { get; }
		EventModifiers modifiers { get; }
		int clickCount { get; }
	}

	public interface IMouseEvent
	{
		int button { get; }
		EventModifiers modifiers { get; }
		int clickCount { get; }
	}

	/// <summary>What pointer and mouse events carry; positions are in panel coordinates, localPosition in the current target's.</summary>
	public abstract class PointerOrMouseEventBase<T> : EventBase<T> where T : PointerOrMouseEventBase<T>, new()
	{
		public int pointerId { get; set; }
		public string pointerType { get; set; } = "mouse";
		public int button { get; set; }
		public int clickCount { get; set; }
		public Vector3 position { get; set; }
		public Vector3 deltaPosition { get; set; }
		public Vector3 delta { get; set; }
		public EventModifiers modifiers { get; set; }
		public Vector3 localPosition => currentTarget is VisualElement element ? (Vector3)element.WorldToLocal(position) : position;
		public Vector2 mousePosition => position;
		public bool shiftKey => (modifiers & EventModifiers.Shift) != 0;
		public bool ctrlKey => (modifiers & EventModifiers.Control) != 0;
		public bool actionKey => (modifiers & (EventModifiers.Control | EventModifiers.Command)) != 0;

		public static T GetPooled(int pointerId, int button, Vector2 position, EventModifiers modifiers = EventModifiers.None, int clickCount = 1)
		{
			T evt = GetPooled();
			evt.pointerId = pointerId;
			evt.button = button;
			evt.position = position;
			evt.modifiers = modifiers;
			evt.clickCount = clickCount;
			return evt;
		}
	}

	public abstract class PointerEventBase<T> : PointerOrMouseEventBase<T>, IPointerEvent where T : PointerEventBase<T>, new() { }
	public abstract class MouseEventBase<T> : PointerOrMouseEventBase<T>, IMouseEvent where T : MouseEventBase<T>, new() { }

	public sealed class PointerDownEvent : PointerEventBase<PointerDownEvent> { }
	public sealed class PointerMoveEvent : PointerEventBase<PointerMoveEvent> { }
	public sealed class PointerUpEvent : PointerEventBase<PointerUpEvent> { }
	public sealed class PointerEnterEvent : PointerEventBase<PointerEnterEvent> { public PointerEnterEvent() { bubbles = false; } }
	public sealed class PointerLeaveEvent : PointerEventBase<PointerLeaveEvent> { public PointerLeaveEvent() { bubbles = false; } }
	public sealed class ClickEvent : PointerEventBase<ClickEvent> { }
	public sealed class MouseDownEvent : MouseEventBase<MouseDownEvent> { }
	public sealed class MouseUpEvent : MouseEventBase<MouseUpEvent> { }
	public sealed class WheelEvent : MouseEventBase<WheelEvent> { }

	public sealed class PointerCaptureOutEvent : EventBase<PointerCaptureOutEvent>
	{
		public IEventHandler relatedTarget { get; internal set; }
		public int pointerId { get; internal set; }
	}

	/// <summary>Sent by a TextElement when the pointer is over a &lt;link&gt; in its text (never here: no text layout to hit).</summary>
	public abstract class PointerLinkTagEventBase<T> : PointerEventBase<T> where T : PointerLinkTagEventBase<T>, new()
	{
		public string linkID { get; set; }
		public string linkText { get; set; }
	}
	public sealed class PointerOverLinkTagEvent : PointerLinkTagEventBase<PointerOverLinkTagEvent> { }
	public sealed class PointerOutLinkTagEvent : PointerLinkTagEventBase<PointerOutLinkTagEvent> { }
	public sealed class PointerUpLinkTagEvent : PointerLinkTagEventBase<PointerUpLinkTagEvent> { }

	#endregion

	#region Keyboard, value, focus and panel events

	public abstract class KeyboardEventBase<T> : EventBase<T> where T : KeyboardEventBase<T>, new()
	{
		public KeyCode keyCode { get; set; }
		public char character { get; set; }
		public EventModifiers modifiers { get; set; }
		public bool shiftKey => (modifiers & EventModifiers.Shift) != 0;
		public bool ctrlKey => (modifiers & EventModifiers.Control) != 0;

		public static T GetPooled(char character, KeyCode keyCode, EventModifiers modifiers)
		{
			T evt = GetPooled();
			evt.character = character;
			evt.keyCode = keyCode;
			evt.modifiers = modifiers;
			return evt;
		}
	}
	public sealed class KeyDownEvent : KeyboardEventBase<KeyDownEvent> { }
	public sealed class KeyUpEvent : KeyboardEventBase<KeyUpEvent> { }

	public sealed class ChangeEvent<T> : EventBase<ChangeEvent<T>>
	{
		public T previousValue { get; private set; }
		public T newValue { get; private set; }

		public static ChangeEvent<T> GetPooled(T previousValue, T newValue)
		{
			ChangeEvent<T> evt = GetPooled();
			evt.previousValue = previousValue;
			evt.newValue = newValue;
			return evt;
		}
	}

	public abstract class FocusEventBase<T> : EventBase<T> where T : FocusEventBase<T>, new()
	{
		public Focusable relatedTarget { get; internal set; }
	}
	public sealed class FocusOutEvent : FocusEventBase<FocusOutEvent> { }
	public sealed class FocusInEvent : FocusEventBase<FocusInEvent> { }
	public sealed class BlurEvent : FocusEventBase<BlurEvent> { public BlurEvent() { bubbles = false; } }
	public sealed class FocusEvent : FocusEventBase<FocusEvent> { public FocusEvent() { bubbles = false; } }

	public sealed class GeometryChangedEvent : EventBase<GeometryChangedEvent>
	{
		public GeometryChangedEvent() { bubbles = false; tricklesDown = false; }
		public Rect oldRect { get; internal set; }
		public Rect newRect { get; internal set; }
	}

	public sealed class AttachToPanelEvent : EventBase<AttachToPanelEvent>
	{
		public AttachToPanelEvent() { bubbles = false; tricklesDown = false; }
		public IPanel destinationPanel { get; internal set; }
	}

	public sealed class DetachFromPanelEvent : EventBase<DetachFromPanelEvent>
	{
		public DetachFromPanelEvent() { bubbles = false; tricklesDown = false; }
		public IPanel originPanel { get; internal set; }
	}

	#endregion

	/// <summary>Keeps an element's callbacks and sends events along the element's parents.</summary>
	public abstract class CallbackEventHandler : IEventHandler
	{
		sealed class Registration
		{
			public Type EventType;
			public Delegate Callback;
			public object UserArgs;
			public TrickleDown Phase;
			public Action<EventBase> Invoke;
		}

		List<Registration> m_Callbacks;

		public void RegisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where TEventType : EventBase<TEventType>, new()
		{
			if (Find(typeof(TEventType), callback, useTrickleDown) == null)
				AddRegistration(new Registration { EventType = typeof(TEventType), Callback = callback, Phase = useTrickleDown, Invoke = e => callback((TEventType)e) });
		}

		public void RegisterCallback<TEventType, TUserArgsType>(EventCallback<TEventType, TUserArgsType> callback, TUserArgsType userArgs, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where TEventType : EventBase<TEventType>, new()
		{
			Registration registration = Find(typeof(TEventType), callback, useTrickleDown);
			if (registration != null)
				m_Callbacks.Remove(registration);
			AddRegistration(new Registration { EventType = typeof(TEventType), Callback = callback, UserArgs = userArgs, Phase = useTrickleDown, Invoke = e => callback((TEventType)e, userArgs) });
		}

		public void UnregisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where TEventType : EventBase<TEventType>, new()
		{
			m_Callbacks?.Remove(Find(typeof(TEventType), callback, useTrickleDown));
		}

		public void UnregisterCallback<TEventType, TUserArgsType>(EventCallback<TEventType, TUserArgsType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where TEventType : EventBase<TEventType>, new()
		{
			m_Callbacks?.Remove(Find(typeof(TEventType), callback, useTrickleDown));
		}

		void AddRegistration(Registration registration)
		{
			(m_Callbacks ??= new List<Registration>()).Add(registration);
			OnCallbackRegistered(registration.EventType);
		}

		internal virtual void OnCallbackRegistered(Type eventType) { }

		Registration Find(Type eventType, Delegate callback, TrickleDown phase)
		{
			if (m_Callbacks != null)
				foreach (Registration registration in m_Callbacks)
					if (registration.EventType == eventType && registration.Phase == phase && registration.Callback.Equals(callback))
						return registration;
			return null;
		}

		internal bool HasCallbacks(Type eventType) => m_Callbacks != null && m_Callbacks.Exists(r => r.EventType == eventType);

		/// <summary>Calls this handler's callbacks for the event in its current phase.</summary>
		public virtual void HandleEvent(EventBase evt)
		{
			if (m_Callbacks == null || evt.isImmediatePropagationStopped)
				return;
			Type type = evt.GetType();
			foreach (Registration registration in m_Callbacks.ToArray())
			{
				if (registration.EventType != type || !m_Callbacks.Contains(registration))
					continue;
				bool trickle = registration.Phase == TrickleDown.TrickleDown;
				if (evt.propagationPhase == PropagationPhase.TrickleDown && !trickle || evt.propagationPhase == PropagationPhase.BubbleUp && trickle)
					continue;
				try
				{
					registration.Invoke(evt);
				}
				catch (Exception exception)
				{
					Debug.LogException(exception);
				}
				if (evt.isImmediatePropagationStopped)
					break;
			}
		}

		/// <summary>The control's own response to an event that reached it (unless a callback prevented it).</summary>
		protected virtual void ExecuteDefaultAction(EventBase evt) { }

		internal abstract CallbackEventHandler ParentHandler { get; }

		/// <summary>Dispatches at once: trickle-down from the root, the target, bubble-up to the root, then the default action.</summary>
		public void SendEvent(EventBase e)
		{
			// The whole dispatch, default action included, has finished when this method returns,
			// unlike Unity, which queues an event sent this way and dispatches it later in the
			// panel's update; a caller reading the event right after SendEvent sees its final
			// state only in this stub.
			CallbackEventHandler target = this;
			if (e is IPointerEvent pointer && e is not PointerEnterEvent && e is not PointerLeaveEvent && PointerCaptureHelper.GetCapturingElement(pointer.pointerId) is CallbackEventHandler capturing)
				target = capturing;
			e.target = target;
			List<CallbackEventHandler> path = new List<CallbackEventHandler>();
			for (CallbackEventHandler ancestor = target.ParentHandler; ancestor != null; ancestor = ancestor.ParentHandler)
				path.Add(ancestor);
			if (e.tricklesDown)
			{
				e.propagationPhase = PropagationPhase.TrickleDown;
				for (int i = path.Count - 1; i >= 0 && !e.isPropagationStopped; i--)
				{
					e.currentTarget = path[i];
					path[i].HandleEvent(e);
				}
			}
			if (!e.isPropagationStopped)
			{
				e.propagationPhase = PropagationPhase.AtTarget;
				e.currentTarget = target;
				target.HandleEvent(e);
			}
			if (e.bubbles)
			{
				e.propagationPhase = PropagationPhase.BubbleUp;
				for (int i = 0; i < path.Count && !e.isPropagationStopped; i++)
				{
					e.currentTarget = path[i];
					path[i].HandleEvent(e);
				}
			}
			if (!e.isDefaultPrevented)
			{
				e.propagationPhase = PropagationPhase.DefaultAction;
				e.currentTarget = target;
				target.ExecuteDefaultAction(e);
			}
			e.propagationPhase = PropagationPhase.None;
		}
	}

	/// <summary>Which element holds each pointer (and so gets its events), as the panel keeps it.</summary>
	public static class PointerCaptureHelper
	{
		static readonly Dictionary<int, IEventHandler> s_Captures = new Dictionary<int, IEventHandler>();

		internal static IEventHandler GetCapturingElement(int pointerId)
		{
			s_Captures.TryGetValue(pointerId, out IEventHandler handler);
			if (handler is VisualElement element && element.panel == null)
			{
				s_Captures.Remove(pointerId);
				return null;
			}
			return handler;
		}

		public static bool HasPointerCapture(this IEventHandler handler, int pointerId) => GetCapturingElement(pointerId) == handler;

		public static void CapturePointer(this IEventHandler handler, int pointerId)
		{
			IEventHandler old = GetCapturingElement(pointerId);
			if (old == handler)
				return;
			if (old != null)
				ReleasePointer(old, pointerId);
			// Taking the pointer sends no event to the new holder here, whereas Unity sends it a
			// PointerCaptureEvent; only the element that loses the pointer gets an event, through
			// ReleasePointer.
			s_Captures[pointerId] = handler;
		}

		public static void ReleasePointer(this IEventHandler handler, int pointerId)
		{
			if (GetCapturingElement(pointerId) != handler)
				return;
			s_Captures.Remove(pointerId);
			PointerCaptureOutEvent evt = PointerCaptureOutEvent.GetPooled();
			evt.pointerId = pointerId;
			handler.SendEvent(evt);
		}
	}

	/// <summary>Mouse capture: the capture of the mouse pointer.</summary>
	public static class MouseCaptureController
	{
		public static void ReleaseMouse(this IEventHandler handler) => handler.ReleasePointer(PointerId.mousePointerId);
	}
}

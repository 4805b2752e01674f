// Stand-in of Unity's UI Toolkit (UnityEngine.UIElements): manipulators (callbacks registered on a
// target as one unit) and Clickable, which turns a pointer press and release into a click.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
	public interface IManipulator
	{
		VisualElement target { get; set; }
	}

	public abstract class Manipulator : IManipulator
	{
		VisualElement m_Target;

		protected abstract void RegisterCallbacksOnTarget();
		protected abstract void UnregisterCallbacksFromTarget();

		public VisualElement target
		{
			get => m_Target;
			set
			{
				if (m_Target != null)
					UnregisterCallbacksFromTarget();
				m_Target = value;
				if (m_Target != null)
					RegisterCallbacksOnTarget();
			}
		}
	}

	/// <summary>The button, modifiers and click count that start a manipulation.</summary>
	public struct ManipulatorActivationFilter
	{
		public MouseButton button;
		public EventModifiers modifiers;
		public int clickCount;

		public bool Matches(IMouseEvent e) => e != null && Matches(e.button, e.modifiers, e.clickCount);
		public bool Matches(IPointerEvent e) => e != null && Matches(e.button, e.modifiers, e.clickCount);

		bool Matches(int eventButton, EventModifiers eventModifiers, int eventClickCount)
		{
			const EventModifiers checkedModifiers = EventModifiers.Alt | EventModifiers.Control | EventModifiers.Shift | EventModifiers.Command;
			return eventButton == (int)button && (eventModifiers & checkedModifiers) == (modifiers & checkedModifiers)
				&& (clickCount == 0 || eventClickCount >= clickCount);
		}
	}

	public abstract class MouseManipulator : Manipulator
	{
		ManipulatorActivationFilter m_CurrentActivator;

		public List<ManipulatorActivationFilter> activators { get; } = new List<ManipulatorActivationFilter>();

		protected bool CanStartManipulation(IMouseEvent e)
		{
			foreach (ManipulatorActivationFilter activator in activators)
			{
				if (activator.Matches(e))
				{
					m_CurrentActivator = activator;
					return true;
				}
			}
			return false;
		}

		protected bool CanStopManipulation(IMouseEvent e) => e != null && e.button == (int)m_CurrentActivator.button;

		protected bool CanStartManipulation(IPointerEvent e)
		{
			foreach (ManipulatorActivationFilter activator in activators)
			{
				if (activator.Matches(e))
				{
					m_CurrentActivator = activator;
					return true;
				}
			}
			return false;
		}

		protected bool CanStopManipulation(IPointerEvent e) => e != null && e.button == (int)m_CurrentActivator.button;
	}

	public abstract class PointerManipulator : MouseManipulator { }

	/// <summary>Calls clicked when the target is pressed and released with the left button (the release is taken
	/// as inside the target unless the player moved the pointer onto another element: there is no layout to test it against).</summary>
	public class Clickable : PointerManipulator
	{
		bool m_Active;

		public event Action clicked;
		public event Action<EventBase> clickedWithEventInfo;

		public Clickable(Action handler)
		{
			clicked = handler;
			activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse });
		}

		public Clickable(Action<EventBase> handler)
		{
			clickedWithEventInfo = handler;
			activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse });
		}

		public bool active => m_Active;

		/// <summary>
		/// Only pointer down and up are registered in this stub, unlike Unity's Clickable, which
		/// also handles pointer moves and cancels, so here a press that is cancelled keeps active
		/// true until the next matching release.
		/// </summary>
		protected override void RegisterCallbacksOnTarget()
		{
			target.RegisterCallback<PointerDownEvent>(OnPointerDown);
			target.RegisterCallback<PointerUpEvent>(OnPointerUp);
		}

		protected override void UnregisterCallbacksFromTarget()
		{
			target.UnregisterCallback<PointerDownEvent>(OnPointerDown);
			target.UnregisterCallback<PointerUpEvent>(OnPointerUp);
		}

		void OnPointerDown(PointerDownEvent evt)
		{
			if (!CanStartManipulation(evt) || !target.enabledInHierarchy)
				return;
			m_Active = true;
			target.CapturePointer(evt.pointerId);
			evt.StopPropagation();
		}

		void OnPointerUp(PointerUpEvent evt)
		{
			if (!m_Active || !CanStopManipulation(evt))
				return;
			m_Active = false;
			target.ReleasePointer(evt.pointerId);
			if (target.enabledInHierarchy && !PlayerUICommands.PointerMovedOff(target, evt.position))
				Invoke(evt);
			evt.StopPropagation();
		}

		protected void Invoke(EventBase evt)
		{
			clicked?.Invoke();
			clickedWithEventInfo?.Invoke(evt);
		}
	}
}

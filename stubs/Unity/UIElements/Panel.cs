// Stand-in of Unity's UI Toolkit (UnityEngine.UIElements): panels, queries and the scheduler.
// The player runs PlayerUICommands.Update() once a frame: it runs the scheduled items and sends the
// geometry events of elements that were attached or whose geometry changed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
	public interface IPanel
	{
		VisualElement visualTree { get; }
		FocusController focusController { get; }
		VisualElement Pick(Vector2 point);
		VisualElement PickAll(Vector2 point, List<VisualElement> picked);
	}

	/// <summary>The panel of one PanelSettings: a root element that holds the documents' trees.</summary>
	internal sealed class Panel : IPanel
	{
		internal static readonly HashSet<VisualElement> PendingGeometry = new HashSet<VisualElement>();
		internal static readonly HashSet<VisualElement> GeometryWatchers = new HashSet<VisualElement>();
		static readonly Dictionary<VisualElement, Rect> s_LastGeometry = new Dictionary<VisualElement, Rect>();

		public Panel()
		{
			visualTree = new VisualElement { name = "panel-root" };
			visualTree.SetPanel(this);
		}

		public VisualElement visualTree { get; }
		public FocusController focusController { get; } = new FocusController();

		/// <summary>
		/// Unlike Unity, which always hit-tests by layout, this stub first returns the element the
		/// player last moved the pointer onto, when the point equals the pointer's position and
		/// that element is in this panel. Only otherwise does it fall back to testing each
		/// element's worldBound.
		/// </summary>
		public VisualElement Pick(Vector2 point)
		{
			VisualElement pointed = PlayerUICommands.PointedElement(point);
			if (pointed?.panel == this)
				return pointed;
			List<VisualElement> picked = new List<VisualElement>();
			return PickAll(point, picked);
		}

		/// <summary>Collects the shown, pickable elements under the point, the top-most first.</summary>
		public VisualElement PickAll(Vector2 point, List<VisualElement> picked)
		{
			picked?.Clear();
			List<VisualElement> hits = new List<VisualElement>();
			Collect(visualTree, point, hits);
			hits.Reverse();
			picked?.AddRange(hits);
			return hits.FirstOrDefault();
		}

		static void Collect(VisualElement element, Vector2 point, List<VisualElement> hits)
		{
			if (element.style.display.value == DisplayStyle.None)
				return;
			if (element.pickingMode == PickingMode.Position && element.visible && element.worldBound.Contains(point))
				hits.Add(element);
			foreach (VisualElement child in element.hierarchy.Children())
				Collect(child, point, hits);
		}

		/// <summary>Sends GeometryChangedEvent to the watching elements that were laid out anew (attached, or moved or resized).</summary>
		internal static void UpdateGeometry()
		{
			foreach (VisualElement element in GeometryWatchers.ToArray())
			{
				if (element.panel == null || !element.HasCallbacks(typeof(GeometryChangedEvent)))
				{
					s_LastGeometry.Remove(element);
					if (!element.HasCallbacks(typeof(GeometryChangedEvent)))
						GeometryWatchers.Remove(element);
					continue;
				}
				Rect rect = element.layout;
				bool known = s_LastGeometry.TryGetValue(element, out Rect old);
				if (known && !PendingGeometry.Contains(element) && old.Equals(rect))
					continue;
				s_LastGeometry[element] = rect;
				element.SendEvent(new GeometryChangedEvent { oldRect = known ? old : default, newRect = rect });
			}
			PendingGeometry.Clear();
		}
	}

	/// <summary>
	/// ScreenToPanel gives back the position unchanged, so no panel scaling is applied. Unity's
	/// version maps the point through the panel's scale, so the two agree only when that scale is
	/// 1.
	/// </summary>
	public static class RuntimePanelUtils
	{
		/// <summary>Screen to panel coordinates: the panel is drawn unscaled at the screen's top left (y down).</summary>
		public static Vector2 ScreenToPanel(IPanel panel, Vector2 screenPosition) => screenPosition;
	}

	#region Queries

	/// <summary>Finds the elements of a subtree (the root included) by type, name and classes, in tree order.</summary>
	public class UQueryBuilder<T> where T : VisualElement
	{
		readonly VisualElement m_Root;
		readonly List<Func<T, bool>> m_Filters = new List<Func<T, bool>>();

		public UQueryBuilder(VisualElement root) { m_Root = root; }

		public UQueryBuilder<T> Name(string name)
		{
			if (name != null)
				m_Filters.Add(e => e.name == name);
			return this;
		}

		public UQueryBuilder<T> Class(string className)
		{
			if (className != null)
				m_Filters.Add(e => e.ClassListContains(className));
			return this;
		}

		public UQueryBuilder<T> Where(Func<T, bool> predicate)
		{
			m_Filters.Add(predicate);
			return this;
		}

		IEnumerable<T> Matches()
		{
			Stack<VisualElement> stack = new Stack<VisualElement>();
			stack.Push(m_Root);
			while (stack.Count > 0)
			{
				VisualElement element = stack.Pop();
				if (element is T match && m_Filters.All(f => f(match)))
					yield return match;
				for (int i = element.hierarchy.childCount - 1; i >= 0; i--)
					stack.Push(element.hierarchy[i]);
			}
		}

		public List<T> ToList() => Matches().ToList();
		public T First() => Matches().FirstOrDefault();
	}

	public static class UQueryExtensions
	{
		public static T Q<T>(this VisualElement e, string name = null, params string[] classes) where T : VisualElement => e.Query<T>(name, classes).First();
		public static VisualElement Q(this VisualElement e, string name = null, params string[] classes) => e.Query<VisualElement>(name, classes).First();
		public static UQueryBuilder<VisualElement> Query(this VisualElement e, string name = null, params string[] classes) => e.Query<VisualElement>(name, classes);

		public static UQueryBuilder<T> Query<T>(this VisualElement e, string name = null, params string[] classes) where T : VisualElement
		{
			UQueryBuilder<T> query = new UQueryBuilder<T>(e).Name(name);
			foreach (string className in classes ?? Array.Empty<string>())
				query.Class(className);
			return query;
		}
	}

	#endregion

	#region Scheduler

	public struct TimerState
	{
		public long start;
		public long now;
		public long deltaTime => now - start;
	}

	public interface IVisualElementScheduler
	{
		IVisualElementScheduledItem Execute(Action<TimerState> timerUpdateEvent);
		IVisualElementScheduledItem Execute(Action updateEvent);
	}

	public interface IVisualElementScheduledItem
	{
		VisualElement element { get; }
		bool isActive { get; }
		void Resume();
		void Pause();
		IVisualElementScheduledItem StartingIn(long delayMs);
		IVisualElementScheduledItem Every(long intervalMs);
		IVisualElementScheduledItem Until(Func<bool> stopCondition);
	}

	/// <summary>Runs actions of an element later or repeatedly, in virtual time, while the element is in a panel.</summary>
	internal sealed class Scheduler : IVisualElementScheduler
	{
		static readonly List<Item> s_Items = new List<Item>();
		readonly VisualElement m_Element;

		public Scheduler(VisualElement element) { m_Element = element; }

		internal static long Now => (long)(Time.time * 1000);

		public IVisualElementScheduledItem Execute(Action updateEvent) => Execute(_ => updateEvent());

		public IVisualElementScheduledItem Execute(Action<TimerState> timerUpdateEvent)
		{
			Item item = new Item { element = m_Element, Action = timerUpdateEvent, Start = Now, LastRun = Now };
			item.Resume();
			return item;
		}

		internal static void Update()
		{
			long now = Now;
			foreach (Item item in s_Items.ToArray())
			{
				if (item.element.panel == null || now < item.Start + item.Delay || item.Interval > 0 && item.Runs > 0 && now < item.LastRun + item.Interval)
					continue;
				if (item.StopCondition != null && item.StopCondition())
				{
					item.Pause();
					continue;
				}
				try
				{
					item.Action(new TimerState { start = item.LastRun, now = now });
				}
				catch (Exception exception)
				{
					Debug.LogException(exception);
				}
				item.LastRun = now;
				item.Runs++;
				if (item.Interval <= 0)
					item.Pause();
			}
		}

		sealed class Item : IVisualElementScheduledItem
		{
			public Action<TimerState> Action;
			public long Start, Delay, Interval, LastRun;
			public int Runs;
			public Func<bool> StopCondition;

			public VisualElement element { get; set; }
			public bool isActive => s_Items.Contains(this);

			public void Resume()
			{
				if (!isActive)
					s_Items.Add(this);
			}

			public void Pause() => s_Items.Remove(this);

			public IVisualElementScheduledItem StartingIn(long delayMs) { Delay = delayMs; return this; }
			public IVisualElementScheduledItem Every(long intervalMs) { Interval = intervalMs; return this; }
			public IVisualElementScheduledItem Until(Func<bool> stopCondition) { StopCondition = stopCondition; return this; }
		}
	}

	#endregion
}

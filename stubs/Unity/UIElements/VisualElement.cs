// Stand-in of Unity's UI Toolkit (UnityEngine.UIElements): the VisualElement tree, kept in memory.
// There is no layout engine and no rendering: layout is taken from the inline pixel values of
// left/top/width/height, worldBound adds the parents' and the transform's offsets, drawing is inert.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
	public enum PickingMode { Position, Ignore }

	public class Focusable : CallbackEventHandler
	{
		public virtual bool focusable { get; set; }
		public bool delegatesFocus { get; set; }
		public virtual bool canGrabFocus => focusable && (this is not VisualElement element || element.enabledInHierarchy && element.panel != null);
		public virtual FocusController focusController => (this as VisualElement)?.panel?.focusController;

		internal override CallbackEventHandler ParentHandler => (this as VisualElement)?.hierarchy.parent;

		/// <summary>Gives this element (or, when it delegates focus, its first focusable child) the keyboard focus.</summary>
		public virtual void Focus()
		{
			Focusable target = this;
			if (delegatesFocus && this is VisualElement element)
				target = element.Query<VisualElement>().Where(e => e != this && e.canGrabFocus).ToList().FirstOrDefault() ?? this;
			if (target.canGrabFocus)
				focusController?.SwitchFocus(target);
		}

		public virtual void Blur()
		{
			if (focusController?.focusedElement == this)
				focusController.SwitchFocus(null);
		}
	}

	/// <summary>Keeps the focused element of a panel and sends the focus events when it changes.</summary>
	public class FocusController
	{
		public Focusable focusedElement { get; private set; }

		internal void SwitchFocus(Focusable newFocus)
		{
			Focusable old = focusedElement;
			if (old == newFocus)
				return;
			if (old != null)
			{
				old.SendEvent(new FocusOutEvent { relatedTarget = newFocus });
				focusedElement = null;
				old.SendEvent(new BlurEvent { relatedTarget = newFocus });
			}
			if (newFocus != null)
			{
				newFocus.SendEvent(new FocusInEvent { relatedTarget = old });
				focusedElement = newFocus;
				newFocus.SendEvent(new FocusEvent { relatedTarget = old });
			}
		}
	}

	/// <summary>The element's transform (an interface in Unity): stored values that move worldBound.</summary>
	public sealed class ITransform
	{
		public Vector3 position { get; set; }
		public Quaternion rotation { get; set; } = Quaternion.identity;
		public Vector3 scale { get; set; } = Vector3.one;
	}

	public class VisualElement : Focusable, ICustomStyle
	{
		readonly List<VisualElement> m_Children = new List<VisualElement>();
		readonly List<string> m_ClassList = new List<string>();
		VisualElement m_Parent;
		internal IPanel m_Panel;
		bool m_EnabledSelf = true;

		public VisualElement()
		{
			style = new IStyle();
			resolvedStyle = new IResolvedStyle(this);
			transform = new ITransform();
		}

		public string name { get; set; }
		public object userData { get; set; }
		public string tooltip { get; set; }
		public PickingMode pickingMode { get; set; }
		public IStyle style { get; }
		public IResolvedStyle resolvedStyle { get; }
		public ITransform transform { get; }
		public List<StyleSheet> styleSheets { get; } = new List<StyleSheet>();
		public Action<MeshGenerationContext> generateVisualContent { get; set; }
		public IPanel panel => m_Panel;
		public VisualElement parent => m_Parent;
		public virtual VisualElement contentContainer => this;
		public Hierarchy hierarchy => new Hierarchy(this);

		#region Enabled and shown state

		public bool visible
		{
			get => style.visibility.value == Visibility.Visible;
			set => style.visibility = value ? Visibility.Visible : Visibility.Hidden;
		}

		public bool enabledSelf => m_EnabledSelf;
		public bool enabledInHierarchy => m_EnabledSelf && (m_Parent == null || m_Parent.enabledInHierarchy);

		public void SetEnabled(bool value)
		{
			m_EnabledSelf = value;
			EnableInClassList("unity-disabled", !value);
		}

		/// <summary>Whether the element is displayed: display and visibility of it and its parents.</summary>
		internal bool IsShown => style.display.value != DisplayStyle.None && visible && (m_Parent == null || m_Parent.IsShown);

		#endregion

		#region Geometry (no layout engine)

		public Rect layout
		{
			get
			{
				Rect parentRect = m_Parent?.layout ?? new Rect(0, 0, 0, 0);
				return new Rect(Resolve(style.left, parentRect.width), Resolve(style.top, parentRect.height), Resolve(style.width, parentRect.width), Resolve(style.height, parentRect.height));
			}
		}

		static float Resolve(StyleLength length, float parentSize)
		{
			if (length.keyword != StyleKeyword.Undefined)
				return 0;
			return length.value.unit == LengthUnit.Percent ? parentSize * length.value.value / 100f : length.value.value;
		}


		/// <summary>
		/// Rotation is stored on the transform but never applied here, and scale only stretches the
		/// width and height from the top-left corner. In Unity, worldBound comes from the full
		/// world transform, rotation included. WorldToLocal and LocalToWorld below follow this same
		/// rotation-free mapping.
		/// </summary>
		public Rect worldBound
		{
			get
			{
				Rect local = layout;
				Vector2 origin = (m_Parent?.worldBound.position ?? Vector2.zero) + local.position + (Vector2)transform.position;
				Translate translate = style.translate.value;
				origin += new Vector2(Resolve(translate.x, local.width), Resolve(translate.y, local.height));
				return new Rect(origin.x, origin.y, local.width * transform.scale.x, local.height * transform.scale.y);
			}
		}

		public Vector2 WorldToLocal(Vector2 p)
		{
			Rect bound = worldBound;
			return new Vector2((p.x - bound.x) / transform.scale.x, (p.y - bound.y) / transform.scale.y);
		}

		public Vector2 LocalToWorld(Vector2 p)
		{
			Rect bound = worldBound;
			return new Vector2(bound.x + p.x * transform.scale.x, bound.y + p.y * transform.scale.y);
		}

		public virtual bool ContainsPoint(Vector2 localPoint) => new Rect(0, 0, layout.width, layout.height).Contains(localPoint);

		/// <summary>
		/// This stub's body is empty, so no repaint is ever queued. In Unity, this call marks the
		/// element so that it is drawn again.
		/// </summary>
		public void MarkDirtyRepaint() { }

		#endregion

		#region Children

		public int childCount => contentContainer == this ? m_Children.Count : contentContainer.childCount;
		public VisualElement this[int index] => contentContainer == this ? m_Children[index] : contentContainer[index];
		public IEnumerable<VisualElement> Children() => contentContainer == this ? m_Children.ToArray() : contentContainer.Children();
		public int IndexOf(VisualElement element) => contentContainer == this ? m_Children.IndexOf(element) : contentContainer.IndexOf(element);

		public void Add(VisualElement child) => Insert(childCount, child);

		public void Insert(int index, VisualElement child)
		{
			if (contentContainer != this)
				contentContainer.Insert(index, child);
			else
				hierarchy.Insert(index, child);
		}

		public void Remove(VisualElement child)
		{
			if (contentContainer != this)
				contentContainer.Remove(child);
			else
				hierarchy.Remove(child);
		}

		public void RemoveAt(int index) => Remove(this[index]);

		public void Clear()
		{
			if (contentContainer != this)
				contentContainer.Clear();
			else
				hierarchy.Clear();
		}

		/// <summary>Whether the element is this one or below it.</summary>
		public bool Contains(VisualElement child)
		{
			for (VisualElement e = child; e != null; e = e.m_Parent)
				if (e == this)
					return true;
			return false;
		}

		public void RemoveFromHierarchy() => m_Parent?.hierarchy.Remove(this);

		public void BringToFront()
		{
			if (m_Parent != null)
			{
				m_Parent.m_Children.Remove(this);
				m_Parent.m_Children.Add(this);
			}
		}

		/// <summary>The physical children, whatever the content container is.</summary>
		public struct Hierarchy
		{
			readonly VisualElement m_Owner;
			internal Hierarchy(VisualElement owner) { m_Owner = owner; }

			public VisualElement parent => m_Owner.m_Parent;
			public int childCount => m_Owner.m_Children.Count;
			public VisualElement this[int index] => m_Owner.m_Children[index];
			public int IndexOf(VisualElement child) => m_Owner.m_Children.IndexOf(child);
			public IEnumerable<VisualElement> Children() => m_Owner.m_Children.ToArray();
			public void Add(VisualElement child) => Insert(childCount, child);

			public void Insert(int index, VisualElement child)
			{
				if (child == null)
					throw new ArgumentNullException(nameof(child));
				if (child.m_Parent == m_Owner)
				{
					int old = m_Owner.m_Children.IndexOf(child);
					m_Owner.m_Children.RemoveAt(old);
					m_Owner.m_Children.Insert(old < index ? index - 1 : index, child);
					return;
				}
				child.RemoveFromHierarchy();
				m_Owner.m_Children.Insert(index, child);
				child.m_Parent = m_Owner;
				if (m_Owner.m_Panel != null)
					child.SetPanel(m_Owner.m_Panel);
			}

			public void Remove(VisualElement child)
			{
				if (child == null || child.m_Parent != m_Owner)
					throw new ArgumentException("This VisualElement is not my child");
				m_Owner.m_Children.Remove(child);
				child.m_Parent = null;
				if (child.m_Panel != null)
					child.SetPanel(null);
			}

			public void RemoveAt(int index) => Remove(m_Owner.m_Children[index]);

			public void Clear()
			{
				foreach (VisualElement child in m_Owner.m_Children.ToArray())
					Remove(child);
			}
		}

		/// <summary>Attaches the subtree to a panel (or detaches it), sending the panel events.</summary>
		internal void SetPanel(IPanel newPanel)
		{
			IPanel old = m_Panel;
			if (old == newPanel)
				return;
			if (old != null)
			{
				if (old.focusController.focusedElement == this)
					old.focusController.SwitchFocus(null);
				SendEvent(new DetachFromPanelEvent { originPanel = old });
			}
			m_Panel = newPanel;
			if (newPanel != null)
			{
				Panel.PendingGeometry.Add(this);
				SendEvent(new AttachToPanelEvent { destinationPanel = newPanel });
			}
			foreach (VisualElement child in m_Children.ToArray())
				child.SetPanel(newPanel);
		}

		#endregion

		#region Class list

		public void AddToClassList(string className)
		{
			if (!m_ClassList.Contains(className))
				m_ClassList.Add(className);
		}

		public void RemoveFromClassList(string className) => m_ClassList.Remove(className);
		public bool ClassListContains(string className) => m_ClassList.Contains(className);
		public IEnumerable<string> GetClasses() => m_ClassList.ToArray();

		public void EnableInClassList(string className, bool enable)
		{
			if (enable)
				AddToClassList(className);
			else
				RemoveFromClassList(className);
		}

		public void ToggleInClassList(string className) => EnableInClassList(className, !ClassListContains(className));

		#endregion

		#region Manipulators and scheduling

		public void AddManipulator(IManipulator manipulator)
		{
			if (manipulator != null)
				manipulator.target = this;
		}

		public void RemoveManipulator(IManipulator manipulator)
		{
			if (manipulator != null && manipulator.target == this)
				manipulator.target = null;
		}

		public IVisualElementScheduler schedule => new Scheduler(this);

		#endregion

		#region Custom style properties

		public ICustomStyle customStyle => this;

		/// <summary>Finds the declaration of a custom property in the style sheets of the element and its parents (no selector matching).</summary>
		string FindCustomProperty(string propertyName)
		{
			for (VisualElement e = this; e != null; e = e.m_Parent)
				foreach (StyleSheet sheet in e.styleSheets)
					if (sheet != null && sheet.FindCustomProperty(propertyName) is string text)
						return text;
			return null;
		}

		bool ICustomStyle.TryGetValue(CustomStyleProperty<float> property, out float value) =>
			float.TryParse(FindCustomProperty(property.name)?.Replace("px", ""), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value);

		bool ICustomStyle.TryGetValue(CustomStyleProperty<int> property, out int value) =>
			int.TryParse(FindCustomProperty(property.name)?.Replace("px", ""), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out value);

		bool ICustomStyle.TryGetValue(CustomStyleProperty<Color> property, out Color value)
		{
			value = default;
			string text = FindCustomProperty(property.name);
			return text != null && IStyle.TryParseColor(text, out value);
		}

		bool ICustomStyle.TryGetValue(CustomStyleProperty<string> property, out string value)
		{
			value = FindCustomProperty(property.name)?.Trim('"', '\'');
			return value != null;
		}

		#endregion

		internal override void OnCallbackRegistered(Type eventType)
		{
			if (eventType == typeof(GeometryChangedEvent))
				Panel.GeometryWatchers.Add(this);
		}

		/// <summary>The text that the player's dump shows: the element's text or value.</summary>
		internal virtual string DumpText => null;

		public override string ToString() => GetType().Name + " " + name;
	}

	/// <summary>Stand-in for drawing: generateVisualContent callbacks are never called (no renderer).</summary>
	public class MeshGenerationContext
	{
		public Painter2D painter2D { get; } = new Painter2D();
	}

	/// <summary>
	/// Each path and stroke method in this stub does nothing, and the colour and width are only
	/// stored. In Unity's Painter2D, these calls build a path and Stroke draws it into the mesh.
	/// </summary>
	public class Painter2D
	{
		public Color strokeColor { get; set; }
		public float lineWidth { get; set; }
		public void BeginPath() { }
		public void MoveTo(Vector2 point) { }
		public void BezierCurveTo(Vector2 p1, Vector2 p2, Vector2 p3) { }
		public void Stroke() { }
	}
}

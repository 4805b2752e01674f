// Stand-in of the input and drawing side of Unity's UI Toolkit, for the player (stubs/Unity/Player): it
// finds elements in the shown documents and sends them the events a user's mouse and keyboard would,
// prints the shown tree, and runs the panels' frame work (scheduled items, geometry events).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace UnityEngine.UIElements
{
	public static class PlayerUICommands
	{
		static readonly List<VisualElement> s_Hovered = new List<VisualElement>();
		static Vector2 s_PointerPosition;

		/// <summary>The panels' work of one frame: called by the player once a frame.</summary>
		public static void Update()
		{
			Scheduler.Update();
			Panel.UpdateGeometry();
		}

		/// <summary>Presses and releases a button (left, or "right" or "middle") on the element (pointer, mouse and click events).</summary>
		public static string Click(string element, string button = null)
		{
			MouseButton mouseButton = MouseButton.LeftMouse;
			if (button != null && !Enum.TryParse(button + "Mouse", true, out mouseButton))
				return "usage: click <element> [right|middle]";
			VisualElement target = Find(element, out string error);
			if (target == null)
				return error;
			if (!target.enabledInHierarchy)
				return Describe(target) + " is disabled";
			Press(target, (int)mouseButton);
			return "clicked " + Describe(target) + (button == null ? "" : " (" + button + ")");
		}

		/// <summary>The element the player moved the pointer onto, if the point is the pointer's position: the
		/// element under it (there is no layout to pick by).</summary>
		internal static VisualElement PointedElement(Vector2 point)
		{
			return point == s_PointerPosition ? s_Hovered.LastOrDefault(e => e.pickingMode == PickingMode.Position) : null;
		}

		/// <summary>Whether the player moved the pointer, now at the point, off the element onto another one.</summary>
		internal static bool PointerMovedOff(VisualElement element, Vector2 point)
		{
			return point == s_PointerPosition && s_Hovered.Count > 0 && !s_Hovered.Contains(element);
		}

		/// <summary>Clicks into a field and types the text as its new value (key events, then the value's change event).</summary>
		public static string Type(string element, string text)
		{
			VisualElement target = Find(element, out string error);
			if (target == null)
				return error;
			if (target is Label && target.parent is ITypedField)
				target = target.parent; // a field is named by its label too
			if (target is not ITypedField field)
				return Describe(target) + " takes no text";
			if (!target.enabledInHierarchy)
				return Describe(target) + " is disabled";
			Press(target);
			foreach (char c in text)
				SendKey(target, c, KeyCodeOf(c), EventModifiers.None);
			try
			{
				field.TypeText(text);
			}
			catch (FormatException exception)
			{
				return exception.Message;
			}
			return "typed into " + Describe(target);
		}

		/// <summary>Presses the left button on one element, moves the pointer onto the other and releases it there.</summary>
		public static string Drag(string element, string onto)
		{
			VisualElement source = Find(element, out string error);
			VisualElement target = source == null ? null : Find(onto, out error);
			if (target == null)
				return error;
			Vector2 position = source.worldBound.center;
			Hover(source, position);
			source.SendEvent(PointerDownEvent.GetPooled(PointerId.mousePointerId, 0, position));
			position = target.worldBound.center;
			target.SendEvent(PointerMoveEvent.GetPooled(PointerId.mousePointerId, 0, position));
			Hover(target, position);
			target.SendEvent(PointerUpEvent.GetPooled(PointerId.mousePointerId, 0, position));
			return "dragged " + Describe(source) + " onto " + Describe(target);
		}

		/// <summary>Clicks a toggle, radio button or tree item toggle.</summary>
		public static string Toggle(string element)
		{
			VisualElement target = Find(element, out string error);
			if (target == null)
				return error;
			if (target is not BaseBoolField field)
				return Describe(target) + " is no toggle";
			if (!target.enabledInHierarchy)
				return Describe(target) + " is disabled";
			Press(field);
			return "toggled " + Describe(target);
		}

		/// <summary>Picks a choice of a dropdown, a row of a list or tree view (or of the one in the element), or a radio button of a group, by index (from 0) or text.</summary>
		public static string Select(string element, string indexOrText)
		{
			VisualElement target = Find(element, out string error);
			if (target == null)
				return error;
			if (!target.enabledInHierarchy)
				return Describe(target) + " is disabled";
			bool isIndex = int.TryParse(indexOrText, NumberStyles.Integer, CultureInfo.InvariantCulture, out int index);
			if (target is DropdownField dropdown)
			{
				if (!isIndex)
					index = Enumerable.Range(0, dropdown.choices.Count).FirstOrDefault(i => dropdown.choices[i] == indexOrText || dropdown.ChoiceText(i) == indexOrText, -1);
				if (index < 0 || index >= dropdown.choices.Count)
					return "no choice '" + indexOrText + "' in " + Describe(target);
				Press(dropdown);
				dropdown.index = index;
				return "selected '" + dropdown.choices[index] + "' in " + Describe(target);
			}
			BaseVerticalCollectionView view = target as BaseVerticalCollectionView ?? target.Q<BaseVerticalCollectionView>(); // or the list in a panel
			List<VisualElement> options = view != null ? view.Rows
				: target.Query<RadioButton>().Where(r => r.IsShown).ToList().Cast<VisualElement>().ToList();
			if (options.Count == 0)
				return Describe(target) + " has nothing to select";
			if (!isIndex)
				index = options.FindIndex(o => o.Query<VisualElement>().Where(e => e.DumpText == indexOrText).First() != null);
			if (index < 0 || index >= options.Count)
				return "no item '" + indexOrText + "' in " + Describe(target);
			Press(options[index]);
			return "selected " + index + " in " + Describe(target);
		}

		/// <summary>Sends a key press to the focused element (the UI side of a key the player presses).</summary>
		public static string Key(KeyCode keyCode, EventModifiers modifiers)
		{
			Focusable focused = UIDocument.Shown.Select(d => d.rootVisualElement?.panel?.focusController.focusedElement).LastOrDefault(f => f != null);
			if (focused == null)
				return null;
			SendKey(focused, '\0', keyCode, modifiers);
			return "key " + keyCode + " to " + Describe(focused as VisualElement);
		}

		/// <summary>The shown tree (of one element, or of every shown document), one element a line.</summary>
		public static string Dump(string elementOrNull)
		{
			StringBuilder text = new StringBuilder();
			if (string.IsNullOrEmpty(elementOrNull))
			{
				foreach (UIDocument document in UIDocument.Shown)
					if (document.rootVisualElement != null)
						DumpElement(document.rootVisualElement, 0, text);
			}
			else
			{
				VisualElement target = Find(elementOrNull, out string error);
				if (target == null)
					return error;
				DumpElement(target, 0, text);
			}
			return text.ToString().TrimEnd('\n');
		}

		#region Finding

		/// <summary>Finds "name" or "name:n" (the n-th match, from 1) among the shown elements, the top document first;
		/// an element without that name may be found by its text, then by its tooltip or icon; ".class" finds one by a USS class.</summary>
		static VisualElement Find(string spec, out string error)
		{
			string name = spec;
			int number = 1;
			int colon = spec.LastIndexOf(':');
			if (colon > 0 && int.TryParse(spec.Substring(colon + 1), NumberStyles.None, CultureInfo.InvariantCulture, out int n))
			{
				name = spec.Substring(0, colon);
				number = n;
			}
			List<VisualElement> shown = new List<VisualElement>();
			foreach (UIDocument document in UIDocument.Shown.Reverse())
				if (document.rootVisualElement != null && document.rootVisualElement.IsShown)
					CollectShown(document.rootVisualElement, shown);
			List<VisualElement> matches = shown.Where(e => e.name == name).ToList();
			if (matches.Count == 0)
				matches = shown.Where(e => e.DumpText == name).ToList();
			if (matches.Count == 0)
				matches = shown.Where(e => e.tooltip == name).ToList();
			if (matches.Count == 0)
				matches = shown.Where(e => IconName(e) == name).ToList();
			if (matches.Count == 0 && name.StartsWith('.'))
				matches = shown.Where(e => e.ClassListContains(name.Substring(1))).ToList();
			error = matches.Count == 0 ? "no shown element '" + name + "'" : "only " + matches.Count + " shown elements '" + name + "'";
			return number >= 1 && number <= matches.Count ? matches[number - 1] : null;
		}

		static void CollectShown(VisualElement element, List<VisualElement> shown)
		{
			shown.Add(element);
			foreach (VisualElement child in element.hierarchy.Children())
				if (child.style.display.value != DisplayStyle.None && child.visible)
					CollectShown(child, shown);
		}

		static string Describe(VisualElement element)
		{
			if (element == null)
				return "(none)";
			return element.GetType().Name + (string.IsNullOrEmpty(element.name) ? "" : " " + element.name);
		}

		#endregion

		#region Input

		static KeyCode KeyCodeOf(char c)
		{
			char lower = char.ToLowerInvariant(c);
			return lower >= 'a' && lower <= 'z' || lower >= '0' && lower <= '9' || lower == ' ' ? (KeyCode)lower : KeyCode.None;
		}

		static void SendKey(Focusable target, char character, KeyCode keyCode, EventModifiers modifiers)
		{
			target.SendEvent(KeyDownEvent.GetPooled(character, keyCode, modifiers));
			target.SendEvent(KeyUpEvent.GetPooled(character, keyCode, modifiers));
		}

		/// <summary>Moves the mouse onto the element and presses and releases a button (the left one unless given) there.</summary>
		static void Press(VisualElement target, int button = 0)
		{
			Vector2 position = target.worldBound.center;
			Hover(target, position);

			PointerDownEvent down = PointerDownEvent.GetPooled(PointerId.mousePointerId, button, position);
			target.SendEvent(down);
			if (!down.isDefaultPrevented)
				target.SendEvent(MouseDownEvent.GetPooled(PointerId.mousePointerId, button, position));
			VisualElement focusTarget = target;
			while (focusTarget != null && !focusTarget.canGrabFocus)
				focusTarget = focusTarget.parent;
			if (focusTarget != null)
				focusTarget.Focus();
			else
				(target.focusController?.focusedElement)?.Blur();

			PointerUpEvent up = PointerUpEvent.GetPooled(PointerId.mousePointerId, button, position);
			target.SendEvent(up);
			if (!up.isDefaultPrevented)
				target.SendEvent(MouseUpEvent.GetPooled(PointerId.mousePointerId, button, position));
			if (button == 0)
				target.SendEvent(ClickEvent.GetPooled(PointerId.mousePointerId, 0, position));
		}

		/// <summary>Sends leave events to the elements the mouse leaves and enter events to those it enters.</summary>
		static void Hover(VisualElement target, Vector2 position)
		{
			List<VisualElement> entered = new List<VisualElement>();
			for (VisualElement e = target; e != null; e = e.parent)
				entered.Insert(0, e);
			foreach (VisualElement left in s_Hovered.Where(e => !entered.Contains(e)).Reverse().ToList())
				left.SendEvent(PointerLeaveEvent.GetPooled(PointerId.mousePointerId, 0, position));
			foreach (VisualElement element in entered.Where(e => !s_Hovered.Contains(e)).ToList())
				element.SendEvent(PointerEnterEvent.GetPooled(PointerId.mousePointerId, 0, position));
			s_Hovered.Clear();
			s_Hovered.AddRange(entered);
			s_PointerPosition = position;
		}

		#endregion

		/// <summary>The name of the element's background image (an icon button is found by its icon's name).</summary>
		static string IconName(VisualElement element)
		{
			Background background = element.style.backgroundImage.value;
			return background.texture != null ? background.texture.name : background.sprite != null ? background.sprite.name : null;
		}

		static void DumpElement(VisualElement element, int depth, StringBuilder text)
		{
			if (element.style.display.value == DisplayStyle.None || !element.visible)
				return;
			text.Append(' ', depth * 2).Append(element.GetType().Name);
			if (!string.IsNullOrEmpty(element.name))
				text.Append(" #").Append(element.name);
			string value = element.DumpText;
			if (!string.IsNullOrEmpty(value))
				text.Append(" \"").Append(value.Replace("\n", "\\n")).Append('"');
			foreach (string className in element.GetClasses().Where(c => !c.StartsWith("unity-")))
				text.Append(" .").Append(className);
			if (!string.IsNullOrEmpty(element.tooltip))
				text.Append(" ?").Append(element.tooltip);
			if (element.ClassListContains("unity-collection-view__item--selected"))
				text.Append(" (selected)");
			if (!element.enabledSelf)
				text.Append(" (disabled)");
			if (!string.IsNullOrEmpty(IconName(element)))
				text.Append(" (icon ").Append(IconName(element)).Append(')');
			text.Append('\n');
			if (element is ProgressBar || element is ITypedField)
				return;
			foreach (VisualElement child in element.Children())
				DumpElement(child, depth + 1, text);
		}
	}
}

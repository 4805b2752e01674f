// Stand-in of Unity's UI Toolkit (UnityEngine.UIElements): the controls the program uses. Each builds
// the child elements Unity's does (with Unity's names and USS classes), keeps its value, and sends a
// ChangeEvent when the value changes while it is in a panel.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine.UIElements
{
	public class TextElement : VisualElement
	{
		string m_Text = "";

		public TextElement() { AddToClassList("unity-text-element"); }

		public virtual string text
		{
			get => m_Text;
			set => m_Text = value ?? "";
		}

		internal override string DumpText => text;
	}

	public class Label : TextElement
	{
		public Label() : this("") { }
		public Label(string text) { AddToClassList("unity-label"); this.text = text; }
	}

	public class Button : TextElement
	{
		Clickable m_Clickable;

		public Button() : this(null) { }

		public Button(Action clickEvent)
		{
			AddToClassList("unity-button");
			focusable = true;
			clickable = new Clickable(clickEvent);
		}

		public Clickable clickable
		{
			get => m_Clickable;
			set
			{
				RemoveManipulator(m_Clickable);
				m_Clickable = value;
				AddManipulator(m_Clickable);
			}
		}

		public event Action clicked
		{
			add
			{
				if (m_Clickable == null)
					clickable = new Clickable(value);
				else
					m_Clickable.clicked += value;
			}
			remove
			{
				if (m_Clickable != null)
					m_Clickable.clicked -= value;
			}
		}
	}

	public class Image : VisualElement
	{
		public Image() { AddToClassList("unity-image"); }
		public Texture image { get; set; }
	}

	/// <summary>Marks an element whose radio buttons form one group.</summary>
	public interface IGroupBox { }

	public class GroupBox : VisualElement, IGroupBox
	{
		public GroupBox() { AddToClassList("unity-group-box"); }
	}

	public class TemplateContainer : VisualElement
	{
		public TemplateContainer() : this(null) { }
		public TemplateContainer(string templateId) { this.templateId = templateId; }
		public string templateId { get; }
	}

	#region Fields

	public interface INotifyValueChanged<T>
	{
		T value { get; set; }
		void SetValueWithoutNotify(T newValue);
	}

	public static class INotifyValueChangedExtensions
	{
		public static bool RegisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
		{
			if (control is not CallbackEventHandler handler)
				return false;
			handler.RegisterCallback(callback);
			return true;
		}

		public static bool UnregisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
		{
			if (control is not CallbackEventHandler handler)
				return false;
			handler.UnregisterCallback(callback);
			return true;
		}
	}

	/// <summary>What the player's type command calls on any field.</summary>
	internal interface ITypedField
	{
		void TypeText(string text);
	}

	/// <summary>A field with a label and a value; setting the value sends ChangeEvent&lt;T&gt; when it changes and the field is in a panel.</summary>
	public abstract class BaseField<TValueType> : VisualElement, INotifyValueChanged<TValueType>, ITypedField
	{
		TValueType m_Value;

		protected BaseField(string label, VisualElement visualInput)
		{
			AddToClassList("unity-base-field");
			focusable = true;
			labelElement = new Label { name = "unity-label" };
			labelElement.AddToClassList("unity-base-field__label");
			hierarchy.Add(labelElement);
			this.label = label;
			if (visualInput != null)
			{
				visualInput.AddToClassList("unity-base-field__input");
				hierarchy.Add(visualInput);
			}
		}

		public Label labelElement { get; }

		public string label
		{
			get => labelElement.text;
			set
			{
				labelElement.text = value;
				labelElement.style.display = string.IsNullOrEmpty(value) ? DisplayStyle.None : DisplayStyle.Flex;
			}
		}

		public virtual TValueType value
		{
			get => m_Value;
			set
			{
				if (EqualityComparer<TValueType>.Default.Equals(m_Value, value))
					return;
				TValueType previous = m_Value;
				SetValueWithoutNotify(value);
				if (panel != null && !EqualityComparer<TValueType>.Default.Equals(previous, m_Value))
					SendEvent(ChangeEvent<TValueType>.GetPooled(previous, m_Value));
			}
		}

		public virtual void SetValueWithoutNotify(TValueType newValue) { m_Value = newValue; }

		protected TValueType rawValue
		{
			get => m_Value;
			set => m_Value = value;
		}

		/// <summary>The value as the user types it (the player's type command).</summary>
		internal virtual void TypeText(string text) => throw new FormatException(GetType().Name + " takes no typed text");
		void ITypedField.TypeText(string text) => TypeText(text);

		internal override string DumpText => string.IsNullOrEmpty(label) ? Convert.ToString(value, CultureInfo.InvariantCulture) : label + ": " + Convert.ToString(value, CultureInfo.InvariantCulture);
	}

	/// <summary>The text box inside a text or number field: focusing it focuses the field (which the focus controller reports).</summary>
	internal sealed class TextInput : VisualElement
	{
		public override void Focus() => parent?.Focus();
	}

	/// <summary>A field edited as text.</summary>
	public class TextInputBaseField<TValueType> : BaseField<TValueType>
	{
		protected TextInputBaseField(string label, int maxLength) : base(label, new TextInput { name = "unity-text-input" })
		{
			this.maxLength = maxLength;
			AddToClassList("unity-base-text-field");
		}

		public int maxLength { get; set; }
		public bool isDelayed { get; set; }
		public bool isPasswordField { get; set; }
		public virtual string text => Convert.ToString(value, CultureInfo.InvariantCulture);
	}

	public class TextField : TextInputBaseField<string>
	{
		public TextField() : this(null) { }
		public TextField(string label) : this(label, -1, false, false, '*') { }
		public TextField(int maxLength, bool multiline, bool isPasswordField, char maskChar) : this(null, maxLength, multiline, isPasswordField, maskChar) { }

		/// <summary>
		/// The maskChar argument is ignored, and multiline and isPasswordField are only stored in
		/// this stub. Unity's text field masks the shown text with maskChar when isPasswordField is
		/// set and lets a multiline field take line breaks.
		/// </summary>
		public TextField(string label, int maxLength, bool multiline, bool isPasswordField, char maskChar) : base(label, maxLength)
		{
			AddToClassList("unity-text-field");
			this.multiline = multiline;
			this.isPasswordField = isPasswordField;
			SetValueWithoutNotify("");
		}

		public bool multiline { get; set; }

		public override void SetValueWithoutNotify(string newValue) => base.SetValueWithoutNotify(newValue ?? "");

		/// <summary>Typed text is cut at maxLength, as the text box takes no more.</summary>
		internal override void TypeText(string text) => value = maxLength >= 0 && text.Length > maxLength ? text.Substring(0, maxLength) : text;
	}

	/// <summary>A text field that holds a number (parsed as the user types it).</summary>
	public abstract class TextValueField<TValueType> : TextInputBaseField<TValueType>
	{
		protected TextValueField(string label, int maxLength) : base(label, maxLength) { }

		protected abstract bool TryParse(string text, out TValueType result);

		internal override void TypeText(string text)
		{
			// Only a plain number in the invariant culture parses here. Anything else throws
			// FormatException. Unity's number fields also evaluate a typed expression such as
			// "2*3" into its result.
			if (!TryParse(text.Trim(), out TValueType result))
				throw new FormatException("'" + text + "' is no " + typeof(TValueType).Name);
			value = result;
		}
	}

	public class IntegerField : TextValueField<int>
	{
		public IntegerField() : this(null) { }
		public IntegerField(string label, int maxLength = 1000) : base(label, maxLength) { AddToClassList("unity-integer-field"); }
		protected override bool TryParse(string text, out int result) => int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
	}

	public class FloatField : TextValueField<float>
	{
		public FloatField() : this(null) { }
		public FloatField(string label, int maxLength = 1000) : base(label, maxLength) { AddToClassList("unity-float-field"); }
		protected override bool TryParse(string text, out float result) => float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
	}

	/// <summary>A field of several numbers (x, y, z, w), typed as numbers separated by spaces or commas.</summary>
	public abstract class BaseCompositeField<TValueType> : BaseField<TValueType>
	{
		/// <summary>
		/// The input is one empty element in this stub. Unity's composite fields build a numeric
		/// child field for each component (x, y, z, w), which can be edited separately; here the
		/// components come only through value or typed text.
		/// </summary>
		protected BaseCompositeField(string label) : base(label, new VisualElement()) { AddToClassList("unity-composite-field"); }

		protected abstract TValueType FromNumbers(float[] numbers);

		internal override void TypeText(string text)
		{
			float[] numbers = text.Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(n => float.Parse(n, CultureInfo.InvariantCulture)).ToArray();
			value = FromNumbers(numbers);
		}

		static float At(float[] numbers, int i) => i < numbers.Length ? numbers[i] : 0;
		protected static Vector4 Numbers(float[] numbers) => new Vector4(At(numbers, 0), At(numbers, 1), At(numbers, 2), At(numbers, 3));
	}

	public class Vector2Field : BaseCompositeField<Vector2>
	{
		public Vector2Field() : this(null) { }
		public Vector2Field(string label) : base(label) { AddToClassList("unity-vector2-field"); }
		protected override Vector2 FromNumbers(float[] numbers) => Numbers(numbers);
	}

	public class Vector3Field : BaseCompositeField<Vector3>
	{
		public Vector3Field() : this(null) { }
		public Vector3Field(string label) : base(label) { AddToClassList("unity-vector3-field"); }
		protected override Vector3 FromNumbers(float[] numbers) => Numbers(numbers);
	}

	public class Vector4Field : BaseCompositeField<Vector4>
	{
		public Vector4Field() : this(null) { }
		public Vector4Field(string label) : base(label) { AddToClassList("unity-vector4-field"); }
		protected override Vector4 FromNumbers(float[] numbers) => Numbers(numbers);
	}

	public class Vector2IntField : BaseCompositeField<Vector2Int>
	{
		public Vector2IntField() : this(null) { }
		public Vector2IntField(string label) : base(label) { AddToClassList("unity-vector2-int-field"); }
		protected override Vector2Int FromNumbers(float[] numbers) { Vector4 v = Numbers(numbers); return new Vector2Int((int)v.x, (int)v.y); }
	}

	public class Vector3IntField : BaseCompositeField<Vector3Int>
	{
		public Vector3IntField() : this(null) { }
		public Vector3IntField(string label) : base(label) { AddToClassList("unity-vector3-int-field"); }
		protected override Vector3Int FromNumbers(float[] numbers) { Vector4 v = Numbers(numbers); return new Vector3Int((int)v.x, (int)v.y, (int)v.z); }
	}

	/// <summary>A field of a bool with a text beside its checkmark; a click flips (or, for a radio button, sets) it.</summary>
	public abstract class BaseBoolField : BaseField<bool>
	{
		readonly Label m_TextElement = new Label { name = "unity-text" };

		protected BaseBoolField(string label) : base(label, new VisualElement())
		{
			VisualElement input = hierarchy[1];
			input.Add(new VisualElement { name = "unity-checkmark" });
			input.Add(m_TextElement);
			m_TextElement.style.display = DisplayStyle.None;
			this.AddManipulator(new Clickable(OnClick));
		}

		public string text
		{
			get => m_TextElement.text;
			set
			{
				m_TextElement.text = value;
				m_TextElement.style.display = string.IsNullOrEmpty(value) ? DisplayStyle.None : DisplayStyle.Flex;
			}
		}

		protected virtual void OnClick() => value = !value;

		public override void SetValueWithoutNotify(bool newValue)
		{
			base.SetValueWithoutNotify(newValue);
			EnableInClassList("unity-toggle--checked", newValue);
		}

		internal override string DumpText => (value ? "[x] " : "[ ] ") + (string.IsNullOrEmpty(label) ? text : label + (string.IsNullOrEmpty(text) ? "" : " " + text));
	}

	public class Toggle : BaseBoolField
	{
		public Toggle() : this(null) { }
		public Toggle(string label) : base(label) { AddToClassList("unity-toggle"); }
	}

	/// <summary>A radio button: turning it on turns off the others of its group (its nearest IGroupBox, else the tree's root).</summary>
	public class RadioButton : BaseBoolField
	{
		public RadioButton() : this(null) { }
		public RadioButton(string label) : base(label) { AddToClassList("unity-radio-button"); }

		protected override void OnClick() => value = true;

		public override bool value
		{
			get => base.value;
			set
			{
				base.value = value;
				if (value)
					foreach (RadioButton other in GroupMembers())
						if (other != this)
							other.value = false;
			}
		}

		IEnumerable<RadioButton> GroupMembers()
		{
			VisualElement group = GroupOf();
			return group == null ? Enumerable.Empty<RadioButton>() : group.Query<RadioButton>().Where(r => r.GroupOf() == group).ToList();
		}

		VisualElement GroupOf()
		{
			VisualElement group = parent;
			while (group != null && group is not IGroupBox && group.parent != null)
				group = group.parent;
			return group;
		}
	}

	public enum SliderDirection { Horizontal, Vertical }

	/// <summary>A slider: a value kept between lowValue and highValue, with an optional text field to type it.</summary>
	public abstract class BaseSlider<TValueType> : BaseField<TValueType> where TValueType : IComparable<TValueType>
	{
		TValueType m_LowValue, m_HighValue;
		TextField m_InputField;

		protected BaseSlider(string label, TValueType start, TValueType end, SliderDirection direction, float pageSize) : base(label, new VisualElement { name = "unity-drag-container" })
		{
			AddToClassList("unity-base-slider");
			VisualElement dragContainer = hierarchy[1];
			dragContainer.Add(new VisualElement { name = "unity-tracker" });
			dragContainer.Add(new VisualElement { name = "unity-dragger" });
			m_LowValue = start;
			m_HighValue = end;
			this.direction = direction;
			this.pageSize = pageSize;
			SetValueWithoutNotify(start);
		}

		public TValueType lowValue { get => m_LowValue; set { m_LowValue = value; SetValueWithoutNotify(rawValue); } }
		public TValueType highValue { get => m_HighValue; set { m_HighValue = value; SetValueWithoutNotify(rawValue); } }
		/// <summary>
		/// direction and pageSize are only stored in this stub, and the tracker and dragger are
		/// never positioned or dragged. Unity lays the slider out by direction, moves the dragger
		/// with the value and steps by pageSize when the track is clicked.
		/// </summary>
		public SliderDirection direction { get; set; }
		public float pageSize { get; set; }

		public bool showInputField
		{
			get => m_InputField != null;
			set
			{
				if (value == showInputField)
					return;
				if (value)
				{
					m_InputField = new TextField { name = "unity-text-field" };
					m_InputField.AddToClassList("unity-base-slider__text-field");
					m_InputField.SetValueWithoutNotify(Convert.ToString(rawValue, CultureInfo.InvariantCulture));
					m_InputField.RegisterValueChangedCallback(e => { if (TryParse(e.newValue, out TValueType v)) this.value = v; });
					hierarchy.Add(m_InputField);
				}
				else
				{
					hierarchy.Remove(m_InputField);
					m_InputField = null;
				}
			}
		}

		public override void SetValueWithoutNotify(TValueType newValue)
		{
			TValueType low = m_LowValue.CompareTo(m_HighValue) <= 0 ? m_LowValue : m_HighValue;
			TValueType high = m_LowValue.CompareTo(m_HighValue) <= 0 ? m_HighValue : m_LowValue;
			if (newValue.CompareTo(low) < 0)
				newValue = low;
			if (newValue.CompareTo(high) > 0)
				newValue = high;
			base.SetValueWithoutNotify(newValue);
			m_InputField?.SetValueWithoutNotify(Convert.ToString(newValue, CultureInfo.InvariantCulture));
		}

		protected abstract bool TryParse(string text, out TValueType result);

		internal override void TypeText(string text)
		{
			if (!TryParse(text.Trim(), out TValueType result))
				throw new FormatException("'" + text + "' is no " + typeof(TValueType).Name);
			value = result;
		}
	}

	public class Slider : BaseSlider<float>
	{
		public Slider() : this(null) { }
		public Slider(float start, float end, SliderDirection direction = SliderDirection.Horizontal, float pageSize = 0) : this(null, start, end, direction, pageSize) { }
		public Slider(string label, float start = 0, float end = 10, SliderDirection direction = SliderDirection.Horizontal, float pageSize = 0) : base(label, start, end, direction, pageSize) { AddToClassList("unity-slider"); }
		protected override bool TryParse(string text, out float result) => float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
	}

	/// <summary>A string field chosen from a list of choices (the player's select command picks one).</summary>
	public class DropdownField : BaseField<string>
	{
		readonly TextElement m_Text = new TextElement();
		List<string> m_Choices = new List<string>();

		public DropdownField() : this(null) { }
		/// <summary>
		/// Pressing the field opens no popup in this stub. Unity lists the choices in a menu when
		/// the field is clicked. Here a choice is set only through value, index or the player's
		/// select command.
		/// </summary>
		public DropdownField(string label) : base(label, new VisualElement()) { AddToClassList("unity-base-popup-field"); hierarchy[1].Add(m_Text); }
		public DropdownField(List<string> choices, int defaultIndex, Func<string, string> formatSelectedValueCallback = null, Func<string, string> formatListItemCallback = null) : this(null, choices, defaultIndex, formatSelectedValueCallback, formatListItemCallback) { }

		public DropdownField(string label, List<string> choices, int defaultIndex, Func<string, string> formatSelectedValueCallback = null, Func<string, string> formatListItemCallback = null) : this(label)
		{
			this.choices = choices;
			this.formatSelectedValueCallback = formatSelectedValueCallback;
			this.formatListItemCallback = formatListItemCallback;
			index = defaultIndex;
		}

		public Func<string, string> formatSelectedValueCallback { get; set; }
		public Func<string, string> formatListItemCallback { get; set; }

		public List<string> choices
		{
			get => m_Choices;
			set => m_Choices = value ?? new List<string>();
		}

		public int index
		{
			get => m_Choices.IndexOf(value);
			set => this.value = value >= 0 && value < m_Choices.Count ? m_Choices[value] : null;
		}

		public override void SetValueWithoutNotify(string newValue)
		{
			base.SetValueWithoutNotify(newValue);
			m_Text.text = formatSelectedValueCallback != null ? formatSelectedValueCallback(newValue) : newValue;
		}

		/// <summary>The text of a choice as the open list shows it.</summary>
		internal string ChoiceText(int i) => formatListItemCallback != null ? formatListItemCallback(m_Choices[i]) : m_Choices[i];
	}

	public class ProgressBar : VisualElement
	{
		readonly Label m_Title = new Label { name = "unity-title" };
		float m_Value;

		/// <summary>
		/// Only the title label is built in this stub. Unity's ProgressBar also holds background
		/// and progress elements whose fill width follows value between lowValue and highValue, so
		/// nothing here shows the amount.
		/// </summary>
		public ProgressBar()
		{
			AddToClassList("unity-progress-bar");
			Add(m_Title);
		}

		public float lowValue { get; set; }
		public float highValue { get; set; } = 100;
		public string title { get => m_Title.text; set => m_Title.text = value; }

		public float value
		{
			get => m_Value;
			set
			{
				if (m_Value == value)
					return;
				float previous = m_Value;
				m_Value = value;
				if (panel != null)
					SendEvent(ChangeEvent<float>.GetPooled(previous, value));
			}
		}

		internal override string DumpText => (string.IsNullOrEmpty(title) ? "" : title + " ") + value.ToString(CultureInfo.InvariantCulture) + "/" + highValue.ToString(CultureInfo.InvariantCulture);
	}

	#endregion

	#region ScrollView and menus

	public enum ScrollViewMode { Vertical, Horizontal, VerticalAndHorizontal }
	public enum ScrollerVisibility { Auto, AlwaysVisible, Hidden }

	/// <summary>A view whose children go into its content container (no scrolling without layout; scrollOffset is kept).</summary>
	public class ScrollView : VisualElement
	{
		readonly VisualElement m_ContentContainer;

		public ScrollView() : this(ScrollViewMode.Vertical) { }

		public ScrollView(ScrollViewMode scrollViewMode)
		{
			AddToClassList("unity-scroll-view");
			VisualElement contentViewport = new VisualElement { name = "unity-content-viewport" };
			m_ContentContainer = new VisualElement { name = "unity-content-container" };
			contentViewport.Add(m_ContentContainer);
			hierarchy.Add(contentViewport);
			mode = scrollViewMode;
		}

		public override VisualElement contentContainer => m_ContentContainer;
		public ScrollViewMode mode { get; set; }
		public ScrollerVisibility horizontalScrollerVisibility { get; set; }
		public ScrollerVisibility verticalScrollerVisibility { get; set; }
		public Vector2 scrollOffset { get; set; }
		/// <summary>
		/// Here scrollOffset is set to the child's position within the content container. Unity's
		/// ScrollTo scrolls only as far as needed to bring the child into view, and leaves the
		/// offset alone when the child is already visible.
		/// </summary>
		public void ScrollTo(VisualElement child) { scrollOffset = m_ContentContainer.WorldToLocal(child.worldBound.position); }
	}

	/// <summary>The items of a context or dropdown menu; whoever opens the menu shows them and runs the chosen one.</summary>
	public class DropdownMenu
	{
		readonly List<DropdownMenuItem> m_Items = new List<DropdownMenuItem>();

		public List<DropdownMenuItem> MenuItems() => m_Items;

		public void AppendAction(string actionName, Action<DropdownMenuAction> action, DropdownMenuAction.Status status = DropdownMenuAction.Status.Normal, object userData = null)
		{
			m_Items.Add(new DropdownMenuAction(actionName, action, _ => status, userData));
		}

		public void AppendSeparator(string subMenuPath = null) => m_Items.Add(new DropdownMenuSeparator(subMenuPath ?? ""));
		public void ClearItems() => m_Items.Clear();
	}

	public abstract class DropdownMenuItem { }

	public class DropdownMenuSeparator : DropdownMenuItem
	{
		public DropdownMenuSeparator(string subMenuPath) { this.subMenuPath = subMenuPath; }
		public string subMenuPath { get; }
	}

	public class DropdownMenuAction : DropdownMenuItem
	{
		[Flags]
		public enum Status { None = 0, Normal = 1, Disabled = 2, Checked = 4, Hidden = 8 }

		readonly Action<DropdownMenuAction> m_Action;
		readonly Func<DropdownMenuAction, Status> m_StatusCallback;

		public DropdownMenuAction(string actionName, Action<DropdownMenuAction> actionCallback, Func<DropdownMenuAction, Status> actionStatusCallback, object userData = null)
		{
			name = actionName;
			m_Action = actionCallback;
			m_StatusCallback = actionStatusCallback;
			this.userData = userData;
		}

		public string name { get; }
		public object userData { get; }
		public Status status => m_StatusCallback?.Invoke(this) ?? Status.Normal;

		public void Execute()
		{
			if ((status & Status.Normal) != 0)
				m_Action?.Invoke(this);
		}
	}

	#endregion
}

/*
 * Builds and drives a UI Toolkit page for listing, filtering, editing, creating and deleting
 * signals held by the SignalsManager. BuildPage lays out a filter bar (type tabs and a search
 * field), a table of existing signals and a create row, then fills the table through Search.
 * Search is the single refresh path: typing, toggling a type tab, creating or deleting all call
 * it, and it rebuilds every row from the manager's results. Table rows edit their signal directly
 * through callbacks captured per row. The create row stores its pending choices in
 * m_CreateSignalType and m_DefaultValue, which CreateSignal reads when the Create button is
 * clicked.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Core.Commands;
using WorldBuilder.Core.Components;
using WorldBuilder.Plugins;
using WorldBuilder.UI;

namespace WorldBuilder.Signals
{
    public class UISignalsManagerController : MonoBehaviour
    {
		/// <summary>
		/// Scene references assigned in the Inspector; they default to null and every page-building
		/// method dereferences them.
		/// </summary>
		[SerializeField]
		private ReferenceProvider m_ReferenceProvider = null;
		[SerializeField]
		private UIElementFactory m_ElementFactory = null;
		[SerializeField]
		private SignalsManager m_SignalsManager = null;
		[SerializeField]
		private ObjectManager m_ObjectManager = null;

		/// <summary>
		/// Dropdown in the create row for choosing the new signal's type; it is built with the
		/// entry for m_CreateSignalType marked selected.
		/// </summary>
		private IUIDropdownField m_TypeSelector = null;
		private const string SIGNAL_LABEL_BASE_STYLE_NAME = "signal-label-base";
		private const string SIGNAL_MANAGER_CREATE_TEXT_FIELD_STYLE_NAME = "text-field-signal-manager-create";
		public const string SIGNAL_LABEL_BOOL = "True or False";
		public const string SIGNAL_LABEL_INT = "1 2 3";
		public const string SIGNAL_LABEL_FLOAT = "3.141";
		public const string SIGNAL_LABEL_STRING = "Text";
		public const string SIGNAL_LABEL_OBJECT = "Object";
		/// <summary>
		/// Order matters: positions 0 to 4 are the filter tab indices read by
		/// GetSelectedSignalTypes and the indices returned by GetIndexForEventType.
		/// </summary>
		private List<string> m_SignalTypeLabels = new List<string>() { SIGNAL_LABEL_BOOL, SIGNAL_LABEL_INT, SIGNAL_LABEL_FLOAT, SIGNAL_LABEL_STRING, SIGNAL_LABEL_OBJECT };
		/// <summary>
		/// Shared by the table and the create row so the create controls line up under the table
		/// columns; the create row only reads entries 1 to 4, its name container growing to fill
		/// the first column instead.
		/// </summary>
		private int[] m_Widths = { 0, 152, 150, 300, 150 };
		/// <summary>
		/// Type the Create button will build; changed only through SetCreateType and reset to bool
		/// on each page build.
		/// </summary>
		private SignalTypes m_CreateSignalType = SignalTypes.bool_type;
		private IUIMultiSelection m_SignalTypeSelection = null;
		private IUISearchField m_SearchField = null;
		private IUITable m_SignalList = null;
		/// <summary>
		/// Pending default for a new signal, boxed as the exact type CreateSignal pattern-matches
		/// (bool, int, float, string or ObjectIdentifierData, or null); an editor that stored
		/// another boxed type would make the default be skipped.
		/// </summary>
		private object m_DefaultValue = null;
		private VisualElement m_CreateSection = null;
		/// <summary>
		/// Holds the default-value editor in the create row; SetCreateType empties and refills it
		/// when the type changes.
		/// </summary>
		private VisualElement m_SetDefaultElementContainer = null;

		/// <summary>
		/// When open is false nothing is touched. The root is cleared first so rebuilding the page
		/// does not stack a second copy of every control.
		/// </summary>
		public void BuildPage(bool open, VisualElement pageRoot)
        {
            if (!open)
            {
                return;
            }

            pageRoot.Clear();

			m_ElementFactory.CreateLabel(pageRoot, "Signals", LabelStyles.Headline);

			VisualElement container = m_ElementFactory.CreateContainer(pageRoot, ContainerStyles.SectionModule);
			container.name = "FilterContainer";
			container.style.flexShrink = 0;
			// The type tabs and search field must exist before Search runs, since Search reads
			// both.
			SetupSignalTypeSelector(container);
			m_ElementFactory.CreateSpaceHorizontal(container, 200);
			SetupSearchField(container);
			
			SetupTable(pageRoot, m_Widths);

			// Reset before the create row is built so the type dropdown's selected entry and the
			// bool default editor built by SetupCreateSection agree.
			m_CreateSignalType = SignalTypes.bool_type;
			SetupCreateSection(pageRoot, m_Widths);

			// Fills the table once at build time; afterwards it refreshes only through the
			// callbacks wired below and in the rows.
			Search();

			m_ReferenceProvider.ElementFactory.CreateHelpButton(pageRoot, "world-builder-signals");
		}

		/// <summary>
		/// Returns the style name with the specified SignalType.
		/// </summary>
		/// <param name="signalType">The signal type.</param>
		public static string GetLabelStyleNameFromSignalType(SignalTypes signalType)
		{
			// Returns an empty string for undefined or any unlisted value, so callers get no
			// type-specific class in that case.
			switch (signalType)
			{
				case SignalTypes.bool_type:
					return "signal-label-bool";
				case SignalTypes.int_type:
					return "signal-label-int";
				case SignalTypes.float_type:
					return "signal-label-float";
				case SignalTypes.string_type:
					return "signal-label-string";
				case SignalTypes.object_type:
					return "signal-label-object";
				default:
					return "";
			}
		}

		private void SetupSignalTypeSelector(VisualElement parent)
		{
			VisualElement container = m_ElementFactory.CreateContainer(parent, ContainerStyles.InputModule);
			container.style.flexGrow = 0.4f;
            // Each tab passes Search for both of its callbacks, so selecting or deselecting any
            // tab refilters the table at once.
            IUISelection selection = m_ElementFactory.CreateTabSelection(container, true);
            selection.Add(m_SignalTypeLabels[0], Search, Search, true);
			selection.Add(m_SignalTypeLabels[1], Search, Search, true);
			selection.Add(m_SignalTypeLabels[2], Search, Search, true);
			selection.Add(m_SignalTypeLabels[3], Search, Search, true);
			selection.Add(m_SignalTypeLabels[4], Search, Search, true);
			selection.Root.style.paddingTop = 0;
			selection.Root.style.paddingBottom = 0;
			selection.Root.style.flexGrow = 1;
			// A direct cast, so it throws InvalidCastException if the factory's selection does not
			// implement IUIMultiSelection.
			m_SignalTypeSelection = (IUIMultiSelection)selection;
		}

		private void SetupSearchField(VisualElement parent)
		{
			m_SearchField = m_ElementFactory.CreateSearchField(parent, "#SEARCH_ASSET_BROWSER");
			m_SearchField.Container.style.flexGrow = 1;
			m_SearchField.TextField.style.flexGrow = 1;
			// Both the search event and each text change refresh the list, so results follow
			// typing without a separate confirm.
			m_SearchField.OnSearch += (string searchTerm) => { Search(); };
			m_SearchField.TextField.RegisterValueChangedCallback((ChangeEvent<string> evt) => { Search(); });
		}

		/// <summary>
		/// Asks the manager for name matches, then drops entries whose type is not among the
		/// selected tabs. With no tab selected, every match stays. Example: matches A (bool), B
		/// (int), C (string) with bool and string selected leaves A and C.
		/// </summary>
		private void Search()
        {
			List<SignalBase> search = m_SignalsManager.Search(m_SearchField.TextField.value);
			List<SignalTypes> types = GetSelectedSignalTypes();
			if(types.Count != 0)
            {
				// Walks backwards so RemoveAt does not shift entries that are still to be checked.
				for (int i = search.Count - 1; i >= 0; i--)
				{
					if (!types.Contains(search[i].SignalType))
					{
						search.RemoveAt(i);
					}
				}
			}

			

			// The table is rebuilt from scratch, so every row and its callbacks are recreated on
			// each refresh.
			m_SignalList.Clear();
			foreach (SignalBase evt in search)
			{
				m_SignalList.Add(CreateSignalTableEntry(evt));
			}
		}


		private void SetupTable(VisualElement parent, int[] widths)
		{
			VisualElement container = m_ElementFactory.CreateContainer(parent, ContainerStyles.SectionModule);
			container.style.flexGrow = 1;
			string[] headers = { 
				"Name", 
				"Type",
				"Always Invoke",
				"Default Value", 
				"Actions"
			};
			m_SignalList = m_ElementFactory.CreateTable(container, headers, widths, TableStyles.Header, TableLabelStyles.Header, TableEntryStyles.Clickable);
		}

		/// <summary>
		/// Builds one row whose cells follow the header order in SetupTable: name, type,
		/// always-invoke, default value and the delete button. Each callback captures evt, so edits
		/// go straight to that signal object.
		/// </summary>
		private VisualElement[] CreateSignalTableEntry(SignalBase evt)
		{
			TextField name = m_ElementFactory.CreateTextField();
			name.value = evt.Name;
			name.RegisterValueChangedCallback((ChangeEvent<string> callEvent) =>
			{
				// A name already in use is rejected with a popup and the field is set back to the
				// signal's current name; otherwise the signal is renamed.
				if (m_SignalsManager.SignalNameExists(callEvent.newValue))
				{
					m_ReferenceProvider.PopupSystem.ShowErrorPopup("Event with the name \"" + callEvent.newValue + "\" already exists.");
					name.value = evt.Name;
				}
				else
				{
					evt.SetName(callEvent.newValue);
				}
			});
			name.style.flexGrow = 1f;

			VisualElement typeContainer = new VisualElement();
			typeContainer.style.flexGrow = 1;
			Label typeLabel = new Label();
			typeContainer.Add(typeLabel);
            // Unknown types map to index 0 in GetIndexForEventType, so they show the bool label.
            typeLabel.text = m_SignalTypeLabels[GetIndexForEventType(evt.SignalType)];
			typeLabel.AddToClassList(SIGNAL_LABEL_BASE_STYLE_NAME);
			typeLabel.AddToClassList(GetLabelStyleNameFromSignalType(evt.SignalType));

			Toggle alwaysInvokeToggle = m_ElementFactory.CreateToggle(null, "", evt.AlwaysInvoke, ToggleStyles.Green);
			alwaysInvokeToggle.RegisterValueChangedCallback((ChangeEvent<bool> callEvent) => {
				evt.SetAlwaysInvoke(callEvent.newValue);
			});


			VisualElement defaultValueContainer = new VisualElement();
			defaultValueContainer.style.flexGrow = 1f;
			CreateChangeDefaultValueElement(defaultValueContainer, evt);

			VisualElement actionContainer = new VisualElement();
			actionContainer.style.flexDirection = FlexDirection.Row;
			Button deleteButton = m_ReferenceProvider.ElementFactory.CreateButton(actionContainer, "", ButtonStyles.Delete, "", "#REMOVE_ASSET", m_ReferenceProvider.IconProvider.GetIconByName("DeleteAsset"));
			// Deletion goes through AskForRemoveCommand, which receives Action; the delete and the
			// table refresh happen only when the command calls it.
			deleteButton.clicked += delegate () {
				void Action()
				{
					m_SignalsManager.Delete(evt);
					Search();
				}
				AskForRemoveCommand command = new AskForRemoveCommand(evt.Name, "Remove Value", Action);
				command.Execute();
			};

			// The delete button itself, not actionContainer, is returned as the last cell.
			return new VisualElement[] { name, typeContainer, alwaysInvokeToggle, defaultValueContainer, deleteButton };
		}

		/// <summary>
		/// Maps tab indices 0 to 4 to types in the same order as m_SignalTypeLabels; an empty
		/// result means no filter.
		/// </summary>
		private List<SignalTypes> GetSelectedSignalTypes()
		{
			List<SignalTypes> selected = new List<SignalTypes>();
			if (m_SignalTypeSelection.IsSelectedByIndex(0))
			{
				selected.Add(SignalTypes.bool_type);
			}

			if (m_SignalTypeSelection.IsSelectedByIndex(1))
			{
				selected.Add(SignalTypes.int_type);
			}

			if (m_SignalTypeSelection.IsSelectedByIndex(2))
			{
				selected.Add(SignalTypes.float_type);
			}

			if (m_SignalTypeSelection.IsSelectedByIndex(3))
			{
				selected.Add(SignalTypes.string_type);
			}

			if (m_SignalTypeSelection.IsSelectedByIndex(4))
			{
				selected.Add(SignalTypes.object_type);
			}

			return selected;
		}

		/// <summary>
		/// Lays out name, type, always-invoke, default value and Create in a row using the table's
		/// column widths, then wires Create to CreateSignal.
		/// </summary>
		private void SetupCreateSection(VisualElement parent, int[] widths)
		{
			m_CreateSection = m_ElementFactory.CreateContainer(parent, ContainerStyles.InputModule);
			m_CreateSection.style.flexShrink = 0;

			VisualElement nameContainer = m_ElementFactory.CreateContainer(m_CreateSection, ContainerStyles.Clear);
            nameContainer.style.flexGrow = 1f;
			nameContainer.style.marginRight = 6;
			nameContainer.style.justifyContent = Justify.Center;
			TextField nameField = m_ElementFactory.CreateTextField(nameContainer, "", TextFieldStyles.Create);
			nameField.AddToClassList(SIGNAL_MANAGER_CREATE_TEXT_FIELD_STYLE_NAME);

			VisualElement typeContainer = m_ElementFactory.CreateContainer(m_CreateSection, ContainerStyles.Clear);
			typeContainer.style.width = widths[1];
			typeContainer.style.marginLeft = 2;
			typeContainer.style.marginRight = 4;
			typeContainer.style.justifyContent = Justify.Center;
			CreateTypeSelector(typeContainer);

			VisualElement alwaysInvokeContainer = m_ElementFactory.CreateContainer(m_CreateSection, ContainerStyles.Clear);
			alwaysInvokeContainer.style.width = widths[2];
			alwaysInvokeContainer.style.marginLeft = 2;
			alwaysInvokeContainer.style.marginRight = 4;
			alwaysInvokeContainer.style.justifyContent = Justify.Center;
			// New signals start with always-invoke on.
			Toggle alwaysInvokeToggle = m_ElementFactory.CreateToggle(alwaysInvokeContainer, "", true, ToggleStyles.Green);

			m_SetDefaultElementContainer = m_ElementFactory.CreateContainer(m_CreateSection, ContainerStyles.Clear);
			m_SetDefaultElementContainer.style.width = widths[3];
			m_SetDefaultElementContainer.style.marginLeft = 2;
			m_SetDefaultElementContainer.style.marginRight = 4;
			m_SetDefaultElementContainer.style.justifyContent = Justify.Center;
			// Starts with the bool editor to match m_CreateSignalType, which BuildPage resets to
			// bool just before this call.
			CreateSetDefaultValueElement(m_SetDefaultElementContainer, SignalTypes.bool_type);

			VisualElement buttonContainer = m_ElementFactory.CreateContainer(m_CreateSection, ContainerStyles.Clear);
            buttonContainer.style.width = widths[4] + 36;
            buttonContainer.style.marginLeft = 2;
            buttonContainer.style.justifyContent = Justify.Center;
			Button createButton = m_ElementFactory.CreateButton(buttonContainer, "Create", ButtonStyles.HorizontalModule);
			// Name and always-invoke are read at click time, while type and default come from the
			// fields kept up to date by the dropdowns.
			createButton.clicked += delegate () { CreateSignal(nameField.value, m_CreateSignalType, alwaysInvokeToggle.value); };
            createButton.style.flexGrow = 1f;
            createButton.style.minHeight = StyleKeyword.Auto;
			createButton.style.paddingBottom = 10;
			createButton.style.paddingTop = 10;
		}

		private void CreateTypeSelector(VisualElement parent)
		{
			m_TypeSelector = m_ElementFactory.CreateDropdownField(parent);
			m_TypeSelector.Root.style.flexGrow = 0;
			

			foreach (SignalTypes type in System.Linq.Enumerable.Distinct(System.Enum.GetValues<SignalTypes>())) // one entry a type, not one a name
            {
				// Undefined is not offered as a choice for a new signal.
				if (type == SignalTypes.undefined) continue;
                // Each lambda captures its own loop variable type, so picking an entry sets that
                // entry's type.
                m_TypeSelector.AddEntry(m_SignalTypeLabels[GetIndexForEventType(type)], type == m_CreateSignalType, contextObject: null, () => { SetCreateType(type); });
			}
		}

		/// <summary>
		/// Seeds m_DefaultValue with what the new editor shows at first, so clicking Create without
		/// touching the editor still applies a default. The numeric seeds are boxed as int 0 and
		/// float 0f so CreateSignal's is int and is float checks match.
		/// </summary>
		private void CreateSetDefaultValueElement(VisualElement parent, SignalTypes signalType)
		{
			switch (signalType)
			{
				case SignalTypes.bool_type:
					m_DefaultValue = true;
					CreateSetBooleanDefaultValueSelector(parent);
					break;
				case SignalTypes.int_type:
					m_DefaultValue = 0;
					CreateSetIntDefaultValueField(parent);
					break;
				case SignalTypes.float_type:
					m_DefaultValue = 0f;
					CreateSetFloatDefaultValueField(parent);
					break;
				case SignalTypes.string_type:
					m_DefaultValue = string.Empty;
					CreateSetStringDefaultValueField(parent);
					break;
				case SignalTypes.object_type:
					// With no objects the default is null and CreateSetObjectDefaultValueSelector
					// builds no control.
					m_DefaultValue = m_ObjectManager.Objects.Count > 0 ? m_ObjectManager.Objects[0] : null;
					CreateSetObjectDefaultValueSelector(parent);
					break;
				case SignalTypes.undefined:
				default:
					break;
			}
		}

		private void CreateSetBooleanDefaultValueSelector(VisualElement parent)
		{
			IUIDropdownField selector = m_ElementFactory.CreateDropdownField(parent);
			selector.Root.style.flexGrow = 0;
			// True is marked selected, matching the true seeded by CreateSetDefaultValueElement.
			selector.AddEntry("True", true, contextObject: null, ()=> { m_DefaultValue = true; });
			selector.AddEntry("False", false, contextObject: null, () => { m_DefaultValue = false; });
		}

		private void CreateSetIntDefaultValueField(VisualElement parent)
		{
			// An int is entered through a FloatField and rounded on each change.
			FloatField field = m_ElementFactory.CreateFloatField(parent, style: TextFieldStyles.Secondary);
			field.style.flexGrow = 0f;
			field.AddToClassList(SIGNAL_MANAGER_CREATE_TEXT_FIELD_STYLE_NAME);
			field.RegisterValueChangedCallback((ChangeEvent<float> evt) => 
			{ 
				// Mathf.RoundToInt rounds halves to the even integer: 3.7 gives 4, 2.5 gives 2.
				// The rounded value is written back without firing the callback again and stored
				// as a boxed int.
				int newValue = Mathf.RoundToInt(evt.newValue);
				field.SetValueWithoutNotify(newValue);
				m_DefaultValue = newValue;
			});
		}

		private void CreateSetFloatDefaultValueField(VisualElement parent)
		{
			FloatField field = m_ElementFactory.CreateFloatField(parent, style: TextFieldStyles.Secondary);
			field.style.flexGrow = 0f;
			field.AddToClassList(SIGNAL_MANAGER_CREATE_TEXT_FIELD_STYLE_NAME);
			field.RegisterValueChangedCallback((ChangeEvent<float> evt) => 
			{ 
				field.SetValueWithoutNotify(evt.newValue);
				// Stored as a boxed float, which CreateSignal's is float check requires.
				m_DefaultValue = evt.newValue;
			});
		}

		private void CreateSetStringDefaultValueField(VisualElement parent)
		{
			TextField field = m_ElementFactory.CreateTextField(parent, style: TextFieldStyles.Secondary);
			field.style.flexGrow = 0f;
			field.AddToClassList(SIGNAL_MANAGER_CREATE_TEXT_FIELD_STYLE_NAME);
			field.RegisterValueChangedCallback((ChangeEvent<string> evt) => 
			{ 
				field.SetValueWithoutNotify(evt.newValue);
				m_DefaultValue = evt.newValue;
			});

			parent.Add(field);
		}

		private void CreateSetObjectDefaultValueSelector(VisualElement parent)
		{
			if(m_ObjectManager.Objects.Count == 0)
            {
				return;
            }
			IUIDropdownField selector = m_ElementFactory.CreateDropdownField(parent);
			selector.Root.style.flexGrow = 0;
			// None comes first but is not selected; the first object is, matching the seed set in
			// CreateSetDefaultValueElement.
			selector.AddEntry("None", false, contextObject: null, () => { m_DefaultValue = null; });
			foreach(ObjectIdentifierData obj in m_ObjectManager.Objects)
            {
				// Each lambda captures its own obj, so the chosen entry stores that exact object.
				selector.AddEntry(obj.Name, obj == m_ObjectManager.Objects[0], contextObject: null, () => { m_DefaultValue = obj; });
			}
		}

		/// <summary>
		/// Picks the row editor from SignalType and casts to the matching subclass; the cast throws
		/// if a signal's SignalType does not match its runtime class.
		/// </summary>
		private void CreateChangeDefaultValueElement(VisualElement parent, SignalBase signal)
		{
			switch (signal.SignalType)
			{
				case SignalTypes.bool_type:
					CreateChangeBoolDefaultValueElement(parent, (BoolSignal)signal);
					break;
				case SignalTypes.int_type:
					CreateChangeIntDefaultValueElement(parent, (IntSignal)signal);
					break;
				case SignalTypes.float_type:
					CreateChangeFloatDefaultValueElement(parent, (FloatSignal)signal);
					break;
				case SignalTypes.string_type:
					CreateChangeStringDefaultValueElement(parent, (StringSignal)signal);
					break;
				case SignalTypes.object_type:
					CreateChangeObjectDefaultValueElement(parent, (ObjectSignal)signal);
					break;
				case SignalTypes.undefined:
				default:
					break;
			}
		}

		private void CreateChangeBoolDefaultValueElement(VisualElement parent, BoolSignal signal)
		{
			List<string> values = new List<string> { "True", "False" };
			// Index 0 is True and 1 is False in values.
			int index = 0;
			if(signal.DefaultValue == false)
            {
				index = 1;
            }

			DropdownField dropdown = m_ElementFactory.CreateDropdownField(parent, label: "", entries: values, index: index);
			dropdown.RegisterValueChangedCallback((ChangeEvent<string> evt) =>
			{
				// Changes both the default and the current value, so the signal takes the new
				// default at once.
				if(evt.newValue == "True")
                {
					signal.SetDefaultValue(true);
					signal.ChangeValue(true);
				}
                else if (evt.newValue == "False")
                {
					signal.SetDefaultValue(false);
					signal.ChangeValue(false);
				}
			});
		}

		private void CreateChangeIntDefaultValueElement(VisualElement parent, IntSignal signal)
		{
			FloatField field = m_ElementFactory.CreateFloatField(parent);
			field.style.flexGrow = 1f;
			field.value = signal.DefaultValue;
			field.RegisterValueChangedCallback((ChangeEvent<float> evt) =>
			{ 
				// Rounded the same way as the create-row int field, then written back without
				// notify; default and current value both take the rounded number.
				int newValue = Mathf.RoundToInt(evt.newValue);
				field.SetValueWithoutNotify(newValue);
				signal.SetDefaultValue(newValue);
				signal.ChangeValue(newValue);
			});

			parent.Add(field);
		}

		private void CreateChangeFloatDefaultValueElement(VisualElement parent, FloatSignal signal)
		{
			FloatField field = m_ElementFactory.CreateFloatField(parent);
			field.value = signal.DefaultValue;
			field.style.flexGrow = 1f;

			field.RegisterValueChangedCallback((ChangeEvent<float> evt) =>
			{
				field.SetValueWithoutNotify(evt.newValue);
				signal.SetDefaultValue(evt.newValue);
				signal.ChangeValue(evt.newValue);
			});

			parent.Add(field);
		}

		private void CreateChangeStringDefaultValueElement(VisualElement parent, StringSignal signal)
		{
			TextField field = m_ElementFactory.CreateTextField(parent);
			field.style.flexGrow = 1f;
			field.value = signal.DefaultValue;

			field.RegisterValueChangedCallback((ChangeEvent<string> evt) =>
			{
				field.SetValueWithoutNotify(evt.newValue);
				// Only the default is set here; unlike the other row editors, the current value is
				// left unchanged.
				signal.SetDefaultValue(evt.newValue);
			});

			parent.Add(field);
		}

		private void CreateChangeObjectDefaultValueElement(VisualElement parent, ObjectSignal signal)
		{
			// Entry 0 is None, so object i sits at index i + 1; if no object equals the current
			// default the dropdown starts on None.
			List<string> values= new List<string>();
			int index = 0;
			
			values.Add("None");
			for (int i = 0; i < m_ObjectManager.Objects.Count; i++)
            {
				ObjectIdentifierData data = m_ObjectManager.Objects[i];
				values.Add(data.Name);
				if(data == signal.DefaultValue)
                {
					index = i + 1;
                }
			}

			DropdownField dropdown = m_ElementFactory.CreateDropdownField(parent, label: "", entries: values, index: index);
			dropdown.RegisterValueChangedCallback((ChangeEvent<string> evt) =>
			{
				// Objects are matched by display name, so when names repeat the first object with
				// that name is chosen.
				foreach(ObjectIdentifierData data in m_ObjectManager.Objects)
                {
					if(data.Name == evt.newValue)
                    {
						signal.SetDefaultValue(data);
						signal.ChangeValue(data);
						return;
					}
					else if (evt.newValue == "None")
                    {
						signal.SetDefaultValue(null);
						signal.ChangeValue(null);
                    }
				}
			});
		}

		/// <summary>
		/// Rebuilding the editor also reseeds m_DefaultValue for the new type, so a default chosen
		/// for the previous type is dropped.
		/// </summary>
		private void SetCreateType(SignalTypes signalType)
        {
			m_CreateSignalType = signalType;
			m_SetDefaultElementContainer.Clear();
			CreateSetDefaultValueElement(m_SetDefaultElementContainer, signalType);
		}

		/// <summary>
		/// Rejects an empty name, then a name already in use, each with a popup; otherwise creates
		/// the signal of the chosen type, adds it to the manager and refreshes the table. The name
		/// field is not cleared afterwards.
		/// </summary>
		private void CreateSignal(string name, SignalTypes signalType, bool alwaysInvoke)
        {
			if (string.IsNullOrEmpty(name))
            {
				m_ReferenceProvider.PopupSystem.ShowErrorPopup("Signal Name can't be empty");
			}
			else if (m_SignalsManager.SignalNameExists(name))
            {
				m_ReferenceProvider.PopupSystem.ShowErrorPopup("Event with the name \"" + name + "\" already exists.");
			}
            else
            {
				switch (signalType)
				{
					case SignalTypes.bool_type:
                        BoolSignal boolSignal = new BoolSignal(name, alwaysInvoke);
                        // The default is applied only when m_DefaultValue holds the matching type,
                        // and SetToDefaultValue then makes the current value equal it.
                        if (m_DefaultValue is bool defaultBool)
                        {
							boolSignal.SetDefaultValue(defaultBool);
							boolSignal.SetToDefaultValue();
                        }
                        m_SignalsManager.Add(boolSignal);
						break;
					case SignalTypes.int_type:
						IntSignal intSignal = new IntSignal(name, alwaysInvoke);
						if (m_DefaultValue is int defaultInt)
						{
							intSignal.SetDefaultValue(defaultInt);
							intSignal.SetToDefaultValue();
						}
						m_SignalsManager.Add(intSignal);
						break;
					case SignalTypes.float_type:
						FloatSignal floatSignal = new FloatSignal(name, alwaysInvoke);
						if (m_DefaultValue is float defaultFloat)
						{
							floatSignal.SetDefaultValue(defaultFloat);
							floatSignal.SetToDefaultValue();
						}
						m_SignalsManager.Add(floatSignal);
						break;
					case SignalTypes.string_type:
						StringSignal stringSignal = new StringSignal(name, alwaysInvoke);
						if (m_DefaultValue is string defaultString)
						{
							stringSignal.SetDefaultValue(defaultString);
							stringSignal.SetToDefaultValue();
						}
						m_SignalsManager.Add(stringSignal);
						break;
					case SignalTypes.object_type:
						ObjectSignal objectSignal = new ObjectSignal(name, alwaysInvoke);
						// Null is handled on its own because an is pattern never matches null, so
						// a None default would otherwise be skipped.
						if(m_DefaultValue == null)
                        {
							objectSignal.SetDefaultValue(null);
							objectSignal.SetToDefaultValue();
						}
						else if (m_DefaultValue is ObjectIdentifierData defaultObject)
						{
							objectSignal.SetDefaultValue(defaultObject);
							objectSignal.SetToDefaultValue();
						}
						m_SignalsManager.Add(objectSignal);
						break;
					// Nothing is added for undefined, but Search below still runs.
					case SignalTypes.undefined:
						break;
				}
				
				Search();
			}
		}

		/// <summary>
		/// Index into m_SignalTypeLabels and the filter tabs; anything unlisted falls back to 0,
		/// the bool entry.
		/// </summary>
		private int GetIndexForEventType(SignalTypes signalType)
        {
			switch (signalType)
			{

				case SignalTypes.bool_type:
					return 0;
				case SignalTypes.int_type:
					return 1;
				case SignalTypes.float_type:
					return 2;
				case SignalTypes.string_type:
					return 3;
				case SignalTypes.object_type:
					return 4;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Iterator for a Unity coroutine. WaitUntil is checked each frame until the button's world
		/// position is no longer zero, then the menu opens at that position plus offset; for
		/// example, a button at (100, 50) with offset (0, 30) gives (100, 80).
		/// </summary>
		private IEnumerator SetMenuPositionCoroutine(UIDropdownMenu menu, Vector2 offset)
        {
			yield return new WaitUntil(() => {
				return menu.Button.worldBound.position != Vector2.zero;
			});

			Vector2 position = menu.Button.worldBound.position + offset;
			menu.SetOpeningPosition(position);
        }

		/// <summary>
		/// Formats the default with each type's ToString; strings are returned as stored and
		/// objects by their Name.
		/// </summary>
		private string GetDefaultValueAsString(SignalBase evt)
        {
			switch (evt.SignalType)
			{
				case SignalTypes.bool_type:
					return ((BoolSignal)evt).DefaultValue.ToString();
				case SignalTypes.int_type:
					return ((IntSignal)evt).DefaultValue.ToString();
				case SignalTypes.float_type:
					return ((FloatSignal)evt).DefaultValue.ToString();
				case SignalTypes.string_type:
					return ((StringSignal)evt).DefaultValue;
				case SignalTypes.object_type:
					return ((ObjectSignal)evt).DefaultValue.Name;
				default:
					return "";
			}
		}
	}
}

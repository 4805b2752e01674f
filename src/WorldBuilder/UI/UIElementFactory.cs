/*
 * Builds UI Toolkit elements for the rest of the application by forwarding each request to one of
 * many plain C# sub-factories held by this component. Each Localized method first translates its
 * key through the localization system, reached via the serialized reference provider, then calls
 * the same sub-factory method as its plain counterpart. Sub-factories are also passed into one
 * another, so composite widgets such as inspector fields, selection entries, path pickers and the
 * color picker reuse the shared label, container, button, text-field and slider instances. The
 * reference provider, signal-connector factory and tree-view factory are serialized references
 * that must be assigned on the component before any method using them is called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using Worldbuilder.UI;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core.Components;
using WorldBuilder.Core.Localization;
using WorldBuilder.Plugins;
using WorldBuilder.Plugins.UI;
using WorldBuilder.Settings;
using WorldBuilder.Signals;

namespace WorldBuilder.UI
{
    /// <summary>
    /// As a MonoBehaviour this lives on a scene object; the sub-factory fields below are
    /// constructed when Unity creates the component, and all calls on one component share those
    /// instances.
    /// </summary>
    public class UIElementFactory : MonoBehaviour, IUIElementFactory
    {
        /// <summary>
        /// Supplies the localization system and is passed into inspector float fields, sliders,
        /// inspector tab selections, signal connectors, tag widgets, the color picker and the
        /// callback-based dropdown; if it is left unassigned, every Localized method fails when it
        /// reads LocalizationSystem.
        /// </summary>
        [SerializeField] private ReferenceProvider m_ReferenceProvider;
        /// <summary>
        /// Assigned in the scene rather than constructed here; it builds signal-connector elements
        /// itself and is also handed to the text-field, slider and selection factories for the
        /// inspector widgets that accept a SignalConnector.
        /// </summary>
        [SerializeField] private UISignalConnectorFactory m_SignalConnectorFactory;
        /// <summary>
        /// Also assigned in the scene; both tree-view methods pass this component to it as an
        /// argument, so it can create further elements through the same factory interface.
        /// </summary>
        [SerializeField] private UIHierachyTreeViewFactory m_HierachyTreeViewFactory;

        //factories
        UIUtilityFactory m_UtilityFactory = new UIUtilityFactory();
        UIWindowFactory m_WindowFactory = new UIWindowFactory();
        UIContainerFactory m_ContainerFactory = new UIContainerFactory();
        UIScrollViewFactory m_ScrollViewFactory = new UIScrollViewFactory();
        UILabelFactory m_LabelFactory = new UILabelFactory();
        UIButtonFactory m_ButtonFactory = new UIButtonFactory();
        UIHelpButtonFactory m_HelpButtonFactory = new UIHelpButtonFactory();
        UIToggleFactory m_ToggleFactory = new UIToggleFactory();
        UITextFieldFactory m_TextFieldFactory = new UITextFieldFactory();
        UIDropdownFactory m_DropdownFactory = new UIDropdownFactory();
        UIDropdownMenuFactory m_DropdownMenuFactory = new UIDropdownMenuFactory();
        UIContextMenuFactory m_ContextMenuFactory = new UIContextMenuFactory();
        /// <summary>
        /// Despite the field name, this instance builds tables and table drag-and-drop
        /// manipulators.
        /// </summary>
        UITableFactory m_ListFactory = new UITableFactory();
        UISelectionFactory m_SelectionFactory = new UISelectionFactory();
        UISetPathGUIFactory m_SetPathGUIFactory = new UISetPathGUIFactory();
        UIMenuPageFactory m_MenuPageFactory = new UIMenuPageFactory();
        UISearchFieldFactory m_SearchFieldFactory = new UISearchFieldFactory();
        UIColorPickerFactory m_ColorPickerFactory = new UIColorPickerFactory();
        UISelectionEntryFactory m_SelectionEntryFactory = new UISelectionEntryFactory();
        UIPathPanelFactory m_PathPanelFactory = new UIPathPanelFactory();
        UISliderFactory m_SliderFactory = new UISliderFactory();
        UITagFactory m_TagFactory = new UITagFactory();

        /// <summary>
        /// Read from the reference provider on each access, not cached, so a Localized call always
        /// uses whatever localization system the provider exposes at that moment.
        /// </summary>
        private ILocalizationSystem LocalizationSystem => m_ReferenceProvider.LocalizationSystem;

        public VisualElement CreateSpaceHorizontal(VisualElement parent, float width = 0)
        {
            return m_UtilityFactory.CreateSpaceHorizontal(parent, width);
        }

        public VisualElement CreateSpaceVertical(VisualElement parent, float height = 0)
        {
            return m_UtilityFactory.CreateSpaceVertical(parent, height);
        }

        public VisualElement CreateSeperatorHorizontal(VisualElement parent)
        {
            return m_UtilityFactory.CreateSeperatorHorizontal(parent);
        }

        public VisualElement CreateSeperatorVertical(VisualElement parent)
        {
            return m_UtilityFactory.CreateSeperatorVertical(parent);
        }

        public VisualElement CreateWindow(VisualElement parent, WindowStyles styles = WindowStyles.NONE, string name = "", bool isAnimated = true)
        {
            return m_WindowFactory.CreateWindow(parent, styles, name, isAnimated);
        }

        public VisualElement CreateContainer(VisualElement parent, ContainerStyles styles = ContainerStyles.NONE, string name = "", string tooltip = "")
        {
            return m_ContainerFactory.CreateContainer(parent, styles, name, tooltip);
        }

        public ScrollView CreateScrollView(VisualElement parent, ScrollViewMode scrollViewMode = ScrollViewMode.Vertical, ScrollViewStyles style = ScrollViewStyles.DEFAULT, string name = "", string tooltip = "")
        {
            return m_ScrollViewFactory.CreateScrollView(parent, scrollViewMode, style, name, tooltip);
        }

        public Label CreateLabel(VisualElement parent, string text, LabelStyles styles = LabelStyles.DEFAULT, string name = "", string tooltip = "")
        {
            return m_LabelFactory.CreateLabel(parent, text, styles, name, tooltip);
        }

        /// <summary>
        /// The key is translated before the label is built, so the label shows localized text; name
        /// and tooltip are passed on untranslated.
        /// </summary>
        public Label CreateLabelLocalized(VisualElement parent, string labelKey, LabelStyles style = LabelStyles.DEFAULT, string name = "", string tooltip = "")
        {
            return m_LabelFactory.CreateLabel(parent, LocalizationSystem.Localize(labelKey), style, name, tooltip);
        }

        public UnityEngine.UIElements.Button CreateButton(VisualElement parent, string labelText, ButtonStyles buttonStyles = ButtonStyles.NONE, string name = "", string tooltip = "", Texture2D icon = null, Sprite iconSprite = null, string subCaption = "")
        {
            return m_ButtonFactory.CreateButton(parent, labelText, buttonStyles, name, tooltip, icon, iconSprite, subCaption);
        }

        public UnityEngine.UIElements.Button CreateButtonLocalized(VisualElement parent, string labelKey, ButtonStyles styles = ButtonStyles.NONE, string name = "", string tooltip = "", Texture2D iconTexture = null, Sprite iconSprite = null, string subCaption = "")
        {
            // Both labelKey and subCaption go through Localize, the default empty subCaption
            // included, while tooltip, name and icons are forwarded unchanged.
            return m_ButtonFactory.CreateButton(parent, LocalizationSystem.Localize(labelKey), styles, name, tooltip, iconTexture, iconSprite, LocalizationSystem.Localize(subCaption));
        }

        public UnityEngine.UIElements.Button CreateHelpButton(VisualElement parent, string url, HelpButtonStyles style = HelpButtonStyles.DEFAULT, string name = "", bool useAsSuburl = true)
        {
            // url and useAsSuburl are forwarded as given; UIHelpButtonFactory decides whether url
            // is appended to its base address or opened as is.
            return m_HelpButtonFactory.CreateHelpButton(parent, url, style, name, useAsSuburl);
        }

        public Toggle CreateToggle(VisualElement parent, string labelText, bool startValue, ToggleStyles styles = ToggleStyles.DEFAULT, string name = "", string tooltip = "")
        {
            return m_ToggleFactory.CreateToggle(parent, labelText, startValue, styles, name, tooltip);
        }

        public Toggle CreateToggleLocalized(VisualElement parent, string labelKey, bool startValue, ToggleStyles styles = ToggleStyles.DEFAULT, string name = "", string tooltip = "")
        {
            return m_ToggleFactory.CreateToggle(parent, LocalizationSystem.Localize(labelKey), startValue, styles, name, tooltip);
        }

        /// <summary>
        /// The only text-field creator in this class whose parent parameter has a default, so
        /// callers may omit it; what happens to a null parent is decided by UITextFieldFactory.
        /// </summary>
        public TextField CreateTextField(VisualElement parent = null, string labelText = "", TextFieldStyles style = TextFieldStyles.DEFAULT, string name = "", string tooltip = "")
        {
            return m_TextFieldFactory.CreateTextField(parent, labelText, style, name, tooltip);
        }

        public TextField CreateTextFieldLocalized(VisualElement parent, string labelKey, TextFieldStyles styles = TextFieldStyles.DEFAULT, string name = "", string tooltip = "")
        {
            return m_TextFieldFactory.CreateTextField(parent, LocalizationSystem.Localize(labelKey), styles, name, tooltip);
        }

        public IntegerField CreateIntegerField(VisualElement parent, string labelText, string name = "", string tooltip = "", TextFieldStyles styles = TextFieldStyles.DEFAULT)
        {
            return m_TextFieldFactory.CreateIntegerField(parent, labelText, name, tooltip, styles);
        }

        public IntegerField CreateIntegerFieldLocalized(VisualElement parent, string labelKey, string name = "", string tooltip = "", TextFieldStyles styles = TextFieldStyles.DEFAULT)
        {
            return m_TextFieldFactory.CreateIntegerField(parent, LocalizationSystem.Localize(labelKey), name, tooltip, styles);
        }

        public FloatField CreateFloatField(VisualElement parent, string labelText = "", string name = "", string tooltip = "", TextFieldStyles style = TextFieldStyles.DEFAULT)
        {
            return m_TextFieldFactory.CreateFloatField(parent, labelText, name, tooltip, style);
        }

        public FloatField CreateFloatFieldLocalized(VisualElement parent, string labelKey, string name = "", string tooltip = "", TextFieldStyles styles = TextFieldStyles.DEFAULT)
        {
            return m_TextFieldFactory.CreateFloatField(parent, LocalizationSystem.Localize(labelKey), name, tooltip, styles);
        }

        public TextField CreateInspectorTextField(VisualElement parent, string labelText, string startValue, Action<string, string> valueChanged = null, string name = "", string tooltip = "")
        {
            // Inspector text, integer and Vector3 fields receive the shared label factory, so the
            // caption beside the field comes from the same instance CreateLabel uses; valueChanged
            // receives two values of the field's type.
            return m_TextFieldFactory.CreateInspectorTextField(parent, m_LabelFactory, labelText, startValue, valueChanged, name, tooltip);
        }

        public TextField CreateInspectorFieldLocalized(VisualElement parent, string labelKey, string startValue, Action<string, string> valueChanged = null, string name = "", string tooltip = "")
        {
            return m_TextFieldFactory.CreateInspectorTextField(parent, m_LabelFactory, LocalizationSystem.Localize(labelKey), startValue, valueChanged, name, tooltip);
        }

        public FloatField CreateInspectorFloatField(VisualElement parent, string labelText, float startValue, Action<float, float> valueChanged = null, string unit = "", string name = "", string tooltip = "", SignalConnector signalConnector = null)
        {
            // Unlike the other inspector fields, the float variant also receives the reference
            // provider, the signal-connector factory and an optional SignalConnector.
            return m_TextFieldFactory.CreateInspectorFloatField(m_ReferenceProvider, m_SignalConnectorFactory, parent, m_LabelFactory, labelText, startValue, valueChanged, unit, name, tooltip, signalConnector);
        }

        public FloatField CreateInspectorFloatFieldLocalized(VisualElement parent, string labelKey, float startValue, Action<float, float> valueChanged = null, string unit = "", string name = "", string tooltip = "", SignalConnector signalConnector = null)
        {
            return m_TextFieldFactory.CreateInspectorFloatField(m_ReferenceProvider, m_SignalConnectorFactory, parent, m_LabelFactory, LocalizationSystem.Localize(labelKey), startValue, valueChanged, unit, name, tooltip, signalConnector);
        }

        public IntegerField CreateInspectorIntegerField(VisualElement parent, string labelText, int startValue, Action<int, int> valueChanged = null, string unit = "", string name = "", string tooltip = "")
        {
            return m_TextFieldFactory.CreateInspectorIntegerField(parent, m_LabelFactory, labelText, startValue, valueChanged, unit, name, tooltip);
        }

        public IntegerField CreateInspectorIntegerFieldLocalized(VisualElement parent, string labelKey, int startValue, Action<int, int> valueChanged = null, string unit = "", string name = "", string tooltip = "")
        {
            return m_TextFieldFactory.CreateInspectorIntegerField(parent, m_LabelFactory, LocalizationSystem.Localize(labelKey), startValue, valueChanged, unit, name, tooltip);
        }


        public Vector3Field CreateInspectorVector3Field(VisualElement parent, string labelText, Vector3 startValue, Action<Vector3, Vector3> valueChanged = null, string unit = "", string name = "", string tooltip = "")
        {
            return m_TextFieldFactory.CreateInspectorVector3Field(parent, m_LabelFactory, labelText, startValue, valueChanged, unit, name, tooltip);
        }

        public Vector3Field CreateInspectorVector3FieldLocalized(VisualElement parent, string labelKey, Vector3 startValue, Action<Vector3, Vector3> valueChanged = null, string unit = "", string name = "", string tooltip = "")
        {
            return m_TextFieldFactory.CreateInspectorVector3Field(parent, m_LabelFactory, LocalizationSystem.Localize(labelKey), startValue, valueChanged, unit, name, tooltip);
        }

        public DropdownField CreateDropdownField(VisualElement parent, string label, List<string> entries, int index, DropdownStyles styles = DropdownStyles.DEFAULT, LabelStyles labelStyles = LabelStyles.DEFAULT, string name = "", string tooltip = "")
        {
            return m_DropdownFactory.CreateDropdownField(parent, label, entries, index, styles, labelStyles, name, tooltip);
        }

        public DropdownField CreateDropdownFieldLocalized(VisualElement parent, string labelKey, List<string> entries, int startIndex, DropdownStyles styles = DropdownStyles.DEFAULT, LabelStyles labelStyles = LabelStyles.DEFAULT, string name = "", string tooltip = "")
        {
            return m_DropdownFactory.CreateDropdownField(parent, LocalizationSystem.Localize(labelKey), entries, startIndex, styles, labelStyles, name, tooltip);
        }

        public DropdownField CreateInspectorDropdownField(VisualElement parent, string labelText, List<string> entries, int startIndex, string name = "", string tooltip = "")
        {
            // Forces DropdownStyles.INSPECTOR and LabelStyles.INSPECTOR, so callers of this method
            // cannot choose styles; use CreateDropdownField for other styles.
            return m_DropdownFactory.CreateDropdownField(parent, labelText, entries, startIndex, DropdownStyles.INSPECTOR, LabelStyles.INSPECTOR, name, tooltip);
        }

        public IUIDropdownField CreateDropdownField(VisualElement parent, Action selectedCallback = null, DropdownStyles styles = DropdownStyles.DEFAULT, bool isDropup = false, UIDocument document = null)
        {
            // This overload takes no entries, label or start index, returns the IUIDropdownField
            // wrapper and is the only dropdown call here that receives the reference provider;
            // isDropup and document are forwarded unchanged.
            return m_DropdownFactory.CreateDropdownField(m_ReferenceProvider, parent, selectedCallback, styles, isDropup, document);
        }

        public IUIAssetSelectionDropdownField CreateAssetSelectionDropdownField(VisualElement parent, AssetTypes assetType, string label, Guid selectedAssetId = default, Action<Asset> onSelectedCallback = null, bool createNoneEntry = false, string noneEntryLabel = "", LabelStyles labelStyles = LabelStyles.DROPDOWN)
        {
            // Only this asset variant lets the caller choose the label style (DROPDOWN by
            // default); the inspector variant below has no labelStyles parameter and leaves
            // styling to the dropdown factory.
            return m_DropdownFactory.CreateAssetSelectionDropdownField(parent, assetType, label, selectedAssetId, onSelectedCallback, createNoneEntry, noneEntryLabel, labelStyles);
        }

        public IUIAssetSelectionDropdownField CreateInspectorAssetSelectionDropdownField(VisualElement parent, AssetTypes assetType, string label, Guid selectedAssetId = default, Action<Asset> onSelectedCallback = null, bool createNoneEntry = false, string noneEntryLabel = "")
        {
            return m_DropdownFactory.CreateInspectorAssetSelectionDropdownField(parent, assetType, label, selectedAssetId, onSelectedCallback, createNoneEntry, noneEntryLabel);
        }

        public IUIObjectSelectionDropdownField CreateInspectorObjectSelectionDropdownField(VisualElement parent, string label, Guid selectedObjectId = default, Type filterDataType = null, Action<ObjectIdentifierData> onSelectedCallback = null, bool createNoneEntry = false, string noneEntryLabel = "", bool includeExposedChildren = false)
        {
            // Forwards the object filter type, none-entry options and includeExposedChildren
            // unchanged; onSelectedCallback receives ObjectIdentifierData rather than an Asset.
            return m_DropdownFactory.CreateInspectorObjectSelectionDropdownField(parent, label, selectedObjectId, filterDataType, onSelectedCallback, createNoneEntry, noneEntryLabel, includeExposedChildren);
        }

        public IUIDropdownMenu CreateDropdownMenu(VisualElement parent, string labelText, ButtonStyles buttonStyle = ButtonStyles.INSPECTOR_DROPDOWN, string name = "", string tooltip = "")
        {
            // Passes the shared button factory together with the label and style; the Button
            // overload below instead hands an existing caller-made button to the menu factory.
            return m_DropdownMenuFactory.CreateDropdownMenu(m_ButtonFactory, parent, labelText, buttonStyle, name, tooltip);
        }

        public IUIDropdownMenu CreateDropdownMenuLocalized(VisualElement parent, string labelKey, ButtonStyles buttonStyle = ButtonStyles.INSPECTOR_DROPDOWN, string name = "", string tooltip = "")
        {
            return m_DropdownMenuFactory.CreateDropdownMenu(m_ButtonFactory, parent, LocalizationSystem.Localize(labelKey), buttonStyle, name, tooltip);
        }

        public IUIDropdownMenu CreateDropdownMenu(Button button)
        {
            return m_DropdownMenuFactory.CreateDropdownMenu(button);
        }

        public IUIContextMenu CreateContextMenu(VisualElement root)
        {
            // Takes a root element rather than a parent, and no styling options.
            return m_ContextMenuFactory.CreateContextMenu(root);
        }

        public IUITable CreateTable(VisualElement parent, string[] labels, int[] widths, TableStyles style = TableStyles.DEFAULT, TableLabelStyles labelStyle = TableLabelStyles.DEFAULT, TableEntryStyles entryStyle = TableEntryStyles.DEFAULT, string name = "", IUITable.Selectability selectability = IUITable.Selectability.NONE)
        {
            return m_ListFactory.CreateTable(parent, labels, widths, style, labelStyle, entryStyle, name, selectability);
        }

        public IUITableDragAndDropManipulator CreateTableDragAndDropManipulator<T>(IReferenceProvider referenceProvider, VisualElement visualTarget, VisualElement parent, List<IUITable> allTables, IUITable draggedFromTable, Func<T, IUITable, VisualElement> addFileToTableFunc) where T : class
        {
            // Uses the referenceProvider argument supplied by the caller, not the serialized
            // m_ReferenceProvider; T must be a reference type, and addFileToTableFunc is forwarded
            // untouched.
            return m_ListFactory.CreateTableDragAndDropManipulator<T>(referenceProvider, visualTarget, parent, allTables, draggedFromTable, addFileToTableFunc);
        }

        public IUISelection CreateSelection(VisualElement parent, ScrollViewMode scrollViewMode = ScrollViewMode.Vertical, ScrollViewStyles scrollViewStyle = ScrollViewStyles.DEFAULT, string name = "")
        {
            // Passes the shared scroll-view factory along with the mode and style, so the
            // selection list's scrolling part comes from the same instance CreateScrollView uses.
            return m_SelectionFactory.CreateSelectionList(parent, m_ScrollViewFactory, scrollViewMode, scrollViewStyle, name);
        }

        public IUISelection CreateTabSelection(VisualElement parent, bool isMultiSelection = false, string name = "")
        {
            return m_SelectionFactory.CreateTabSelection(parent, isMultiSelection, name);
        }

        public IUISelection CreateInspectorTabSelection(VisualElement parent, bool isMultiSelection = false, string name = "", SignalConnector signalConnector = null)
        {
            // The inspector tab selection, unlike CreateTabSelection, also receives the reference
            // provider, signal-connector factory and an optional SignalConnector.
            return m_SelectionFactory.CreateInspectorTabSelection(m_ReferenceProvider, m_SignalConnectorFactory, parent, isMultiSelection, name, signalConnector);
        }

        public IUISelectionEntry CreateSelectionEntry(VisualElement parent, Texture2D texture, bool isSelected,
            ButtonStyles styles = ButtonStyles.NONE, string name = "", string selectedLabelText = "", IUISelectionGroup selectionGroup = null, bool selfDeselectionEnabled = true, string subCaption = "")
        {
            // The entry is composed by the selection-entry factory from the container, utility and
            // button factories; selectionGroup defaults to null, and a group can be obtained from
            // CreateSelectionGroup.
            return m_SelectionEntryFactory.CreateSelectionEntry(m_ContainerFactory, m_UtilityFactory, m_ButtonFactory, parent, texture, isSelected, styles, name, selectedLabelText, selectionGroup, selfDeselectionEnabled, subCaption);
        }

        public IUISelectionGroup CreateSelectionGroup(bool isSelectionRequired = true)
        {
            // Creates the group object on its own with no parent; entries join it when it is
            // passed to CreateSelectionEntry.
            return m_SelectionEntryFactory.CreateSelectionGroup(isSelectionRequired);
        }

        public VisualElement CreateSetApplicationPathGUI(VisualElement parent, string label, string buttonLabel, ISettingsSystem settingsSystem, string parameterKey, TextFieldStyles textFieldStyles = TextFieldStyles.DEFAULT, string name = "")
        {
            // settingsSystem and parameterKey are forwarded together with the container,
            // text-field and button factories from which the row is composed.
            return m_SetPathGUIFactory.CreateSetApplicationPathGUI(parent, label, buttonLabel, settingsSystem, parameterKey, m_ContainerFactory, m_TextFieldFactory, m_ButtonFactory, textFieldStyles, name);
        }

        public VisualElement CreateSetPathGUI(VisualElement parent, string label, string extentionLabel, string[] extentions, out TextField textField, TextFieldStyles textFieldStyle = TextFieldStyles.DEFAULT, string name = "", string buttonLabel = "...")
        {
            // The sub-factory must assign the out textField, giving the caller the inner text
            // field while the method returns the surrounding element; buttonLabel defaults to
            // "...".
            return m_SetPathGUIFactory.CreateSetPathGUI(parent, label, m_ContainerFactory, m_TextFieldFactory, m_ButtonFactory, extentionLabel, extentions, out textField, textFieldStyle, name, buttonLabel);
        }

        public IUIPathsElement CreateSetPathsGUI(VisualElement parent, string label, string extentionLabel, string[] extentions, bool multiplePaths = true, TextFieldStyles textFieldStyle = TextFieldStyles.DEFAULT, string name = "", string buttonLabel = "...")
        {
            // Argument order differs from this method's own signature: multiplePaths is passed
            // before the extension label and extensions, so keep that order when changing either
            // side.
            return m_SetPathGUIFactory.CreateSetPathsGUI(parent, label, m_ContainerFactory, m_TextFieldFactory, m_ButtonFactory, multiplePaths, extentionLabel, extentions, textFieldStyle, name, buttonLabel);
        }

        public IUIPathsElement CreateSetFolderPathGUI(VisualElement parent, string label, TextFieldStyles textFieldStyle = TextFieldStyles.DEFAULT, string name = "", string buttonLabel = "...")
        {
            // The folder variant takes no extension filter and returns the same IUIPathsElement
            // interface as CreateSetPathsGUI.
            return m_SetPathGUIFactory.CreateSetFolderPathGUI(parent, label, m_ContainerFactory, m_TextFieldFactory, m_ButtonFactory, textFieldStyle, name, buttonLabel);
        }

        public IUIMenuPage CreateMenuPage(VisualElement parent, string title)
        {
            // Gives the menu-page factory this component and the localization system along with
            // the title; the Localized variant below translates only the title key.
            return m_MenuPageFactory.CreateMenuPage(this, LocalizationSystem, parent, title);
        }

        public IUIMenuPage CreateMenuPageLocalized(VisualElement parent, string titleKey)
        {
            return m_MenuPageFactory.CreateMenuPage(this, LocalizationSystem, parent, LocalizationSystem.Localize(titleKey));
        }

        public IUISearchField CreateSearchField(VisualElement parent, string tooltip = "")
        {
            return m_SearchFieldFactory.CreateSearchField(m_ContainerFactory, parent, tooltip);
        }

        public IUIColorPicker CreateColorPicker(VisualElement parent, IUIColorField colorField = null, Action<Color> callback = null)
        {
            // Builds the picker from the window, button, slider, text-field, selection and label
            // factories plus the reference provider; callback is forwarded as the change handler.
            return m_ColorPickerFactory.CreateColorPicker(m_ReferenceProvider, m_WindowFactory, m_ButtonFactory, m_SliderFactory, m_TextFieldFactory, m_SelectionFactory, m_LabelFactory, parent, callback);
        }

        public IUIColorField CreateColorField(VisualElement parent, Color color, Action<Color> callback = null, string label = "")
        {
            // FindAnyObjectByType searches the loaded scene objects on every call and returns null
            // when no UIColorPickerController exists; that result, null or not, is passed straight
            // on.
            var colorPickerController = FindAnyObjectByType<UIColorPickerController>();
            return m_ColorPickerFactory.CreateColorField(color, parent, colorPickerController, m_LabelFactory, LabelStyles.DEFAULT, callback, label);
        }

        public IUIColorField CreateInspectorColorField(VisualElement parent, Color color, Action<Color> callback = null, string label = "")
        {
            var colorPickerController = FindAnyObjectByType<UIColorPickerController>();
            // Same controller lookup as CreateColorField, but uses the inspector creation method
            // and LabelStyles.INSPECTOR.
            return m_ColorPickerFactory.CreateInspectorColorField(color, parent, colorPickerController, m_LabelFactory, LabelStyles.INSPECTOR, callback, label);
        }

        public void OpenFolderPathPanel(string title, string directory, Action<string> onPathSelected)
        {
            // Takes no parent and returns nothing; the chosen path reaches the caller only through
            // onPathSelected.
            m_PathPanelFactory.OpenFolderPathPanel(title, directory, onPathSelected);
        }

        public Slider CreateInspectorSlider(VisualElement parent, float start, float end, bool showInputField = false, string unit = "", SignalConnector signalConnector = null)
        {
            // start and end are forwarded unchanged; the reference provider, signal-connector
            // factory and label factory are supplied here so the caller passes only the optional
            // SignalConnector.
            return m_SliderFactory.CreateInspectorSlider(m_ReferenceProvider, m_SignalConnectorFactory, m_LabelFactory, parent, start, end, showInputField, unit, signalConnector);
        }

        public IUIVector3Slider CreateInspectorVector3Slider(VisualElement parent, float start, float end, bool showInputField = false, string unit = "", SignalConnector[] signalConnectors = null)
        {
            // Takes an array of connectors; note that the sub-factory receives the label factory
            // before the signal-connector factory, the reverse of the single slider call above.
            return m_SliderFactory.CreateInspectorVector3Slider(m_ReferenceProvider, m_LabelFactory, m_SignalConnectorFactory, parent, start, end, showInputField, unit, signalConnectors);
        }

        public Slider CreateSlider(VisualElement parent, string label, float start, float end, bool showInputField, SliderStyles styles = SliderStyles.DEFAULT, string unit = "")
        {
            // The plain slider receives only the label factory, with no reference provider or
            // signal connectors.
            return m_SliderFactory.CreateSlider(m_LabelFactory, parent, label, start, end, showInputField, styles, unit);
        }

        public IUISignalConnector CreateSignalConnector(VisualElement parent, SignalConnector signalConnector)
        {
            // The signal connector created here uses the serialized signal-connector factory
            // directly rather than one of the constructed sub-factories.
            return m_SignalConnectorFactory.CreateSignalConnector(m_ReferenceProvider, parent, signalConnector);
        }

        public IUISignalConnector CreateInspectorSignalConnector(VisualElement parent, SignalConnector signalConnector, string label)
        {
            return m_SignalConnectorFactory.CreateInspectorSignalConnector(m_ReferenceProvider, m_LabelFactory, parent, signalConnector, label);
        }

        public IUIHierarchyTreeView CreateHierachyTreeView(VisualElement parent, SelectionType selectionType = SelectionType.Multiple, Func<ObjectIdentifierData, IManipulator> addManipulator = null, bool isReorderable = false)
        {
            // Passes this component itself so the tree-view factory can reach the full factory
            // interface; addManipulator defaults to null.
            return m_HierachyTreeViewFactory.CreateHierachyTreeView(this, parent, selectionType, addManipulator, isReorderable);
        }

        public IUIHierarchyTreeView CreateHierachyTreeView(VisualElement parent, SelectionType selectionType, bool isReorderable)
        {
            // Shorthand overload that fixes addManipulator to null while still requiring
            // selectionType and isReorderable.
            return m_HierachyTreeViewFactory.CreateHierachyTreeView(this, parent, selectionType, null, isReorderable);
        }

        public IUITagSection CreateTagSection(VisualElement parent, HashSet<string> tags)
        {
            // Tag sections and single tags all receive the reference provider and the shared
            // button factory; tags is passed as the given set.
            return m_TagFactory.CreateTagSection(m_ReferenceProvider, m_ButtonFactory, parent, tags);
        }

        public IUITagSection CreateInspectorTagSection(VisualElement parent, HashSet<string> tags)
        {
            return m_TagFactory.CreateInspectorTagSection(m_ReferenceProvider, m_ButtonFactory, parent, tags);
        }

        public IUITag CreateTag(VisualElement parent, string tag)
        {
            return m_TagFactory.CreateTag(m_ReferenceProvider, m_ButtonFactory, parent, tag);
        }
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core.Components;
using WorldBuilder.Plugins;
using WorldBuilder.Settings;
using WorldBuilder.Signals;
using WorldBuilder.UI;
using Worldbuilder.UI;

namespace WorldBuilder.Plugins.UI
{
    /// <summary>
    /// Builds every UI element of the program and its plugins (implemented by <see cref="UIElementFactory"/>).
    /// </summary>
    public interface IUIElementFactory
    {
        /// <summary>
        /// Callers through this interface get the default values declared here, whatever the
        /// implementation declares. Changing one here changes every such call site.
        /// </summary>
        VisualElement CreateSpaceHorizontal(VisualElement parent, float width = 0);
        VisualElement CreateSpaceVertical(VisualElement parent, float height = 0);
        VisualElement CreateSeperatorHorizontal(VisualElement parent);
        VisualElement CreateSeperatorVertical(VisualElement parent);
        VisualElement CreateWindow(VisualElement parent, WindowStyles styles = WindowStyles.NONE, string name = "", bool isAnimated = true);
        VisualElement CreateContainer(VisualElement parent, ContainerStyles styles = ContainerStyles.NONE, string name = "", string tooltip = "");
        ScrollView CreateScrollView(VisualElement parent, ScrollViewMode scrollViewMode = ScrollViewMode.Vertical, ScrollViewStyles style = ScrollViewStyles.DEFAULT, string name = "", string tooltip = "");
        Label CreateLabel(VisualElement parent, string text, LabelStyles styles = LabelStyles.DEFAULT, string name = "", string tooltip = "");
        Label CreateLabelLocalized(VisualElement parent, string labelKey, LabelStyles style = LabelStyles.DEFAULT, string name = "", string tooltip = "");
        UnityEngine.UIElements.Button CreateButton(VisualElement parent, string labelText, ButtonStyles buttonStyles = ButtonStyles.NONE, string name = "", string tooltip = "", Texture2D icon = null, Sprite iconSprite = null, string subCaption = "");
        /// <summary>
        /// The named arguments differ from CreateButton (iconTexture, not icon), so a call moved to
        /// the localized version may need renaming.
        /// </summary>
        UnityEngine.UIElements.Button CreateButtonLocalized(VisualElement parent, string labelKey, ButtonStyles styles = ButtonStyles.NONE, string name = "", string tooltip = "", Texture2D iconTexture = null, Sprite iconSprite = null, string subCaption = "");
        UnityEngine.UIElements.Button CreateHelpButton(VisualElement parent, string url, HelpButtonStyles style = HelpButtonStyles.DEFAULT, string name = "", bool useAsSuburl = true);
        Toggle CreateToggle(VisualElement parent, string labelText, bool startValue, ToggleStyles styles = ToggleStyles.DEFAULT, string name = "", string tooltip = "");
        Toggle CreateToggleLocalized(VisualElement parent, string labelKey, bool startValue, ToggleStyles styles = ToggleStyles.DEFAULT, string name = "", string tooltip = "");
        /// <summary>
        /// This is the only method whose parent may be omitted. Styles come before name and tooltip
        /// here, but after them in the IntegerField and FloatField methods.
        /// </summary>
        TextField CreateTextField(VisualElement parent = null, string labelText = "", TextFieldStyles style = TextFieldStyles.DEFAULT, string name = "", string tooltip = "");
        TextField CreateTextFieldLocalized(VisualElement parent, string labelKey, TextFieldStyles styles = TextFieldStyles.DEFAULT, string name = "", string tooltip = "");
        IntegerField CreateIntegerField(VisualElement parent, string labelText, string name = "", string tooltip = "", TextFieldStyles styles = TextFieldStyles.DEFAULT);
        IntegerField CreateIntegerFieldLocalized(VisualElement parent, string labelKey, string name = "", string tooltip = "", TextFieldStyles styles = TextFieldStyles.DEFAULT);
        FloatField CreateFloatField(VisualElement parent, string labelText = "", string name = "", string tooltip = "", TextFieldStyles style = TextFieldStyles.DEFAULT);
        FloatField CreateFloatFieldLocalized(VisualElement parent, string labelKey, string name = "", string tooltip = "", TextFieldStyles styles = TextFieldStyles.DEFAULT);
        TextField CreateInspectorTextField(VisualElement parent, string labelText, string startValue, Action<string, string> valueChanged = null, string name = "", string tooltip = "");
        TextField CreateInspectorFieldLocalized(VisualElement parent, string labelKey, string startValue, Action<string, string> valueChanged = null, string name = "", string tooltip = "");
        FloatField CreateInspectorFloatField(VisualElement parent, string labelText, float startValue, Action<float, float> valueChanged = null, string unit = "", string name = "", string tooltip = "", SignalConnector signalConnector = null);
        FloatField CreateInspectorFloatFieldLocalized(VisualElement parent, string labelKey, float startValue, Action<float, float> valueChanged = null, string unit = "", string name = "", string tooltip = "", SignalConnector signalConnector = null);
        IntegerField CreateInspectorIntegerField(VisualElement parent, string labelText, int startValue, Action<int, int> valueChanged = null, string unit = "", string name = "", string tooltip = "");
        IntegerField CreateInspectorIntegerFieldLocalized(VisualElement parent, string labelKey, int startValue, Action<int, int> valueChanged = null, string unit = "", string name = "", string tooltip = "");
        Vector3Field CreateInspectorVector3Field(VisualElement parent, string labelText, Vector3 startValue, Action<Vector3, Vector3> valueChanged = null, string unit = "", string name = "", string tooltip = "");
        Vector3Field CreateInspectorVector3FieldLocalized(VisualElement parent, string labelKey, Vector3 startValue, Action<Vector3, Vector3> valueChanged = null, string unit = "", string name = "", string tooltip = "");
        /// <summary>
        /// The parameter is index here but startIndex in the localized and inspector versions, so
        /// named arguments don't carry over.
        /// </summary>
        DropdownField CreateDropdownField(VisualElement parent, string label, List<string> entries, int index, DropdownStyles styles = DropdownStyles.DEFAULT, LabelStyles labelStyles = LabelStyles.DEFAULT, string name = "", string tooltip = "");
        DropdownField CreateDropdownFieldLocalized(VisualElement parent, string labelKey, List<string> entries, int startIndex, DropdownStyles styles = DropdownStyles.DEFAULT, LabelStyles labelStyles = LabelStyles.DEFAULT, string name = "", string tooltip = "");
        DropdownField CreateInspectorDropdownField(VisualElement parent, string labelText, List<string> entries, int startIndex, string name = "", string tooltip = "");
        /// <summary>
        /// A call with only a parent, or with a parent and a callback, resolves to this overload,
        /// since the one above needs label, entries and index.
        /// </summary>
        IUIDropdownField CreateDropdownField(VisualElement parent, Action selectedCallback = null, DropdownStyles styles = DropdownStyles.DEFAULT, bool isDropup = false, UIDocument document = null);
        IUIAssetSelectionDropdownField CreateAssetSelectionDropdownField(VisualElement parent, AssetTypes assetType, string label = "", Guid selectedAssetId = default, Action<Asset> selectionChangedCallback = null, bool valueNullable = false, string emptyStringPlaceholder = "", LabelStyles labelStyles = LabelStyles.DROPDOWN);
        IUIAssetSelectionDropdownField CreateInspectorAssetSelectionDropdownField(VisualElement parent, AssetTypes assetType, string label, Guid selectedAssetId = default, Action<Asset> onSelectedCallback = null, bool createNoneEntry = false, string noneEntryLabel = "");
        IUIObjectSelectionDropdownField CreateInspectorObjectSelectionDropdownField(VisualElement parent, string label, Guid selectedObjectId = default, Type filterDataType = null, Action<ObjectIdentifierData> onSelectedCallback = null, bool createNoneEntry = false, string noneEntryLabel = "", bool includeExposedChildren = false);
        IUIDropdownMenu CreateDropdownMenu(VisualElement parent, string labelText, ButtonStyles buttonStyle = ButtonStyles.INSPECTOR_DROPDOWN, string name = "", string tooltip = "");
        IUIDropdownMenu CreateDropdownMenuLocalized(VisualElement parent, string labelKey, ButtonStyles buttonStyle = ButtonStyles.INSPECTOR_DROPDOWN, string name = "", string tooltip = "");
        IUIDropdownMenu CreateDropdownMenu(Button button);
        IUIContextMenu CreateContextMenu(VisualElement root);
        IUITable CreateTable(VisualElement parent, string[] labels, int[] widths, TableStyles style = TableStyles.DEFAULT, TableLabelStyles labelStyle = TableLabelStyles.DEFAULT, TableEntryStyles entryStyle = TableEntryStyles.DEFAULT, string name = "", IUITable.Selectability selectability = IUITable.Selectability.NONE);
        IUITableDragAndDropManipulator CreateTableDragAndDropManipulator<T>(IReferenceProvider referenceProvider, VisualElement visualTarget, VisualElement parent, List<IUITable> allTables, IUITable draggedFromTable, Func<T, IUITable, VisualElement> addFileToTableFunc) where T : class;
        IUISelection CreateSelection(VisualElement parent, ScrollViewMode scrollViewMode = ScrollViewMode.Vertical, ScrollViewStyles scrollViewStyle = ScrollViewStyles.DEFAULT, string name = "");
        IUISelection CreateTabSelection(VisualElement parent, bool isMultiSelection = false, string name = "");
        IUISelection CreateInspectorTabSelection(VisualElement parent, bool isMultiSelection = false, string name = "", SignalConnector signalConnector = null);
        IUISelectionEntry CreateSelectionEntry(VisualElement parent, Texture2D texture, bool isSelected,
            ButtonStyles styles = ButtonStyles.NONE, string name = "", string selectedLabelText = "", IUISelectionGroup selectionGroup = null, bool selfDeselectionEnabled = true, string subCaption = "");
        IUISelectionGroup CreateSelectionGroup(bool isSelectionRequired = true);
        VisualElement CreateSetApplicationPathGUI(VisualElement parent, string label, string buttonLabel, ISettingsSystem settingsSystem, string parameterKey, TextFieldStyles textFieldStyles = TextFieldStyles.DEFAULT, string name = "");
        VisualElement CreateSetPathGUI(VisualElement parent, string label, string extentionLabel, string[] extentions, out TextField textField, TextFieldStyles textFieldStyle = TextFieldStyles.DEFAULT, string name = "", string buttonLabel = "...");
        IUIPathsElement CreateSetPathsGUI(VisualElement parent, string label, string extentionLabel, string[] extentions, bool multiplePaths = true, TextFieldStyles textFieldStyle = TextFieldStyles.DEFAULT, string name = "", string buttonLabel = "...");
        IUIPathsElement CreateSetFolderPathGUI(VisualElement parent, string label, TextFieldStyles textFieldStyle = TextFieldStyles.DEFAULT, string name = "", string buttonLabel = "...");
        IUIMenuPage CreateMenuPage(VisualElement parent, string title);
        IUIMenuPage CreateMenuPageLocalized(VisualElement parent, string titleKey);
        IUISearchField CreateSearchField(VisualElement parent, string tooltip = "");
        IUIColorPicker CreateColorPicker(VisualElement parent, IUIColorField colorField = null, Action<Color> callback = null);
        IUIColorField CreateColorField(VisualElement parent, Color color, Action<Color> callback = null, string label = "");
        IUIColorField CreateInspectorColorField(VisualElement parent, Color color, Action<Color> callback = null, string label = "");
        void OpenFolderPathPanel(string title, string directory, Action<string> onPathSelected);
        Slider CreateInspectorSlider(VisualElement parent, float start, float end, bool showInputField = false, string unit = "", SignalConnector signalConnector = null);
        IUIVector3Slider CreateInspectorVector3Slider(VisualElement parent, float start, float end, bool showInputField = false, string unit = "", SignalConnector[] signalConnectors = null);
        Slider CreateSlider(VisualElement parent, string label, float start, float end, bool showInputField, SliderStyles styles = SliderStyles.DEFAULT, string unit = "");
        IUISignalConnector CreateSignalConnector(VisualElement parent, SignalConnector signalConnector);
        IUISignalConnector CreateInspectorSignalConnector(VisualElement parent, SignalConnector signalConnector, string label);
        /// <summary>
        /// With a bool as the third argument the call resolves to the overload below, because a
        /// bool doesn't convert to the Func. With only parent and selection type it resolves here.
        /// </summary>
        IUIHierarchyTreeView CreateHierachyTreeView(VisualElement parent, SelectionType selectionType = SelectionType.Multiple, Func<ObjectIdentifierData, IManipulator> addManipulator = null, bool isReorderable = false);
        IUIHierarchyTreeView CreateHierachyTreeView(VisualElement parent, SelectionType selectionType, bool isReorderable);
        IUITagSection CreateTagSection(VisualElement parent, HashSet<string> tags);
        IUITagSection CreateInspectorTagSection(VisualElement parent, HashSet<string> tags);
        IUITag CreateTag(VisualElement parent, string tag);
    }
}

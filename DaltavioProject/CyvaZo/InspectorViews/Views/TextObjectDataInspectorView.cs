/*
 * Builds the inspector for a text object: background, border, text source, font style, size,
 * colour, alignment and margin controls, each writing directly to the TextObjectData through its
 * Change/Set methods. Toggles that decide which fields exist (background, border, text source)
 * update the data, clear the window and call CreateInspectorEntries again, so the layout is always
 * rebuilt from current data. In asset mode, the asset dropdown's callback stores the asset id,
 * loading the asset first if needed. OnSelectAsset then fills the key dropdown from the asset's
 * text entries, and OnValueChanged stores the chosen key. The instance and both dropdowns live in
 * fields so these callbacks can reach them after building ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

using WorldBuilder.AssetManagment;
using WorldBuilder.Core;
using WorldBuilder.Core.Components;
using WorldBuilder.Core.Components.Inspectors;
using WorldBuilder.Core.Experience;
using WorldBuilder.Plugins;
using WorldBuilder.Plugins.UI;
using WorldBuilder.Plugins.UI.UIInspectorEntries;
using WorldBuilder.Processes;
using WorldBuilder.RunTest.Helper;
using WorldBuilder.Signals;
using WorldBuilder.UI;
using TMPro;

namespace CyvaZo.InspectorViews.Views
{
    public class TextObjectDataInspectorView : ScreenDataInspectorView
    {
        /// <summary>
        /// Set from the ScreenData on every build and read later by the asset and key callbacks, so
        /// it always points at the instance most recently shown.
        /// </summary>
        private TextObjectData m_TextObjectDataInstance;

        public override Type TypeOfDataComponent => typeof(TextObjectData);

        /// <summary>
        /// Holds the text keys of the selected asset. It is recreated on each asset-mode build and
        /// filled by OnSelectAsset.
        /// </summary>
        DropdownField m_KeyDropdownField;
        IUIAssetSelectionDropdownField m_SelectionDropdownField;
        /// <summary>
        /// Records the asset dropdown's index each time an asset is picked.
        /// </summary>
        int m_AssetIndex = 0;
        public TextObjectDataInspectorView(Texture2D icon) : base(icon) { }

        /// <summary>
        /// Adds the base screen entries first, then the text-specific ones. Several callbacks below
        /// call this method again after clearing the window, so every section must be built only
        /// from the current state of the data.
        /// </summary>
        protected override void CreateInspectorEntries(VisualElement window, IReferenceProvider referenceProvider, IUIElementFactory elementFactory, ScreenData instance)
        {
            base.CreateInspectorEntries(window, referenceProvider, elementFactory, instance);
            // A cast to TextObjectData throws if a different ScreenData is passed in.
            m_TextObjectDataInstance = (TextObjectData)instance;

            elementFactory.CreateLabel(window, "Background");
                // Tab 0 is On and tab 1 is Off. The initial tab is set from BackgroundEnable with
                // SelectNoNotify.
                IUISelection backgroundEnableSelection = elementFactory.CreateInspectorTabSelection(window, false, "");
                    // Rebuilding after the toggle is what adds or removes the colour field, since
                    // that field is created only while BackgroundEnable is true.
                    backgroundEnableSelection.Add("On", () => { m_TextObjectDataInstance.ChangeBackgroundVisibility(true); window.Clear(); CreateInspectorEntries(window, referenceProvider, elementFactory, instance); });
                    backgroundEnableSelection.Add("Off", () => { m_TextObjectDataInstance.ChangeBackgroundVisibility(false); window.Clear(); CreateInspectorEntries(window, referenceProvider, elementFactory, instance); });
                    backgroundEnableSelection.SelectNoNotify(m_TextObjectDataInstance.BackgroundEnable ? 0 : 1);
                if (m_TextObjectDataInstance.BackgroundEnable)
                    elementFactory.CreateInspectorColorField(window, m_TextObjectDataInstance.BackgroundColor, m_TextObjectDataInstance.ChangeBackgroundColor, "Background Color");

            elementFactory.CreateLabel(window, "Border");
                IUISelection borderEnableSelection = elementFactory.CreateInspectorTabSelection(window, false, "");
                // As with the background, the colour and width fields below exist only while
                // BorderEnable is true, so toggling rebuilds the window.
                borderEnableSelection.Add("On", () => { m_TextObjectDataInstance.ChangeBorderVisibility(true); window.Clear(); CreateInspectorEntries(window, referenceProvider, elementFactory, instance); });
                borderEnableSelection.Add("Off", () => { m_TextObjectDataInstance.ChangeBorderVisibility(false); window.Clear(); CreateInspectorEntries(window, referenceProvider, elementFactory, instance); });
                borderEnableSelection.SelectNoNotify(m_TextObjectDataInstance.BorderEnable ? 0 : 1);
                if (m_TextObjectDataInstance.BorderEnable)
                {
                    elementFactory.CreateInspectorColorField(window, m_TextObjectDataInstance.BorderColor, m_TextObjectDataInstance.ChangeBorderColor, "Border Color");
                    // The float-field callback ignores its first argument and passes the second,
                    // the new value, to ChangeBorderWidth. "cm" is the unit label.
                    elementFactory.CreateInspectorFloatField(window, "Border Width", m_TextObjectDataInstance.BorderWidth, (x, y) => m_TextObjectDataInstance.ChangeBorderWidth(y), "cm");
                }

            elementFactory.CreateLabel(window, "Text Source");
                // textContainer holds the free-text field and textAssetContainer holds the asset
                // and key dropdowns. On each build only one of them is filled, chosen by
                // UseTextAsset.
                VisualElement textContainerMaster = elementFactory.CreateContainer(window);
                    VisualElement textContainer = elementFactory.CreateContainer(textContainerMaster);
                    VisualElement textAssetContainer = elementFactory.CreateContainer(textContainerMaster);
                // Tab 0 is Input and tab 1 is Asset, matching the SelectNoNotify call after this
                // section.
                IUISelection textSourceSelection = elementFactory.CreateInspectorTabSelection(textContainerMaster, false);
                textSourceSelection.Add("Input", () =>
                {
                    // These visibility changes are immediately replaced by the rebuild below,
                    // which recreates both containers from the new UseTextAsset value.
                    textContainer.visible = true;
                    textContainer.SetEnabled(true);
                    textAssetContainer.visible = false;
                    textAssetContainer.SetEnabled(false);

                    m_TextObjectDataInstance.SetUseAsset(false); 
                    window.Clear(); 
                    CreateInspectorEntries(window, referenceProvider, elementFactory, instance); 
                });
                textSourceSelection.Add("Asset", () =>
                {
                    textContainer.visible = false;
                    textContainer.SetEnabled(false);
                    textAssetContainer.visible = true;
                    textAssetContainer.SetEnabled(true);
                    m_TextObjectDataInstance.SetUseAsset(true); 
                    window.Clear(); 
                    CreateInspectorEntries(window, referenceProvider, elementFactory, instance); 
                });

                textContainer.BringToFront();
                textAssetContainer.BringToFront();

                if (m_TextObjectDataInstance.UseTextAsset)
                {
                    // A null or empty stored id becomes Guid.Empty. A non-empty string that is not
                    // a valid GUID makes Guid.Parse throw.
                    var guid = string.IsNullOrEmpty(m_TextObjectDataInstance.TextAssetGuid)? default : System.Guid.Parse(m_TextObjectDataInstance.TextAssetGuid);
                    // The dropdown starts with the default Guid. The real selection is applied
                    // later with SetValue. A loaded asset is stored and its keys listed right
                    // away; otherwise OnAssetLoaded is subscribed and Load is started, and the
                    // keys appear when loading finishes.
                    m_SelectionDropdownField = elementFactory.CreateInspectorAssetSelectionDropdownField(textAssetContainer, WorldBuilder.AssetManagment.AssetTypes.BuildInText, "Text Asset", default(System.Guid), (asset) => {
                        m_AssetIndex = m_SelectionDropdownField.GetIndex();
                        if (asset.IsLoaded)
                        {
                            m_TextObjectDataInstance.SetAsset(asset.MetaData.Id);
                            OnSelectAsset();
                        }
                        else
                        {
                            asset.OnAssetLoaded += OnAssetLoaded;
                            asset.Load();
                        }
                    }, false);
                    // Searches every BuildInText asset so the stored asset's position can be
                    // found.
                    var assetsFound = WorldBuilder.AssetManagment.AssetDatabase.Instance.Search(new List<WorldBuilder.AssetManagment.AssetTypes>() { WorldBuilder.AssetManagment.AssetTypes.BuildInText }, null, null, WorldBuilder.AssetManagment.IAssetDatabase.SearchOptions.None);
                    var nameList = assetsFound.Select(x => x.MetaData.Name).ToList();

                    // If the stored id is Guid.Empty or not among the results, FindIndex returns
                    // -1, which is clamped to 0, the first asset.
                    var index = assetsFound.FindIndex(x => x.MetaData.Id == guid);
                    if (index < 0)
                        index = 0;

                    // Created with no choices; OnSelectAsset fills them once an asset's text data
                    // is available. Each chosen key goes to OnValueChanged.
                    m_KeyDropdownField = elementFactory.CreateInspectorDropdownField(textAssetContainer, "Key", new List<string>(), 0);
                    m_KeyDropdownField.RegisterValueChangedCallback(OnValueChanged);

                    // The stored asset is re-applied only when an id was actually stored, so
                    // Guid.Empty is never written.
                    if (guid != default(System.Guid))
                    {
                        m_TextObjectDataInstance.SetAsset(guid);
                    }
                    // This comes last, after m_KeyDropdownField exists, because the selection
                    // callback can reach OnSelectAsset, which writes to that field.
                    m_SelectionDropdownField.SetValue(index);
                }
                else
                {
                    // A null text is shown as an empty string. Each edit passes the new value, the
                    // second argument, to ChangeText.
                    TextField textfield = elementFactory.CreateInspectorTextField(textContainer, "Text Input", string.IsNullOrEmpty(m_TextObjectDataInstance.Text) ? "" : m_TextObjectDataInstance.Text,
                        (x, y) =>
                        {
                            m_TextObjectDataInstance.ChangeText(y);
                        });
                    textfield.multiline = true;
                    textfield.style.minHeight = 70;
                }
                // 1 shows the Asset tab and 0 shows Input, matching the order in which the tabs
                // were added.
                textSourceSelection.SelectNoNotify(m_TextObjectDataInstance.UseTextAsset? 1 : 0);

            elementFactory.CreateLabel(window, "Font Style");
            VisualElement fontStyleContainer = elementFactory.CreateContainer(window, ContainerStyles.Row);
                // Unlike the other tab selections, each button here gets two actions: one turns
                // its style on and the other turns it off.
                IUISelection fontStyleSelection = elementFactory.CreateInspectorTabSelection(fontStyleContainer, true);
                    Texture2D iconBold = referenceProvider.IconProvider.GetIconByName("Bold");
                    fontStyleSelection.Add("", iconBold,
                                () => m_TextObjectDataInstance.ChangeTextFontStyleBold(true),
                                () => m_TextObjectDataInstance.ChangeTextFontStyleBold(false));

                    Texture2D iconItalic = referenceProvider.IconProvider.GetIconByName("Italic");
                    fontStyleSelection.Add("", iconItalic,
                                () => m_TextObjectDataInstance.ChangeTextFontStyleItalic(true),
                                () => m_TextObjectDataInstance.ChangeTextFontStyleItalic(false));

                    Texture2D iconUnderline = referenceProvider.IconProvider.GetIconByName("Underline");
                    fontStyleSelection.Add("", iconUnderline,
                                () => m_TextObjectDataInstance.ChangeTextFontStyleUnderline(true),
                                () => m_TextObjectDataInstance.ChangeTextFontStyleUnderline(false));

                    Texture2D iconStrikethrought = referenceProvider.IconProvider.GetIconByName("Strikethrought");
                    fontStyleSelection.Add("", iconStrikethrought,
                                () => m_TextObjectDataInstance.ChangeTextFontStyleStrikethrough(true),
                                () => m_TextObjectDataInstance.ChangeTextFontStyleStrikethrough(false));
                    // Indexes follow the Add order: 0 bold, 1 italic, 2 underline, 3
                    // strikethrough. Each active style gets its own SelectNoNotify call, so
                    // several can be set at once.
                    if (m_TextObjectDataInstance.Bold) fontStyleSelection.SelectNoNotify(0);
                    if (m_TextObjectDataInstance.Italic) fontStyleSelection.SelectNoNotify(1);
                    if (m_TextObjectDataInstance.Underline) fontStyleSelection.SelectNoNotify(2);
                    if (m_TextObjectDataInstance.Strikethrough) fontStyleSelection.SelectNoNotify(3);

                elementFactory.CreateSpaceHorizontal(fontStyleContainer);

            // The new size is the second callback argument; the first is ignored.
            elementFactory.CreateInspectorFloatField(window, "Font Size", m_TextObjectDataInstance.FontSize, (x, y) => m_TextObjectDataInstance.ChangeFontSize(y));
            elementFactory.CreateInspectorColorField(window, m_TextObjectDataInstance.TextColor, m_TextObjectDataInstance.ChangeTextColor, "Text Color");

            elementFactory.CreateLabel(window, "Horizontal Text Alignment");
            VisualElement horizontalAlignmentContainer = elementFactory.CreateContainer(window, ContainerStyles.Row);
                IUISelection horizontalAlignmentSelection = elementFactory.CreateInspectorTabSelection(horizontalAlignmentContainer, false);
                    Texture2D iconAlignLeft = referenceProvider.IconProvider.GetIconByName("AlignLeft");
                    horizontalAlignmentSelection.Add("#ALIGN_TOP", iconAlignLeft, () => m_TextObjectDataInstance.ChangeAligmentHorizontal(HorizontalAlignmentOptions.Left));

                    Texture2D iconAlignCenter = referenceProvider.IconProvider.GetIconByName("AlignCenter");
                    horizontalAlignmentSelection.Add("#ALIGN_CENTER", iconAlignCenter, () => m_TextObjectDataInstance.ChangeAligmentHorizontal(HorizontalAlignmentOptions.Center));

                    Texture2D iconAlignRight = referenceProvider.IconProvider.GetIconByName("AlignRight");
                    horizontalAlignmentSelection.Add("#ALIGN_BOTTOM", iconAlignRight, () => m_TextObjectDataInstance.ChangeAligmentHorizontal(HorizontalAlignmentOptions.Right));

                    Texture2D iconAlignJustify = referenceProvider.IconProvider.GetIconByName("AlignJustify");
                    horizontalAlignmentSelection.Add("#ALIGN_JUSTIFY", iconAlignJustify, () => m_TextObjectDataInstance.ChangeAligmentHorizontal(HorizontalAlignmentOptions.Justified));

                    Texture2D iconAlignFlush = referenceProvider.IconProvider.GetIconByName("AlignFlush");
                    horizontalAlignmentSelection.Add("#ALIGN_FLUSH", iconAlignFlush, () => m_TextObjectDataInstance.ChangeAligmentHorizontal(HorizontalAlignmentOptions.Flush));

                    Texture2D iconAlignGeometryCenter = referenceProvider.IconProvider.GetIconByName("AlignGeometryCenter");
                    horizontalAlignmentSelection.Add("#ALIGN_GEOMETRY_CENTER", iconAlignGeometryCenter, () => m_TextObjectDataInstance.ChangeAligmentHorizontal(HorizontalAlignmentOptions.Geometry));
                    // Indexes follow the Add order: Left 0 to Geometry 5. If the stored alignment
                    // is none of these six values, no tab is preset.
                    if (m_TextObjectDataInstance.HorizontalAlignment == HorizontalAlignmentOptions.Left) horizontalAlignmentSelection.SelectNoNotify(0);
                    if (m_TextObjectDataInstance.HorizontalAlignment == HorizontalAlignmentOptions.Center) horizontalAlignmentSelection.SelectNoNotify(1);
                    if (m_TextObjectDataInstance.HorizontalAlignment == HorizontalAlignmentOptions.Right) horizontalAlignmentSelection.SelectNoNotify(2);
                    if (m_TextObjectDataInstance.HorizontalAlignment == HorizontalAlignmentOptions.Justified) horizontalAlignmentSelection.SelectNoNotify(3);
                    if (m_TextObjectDataInstance.HorizontalAlignment == HorizontalAlignmentOptions.Flush) horizontalAlignmentSelection.SelectNoNotify(4);
                    if (m_TextObjectDataInstance.HorizontalAlignment == HorizontalAlignmentOptions.Geometry) horizontalAlignmentSelection.SelectNoNotify(5);

                elementFactory.CreateSpaceHorizontal(horizontalAlignmentContainer);

            elementFactory.CreateLabel(window, "Vertical Text Alignment");
            VisualElement verticalAlignmentContainer = elementFactory.CreateContainer(window, ContainerStyles.Row);
                IUISelection verticalAlignmentSelection = elementFactory.CreateInspectorTabSelection(verticalAlignmentContainer, false);
                    Texture2D iconAlignTop = referenceProvider.IconProvider.GetIconByName("AlignTop");
                    verticalAlignmentSelection.Add("#ALIGN_TOP", iconAlignTop, () => m_TextObjectDataInstance.ChangeAligmentVertical(VerticalAlignmentOptions.Top));

                    Texture2D iconAlignMiddle = referenceProvider.IconProvider.GetIconByName("AlignMiddle");
                    verticalAlignmentSelection.Add("#ALIGN_MIDDLE", iconAlignMiddle, () => m_TextObjectDataInstance.ChangeAligmentVertical(VerticalAlignmentOptions.Middle));

                    Texture2D iconAlignBottom = referenceProvider.IconProvider.GetIconByName("AlignBottom");
                    verticalAlignmentSelection.Add("#ALIGN_BOTTOM", iconAlignBottom, () => m_TextObjectDataInstance.ChangeAligmentVertical(VerticalAlignmentOptions.Bottom));

                    // Top is 0, Middle 1 and Bottom 2, in the Add order above.
                    if (m_TextObjectDataInstance.VerticalAlignment == VerticalAlignmentOptions.Top) verticalAlignmentSelection.SelectNoNotify(0);
                    if (m_TextObjectDataInstance.VerticalAlignment == VerticalAlignmentOptions.Middle) verticalAlignmentSelection.SelectNoNotify(1);
                    if (m_TextObjectDataInstance.VerticalAlignment == VerticalAlignmentOptions.Bottom) verticalAlignmentSelection.SelectNoNotify(2);

                elementFactory.CreateSpaceHorizontal(verticalAlignmentContainer);

            // Each margin field copies the whole Margin Vector4, replaces one component and writes
            // the vector back. Since Vector4 is a struct, changing the copy alone would not affect
            // the data. The mapping is x left, y top, z right, w bottom. For example, with margin
            // (1,2,3,4), setting Margin Top to 5 writes (1,5,3,4).
            elementFactory.CreateInspectorFloatField(window, "Margin Left", m_TextObjectDataInstance.Margin.x, (x, y) => { Vector4 margin = m_TextObjectDataInstance.Margin; margin.x = y; m_TextObjectDataInstance.ChangeTextMargin(margin); });
            elementFactory.CreateInspectorFloatField(window, "Margin Top", m_TextObjectDataInstance.Margin.y, (x, y) => { Vector4 margin = m_TextObjectDataInstance.Margin; margin.y = y; m_TextObjectDataInstance.ChangeTextMargin(margin); }); 
            elementFactory.CreateInspectorFloatField(window, "Margin Right", m_TextObjectDataInstance.Margin.z, (x, y) => { Vector4 margin = m_TextObjectDataInstance.Margin; margin.z = y; m_TextObjectDataInstance.ChangeTextMargin(margin); });
            elementFactory.CreateInspectorFloatField(window, "Margin Bottom", m_TextObjectDataInstance.Margin.w, (x, y) => { Vector4 margin = m_TextObjectDataInstance.Margin; margin.w = y; m_TextObjectDataInstance.ChangeTextMargin(margin); });
        }

        /// <summary>
        /// Runs when an asset that was not loaded at selection time finishes loading. It stores the
        /// asset's id, refreshes the key list, then unsubscribes, so one load request triggers this
        /// handler only once.
        /// </summary>
        private void OnAssetLoaded(Asset asset)
        {
            m_TextObjectDataInstance?.SetAsset(asset.MetaData.Id);
            OnSelectAsset();
            asset.OnAssetLoaded -= OnAssetLoaded;
        }

        /// <summary>
        /// Rebuilds the key choices from the current asset's TextData. There are three cases: no
        /// data gives an empty list, data with zero entries gives a single "Plane Text" choice, and
        /// otherwise every key of TextLibrary is listed in enumeration order.
        /// </summary>
        private void OnSelectAsset()
        {
            var textData = m_TextObjectDataInstance.TextData;
            var textKeys = new List<string>();

            if (textData == null)
            {
                m_KeyDropdownField.choices = textKeys;
                // With an empty choice list, index 0 points at no entry.
                m_KeyDropdownField.index = 0;
            }
            else if (textData.EntriesCount == 0)
            {
                textKeys.Add("Plane Text");
                m_KeyDropdownField.choices = textKeys;
                m_KeyDropdownField.index = 0;
                // An asset with no entries falls back to a single choice, and the fixed key "key"
                // is stored on the data.
                m_TextObjectDataInstance.SetAssetText("key");
            }
            else
            {
                foreach (var textEntry in textData.TextLibrary)
                {
                    textKeys.Add(textEntry.Key);
                }

                // Reselects the stored key. For example, with keys [a, b, c], a stored "c" gives
                // 2, while a stored "z" gives -1 and an empty key gives 0; -1 is then clamped to
                // 0.
                var index = string.IsNullOrEmpty(m_TextObjectDataInstance.TextKey) ? 0 : textKeys.IndexOf(m_TextObjectDataInstance.TextKey);
                if (index < 0) 
                    index = 0;

                m_KeyDropdownField.choices = textKeys;
                m_KeyDropdownField.index = index;
            }
        }

        private void OnValueChanged(ChangeEvent<string> evt)
        {
            // The chosen choice string is stored as the instance's text key.
            m_TextObjectDataInstance.SetAssetText(evt.newValue);
        }
    }
}

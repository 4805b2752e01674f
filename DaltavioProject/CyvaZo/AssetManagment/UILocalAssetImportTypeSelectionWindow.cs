/*
 * Shows a full-size window with one large button per importable asset type, mounted under the HUD
 * element named "HUD". Clicking a type button opens that type's import panel through the static
 * importer and then closes this window. The window and its parent are kept in fields so the close
 * button and the type buttons can remove it later. Nothing is shown if the HUD element is missing.
 */
using UnityEngine;
using UnityEngine.UIElements;
using System.Collections.Generic;
using WorldBuilder.Plugins;
using WorldBuilder.Core;
using WorldBuilder.AssetManagment;
using WorldBuilder.Plugins.UI;
using UI = WorldBuilder.UI;

namespace CyvaZo.AssetManagment
{
    public class UILocalAssetImportTypeSelectionWindow
    {
        private const string PARENT_NAME = "HUD";

        private VisualElement m_Window = null;
        private VisualElement m_Parent = null;
        /// <summary>
        /// Only image sequences get a subcaption; all other types get a null subcaption key.
        /// </summary>
        private Dictionary<AssetTypes, string> m_SubcaptionKeyByAssetType = new Dictionary<AssetTypes, string>()
        {
            {AssetTypes.ImageSequence, "IMPORT_IMAGE_SEQUENCE_SUBCAPTION"}
        };

        public void CreateWindow(IReferenceProvider referenceProvider, AssetTypes[] importAssetTypes)
        {
            var elementFactory = referenceProvider.ElementFactory;
            m_Parent = referenceProvider.HUD_UIRoot.Q(PARENT_NAME);
            // Without the HUD element no window is created and m_Window keeps its previous value.
            if (m_Parent == null) return;

            // Each call overwrites m_Window, so CloseWindow only removes the most recently created
            // window.
            m_Window = elementFactory.CreateWindow(m_Parent, UI.WindowStyles.Max, "LocalAssetImportTypeSelectionWindow");
            CreateUpperArea(referenceProvider, elementFactory, m_Window);

            var buttonsContainer = elementFactory.CreateContainer(m_Window, UI.ContainerStyles.Horizontal | UI.ContainerStyles.Padding12);
            CreateImportButtons(referenceProvider, elementFactory, buttonsContainer, importAssetTypes);
        }

        private void CloseWindow()
        {
            if (m_Window != null)
            {
                if (m_Parent != null)
                {
                    var windowParent = m_Window.parent;
                    // Removes the element that wraps the window, not the window itself. This
                    // relies on that wrapper being a direct child of m_Parent.
                    if (windowParent != null) m_Parent.Remove(windowParent);
                }
            }

            // Cleared in every case, so a second close does nothing.
            m_Window = null;
        }

        private void CreateUpperArea(IReferenceProvider referenceProvider, IUIElementFactory elementFactory, VisualElement window)
        {
            VisualElement upperMenu = elementFactory.CreateContainer(window, UI.ContainerStyles.Horizontal);
            upperMenu.style.justifyContent = Justify.FlexStart;
            upperMenu.style.marginLeft = 10f;

            elementFactory.CreateLabelLocalized(upperMenu, "SELECT_ASSET_TYPE_WINDOW_HEADING", UI.LabelStyles.Type1);
            elementFactory.CreateSpaceHorizontal(upperMenu, 0f);
            elementFactory.CreateHelpButton(upperMenu, "world-builder-import-asset-type", UI.HelpButtonStyles.Small, "", true);

            var closeButton = elementFactory.CreateButton(upperMenu, "", UI.ButtonStyles.Type9, "", "", referenceProvider.IconProvider.GetIconByName("Close2"));
            closeButton.clicked += CloseWindow;
        }

        private void CreateImportButtons(IReferenceProvider referenceProvider, IUIElementFactory elementFactory, VisualElement parent, AssetTypes[] importAssetTypes)
        {
            for (int i = 0; i < importAssetTypes.Length; i++)
            {
                // Declared inside the loop, so each click handler captures its own asset type
                // rather than the loop's last value.
                AssetTypes assetType = importAssetTypes[i];

                string subCaptionkey = null;
                if (m_SubcaptionKeyByAssetType.ContainsKey(assetType))
                    subCaptionkey = m_SubcaptionKeyByAssetType[assetType];

                UI.ButtonStyles style = UI.ButtonStyles.Type7 | UI.ButtonStyles.Big | UI.ButtonStyles.BackgroundColorTransparentGray;

                var button = elementFactory.CreateButtonLocalized(parent, referenceProvider.AssetDataProvider.GetNameLocalizationKeyForAssetType(assetType), style, "", "",
                    referenceProvider.AssetDataProvider.GetIconByAssetType(assetType), null, subCaptionkey);

                button.clicked += () =>
                {
                    // Opens the import panel before closing, so the panel does not depend on this
                    // window still being present.
                    UILocalAssetImporter.OpenImportPanel(assetType);
                    CloseWindow();
                };
            }
        }
    }
}

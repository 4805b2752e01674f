/*
 * Builds the import form for every asset type except scripts, which are handed to a separate
 * script panel instead. It opens a popup with a left column for name, description, icon and
 * thumbnails, a right column for creator details and license, and an asset path list below. On
 * Import it reads the fields into an ImportData and passes it to the caller's callback. The static
 * provider is set on each CreateImportPanel call and is also read by the extension helpers, so the
 * label helper returns null until a panel has been created once.
 */
using Daltavio.Unity.UIHelpers;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UIElements;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core.Localization;
using WorldBuilder.Plugins;
using WorldBuilder.UI;
using UI = WorldBuilder.UI;
using WorldBuilder.Vectors;

namespace CyvaZo.AssetManagment
{
    public static class UILocalAssetImportPanel
    {
        private const string ASSET_PATH_TEXT_FIELD_STYLE_NAME = "text-field-import-asset-path";

        /// <summary>
        /// Overwritten on every CreateImportPanel call and read later by ExtentionLabelByAssetType,
        /// so it always refers to the most recent caller's provider.
        /// </summary>
        private static IReferenceProvider m_ReferenceProvider;

        public static void CreateImportPanel(IReferenceProvider referenceProvider, AssetTypes assetType, ImportData preFilledData, Action<ImportData> importFunction)
        {
            m_ReferenceProvider = referenceProvider;

            // Scripts return early: the pre-filled data and importFunction are not used on this
            // path.
            bool isScript = assetType == AssetTypes.Script;
            if (isScript)
            {
                UICreateOrImportScriptAssetPanel.CreateWindow(referenceProvider);
                return;
            }

            var elementFactory = m_ReferenceProvider.ElementFactory;
            var popupSystem = m_ReferenceProvider.PopupSystem;

            var localizationSystem = m_ReferenceProvider.LocalizationSystem;
            var importButton = new PopupButton { label = "Import", type = PopupButtonType.Normal };
            var cancelButton = new PopupButton { label = "Cancel" };

            var popupButtons = new PopupButton[] { importButton, cancelButton };

            // The title joins two localized strings, e.g. the "IMPORT" text followed by the
            // localized name of the asset type, separated by a space.
            var windowTitle = $"{localizationSystem.Localize("IMPORT")} {localizationSystem.Localize(m_ReferenceProvider.AssetDataProvider.GetNameLocalizationKeyForAssetType(assetType))}";
            var window = popupSystem.ShowEmptyPopup(windowTitle, popupButtons);

            var mainContainer = elementFactory.CreateContainer(window, UI.ContainerStyles.Horizontal);
            var leftContainer = elementFactory.CreateContainer(mainContainer, UI.ContainerStyles.Padding12);
            // Both columns get the same fixed width of 400, so the popup is about 800 units wide
            // plus the separator.
            leftContainer.style.width = 400;

            elementFactory.CreateSeperatorVertical(mainContainer);

            var rightContainer = elementFactory.CreateContainer(mainContainer, UI.ContainerStyles.Padding12);
            rightContainer.style.width = 400;

            elementFactory.CreateSpaceVertical(window, 0f);

            var nameTextField = elementFactory.CreateTextField(leftContainer, "Name", UI.TextFieldStyles.Short);
            var descriptionTextField = elementFactory.CreateTextField(leftContainer, "Description");
            descriptionTextField.multiline = true;

            //Icon
            elementFactory.CreateSetPathGUI(leftContainer, "Icon", ExtentionLabelByAssetType(AssetTypes.Image), ExtentionsByAssetType(AssetTypes.Image), out var iconPathTextField);


            // Thumbnails accept both plain and HDRI images. The extension list built for them
            // passes excludeWebP, so "webp" is dropped from each type's list where it appears.
            var thumbnailExtendionList = new List<AssetTypes>() { AssetTypes.Image, AssetTypes.HDRIImage };

            //Thumbnails
            var thumbnailPathsElement = m_ReferenceProvider.ElementFactory.CreateSetPathsGUI(leftContainer, "Thumbnails", ExtentionLabelByAssetTypes(thumbnailExtendionList),
                ExtentionsByAssetTypes(thumbnailExtendionList, true), true, UI.TextFieldStyles.Default);
            thumbnailPathsElement.TextField.style.flexGrow = 1;

            var creatorNameTextField = elementFactory.CreateTextField(rightContainer, "Creator name", UI.TextFieldStyles.Short);
            // Only the creator fields and the license are pre-filled; name, description, icon and
            // asset paths always start empty.
            creatorNameTextField.value = preFilledData.CreatorName;

            //Icon Path
            elementFactory.CreateSetPathGUI(rightContainer, "Creator icon", ExtentionLabelByAssetType(AssetTypes.Image), ExtentionsByAssetType(AssetTypes.Image), out var creatorIconPathTextField);
            creatorIconPathTextField.value = preFilledData.CreatorIconPath;

            var creatorUrlTextField = elementFactory.CreateTextField(rightContainer, "Creator url");
            creatorUrlTextField.value = preFilledData.CreatorUrl;

            var licenseTextField = elementFactory.CreateTextField(rightContainer, "License", UI.TextFieldStyles.Short);
            licenseTextField.value = preFilledData.License;

            //Paths to import
            var pathsElement = m_ReferenceProvider.ElementFactory.CreateSetPathsGUI(window, "Asset path", ExtentionLabelByAssetType(assetType), ExtentionsByAssetType(assetType), true);
            // The asset path field sits under both columns and gets an extra style class so the
            // stylesheet can target it.
            pathsElement.TextField.style.width = 500;
            pathsElement.TextField.AddToClassList(ASSET_PATH_TEXT_FIELD_STYLE_NAME);


           elementFactory.CreateSpaceVertical(window, 35f);

            // Field values are read when the button is clicked, not when the panel is built, so
            // later edits are included. Each click builds a new ImportData and calls the callback
            // again. No validation happens here, and empty fields pass through as they are.
            importButton.onClick += () =>
            {
                //Import functionality
                var importData = new ImportData(assetType, nameTextField.value, descriptionTextField.value, iconPathTextField.value,
                    thumbnailPathsElement.Paths, creatorNameTextField.value, creatorIconPathTextField.value, creatorUrlTextField.value, 
                    licenseTextField.value, pathsElement.Paths);

                importFunction?.Invoke(importData);
            };
        }

        /// <summary>
        /// Returns null if no panel has been created yet, because the provider is only set in
        /// CreateImportPanel.
        /// </summary>
        internal static string ExtentionLabelByAssetType(AssetTypes assetType)
        {
            if (m_ReferenceProvider == null) return null;

            var key = m_ReferenceProvider.AssetDataProvider.GetNameLocalizationKeyForAssetType(assetType);
            return m_ReferenceProvider.LocalizationSystem.Localize(key);
        }
        /// <summary>
        /// ImageSequence returns its own endings followed by all image endings, and excludeWebP has
        /// no effect on that branch. For other types, only the first entry that is exactly "webp"
        /// is removed, so casing matters.
        /// </summary>
        internal static string[] ExtentionsByAssetType(AssetTypes assetType, bool excludeWebP = false)
        {
            var extentionList = new List<string>();

            if (assetType == AssetTypes.ImageSequence)
            {
                extentionList.AddRange(AssetTypeSettings.GetFileEndingsByAssetType(AssetTypes.ImageSequence));
                extentionList.AddRange(AssetTypeSettings.GetFileEndingsByAssetType(AssetTypes.Image));
            }
            else
            {
                extentionList = Enumerable.ToList(AssetTypeSettings.GetFileEndingsByAssetType(assetType));

                if (excludeWebP)
                {
                    int webPIndex = extentionList.IndexOf("webp");
                    if (webPIndex != -1) extentionList.RemoveAt(webPIndex);
                }
            }

            return extentionList.ToArray();
        }

        /// <summary>
        /// Joins the localized labels with ", " and trims the final separator, e.g. [Image,
        /// HDRIImage] gives "&lt;image label&gt;, &lt;hdri label&gt;". An empty list returns an
        /// empty string.
        /// </summary>
        private static string ExtentionLabelByAssetTypes(List<AssetTypes> assetTypes)
        {
            string labels = string.Empty;

            foreach (var item in assetTypes)
            {
                labels += ExtentionLabelByAssetType(item);
                labels += ", ";
            }

            if (labels.Length >= 2) labels = labels.Remove(labels.Length - 2);
            return labels;
        }
        /// <summary>
        /// Concatenates each type's endings in list order without removing duplicates, passing
        /// excludeWebP on to each type.
        /// </summary>
        private static string[] ExtentionsByAssetTypes(List<AssetTypes> assetTypes, bool excludeWebP = false)
        {
            List<string> extentionList = new List<string>();

            foreach (var item in assetTypes)
            {
                extentionList.AddRange(ExtentionsByAssetType(item, excludeWebP).ToList());
            }

            return extentionList.ToArray();
        }
    }
}

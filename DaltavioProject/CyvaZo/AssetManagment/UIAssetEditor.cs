/*
 * Shows a popup for editing an asset's name and description and for choosing a replacement file.
 * On save, the metadata file in the local folder is rewritten. If a new path was picked, the old
 * payload is deleted, the asset is unloaded and removed from the database, and the new file is
 * imported under the same Id. When the import finishes, the asset's icons are reloaded and the
 * importer's event is raised, so LocalAssetsProvider.AddAsset registers the asset again.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.AssetManagment;
using WorldBuilder.Plugins;
using WorldBuilder.Plugins.UI;
using WorldBuilder.UI;

namespace CyvaZo.AssetManagment
{
    /// <summary>
    /// UI script for creating an edit window for a given asset, with fields for name and description.
    /// </summary>
    public static class UIAssetEditor
    {
        public static void ShowEditWindow(IReferenceProvider referenceProvider, Asset asset)
        {
            IUIElementFactory elementFactory = referenceProvider.ElementFactory;
            IPopupSystem popupSystem = referenceProvider.PopupSystem;
            // Only the save button gets a handler. Cancel has none here.
            PopupButton saveButton = new PopupButton() { label = "Save", type = PopupButtonType.Ok };
            PopupButton[] popupButtons = new PopupButton[2] { saveButton, new PopupButton() { label = "Cancel" } };
            VisualElement popupContent = popupSystem.ShowEmptyPopup("Edit Asset", popupButtons);

            VisualElement container = elementFactory.CreateContainer(popupContent, ContainerStyles.StyleVertical | ContainerStyles.StyleSpacing);
            // Inserted at child index 1 rather than appended, so it follows the popup's first
            // child.
            popupContent.Insert(1, container);
            container.style.width = 400;

            TextField nameTextField = elementFactory.CreateTextFieldLocalized(container, "ASSET_NAME", TextFieldStyles.TitleCenter);
            nameTextField.value = asset.MetaData.Name;
            TextField descriptionTextField = elementFactory.CreateTextFieldLocalized(container, "ASSET_DESCRIPTION", TextFieldStyles.TitleCenter);
            descriptionTextField.value = asset.MetaData.Description;

            // The file picker only offers file endings valid for this asset's type. Its text field
            // is read when the user saves.
            elementFactory.CreateSetPathGUI(container, "Replace/Update Asset",
                referenceProvider.AssetDataProvider.GetNameLocalizationKeyForAssetType(asset.MetaData.AssetType), 
                AssetTypeSettings.GetFileEndingsByAssetType(asset.MetaData.AssetType), out TextField assetPathTextField);

            // The field values are read when the button is clicked, not when the popup is built.
            saveButton.onClick += () => Save(referenceProvider, asset, nameTextField.value, descriptionTextField.value, assetPathTextField.value);
        }

        private static void Save(IReferenceProvider referenceProvider, Asset asset, string name, string description, string assetPath)
        {
            ChangeAndSaveMetaData(referenceProvider, asset, name, description);
            ChangeAndSaveAsset(referenceProvider, asset, assetPath);
            // Runs even when no new path was given, because the name or description may have
            // changed.
            referenceProvider.AssetDatabase.SetIsDirty(true);
        }

        private static void ChangeAndSaveMetaData(IReferenceProvider referenceProvider, Asset asset, string name, string description)
        {
            asset.MetaData.ChangeName(name);
            asset.MetaData.ChangeDescription(description);

            // "Local" must match LocalAssetsProvider.LOCAL_ASSETS_FOLDER_NAME, or the metadata is
            // written where the provider never looks.
            string metaDataFilePath = AssetMetaFileHandler.GenerateAssetMetaFilePath(referenceProvider.Project, "Local", asset.MetaData);
            if (File.Exists(metaDataFilePath))
            {
                File.Delete(metaDataFilePath);
            }
            AssetMetaFileHandler.Save(metaDataFilePath, asset.MetaData);
        }

        private static void ChangeAndSaveAsset(IReferenceProvider referenceProvider, Asset asset, string assetPath)
        {
            string assetFilePath = AssetFileHandler.GenerateAssetFilePath(referenceProvider.Project, "Local", asset.MetaData);

            // An empty path keeps the current payload, so only the metadata changes.
            if (!string.IsNullOrEmpty(assetPath))
            {
                if (File.Exists(assetFilePath))
                {
                    File.Delete(assetFilePath);
                }
                asset.Unload();
                referenceProvider.AssetDatabase.RemoveAsset(asset);
                // The target path was computed from the metadata before the delete, so the new
                // file lands at the same path and under the same Id.
                AssetImportHandler.ImportAsset(referenceProvider, asset.MetaData.AssetType, assetFilePath, new System.Collections.Generic.List<string>() { assetPath }, asset.MetaData.Id, (id) => OnAssetImported(asset, id));
            }
        }

        private static void OnAssetImported(Asset asset, System.Guid id)
        {
            asset.MetaData.LoadIconAndThumbnails();
            // Raises the same event as a fresh import. The provider then re-adds the asset it
            // removed from the database in ChangeAndSaveAsset.
            UILocalAssetImporter.InvokeOnAssetImported(id);
        }
    }
}

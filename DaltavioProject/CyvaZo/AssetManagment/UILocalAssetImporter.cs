/*
 * Coordinates local asset import. Setup stores the provider and adds an Import button that opens
 * the type selection window. Choosing a type calls OpenImportPanel, which pre-fills the creator
 * fields from project settings and opens the form with Import as its callback. Import first loads
 * the icon, creator icon and image thumbnails in one container process, then builds thumbnails
 * from them. It then imports one asset (image sequences) or several, and finally writes the
 * creator fields back to project settings. Every public entry point returns early until Setup has
 * run with a non-null provider.
 */
using Daltavio.Processes;
using CyvaZo.AssetManagment;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core;
using WorldBuilder.Core.Processes;
using WorldBuilder.Plugins;
using WorldBuilder.Settings;
using WorldBuilder.UI;
using UI = WorldBuilder.UI;
using WorldBuilder.Vectors;

namespace CyvaZo.AssetManagment
{
    public static class UILocalAssetImporter
    {
        /// <summary>
        /// Raised through InvokeOnAssetImported, and also handed to AssetImportHandler.ImportAsset
        /// for each imported asset.
        /// </summary>
        public static event Action<Guid> OnAssetImported = null;

        private static IReferenceProvider m_ReferenceProvider = null;
        /// <summary>
        /// These are the types offered in the selection window, in button order. Script is routed
        /// to its own panel by the import panel.
        /// </summary>
        private static AssetTypes[] m_ImportAssetTypes = new AssetTypes[]
        {
            AssetTypes.StaticObject,
            AssetTypes.Image,
            AssetTypes.HDRIImage,
            AssetTypes.Ultimap,
            AssetTypes.Skybox,
            AssetTypes.ImageSequence,
            AssetTypes.Script
        };

        /// <summary>
        /// The same keys are read in OpenImportPanel and written in Import, so values entered in
        /// one import pre-fill the next.
        /// </summary>
        private const string ASSET_CREATOR_NAME_KEY = "AssetCreatorName";
        private const string ASSET_CREATOR_ICON_PATH_KEY = "AssetCreatorIconPath";
        private const string ASSET_CREATOR_URL_KEY = "AssetCreatorUrl";
        private const string ASSET_LICENSE_KEY = "AssetLicense";

        public static void Setup(IReferenceProvider referenceProvider)
        {
            // A null provider adds no button and leaves any previously stored provider unchanged.
            if (referenceProvider == null) return;
            m_ReferenceProvider = referenceProvider;

            // One selection window instance serves every click of this button.
            var typeSelectionWindow = new UILocalAssetImportTypeSelectionWindow();

            var openPanelButton = referenceProvider.ElementFactory.CreateButton(referenceProvider.AssetManagerController.MenuContainer, "Import", UI.ButtonStyles.Type2);
            openPanelButton.clicked += () =>
            {
                typeSelectionWindow.CreateWindow(referenceProvider, m_ImportAssetTypes);
            };
            openPanelButton.tooltip = "#OPEN_LOCAL_ASSET_IMPORTER";
        }

        public static void OpenImportPanel(AssetTypes assetType)
        {
            if (m_ReferenceProvider == null) return;

            var settings = m_ReferenceProvider.Project.ProjectSettings;

            // Each field defaults to "" when the project has never stored a value.
            var preFilledData = new ImportData()
            {
                CreatorName = settings.ReadString(ASSET_CREATOR_NAME_KEY, ""),
                CreatorIconPath = settings.ReadString(ASSET_CREATOR_ICON_PATH_KEY, ""),
                CreatorUrl = settings.ReadString(ASSET_CREATOR_URL_KEY, ""),
                License = settings.ReadString(ASSET_LICENSE_KEY, "")
            };

            UILocalAssetImportPanel.CreateImportPanel(
                m_ReferenceProvider,
                assetType,
                preFilledData, 
                Import);
        }

        public static void Import(ImportData importData)
        {
            if (m_ReferenceProvider == null) return;

            var popupSystem = m_ReferenceProvider.PopupSystem;
            var project = m_ReferenceProvider.Project;

            // The container is shown in the progress screen before its children are added; it is
            // only started at the end of the method.
            ContainerProcess loadIconAndThumbnailsProcess = new ContainerProcess("Import asset: Load icons and thumbnails");
            m_ReferenceProvider.ProgressScreen.Show(loadIconAndThumbnailsProcess);

            // Returns null when the icon path is empty, which is why the results are later read
            // with ?.
            DownloadImageWebRequestProcess assetIconLoadProcess = AddLoadImageProcessToContainerProcess("Load asset icon", importData.AssetIconPath, loadIconAndThumbnailsProcess);
            // Only thumbnail paths recognized as plain images get load processes, so this list can
            // be shorter than ThumbnailPaths.
            var thumbnailLoadProcesses = AddThumbnailLoadProcessesToContainerProcess("Load thumbnail", importData.ThumbnailPaths, loadIconAndThumbnailsProcess);
            DownloadImageWebRequestProcess creatorIconLoadProcess = AddLoadImageProcessToContainerProcess("Load creator icon", importData.CreatorIconPath, loadIconAndThumbnailsProcess);

            loadIconAndThumbnailsProcess.onFinished += (status) =>
            {
                // Any status other than completed skips the whole import and shows one error
                // popup.
                if (status == Process.ProcessStatus.completed)
                {
                    // The thumbnails are made from the loaded images, once they are loaded
                    CreateThumbnailsProcess createThumbnailsProcess = new CreateThumbnailsProcess(importData.ThumbnailPaths, thumbnailLoadProcesses, "Create Thumbnails Process");
                    // The thumbnail process's finish status is discarded, so the import proceeds
                    // whatever that status is.
                    createThumbnailsProcess.onFinished += (_) =>
                    {
                    Texture2D assetIcon = assetIconLoadProcess?.ResultTexture;
                    Texture2D creatorIcon = creatorIconLoadProcess?.ResultTexture;
                    var thumbnails = createThumbnailsProcess?.CreatedThumbnails;

                    if (importData.AssetType == AssetTypes.ImageSequence)
                    {
                        // An unnamed sequence takes its name from the first path, e.g.
                        // "frames/walk_001.png" becomes "walk_001".
                        if (string.IsNullOrEmpty(importData.Name) && importData.AssetPaths != null && importData.AssetPaths.Count > 0)
                            importData.Name = Path.GetFileNameWithoutExtension(importData.AssetPaths[0]);

                        ImportSingleAsset(importData, assetIcon, creatorIcon, thumbnails);
                    }
                    else
                    {
                        // Each asset the process yields goes through ImportSingleAsset with its
                        // own modified data. All of them share the same icons and the same
                        // thumbnail list.
                        ImportMultipleLocalAssetsProcess importMultipleLocalAssetsProcess = new ImportMultipleLocalAssetsProcess(importData, (modifiedImportdata) =>
                        {
                            ImportSingleAsset(modifiedImportdata, assetIcon, creatorIcon, thumbnails);
                        });

                        m_ReferenceProvider.ProgressScreen.Show(importMultipleLocalAssetsProcess);
                        importMultipleLocalAssetsProcess.Start();
                    }
               

                    //Save userinput to project settings
                    var settings = project.ProjectSettings;

                    // These values are written after the imports have been started, not after they
                    // finish, and are saved together by the single Save call below.
                    settings.WriteString(ASSET_CREATOR_NAME_KEY, importData.CreatorName, false);
                    settings.WriteString(ASSET_CREATOR_ICON_PATH_KEY, importData.CreatorIconPath, false);
                    settings.WriteString(ASSET_CREATOR_URL_KEY, importData.CreatorUrl, false);
                    settings.WriteString(ASSET_LICENSE_KEY, importData.License, false);

                    settings.Save();
                    };
                    createThumbnailsProcess.Start();
                }
                else
                {
                    popupSystem.ShowErrorPopup("Failed to load icons for meta file");
                }
            };

            loadIconAndThumbnailsProcess.Start();
        }

        public static void InvokeOnAssetImported(Guid id)
        {
            OnAssetImported?.Invoke(id);
        }

        private static void ImportSingleAsset(ImportData importData, Texture2D icon, Texture2D creatorIcon, List<Thumbnail> thumbnails)
        {
            var project = m_ReferenceProvider.Project;
            var popupSystem = m_ReferenceProvider.PopupSystem;

            AssetMetaData assetMetaData = new AssetMetaData();
            Guid assetId = Guid.NewGuid();
            // Copied because the list can be shared by several assets in a multi-import. Without
            // the copy, each skybox or image thumbnail added below would build up in the shared
            // list.
            if (thumbnails != null) thumbnails = new List<Thumbnail>(thumbnails);

            if (importData.AssetType == AssetTypes.Skybox)
            {
                //Skyboxes have image as thumbnails because they are wider than normal, create a square thumbnail from them
                var thumbnailOfSkybox = m_ReferenceProvider.AssetImporter.ImportImage(importData.AssetPaths[0])[0].Texture;
                // A skybox always gets a square thumbnail generated from its first path, appended
                // after any thumbnails the user supplied.
                if (thumbnailOfSkybox != null)
                {
                    Thumbnail firstThumbnail = ThumbnailCreator.GenerateThumbnailFromSkyboxTexture(thumbnailOfSkybox);
                    if (thumbnails == null) thumbnails = new List<Thumbnail>() { firstThumbnail };
                    else thumbnails.Add(firstThumbnail);
                }
            }
            else if (importData.AssetType == AssetTypes.Image && (thumbnails == null || thumbnails.Count == 0))
            {
                //If no thumbnail is given auto generate a thumbnail for image assets
                var thumbnailOfImage = m_ReferenceProvider.AssetImporter.ImportImage(importData.AssetPaths[0])[0].Texture;
                // A plain image gets a downsized thumbnail from its first path only when the user
                // supplied none.
                if (thumbnailOfImage != null)
                {
                    Thumbnail firstThumbnail = ThumbnailCreator.CreateDownSizedThumbnailFromTexture(thumbnailOfImage);
                    if (thumbnails == null) thumbnails = new List<Thumbnail>() { firstThumbnail };
                    else thumbnails.Add(firstThumbnail);
                }
            }

            assetMetaData.ChangeValues(assetId, importData.AssetType, importData.Name, importData.Description, icon, thumbnails);

            assetMetaData.Origin.ChangeValues(
                WorldBuilder.AssetManagment.AssetSourceTypes.LocalDisk,
                importData.CreatorName,
                creatorIcon,
                importData.CreatorUrl,
                sourceAssetUrl: null,
                downloadSource: null,
                licenseName: importData.License
                );

            // The meta file is written before the asset file import starts. Both paths come from
            // the same metadata under "Local", so they share the asset id.
            var metaFilePath = AssetMetaFileHandler.GenerateAssetMetaFilePath(project, "Local", assetMetaData);
            AssetMetaFileHandler.Save(metaFilePath, assetMetaData);

            var assetFilePath = AssetFileHandler.GenerateAssetFilePath(project, "Local", assetMetaData);
            // The event's current delegate value is passed here, so handlers subscribed after this
            // call are not included for this import.
            AssetImportHandler.ImportAsset(m_ReferenceProvider, importData.AssetType, assetFilePath, importData.AssetPaths, assetId, OnAssetImported, popupSystem.ShowErrorPopup);
        }

        /// <summary>
        /// Adds a load process to the container and returns it, or returns null and adds nothing
        /// when the path is null or empty.
        /// </summary>
        private static DownloadImageWebRequestProcess AddLoadImageProcessToContainerProcess(string name, string path, ContainerProcess containerProcess)
        {
            if (!string.IsNullOrEmpty(path))
            {
                DownloadImageWebRequestProcess loadImageWebRequestProcess = new DownloadImageWebRequestProcess(name, path);
                containerProcess.Add(loadImageWebRequestProcess);
                return loadImageWebRequestProcess;
            }
            else return null;
        }

        private static List<DownloadImageWebRequestProcess> AddThumbnailLoadProcessesToContainerProcess(string name, List<string> thumbnailPaths, ContainerProcess containerProcess)
        {
            List<DownloadImageWebRequestProcess> thumbnailLoadProcesses = new List<DownloadImageWebRequestProcess>();

            for (int i = 0; i < thumbnailPaths.Count; i++)
            {
                string path = thumbnailPaths[i];
                if (AssetTypeSettings.GetAssetTypeByFileEnding(Path.GetExtension(path)) == AssetTypes.Image)
                {
                    // The index counts all paths, not only the loaded ones. For example, if the
                    // second of three paths is not an image, the processes are named "... 0" and
                    // "... 2".
                    thumbnailLoadProcesses.Add(AddLoadImageProcessToContainerProcess(name + " " + i.ToString(), path, containerProcess));
                }
            }

            return thumbnailLoadProcesses;
        }
    }
}

/*
 * Scans the project's local asset folder for metadata files ending in ".wbm", builds an Asset for
 * each whose payload exists on disk, and registers it with the shared asset database. Each asset
 * is also kept in m_Assets, so the next scan can remove exactly these entries first. Setup only
 * hooks events: a project load or Refresh rescans the whole folder, while AddAsset registers a
 * single asset by its guid once the importer reports it. Every Asset gets this provider's delete
 * and edit callbacks plus a LoadLocalAssetProcess that loads its data.
 */
using CyvaZo.AssetCreation;
using System;
using System.Collections.Generic;
using System.IO;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core;
using WorldBuilder.Plugins;

namespace CyvaZo.AssetManagment
{
    /// <summary>
    /// This plugin provides all local assets, meaning it searches in the projects local asset folder and if it
    /// finds any of our asset metadata files, it loads the asset.
    /// </summary>
    public class LocalAssetsProvider : PluginBase, IAssetsProvider, ILocalization
    {
        /// <summary>
        /// Marks this plugin as an asset provider.
        /// </summary>
        public override PluginFeatureFlags Features => PluginFeatureFlags.AssetProvider;
        /// <summary>
        /// Virtual, so a derived provider can point to another localization folder.
        /// </summary>
        public virtual string LocalizationFolderName => "Localization Local Asset Provider";

        /// <summary>
        /// Subfolder under the project's asset path that holds both the metadata files and the
        /// payloads. UIAssetEditor writes to a hard-coded "Local", so the two values must stay
        /// equal.
        /// </summary>
        public const string LOCAL_ASSETS_FOLDER_NAME = "Local";

        /// <summary>
        /// The setup method of this plugin, which is called from the application.
        /// </summary>
        public override void CreateSetupProcess()
        {
            // Setup does not scan anything itself. Assets first appear when the project-loaded
            // event fires or Refresh is called.
            base.CreateSetupProcess();
            Setup();
        }

        public void Refresh()
        {
            // With no project open this returns and leaves the current asset list as it is.
            if (ReferenceProvider.Project == null) return;
            OnProjectLoaded(ReferenceProvider.Project);
        }

        private void Setup()
        {
            ReferenceProvider.OnProjectLoaded += OnProjectLoaded;
            // Each UI rebuild runs the importer's setup again with this plugin's reference
            // provider.
            ReferenceProvider.AssetManagerController.OnRebuildUI += () => UILocalAssetImporter.Setup(ReferenceProvider);
            // The importer passes the guid of a newly written asset, and AddAsset loads that one
            // metadata file.
            UILocalAssetImporter.OnAssetImported += AddAsset;
        }

        /// <summary>
        /// Loads all assets when a project is loaded.
        /// </summary>
        private void OnProjectLoaded(IProject project)
        {
            if (project == null) return;

            // Removes the previous scan's assets from the database first, so a rescan or project
            // switch leaves no duplicates.
            ClearAssetList();

            string localAssetsPath = Path.Combine(project.AssetPath, LOCAL_ASSETS_FOLDER_NAME);
            // Creates the folder on first use, because Directory.GetFiles throws on a folder that
            // doesn't exist.
            if (!Directory.Exists(localAssetsPath))
                Directory.CreateDirectory(localAssetsPath);

            // Searches only the top level of the folder.
            string[] assetMetaDataFiles = Directory.GetFiles(localAssetsPath, "*.wbm");

            foreach (string assetMetaDataFile in assetMetaDataFiles)
            {
                AssetMetaData metaData = AssetMetaFileHandler.Load(assetMetaDataFile);

                string assetFilePath;
                // Script assets are stored as a folder named by their Id, and every other type as
                // a single file path derived from the metadata. When the payload is missing, the
                // metadata is skipped but left on disk.
                if (metaData.AssetType == AssetTypes.ScriptAsset)
                {
                    assetFilePath = AssetFileHandler.GenerateAssetFolderPath(project, LOCAL_ASSETS_FOLDER_NAME, metaData.Id);
                    if (!Directory.Exists(assetFilePath))
                    {
                        continue;
                    }
                }
                else
                {
                    assetFilePath = AssetFileHandler.GenerateAssetFilePath(project, LOCAL_ASSETS_FOLDER_NAME, metaData);
                    if (!File.Exists(assetFilePath))
                    {
                        continue;
                    }
                }

                Asset asset = new Asset(this, metaData, assetFilePath, DeleteAsset, OpenAssetEditWindow,
                    null, new LoadLocalAssetProcess(metaData, ReferenceProvider));
                ReferenceProvider.AssetDatabase.AddAsset(asset);
                // Tracked here so ClearAssetList removes only what this provider added.
                m_Assets.Add(asset);
            }
        }

        private void ClearAssetList()
        {
            foreach(Asset asset in m_Assets)
            {
                ReferenceProvider.AssetDatabase.RemoveAsset(asset);
            }
            m_Assets.Clear();
        }

        private void DeleteAsset(Asset asset)
        {
            // Does nothing for a null asset or when no project is open.
            if (asset == null || ReferenceProvider.Project == null) return;

            // Removes the database entry first, then the metadata file, then the payload. A script
            // asset's folder is deleted recursively with all its files.
            ReferenceProvider.AssetDatabase.RemoveAsset(asset);

            string metaDataFilePath = AssetMetaFileHandler.GenerateAssetMetaFilePath(ReferenceProvider.Project, LOCAL_ASSETS_FOLDER_NAME, asset.MetaData);
            File.Delete(metaDataFilePath);
            if (asset.MetaData.AssetType == AssetTypes.ScriptAsset)
            {
                string directoryPath = AssetFileHandler.GenerateAssetFolderPath(ReferenceProvider.Project, LOCAL_ASSETS_FOLDER_NAME, asset.MetaData.Id);
                if(Directory.Exists(directoryPath)) Directory.Delete(directoryPath, true);
            }
            else
            {
                string assetFilePath = AssetFileHandler.GenerateAssetFilePath(ReferenceProvider.Project, LOCAL_ASSETS_FOLDER_NAME, asset.MetaData);
                if (File.Exists(assetFilePath)) File.Delete(assetFilePath);
            }
        }

        private void OpenAssetEditWindow(Asset asset)
        {
            // Custom materials open in the MaterialCreator plugin's panel, or show an error popup
            // if that plugin isn't loaded. All other types use the generic name and description
            // editor.
            if (asset.MetaData.AssetType == AssetTypes.CustomMaterial)
            {
                MaterialCreator materialCreator = ReferenceProvider.PluginProvider.GetFirstPlugin<MaterialCreator>();
                if (materialCreator != null)
                {
                    materialCreator.OpenMaterialCreatorPanel(asset);
                }
                else
                {
                    ReferenceProvider.PopupSystem.ShowErrorPopup("Material Creator plugin is missing");
                }
            }
            else
            {
                UIAssetEditor.ShowEditWindow(ReferenceProvider, asset);
            }
        }

        private void AddAsset(Guid guid)
        {
            if (ReferenceProvider.Project == null) return;

            string localAssetsPath = Path.Combine(ReferenceProvider.Project.AssetPath, LOCAL_ASSETS_FOLDER_NAME);
            // The metadata file is expected at "<guid>.wbm" inside the local folder. A missing
            // file makes this return without adding anything.
            string metaDataFilePath = Path.Combine(localAssetsPath, guid.ToString() + ".wbm");
            if (!File.Exists(metaDataFilePath)) return;
            AssetMetaData metaData = AssetMetaFileHandler.Load(metaDataFilePath);

            string assetFilePath;
            // Same payload check as in OnProjectLoaded, but applied to one asset and ending with a
            // return instead of a skip.
            if (metaData.AssetType == AssetTypes.ScriptAsset)
            {
                assetFilePath = AssetFileHandler.GenerateAssetFolderPath(ReferenceProvider.Project, LOCAL_ASSETS_FOLDER_NAME, metaData.Id);
                if (!Directory.Exists(assetFilePath))
                {
                    return;
                }
            }
            else
            {
                assetFilePath = AssetFileHandler.GenerateAssetFilePath(ReferenceProvider.Project, LOCAL_ASSETS_FOLDER_NAME, metaData);
                if (!File.Exists(assetFilePath))
                {
                    return;
                }
            }

            Asset asset = new Asset(this, metaData, assetFilePath, DeleteAsset, OpenAssetEditWindow,
                null, new LoadLocalAssetProcess(metaData, ReferenceProvider));
            ReferenceProvider.AssetDatabase.AddAsset(asset);
            m_Assets.Add(asset);
        }

        /// <summary>
        /// Assets this provider has added to the database, used by ClearAssetList.
        /// </summary>
        private List<Asset> m_Assets = new List<Asset>();
    }
}

/*
 * Registers the products a CALRINOR account has purchased as local project assets. Setup adds home
 * and shop menu items and hooks the project-loaded and asset-manager-rebuild events. When a
 * project loads, the provider drops its earlier assets and re-registers each .wbm meta file in the
 * CALRINOR folder whose asset file still exists. When the asset manager UI is rebuilt, or Refresh
 * is called, it fetches the purchased items. Items already built on disk are registered; for the
 * rest it downloads their files into Products/, requests product details, makes thumbnails, packs
 * the files into an asset file with a saved meta file, and registers the result.
 */
using System;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using Nuro;
using WorldBuilder.AssetManagment;
using System.Collections.Generic;
using Newtonsoft.Json;
using Daltavio.Processes;
using CyvaZo.AssetManagment;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Core;
using WorldBuilder.Core.Processes;
using WorldBuilder.Plugins;
using WorldBuilder.UI;
using EllaRa.BackendCalls;
using EllaRa.UI;
using static WorldBuilder.Core.Processes.DownloadImageWebRequestProcess;
using Newtonsoft.Json.Linq;
using Nuro.Web;
using WorldBuilder.Utillity;
using static WorldBuilder.Plugins.PluginBase;

namespace EllaRa.AssetManagment
{
    /// <summary>
    /// Asset Provider based on the shop backend.
    /// This Provider gives access to the purchased assets. They are downloaded, get thumbnails
    /// and are stored as local assets of the project.
    /// </summary>
    public class CALRINORAssetsProvider : PluginBase, IAssetsProvider
    {
        /// <summary>
        /// Every Asset this provider has added to the shared AssetDatabase. It is used to skip
        /// duplicates and to remove exactly these assets when another project loads.
        /// </summary>
        List<Asset> m_Assets = new List<Asset>();
        /// <summary>
        /// Latest purchased-items request, replaced on every GetShopItems call; OnFinishedGetItems
        /// reads OrderItems from this field rather than from an argument.
        /// </summary>
        CALRINORPurchasedItemsProcess m_PurchasedItemsProcess = null;
        /// <summary>
        /// Subfolder of the project's AssetPath holding the built asset files and their .wbm meta
        /// files; raw downloads go to Products/ instead.
        /// </summary>
        private const string ASSET_FOLDER_NAME = "CALRINOR";

        public override PluginFeatureFlags Features => PluginFeatureFlags.AssetsProvider;

        /// <summary>
        /// The menu items open the home and shop URLs in the system browser. The handlers are
        /// attached before base.CreateSetupProcess runs.
        /// </summary>
        public override void CreateSetupProcess()
        {
            var homeMenuItem = new DropdownItem("CALRINOR Home", (act) => Application.OpenURL(CALRINORCommunicationSettings.HomeUrl), DropdownMenuAction.Status.Normal);
            ReferenceProvider.ProjectsScreenController.ProfileMenuItems.Add(homeMenuItem);

            var shopMenuItem = new DropdownItem("CALRINOR Shop", (act) => Application.OpenURL(CALRINORCommunicationSettings.ShopUrl), DropdownMenuAction.Status.Normal);
            ReferenceProvider.ProjectsScreenController.ProfileMenuItems.Add(shopMenuItem);

            ReferenceProvider.AssetManagerController.OnRebuildUI += OnAssetManagerControllerRebuildUI;
            ReferenceProvider.OnProjectLoaded += OnProjectLoaded;
            base.CreateSetupProcess();
        }

        /// <summary>
        /// Same fetch as on a UI rebuild, but without adding the shop button again.
        /// </summary>
        public void Refresh()
        {
            GetShopItems();
        }

        /// <summary>
        /// Recreates the asset manager UI for the given plugin.
        /// </summary>
        void OnAssetManagerControllerRebuildUI()
        {
            CALRINOR_UIFactory.CreateShopButton(ReferenceProvider, ReferenceProvider.AssetManagerController.MenuContainer);
            GetShopItems();
        }

        /// <summary>
        /// Starts a web request to get all the asset metadata that this plugin provides from the backend.
        /// </summary>
        void GetShopItems()
        {
            // A new process is created for each fetch, so each one has its own finish
            // subscription.
            m_PurchasedItemsProcess = new CALRINORPurchasedItemsProcess("Get Info for Purchased Items");
            m_PurchasedItemsProcess.onFinished += OnFinishedGetItems;
            m_PurchasedItemsProcess.Start();

            ReferenceProvider.ProgressScreen.Show(m_PurchasedItemsProcess);
        }

        /// <summary>
        /// Parses the backend reply and creates a list of asset metadata that this plugin provides.
        /// </summary>
        /// <param name="status"></param>
        void OnFinishedGetItems(Process.ProcessStatus status)
        {
            // On failure nothing is added or removed; assets registered earlier stay in the
            // database.
            if (status != Process.ProcessStatus.Succeded)
            {
                Debug.LogError("CALRINORPurchasedItemsProcess failed");
                return;
            }

            Debug.Log($"<color=magenta>Found {m_PurchasedItemsProcess.OrderItems.Count} product items</color>");

            var path = Path.Combine(ReferenceProvider.Project.AssetPath, ASSET_FOLDER_NAME);
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            
            foreach (var item in m_PurchasedItemsProcess.OrderItems)
            {
                // Both paths come from the product GUID, the same way DownloadAllFiles builds
                // them, so an item counts as built only when both files exist.
                var assetMetaPath = AssetMetaFileHandler.GenerateAssetMetaFilePathFromId(ReferenceProvider.Project, ASSET_FOLDER_NAME, item.productGuid);
                var assetPath = AssetFileHandler.GenerateAssetFilePathFromId(ReferenceProvider.Project, ASSET_FOLDER_NAME, item.productGuid);

                // Since we basically hold so many resources in one WBM file,
                // we should check if we have already downloaded and created the WBM file from the Backend.
                // If yes, we simply load (unless the project's load listed it already)
                if (File.Exists(assetMetaPath) && File.Exists(assetPath))
                {
                    // local
                    Debug.Log($"<color=green>Already downloaded: {item.name} </color>");
                    var localMetaData = AssetMetaFileHandler.Load(assetMetaPath);
                    // Skips registering when the meta file cannot be loaded or its Id is already
                    // tracked. For example, a second Refresh finds the product in m_Assets and
                    // adds nothing. In both cases the continue below also skips any download.
                    if (localMetaData != null && !m_Assets.Exists(asset => asset.MetaData.Id == localMetaData.Id))
                    {
                        Asset asset = new Asset(this, localMetaData,
                            assetPath, null, null, null,
                            new LoadLocalAssetProcess(localMetaData, ReferenceProvider));
                        ReferenceProvider.AssetDatabase.AddAsset(asset);
                        m_Assets.Add(asset);
                    }
                    continue;
                }
                
                // We need both the product details and the file types to create a WBM
                Debug.Log($"<color=yellow>Download required: {item.name} </color>");
                // Each item that still needs building gets its own container process and progress
                // display.
                var allDownloadProcess = new ContainerProcess("Get All Product Details");
                var dependentList = new List<Process>();
                
                // This will re-add the file, if the download failed or the file is not on the disk anymore
                DownloadAllFiles(item, dependentList, item.images);
                DownloadAllFiles(item, dependentList, item.files);
                var detailRequest = new CALRINORProductDetailProcess("Get Detail",item);
                var localItem = item;
                // The lambda captures this item and this request so the detail handler builds the
                // right product.
                detailRequest.onFinished += (stat) => OnFinishedGetDetail(stat, localItem, detailRequest);
                if (dependentList.Count > 0)
                {
                    foreach (var process in dependentList)
                    {
                        allDownloadProcess.Add(process);
                    }
                    // The detail request is added with the download list as its dependencies; with
                    // nothing to download it is added on its own.
                    allDownloadProcess.Add(detailRequest, dependentList);
                }
                else
                {
                    allDownloadProcess.Add(detailRequest);
                }

                allDownloadProcess.Start();
                ReferenceProvider.ProgressScreen.Show(allDownloadProcess);
            }
        }

        /// <summary>
        /// Queues one DownloadFileProcess into dependentList for each file that still has to be
        /// fetched. It returns at once when the list or files is null or files is empty.
        /// </summary>
        void DownloadAllFiles(CALRINORPurchasedItemsProcess.OrderItem item, List<Process> dependentList, List<CALRINORPurchasedItemsProcess.CALRINOR_File> files)
        {
            if (dependentList == null || files == null || files.Count == 0)
                return;
            // All products share Products/, and the local name is just the file name of
            // virtualPath. For example, "x/y/model.bin" becomes Products/model.bin, and a file is
            // skipped whenever a file of that name is already there.
            var dir = Path.Combine(ReferenceProvider.Project.AssetPath, "Products/");
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            
            foreach (var file in files)
            {
                if (file.virtualPath == null || string.IsNullOrEmpty(file.virtualPath))
                {
                    Debug.LogWarning($"Virtual Path for {file.originalFilename} is not defined! Skipping...");
                    continue;
                }
                var fileName = Path.GetFileName(file.virtualPath);
                var filePath = Path.Combine(dir, fileName);
  
                // WBB Already created and other files are already on disk
                var assetMetaPath = AssetMetaFileHandler.GenerateAssetMetaFilePathFromId(ReferenceProvider.Project, ASSET_FOLDER_NAME, item.productGuid);
                var assetPath = AssetFileHandler.GenerateAssetFilePathFromId(ReferenceProvider.Project, ASSET_FOLDER_NAME, item.productGuid);
                // && binds tighter than ||, so the file is skipped if it is on disk, or if both
                // the product's meta and asset files already exist.
                if (File.Exists(filePath) || File.Exists(assetMetaPath) && File.Exists(assetPath))
                {
                    Debug.Log($"Skipped download of {fileName}, because it's already downloaded");
                    continue;
                }

                // Create Uri for downloading
                var uri = CALRINORCommunicationSettings.CreateUri("micro_file/file/" + file.guid);
                
                // We need to use this process because we don't have a file name
                DownloadFileProcess downloadFileProcess = new DownloadFileProcess(uri, filePath);
                downloadFileProcess.onFinished += status => Debug.Log($"Download {fileName} / {filePath} finished with: {status}");
                dependentList.Add(downloadFileProcess);
                Debug.Log($"File added for: {filePath}");
            }
        }

        /// <summary>
        /// Builds metadata for one product from its detail reply. With images, the images already
        /// on disk with a .webp, .jpg or .png extension are loaded as textures and turned into
        /// thumbnails, and only then is CreateWBBFile called. Without images it is called at once
        /// with an empty thumbnail list. Exceptions thrown before the load process starts are
        /// logged with the item name.
        /// </summary>
        void OnFinishedGetDetail(Process.ProcessStatus status, CALRINORPurchasedItemsProcess.OrderItem item, CALRINORProductDetailProcess process)
        {
            // process the results
            try
            {
                if (status != Process.ProcessStatus.Succeded)
                {
                    Debug.LogWarning("CALRINORProductDetailProcess failed  for product " + item.name);
                    return;
                }
                Debug.Log("CALRINORProductDetailProcess succeeded  for product " + item.name);
                CALRINORProductDetailProcess.CALRINOR_ProductDetail detail = process.ProductDetail;
                AssetMetaData metaData = new AssetMetaData();
                List<Thumbnail> thumbnails = new List<Thumbnail>();
                if (detail.images != null && detail.images.Length > 0)
                {
                    var imageDir = Path.Combine(ReferenceProvider.Project.AssetPath, "Products/");
                    if (!Directory.Exists(imageDir))
                        Directory.CreateDirectory(imageDir);

                    // Despite the name, this collects full paths of existing images whose
                    // lower-cased extension is .webp, .jpg or .png. For example, "Foo.PNG" is
                    // kept, while a listed image that was never downloaded is left out.
                    var allowedExtensions = new List<string>();

                    foreach (var image in detail.images)
                    {
                        var fileName = Path.GetFileName(image.virtualPath);
                        var filePath = Path.Combine(imageDir, fileName);

                        var extension = Path.GetExtension(fileName).ToLower();
                        if (!File.Exists(filePath))
                            continue;

                        if (extension == ".webp" || extension == ".jpg" ||
                            extension == ".png")
                        {
                            allowedExtensions.Add(filePath);
                        }
                    }

                    // Load All Thumbnail Textures
                    var loadProcesses = new List<DownloadImageWebRequestProcess>();
                    var loadAllProcess = new ContainerProcess("Load All Thumbnail Textures Process");
                    foreach (var allowedImagePath in allowedExtensions)
                    {
                        // Loads each local image through the image request process, one per path,
                        // all run by one container.
                        var loadProcess = new DownloadImageWebRequestProcess("Thumbnail", allowedImagePath);
                        loadProcesses.Add(loadProcess);
                        loadAllProcess.Add(loadProcess);
                        Debug.Log("Thumbpath: " + allowedImagePath);
                    }

                    // Runs whatever the container's status is, so thumbnails are made from
                    // whichever loads produced results.
                    loadAllProcess.onFinished += loadAllStatus =>
                    {
                        var thumbnailsProcess =
                            new CreateThumbnailsProcess(new List<string>(), loadProcesses, "Create Thumbnails Process");
                        thumbnailsProcess.onFinished += (createThumbnailProcessStatus) =>
                        {
                            // Swaps the empty list for the created thumbnails before the asset
                            // file is built.
                            thumbnails = thumbnailsProcess.CreatedThumbnails;
                            // Create WBB File and AssetMetaData file
                            if (!CreateWBBFile(detail, item, metaData, thumbnails))
                                return;
                        };
                        thumbnailsProcess.Start();
                    };
                    loadAllProcess.Start();
                }
                else
                {
                    // Create WBB File and AssetMetaData file
                    if (!CreateWBBFile(detail, item, metaData, thumbnails))
                        return;
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Item import failed: " + item.name);
                Debug.LogError("Ex: " + e.Message);
            }
        }
        
        /// <summary>
        /// Maps the backend's numeric file content type to an asset type; for example, the CAD
        /// value gives AssetTypes.CAD, and any unlisted value gives Unknown.
        /// </summary>
        static AssetTypes FileType2AssetType(int fileType)
        {
            switch(fileType)
            {
                case (int)CALRINORFileContentTypes.Image:
                    return AssetTypes.Image;
                case (int)CALRINORFileContentTypes.Video:
                    return AssetTypes.Video;
                case (int)CALRINORFileContentTypes.CAD:
                    return AssetTypes.CAD;
                case (int)CALRINORFileContentTypes.ThirdPartyDocuments:
                    return AssetTypes.OtherDocument;
            }
            return AssetTypes.Unknown;
        }

        /// <summary>
        /// Returns the english entry, otherwise the first entry that is not empty.
        /// </summary>
        /// <param name="strings"></param>
        static string FetchLocalizedString(CALRINORProductDetailProcess.CALRINOR_LocalizedeString[] strings)
        {
            foreach (var entry in strings)
            {
                if (entry.language == "en")
                {
                    return entry.value;
                }
            }
            foreach (var entry in strings)
            {
                if (!string.IsNullOrEmpty(entry.value))
                {
                    return entry.value;
                }
            }
            return "unknown";
        }
        
        /// <summary>
        /// True for more than one path, or for a single .pdf, .ppt or .pptx (case-insensitive);
        /// false for an empty list or a single other file. For example, ["slides.PPTX"] gives true
        /// and ["a.png"] gives false.
        /// </summary>
        bool CheckIfImageSequence(List<string> paths)
        {
            if (paths.Count > 1) return true;
            foreach(string path in paths)
            {
                var ext = System.IO.Path.GetExtension(path).ToLower();
                if (ext == ".pdf" || ext == ".ppt" || ext == ".pptx") return true;
            }
            return false;
        }

        /// <summary>
        /// A null project is ignored. Otherwise the previous project's assets are removed before
        /// this project's are registered, so the database never holds both.
        /// </summary>
        private void OnProjectLoaded(IProject project)
        {
            if (project == null)
                return;

            // Clear before adding the assets
            ClearAssetList();

            var directoryPath = Path.Combine(project.AssetPath, ASSET_FOLDER_NAME);
            if (!Directory.Exists(directoryPath))
                Directory.CreateDirectory(directoryPath);


            // Only .wbm meta files directly in the folder are read; an entry whose asset file is
            // missing is skipped and left on disk.
            var filePaths = Directory.GetFiles(directoryPath, "*.wbm");
            foreach (var filepath in filePaths)
            {
                var metaData = AssetMetaFileHandler.Load(filepath);
                var assetPath = AssetFileHandler.GenerateAssetFilePath(project, ASSET_FOLDER_NAME, metaData);
                if (!File.Exists(assetPath))
                    continue;

                Asset asset = new Asset(this, metaData, assetPath, null, null, null, 
                    new LoadLocalAssetProcess(metaData, ReferenceProvider));
                ReferenceProvider.AssetDatabase.AddAsset(asset);
                m_Assets.Add(asset);
            }
        }
        
        /// <summary>
        /// Removes only the assets this provider registered, then forgets them.
        /// </summary>
        private void ClearAssetList()
        {
            foreach (var asset in m_Assets)
            {
                ReferenceProvider.AssetDatabase.RemoveAsset(asset);
            }

            m_Assets.Clear();
        }

        /// <summary>
        /// Fills metaData and, when the detail has files, starts building the asset file and
        /// registers the asset once that succeeds. It returns false only when a listed file is
        /// missing from Products/; true means the build was started, or that there were no files
        /// and only the metadata was filled in.
        /// </summary>
        private bool CreateWBBFile(CALRINORProductDetailProcess.CALRINOR_ProductDetail detail, CALRINORPurchasedItemsProcess.OrderItem item, AssetMetaData metaData, List<Thumbnail> thumbnails)
        {
            // get type
            AssetTypes assetType = detail.files != null && detail.files.Length > 0 ? FileType2AssetType(detail.files[0].fileContentType) : AssetTypes.Unknown;

            // fill in metadata
            metaData.ChangeValues(new Guid(detail.guid), assetType, FetchLocalizedString(detail.name), FetchLocalizedString(detail.shortDescription), null, thumbnails, null);
            // The creator is the first file's creator, else the first image's, else the owner
            // label, else "anonymous", always after this fixed prefix.
            string createdBy = "BRAROVIA: ";
            if (detail.files != null && detail.files.Length > 0)
            {
                createdBy += detail.files[0].createdBy;
            }
            else if (detail.images != null && detail.images.Length > 0)
            {
                createdBy += detail.images[0].createdBy;
            }
            else if (detail.owner != null && !string.IsNullOrEmpty(detail.owner.label))
            {
                createdBy += detail.owner.label;
            }
            else
            {
                createdBy += "anonymous";
            }
            // Records the account as the source, together with the creator and the order item's
            // licence GUID.
            metaData.Origin.ChangeValues(AssetSourceTypes.Account, createdBy, null, "https://portal.example/", null, null, item.lisenceGuid);

            // only add asset, if wwb file should be created
            if (detail.files != null && detail.files.Length > 0)
            {
                Asset asset = null;
                string assetMetaFilePath = AssetMetaFileHandler.GenerateAssetMetaFilePath(ReferenceProvider.Project, ASSET_FOLDER_NAME, metaData);
                var assetFilePath = AssetFileHandler.GenerateAssetFilePath(ReferenceProvider.Project, ASSET_FOLDER_NAME, metaData);

                // create wbb file
                List<string> filePaths = new List<string>();
                
                var dir = Path.Combine(ReferenceProvider.Project.AssetPath, "Products/");

                foreach (var file in detail.files)
                {
                    var fileName = Path.GetFileName(file.virtualPath);
                    var filePath = Path.Combine(dir, fileName);
                    if (!File.Exists(filePath))
                    {
                        Debug.LogError($"File {filePath} does not exist");
                        return false;
                    }

                    // Any name ending in "bin" has those three letters replaced by "fbx"; for
                    // example, model.bin becomes model.fbx. An existing file of the new name is
                    // deleted first so the move cannot fail on it.
                    if (filePath.EndsWith("bin"))
                    {
                        var filePathNoBin = filePath.Substring(0, filePath.Length - "bin".Length) + "fbx";
                        if (File.Exists(filePathNoBin))
                            File.Delete(filePathNoBin);
                        File.Move(filePath, filePathNoBin);
                        filePath = filePathNoBin;
                    }
                    
                    filePaths.Add(filePath);
                }

                // The container name uses the first localized name entry, whatever its language.
                var createWBBFileContainerProcess = new ContainerProcess("CreateWWBFileContainerProcess " + detail.name[0].value);
                CreateTempFilesForImageSequenceProcess createTempFilesProcess = null;

                if (metaData.AssetType == AssetTypes.Image)
                {
                    // An image product with several files, or with one PDF or PowerPoint file,
                    // becomes an image sequence, and a temp-files process is queued first.
                    if (CheckIfImageSequence(filePaths))
                    {
                        metaData.SetAssetType(AssetTypes.ImageSequence);
                        createTempFilesProcess = new CreateTempFilesForImageSequenceProcess(ReferenceProvider, filePaths);
                        createWBBFileContainerProcess.Add(createTempFilesProcess);
                    }
                }

                
                // create asset data
                // if createTempFilesProcess is not null, use it's result, else use the orignal filePaths
                var createWWBFileProcess = new CreateWBBFileFromPathsProcess(assetFilePath, createTempFilesProcess == null ? filePaths : createTempFilesProcess.Result);
                createWWBFileProcess.onFinished += (createWWBFileProcessStatus) =>
                {
                    // Only on success is the asset created and the meta file saved. An Unknown
                    // type is first resolved from the first file's extension, so the saved meta
                    // file holds the final type.
                    if (createWWBFileProcessStatus == Process.ProcessStatus.Succeded)
                    {
                        
                        asset = new Asset(this, metaData, assetFilePath, null, null, null, 
                            new LoadLocalAssetProcess(metaData, ReferenceProvider));

                        // Update Filetype
                        if(metaData.AssetType == AssetTypes.Unknown)
                        {
                            var ext = "";
                            if (filePaths.Count > 0)
                                ext = System.IO.Path.GetExtension(filePaths[0]);
                            metaData.SetAssetType(AssetTypeSettings.GetAssetTypeByFileEnding(ext));
                        }
                        
                        // save wwb meta file
                        AssetMetaFileHandler.Save(assetMetaFilePath, metaData);
                        ReferenceProvider.AssetDatabase.AddAsset(asset);
                        m_Assets.Add(asset);
                    }
                };

                // The temp-files process, null when the product is not a sequence, is given as the
                // build step's dependency.
                createWBBFileContainerProcess.Add(createWWBFileProcess, createTempFilesProcess);
                createWBBFileContainerProcess.Start();
                // The progress screen follows the build step itself, not the whole container.
                ReferenceProvider.ProgressScreen.Show(createWWBFileProcess);
            }
            return true;
        }
    }
}

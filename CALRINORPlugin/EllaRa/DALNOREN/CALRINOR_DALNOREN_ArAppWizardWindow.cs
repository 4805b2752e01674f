/*
 * Builds the AR app wizard window, where the user picks AR files for export and creates or updates
 * a backend product that carries the resulting config file. On open it loads Config.json from the
 * project folder and, when project settings hold a product GUID, prefills the product text fields
 * from the backend. It also fetches the available AR files and moves those whose URL appears in
 * the config into the selected table. Create/Update rebuilds the config from the selected files
 * and writes it, requires a presentation, then either creates a product and stores its GUID or
 * goes straight to the update path. Updating fetches the product's details, deletes its current
 * files, uploads the config file, and patches the product with the text field values and the
 * uploaded file's id.
 */
using WorldBuilder.UI;
using WorldBuilder.Plugins;
using UnityEngine.UIElements;
using Daltavio.Processes;
using Nuro;
using UC = UnityEngine;
using System.Collections.Generic;
using IO = System.IO;
using Newtonsoft.Json;
using EllaRa.BackendCalls;
using WorldBuilder.Plugins.UI;
using EllaRa.UI;

namespace EllaRa.DALNOREN
{
    public class CALRINOR_DALNOREN_ArAppWizardWindow : UIWindow
    {
        /// <summary>
        /// Recomputed on each access from the current project path; the same file is read at open,
        /// written on Create/Update, and uploaded.
        /// </summary>
        string ConfigPath => IO.Path.Combine(ReferenceProvider.Project.Path, "Config.json");
        /// <summary>
        /// Project settings key for the product GUID; an empty value means no product has been
        /// created for this project.
        /// </summary>
        const string SETTINGS_KEY_PRODUCT_GUID = "CALRINOR_PRODUCT_GUID";


        /// <summary>
        /// Null only when the config file's JSON deserializes to null; UpdateConfig replaces it
        /// with a fresh object on every Create/Update.
        /// </summary>
        private CALRINOR_DALNOREN_ArAppConfig m_Config = null;
        private TextField m_ProductNameTextField = null;
        private TextField m_ProductDescriptionShortTextField = null;
        private TextField m_ProductDescriptionFullTextField = null;
        private CALRINOR_DALNOREN_ArAppWizardFileLists m_FileLists = null;

        /// <summary>
        /// The config must be loaded before CreateFileSelectionSection, because that section's
        /// fetch callback reads it. The same callback also uses m_FileLists, which is assigned only
        /// on the last line, so the fetch must not finish before the constructor returns.
        /// </summary>
        public CALRINOR_DALNOREN_ArAppWizardWindow(IReferenceProvider referenceProvider, VisualElement parent) 
            : base(referenceProvider, parent, "bottom-side-transition", WindowStyles.Orange|WindowStyles.OpenOnStart| WindowStyles.CloseOnEscape, nameof(CALRINOR_DALNOREN_ArAppWizardWindow))
        {
            IUIElementFactory elementFactory = referenceProvider.ElementFactory;

            Window.style.width = 1400;

            m_Config = CreateOrLoadConfig();
            CreateTopSectionUI(elementFactory);

            elementFactory.CreateSpaceVertical(Content, 10);
            elementFactory.CreateSeperatorHorizontal(Content);
            elementFactory.CreateSpaceVertical(Content, 10);

            CreateFileSelectionSection(elementFactory);

            CreateFooter(elementFactory);

            m_FileLists = new CALRINOR_DALNOREN_ArAppWizardFileLists(referenceProvider, Content);
        }

        /// <summary>
        /// Returns an empty config with every URL null when the file does not exist yet; otherwise
        /// the stored JSON is deserialized as is.
        /// </summary>
        private CALRINOR_DALNOREN_ArAppConfig CreateOrLoadConfig()
        {
            if (IO.File.Exists(ConfigPath) == false)
                return new CALRINOR_DALNOREN_ArAppConfig();

            string jsonConfigString = IO.File.ReadAllText(ConfigPath);
            CALRINOR_DALNOREN_ArAppConfig config = JsonConvert.DeserializeObject<CALRINOR_DALNOREN_ArAppConfig>(jsonConfigString);
            return config;
        }

        private void CreateTopSectionUI(IUIElementFactory elementFactory)
        {
            VisualElement nameLine = elementFactory.CreateContainer(Content, ContainerStyles.ColumnAlignCenter);
            elementFactory.CreateLabel(nameLine, "DALNOREN - AR App Wizard", LabelStyles.Header, "", "");
            elementFactory.CreateSpaceHorizontal(nameLine);
            CALRINOR_UIFactory.CreateShopButton(ReferenceProvider, nameLine);


            VisualElement attrubutesEntryFields = elementFactory.CreateContainer(Content);
            m_ProductNameTextField = elementFactory.CreateTextField(attrubutesEntryFields, "Product Name");
            m_ProductDescriptionShortTextField = elementFactory.CreateTextField(attrubutesEntryFields, "Description Short");
            m_ProductDescriptionFullTextField = elementFactory.CreateTextField(attrubutesEntryFields, "Description Full");

            // Runs after the three fields exist, because its asynchronous callback writes into
            // them.
            GetStartValuesForProductTextFields();
        }



        /// <summary>
        /// Both tables use the same three columns with widths 300, 100 and 200, matching the three
        /// cells each row gets. The file fetch starts right away. On success the tables are filled
        /// once; on any other status they stay empty and no message is shown.
        /// </summary>
        private void CreateFileSelectionSection(IUIElementFactory elementFactory)
        {
            VisualElement fileSelectionElement = elementFactory.CreateContainer(Content, ContainerStyles.ColumnAlignCenter);
            fileSelectionElement.style.height = 500;

            VisualElement availableAssetsPart = elementFactory.CreateContainer(fileSelectionElement, ContainerStyles.ColumnGrowWraps);
            elementFactory.CreateLabel(availableAssetsPart, "Available files", LabelStyles.SubHeader);

            string[] assetHeaders = new string[] { "File Name", "File Type", "Product Name" };
            int[] assetHeaderWidths = new int[] { 300, 100, 200 };
            IUITable availableFilesTable = elementFactory.CreateTable(availableAssetsPart, assetHeaders, assetHeaderWidths, TableStyles.BrowserList, TableLabelStyles.BrowserList, TableEntryStyles.BrowserList);


            VisualElement selectedAssetsPart = elementFactory.CreateContainer(fileSelectionElement, ContainerStyles.RowCenter);
            elementFactory.CreateLabel(selectedAssetsPart, "Files selected for Export", LabelStyles.SubHeader);

            string[] usedAssetHeaders = new string[] { "File Name", "File Type", "Product Name" };
            int[] usedAssetHeaderWidths = new int[] { 300, 100, 200 };
            IUITable selectedFilesTable = elementFactory.CreateTable(selectedAssetsPart, usedAssetHeaders, usedAssetHeaderWidths, TableStyles.BrowserList, TableLabelStyles.BrowserList, TableEntryStyles.BrowserList);

            CALRINOR_DALNOREN_GetArAssetFilesProcess getArAssetFilesProcess = new CALRINOR_DALNOREN_GetArAssetFilesProcess();
            getArAssetFilesProcess.onFinished += (Process.ProcessStatus status) =>
            {
                if(status == Process.ProcessStatus.Success)
                {
                    CreateFileLists(getArAssetFilesProcess.ArFiles, out List<CALRINOR_DALNOREN_ArFile> unselectedFiles, out List<CALRINOR_DALNOREN_ArFile> selectedFiles);
                    m_FileLists.FillTables(availableFilesTable, selectedFilesTable, unselectedFiles, selectedFiles);
                }
            };
            getArAssetFilesProcess.Start();
        }

        /// <summary>
        /// Starts with a copy of all fetched files as unselected, then moves each file whose URL is
        /// named in the config into the selected list. For example, if the config's VideoUrl is
        /// "Url_B1" and a fetched video has that URL, that video appears in the selected table at
        /// open.
        /// </summary>
        private void CreateFileLists(List<CALRINOR_DALNOREN_ArFile> files, out List<CALRINOR_DALNOREN_ArFile> unselectedFiles, out List<CALRINOR_DALNOREN_ArFile> selectedFiles)
        {
            unselectedFiles = new List<CALRINOR_DALNOREN_ArFile>(files);
            selectedFiles = new List<CALRINOR_DALNOREN_ArFile>();

            // Also reached when the config file holds JSON null; in that case every file starts
            // unselected.
            if (m_Config == null)
                return;

            UpdateFileLists(m_Config.AvatarUrl, ref unselectedFiles, ref selectedFiles);
            UpdateFileLists(m_Config.PresentationsUrl, ref unselectedFiles, ref selectedFiles);
            UpdateFileLists(m_Config.VideoUrl, ref unselectedFiles, ref selectedFiles);

            // A config deserialized without a panorama array leaves PanoramaUrls null, so the loop
            // is skipped.
            if (m_Config.PanoramaUrls == null)
                return;

            foreach (string panoramaUrl in m_Config.PanoramaUrls)
            {
                UpdateFileLists(panoramaUrl, ref unselectedFiles, ref selectedFiles);
            }

        }

        /// <summary>
        /// Moves only the first unselected file whose URL is exactly equal; a second file sharing
        /// that URL stays unselected unless another config entry also names it.
        /// </summary>
        private void UpdateFileLists(string url, ref List<CALRINOR_DALNOREN_ArFile> unselectedFiles, ref List<CALRINOR_DALNOREN_ArFile> selectedFiles)
        {
            CALRINOR_DALNOREN_ArFile file;
            file = unselectedFiles.Find(x => x.Url == url);
            if (file != null)
            {
                unselectedFiles.Remove(file);
                selectedFiles.Add(file);
            }
        }

        private void CreateFooter(IUIElementFactory elementFactory)
        {
            VisualElement footer = elementFactory.CreateContainer(Footer, ContainerStyles.ColumnAlignCenter);

            Button closeButton = elementFactory.CreateButton(footer, "Close", ButtonStyles.Red);
            // Closing the window ends the wait in the wizard process, which then invokes its
            // cancel callback.
            closeButton.clicked += () => Close("bottom-side-transition");

            elementFactory.CreateSpaceHorizontal(footer);

            Button productAction = elementFactory.CreateButton(footer, "Create/Update", ButtonStyles.Green);
            productAction.clicked += CreateOrUpdateProduct;
        }

        /// <summary>
        /// Replaces m_Config with a new object built only from the given files, so URLs loaded from
        /// disk but no longer selected are dropped. Every panorama URL is kept in order. For video,
        /// avatar and presentation the first non-empty URL wins and later ones are logged as
        /// errors. Files of type None are ignored.
        /// </summary>
        private void UpdateConfig(List<CALRINOR_DALNOREN_ArFile> files)
        {
            List<string> panoramaUrls = new List<string>();
            string videoUrl = null;
            string avatarUrl = null;
            string presentationsUrl = null;

            foreach (CALRINOR_DALNOREN_ArFile file in files)
            {
                switch (file.Type)
                {
                    case CALRINOR_DALNOREN_ArFile.FileType.Panorama:
                        panoramaUrls.Add(file.Url);
                        break;
                    case CALRINOR_DALNOREN_ArFile.FileType.Video:
                        // The check uses IsNullOrEmpty, so an empty URL does not fill the slot:
                        // videos with URLs "" and "Url_A2" give VideoUrl "Url_A2" and log no
                        // error.
                        if (string.IsNullOrEmpty(videoUrl))
                        {
                            videoUrl = file.Url;
                        }
                        else
                        {
                            UC.Debug.LogError("Video Url should be assigned only once");
                        }
                        break;
                    case CALRINOR_DALNOREN_ArFile.FileType.Avatar:
                        if (string.IsNullOrEmpty(avatarUrl))
                        {
                            avatarUrl = file.Url;
                        }
                        else
                        {
                            UC.Debug.LogError("Avatar Url should be assigned only once");
                        }
                        break;
                    case CALRINOR_DALNOREN_ArFile.FileType.Presentation:
                        if (string.IsNullOrEmpty(presentationsUrl))
                        {
                            presentationsUrl = file.Url;
                        }
                        else
                        {
                            UC.Debug.LogError("Presentation Url should be assigned only once");
                        }
                        break;
                    default:
                        break;
                }
            }

            m_Config = new CALRINOR_DALNOREN_ArAppConfig();
            m_Config.PanoramaUrls = panoramaUrls.ToArray();
            m_Config.VideoUrl = videoUrl;
            m_Config.AvatarUrl = avatarUrl;
            m_Config.PresentationsUrl = presentationsUrl;
        }

        private void SaveConfig(CALRINOR_DALNOREN_ArAppConfig config)
        {
            // Serializes the whole config, null fields included, and overwrites the file; this is
            // the file CreateUploadConfigFileProcess uploads.
            string json = JsonConvert.SerializeObject(config);
            IO.File.WriteAllText(ConfigPath, json);
        }

        /// <summary>
        /// The config is saved before the presentation check, so the file on disk reflects the
        /// current selection even when the error popup stops the upload. A stored GUID selects the
        /// update path; otherwise a product is created first.
        /// </summary>
        void CreateOrUpdateProduct()
        {
            UpdateConfig(m_FileLists.SelectedFiles);
            SaveConfig(m_Config);

            if (string.IsNullOrEmpty(m_Config.PresentationsUrl))
            {
                ReferenceProvider.PopupSystem.ShowErrorPopup("Please add a file of type presentation!");
                return;
            }

            string productGUID = ReferenceProvider.Project.ProjectSettings.ReadString(SETTINGS_KEY_PRODUCT_GUID, "");
            if (string.IsNullOrEmpty(productGUID))
                CreateProduct();
            else
                UpdateProduct(productGUID);
        }

        /// <summary>
        /// Creates the product with a fixed name, descriptions, type, vendor and categories; the
        /// user's text field values are applied later by the patch on the update path. On success
        /// the GUID is stored in project settings before updating, so later clicks take the update
        /// path even if this update fails.
        /// </summary>
        private void CreateProduct()
        {
            CALRINOR_NewProductDetails details = new CALRINOR_NewProductDetails();
            details.ownerId = CALRINORCommunicationSettings.UserId;
            details.productTypeId = 1;
            details.name = "Product";
            details.shortDescription = "Short description";
            details.fullDescription = "Full description";
            details.vendorId = 1;
            details.categories = new int[] {
                10,
                14,
            };
            details.metaDescription = details.shortDescription;

            CALRINORCreateProductProcess createProductProcess = new CALRINORCreateProductProcess(details);
            createProductProcess.onFinished += (Process.ProcessStatus status) =>
            {
                if (status == Process.ProcessStatus.Success)
                {
                    ReferenceProvider.Project.ProjectSettings.WriteString(SETTINGS_KEY_PRODUCT_GUID, createProductProcess.ProductGuid);
                    UpdateProduct(createProductProcess.ProductGuid);
                    // Shown right after the update is started, so it can appear before the
                    // update's own popups.
                    ReferenceProvider.PopupSystem.ShowOkPopup("Product created", $"A product with the guid \"{createProductProcess.ProductGuid}\" was created!");
                }
                else
                    ReferenceProvider.PopupSystem.ShowErrorPopup("Failed to create new product!");
            };
            createProductProcess.Start();
        }

        /// <summary>
        /// Fetches the product's details only to get its numeric id and its current file list, both
        /// of which the three-argument overload needs.
        /// </summary>
        private void UpdateProduct(string productGuid)
        {
            CALRINORProductDetailProcess getProductDetailesProcess = new CALRINORProductDetailProcess(productGuid);

            getProductDetailesProcess.onFinished += (Process.ProcessStatus status) =>
            {
                if (status == Process.ProcessStatus.Success)
                {
                    UpdateProduct(productGuid, getProductDetailesProcess.ProductDetail.id, getProductDetailesProcess.ProductDetail.files);
                }
                else
                    ReferenceProvider.PopupSystem.ShowErrorPopup($"Failed to update product with guid \"{productGuid}\"!");
            };
            getProductDetailesProcess.Start();
        }

        /// <summary>
        /// Name and descriptions are read from the text fields when this method runs, and the
        /// categories are fixed.
        /// </summary>
        private void UpdateProduct(string productGuid, int productId, CALRINORPurchasedItemsProcess.CALRINOR_File[] files)
        {
            CALRINOR_PatchProductDetails updatedProductDetails = new CALRINOR_PatchProductDetails();
            updatedProductDetails.name = m_ProductNameTextField.value;
            updatedProductDetails.shortDescription = m_ProductDescriptionShortTextField.value;
            updatedProductDetails.fullDescription = m_ProductDescriptionFullTextField.value;
            updatedProductDetails.categories = new int[]
            {
                10,
                14,
            };

            // Each delete process is added with the previous one as its second argument, chaining
            // them in file order. The upload is added after the last delete, or with null when the
            // product has no files.
            ContainerProcess deleteOldAndUploadNewFiles = new ContainerProcess("DeleteOldAndUploadNewFiles");

            Process previousDeleteProcess = null;
            foreach (CALRINORPurchasedItemsProcess.CALRINOR_File file in files)
            {
                Process deleteProcess = new CALRINORDeleteFileProcess(file.guid);
                deleteOldAndUploadNewFiles.Add(deleteProcess, previousDeleteProcess);
                previousDeleteProcess = deleteProcess;
            }
            CALRINORUploadFileProcess UploadFileProcess = CreateUploadConfigFileProcess(productId);

            deleteOldAndUploadNewFiles.Add(UploadFileProcess, previousDeleteProcess);

            deleteOldAndUploadNewFiles.onFinished += (Process.ProcessStatus status) =>
            {
                if (status == Process.ProcessStatus.Success)
                {
                    // Sets the product's file ids to the uploaded config alone, so none of the
                    // deleted files is listed again.
                    updatedProductDetails.fileIds = new int[] { UploadFileProcess.FileId };
                    CALRINORPatchProductProcess patchProductProcess = new CALRINORPatchProductProcess(productGuid, productId, updatedProductDetails);
                    patchProductProcess.onFinished += (Process.ProcessStatus patchProductProcessStatus) =>
                    {
                        if (patchProductProcessStatus == Process.ProcessStatus.Success)
                        {
                            ReferenceProvider.PopupSystem.ShowOkPopup("Completed", $"Updated product with the id \"{productId}\"!");
                        }
                        else
                            ReferenceProvider.PopupSystem.ShowErrorPopup($"Failed to update a product with id \"{productId}\"!");
                    };
                    patchProductProcess.Start();
                }
                else
                    ReferenceProvider.PopupSystem.ShowErrorPopup($"Failed to update product with guid \"{productGuid}\"!");
            };
            deleteOldAndUploadNewFiles.Start();
        }

        /// <summary>
        /// The returned process shows its own popups, so a successful upload shows one popup here
        /// and another when the patch completes.
        /// </summary>
        private CALRINORUploadFileProcess CreateUploadConfigFileProcess(int productId)
        {
            CALRINORUploadFileProcess uploadConfigFileProcess = new CALRINORUploadFileProcess(ConfigPath, productId, 6);

            uploadConfigFileProcess.onFinished += (Process.ProcessStatus status) =>
            {
                if (status == Process.ProcessStatus.Success)
                {
                    ReferenceProvider.PopupSystem.ShowOkPopup("Config file uploaded", $"A config file product with the id \"{productId}\" was created!");
                }
                else
                    ReferenceProvider.PopupSystem.ShowErrorPopup($"Failed to upload a config file product with id \"{productId}\"!");
            };

            return uploadConfigFileProcess;
        }

        /// <summary>
        /// Leaves the fields empty when no GUID is stored. Otherwise it fetches the product and
        /// fills each field from the first entry of the matching array, skipping empty arrays.
        /// SetValueWithoutNotify writes each value without raising change events.
        /// </summary>
        private void GetStartValuesForProductTextFields()
        {
            string productGuid = ReferenceProvider.Project.ProjectSettings.ReadString(SETTINGS_KEY_PRODUCT_GUID, "");
            if (string.IsNullOrEmpty(productGuid))
                return;

            CALRINORProductDetailProcess getProductDetailesProcess = new CALRINORProductDetailProcess(productGuid);
            getProductDetailesProcess.onFinished += (Process.ProcessStatus status) =>
            {
                if (status == Process.ProcessStatus.Success)
                {
                    if (getProductDetailesProcess.ProductDetail.name.Length != 0)
                        m_ProductNameTextField.SetValueWithoutNotify(getProductDetailesProcess.ProductDetail.name[0].value);

                    if (getProductDetailesProcess.ProductDetail.shortDescription.Length != 0)
                        m_ProductDescriptionShortTextField.SetValueWithoutNotify(getProductDetailesProcess.ProductDetail.shortDescription[0].value);

                    if (getProductDetailesProcess.ProductDetail.fullDescription.Length != 0)
                        m_ProductDescriptionFullTextField.SetValueWithoutNotify(getProductDetailesProcess.ProductDetail.fullDescription[0].value);
                }
                else
                    ReferenceProvider.PopupSystem.ShowErrorPopup($"Failed to get product details for Product with guid \"{productGuid}\"!");
            };
            getProductDetailesProcess.Start();
        }
    }
}

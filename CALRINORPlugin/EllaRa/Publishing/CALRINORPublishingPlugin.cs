/*
 * Registers a publishing target type for the CALRINOR shop and drives the backend product behind
 * each target. Saving a new target in the popup creates a remote product, stores its guid on the
 * target and then patches the product's name and descriptions. Saving an edited target persists
 * the target list and patches the existing product. Publishing an export copies its files to a
 * fresh temp folder and fills VRML placeholders from the target. It then deletes the product's
 * current files, uploads the new ones and patches the product with the uploaded file ids; each
 * backend step is an asynchronous process whose onFinished callback starts the next step or
 * reports the result in a popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Newtonsoft.Json;
using Daltavio.Processes;
using WorldBuilder.Core.Projects;
using WorldBuilder.Core.Vrml;
using WorldBuilder.Plugins;
using WorldBuilder.Plugins.UI;
using WorldBuilder.Publishing;
using WorldBuilder.UI;
using EllaRa.BackendCalls;

namespace EllaRa.Publishing
{
    public class CALRINORPublishingPlugin : PluginBase, IPublishing
    {
        public override PluginFeatureFlags Features => PluginFeatureFlags.Publishing;

        public Type PublishingTargetType => typeof(CALRINORPublishingTarget);
        public string PluginName
        {
            get
            {
                return m_PluginName;
            }
        }
        public Texture2D Icon
        {
            get
            {
                return m_Icon;
            }
        }
        public bool IconIsColored => true;

        public override void CreateSetupProcess()
        {
            base.CreateSetupProcess();
            // The logo load starts without being waited on, so Icon stays null until it finishes
            // successfully, and stays null if it fails.
            LoadTextureFromDllProcess loadImageProcess = new LoadTextureFromDllProcess(Assembly, "EllaRa.EmbededFiles.CALRINORLogo.png");
            loadImageProcess.onFinished += (Process.ProcessStatus status) =>
            {
                if (status == Process.ProcessStatus.success)
                {
                    m_Icon = loadImageProcess.Result;
                }
            };
            loadImageProcess.Start();
        }

        public void OpenCreatePublishingTarget()
        {
            // The popup opens for a blank target, and nothing is added to the project until the
            // popup's Save button runs.
            CALRINORPublishingTarget target = new CALRINORPublishingTarget();
            PublishingTargetPopupData<CALRINORPublishingTarget> popup = CreatePublishingTargetWindow(target, false);
        }

        public void OpenEditPublishingTarget(PublishingTarget publishingTarget)
        {
            // A target of any other publishing type is ignored, so no popup opens for it.
            CALRINORPublishingTarget target = publishingTarget as CALRINORPublishingTarget;
            if (target == null)
                return;

            PublishingTargetPopupData<CALRINORPublishingTarget> popup = CreatePublishingTargetWindow(target, true);
        }

        public Process CreatePublishProcess(Export export, PublishingTarget publishingTarget)
        {
            // Returns null instead of a process when there is no export or when the target was not
            // created by this plugin.
            if (export == null)
                return null;

            CALRINORPublishingTarget target = publishingTarget as CALRINORPublishingTarget;
            if (target == null)
                return null;

            Process process = new CALRINORPublishingProcess(ReferenceProvider, export, target);
            return process;
        }
        string m_PluginName = "CALRINOR Publishing";
        Texture2D m_Icon = null;

        /// <summary>
        /// Builds the create or edit popup for a target and wires its Save button. isEdit picks the
        /// title and decides whether Save patches the existing product or creates a new one. The
        /// Cancel button gets no handler here, and the text fields are only copied on Save, so
        /// cancelling leaves the target unchanged.
        /// </summary>
        PublishingTargetPopupData<T> CreatePublishingTargetWindow<T>(T target, bool isEdit) where T : PublishingTarget
        {
            IUIElementFactory ef = ReferenceProvider.ElementFactory;

            // Create popup window
            PublishingTargetPopupData<T> data = new PublishingTargetPopupData<T>();
            PopupButton saveButton = new PopupButton();
            saveButton.label = "Save";
            saveButton.type = PopupButtonType.ok;

            PopupButton[] buttons = new PopupButton[]
            {
        saveButton,
        new PopupButton()
        {
          label = "Cancel"
        }
            };
            VisualElement popupContainer = ReferenceProvider.PopupSystem.ShowEmptyPopup(isEdit ? "Edit Publishing Target" : "Create Publishing Target", buttons);

            VisualElement container = ef.CreateContainer(popupContainer);
            // The form container is placed at child index 1 of the popup, after whatever element
            // the popup holds at index 0.
            popupContainer.Insert(1, container);
            container.style.width = 400;

            // The fields are filled from the target, so an edit starts from the saved name and
            // description.
            TextField nameTextField = ef.CreateTextField(container, "Name", TextFieldStyles.Primary);
            nameTextField.value = target.Name;
            TextField descriptionTextField = ef.CreateTextField(container, "Domain Description", TextFieldStyles.Primary);
            descriptionTextField.value = target.Description;

            // The new name and description are applied to the target first, so the OnSave
            // callback, the list save, the product creation or the patch below all see the edited
            // values.
            saveButton.onClick = () =>
            {
                target.ChangeBasic(nameTextField.value, descriptionTextField.value);

                // Either the data object or its callback may be unset, and the null-conditional
                // calls then skip the invocation.
                data?.OnSave?.Invoke(target);
                CALRINORPublishingTarget vrmlTarget = target as CALRINORPublishingTarget;
                // An edited target already has a product guid, so the list is saved and that
                // product is patched. A new target is first added to the project and then gets a
                // product created for it.
                if (isEdit)
                {
                    ReferenceProvider.Project.SavePublishingTargetList();
                    UpdateProduct(vrmlTarget.ProductGuid, vrmlTarget);
                }
                else
                {
                    ReferenceProvider.Project.AddPublishingTarget(target);
                    CreateProduct(vrmlTarget);
                }
            };
            return data;
        }

        #region API

        /// <summary>
        /// Creates the remote product for a new target with fixed type, vendor and category ids,
        /// using the target's description as the short, full and meta description. On success the
        /// returned guid is stored on the target, which also sets its domain. UpdateProduct then
        /// saves the target list and patches the product.
        /// </summary>
        private void CreateProduct(CALRINORPublishingTarget target)
        {
            CALRINOR_NewProductDetails productDetails = new CALRINOR_NewProductDetails();
            productDetails.ownerId = CALRINORCommunicationSettings.UserId;
            productDetails.productTypeId = 1;
            productDetails.name = target.Name;
            productDetails.shortDescription = target.Description;
            productDetails.fullDescription = target.Description;
            productDetails.vendorId = 1;
            productDetails.categories = new int[] { 10, 14 };
            productDetails.metaDescription = productDetails.shortDescription;

            CALRINORCreateProductProcess createProductProcess = new CALRINORCreateProductProcess(productDetails);
            createProductProcess.onFinished += (Process.ProcessStatus status) =>
            {
                if (status == Process.ProcessStatus.success)
                {
                    target.SetProductId(createProductProcess.ProductGuid);
                    UpdateProduct(createProductProcess.ProductGuid, target);

                    ReferenceProvider.PopupSystem.ShowOkPopup("Product created", $"A product with the guid \"{createProductProcess.ProductGuid}\" was created!");
                }
                else
                    ReferenceProvider.PopupSystem.ShowErrorPopup("Failed to create new product!");
            };
            createProductProcess.Start();
        }

        /// <summary>
        /// Resolves the guid to the product's numeric id by fetching its details, then patches by
        /// that id. The target list is saved only after the fetch succeeds, which is when a newly
        /// created product's guid first gets persisted.
        /// </summary>
        private void UpdateProduct(string productGuid, CALRINORPublishingTarget target)
        {
            CALRINORProductDetailProcess getProductDetailesProcess = new CALRINORProductDetailProcess(productGuid);
            getProductDetailesProcess.onFinished += (Process.ProcessStatus status) =>
            {
                if (status == Process.ProcessStatus.success)
                {
                    ReferenceProvider.Project.SavePublishingTargetList();

                    UpdateProduct(productGuid, getProductDetailesProcess.ProductDetail.id, target, getProductDetailesProcess.ProductDetail.files);
                }
                else
                    ReferenceProvider.PopupSystem.ShowErrorPopup($"Failed to update product with guid \"{productGuid}\"!");
            };
            getProductDetailesProcess.Start();
        }

        /// <summary>
        /// Patches only the product's name and its short and full descriptions from the target.
        /// Success or failure is reported by a popup, with no retry.
        /// </summary>
        private void UpdateProduct(string productGuid, int productId, CALRINORPublishingTarget target, CALRINORPurchasedItemsProcess.CALRINOR_File[] files)
        {
            // Patch product name and description
            CALRINOR_PatchProductNameAndDescription productNameAndDescription = new CALRINOR_PatchProductNameAndDescription();
            productNameAndDescription.name = target.Name;
            productNameAndDescription.shortDescription = target.Description;
            productNameAndDescription.fullDescription = target.Description;
            CALRINORPatchProductProcess patchProductName = new CALRINORPatchProductProcess(productGuid, productId, productNameAndDescription);
            patchProductName.onFinished += (Process.ProcessStatus patchProductProcessStatus) =>
            {
                if (patchProductProcessStatus == Process.ProcessStatus.success)
                {
                    ReferenceProvider.PopupSystem.ShowOkPopup("Completed", $"Updated product with the id \"{productId}\"!");
                }
                else
                    ReferenceProvider.PopupSystem.ShowErrorPopup($"Failed to update a product with id \"{productId}\"!");
            };
            patchProductName.Start();
        }

        #endregion API

        /// <summary>
        /// Returned by the popup builder: OnSave, if set, receives the target when Save is clicked,
        /// before the project or the backend is touched.
        /// </summary>
        public class PublishingTargetPopupData<T> where T : PublishingTarget
        {
            public VisualElement PopupContainer;
            public Action<T> OnSave;
        }
    }

    /// <summary>
    /// Runs one publish of an export to the target's product: fetch the product, stage patched
    /// files in a temp folder, then replace the product's files.
    /// </summary>
    class CALRINORPublishingProcess : Process
    {
        public CALRINORPublishingProcess(IReferenceProvider referenceProvider, Export export, CALRINORPublishingTarget target) : base(null)
        {
            m_ReferenceProvider = referenceProvider;
            m_Export = export;
            m_Target = target;
        }
        IReferenceProvider m_ReferenceProvider = null;
        Export m_Export = null;
        CALRINORPublishingTarget m_Target = null;

        protected override IEnumerator ProcessFunc()
        {
            // The product detail is fetched first because the file replacement needs the numeric
            // id and the list of files currently attached.
            string productGuid = m_Target.ProductGuid;
            CALRINORProductDetailProcess productDetailProcess = new CALRINORProductDetailProcess(productGuid);
            yield return productDetailProcess;
            // A failed fetch or a missing detail ends the process as failed before any file is
            // copied.
            if (productDetailProcess.Status != ProcessStatus.success || productDetailProcess.ProductDetail == null)
            {
                m_ReferenceProvider.PopupSystem.ShowErrorPopup($"Failed to update product with guid \"{productGuid}\"!");
                m_Status = ProcessStatus.Faild;
                yield break;
            }

            // Each publish gets its own folder under the temporary cache, named by a new GUID, so
            // repeated publishes do not mix files.
            string tmpFolderPath = Path.Combine(Application.temporaryCachePath, Guid.NewGuid().ToString());
            Publish(tmpFolderPath, m_Export, m_Target);
            // Publish runs synchronously before this call, so the folder already holds every file
            // that will be uploaded.
            Process updateProductProcess = CreateUpdateProductProcess(tmpFolderPath, productGuid, productDetailProcess.ProductDetail.id, m_Target, productDetailProcess.ProductDetail.files);
            yield return updateProductProcess;
        }

        /// <summary>
        /// Builds, but does not start, one container process holding the deletes and uploads; the
        /// caller yields it. The final patch starts from the container's onFinished callback, so it
        /// runs only after the container finishes, and only on success.
        /// </summary>
        ContainerProcess CreateUpdateProductProcess(string tmpFolderPath, string productGuid, int productId, CALRINORPublishingTarget target, CALRINORPurchasedItemsProcess.CALRINOR_File[] files)
        {
            // Patch product details
            CALRINOR_PatchProductDetails productDetails = new CALRINOR_PatchProductDetails();
            productDetails.name = target.Name;
            productDetails.shortDescription = target.Description;
            productDetails.fullDescription = target.Description;
            productDetails.categories = PRODUCT_CATEGORIES;

            ContainerProcess oldFilesDeletedAndNewFilesUploadedProcess = new ContainerProcess("DeleteOldAndUploadNewFiles");

            // Each delete is added with the previous delete as its second argument, forming a
            // chain; the first delete gets null.
            Process previousDeleteFileProcess = null;

            // Delete old files
            foreach (CALRINORPurchasedItemsProcess.CALRINOR_File productFile in files)
            {
                Process deleteFileProcess = new CALRINORDeleteFileProcess(productFile.guid);
                oldFilesDeletedAndNewFilesUploadedProcess.Add(deleteFileProcess, previousDeleteFileProcess);
                previousDeleteFileProcess = deleteFileProcess;
            }

            //Upload new files
            List<CALRINORUploadFileProcess> uploadFileProcesses = new List<CALRINORUploadFileProcess>();
            foreach (string newFilePath in Directory.GetFiles(tmpFolderPath))
            {
                CALRINORUploadFileProcess uploadFileProcess = new CALRINORUploadFileProcess(newFilePath, productId, FILE_TYPE_ID);
                // Every upload is added with the last delete of that chain, or with null when the
                // product had no files.
                oldFilesDeletedAndNewFilesUploadedProcess.Add(uploadFileProcess, previousDeleteFileProcess);
                // The uploads are kept in order so their file ids can be collected after the
                // container finishes.
                uploadFileProcesses.Add(uploadFileProcess);
            }

            oldFilesDeletedAndNewFilesUploadedProcess.onFinished += delegate (ProcessStatus status)
            {
                if (status == ProcessStatus.success)
                {
                    // The file ids are read only now, after the uploads have run, in the order
                    // Directory.GetFiles returned the paths.
                    productDetails.fileIds = uploadFileProcesses.Select(x => x.FileId).ToArray();
                    CALRINORPatchProductProcess _patchProductDetails = new CALRINORPatchProductProcess(productGuid, productId, productDetails);
                    _patchProductDetails.onFinished += (ProcessStatus patchProductProcessStatus) =>
                    {
                        if (patchProductProcessStatus == ProcessStatus.success)
                        {
                            m_ReferenceProvider.PopupSystem.ShowOkPopup("Completed", $"Updated product with the id \"{productId}\"!");
                        }
                        else
                            m_ReferenceProvider.PopupSystem.ShowErrorPopup($"Failed to update a product with id \"{productId}\"!");
                    };

                    _patchProductDetails.Start();
                }
                else
                    m_ReferenceProvider.PopupSystem.ShowErrorPopup($"Failed to update product with guid \"{productGuid}\"!");
            };

            return oldFilesDeletedAndNewFilesUploadedProcess;
        }

        /// <summary>
        /// Copies the export's top-level files into the publishing folder, overwriting files of the
        /// same name, then fills placeholders in each .vrml file. Each target path is built by
        /// replacing the export path inside the full file name, so exports/scene/a.vrml becomes
        /// tmp/guid/a.vrml.
        /// </summary>
        void Publish(string publishingPath, Export export, CALRINORPublishingTarget target)
        {
            if (!Directory.Exists(publishingPath))
                Directory.CreateDirectory(publishingPath);

            foreach (string fileName in Directory.GetFiles(export.ExportPath))
            {
                File.Copy(fileName, fileName.Replace(export.ExportPath, publishingPath), true);
            }

            // Only .vrml files in the folder root are patched; other files are uploaded unchanged.
            string[] exportedVrmlFiles = Directory.GetFiles(publishingPath, "*.vrml", SearchOption.TopDirectoryOnly);
            foreach (string fileName in exportedVrmlFiles)
                PatchVrml(fileName, target);
        }

        /// <summary>
        /// Reads the whole file, replaces the %DOMAIN% and %DESCRIPTION% placeholders through
        /// VrmlGenerator.InsertData, and writes the result back to the same path.
        /// </summary>
        private void PatchVrml(string path, CALRINORPublishingTarget target)
        {
            string fileContent = File.ReadAllText(path);

            fileContent = VrmlGenerator.InsertData(fileContent, "%DOMAIN%", target.Domain);
            fileContent = VrmlGenerator.InsertData(fileContent, "%DESCRIPTION%", target.Description);

            File.WriteAllText(path, fileContent);
        }

        /// <summary>
        /// Category list sent with every publish patch; it differs from the list used when the
        /// product is created.
        /// </summary>
        private static readonly int[] PRODUCT_CATEGORIES = new int[]
        {
            16
        };
        /// <summary>
        /// File type id passed to each upload.
        /// </summary>
        const int FILE_TYPE_ID = 8;
    }

    /// <summary>
    /// Publishing target that remembers which CALRINOR product it publishes to.
    /// </summary>
    public class CALRINORPublishingTarget : PublishingTarget
    {
        /// <summary>
        /// The guid is serialized once, under the name ProductGuid, from the private field. The
        /// read-only property is excluded so it is not written twice.
        /// </summary>
        [JsonIgnore]
        public string ProductGuid => m_ProductGuid;
        [JsonProperty("ProductGuid")]
        string m_ProductGuid = "";

        /// <summary>
        /// Stores the guid and derives the target's domain from it: with the guid abc the domain
        /// becomes HomeUrl followed by product/abc/. PatchVrml later writes this domain into
        /// %DOMAIN%.
        /// </summary>
        public void SetProductId(string guid)
        {
            m_ProductGuid = guid;
            m_Domain = CALRINORCommunicationSettings.HomeUrl + "product/" + guid + "/";
        }
    }
}

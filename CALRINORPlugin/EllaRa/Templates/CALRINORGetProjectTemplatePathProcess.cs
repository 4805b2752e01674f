/*
 * Finds the user's purchased products that are project templates and downloads each one into its
 * own folder under the template root. It first lists the purchased order items, then fetches every
 * product's details inside one container. Each successful fetch whose categories include the
 * template id adds a download process to a second container. The second container is started when
 * the first finishes, whatever its status, and the process then waits on it. Each template folder
 * gets its project zip unpacked, a description file and a banner image.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Daltavio.Processes;
using WorldBuilder.Core;
using WorldBuilder.Core.Processes;
using EllaRa.BackendCalls;

namespace EllaRa.Templates
{
    public class CALRINORGetProjectTemplatePathProcess : GetProjectTemplatePathProcess
    {
        public CALRINORGetProjectTemplatePathProcess(string rootPath) : base(rootPath)
        {
        }

        protected override IEnumerator ProcessFunc()
        {
            CALRINORPurchasedItemsProcess purchasedItemsProcess = new CALRINORPurchasedItemsProcess("Get Purchased Items");
            yield return purchasedItemsProcess;

            ContainerProcess productDetailsContainerProcess = new ContainerProcess("Get Product Details");
            ContainerProcess createTemplateContainerProcess = new ContainerProcess("Create Project Template");
            // The second container starts on any finish status, so templates whose details did
            // arrive are still downloaded when another fetch failed.
            productDetailsContainerProcess.onFinished += delegate (ProcessStatus status) { createTemplateContainerProcess.Start(); };

            foreach (CALRINORPurchasedItemsProcess.OrderItem orderItem in purchasedItemsProcess.OrderItems)
            {
                // One folder per product, named by its guid, so each template lands in a separate
                // folder.
                string templatePath = Path.Combine(GetTemplatePath(), orderItem.productGuid);
                CALRINORProductDetailProcess productDetailProcess = new CALRINORProductDetailProcess(orderItem.productGuid);
                productDetailProcess.onFinished += delegate (ProcessStatus status)
                {
                    // Failed fetches and products without the template category are skipped
                    // without an error.
                    if (status == ProcessStatus.success && IsTemplate(productDetailProcess.ProductDetail.categories))
                    {
                        Process createTemplateProcess = CreateTemplate(templatePath, productDetailProcess.ProductDetail);
                        createTemplateContainerProcess.Add(createTemplateProcess);
                    }
                };
                productDetailsContainerProcess.Add(productDetailProcess);
            }

            yield return productDetailsContainerProcess;
            yield return createTemplateContainerProcess;
        }

        private Process CreateTemplate(string templatePath, CALRINORProductDetailProcess.CALRINOR_ProductDetail productDetail)
        {
            if (!Directory.Exists(templatePath))
                Directory.CreateDirectory(templatePath);

            m_Paths.Add(templatePath); // we want to store this even if unity fails during zips download

            string descriptionFilePath = Path.Combine(templatePath, ProjectTemplateHelper.DESCRIPTION_FILENAME);
            string descriptionText = "";
            // An empty shortDescription array leaves the description file empty.
            if (productDetail.shortDescription.Length > 0)
                descriptionText = productDetail.shortDescription[0].value;

            // The container name uses the first entry of the product's name array.
            ContainerProcess containerProcess = new ContainerProcess($"Download Files for Project Template {productDetail.name[0].value}");

            Process previousDownloadFilesProcess = null;
            foreach (CALRINORPurchasedItemsProcess.CALRINOR_File poductFile in productDetail.files)
            {
                // Only zip files are taken as project content; other product files are ignored.
                if (IsZip(poductFile.originalFilename))
                {
                    string downloadPath = CALRINORCommunicationSettings.CreateUri("micro_file/file/" + poductFile.guid);
                    string projectFolderPath = Path.Combine(templatePath, ProjectTemplateHelper.PROJECT_FOLDER_NAME);
                    string filePath = Path.Combine(projectFolderPath, poductFile.originalFilename);
                    // A file name that resolves outside the project folder, such as ../x.zip, is
                    // skipped and not downloaded.
                    if (!IsInsideFolder(projectFolderPath, filePath))
                        continue;
                    Process downloadFilesProcess = new DownloadFileProcess(downloadPath, filePath);
                    // Only the last zip download is remembered, and the banner downloads are added
                    // with it as their second argument.
                    previousDownloadFilesProcess = downloadFilesProcess;
                    // After a successful download, ProjectTemplateHelper unpacks and removes the
                    // zip, and the description file is written; a failed download writes neither.
                    downloadFilesProcess.onFinished += delegate (ProcessStatus status)
                    {
                        if (status == ProcessStatus.success)
                        {
                            ProjectTemplateHelper.UnzipAndDeleteTemplateProjectZip(templatePath, filePath);
                            File.WriteAllText(descriptionFilePath, descriptionText);
                        }
                    };
                    containerProcess.Add(downloadFilesProcess);
                }
            }

            foreach (CALRINORPurchasedItemsProcess.CALRINOR_File poductFile in productDetail.images)
            {
                if (IsPNG(poductFile.originalFilename))
                {
                    string downloadPath = CALRINORCommunicationSettings.CreateUri("micro_file/file/" + poductFile.guid);
                    // Every PNG image is written to the same banner file name, so with several
                    // PNGs one download overwrites another.
                    string filePath = Path.Combine(templatePath, ProjectTemplateHelper.BANNER_FILENAME);
                    Process downloadFilesProcess = new DownloadFileProcess(downloadPath, filePath);
                    containerProcess.Add(downloadFilesProcess, previousDownloadFilesProcess);
                }
            }
            return containerProcess;
        }

        private static bool IsInsideFolder(string folderPath, string filePath)
        {
            // Exactly one trailing separator is added before the prefix test, so a sibling such as
            // C:\t\Project2 does not pass as inside C:\t\Project. Both paths are fully resolved
            // and compared ignoring case.
            string folder = Path.GetFullPath(folderPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(filePath).StartsWith(folder, StringComparison.OrdinalIgnoreCase);
        }

        private bool IsPNG(string filename)
        {
            // The extension is compared in lower case, so a.PNG matches; a name with no extension
            // gives an empty extension and false.
            FileInfo fileInfo = new FileInfo(filename);
            return fileInfo.Extension.ToLower().EndsWith("png");
        }

        private bool IsZip(string filename)
        {
            // The same extension test as IsPNG, for zip files.
            FileInfo fileInfo = new FileInfo(filename);
            return fileInfo.Extension.ToLower().EndsWith("zip");
        }

        private bool IsTemplate(int[] categories)
        {
            // A linear scan, so an empty category array is not a template.
            foreach (int categoryId in categories)
                if (categoryId == PRODUCT_TEPLATE_TYPE_ID)
                    return true;

            return false;
        }

        const int PRODUCT_TEPLATE_TYPE_ID = 15;
    }
}

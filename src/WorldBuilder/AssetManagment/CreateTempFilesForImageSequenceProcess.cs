using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Daltavio.Processes;
using UnityEngine;
using WorldBuilder.Plugins;

namespace WorldBuilder.AssetManagment
{
    /// <summary>
    /// Makes the images of an image sequence: a PDF or PowerPoint file gives one image per page, image files are
    /// taken in the order of their names. Result is filled when the process runs (the list object stays the same).
    /// </summary>
    public class CreateTempFilesForImageSequenceProcess : Process
    {
        private readonly IReferenceProvider m_ReferenceProvider;
        private readonly List<string> m_Paths;

        /// <summary>
        /// Filled in place, so a later process can be handed this list before this one runs.
        /// </summary>
        public List<string> Result { get; } = new List<string>();

        public CreateTempFilesForImageSequenceProcess(IReferenceProvider referenceProvider, List<string> paths) : base("Create image sequence files")
        {
            m_ReferenceProvider = referenceProvider;
            m_Paths = paths;
        }

        protected override IEnumerator ProcessFunc()
        {
            // Without a provider or its importer, a new AssetImport is used.
            IAssetImporter importer = m_ReferenceProvider?.AssetImporter ?? new AssetImport();
            // Sorted by file name only, ordinal and ignoring case, so the folders play no part.
            // "page10" sorts before "page2".
            foreach (string path in m_Paths.OrderBy(path => Path.GetFileName(path), StringComparer.OrdinalIgnoreCase))
            {
                string extension = Path.GetExtension(path).ToLowerInvariant();
                List<string> pages = null;
                if (extension == ".pdf")
                    yield return importer.CreateTempPDFImages(path, (result) => pages = result);
                else if (extension == ".ppt" || extension == ".pptx")
                    yield return importer.CreateTempPowerPointImages(path, (result, output) => pages = result);
                else
                    pages = new List<string> { path };

                // A document that gives no images fails the whole process. Images from earlier
                // paths stay in Result.
                if (pages == null || pages.Count == 0)
                {
                    Debug.LogError("No images could be made from " + path);
                    m_Status = ProcessStatus.Faild;
                    yield break;
                }
                // Pages of one document are added in the order of their paths, ordinal and
                // ignoring case.
                Result.AddRange(pages.OrderBy(page => page, StringComparer.OrdinalIgnoreCase));
            }
        }
    }
}

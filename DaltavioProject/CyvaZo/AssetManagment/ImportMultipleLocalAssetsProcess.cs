using Daltavio.Processes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using WorldBuilder.AssetManagment;

namespace CyvaZo.AssetManagment
{
    /// <summary>
    /// If we select a folder with multiple asset files for importing we want to import all of those file always
    /// using the same import settings, this process handles that. It takes the ImportData where we store all the asset files and loops over
    /// them, create a copy of the import data, storing only one of the asset paths (so that we import them one by one)
    /// which then leads to the asset being imported when invoking the given action.
    /// </summary>
    public class ImportMultipleLocalAssetsProcess : Process
    {
        private ImportData m_ImportData = null;
        private Action<ImportData> m_ImportAction = null;

        public ImportMultipleLocalAssetsProcess(ImportData importData, Action<ImportData> importAction) : base()
        {
            m_ImportData = importData;
            m_ImportAction = importAction;
        }

        protected override IEnumerator ProcessFunc()
        {
            // Precondition: AssetPaths must not be null. With zero paths this float division gives
            // infinity instead of throwing, and the loop below never runs.
            float progressIncrease = 1.0f / m_ImportData.AssetPaths.Count;
            for (int index = 0; index < m_ImportData.AssetPaths.Count; index++)
            {
                // Each copy keeps the shared settings but gets its own one-element path list. The
                // original AssetPaths list is never modified.
                ImportData modifiedImportData = new ImportData(m_ImportData);
                string assetPath = m_ImportData.AssetPaths[index];
                List<string> paths = new List<string>() { assetPath };
                modifiedImportData.AssetPaths = paths;

                if (string.IsNullOrEmpty(m_ImportData.Name))
                {
                    // Without a base name, each asset is named after its file, e.g. "rock.fbx"
                    // becomes "rock".
                    modifiedImportData.Name = Path.GetFileNameWithoutExtension(assetPath);
                }
                else
                {
                    // With a base name such as "Tree" and three paths, the results are "Tree",
                    // "Tree (1)" and "Tree (2)".
                    string nameCounter = null;
                    if (index > 0) nameCounter = " (" + index.ToString() + ")";
                    modifiedImportData.Name = m_ImportData.Name + nameCounter;
                }

                // Invoke action
                m_ImportAction?.Invoke(modifiedImportData);

                // Reports progress before advancing. With four paths it reaches 0, 0.25, 0.5 and
                // 0.75 in turn.
                ChangeProgress(index * progressIncrease);

                // Yields after every asset, so the imports are spread over successive steps.
                yield return null;
            }
        }
    }
}

/*
 * Copies the prebuilt loader asset bundle from StreamingAssets into the export folder under the
 * same name, the name the VRML template's SceneContainerPath uses. A missing source file is only
 * logged, and the coroutine then ends without further work.
 */
using Daltavio.Processes;
using System.Collections;
using System.IO;
using UnityEngine;
using WorldBuilder.Core;

namespace WorldBuilder.Core.Processes
{
    public class ExportWorldProcess : Process
    {
        private const string WORLD_BUILDER_LOADER_ASSET_BUNDLE_NAME = "world-builder-loader";
        
        private Publishing.Export m_Export;
        private Project m_Project;

        public ExportWorldProcess (Publishing.Export export, Project project) : base()
        {
            m_Export = export;
            m_Project = project;
        }

        protected override IEnumerator ProcessFunc ()
        {
            string bundleSrcPath = Path.Combine(Application.streamingAssetsPath, WORLD_BUILDER_LOADER_ASSET_BUNDLE_NAME);
            string bunldeDestPath = Path.Combine(m_Export.ExportPath, WORLD_BUILDER_LOADER_ASSET_BUNDLE_NAME);

            if (File.Exists(bundleSrcPath))
            {
                // This File.Copy overload does not overwrite, so a bundle already present at the
                // destination makes it throw.
                File.Copy(bundleSrcPath, bunldeDestPath);
            }
            else
            {
                Debug.LogError("Couldn't find world loader asset bundle file at: " + bundleSrcPath);
            }


            yield break;
        }
    }
}

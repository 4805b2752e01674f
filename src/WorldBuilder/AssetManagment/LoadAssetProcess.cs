/*
 * Loads an asset inside a process coroutine: it reports 0.3 progress and waits a frame, starts the
 * load, yields until the asset reports loaded, then reports full progress.
 */
using System.Collections;
using UnityEngine;
using Daltavio.Processes;

namespace WorldBuilder.AssetManagment
{
    public class LoadAssetProcess : Process
    {
        private Asset m_Asset;

        public LoadAssetProcess(Asset asset, string name = "Load Asset")
            : base(name)
        {
            m_Asset = asset;
        }

        protected override IEnumerator ProcessFunc()
        {
            ChangeProgress(0.3f);
            yield return null;

            m_Asset.Load();
            yield return new WaitUntil(() => m_Asset.IsLoaded);

            ChangeProgress(1);
        }
    }
}

/*
 * Keeps the asset providers handed in at setup and exposes them, along with the special assets
 * provider assigned in the inspector. Setup stores the providers, sets up the special provider and
 * then passes it to the placing manager, which builds its fixed slots from that provider's assets.
 */
using System.Collections.Generic;
using WorldBuilder.Editor;
using UnityEngine;
using WorldBuilder.Core;
using WorldBuilder.Plugins;
using WorldBuilder.Core.Components;

namespace WorldBuilder.AssetManagment
{
    public class AssetsManager : MonoBehaviour, IAssetsProviderManager
    {
        #region INSPECTOR_FIELDS

        [SerializeField]
        private SpecialAssetsProvider m_SpecialAssetsProvider;

        [SerializeField]
        private PlacingManager m_PlacingManager;

        #endregion

        private List<IAssetsProvider> m_AssetProviders;

        #region PROPERTIES

        public List<IAssetsProvider> AssetProviders { get { return m_AssetProviders; } }
        public SpecialAssetsProvider SpecialAssetsProvider { get { return m_SpecialAssetsProvider; } }

        #endregion

        public void Setup(List<IAssetsProvider> assetsProviders) {
            m_AssetProviders = assetsProviders;

            // The special provider is set up first because the placing manager reads its assets in
            // the next call.
            m_SpecialAssetsProvider.Setup();
            m_PlacingManager.Setup(m_SpecialAssetsProvider);
        }
    }
}

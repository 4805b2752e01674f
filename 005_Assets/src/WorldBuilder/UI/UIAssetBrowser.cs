using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.AssetManagment;
using WorldBuilder.Plugins;

namespace WorldBuilder.UI
{
    /// <summary>The asset manager's browser: the assets of the database, found by a search term; an entry opens the asset's
    /// inspector, and an asset pressed on is grabbed (to be dropped onto a placing slot) until the pointer is released.</summary>
    public class UIAssetBrowser : MonoBehaviour
    {
        [SerializeField] private ReferenceProvider m_ReferenceProvider;
        [SerializeField] private UIAssetInspector m_AssetInspector;
        [SerializeField] private UIAssetDataProvider m_AssetDataProvider;

        private ScrollView m_ResultScrollView;
        private Asset m_GrabbedAsset;

        public bool HasGrabbedObject => m_GrabbedAsset != null;

        public void Setup(VisualElement parent)
        {
            var factory = m_ReferenceProvider.ElementFactory;
            IUISearchField searchField = factory.CreateSearchField(parent);
            searchField.OnSearch += ShowAssets;
            m_ResultScrollView = factory.CreateScrollView(parent);
            parent.RegisterCallback<PointerUpEvent>(_ => m_GrabbedAsset = null, TrickleDown.TrickleDown);
            ShowAssets(null);
        }

        private void ShowAssets(string searchTerm)
        {
            m_ResultScrollView.Clear();
            foreach (Asset asset in m_ReferenceProvider.AssetDatabase.Search(null, searchTerm))
            {
                Button entry = m_ReferenceProvider.ElementFactory.CreateButton(m_ResultScrollView, asset.MetaData.Name, ButtonStyles.ListEntry, asset.MetaData.Name, "", m_AssetDataProvider.GetIconForAsset(asset));
                entry.clicked += () => m_AssetInspector.ShowInspectorWindow(m_ReferenceProvider, asset);
                entry.RegisterCallback<PointerDownEvent>(_ => m_GrabbedAsset = asset, TrickleDown.TrickleDown);
            }
        }
    }
}

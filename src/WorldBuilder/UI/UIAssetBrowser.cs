using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.AssetManagment;
using WorldBuilder.Plugins;

namespace WorldBuilder.UI
{
    /// <summary>The asset manager's browser: the assets of the database, found by type (tabs; none selected means all types)
    /// and a search term; an entry opens the asset's inspector, its Edit and Delete buttons hand the asset to its provider,
    /// and an asset pressed on is grabbed until the pointer is released: released over a placing slot, it is assigned to it.</summary>
    public class UIAssetBrowser : MonoBehaviour
    {
        [SerializeField] private ReferenceProvider m_ReferenceProvider;
        [SerializeField] private UIAssetInspector m_AssetInspector;
        [SerializeField] private UIAssetDataProvider m_AssetDataProvider;
        [SerializeField] private UIPlacingToolbarController m_PlacingToolbarController;
        [SerializeField] private AssetTypes[] m_AssetTypes = new AssetTypes[0];

        private IUIMultiSelection m_AssetTypeSelection;
        private IUISearchField m_SearchField;
        private ScrollView m_ResultScrollView;
        private Asset m_GrabbedAsset;

        public bool HasGrabbedObject => m_GrabbedAsset != null;

        public void Setup(VisualElement parent)
        {
            var factory = m_ReferenceProvider.ElementFactory;
            // The cast below requires that this selection also implements IUIMultiSelection.
            IUISelection assetTypeSelection = factory.CreateTabSelection(parent, true);
            foreach (AssetTypes assetType in m_AssetTypes)
            {
                string label = m_ReferenceProvider.LocalizationSystem.Localize(m_AssetDataProvider.GetNameLocalizationKeyForAssetType(assetType));
                // The list is refreshed on both selecting and deselecting a tab.
                assetTypeSelection.Add(label, Refresh, Refresh);
            }
            m_AssetTypeSelection = (IUIMultiSelection)assetTypeSelection;

            m_SearchField = factory.CreateSearchField(parent);
            m_SearchField.TextField.name = "AssetSearchField";
            m_SearchField.OnSearch += ShowAssets;
            m_ResultScrollView = factory.CreateScrollView(parent);
            // Registered on trickle-down so it runs on every release, before the children. The
            // grabbed asset is cleared even when the release is not over a slot. The parent of the
            // element under the pointer is what is checked as a slot.
            parent.RegisterCallback<PointerUpEvent>(evt =>
            {
                VisualElement picked = parent.panel.Pick(evt.position);
                if (picked?.parent != null)
                    m_PlacingToolbarController.TryDropAssetToPlacingSlot(picked.parent, m_GrabbedAsset);
                m_GrabbedAsset = null;
            }, TrickleDown.TrickleDown);
            ShowAssets(null);
        }

        private void Refresh()
        {
            // Tab callbacks can come before the scroll view exists; until then nothing is listed.
            if (m_ResultScrollView != null)
                ShowAssets(m_SearchField.TextField.value);
        }

        private void ShowAssets(string searchTerm)
        {
            List<AssetTypes> assetTypes = new List<AssetTypes>();
            // Tab index i matches m_AssetTypes[i] because the tabs were added in that order.
            for (int i = 0; i < m_AssetTypes.Length; i++)
            {
                if (m_AssetTypeSelection.IsSelectedByIndex(i))
                    assetTypes.Add(m_AssetTypes[i]);
            }

            var factory = m_ReferenceProvider.ElementFactory;
            m_ResultScrollView.Clear();
            // No selected type passes null, which searches all types.
            foreach (Asset asset in m_ReferenceProvider.AssetDatabase.Search(assetTypes.Count == 0 ? null : assetTypes, searchTerm))
            {
                VisualElement row = factory.CreateContainer(m_ResultScrollView, ContainerStyles.Horizontal);
                Button entry = factory.CreateButton(row, asset.MetaData.Name, ButtonStyles.ListEntry, asset.MetaData.Name, "", m_AssetDataProvider.GetIconForAsset(asset));
                entry.clicked += () => m_AssetInspector.ShowInspectorWindow(m_ReferenceProvider, asset);
                // Trickle-down, so the asset is grabbed on press, before the click opens the
                // inspector.
                entry.RegisterCallback<PointerDownEvent>(_ => m_GrabbedAsset = asset, TrickleDown.TrickleDown);

                // The asset's provider edits and deletes it (an asset it can't edit or delete has no actions)
                factory.CreateButton(row, "Edit", ButtonStyles.Secondary, "Edit " + asset.MetaData.Name).clicked += asset.Edit;
                factory.CreateButton(row, "Delete", ButtonStyles.Secondary, "Delete " + asset.MetaData.Name).clicked += () =>
                {
                    asset.Delete();
                    // The list is rebuilt so the deleted asset disappears.
                    Refresh();
                };
            }
        }
    }
}

/*
 * Builds the Asset Manager page once, into the page root it is first given. The placing toolbar is
 * added first, and RowReverse places it on the right. It then adds a column that holds a title, a
 * menu container, a spacer, the asset browser, and a help button. OnRebuildUI is raised after the
 * browser is set up, so subscribers can fill MenuContainer. After a successful build, every later
 * call returns without doing anything.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core;
using WorldBuilder.Plugins;
using WorldBuilder.UI;

namespace WorldBuilder.UI
{
    public class UIAssetManagerController : MonoBehaviour, IUIAssetManagerController
    {
        [SerializeField] private ReferenceProvider m_ReferenceProvider;
        [SerializeField] private UIPlacingToolbarController m_PlacingToolbarController;
        [SerializeField] private UIAssetBrowser m_AssetBrowser;

        /// <summary>
        /// Raised once, from inside Setup, after the browser has been built and before the help
        /// button is added.
        /// </summary>
        public event Action OnRebuildUI;
        /// <summary>
        /// Null until Setup has run.
        /// </summary>
        public VisualElement MenuContainer => m_MenuContainer;

        private const string MAIN_CONTENT_AREA_ELEMENT_NAME = "MainContentArea";
        /// <summary>
        /// The toolbar's margins are set to the negative of these padding values, so it reaches
        /// past the main content area's padding.
        /// </summary>
        private const float MAIN_CONTENT_AREA_PADDING_RIGHT = 25;
        private const float MAIN_CONTENT_AREA_PADDING_TOP = 25;

        private bool m_IsSetupFinished = false;
        private VisualElement m_MenuContainer;

        /// <summary>
        /// Closing the page does nothing. Opening it builds the page only the first time.
        /// </summary>
        public void BuildPage(bool open, VisualElement pageRoot)
        {
            if (open == false)
                return;
            Setup(pageRoot);
        }

        public void Setup(VisualElement pageRoot)
        {
            // The flag is set only at the end of Setup. If the build throws partway, the next call
            // clears the root and builds again.
            if (m_IsSetupFinished == true)
                return;

            pageRoot.Clear();
            // RowReverse lays out children from right to left, so the toolbar, added first, sits
            // at the right edge.
            pageRoot.style.flexDirection = FlexDirection.RowReverse;

            VisualElement mainContentArea = m_ReferenceProvider.HUD_UIRoot.Q(MAIN_CONTENT_AREA_ELEMENT_NAME);

            VisualElement placingToolbarContainer = m_PlacingToolbarController.CreatePlacingToolbar(null);
            pageRoot.Add(placingToolbarContainer);
            placingToolbarContainer.style.height = m_ReferenceProvider.ReferenceResolution.y;
            // For example, a right margin of -25 cancels the 25-unit right padding.
            placingToolbarContainer.style.marginRight = -MAIN_CONTENT_AREA_PADDING_RIGHT;
            placingToolbarContainer.style.marginTop = -MAIN_CONTENT_AREA_PADDING_TOP;

            VisualElement assetManagerParentContainer = new VisualElement();
            assetManagerParentContainer.name = "AssetManagerParent";
            // The column takes up all width the toolbar leaves free and never shrinks below its
            // content.
            assetManagerParentContainer.style.flexGrow = 1;
            assetManagerParentContainer.style.flexShrink = 0;
            assetManagerParentContainer.style.marginRight = MAIN_CONTENT_AREA_PADDING_RIGHT;
            pageRoot.Add(assetManagerParentContainer);

            m_ReferenceProvider.ElementFactory.CreateLabel(assetManagerParentContainer, "Asset Manager", LabelStyles.Title);
            m_MenuContainer = m_ReferenceProvider.ElementFactory.CreateContainer(assetManagerParentContainer, ContainerStyles.HorizontalAlignLeft);
            m_ReferenceProvider.ElementFactory.CreateSpaceVertical(assetManagerParentContainer, 20);

            m_AssetBrowser.Setup(assetManagerParentContainer);
            // Subscribers run here, after the browser exists. Anything they append to the parent
            // column lands above the help button.
            OnRebuildUI?.Invoke();
            m_ReferenceProvider.ElementFactory.CreateHelpButton(assetManagerParentContainer, "world-builder-asset-manager");

            m_IsSetupFinished = true;
        }
    }
}

/*
 * Builds the placing toolbar. It adds one slot element for each fixed slot of the PlacingManager,
 * then a separator and spacer, then one for each dynamic slot. Every slot gets a drag-and-drop
 * manipulator on its icon and an entry mapping its outer element to the slot, so assets dropped on
 * that element can be assigned. Setup fills the toolbar named in the UI document once and then
 * prepares the selection panel. Each slot's icon is redrawn whenever its asset assignment changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    using AssetManagment;
    using Core;

    public class UIPlacingToolbarController : MonoBehaviour
    {
        [SerializeField] private UIDocument m_Document;
        [SerializeField] private UIElementFactory m_ElementFactory;
        [SerializeField] private PlacingManager m_PlacingManager;
        [SerializeField] private CursorController m_CursorController;
        [SerializeField] private Texture2D m_UnassignedSlotIcon;
        [SerializeField] private UIAssetSelectionPanel m_AssetSelectionPanel;
        [SerializeField] private UIAssetDataProvider m_AssetDataProvider;
        [SerializeField] private UIAssetBrowser m_AssetBrowser;

        /// <summary>
        /// Guards Setup so repeated calls neither rebuild the toolbar nor set up the selection
        /// panel again.
        /// </summary>
        private bool m_IsSetupFinished;

        private const string PLACING_TOOLBAR_NAME = "PlacingToolbar";

        private const string PLACING_TOOLBAR_SOURCE_STYLE_NAME = "placing-toolbar-source";
        private const string PLACING_TOOLBAR_SOURCE_ICON_STYLE_NAME = "placing-toolbar-source-icon";
        private const string PLACING_TOOLBAR_SOURCE_THUMBNAIL_STYLE_NAME = "placing-toolbar-source-thumbnail";
        private const string PLACING_TOOLBAR_SOURCE_MULTI_SLOT_STYLE_NAME = "placing-toolbar-source-multi-slot";

        /// <summary>
        /// Holds every manipulator made by CreateSlot; CreatePlacingToolbar does not clear it.
        /// </summary>
        private List<UIPlacingDragAndDropManipulator> m_Manipulators = new List<UIPlacingDragAndDropManipulator>();
        /// <summary>
        /// Keyed by the outer slot element, not the icon element the manipulator is attached to, so
        /// drop callers must pass the outer element.
        /// </summary>
        private Dictionary<VisualElement, PlacingSlot> m_PlacingSlotByVisualElement = new Dictionary<VisualElement, PlacingSlot>();

        private VisualElement m_PlacingToolbar = null;
        private VisualElement m_PlacingToolbarAssetManager = null;
        public VisualElement PlacingToolbarAssetManager { get => m_PlacingToolbarAssetManager; }

        public void Setup(VisualElement pageRoot)
        {
            if (m_IsSetupFinished)
                return;

            m_PlacingToolbar = m_Document.rootVisualElement.Q(PLACING_TOOLBAR_NAME);
            m_PlacingToolbar.Clear();

            CreatePlacingToolbar(m_PlacingToolbar);

            m_AssetSelectionPanel.Setup(pageRoot);

            m_IsSetupFinished = true;
        }

        private void CreateSlot(PlacingSlot slot, VisualElement parent, int slotNumber = 0)
        {
            var slotElement = new VisualElement();
            slotElement.name = "slotElement";
            slotElement.AddToClassList(PLACING_TOOLBAR_SOURCE_STYLE_NAME);

            var slotIconElement = new VisualElement();
            slotIconElement.AddToClassList(PLACING_TOOLBAR_SOURCE_ICON_STYLE_NAME);
            slotElement.Add(slotIconElement);

            var multiSlotElement = new VisualElement();
            multiSlotElement.AddToClassList(PLACING_TOOLBAR_SOURCE_MULTI_SLOT_STYLE_NAME);
            slotElement.Add(multiSlotElement);
            // The multi-slot marker starts hidden and is shown only by the assignment handler
            // below.
            multiSlotElement.style.display = DisplayStyle.None;

            // Assignable slots start with the empty-slot tooltip key, others with the fixed-slot
            // key; any later assignment switches to the assigned-slot key.
            if (slot.IsAssignable)
            {
                slotIconElement.tooltip = "#PLACING_TOOLBAR_EMPTY_SLOT";
            }
            else
            {
                slotIconElement.tooltip = "#PLACING_TOOLBAR_FIXED_SLOT";
            }

            parent.Add(slotElement);

            slotIconElement.style.backgroundImage = new StyleBackground(GetIconForAsset(slot.Asset));

            Texture2D firstThumbnail;

            // With no thumbnail, the unassigned icon is used and treated as an icon, so the icon
            // style stays on. A thumbnail not flagged as an icon swaps to the thumbnail style. The
            // marker is decided last by the asset count: 1 asset hides it, 3 assets show it.
            slot.OnAssetAssignmentChanged += (_) =>
            {
                bool wasIconLoaded;

                firstThumbnail = m_AssetDataProvider.GetThumbnailTexture(slot.Asset, out wasIconLoaded);
                if (firstThumbnail == null)
                {
                    wasIconLoaded = true;
                    firstThumbnail = m_UnassignedSlotIcon;
                    multiSlotElement.style.display = DisplayStyle.None;
                }

                slotIconElement.style.backgroundImage = new StyleBackground(firstThumbnail);
                slotIconElement.tooltip = "#PLACING_TOOLBAR_ASSIGNED_SLOT";

                if (!wasIconLoaded)
                {
                    slotIconElement.RemoveFromClassList(PLACING_TOOLBAR_SOURCE_ICON_STYLE_NAME);
                    slotIconElement.AddToClassList(PLACING_TOOLBAR_SOURCE_THUMBNAIL_STYLE_NAME);
                }
                else
                {
                    slotIconElement.AddToClassList(PLACING_TOOLBAR_SOURCE_ICON_STYLE_NAME);
                    slotIconElement.RemoveFromClassList(PLACING_TOOLBAR_SOURCE_THUMBNAIL_STYLE_NAME);
                }

                multiSlotElement.style.display = slot.Assets.Count <= 1 ? DisplayStyle.None : DisplayStyle.Flex;
            };

            // The manipulator targets the icon element and is given whatever Camera.main returns
            // when the slot is built.
            UIPlacingDragAndDropManipulator manip = new UIPlacingDragAndDropManipulator(slot, slotIconElement, m_PlacingManager, m_CursorController, m_AssetSelectionPanel, m_AssetBrowser, Camera.main);

            m_Manipulators.Add(manip);

            m_PlacingSlotByVisualElement.Add(slotElement, slot);
        }

        private Texture2D GetIconForAsset(Asset asset)
        {
            return asset != null ? m_AssetDataProvider.GetIconForAsset(asset) : m_UnassignedSlotIcon;
        }

        /// <summary>
        /// When no element is passed, a new relative-positioned toolbar element is created and
        /// returned. Dynamic slots are passed numbers from 1 upward.
        /// </summary>
        public VisualElement CreatePlacingToolbar(VisualElement placingToolbar = null)
        {
            m_PlacingSlotByVisualElement.Clear();

            if (placingToolbar == null)
            {
                placingToolbar = new VisualElement();
                placingToolbar.name = PLACING_TOOLBAR_NAME;
                placingToolbar.style.position = Position.Relative;

                placingToolbar.AddToClassList("location-view-toolbar");
            }

            //fixed slot
            foreach (var fixedSlot in m_PlacingManager.FixedSlots)
            {
                CreateSlot(fixedSlot, placingToolbar);
            }

            //spacer
            m_ElementFactory.CreateSeperatorHorizontal(placingToolbar);
            m_ElementFactory.CreateSpaceVertical(placingToolbar, 5);

            //dynamic slot
            for (int i = 0; i < m_PlacingManager.DynamicSlots.Length; i++)
            {
                var slot = m_PlacingManager.DynamicSlots[i];

                CreateSlot(slot, placingToolbar, i + 1);
            }

            return placingToolbar;
        }

        /// <summary>
        /// Does nothing if the element is not a known slot element or the asset is null.
        /// </summary>
        public void TryDropAssetToPlacingSlot(VisualElement slotElement, Asset asset)
        {
            if (m_PlacingSlotByVisualElement.ContainsKey(slotElement))
            {
                if (asset != null)
                {
                    m_PlacingSlotByVisualElement[slotElement].AssignAsset(asset, true);
                }
            }
        }
    }
}

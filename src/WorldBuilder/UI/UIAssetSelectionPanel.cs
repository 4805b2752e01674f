/*
 * A popup for picking assets for a PlacingSlot. It has two absolutely positioned windows: a search
 * window, with a recently-used list, asset type tabs, a search field and results, and a window
 * listing the assets already assigned to the slot. Setup builds everything once and must run
 * before Show or ShowAssignedAssets. Both show methods place their window to the left of the
 * slot's rect, clamp it above the bottom edge, and put a full-screen blocking layer under it. A
 * click on that layer, or Escape, calls Hide. Hide clears the slot reference at once and hides the
 * windows after the transition delay. Picked assets go into a recently-used list of at most five,
 * which is cleared when a project loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core;
using WorldBuilder.Plugins;

namespace WorldBuilder.UI
{
    public class UIAssetSelectionPanel : MonoBehaviour
    {
        [SerializeField] private UIDocument m_Document;
        [SerializeField] private AssetsManager m_AssetsProviderManager;
        [SerializeField] private AssetDatabase m_AssetDatabase;
        [SerializeField] private ReferenceProvider m_ReferenceProvider;
        [SerializeField] private UIElementFactory m_ElementFactory;
        [SerializeField] private UIAssetDataProvider m_AssetDataProvider;

        [Serializable]
        public class AssetTypeData
        {
            public AssetTypes AssetType;
            public string NameLocalizationKey;
            public Texture2D IconTexture;
        }

        /// <summary>
        /// The argument name under which the search term is passed to the localized no-result
        /// message.
        /// </summary>
        private const string SEARCH_TERM_KEY = "SEARCH_TERM";
        private const string NO_SEARCH_RESULT_KEY = "NO_SEARCH_RESULT";
        
        /// <summary>
        /// Class kept on the slot's element while the popup is open for it. Hide removes it.
        /// </summary>
        private const string SLOT_EDIT_STYLE_NAME = "placing-toolbar-source-edit";

        private bool m_IsSetupFinished = false;
        /// <summary>
        /// A full-screen element behind the open window that catches clicks outside it.
        /// </summary>
        private VisualElement m_BlockingLayer;
        private VisualElement m_Window;
        private VisualElement m_AssignedAssetsWindow;
        private VisualElement m_AssignedAssetsScrollView;
        private VisualElement m_RecentlyUsedAssetsContianer;
        private IUISearchField m_SearchField;
        /// <summary>
        /// Holds the most recent pick first, with no duplicates and at most five entries.
        /// </summary>
        private List<Asset> m_RecentlyUsedAssets = new List<Asset>();
        /// <summary>
        /// The slot being edited. It is null while the popup is hidden, and the entry click
        /// handlers act on it.
        /// </summary>
        private PlacingSlot m_Slot;
        private VisualElement m_SlotElement;

        public void Setup(VisualElement root)
        {
            if (m_IsSetupFinished == true)
                return;

            // Adds the layer to the root. The Hide call at the end of Setup removes it again.
            CreateBlockingLayer();

            m_Window = m_ElementFactory.CreateWindow(m_Document.rootVisualElement);
            m_Window.style.position = Position.Absolute;
            // A window that has "popup-window-transition" is in its hidden state. The show methods
            // remove the class and HideWindowCoroutine adds it back.
            m_Window.AddToClassList("popup-window-transition-base");
            m_Window.AddToClassList("popup-window-transition");

            m_Window.style.width = 350;
            m_Window.style.height = 450;
            m_Window.style.display = DisplayStyle.None;

            m_AssignedAssetsWindow = m_ElementFactory.CreateWindow(m_Document.rootVisualElement);
            m_AssignedAssetsWindow.style.position = Position.Absolute;
            m_AssignedAssetsWindow.AddToClassList("popup-window-transition-base");
            m_AssignedAssetsWindow.AddToClassList("popup-window-transition");

            m_AssignedAssetsWindow.style.width = 350;
            // Only a maximum height is set, so this window grows with its list up to 450.
            m_AssignedAssetsWindow.style.maxHeight = 450;
            m_AssignedAssetsWindow.style.flexDirection = FlexDirection.Column;
            m_AssignedAssetsWindow.style.display = DisplayStyle.None;

            m_AssignedAssetsScrollView = m_ElementFactory.CreateScrollView(m_AssignedAssetsWindow);

            // The label is the container's first child, and UpdateRecentlyUsedAssets keeps that
            // child when it rebuilds the list.
            m_RecentlyUsedAssetsContianer = m_ElementFactory.CreateContainer(m_Window);
            m_ElementFactory.CreateLabel(m_RecentlyUsedAssetsContianer, "Recently used:", LabelStyles.BoldParagraph);

            m_ElementFactory.CreateLabel(m_Window, "Search for asset:", LabelStyles.BoldParagraph);
            IUISelection assetTypeSelection = m_ElementFactory.CreateTabSelection(m_Window, true);

            // Tabs are added in the order of SlotAllowedAssetTypes, so tab index i matches
            // allowedAssetTypes[i] in Search.
            foreach (var assetTypeValue in m_AssetDataProvider.SlotAllowedAssetTypes)
            {
                UIAssetDataProvider.AssetTypeData assetTypeData = m_AssetDataProvider.GetAssetTypeData(assetTypeValue);
                assetTypeSelection.Add(assetTypeData.NameLocalizationKey, assetTypeData.IconTexture);
            }

            // The explicit cast throws InvalidCastException if the selection does not implement
            // IUIMultiSelection.
            IUIMultiSelection assetTypeMultiSelection = (IUIMultiSelection)assetTypeSelection;
            assetTypeSelection.Select(0);

            m_ElementFactory.CreateSpaceVertical(m_Window, 3);

            m_SearchField = m_ElementFactory.CreateSearchField(m_Window);
            ScrollView searchResultScrollView = m_ElementFactory.CreateScrollView(m_Window);

            // The type selection and results view are captured here instead of being stored in
            // fields.
            m_SearchField.OnSearch += (searchTerm) =>
            {
                Search(assetTypeMultiSelection, searchTerm, searchResultScrollView);
            };

            // Leaves both windows in their hidden transition state and takes the blocking layer
            // off the root.
            Hide();

            // A newly loaded project clears the recent list, the search text and the old results.
            m_ReferenceProvider.OnProjectLoaded += (IProject project) => 
            {
                CleanUpOnProjectLoaded(m_SearchField, searchResultScrollView);
            };

            m_IsSetupFinished = true;
        }

        /// <summary>
        /// Worked example with width 350: for a slot rect at (1500, 300), the window goes to (1140,
        /// 300). With a reference height of 1080, a window at y 700 would reach 1150, which is at
        /// least 1070, so y is clamped to 1080 - 10 - 450 = 620.
        /// </summary>
        public void Show(PlacingSlot slot, Rect slotRect, VisualElement slotElement)
        {
            m_Slot = slot;
            m_SlotElement = slotElement;
            m_SlotElement.AddToClassList(SLOT_EDIT_STYLE_NAME);
            // Adding elements that already have a parent moves them to the end of the root's
            // children. This puts the window above the blocking layer, and the layer above
            // everything else.
            m_Document.rootVisualElement.Add(m_BlockingLayer);
            m_Document.rootVisualElement.Add(m_Window);
            m_Window.style.display = DisplayStyle.Flex;

            // Reads the inline width of 350 set in Setup and adds a 10-unit gap to the slot's
            // left.
            m_Window.transform.position = slotRect.position - (new Vector2(m_Window.style.width.value.value + 10, 0));
            if (m_Window.transform.position.y + m_Window.style.height.value.value >= m_Document.panelSettings.referenceResolution.y - 10)
            {
                m_Window.transform.position = new Vector2(m_Window.transform.position.x, m_Document.panelSettings.referenceResolution.y  - 10 - m_Window.style.height.value.value);
            }

            m_Window.style.display = DisplayStyle.Flex;
            // Removing the class starts the show transition. It also tells a pending
            // HideWindowCoroutine that the window was reopened.
            m_Window.RemoveFromClassList("popup-window-transition");

            // The recent list is rebuilt every time the window opens, so it reflects picks made
            // since it was last shown.
            UpdateRecentlyUsedAssets();
        }

        public void ShowAssignedAssets(PlacingSlot slot, Rect slotRect, VisualElement slotElement)
        {
            List<Asset> assignedAssets = slot.Assets;

            // Returns without changing the slot, the style or the windows when there is nothing
            // assigned or the first entry is null.
            if (assignedAssets == null || assignedAssets.Count == 0 || assignedAssets[0] == null)
                return;

            m_AssignedAssetsScrollView.Clear();

            m_Slot = slot;

            for (int i = 0; i < assignedAssets.Count; ++i)
            {
                Asset asset = assignedAssets[i];
                // The entry whose index equals the slot's SlotIndex is marked as the selected one.
                CreateEntryOfAssignedAsset(m_AssignedAssetsScrollView, asset, i == m_Slot.SlotIndex);
            }

            m_SlotElement = slotElement;
            m_SlotElement.AddToClassList(SLOT_EDIT_STYLE_NAME);
            m_Document.rootVisualElement.Add(m_BlockingLayer);
            m_Document.rootVisualElement.Add(m_AssignedAssetsWindow);

            // Uses the same left-of-slot placement and bottom clamp as Show.
            m_AssignedAssetsWindow.transform.position = slotRect.position - (new Vector2(m_AssignedAssetsWindow.style.width.value.value + 10, 0));
            if (m_AssignedAssetsWindow.transform.position.y + m_AssignedAssetsWindow.style.height.value.value >= m_Document.panelSettings.referenceResolution.y - 10)
            {
            m_AssignedAssetsWindow.transform.position = new Vector2(m_AssignedAssetsWindow.transform.position.x, m_Document.panelSettings.referenceResolution.y - 10 - m_AssignedAssetsWindow.style.height.value.value);
            }

            m_AssignedAssetsWindow.style.display = DisplayStyle.Flex;

            m_AssignedAssetsWindow.RemoveFromClassList("popup-window-transition");
        }


        /// <summary>
        /// The blocking layer goes at once, but the windows remain displayed until
        /// HideWindowCoroutine finishes its delay.
        /// </summary>
        public void Hide()
        {
            m_Document.rootVisualElement.Remove(m_BlockingLayer);
            StartCoroutine(HideWindowCoroutine());

            if(m_SlotElement != null)
                m_SlotElement.RemoveFromClassList(SLOT_EDIT_STYLE_NAME);
            m_SlotElement = null;

            // Cleared last. Click handlers use m_Slot before they call Hide.
            m_Slot = null;
        }

        private void CreateBlockingLayer()
        {
            // Zero offsets on all four sides stretch the absolutely positioned layer over the
            // whole root.
            m_BlockingLayer = new VisualElement();
            m_BlockingLayer.style.position = Position.Absolute;
            m_BlockingLayer.style.left = 0;
            m_BlockingLayer.style.right = 0;
            m_BlockingLayer.style.top = 0;
            m_BlockingLayer.style.bottom = 0;

            m_BlockingLayer.RegisterCallback<MouseDownEvent>((evt) =>
            {
                // Reacts only when the layer itself is the event target.
                if (evt.propagationPhase == PropagationPhase.AtTarget)
                    Hide();
            });

            m_BlockingLayer.RegisterCallback<KeyDownEvent>((evt) =>
            {
                if (evt.keyCode == KeyCode.Escape)
                    Hide();
            });

            m_Document.rootVisualElement.Add(m_BlockingLayer);
        }

        private void CleanUpOnProjectLoaded(IUISearchField searchField, ScrollView searchResultScrollView)
        {
            m_RecentlyUsedAssets.Clear();
            searchField.TextField.value = "";
            searchResultScrollView.Clear();
        }

        private void UpdateRecentlyUsedAssets()
        {
            // Walks downward from the last child to index 1, so the label at index 0 stays and
            // removals do not shift the indices still to visit.
            for (int i = m_RecentlyUsedAssetsContianer.childCount - 1; i > 0; i--)
            {
                m_RecentlyUsedAssetsContianer.RemoveAt(i);
            }

            foreach (Asset asset in m_RecentlyUsedAssets)
            {
                CreateEntry(m_RecentlyUsedAssetsContianer, asset);
            }

            // Hides the whole section, label included, when nothing has been picked yet.
            m_RecentlyUsedAssetsContianer.style.display = m_RecentlyUsedAssets.Count == 0 ? DisplayStyle.None : DisplayStyle.Flex;
        }

        /// <summary>
        /// Tab indices map to allowed types. With allowed [Image, Video, Audio] and tabs 0 and 2
        /// selected, the search covers [Image, Audio]. With no tab selected, it covers all three.
        /// </summary>
        private void Search(IUIMultiSelection assetTypeSelection, string searchTerm, ScrollView searchResultScrollView)
        {
            searchResultScrollView.Clear();

            // These arguments are used only for the no-result message.
            Dictionary<string, string> arguments = new Dictionary<string, string>();
            arguments.Add(SEARCH_TERM_KEY, searchTerm);
           
            var assetProviders = m_AssetsProviderManager.AssetProviders;
            List<AssetTypes> selectedAssetTypes = new List<AssetTypes>();

            AssetTypes[] allowedAssetTypes = m_AssetDataProvider.SlotAllowedAssetTypes;
            for (int i = 0; i < allowedAssetTypes.Length; i++)
            {
                if (assetTypeSelection.IsSelectedByIndex(i))
                {
                    selectedAssetTypes.Add(allowedAssetTypes[i]);
                }
            }

            if (selectedAssetTypes.Count == 0)
            {
                 for (int i = 0; i < allowedAssetTypes.Length; i++)
                 {
                    selectedAssetTypes.Add(allowedAssetTypes[i]);
                 }
            }

            List<Asset> assets = m_AssetDatabase.Search(selectedAssetTypes, searchTerm);

            if (assets.Count > 0)
            {
                foreach (Asset asset in assets)
                {
                    CreateEntry(searchResultScrollView, asset);
                }
            }
            else
            {
                string noSearchResultText = m_ReferenceProvider.LocalizationSystem.Localize(NO_SEARCH_RESULT_KEY, arguments);
                Label label = m_ElementFactory.CreateLabel(null, noSearchResultText, LabelStyles.HorizontalCenter);
                searchResultScrollView.Add(label);
            }
        }

        /// <summary>
        /// The click handler assigns the asset before calling Hide, because Hide sets m_Slot to
        /// null. It then moves the asset to the top of the recent list.
        /// </summary>
        private void CreateEntry(VisualElement parent, Asset asset)
        {
            Button entry = new Button();
            parent.Add(entry);
            entry.AddToClassList("asset-selection-search-entry");

            VisualElement entryIcon = new VisualElement();
            entryIcon.AddToClassList("asset-selection-search-entry-icon");
            entryIcon.style.backgroundImage = m_AssetDataProvider.GetIconForAsset(asset);
            entry.Add(entryIcon);

            Label entryLabel = new Label(asset.MetaData.Name);
            entryLabel.AddToClassList("asset-selection-search-entry-label");
            entry.Add(entryLabel);

            entry.clicked += () =>
            {
                m_Slot.AssignAsset(asset, true);
                Hide();

                PutOnRecentlyUsedAssetsList(asset);
            };
        }

        /// <summary>
        /// Clicking an entry that is not selected switches the slot's selected asset. Clicking the
        /// selected one only closes the popup.
        /// </summary>
        private void CreateEntryOfAssignedAsset(VisualElement parent, Asset asset, bool selected)
        {
            Button entry = new Button();
            parent.Add(entry);
            entry.AddToClassList("asset-selection-search-entry");

            VisualElement entryIcon = new VisualElement();
            entryIcon.AddToClassList("asset-selection-search-entry-icon");
            entryIcon.style.backgroundImage = m_AssetDataProvider.GetIconForAsset(asset);
            entry.Add(entryIcon);

            Label entryLabel = new Label(asset.MetaData.Name);
            entryLabel.AddToClassList("asset-selection-search-entry-label");
            entry.Add(entryLabel);

            entry.clicked += () =>
            {
                if (selected == false)
                    m_Slot.ChangeSelectedAsset(asset);

                Hide();
            };

            if (selected)
            {
                entry.AddToClassList("asset-selection-search-entry-selected");
            }

            // Slots that are not assignable get no remove button.
            if (m_Slot.IsAssignable == false)
                return;

            Button removeButton = m_ReferenceProvider.ElementFactory.CreateButton(entry, "", ButtonStyles.Transparent, "", "#REMOVE_ASSET", m_ReferenceProvider.IconProvider.GetIconByName("DeleteAsset"), null, "");
            removeButton.AddToClassList("asset-selection-search-entry-icon-button");

            removeButton.clicked += () =>
            {
                // Unassigns the asset before Hide clears m_Slot, then drops the entry from the
                // list.
                m_Slot.UnAssignAsset(asset);
                parent.Remove(entry);

                Hide();
            };
        }

        /// <summary>
        /// Moves the asset to the front. With [A,B,C,D,E], picking C gives [C,A,B,D,E]. Picking a
        /// new F gives six entries, so E is removed.
        /// </summary>
        private void PutOnRecentlyUsedAssetsList(Asset asset)
        {
            m_RecentlyUsedAssets.Remove(asset);
            m_RecentlyUsedAssets.Insert(0, asset);

            if (m_RecentlyUsedAssets.Count > 5)
            {
                m_RecentlyUsedAssets.RemoveAt(m_RecentlyUsedAssets.Count - 1);
            }
        }

        /// <summary>
        /// Both windows get the class, and after 0.75 s only those that still have it are hidden. A
        /// window reopened during the wait has lost the class and stays visible.
        /// </summary>
        private IEnumerator HideWindowCoroutine()
        {
            m_Window.AddToClassList("popup-window-transition");
            m_AssignedAssetsWindow.AddToClassList("popup-window-transition");
            yield return new WaitForSeconds(0.75f);
            if (m_Window.ClassListContains("popup-window-transition"))
                m_Window.style.display = DisplayStyle.None;
            if (m_AssignedAssetsWindow.ClassListContains("popup-window-transition"))
                m_AssignedAssetsWindow.style.display = DisplayStyle.None;
        }
    }
}

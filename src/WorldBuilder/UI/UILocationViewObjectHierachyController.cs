/*
 * Keeps a hierarchy tree view of location objects and the world editor's selection in step in both
 * directions. Two flags stop a change from bouncing back. m_AvoidFeedbackSelection ignores editor
 * selection events for one frame after the tree's selection changes. m_IsChangingSelection turns
 * the tree's own change event into a no-op while the editor's selection is pushed into the tree.
 * While the panel is hidden the tree is not updated; ToggleVisibility catches it up when shown.
 */
namespace WorldBuilder.UI
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.UIElements;
    using WorldBuilder.Core.Components;
    using WorldBuilder.Editor;

    public class UILocationViewObjectHierarchyController : MonoBehaviour
    {
        [SerializeField]
        private UIDocument m_Document;
        [SerializeField]
        private UIElementFactory m_ElementFactory;
        [SerializeField]
        private WorldEditor m_WorldEditor;

        private bool m_IsSetupFinished;
        private const string LOCATION_OBJECT_LIST_PANEL_NAME = "LocationObjectListPanel";

        private VisualElement m_LocationObjectListPanel;

        /// <summary>
        /// Stays true when an editor selection event arrives while the panel is hidden, because
        /// that path returns early; ToggleVisibility resets it.
        /// </summary>
        private bool m_IsChangingSelection;
        private IUIHierarchyTreeView m_HierachyTreeView;
        private bool m_AvoidFeedbackSelection;

        public void Setup()
        {
            if (m_IsSetupFinished)
            {
                return;
            }

            m_WorldEditor.OnSelectionChanged += OnElementSelectionChangedInLocationView;

            m_LocationObjectListPanel = m_Document.rootVisualElement.Q<VisualElement>(LOCATION_OBJECT_LIST_PANEL_NAME);
            m_LocationObjectListPanel.Clear();
            m_LocationObjectListPanel.style.display = DisplayStyle.None;
            m_HierachyTreeView = m_ElementFactory.CreateHierachyTreeView(m_LocationObjectListPanel);
            m_HierachyTreeView.OnSelectionChanged += OnElementSelectionChangedInTreeView;
            m_IsSetupFinished = true;
        }

        public void ToggleVisibility()
        {
            if (m_LocationObjectListPanel == null)
                return;

            // True when the panel is shown at this moment; after the display is flipped the flag
            // is inverted so it means "now shown".
            var display = m_LocationObjectListPanel.style.display == DisplayStyle.Flex;

            m_LocationObjectListPanel.style.display = display ? DisplayStyle.None : DisplayStyle.Flex;

            display = !display;

            if (display)
            {
                // Catches the tree up with selections made while it was hidden.
                m_HierachyTreeView?.Select(m_WorldEditor.GetSelectedObjectIdentifiers());
                m_HierachyTreeView?.Refresh();
            }
            m_IsChangingSelection = false;
        }

        private void OnElementSelectionChangedInTreeView(List<ObjectIdentifierData> selectedObjects)
        {
            // Set before the m_IsChangingSelection check, so even a change caused by pushing the
            // editor's selection starts the one-frame suppression.
            m_AvoidFeedbackSelection = true;
            StartCoroutine(SetAvoidFeedbackSelectionToFalseInNextFrame());
            if (m_IsChangingSelection)
            {
                return;
            }

            // An empty tree selection does not clear the editor's selection.
            if (selectedObjects == null || selectedObjects.Count == 0)
            {
                return;
            }

            var gameObjectsToSelect = selectedObjects
                .Select(x => x.gameObject)
                .ToList();

            m_WorldEditor.SelectObjects(gameObjectsToSelect.ToArray());
        }

        private void OnElementSelectionChangedInLocationView(bool isChanged = true)
        {
            if (m_AvoidFeedbackSelection)
            {
                return;
            }

            m_IsChangingSelection = true;

            if (m_LocationObjectListPanel.style.display == DisplayStyle.None)
                return;

            var selectedObjectIdentifiers = new List<ObjectIdentifierData>();

            foreach (var selectedObject in m_WorldEditor.SelectedGameObjects)
            {
                selectedObjectIdentifiers.Add(selectedObject.gameObject.GetComponent<ObjectIdentifierData>());
            }

            m_HierachyTreeView.Select(selectedObjectIdentifiers);

            m_IsChangingSelection = false;
        }

        private IEnumerator SetAvoidFeedbackSelectionToFalseInNextFrame()
        {
            // Yielding null resumes on the next frame, so any editor selection event raised during
            // this frame is ignored.
            yield return null;
            m_AvoidFeedbackSelection = false;
        }
    }
}

/*
 * Builds a UI Toolkit TreeView over the objects held by the serialized ObjectManager, wraps it in
 * a UIHierarchyTreeView and adds it to the given parent. Each row is rebuilt on bind from the
 * object its tree id maps to, with an icon from the inspector controller, a name label and an
 * optional caller-supplied manipulator. Pointer-down on a row stores its id on the wrapper as the
 * dragged item. Pointer-up on another row reparents that object, then refreshes the view and
 * clears the drag state.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Core.Components;

namespace WorldBuilder.UI
{
    /// <summary>
    /// Used to handle UI element creation.
    /// </summary>
    [Serializable]
    public class UIHierachyTreeViewFactory
    {
        private const string OBJECT_HIERARCHY_ENTRY_LABEL_STYLE_NAME = "object-hierarchy-entry-label";
        private const string OBJECT_HIERARCHY_ENTRY_ICON_STYLE_NAME = "object-hierarchy-entry-icon";

        [SerializeField]
        private ObjectManager m_ObjectManager;
        [SerializeField]
        private UIInspectorController m_InspectorController;

        /// <summary>
        /// Creates a hierarchy view.
        /// </summary>
        /// <param name="parent">The parent to add the hierarchy view to.</param>
        /// <returns>The hierarchy tree view.</returns>
        public IUIHierarchyTreeView CreateHierachyTreeView(UIElementFactory elementFactory, VisualElement parent, SelectionType selectionType, Func<ObjectIdentifierData, IManipulator> addManipulator, bool isReorderable)
        {
            TreeView treeView = new TreeView();
            treeView.makeItem = () => MakeItem(elementFactory);
            UIHierarchyTreeView hierarchyTreeView = new UIHierarchyTreeView(treeView, m_ObjectManager);
            // The bind closure captures the wrapper, so the wrapper has to exist before this
            // assignment.
            treeView.bindItem = (element, index) => BindItem(element, index, treeView, m_ObjectManager, addManipulator, hierarchyTreeView);
            treeView.autoExpand = true;
            treeView.horizontalScrollingEnabled = true;
            treeView.selectionType = selectionType;
            // Matches the 35-pixel height given to each row container in BindItem.
            treeView.fixedItemHeight = 35f;
            treeView.reorderable = isReorderable;

            parent.Add(treeView);
            return hierarchyTreeView;
        }

        private VisualElement MakeItem(UIElementFactory elementFactory)
        {
            return new VisualElement();
        }

        private void BindItem(VisualElement element, int index, TreeView treeView, ObjectManager objectManager, Func<ObjectIdentifierData, IManipulator> addManipulator, UIHierarchyTreeView hierarchyTreeView)
        {
            // The tree id, not the visible index, is the key into ObjectManager.Objects.
            var id = treeView.GetIdForIndex(index);
            ObjectIdentifierData obj = objectManager.Objects[id];
            // TreeView reuses row elements, so old children are removed before the row is rebuilt.
            element.Clear();

            var entryContainer = new VisualElement();
            entryContainer.style.flexDirection = FlexDirection.Row;
            entryContainer.style.height = 35f;
            element.Add(entryContainer);

            if (addManipulator is not null)
            {
                IManipulator manipulator = addManipulator(obj);
                entryContainer.AddManipulator(manipulator);
            }

            var icon = new VisualElement();
            icon.style.backgroundImage = GetIcon(obj);
            icon.AddToClassList(OBJECT_HIERARCHY_ENTRY_ICON_STYLE_NAME);
            entryContainer.Add(icon);

            var label = new Label();
            label.text = obj.Name;
            label.AddToClassList(OBJECT_HIERARCHY_ENTRY_LABEL_STYLE_NAME);
            entryContainer.Add(label);

            // Pointer-down and pointer-up together form the drag: down records the source id and
            // up on another row performs the drop.
            entryContainer.RegisterCallback<PointerDownEvent>((_) => DragItem(hierarchyTreeView, id));
            entryContainer.RegisterCallback<PointerUpEvent>((_) => DropItem(hierarchyTreeView, id));
        }

        private Texture2D GetIcon(ObjectIdentifierData obj)
        {
            DataComponentBase[] dataComponents = obj.gameObject.GetComponents<DataComponentBase>();
            // With no data components the icon stays null, so the row has no background image.
            if (dataComponents.Length == 0)
            {
                return null;
            }
            // The icon comes from the last data component on the object.
            return m_InspectorController.GetDataComponentIcon(dataComponents[dataComponents.Length - 1]);
        }

        private void DragItem(UIHierarchyTreeView hierarchyTreeView, int id)
        {
            hierarchyTreeView.SetDraggedItemId(id);
        }

        private void DropItem(UIHierarchyTreeView hierarchyTreeView, int hoveredItemId)
        {
            // -1 means no drag is in progress; releasing on the row that was pressed only resets
            // the state.
            if(hierarchyTreeView.DraggedItemId != -1 && hierarchyTreeView.DraggedItemId != hoveredItemId)
            {
                ObjectIdentifierData draggedItem = m_ObjectManager.Objects[hierarchyTreeView.DraggedItemId];
                ObjectIdentifierData hoveredItem = m_ObjectManager.Objects[hoveredItemId];

                Guid newGuid;
                // Dropping an item on its own parent moves it up one level. For example, if B is a
                // child of A and is dropped on A, B takes A's parent; if A has no parent or that
                // id fails to parse, B becomes a root object.
                if(!String.IsNullOrEmpty(draggedItem.ParentGuidAsString) && draggedItem.ParentGuidAsString == hoveredItem.GuidString)
                {
                    if (!String.IsNullOrEmpty(hoveredItem.ParentGuidAsString) && Guid.TryParse(hoveredItem.ParentGuidAsString, out newGuid))
                    {
                        draggedItem.SetParent(m_ObjectManager.GetObjectIdentifierData(newGuid));
                    }
                    else
                    {
                        draggedItem.SetParent(null);
                    }
                }
                else
                {
                    // In every other case the hovered object becomes the new parent of the dragged
                    // one.
                    draggedItem.SetParent(m_ObjectManager.Objects[hoveredItemId]);
                }
                //Refresh source to visually reflect the target.
                hierarchyTreeView.Refresh();
            }
            // Runs on every pointer-up, so a later release never reuses a stale dragged id.
            hierarchyTreeView.SetDraggedItemId(-1);
        }
    }
}

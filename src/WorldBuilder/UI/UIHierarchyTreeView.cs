/*
 * Mirrors ObjectManager's object list in a UI Toolkit TreeView and keeps the two in step. Each
 * tree item's id is that object's index in ObjectManager.Objects, so Select, Refresh and
 * ReorderCallback all translate between ids and list positions. This assumes the list order does
 * not change between a rebuild and later use. The whole tree is rebuilt whenever the manager
 * raises OnLocationObjectsChanged. Tree selection is forwarded as OnSelectionChanged, and, when
 * the tree is reorderable, drag-and-drop reparenting is written back to the objects with
 * SetParent.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UIElements;
using WorldBuilder.Core.Components;

namespace WorldBuilder.UI
{
    public class UIHierarchyTreeView : IUIHierarchyTreeView
    {
        TreeView m_TreeView = default;
        ObjectManager m_ObjectManager = default;

        public int DraggedItemId => m_DraggedItemId;

        /// <summary>
        /// -1 means no item is being dragged; this class only stores and exposes the value.
        /// </summary>
        int m_DraggedItemId = -1;

        public event Action<List<ObjectIdentifierData>> OnSelectionChanged = default;

        public UIHierarchyTreeView(TreeView treeView, ObjectManager objectManager)
        {
            m_TreeView = treeView;
            m_ObjectManager = objectManager;

            // Populates the tree once before subscribing, so the view is filled even if the
            // manager never raises a change.
            Refresh();

            m_ObjectManager.OnLocationObjectsChanged += Refresh;
            m_TreeView.selectionChanged += SelectionChanged;
            if (m_TreeView.reorderable)
            {
                m_TreeView.itemIndexChanged += ReorderCallback;
            }
        }

        ~UIHierarchyTreeView() 
        {
            m_ObjectManager.OnLocationObjectsChanged -= Refresh;
        }

        public void Refresh()
        {
            List<ObjectIdentifierData> objectIdentifierDatas = m_ObjectManager.Objects;
            Refresh(objectIdentifierDatas);
        }

        public void Select(List<ObjectIdentifierData> selectedObjects)
        {
            // Replaces rather than extends the current selection; objects not present in the
            // manager's list are skipped.
            m_TreeView.ClearSelection();
            List<ObjectIdentifierData> objectIdentifierDatas = m_ObjectManager.Objects;
            foreach (ObjectIdentifierData selectedObject in selectedObjects)
            {
                int objectsIndex = objectIdentifierDatas.IndexOf(selectedObject);
                if (objectsIndex != -1)
                {
                    // The id is the object's list index; the tree's selection works on its own
                    // indices, so the id is converted first.
                    int treeIndex = m_TreeView.viewController.GetIndexForId(objectsIndex);
                    m_TreeView.AddToSelection(treeIndex);
                }
            }
        }

        public void SetDraggedItemId(int id)
        {
            m_DraggedItemId = id;
        }

        /// <summary>
        /// Roots are objects with an empty ParentGuidAsString, each carrying a recursively built
        /// subtree. For example, with objects [A, B whose parent is A, C], the roots are A (id 0,
        /// child B with id 1) and C (id 2).
        /// </summary>
        void Refresh(List<ObjectIdentifierData> objects)
        {
            List<ObjectIdentifierData> objectsWithoutParent = objects.FindAll(x => string.IsNullOrEmpty(x.ParentGuidAsString));
            int treeViewEntryIndex = 0;
            List<TreeViewItemData<ObjectIdentifierData>> rootItems = new();
            foreach (ObjectIdentifierData item in objectsWithoutParent)
            {
                ObjectIdentifierData currentItem = item;
                var objectsIndex = objects.IndexOf(item);
                var treeViewItemData = new TreeViewItemData<ObjectIdentifierData>(objectsIndex, currentItem, GetChildTreeViewItems(currentItem, objects, ref treeViewEntryIndex));
                rootItems.Add(treeViewItemData);
                ++treeViewEntryIndex;
            }

            m_TreeView.SetRootItems(rootItems);
            m_TreeView.Rebuild();
        }

        /// <summary>
        /// Children are gathered in two groups. First come the exposed children, looked up by GUID
        /// in the order of ExposedChildGuids; empty or unknown GUIDs are skipped. Then come
        /// non-exposed objects whose ParentGuidAsString equals this object's GUID. The
        /// IsExposedChild filter keeps an exposed child from appearing in both groups.
        /// </summary>
        List<TreeViewItemData<ObjectIdentifierData>> GetChildTreeViewItems(ObjectIdentifierData obj, List<ObjectIdentifierData> objects, ref int treeViewEntryIndex)
        {
            List<TreeViewItemData<ObjectIdentifierData>> childTreeViewItems = new();

            foreach (string child in obj.ExposedChildGuids)
            {
                if (string.IsNullOrEmpty(child))
                {
                    continue;
                }

                int childIndex = objects.FindIndex(x => x.GuidString == child);
                if (childIndex != -1)
                {
                    ObjectIdentifierData childObj = objects[childIndex];
                    ++treeViewEntryIndex;
                    childTreeViewItems.Add(new TreeViewItemData<ObjectIdentifierData>(childIndex, childObj, GetChildTreeViewItems(childObj, objects, ref treeViewEntryIndex)));
                }
            }

            string parentGuid = obj.GuidString;
            List<ObjectIdentifierData> childrenObjects = objects.FindAll(x => !x.IsExposedChild && parentGuid == x.ParentGuidAsString);
            foreach (ObjectIdentifierData child in childrenObjects)
            {
                int childIndex = objects.IndexOf(child);
                ++treeViewEntryIndex;
                childTreeViewItems.Add(new TreeViewItemData<ObjectIdentifierData>(childIndex, child, GetChildTreeViewItems(child, objects, ref treeViewEntryIndex)));
            }

            return childTreeViewItems;
        }

        void SelectionChanged(IEnumerable<object> objects)
        {
            List<ObjectIdentifierData> objectIdentifierDatas = new();
            foreach (object obj in objects)
            {
                // The `as` cast yields null for any selected item that is not an
                // ObjectIdentifierData, and that null is still added.
                objectIdentifierDatas.Add(obj as ObjectIdentifierData);
            }

            OnSelectionChanged?.Invoke(objectIdentifierDatas);
        }

        /// <summary>
        /// Both ids are tree item ids, and so indexes into ObjectManager.Objects. An invalid object
        /// id is logged and ignored.
        /// </summary>
        void ReorderCallback(int objectId, int parentId)
        {
            List<ObjectIdentifierData> objects = m_ObjectManager.Objects;
            if (objectId < 0 || objectId >= objects.Count)
            {
                UnityEngine.Debug.LogError($"Something went wrong during reparenting of object {objectId} to parent {parentId}");
                return;
            }

            ObjectIdentifierData obj = objects[objectId];
            // Exposed children cannot be reparented here; rebuilding the tree puts the dragged
            // item back where the data says it belongs.
            if (obj.IsExposedChild)
            {
                Refresh();
                return;
            }

            // A negative parent id means the item was dropped at the top level, so it loses its
            // parent.
            if (parentId < 0)
            {
                obj.SetParent(null);
            }
            else if (parentId < objects.Count)
            {
                ObjectIdentifierData parent = objects[parentId];
                obj.SetParent(parent);
            }
            else
            {
                // A parent id past the end of the list is logged and leaves the object's parent
                // unchanged.
                UnityEngine.Debug.LogError($"Something went wrong during reparenting of object {objectId} to parent {parentId}");
            }
        }
    }
}

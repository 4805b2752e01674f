/*
 * Shows a popup listing the hierarchy of a visual object's GameObject asset as a multi-select
 * tree, and stores the chosen children on the VisualObjectData as child-index paths. Tree ids are
 * positions in the flat list from GetComponentsInChildren, which puts the root first with id 0. A
 * static dictionary, rebuilt each time the popup opens, maps each id to its path of sibling
 * indices from the root. Expose converts the selected rows back to ids, looks up their paths and
 * passes them to SetExposedChildrenIndexPaths.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Core.Components;
using WorldBuilder.UI;

namespace WorldBuilder.Core.Components.Inspectors.Helper
{
    public static class VisualObjectExposePopup
    {
        #region Static Members
        /// <summary>
        /// Reset on every open; the root's id 0 is never added, so selecting the root exposes
        /// nothing.
        /// </summary>
        private static Dictionary<int, int[]> m_ChildIndexPathByTreeViewId;
        #endregion


        #region Static Functions
        public static void OpenExposePopup(Plugins.IReferenceProvider referenceProvider, Plugins.UI.IUIElementFactory elementFactory, VisualObjectData instance)
        {
            AssetManagment.Asset asset = referenceProvider.AssetDatabase.Search(new System.Guid(instance.AssetGuid));
            // Only GameObject assets get a popup; other asset types return without one.
            if (asset.MetaData.AssetType != AssetManagment.AssetTypes.GameObject) return;

            GameObject go = asset.GetObject() as GameObject;
            if (go == null) return;

            List<GameObject> objects = GetListOfHierarchyGameObjects(go);

            PopupButton expose = new PopupButton();
            expose.label = "Expose";

            PopupButton cancel = new PopupButton();
            cancel.label = "Cancel";

            VisualElement popup = referenceProvider.PopupSystem.ShowEmptyPopup("Expose", new PopupButton[] { expose, cancel }, "");
            popup.style.maxHeight = 750;
            popup.style.width = 600;

            TreeView objectHierarchy = new TreeView();
            objectHierarchy.makeItem = () => MakeItem(elementFactory);
            // The row index is mapped to its tree id, which is also the object's index in the flat
            // list.
            objectHierarchy.bindItem = (element, index) => BindItem(element, objectHierarchy.GetIdForIndex(index), objects);
            objectHierarchy.autoExpand = true;
            objectHierarchy.horizontalScrollingEnabled = true;
            objectHierarchy.selectionType = SelectionType.Multiple;
            popup.Add(objectHierarchy);

            m_ChildIndexPathByTreeViewId = new Dictionary<int, int[]>();
            // The root's path is {0}; its second child gets {0, 1}, and that child's first child
            // {0, 1, 0}.
            TreeViewItemData<GameObject> rootItem = new TreeViewItemData<GameObject>(0, objects[0], GetChildTreeViewItems(objects, objects[0].transform, new List<int>() { 0 }));
            List<TreeViewItemData<GameObject>> roots = new List<TreeViewItemData<GameObject>>() { rootItem };
            objectHierarchy.SetRootItems(roots);

            List<object> selectedObjects = objectHierarchy.selectedItems as List<object>;
            IEnumerable<int> selectedIndices = objectHierarchy.selectedIndices;
            expose.onClick += () => ExposeSelectedObjects(selectedObjects, selectedIndices, objectHierarchy, instance);
        }

        private static VisualElement MakeItem(Plugins.UI.IUIElementFactory elementFactory)
        {
            Label visualElement = elementFactory.CreateLabel(null, "", LabelStyles.Default, "", "");
            return visualElement;
        }

        private static void BindItem(VisualElement element, int index, List<GameObject> objects)
        {
            Label label = element as Label;
            // The index passed in is the tree id, which equals the list position.
            label.text = objects[index].name;
        }

        private static List<GameObject> GetListOfHierarchyGameObjects(GameObject parent)
        {
            List<GameObject> objects = new List<GameObject>();
            foreach (var transform in parent.GetComponentsInChildren<Transform>()) objects.Add(transform.gameObject);
            return objects;
        }

        private static List<TreeViewItemData<GameObject>> GetChildTreeViewItems(List<GameObject> objects, Transform parent, List<int> childIndexPath)
        {
            List<TreeViewItemData<GameObject>> child = new List<TreeViewItemData<GameObject>>();

            int childIndex = 0;
            // Iterating a Transform visits its direct children in sibling order, and childIndex
            // counts each one.
            foreach (Transform tr in parent)
            {
                if (tr == null) continue;
                int listIndex = objects.IndexOf(tr.gameObject);

                List<int> newChildIndexPath = new List<int>();
                newChildIndexPath.AddRange(childIndexPath);
                newChildIndexPath.Add(childIndex);

                m_ChildIndexPathByTreeViewId.Add(listIndex, newChildIndexPath.ToArray());
                child.Add(new TreeViewItemData<GameObject>(listIndex, tr.gameObject, GetChildTreeViewItems(objects, tr, newChildIndexPath)));
                childIndex++;
            }

            return child;
        }

        private static void ExposeSelectedObjects(List<object> selectedObjects, IEnumerable<int> selectedIndices, TreeView objectHierarchy, VisualObjectData instance)
        {
            List<int[]> exposedChildrenIndexPath = new List<int[]>();
            int index = 0;
            // Each loop value is a row index, turned into a tree id before the lookup; ids without
            // a stored path are skipped.
            foreach (int treeViewId in selectedIndices)
            {
                if (!m_ChildIndexPathByTreeViewId.TryGetValue(objectHierarchy.GetIdForIndex(treeViewId), out int[] childPath))
                    continue;
                exposedChildrenIndexPath.Add(childPath);
                index++;
            }

            // The exposed paths are handed over in the order the selection reports them.
            instance.SetExposedChildrenIndexPaths(exposedChildrenIndexPath);
        }
        #endregion
    }
}

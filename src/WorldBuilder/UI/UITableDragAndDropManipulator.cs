/*
 * Lets the user drag rows from one table onto another table within a shared parent element. A
 * primary-button press on the target row captures the pointer and builds a hidden floating table.
 * That table holds every primary-selected row of the source table, or only the pressed row when
 * none is selected, each added through the supplied callback. Moving more than 5 pixels shows the
 * floating table and blocks selection changes in the source table. Release picks the elements
 * under the mouse and, if another table is found, starts a UIDropFilesToTableProcess. Losing
 * capture removes the floating table and lifts the blocks.
 */
using UnityEngine;
using UnityEngine.UIElements;
using System;
using System.Collections.Generic;
using WorldBuilder.Plugins;
using Worldbuilder.UI;

namespace WorldBuilder.UI
{
    public class UITableDragAndDropManipulator<T> : PointerManipulator, IUITableDragAndDropManipulator where T : class
    {
        IReferenceProvider m_ReferenceProvider;
        ICursorController m_CursorController;
        VisualElement m_Parent;
        List<IUITable> m_AllTables;
        List<VisualElement> m_AllTableRoots;
        /// <summary>
        /// Source table of the drag; after a successful drop it is replaced by the drop target, so
        /// the next drag from this manipulator starts there.
        /// </summary>
        IUITable m_DraggedFromTable;
        bool m_IsActive;
        /// <summary>
        /// Row's top-left minus the cursor point, added to each pointer position so the floating
        /// table keeps the same grab point under the cursor.
        /// </summary>
        Vector2 m_CursorOffset = Vector2.zero;
        /// <summary>
        /// Reset on every press, and only read while a drag is active.
        /// </summary>
        Vector2 m_DragStartPosition = Vector2.negativeInfinity;
        IUITable m_DraggableTable = null;
        /// <summary>
        /// Source rows being dragged, handed to the drop process.
        /// </summary>
        List<VisualElement> m_DraggedElementsInDraggedFromTable = null;
        /// <summary>
        /// Builds a row for an item of type T in the given table; it is invoked null-conditionally,
        /// so a null callback adds no rows.
        /// </summary>
        Func<T, IUITable, VisualElement> m_AddFileToTableFunc = null;

        public UITableDragAndDropManipulator(
            IReferenceProvider referenceProvider,
            VisualElement visualTarget,
            VisualElement parent,
            List<IUITable> allTables,
            IUITable draggedFromTable,
            Func<T, IUITable, VisualElement> addFileToTableFunc
            )
        {
            m_ReferenceProvider = referenceProvider;
            target = visualTarget;
            m_Parent = parent;
            m_CursorController = m_ReferenceProvider.CursorController;
            m_AllTables = allTables;
            m_DraggedFromTable = draggedFromTable;
            m_AddFileToTableFunc = addFileToTableFunc;
            // Registered on the parent rather than the target, so a press anywhere in the parent
            // area can clear selection in the other tables.
            m_Parent.RegisterCallback<PointerDownEvent>(PointerDownParentArea, TrickleDown.NoTrickleDown);

            // Filled in the same order as m_AllTables, so an index found in this list is the
            // matching index in m_AllTables.
            m_AllTableRoots = new List<VisualElement>();
            foreach (IUITable table in allTables)
                m_AllTableRoots.Add(table.Root);
        }

        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<PointerDownEvent>(PointerDownHandler, TrickleDown.NoTrickleDown);
            target.RegisterCallback<PointerMoveEvent>(PointerMoveHandler, TrickleDown.NoTrickleDown);
            target.RegisterCallback<PointerUpEvent>(PointerUpHandler, TrickleDown.NoTrickleDown);
            target.RegisterCallback<PointerCaptureOutEvent>(PointerCaptureOutHandler, TrickleDown.NoTrickleDown);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<PointerDownEvent>(PointerDownHandler, TrickleDown.NoTrickleDown);
            target.UnregisterCallback<PointerMoveEvent>(PointerMoveHandler, TrickleDown.NoTrickleDown);
            target.UnregisterCallback<PointerUpEvent>(PointerUpHandler, TrickleDown.NoTrickleDown);
            target.UnregisterCallback<PointerCaptureOutEvent>(PointerCaptureOutHandler, TrickleDown.NoTrickleDown);
        }

        void PointerDownHandler(PointerDownEvent evt)
        {
            // Only button 0, the primary button, starts a drag.
            if (evt.button != 0)
                return;

            // Capture keeps move and up events arriving at this row after the pointer leaves it.
            target.CapturePointer(evt.pointerId);
            
            m_CursorController.SetCursor(ICursorController.Modes.Drag);

            CreateDraggableTable(evt.position);

            m_IsActive = true;
        }

        void PointerDownParentArea(PointerDownEvent evt)
        {
            List<VisualElement> pickedVisualElements = PickElementsUnderCursor();

            // Stays -1 when no picked element is a table root; in that case every table is
            // unselected.
            int selectedTable = -1;
            foreach (VisualElement element in pickedVisualElements)
            {
                selectedTable = m_AllTableRoots.IndexOf(element);
                if (selectedTable != -1)
                    break;
            }

            for (int i = 0; i < m_AllTables.Count; i++)
            {
                if (i == selectedTable)
                    continue;
                m_AllTables[i].UnselectAll();
            }
        }

        void PointerUpHandler(PointerUpEvent evt)
        {
            // The capture check ignores events from pointers other than the one pressed on this
            // row.
            if (m_IsActive && target.HasPointerCapture(evt.pointerId))
            {
                m_IsActive = false;

                target.ReleasePointer(evt.pointerId);

                if(m_DraggableTable != null)
                    TryDropFile();
            }
        }

        void PointerMoveHandler(PointerMoveEvent evt)
        {
            if (m_IsActive && target.HasPointerCapture(evt.pointerId))
            {
                // Distance threshold of 5: pressing at (100,100) and moving to (103,104) gives
                // exactly 5, so the copy stays hidden; moving to (104,104) gives about 5.66 and
                // shows it.
                if((m_DragStartPosition - new Vector2(evt.position.x, evt.position.y)).magnitude > 5)
                {
                    m_DraggableTable.Root.style.display = DisplayStyle.Flex;
                    m_DraggedFromTable.SetBlockUnselect(true);
                    m_DraggedFromTable.SetBlockSelect(true);
                }
                // The position follows the pointer even while the copy is hidden, so it appears in
                // place once the threshold is passed.
                m_DraggableTable.Root.transform.position = (Vector3)evt.position + new Vector3(m_CursorOffset.x, m_CursorOffset.y, 0);
            }
        }

        void PointerCaptureOutHandler(PointerCaptureOutEvent evt)
        {
            CleanUp();
        }

        void CreateDraggableTable(Vector3 position)
        {
            // Removes any floating table still in the hierarchy from an earlier press.
            m_DraggableTable?.Root?.RemoveFromHierarchy();

            m_DraggableTable = m_ReferenceProvider.ElementFactory.CreateTable(m_Parent, null, m_DraggedFromTable.Widths, TableStyles.Outlined | TableStyles.OnlyEntries, entryStyle: TableEntryStyles.Secondary);

            m_DraggedElementsInDraggedFromTable = new List<VisualElement>();
            
            AddSelectedLinesToDraggableTable();
            
            // No primary-selected rows means only the pressed row is dragged.
            if (m_DraggedElementsInDraggedFromTable.Count == 0)
                AddPickedLineToDraggableTable();

            m_DraggableTable.Root.style.width = target.resolvedStyle.width;
            // Ignored by picking, so PickElementsUnderCursor at drop time finds the tables beneath
            // the copy and not the copy itself.
            m_DraggableTable.Root.pickingMode = PickingMode.Ignore;

            float parentWidth = m_Parent.worldBound.width;
            float parentHeight = m_Parent.worldBound.height;
            // Converts Input.mousePosition (screen pixels, origin bottom-left) to parent-scaled
            // coordinates with origin top-left. For example, with a 1920x1080 screen, a 960x540
            // parent and the mouse at (960,270), the result is (480,405).
            Vector2 cursorPositionRelativeToParent = new Vector2(Input.mousePosition.x * parentWidth / Screen.width, (Screen.height - Input.mousePosition.y) * parentHeight / Screen.height);

            m_CursorOffset = target.worldBound.position - cursorPositionRelativeToParent;
            m_DraggableTable.Root.transform.position = position + new Vector3(m_CursorOffset.x, m_CursorOffset.y, 0);

            m_Parent.Add(m_DraggableTable.Root);

            // Hidden until PointerMoveHandler sees the pointer pass the distance threshold.
            m_DraggableTable.Root.style.display = DisplayStyle.None;

            m_DragStartPosition = position;
        }

        void AddSelectedLinesToDraggableTable()
        {
            foreach (var line in m_DraggedFromTable.ScrollView.Children())
            {
                // Lines without an IUITableEntry in userData are skipped with a warning.
                if (line.userData is IUITableEntry)
                {
                    IUITableEntry entry = (IUITableEntry)line.userData;

                    if (entry.SelectedState == IUITableEntry.SelectedStates.PrimarySelected)
                    {
                        m_AddFileToTableFunc?.Invoke(entry.DataAs<T>(), m_DraggableTable);
                        m_DraggedElementsInDraggedFromTable.Add(line);
                    }
                }
                else
                    Debug.LogWarning("Line doesn't contain IUITableEntry object in line.userData");
            }
        }

        void AddPickedLineToDraggableTable()
        {
            // Requires target.userData to hold an IUITableEntry; otherwise the cast throws
            // InvalidCastException.
            IUITableEntry pickedEntry = (IUITableEntry)target.userData;
            m_AddFileToTableFunc?.Invoke(pickedEntry.DataAs<T>(), m_DraggableTable);
            m_DraggedElementsInDraggedFromTable.Add(target);
        }

        void TryDropFile()
        {
            List<VisualElement> pickedVisualElements = PickElementsUnderCursor();
            IUITable dropToTable = FindDropToTableInPickedElements(pickedVisualElements);
            // No drop target means nothing happens; the dragged rows stay in the source table.
            if (dropToTable == null)
                return;

            var dropProcess = new UIDropFilesToTableProcess<T>(m_ReferenceProvider, m_Parent, m_AllTables, dropToTable, m_DraggedFromTable, m_DraggableTable, m_DraggedElementsInDraggedFromTable, m_AddFileToTableFunc);
            dropProcess.Start();
            dropProcess.onFinished += (processStatus) =>
            {
                if (processStatus == Daltavio.Processes.Process.ProcessStatus.Succeeded)
                {
                    // Line colors are refreshed only on success, in both tables, since their rows
                    // changed.
                    m_DraggedFromTable.UpdateLineColors();
                    dropToTable.UpdateLineColors();
                    m_DraggedFromTable = dropToTable;
                }
            };
        }

        void CleanUp()
        {
            m_DraggableTable?.Root?.RemoveFromHierarchy();
            m_DraggableTable = null;
            m_CursorController.SetCursor(ICursorController.Modes.Normal);
            m_CursorOffset = Vector2.zero;

            // Lifts the selection blocks set in PointerMoveHandler once the pointer passed the
            // threshold.
            m_DraggedFromTable.SetBlockUnselect(false);
            m_DraggedFromTable.SetBlockSelect(false);
        }

        IUITable FindDropToTableInPickedElements(List<VisualElement> pickedVisualElements)
        {
            if (pickedVisualElements.Count == 0)
                return null;

            // Elements are checked in list order. Meeting the source table's root first ends the
            // search with null, so dropping back onto the same table does nothing.
            foreach (VisualElement element in pickedVisualElements)
            {
                if (element == m_DraggedFromTable.Root)
                {
                    // Dragged back to same table
                    // Action is done
                    return null;
                }

                foreach (IUITable table in m_AllTables)
                {
                    if (element == table.Root)
                        return table;
                }
            }

            return null;
        }

        List<VisualElement> PickElementsUnderCursor()
        {
            float parentWidth = m_Parent.worldBound.width;
            float parentHeight = m_Parent.worldBound.height;
            Vector2 mousePosition = Input.mousePosition;
            Vector2 cursorPositionRelativeToParent = new Vector2(mousePosition.x * parentWidth / Screen.width, (Screen.height - mousePosition.y) * parentHeight / Screen.height);

            List<VisualElement> pickedElementsUnderCursor = new List<VisualElement>();
            // PickAll fills the list with every pickable element under that point.
            m_Parent.panel.PickAll(cursorPositionRelativeToParent, pickedElementsUnderCursor);

            return pickedElementsUnderCursor;
        }
    }
}

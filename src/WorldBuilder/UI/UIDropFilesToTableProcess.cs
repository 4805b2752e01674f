/*
 * A coroutine-driven process that copies dragged entries into a drop target table. When the target
 * differs from the source table, it waits a frame and then walks the elements of the draggable
 * table. For each element, it rebuilds the entry from its data through the supplied drop function
 * and attaches a new drag-and-drop manipulator to the result, handling one element per frame.
 * Finally it removes the elements listed as still in the source table from that table's scroll
 * view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UIElements;
using WorldBuilder.Plugins;
using Daltavio.Processes;

namespace WorldBuilder.UI
{
    public class UIDropFilesToTableProcess<T> : Process where T : class
    {
        private IReferenceProvider m_ReferenceProvider;
        private List<IUITable> m_AllTables;
        private IUITable m_DropToTable;
        private IUITable m_DraggedFromTable;
        private IUITable m_DraggableTable;
        private VisualElement m_Parent;
        private List<VisualElement> m_ElementsStillInDraggedFromTable;
        private Func<T, IUITable, VisualElement> m_DropFunc;

        public UIDropFilesToTableProcess(IReferenceProvider referenceProvider, VisualElement parent, List<IUITable> allTables, IUITable dropToTable, 
            IUITable draggedFromTable, IUITable draggableTable, List<VisualElement> elementsStillInDraggedFromTable,
            Func<T, IUITable, VisualElement> dropFunc)
            : base(null, null)
        {
            m_ReferenceProvider = referenceProvider;
            m_AllTables = allTables;
            m_DropToTable = dropToTable;
            m_DraggedFromTable = draggedFromTable;
            m_DraggableTable = draggableTable;
            m_Parent = parent;
            m_ElementsStillInDraggedFromTable = elementsStillInDraggedFromTable;
            m_DropFunc = dropFunc;
        }

        protected override IEnumerator ProcessFunc()
        {
            // Dropping back onto the source table ends the process without touching either table.
            if (m_DropToTable == m_DraggedFromTable)
            {
                yield break;
            }
            
            //Wait one frame so that dropped elements can be included
            yield return null;
            
            foreach (var visualElement in m_DraggableTable.ScrollView.Children())
            {
                // Each element's userData must hold an IUITableEntry, or the cast throws
                // InvalidCastException.
                var entr = (IUITableEntry)visualElement.userData;
                var data = entr.DataAs<T>();
                var dupElement = m_DropFunc?.Invoke(data, m_DropToTable);
                    
                // The manipulator is bound to the new element with the drop target as its table
                // and the same drop function; the reference itself is not kept.
                _ = new UITableDragAndDropManipulator<T>(m_ReferenceProvider, dupElement, 
                    m_Parent, m_AllTables, m_DropToTable, m_DropFunc);
                // Yielding after each element spreads the work over one frame per element.
                yield return null;
            }

            if (m_ElementsStillInDraggedFromTable != null)
            {
                foreach (var element in m_ElementsStillInDraggedFromTable)
                {
                    m_DraggedFromTable.ScrollView.Remove(element);
                }

                // Clearing empties the list shared with the caller, and nulling the field keeps
                // the removal from running again.
                m_ElementsStillInDraggedFromTable.Clear();
                m_ElementsStillInDraggedFromTable = null;
            }
        }
    }
}

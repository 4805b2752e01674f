/*
 * Builds a scrollable table whose rows the table factory creates as children of the ScrollView.
 * Each row carries a UITableEntry in userData holding its selection state and attached data. The
 * selectability chosen at construction decides what a mouse-up on a row does: select only that
 * row, toggle it alongside others, or nothing. Selection state lives in the entries while the
 * highlight is a style class on the row; SelectLine, UnselectLine and Recreate keep the two in
 * step, and each state change raises onSelectionStatusChanged. Two block flags let callers stop
 * clicks from selecting or unselecting.
 */
using UnityEngine.UIElements;
using System.Linq;
using UnityEngine;
using WorldBuilder;
using System.Collections.Generic;

namespace WorldBuilder.UI
{
    public class UITable : IUITable
    {
        public event System.Action<VisualElement, IUITableEntry.SelectedStates> onSelectionStatusChanged;
        public VisualElement Root { get { return m_Root; } }
        public ScrollView ScrollView { get { return m_ScrollView; } }
        public int LineCount { get { return m_ScrollView.childCount; } }
        public int[] Widths { get { return m_Widths; } }
        public int[] SelectedLines { get { return m_SelectedLines; } }

        private int[] m_Widths;
        private int[] m_SelectedLines;
        private UITableFactory m_TableFactory;
        private TableEntryStyles m_EntryStyle;
        private VisualElement m_Root;
        private ScrollView m_ScrollView;
        private IUITable.Selectability m_Selectability;
        private bool m_BlockUnselect;
        private bool m_BlockSelect;

        private const string STANDARD_ENTRY_CONTAINER_STYLE_NAME = "table-standard-entry-container";
        private const string STANDARD_ENTRY_CONTAINER_ODD_STYLE_NAME = "table-standard-entry-container-odd";
        private const string SELECTED_STYLE_NAME = "table-entry-selected";

        /// <summary>
        /// All rows go into the first ScrollView found under root.
        /// </summary>
        public UITable(UITableFactory tableFactory, int[] width, TableEntryStyles entryStyles, VisualElement root, IUITable.Selectability selectability = default)
        {
            m_TableFactory = tableFactory;
            m_Widths = width;
            m_EntryStyle = entryStyles;
            m_Root = root;
            m_ScrollView = root.Q<ScrollView>();
            m_Selectability = selectability;
        }

        public VisualElement Add(string[] entryData, object data = null)
        {
            // The factory gets true when the current row count is odd: with 3 rows the fourth row
            // gets true, with 2 rows the third gets false.
            var line = m_TableFactory?.CreateEntry(entryData, m_Widths, m_EntryStyle, m_ScrollView.childCount % 2 == 1);
            m_ScrollView.Add(line);
            // userData must be set before HandleSelectability, which skips rows that do not hold a
            // UITableEntry.
            line.userData = new UITableEntry(IUITableEntry.SelectedStates.Unselected, data);
            HandleSelectability(line);
            return line;
        }

        public VisualElement Add(List<string> entryData, object data = null)
        {
            return Add(entryData.ToArray(), data);
        }

        public VisualElement Add(VisualElement[] entryData, object data = null, bool useStandardStyleForLabels = true)
        {
            var line = m_TableFactory?.CreateEntry(entryData, m_Widths, m_EntryStyle, m_ScrollView.childCount % 2 == 1, useStandardStyleForLabels);
            m_ScrollView.Add(line);
            line.userData = new UITableEntry(IUITableEntry.SelectedStates.Unselected, data);
            HandleSelectability(line);
            return line;
        }

        public void Clear()
        {
            m_ScrollView.Clear();
        }

        /// <summary>
        /// The alternating-row classes are left as they were; UpdateLineColors reassigns them by
        /// position.
        /// </summary>
        public void Remove(VisualElement line)
        {
            m_ScrollView.Remove(line);
        }

        /// <summary>
        /// While set, clicks on a selected row leave it selected; SetBlockSelect does the same for
        /// unselected rows.
        /// </summary>
        public void SetBlockUnselect(bool value)
        {
            m_BlockUnselect = value;
        }

        public void SetBlockSelect(bool value)
        {
            m_BlockSelect = value;
        }

        /// <summary>
        /// Rebuilds every row from its own cell elements. Each row's cells and userData are
        /// collected, the rows are cleared, and each row is re-added through the VisualElement
        /// overload, which gives new striping and a new click handler. The old UITableEntry is then
        /// restored, so selection state and data survive and selected rows get their highlight
        /// back.
        /// </summary>
        public void Recreate()
        {
            var entries = m_ScrollView.Children().ToList();
            List<object> dataList = new List<object>();
            List<VisualElement[]> entry = new List<VisualElement[]>();
            foreach (var entrys in entries)
            {
                // The children of each row's first child are taken as that row's cells.
                entry.Add(entrys.Children().ToArray()[0].Children().ToArray());
                dataList.Add(entrys.userData);
            }            

            Clear();

            for (int i = 0; i < entry.Count; i++)
            {
                var entryData = entry[i];
                // Add assigns a fresh unselected entry, but the click handler reads userData on
                // every click, so restoring the old entry on the next line is enough.
                var line = Add(entryData);
                line.userData = dataList[i];
                if (GetSelectedStatus(line) == IUITableEntry.SelectedStates.Selected)
                {
                    line.AddToClassList(SELECTED_STYLE_NAME);
                }
            }
        }

        public void UpdateLineColors()
        {
            // Rows are read from the built-in content container by name; if it is not found,
            // nothing happens.
            var children = m_ScrollView.Q("unity-content-container")?.Children().ToList();
            if (children == null)
            {
                return;
            }

            for (int i = 0; i < children.Count; ++i)
            {
                var child = children[i];
                child.RemoveFromClassList(STANDARD_ENTRY_CONTAINER_ODD_STYLE_NAME);

                // The class is removed first and then reapplied by position: rows 0, 2 and 4 stay
                // plain, rows 1 and 3 get the odd class.
                if (i % 2 == 1)
                {
                    child.AddToClassList(STANDARD_ENTRY_CONTAINER_ODD_STYLE_NAME);
                }
            }
        }

        public void UnselectAll()
        {
            var children = m_ScrollView.Q("unity-content-container")?.Children().ToList();
            if (children == null)
            {
                return;
            }

            foreach (var child in children)
            {
                UnselectLine(child);
            }
        }

        /// <summary>
        /// Returns null when there is no content container and an empty array when no row is
        /// selected. DataAs gives null for data of another type, so the array can contain nulls.
        /// </summary>
        public T[] GetAllSelectedDataAs<T>() where T : class
        {
            var children = m_ScrollView.Q("unity-content-container")?.Children().ToList();
            if (children == null)
            {
                return null;
            }

            List<T> result = new List<T>();
            foreach (var child in children)
            {
                // This is an exact type comparison, so userData of a derived type is not counted.
                if (child.userData.GetType() == typeof(UITableEntry))
                {
                    IUITableEntry entry = (UITableEntry)child.userData;
                    if (entry.SelectedState == IUITableEntry.SelectedStates.Selected)
                    {
                        result.Add(entry.DataAs<T>());
                    }
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Every row is unselected first, and each of those calls raises onSelectionStatusChanged,
        /// including for rows that were already unselected, before the chosen row's Selected event.
        /// </summary>
        public void SelectSingleLine(VisualElement selectOnlyThisLine)
        {
            var children = m_ScrollView.Q("unity-content-container")?.Children().ToList();
            if (children == null)
            {
                return;
            }

            foreach (var child in children)
            {
                UnselectLine(child);
            }

            SelectLine(selectOnlyThisLine);
        }

        /// <summary>
        /// Other rows are left as they are; SelectSingleLine is the form that clears them first.
        /// </summary>
        public void SelectLine(VisualElement line)
        {
            line.AddToClassList(SELECTED_STYLE_NAME);
            SetSelectedStatus(line, IUITableEntry.SelectedStates.Selected);
        }

        private void HandleSelectability(VisualElement element)
        {
            if (element.userData == null) 
            {
                return;
            }

            if (element.userData.GetType() != typeof(UITableEntry))
            {
                return;
            }

            // Exclusive: clicking an unselected row selects it and clears every other row, and
            // clicking a selected row unselects it. Multiple: a click toggles only that row. Any
            // other selectability registers no handler.
            if (m_Selectability == IUITable.Selectability.Exclusive)
            {
                element.RegisterCallback<MouseUpEvent>((MouseUpEvent evt) =>
                {
                    var selectionState = GetSelectedStatus(element);
                    // A blocked click matches no branch; for example, with m_BlockSelect set, a
                    // click on an unselected row does nothing.
                    if (selectionState == IUITableEntry.SelectedStates.Unselected && !m_BlockSelect)
                    {
                        SelectSingleLine(element);
                    }
                    else if (selectionState == IUITableEntry.SelectedStates.Selected && !m_BlockUnselect)
                    {
                        UnselectLine(element);
                    }
                    else if (selectionState == IUITableEntry.SelectedStates.Undefined)
                    {
                        // Undefined only comes back when userData is no longer a UITableEntry.
                        Debug.LogWarning("Selected status of visual element " + element + " is undefined");
                    }
                });
            }
            else if (m_Selectability == IUITable.Selectability.Multiple)
            {
                element.RegisterCallback<MouseUpEvent>((MouseUpEvent evt) =>
                {
                    var selectionState = GetSelectedStatus(element);
                    if (selectionState == IUITableEntry.SelectedStates.Unselected && !m_BlockSelect)
                    {
                        SelectLine(element);
                    }
                    else if (selectionState == IUITableEntry.SelectedStates.Selected && !m_BlockUnselect)
                    {
                        UnselectLine(element);
                    }
                    else if (selectionState == IUITableEntry.SelectedStates.Undefined)
                    {
                        Debug.LogWarning("Selected status of visual element " + element + " is undefined");
                    }
                });
            }
        }

        private void UnselectLine(VisualElement line)
        {
            line.RemoveFromClassList(SELECTED_STYLE_NAME);
            SetSelectedStatus(line, IUITableEntry.SelectedStates.Unselected);
        }

        /// <summary>
        /// Only records the state and raises the event; callers set the style class. Any other
        /// userData type is ignored.
        /// </summary>
        private void SetSelectedStatus(VisualElement element, IUITableEntry.SelectedStates selectedStates)
        {
            if (element.userData.GetType() == typeof(UITableEntry))
            {
                ((UITableEntry)element.userData).SetSelectedState(selectedStates);
                onSelectionStatusChanged?.Invoke(element, selectedStates);
            }
        }

        private IUITableEntry.SelectedStates GetSelectedStatus(VisualElement element)
        {
            if (element.userData.GetType() == typeof(UITableEntry))
            {
                return ((UITableEntry)element.userData).SelectedState;
            }

            return IUITableEntry.SelectedStates.Undefined;
        }
    }
}

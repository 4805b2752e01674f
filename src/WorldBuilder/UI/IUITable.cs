using System;
using System.Collections.Generic;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    /// <summary>
    /// A table of lines with cells, built by <see cref="UITableFactory"/>; lines can be selected.
    /// </summary>
    public interface IUITable
    {
        /// <summary> How the lines of a table can be selected. </summary>
        public enum Selectability
        {
            /// <summary>
            /// NONE means Disabled; below, Single is an alias of Multiple, not of Exclusive.
            /// </summary>
            Disabled, NONE = Disabled,
            /// <summary> Selecting a line unselects the others. </summary>
            Exclusive,
            /// <summary> Each line is selected and unselected on its own. </summary>
            Multiple, Single = Multiple,
        }

        /// <summary>
        /// Raised with the line element and its new selection state.
        /// </summary>
        event Action<VisualElement, IUITableEntry.SelectedStates> onSelectionStatusChanged;
        VisualElement Root { get; }
        ScrollView ScrollView { get; }
        int LineCount { get; }
        /// <summary>
        /// One width per column.
        /// </summary>
        int[] Widths { get; }
        int[] SelectedLines { get; }
        VisualElement Add(string[] entryData, object data = null);
        VisualElement Add(List<string> entryData, object data = null);
        VisualElement Add(VisualElement[] entryData, object data = null, bool useStandardStyleForLabels = true);
        void Clear();
        void Remove(VisualElement line);
        void SetBlockUnselect(bool value);
        void SetBlockSelect(bool value);
        void Recreate();
        void UpdateLineColors();
        void UnselectAll();
        /// <summary>
        /// Returns the data of the selected lines as T; the constraint keeps T a reference type.
        /// </summary>
        T[] GetAllSelectedDataAs<T>() where T : class;
        void SelectSingleLine(VisualElement selectOnlyThisLine);
        void SelectLine(VisualElement line);
    }
}

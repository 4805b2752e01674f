using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    /// <summary>
    /// Different types of styles that can be used for table entries.
    /// </summary>
    [FlagsAttribute]
    public enum TableEntryStyles
    {
        /// <summary> This table entry has no special style. </summary>
        None = 0,
        /// <summary> The default style for table entries. </summary>
        Default   = 1 << 0,
        /// <summary> This TableEntry has a dragger handle. The table supports dragging it between different tables. </summary>
        DraggableTable = 1 << 1,
        /// <summary> This TableEntry has no padding of its own so padding from style sheets (or parents) will take effect. </summary>
        NoPadding = 1 << 2,
        /// <summary> The margin between the cells is removed. </summary>
        NoCellMargin = 1 << 3,
        Secondary = 1 << 4,
        /// <summary>
        /// All of these are aliases of Default, so combining them adds nothing and a flag test
        /// cannot tell them apart.
        /// </summary>
        Standard = Default, DEFAULT = Default, Localized = Default, Clickable = Default, SquaredEntry = Default, BrowserList = Default, kIndentSelected = Default,
        /// <summary>
        /// Same value as DraggableTable.
        /// </summary>
        Draggable = DraggableTable,
        /// <summary>
        /// Same value as NoCellMargin.
        /// </summary>
        HorizontalOnly = NoCellMargin,
    }
}

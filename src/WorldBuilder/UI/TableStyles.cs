using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    /// <summary>
    /// Different types of styles that can be used for tables.
    /// </summary>
    [FlagsAttribute]
    public enum TableStyles
    {
        /// <summary> This table has no special style. </summary>
        None = 0,
        /// <summary> The default style for tables. </summary>
        Default   = 1 << 0,
        /// <summary> There is no table header. </summary>
        OnlyEntries = 1 << 1,
        /// <summary> The scrollbars of the table are hidden. </summary>
        HiddenScrollbars = 1 << 2,
        Outlined = 1 << 3,
        /// <summary>
        /// Aliases of Default; a flag test cannot tell them apart.
        /// </summary>
        Standard = Default, DEFAULT = Default, Localized = Default, Header = Default, BrowserList = Default, kIndentSelected = Default,
        /// <summary>
        /// Has the same value as HiddenScrollbars, so a test for either flag matches both.
        /// </summary>
        AlwaysShowScrollbar = HiddenScrollbars,
    }
}

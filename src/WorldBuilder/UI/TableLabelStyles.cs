using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    /// <summary>
    /// Different types of styles that can be used for <see cref="UnityEngine.UIElements.Label"/>s.
    /// </summary>
    [FlagsAttribute]
    public enum TableLabelStyles
    {
        /// <summary> This label has no special style. </summary>
        None = 0,
        /// <summary> The default style for Labels. </summary>
        Default   = 1 << 0,
        /// <summary>
        /// All aliases of Default; a flag test cannot tell them apart.
        /// </summary>
        Standard = Default, DEFAULT = Default, Localized = Default, Header = Default, CornerNonInteractable = Default, BrowserList = Default, kAlignLeft = Default,
    }
}

using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    /// <summary>
    /// Different types of styles that can be used for <see cref="UnityEngine.UIElements.ScrollView"/>s.
    /// </summary>
    [FlagsAttribute]
    public enum ScrollViewStyles
    {
        /// <summary> This scroll view has no special style. </summary>
        None = 0,
        /// <summary> The default style for ScrollViews. </summary>
        Default   = 1 << 0,
        /// <summary> This scroll view has a darker background and a white border. </summary>
        Framed = 1 << 1,
        Thin = 1 << 2,
        Dark = 1 << 3,
        Center = 1 << 4,
        noBorder = 1 << 5,
        scollViewVeryHighBorder = 1 << 6,
        /// <summary>
        /// Aliases with the value of Default, so they combine and compare exactly as Default.
        /// </summary>
        Standard = Default, DEFAULT = Default,
    }
}

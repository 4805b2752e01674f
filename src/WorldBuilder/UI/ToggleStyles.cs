using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    /// <summary>
    /// Different types of styles that can be used for <see cref="UnityEngine.UIElements.Toggle"/>s.
    /// </summary>
    [FlagsAttribute]
    public enum ToggleStyles
    {
        /// <summary> This Toggle has no special style. </summary>
        None = 0,
        /// <summary> This Toggle has the default style (which is currently no difference from the Label). </summary>
        Default = 1 << 0,
        /// <summary> This Toggle has a more fancy design for settings menus. </summary>
        Fancy = 1 << 1,
        /// <summary> This Toggle's label is left aligned, instead of the standard middle alignment (and not attached seemlessly to the toggle itself). </summary>
        Left = 1 << 2,
        Green = 1 << 3,
        RightSide_LowText = 1 << 4,
        InspectorToggleMedium = 1 << 5,
        /// <summary>
        /// Aliases of Default; a flag test cannot tell them apart.
        /// </summary>
        Standard = Default, Basic = Default, DEFAULT = Default,
    }
}

using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    /// <summary>
    /// Different types of styles that can be used for <see cref="UnityEngine.UIElements.Slider"/>s.
    /// </summary>
    [FlagsAttribute]
    public enum SliderStyles
    {
        /// <summary> This slider has no special style. </summary>
        None = 0,
        /// <summary> The default style for Sliders. </summary>
        Default   = 1 << 0,
        /// <summary>
        /// Aliases of Default; Labeled adds no flag of its own.
        /// </summary>
        DEFAULT = Default, Labeled = Default,
    }
}

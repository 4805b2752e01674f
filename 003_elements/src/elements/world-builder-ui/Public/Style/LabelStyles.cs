using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    /// <summary>
    /// Different types of styles that can be used for <see cref="UnityEngine.UIElements.Label"/>s.
    /// </summary>
    [FlagsAttribute]
    public enum LabelStyles
    {
        /// <summary> This label has no special style. </summary>
        None = 0,
        /// <summary> The default style for Labels. </summary>
        Default   = 1 << 0,
        /// <summary> The big title you see on the top of windows. </summary>
        WindowTitle   = 1 << 1,
        /// <summary> All section titles in the UI are supposed to use this style. </summary>
        SectionTitle  = 1 << 2,
        /// <summary> This label is a regular label with white text. </summary>
        Label = 1 << 3,
        /// <summary> This is usually for a section in the Story Inspector. </summary>
        LabelFancy = 1 << 5,
        /// <summary> This is a slightly bigger text for important labels. </summary>
        MediumSizeText = 1 << 6,
        /// <summary> This labels node editor options. </summary>
        NodeEditor = 1 << 7,
    }
}

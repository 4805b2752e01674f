using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    /// <summary>
    /// Different styles for the window. Most styles will only be applied in <see cref="UIWindow.UIWindow(WindowStyles)"/>.
    /// </summary>
    [FlagsAttribute]
    public enum WindowStyles
    {
        /// <summary> The Default style has a header and a footer by default and no padding. </summary>
        Default = 0,
        /// <summary> This Flag grants the window padding for the content. </summary>
        Padding = 1 << 0,
        /// <summary> This Flag will add a header to the window. </summary>
        Header = 1 << 1,
        /// <summary> This Flag will add a footer to the window. </summary>
        Footer = 1 << 2,
        /// <summary> This window shows no content container, meaning, that all UI elements called will be parented to the window root. </summary>
        NoContentContainer = 1 << 3,
        /// <summary> This flag orients the content horizontally instead of vertically. </summary>
        Horizontal = 1 << 4,
        /// <summary> An even smaller window is generated in this case for window which have less data to show.</summary>
        Compact = 1 << 5,
        /// <summary> Flags the header with padding. If this flag is not used with <see cref="WindowStyles.Header"/>, the padding flag will be ignored.</summary>
        HeaderPadding = 1 << 6,
        /// <summary> Flags the footer with padding. If this flag is not used with <see cref="WindowStyles.Footer"/>, the padding flag will be ignored.</summary>
        FotterPadding = 1 << 7,
        DarkenedBlockingLayer = 1 << 9
    }
}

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
        DarkenedBlockingLayer = 1 << 9,
        /// <summary> The standard window look. </summary>
        Standard = 1 << 10,
        /// <summary> The content container scrolls, so it gets no fixed content style. </summary>
        Scrollable = 1 << 11,
        /// <summary>
        /// Flags combine with |, e.g. Maximize | DarkenedBlockingLayer is 4096 + 512 = 4608, the
        /// value of Max.
        /// </summary>
        Maximize = 1 << 12,
        Tooltip = 1 << 13,
        AlignCenter = 1 << 14,
        Orange = 1 << 15,
        OpenOnStart = 1 << 16,
        CloseOnEscape = 1 << 17,

        // The same styles as the callers spell them.
        NONE = Default, kDefault = Default,
        /// <summary>
        /// Names that share a value are one value: Help == Buttons is true, and ToString of such a
        /// value gives one of its names, not always the one written. Since Default is 0,
        /// HasFlag(Default) is true for every value, so test for it with ==.
        /// </summary>
        Regular = Standard, Help = Standard, Buttons = Standard, Component = Standard, WindowContainer_placingToolbar = Tooltip,
        /// <summary> A standard window over a darkened blocking layer (closing it removes the layer). </summary>
        StyleSection = Standard | DarkenedBlockingLayer,
        /// <summary> A maximized window over a darkened blocking layer (closing it removes the layer). </summary>
        Max = Maximize | DarkenedBlockingLayer,
        /// <summary> A window with header, content and footer areas. </summary>
        Canvas = Header | Footer,
        /// <summary> A window with a header (for its close button) and a content area. </summary>
        kCloseable = Header,
    }
}

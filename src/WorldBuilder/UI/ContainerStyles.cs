/*
 * Bit flags for container styles, combined with |: each distinct style owns one bit from 1 << 0 to
 * 1 << 28, aliases reuse an existing value, and the all-sides groups are unions of their four side
 * bits.
 */
using System;

namespace WorldBuilder.UI
{
    /// <summary>
    /// Styles for containers made by <see cref="UIContainerFactory"/>. A container is vertical unless it is horizontal.
    /// Names that stand for the same style are aliases of one value.
    /// </summary>
    [Flags]
    public enum ContainerStyles
    {
        None = 0, NONE = None,
        /// <summary>
        /// Vertical and all its aliases are 0, so vertical means Horizontal is not set:
        /// HasFlag(Vertical) is true for every value, and (styles &amp; Vertical) is always 0.
        /// </summary>
        Vertical = None, VerticalContainer = None, VerticalContent = None, StyleVertical = None, PanelNoSpacing = None, DIV = None, displayFlex = None,

        Centered = 1 << 0, Middle = Centered, kAlignCenter = Centered, ColumnAlignCenter = Centered,
        CenteredBothAxes = 1 << 1,
        Horizontal = 1 << 2, HorizontalContainer = Horizontal, Row = Horizontal, RowContainer = Horizontal, kRow = Horizontal,
        StyleHorizontal = Horizontal, HorizontalList = Horizontal, HorizontalAlignLeft = Horizontal, FieldRowNoSpacing = Horizontal,
        /// <summary>
        /// RowCenter is Horizontal | Centered = 4 | 1 = 5.
        /// </summary>
        RowCenter = Horizontal | Centered,

        PaddingTop = 1 << 3,
        PaddingRight = 1 << 4,
        PaddingBottom = 1 << 5,
        PaddingLeft = 1 << 6,
        /// <summary>
        /// 8 + 16 + 32 + 64 = 120; the three names are one value.
        /// </summary>
        PanelPaddingAll = PaddingTop | PaddingRight | PaddingBottom | PaddingLeft, Padding12 = PanelPaddingAll, PanelUpperAlignedPaddingAll = PanelPaddingAll,

        MarginTop = 1 << 7,
        MarginRight = 1 << 8,
        MarginBottom = 1 << 9,
        MarginLeft = 1 << 10,
        /// <summary>
        /// 128 + 256 + 512 + 1024 = 1920.
        /// </summary>
        MarginAll = MarginTop | MarginRight | MarginBottom | MarginLeft,

        BorderTop = 1 << 11,
        BorderRight = 1 << 12,
        BorderBottom = 1 << 13,
        BorderLeft = 1 << 14,
        Border = BorderTop | BorderRight | BorderBottom | BorderLeft,

        Clear = 1 << 15, ClearBackground = Clear, UICanvasBackgroundTransparent = Clear, InvisibleContainer = Clear,
        Flat = 1 << 16,
        Stretch = 1 << 17,
        ForceContent = 1 << 18,
        FillAndScroll = 1 << 19,
        FlexContainer = 1 << 20,
        SectionModule = 1 << 21,
        InputModule = 1 << 22,
        SubSection = 1 << 23,
        Cozy = 1 << 24,
        StyleSpacing = 1 << 25,
        InspectorContainerRoundedBackground = 1 << 26,
        ColumnGrowWraps = 1 << 27,
        /// <summary>
        /// 1 &lt;&lt; 28 = 268435456 still fits the int base type; bits 29 and 30 remain before 1
        /// &lt;&lt; 31 turns negative.
        /// </summary>
        AlignVertical = 1 << 28,
    }
}

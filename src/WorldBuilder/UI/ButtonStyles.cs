using System;

namespace WorldBuilder.UI
{
    /// <summary>
    /// Styles for buttons made by <see cref="UIButtonFactory"/>. The factory picks a branch by the first of
    /// IconLabelHorizontal, DefaultButton, TextButton, Icon/Solid/IconLabelVertical, Banner/Squared that is set,
    /// then a colour, a size and margins. Names that stand for the same style are aliases of one value.
    /// </summary>
    [Flags]
    public enum ButtonStyles : long
    {
        /// <summary>
        /// Zero: HasFlag(None) is true for every value, so test for a real bit instead.
        /// </summary>
        None = 0, NONE = None, Default = None,

        DefaultButton = 1L << 0, HorizontalModule = DefaultButton, Type2 = DefaultButton,
        TextButton = 1L << 1, ListEntry = TextButton,
        /// <summary>
        /// All these names are one bit, so a button made with Close or Delete cannot be told apart
        /// from Icon.
        /// </summary>
        Icon = 1L << 2, IconButton = Icon, ContentOnly = Icon, WithIcon = Icon, Close = Icon, Delete = Icon, Type9 = Icon,
        Solid = 1L << 3,
        IconLabelVertical = 1L << 4, WithIconAndSubcaption = IconLabelVertical,
        IconLabelHorizontal = 1L << 5,
        Banner = 1L << 6,
        Squared = 1L << 7,
        SelectionEntry = 1L << 8,
        NoColor = 1L << 9,
        NoSizeStyle = 1L << 10,

        Small = 1L << 11,
        Medium = 1L << 12,
        Large = 1L << 13, Big = Large,

        /// <summary>
        /// A is a combination: DefaultButton and Primary together.
        /// </summary>
        Primary = 1L << 14, primaryButton = Primary, A = DefaultButton | Primary,
        Secondary = 1L << 15, secondary = Secondary, kOutlineBold = Secondary,
        Confirm = 1L << 16, Green = Confirm, GREEN = Confirm,
        Warning = 1L << 17,
        Error = 1L << 18, Red = Error,
        Toolbar = 1L << 19,
        MenuButton = 1L << 20, Section = MenuButton,
        Minimized = 1L << 21,

        MarginTop = 1L << 22,
        MarginRight = 1L << 23,
        MarginBottom = 1L << 24,
        MarginLeft = 1L << 25,
        MarginTopHalf = 1L << 26,
        MarginRightHalf = 1L << 27,
        MarginBottomHalf = 1L << 28,
        MarginLeftHalf = 1L << 29,
        SmallMargin = 1L << 30,

        /// <summary> A selection entry built as a regular button of its own style. </summary>
        Unique = 1L << 31,
        /// <summary>
        /// Bits from 32 up are why the enum is backed by long rather than int.
        /// </summary>
        FitContent = 1L << 32, INSPECTOR_DROPDOWN = FitContent, WorldBuilderDropDownButtonStyle = FitContent,
        /// <summary>
        /// Combined names set several bits at once. The factory then treats them like each of the
        /// single flags they contain.
        /// </summary>
        SquareSizeAndFitContent = Icon | FitContent,
        Transparent = 1L << 33, kTransparent = Transparent, BackgroundColorTransparentGray = Transparent,
        /// <summary> An icon on a transparent background (the publishing page's row buttons pass their icon with it). </summary>
        TransparentBackground = Icon | Transparent,
        Round = 1L << 34, RoundButton = Round,
        Inspector = 1L << 35, inspector = Inspector,

        IconSmall = Icon | Small,
        NoBgIconBtn = Icon | Transparent,
        kWhite = Icon | NoColor,
        SelectionEntryLarge = SelectionEntry | Large,
        LightGreyButtonMedium = Secondary | Medium,

        Tireless = 1L << 36,
        Type7 = 1L << 37,
        StyleBackgroundDynamic = 1L << 38,
        HighlightButtonOnMouseOver = 1L << 39,
        StyleMiddleCenter = 1L << 40,
        StyleVertical = 1L << 41,
    }
}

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
        /// <summary> A small label, e.g. for inspector entries. </summary>
        Small = 1 << 8,
        /// <summary>
        /// Bits 9 to 14 are modifiers to combine with a base style, such as Small | Bold. Bit 4 is
        /// unused.
        /// </summary>
        Bold = 1 << 9,
        TextAlignCenter = 1 << 10,
        Flat = 1 << 11,
        Black = 1 << 12,
        Left = 1 << 13,
        /// <summary>
        /// VisuallyHidden is 1 &lt;&lt; 14 = 16384, the highest bit in use.
        /// </summary>
        VisuallyHidden = 1 << 14,

        // The same styles as the callers spell them.
        Standard = Default, DEFAULT = Default, standard = Default, Normal = Default, DROPDOWN = Default, TextElement = Default, Type1 = Default,
        /// <summary>
        /// Aliases share values, so ToString or a debugger may show any of their names; compare
        /// values, not names. kH3Left is WindowTitle, while H3 is SectionTitle.
        /// </summary>
        Window = WindowTitle, Heading1 = WindowTitle, Headline = WindowTitle, Header = WindowTitle, heading = WindowTitle, PopupTitle = WindowTitle, defaultTitle = WindowTitle, Title1 = WindowTitle, kH3Left = WindowTitle,
        Title = SectionTitle, Heading2 = SectionTitle, SubHeader = SectionTitle, subHeading1 = SectionTitle, SectionHeader = SectionTitle, LabelHeader = SectionTitle, H3 = SectionTitle, h5 = SectionTitle,
        FancySmallLine = LabelFancy,
        MediumSize = MediumSizeText, Medium = MediumSizeText, InspectorEntryTitleMedium = MediumSizeText,
        /// <summary>
        /// INSPECTOR here is Small, unrelated to DropdownStyles.Inspector.
        /// </summary>
        SmallLabel = Small, InspectorLabel = Small, INSPECTOR = Small, Information = Small, Explanation = Small, BlackboardDescriptionLabel = Small,
        kBold = Bold, BoldParagraph = Bold,
        HorizontalCenter = TextAlignCenter,
    }
}

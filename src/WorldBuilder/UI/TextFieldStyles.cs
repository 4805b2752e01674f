using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    /// <summary>
    /// Different types of styles that can be used for <see cref="UnityEngine.UIElements.TextField"/>s.
    /// </summary>
    [FlagsAttribute]
    public enum TextFieldStyles
    {
        /// <summary> This text field has no special style. </summary>
        None = 0,
        /// <summary> The default style for text fields. </summary>
        Default   = 1 << 0, 
        /// <summary> A more fancy style for text fields. </summary>
        Fancy   = 1 << 1, 
        /// <summary> THis TextField should not accept an empty string and the finish event is (always) raised on focus lost. </summary>
        NotEmpty = 1 << 2,
        /// <summary> This TextField is an email input field and will be validated as one. </summary>
        Email = 1 << 3,
        /// <summary> This is a Password input field. The text is hidden. </summary>
        Password = 1 << 4,
        /// <summary> This is an inspector field which has no background. </summary>
        Inspector = 1 << 5,
        /// <summary> This is a textField without a border. </summary>
        NoBorder = 1 << 6,
        /// <summary> This is a textField without a margin on each side. </summary>
        NoMargin = 1 << 7,
        /// <summary> This is an otpions for a node editor. </summary>
        NodeEditor = 1 << 8,
        /// <summary> The slightly bigger node editor style with bigger margins. </summary>
        NodeEditorMargin = 1 << 9,
        /// <summary> TextField that will not allow special characters and sanitize the string before firing input events. </summary>
        FolderName = 1 << 10,
        Flat = 1 << 11,
        Secondary = 1 << 12,
        Localized = 1 << 13,
        LabeledSecondary = 1 << 14,
        TitleCenter = 1 << 15,
        Short = 1 << 16,
        Primary = 1 << 17,
        Small = 1 << 18,
        Large = 1 << 19,
        PrimaryFlat = 1 << 20,
        PopupTextField = 1 << 21,
        PlaceholderText = 1 << 22,
        /// <summary>
        /// MultiLine is the same flag as Multiline.
        /// </summary>
        Multiline = 1 << 23, MultiLine = Multiline,
        FillLabel = 1 << 24,
        DragDropText = 1 << 25,
        DisplayAndEdit = 1 << 26,
        CustomCallback = 1 << 27,
        BackgroundInContainer = 1 << 28,
        /// <summary>
        /// Bits 0 to 29 are used; an int-based enum has one more bit below the sign bit.
        /// </summary>
        Create = 1 << 29,

        // The same styles as the callers spell them.
        Standard = Default, Basic = Default, DEFAULT = Default, A = Default,
        /// <summary>
        /// Aliases of the validation flags above; they carry the same bits.
        /// </summary>
        NotNullOrEmpty = NotEmpty, IsEmail = Email, IsPassword = Password, IsValidFolderName = FolderName,
    }
}

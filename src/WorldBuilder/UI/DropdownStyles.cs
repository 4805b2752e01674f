/*
 * Bit flags for dropdown fields, combined with |; each style owns one bit from 1 << 0 to 1 << 11,
 * and the alias spellings share their style's value.
 */
using System;

namespace WorldBuilder.UI
{
    /// <summary>
    /// Styles for dropdown fields made by <see cref="UIDropdownFactory"/>.
    /// </summary>
    [Flags]
    public enum DropdownStyles
    {
        None = 0,
        /// <summary>
        /// Standard is bit value 1, not 0, so None carries no standard style.
        /// </summary>
        Standard = 1 << 0, DEFAULT = Standard, Default = Standard,
        Fancy = 1 << 1,
        NodeEditor = 1 << 2, Node = NodeEditor, nodeDropdown = NodeEditor,
        NodeEditorMargin = 1 << 3,
        NodeEditorCentered = 1 << 4,
        Inspector = 1 << 5, INSPECTOR = Inspector,
        FillLabel = 1 << 6,
        PrimaryFlat = 1 << 7,
        InputConnector = 1 << 8,
        Background = 1 << 9,
        CustomCallback = 1 << 10,
        InBox = 1 << 11,
    }
}

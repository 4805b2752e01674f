/*
 * Shared string constants for UI style names that mark invalid text fields and toggles, bright and
 * dark list-entry backgrounds, and enlarged tooltips.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    public static class UISpecialStyles 
    {
        public const string TextFieldInvalidStyleName = "standard-text-field-invalid";
        public const string ToggleInvalidStyleName = "standard-toggle-invalid";
        public const string ListEntryBackgroundBrightStyleName = "list-entry-background-bright";
        public const string ListEntryBackgroundDarkStyleName = "list-entry-background-dark";
        public const string TooltipEnlargedStyleName = "tooltip-enlarged";
    }
}

/*
 * Creates a UI Toolkit toggle with its label text, tooltip and start value, attaches it to an
 * optional parent, and adds USS classes picked from a ToggleStyles flag set through IsStyle bit
 * tests.
 */
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    public class UIToggleFactory
    {
        // ================================================================
        // STYLE CLASS CONSTANTS - Toggle Styles
        // ================================================================
        private const string STANDARD_TOGGLE_STYLE_NAME = "toggle-standard";
        private const string FANCY_TOGGLE_STYLE_NAME = "toggle-fancy";
        private const string LEFT_TOGGLE_STYLE_NAME = "toggle-left";

        // ================================================================
        // TOGGLE FACTORY METHODS
        // ================================================================
        public Toggle CreateToggle(VisualElement parent, string labelText, bool startValue, ToggleStyles styles = ToggleStyles.Basic, string name = "", string tooltip = "")
        {
            // Create the toggle.
            Toggle toggle = new Toggle();
            toggle.name = name;
            toggle.text = labelText;
            toggle.tooltip = tooltip;
            // SetValueWithoutNotify sets the start value without sending a change event, so
            // callbacks registered later see only user changes.
            toggle.SetValueWithoutNotify(startValue);
            parent?.Add(toggle);

            // Style the toggle.
            if (IsStyle(ToggleStyles.Standard, styles))
            {
                // Standard wins over Fancy, and Left is only honoured together with Standard, so
                // Fancy | Left gets just the fancy class.
                toggle.AddToClassList(STANDARD_TOGGLE_STYLE_NAME);

                if (IsStyle(ToggleStyles.Left, styles))
                {
                    toggle.AddToClassList(LEFT_TOGGLE_STYLE_NAME);
                }
            }
            else if (IsStyle(ToggleStyles.Fancy, styles))
            {
                toggle.AddToClassList(FANCY_TOGGLE_STYLE_NAME);
            }

            return toggle;
        }

        // ================================================================
        // PRIVATE HELPER METHODS
        // ================================================================
        private bool IsStyle(ToggleStyles checkStyle, ToggleStyles styles)
        {
            return (styles & checkStyle) != 0;
        }
    }
}

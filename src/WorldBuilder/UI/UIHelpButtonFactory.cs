/*
 * Builds a "?" button carrying a base style class plus one variant class, adds it to the parent
 * when one is given, and opens a help page in the system browser when clicked.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    public class UIHelpButtonFactory
    {
        private const string HELP_BUTTON_BASE_STYLE_NAME = "button-help-base";
        private const string HELP_BUTTON_DEFAULT_STYLE_NAME = "button-help-default";
        private const string HELP_BUTTON_FLOW_STYLE_NAME = "button-help-flow";
        private const string HELP_BUTTON_SUBPAGE_STYLE_NAME = "button-help-subpage";
        private const string HELP_BUTTON_WINDOW_STYLE_NAME = "button-help-window";
        private const string TOOLTIP = "#HELP_ME";
        private const string BASE_URL = "https://www.help-center.example/docs/";

        public Button CreateHelpButton(VisualElement parent, string url, HelpButtonStyles style = HelpButtonStyles.DEFAULT, string name = "", bool useAsSuburl = true)
        {
            var helpButton = new Button();
            helpButton.name = name;
            helpButton.tooltip = TOOLTIP;
            helpButton.AddToClassList( HELP_BUTTON_BASE_STYLE_NAME);
            // Any style other than DEFAULT, FLOW or SUBPAGE falls through to the window class.
            if (style == HelpButtonStyles.DEFAULT) helpButton.AddToClassList( HELP_BUTTON_DEFAULT_STYLE_NAME);
            else if (style == HelpButtonStyles.FLOW) helpButton.AddToClassList( HELP_BUTTON_FLOW_STYLE_NAME);
            else if (style == HelpButtonStyles.SUBPAGE) helpButton.AddToClassList( HELP_BUTTON_SUBPAGE_STYLE_NAME);
            else helpButton.AddToClassList( HELP_BUTTON_WINDOW_STYLE_NAME);

            helpButton.text = "?";
            parent?.Add(helpButton);

            helpButton.clicked += () =>
            {
                // With useAsSuburl true and a non-empty url, url is appended to BASE_URL; with it
                // false, url is opened as given; a null or empty url opens BASE_URL alone.
                if(useAsSuburl && !string.IsNullOrEmpty(url))
                {
                    Application.OpenURL(BASE_URL + url);
                    return;
                }

                Application.OpenURL(!useAsSuburl && !string.IsNullOrEmpty(url) ? url : BASE_URL);
            };

            return helpButton;
        }
    }
}

using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    /// <summary>
    /// Each dropdown menu wraps a single button that toggles the menu.
    /// </summary>
    public class UIDropdownMenuFactory
    {
        /// <summary>
        /// A dropdown menu, a button to activate or deactivate a menu for selecting an option from a list.
        /// </summary>
        /// <param name="buttonFactory">The factory that creates the button of the dropdown menu</param>
        /// <param name="parent">The VisualElement that the dropdown menu will be added under</param>
        /// <param name="labelText">The text content for the dropdown menu</param>
        /// <param name="buttonStyle">Styles related to the appearance and functionality of the dropdown menu</param>
        /// <param name="name">Object name for the dropdown menu (not displayed like label)</param>
        /// <param name="tooltip">Tooltip/Mouse hover event text for the dropdown menu</param>
        public IUIDropdownMenu CreateDropdownMenu(
            UIButtonFactory buttonFactory,
            VisualElement parent, 
            string labelText, 
            ButtonStyles buttonStyle = ButtonStyles.FitContent,
            string name = "", 
            string tooltip = "")
        {
            // The button is created and attached to parent by buttonFactory; the menu only wraps
            // it.
            return new UIDropdownMenu(buttonFactory.CreateButton(parent, labelText, buttonStyle, name, tooltip));
        }

        /// <summary>
        /// A dropdown menu, a button to activate or deactivate a menu for selecting an option from a list.
        /// </summary>
        /// <param name="buttonFactory">The factory that creates the button of the dropdown menu</param>
        /// <param name="parent">The VisualElement that the dropdown menu will be added under</param>
        /// <param name="icon">The icon to displayed by the dropdown menu</param>
        /// <param name="buttonStyle">Styles related to the appearance and functionality of the dropdown menu</param>
        /// <param name="name">Object name for the dropdown menu (not displayed like label)</param>
        /// <param name="tooltip">Tooltip/Mouse hover event text for the dropdown menu</param>
        public IUIDropdownMenu CreateDropdownMenu(
            UIButtonFactory buttonFactory,
            VisualElement parent, 
            Texture2D icon, 
            ButtonStyles buttonStyle = ButtonStyles.SquareSizeAndFitContent, 
            string name = "", 
            string tooltip = "")
        {
            // Icon-only button: the label is empty and the default style keeps it square.
            return new UIDropdownMenu(buttonFactory.CreateButton(parent, "", buttonStyle, name, tooltip, icon));
        }

        /// <summary>
        /// Wraps an existing button as is, with no parent, styles, name or tooltip applied here.
        /// </summary>
        public IUIDropdownMenu CreateDropdownMenu(Button button) {
          return new UIDropdownMenu(button);
        }
    }
}

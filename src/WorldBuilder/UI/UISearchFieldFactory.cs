using System;
using UnityEngine.UIElements;
using WorldBuilder.Core.Localization;

namespace WorldBuilder.UI
{
    /// <summary>
    /// Used to handle Search field UI element creation.
    /// </summary>
    public class UISearchFieldFactory
    {
        private const string SEARCH_FIELD_TEXT_FIELD_STYLE_NAME = "search-field-text-field";
        private const string SEARCH_FIELD_BUTTON_STYLE_NAME = "search-field-button";
        private const string SEARCH_FIELD_BUTTON_ICON_STYLE_NAME = "search-field-button-icon";

        /// <summary>
        /// Creates a search field with text input field and search button.
        /// </summary>
        /// <param name="containerFactory">The container factory.</param>
        /// <param name="parent">The parent element to add the search field.</param>
        /// <param name="tooltip">The search field's tooltip.</param>
        /// <returns>The search field.</returns>
        public IUISearchField CreateSearchField(UIContainerFactory containerFactory, VisualElement parent, string tooltip = "")
        {
            var container = containerFactory.CreateContainer(parent, ContainerStyles.FieldRowNoSpacing, "", "");
            // The text field is added before the button, so it comes first in the row.
            var textField = CreateTextField(container);
            var button = new Button();
            button.AddToClassList(SEARCH_FIELD_BUTTON_STYLE_NAME);
            // An empty tooltip leaves the button's tooltip untouched instead of assigning an empty
            // string.
            if (!String.IsNullOrEmpty(tooltip))
            {
                button.tooltip = tooltip;
            }
            container.Add(button);

            var buttonIcon = new VisualElement();
            buttonIcon.AddToClassList(SEARCH_FIELD_BUTTON_ICON_STYLE_NAME);
            // The icon is a child element styled by class. The button itself carries no text.
            button.Add(buttonIcon);
            return new UISearchField(container, textField, button);
        }

        private TextField CreateTextField(VisualElement parent)
        {
            var textField = new TextField();
            // The parent is optional. With null the text field is returned unattached.
            parent?.Add(textField);
            textField.AddToClassList(SEARCH_FIELD_TEXT_FIELD_STYLE_NAME);
            return textField;
        }
    }
}

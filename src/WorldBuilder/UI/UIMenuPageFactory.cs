using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Core.Localization;
using WorldBuilder.UI;

namespace WorldBuilder.UI
{
    /// <summary>
    /// Used to handle Menu Page element creation.
    /// </summary>
    public class UIMenuPageFactory
    {
        private const string MENU_PAGE_BUTTON_CONTAINER_STYLE_NAME = "menu-page-button-container";

        /// <summary>
        /// Creates a Menu page element.
        /// </summary>
        /// <param name="elementFactory">The Element Factory to create UI elements.</param>
        /// <param name="parent">The parent to add the page element to.</param>
        /// <returns>The Menu page element.</returns>
        public IUIMenuPage CreateMenuPage(UIElementFactory elementFactory, ILocalizationSystem localizationSystem, VisualElement parent, string tile)
        {
            // The title is added to the parent first, so it comes before the content container
            // among the parent's children.
            var pageTitle = elementFactory.CreateLabel(parent, tile, LabelStyles.Window);
            var contentContainer = elementFactory.CreateContainer(parent, ContainerStyles.PanelNoSpacing, "", "");
            // Lets the content area take the parent's remaining space below the title.
            contentContainer.style.flexGrow = 1f;
            var buttonContainer = elementFactory.CreateScrollView(contentContainer, ScrollViewMode.Vertical, ScrollViewStyles.Thin, "","");
            buttonContainer.AddToClassList(MENU_PAGE_BUTTON_CONTAINER_STYLE_NAME);
            // Button list, separator and page container are added in this order, which sets their
            // layout order inside the content container.
            var seperator = elementFactory.CreateSeperatorVertical(contentContainer);
            var pageByPageContainer = elementFactory.CreateContainer(contentContainer, ContainerStyles.PanelPaddingAll, "", "");
            // The page container grows to fill whatever space the button list leaves.
            pageByPageContainer.style.flexGrow = 1f;
            return new UIMenuPage(elementFactory, localizationSystem, buttonContainer, pageByPageContainer);
        }
    }
}

using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.UI;

namespace WorldBuilder.UI
{
    /// <summary>
    /// Used to handle UI element creation.
    /// </summary>
    public class UILabelFactory
    {
        private const string STANDARD_TEXT_STYLE_NAME = "text-standard";
        private const string WINDOW_TITLE_TEXT_STYLE_NAME = "text-title-window";
        private const string SECTION_TITLE_TEXT_STYLE_NAME = "text-title-section";
        private const string SMALL_LABEL_TEXT_STYLE_NAME = "text-label-small";
        private const string FANCY_SMALL_LABEL_TEXT_STYLE_NAME = "text-label-fancy-small";
        private const string MEDIUM_SIZE_TEXT_STYLE_NAME = "text-medium-size";

        /// <summary>
        /// Creates a Text element.
        /// </summary>
        /// <param name="parent">The parent to add the text element to.</param>
        /// <param name="text">The text of the text element.</param>
        /// <param name="styles">The style(s) of the text element.</param>
        /// <param name="name">The name of the text element.</param>
        /// <param name="tooltip">The tooltip of the text element.</param>
        /// <returns>The text element.</returns>
        public Label CreateLabel(VisualElement parent, string text, LabelStyles styles = LabelStyles.Standard, string name = "", string tooltip = "")
        {
            var label = new Label();
            label.name = name;
            label.text = text;
            label.tooltip = tooltip;

            // The parent is optional. With null the label is returned unattached.
            parent?.Add(label);
            // Only the first matching flag in this order is applied, so a combined value gets a
            // single class. For example, Title | SmallLabel yields only the section title class.
            if (IsStyle(LabelStyles.Standard, styles))
            {
                label.AddToClassList(STANDARD_TEXT_STYLE_NAME);
            }
            else if (IsStyle(LabelStyles.Window, styles))
            {
                label.AddToClassList(WINDOW_TITLE_TEXT_STYLE_NAME);
            }
            else if (IsStyle(LabelStyles.Title, styles))
            {
                label.AddToClassList(SECTION_TITLE_TEXT_STYLE_NAME);
            }
            else if (IsStyle(LabelStyles.SmallLabel, styles))
            {
                label.AddToClassList(SMALL_LABEL_TEXT_STYLE_NAME);
            }
            else if (IsStyle(LabelStyles.MediumSize, styles))
            {
                label.AddToClassList(MEDIUM_SIZE_TEXT_STYLE_NAME);
            }
            else if (IsStyle(LabelStyles.FancySmallLine, styles))
            {
                label.AddToClassList(FANCY_SMALL_LABEL_TEXT_STYLE_NAME);
            }

            return label;
        }

        private bool IsStyle(LabelStyles checkStyle, LabelStyles styles)
        {
            return (styles & checkStyle) != LabelStyles.None;
        }
    }
}

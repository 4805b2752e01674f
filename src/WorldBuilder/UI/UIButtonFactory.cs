/*
 * Builds UI Toolkit buttons and styles them by adding USS class names chosen from a ButtonStyles
 * flag set. CreateButton is the single public entry point. It tests the flags in a fixed order,
 * passes the button to one styling routine for its group (standard, text, icon or banner), and
 * then adds margin classes. Buttons with an icon and a horizontal label are built separately by
 * CreateIconAndTextButton. The routines only add classes, inline background styles or child
 * elements, and the class keeps no state between calls.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    public class UIButtonFactory
    {
        /// <summary>
        /// These class names are added to buttons as they are. Each one has to match a selector in
        /// the loaded style sheets, so renaming one here without renaming the selector leaves that
        /// part of the button unstyled.
        /// </summary>
        private const string STANDARD_BUTTON_BASE_STYLE_NAME = "button-standard-base";
        private const string STANDARD_BUTTON_PRIMARY_STYLE_NAME = "button-standard-primary";
        private const string STANDARD_BUTTON_SECONDARY_STYLE_NAME = "button-standard-secondary";
        private const string STANDARD_BUTTON_CONFIRM_STYLE_NAME = "button-standard-confirm";
        private const string STANDARD_BUTTON_WARNING_STYLE_NAME = "button-standard-warning";
        private const string STANDARD_BUTTON_ERROR_STYLE_NAME = "button-standard-error";
        private const string STANDARD_BUTTON_MINIMIZED_STYLE_NAME = "button-standard-minimized";
        private const string STANDARD_BUTTON_TOOLBAR_STYLE_NAME = "button-toolbar";
        private const string STANDARD_BUTTON_MENU_STYLE_NAME = "button-menu-standard";

        private const string TEXT_BUTTON_BASE_STYLE_NAME = "button-text-base";
        private const string TEXT_BUTTON_PRIMARY_STYLE_NAME = "button-text-primary";
        private const string TEXT_BUTTON_SECONDARY_STYLE_NAME = "button-text-secondary";
        private const string TEXT_BUTTON_CONFIRM_STYLE_NAME = "button-text-confir";
        private const string TEXT_BUTTON_WARNING_STYLE_NAME = "button-text-warning";
        private const string TEXT_BUTTON_ERROR_STYLE_NAME = "button-text-error";

        private const string ICON_BUTTON_BASE_STYLE_NAME = "button-icon-standard-base";
        private const string ICON_BUTTON_SOLID_STYLE_NAME = "button-icon-solid-base";
        /// <summary>
        /// This class goes on the child icon element inside a solid button, not on the button
        /// itself.
        /// </summary>
        private const string ICON_BUTTON_SOLID_ICON_STYLE_NAME = "button-icon-solid-base__icon";
        private const string ICON_BUTTON_SMALL_STYLE_NAME = "button-icon-small";
        private const string ICON_BUTTON_MEDIUM_STYLE_NAME = "button-icon-medium";
        private const string ICON_BUTTON_LARGE_STYLE_NAME = "button-icon-large";

        private const string BUTTON_MARGIN_TOP_STYLE_NAME = "button-margin-top";
        private const string BUTTON_MARGIN_RIGHT_STYLE_NAME = "button-margin-right";
        private const string BUTTON_MARGIN_BOTTOM_STYLE_NAME = "button-margin-bottom";
        private const string BUTTON_MARGIN_LEFT_STYLE_NAME = "button-margin-left";

        private const string BUTTON_MARGIN_TOP_HALF_STYLE_NAME = "button-margin-top-half";
        private const string BUTTON_MARGIN_RIGHT_HALF_STYLE_NAME = "button-margin-right-half";
        private const string BUTTON_MARGIN_BOTTOM_HALF_STYLE_NAME = "button-margin-bottom-half";
        private const string BUTTON_MARGIN_LEFT_HALF_STYLE_NAME = "button-margin-left-half";

        private const string BUTTON_SMALL_MARGIN_STYLE_NAME = "button-small-margin";

        private const string BUTTON_ICON_AND_TEXT_BASE_STYLE_NAME = "button-icon-and-text-base";
        private const string BUTTON_ICON_AND_TEXT_LABEL_STYLE_NAME = "button-icon-and-text-label";
        private const string BUTTON_ICON_AND_TEXT_ICON_STYLE_NAME = "button-icon-and-text-icon";

        private const string ICON_AND_SUBCAPTION_STYLE_NAME = "button-icon-and-subcaption";
        private const string ICON_AND_SUBCAPTION_ICON_STYLE_NAME = "button-icon-and-subcaption-icon";
        private const string ICON_AND_SUBCAPTION_CAPTION_STYLE_NAME = "button-icon-and-subcaption-caption";
        private const string ICON_AND_SUBCAPTION_SUBCAPTION_STYLE_NAME = "button-icon-and-subcaption-subcaption";
        private const string ICON_AND_SUBCAPTION_LABEL_CONTAINER_STYLE_NAME = "button-icon-and-subcaption-label-container";

        private const string ICON_NO_TINT_STYLE_NAME = "button-icon-no-tint";

        private const string BUTTON_BANNER_BASE_STYLE_NAME = "button-banner-base";
        private const string BUTTON_BANNER_SELECTION_ENTRY_STYLE_NAME = "button-banner-selection-entry";
        private const string BUTTON_BANNER_SQUARED_STYLE_NAME = "button-banner-squared";
        private const string BUTTON_BANNER_NAME_LABEL_STYLE_NAME = "button-banner-name-label"; 

        /// <summary>
        /// When parent is not null, the returned button is already attached to it. Group checks run
        /// in this order, and only the first match applies: IconLabelHorizontal, DefaultButton,
        /// TextButton, any of Icon/Solid/IconLabelVertical, any of Banner/Squared, otherwise
        /// default styling. For example, TextButton | Icon gets only text-button classes, and the
        /// icon arguments are ignored.
        /// </summary>
        public Button CreateButton(VisualElement parent, string labelText, ButtonStyles styles = ButtonStyles.Default, string name = "", string tooltip = "", Texture2D iconTexture = null, Sprite iconSprite = null, string subCaption = "")
        {
            //special case first -  create out of group
            if (IsStyle(ButtonStyles.IconLabelHorizontal, styles))
            {
                // This returns early, so the margin step at the end of this method happens inside
                // CreateIconAndTextButton instead. subCaption is not passed on.
                return CreateIconAndTextButton(parent, labelText, styles, name, tooltip, iconTexture, iconSprite);
            }

            // Text is set before styling. The vertical-label and banner routines later clear it
            // and show labelText in child labels instead.
            Button result = new Button
            {
                name = name,
                text = labelText,
                tooltip = tooltip
            };

            //ECS Problems because of templates -  dont attach if no parent available
            parent?.Add(result);

            // Only one of these branches runs, so group flags never combine. Flags outside the
            // chosen group, such as colour or size, are read by that group's routine.
            if (IsStyle(ButtonStyles.DefaultButton, styles))
            {
                ApplyDefaultButtonStyles(result, styles);
            }
            else if (IsStyle(ButtonStyles.TextButton, styles))
            {
                ApplyTextButtonStyles(result, styles);
            }
            else if (IsStyle(ButtonStyles.Icon, styles) || IsStyle(ButtonStyles.Solid, styles) || IsStyle(ButtonStyles.IconLabelVertical, styles))
            {
                // labelText and subCaption are passed so the vertical icon layout can build its
                // own caption labels.
                ApplyIconButtonStyles(result, styles, iconTexture, iconSprite, labelText, subCaption);
            }
            else if (IsStyle(ButtonStyles.Banner, styles) || IsStyle(ButtonStyles.Squared, styles))
            {
                ApplyBannerButtonStyles(result, styles, iconTexture, iconSprite, labelText);
            }
            else //fall back to default style
            {
                // This branch is reached when no group flag is set, so a button with only colour
                // or margin flags still gets the standard base class.
                ApplyDefaultButtonStyles(result, styles);
            }

            // Margins do not depend on the group and are applied last to every button built in
            // this method.
            ApplyMargin(styles, result);

            return result;
        }

        private bool IsStyle(ButtonStyles checkStyle, ButtonStyles styles)
        {
            return (styles & checkStyle) != 0;
        }

        /// <summary>
        /// Adds the base class and at most one colour class. Minimized is tested separately, so it
        /// stacks with a colour: Primary | Minimized adds three classes.
        /// </summary>
        private void ApplyDefaultButtonStyles(Button button, ButtonStyles styles)
        {
            button.AddToClassList(STANDARD_BUTTON_BASE_STYLE_NAME);
            ApplyColour(button, styles);

            if (IsStyle(ButtonStyles.Minimized, styles))
            {
                button.AddToClassList(STANDARD_BUTTON_MINIMIZED_STYLE_NAME);
            }
        }

        /// <summary>
        /// Adds at most one class. The first set flag in the order Primary, Secondary, Confirm,
        /// Warning, Error, Toolbar, MenuButton wins, and the rest are skipped. For example, Warning
        /// | Toolbar adds only the warning class. With none of these flags set, no colour class is
        /// added. Solid icon buttons use this method too.
        /// </summary>
        private void ApplyColour(Button button, ButtonStyles styles)
        {
            if (IsStyle(ButtonStyles.Primary, styles))
            {
                button.AddToClassList(STANDARD_BUTTON_PRIMARY_STYLE_NAME);
                return;
            }

            if (IsStyle(ButtonStyles.Secondary, styles))
            {
                button.AddToClassList(STANDARD_BUTTON_SECONDARY_STYLE_NAME);
                return;
            }

            if (IsStyle(ButtonStyles.Confirm, styles))
            {
                button.AddToClassList(STANDARD_BUTTON_CONFIRM_STYLE_NAME);
                return;
            }

            if (IsStyle(ButtonStyles.Warning, styles))
            {
                button.AddToClassList(STANDARD_BUTTON_WARNING_STYLE_NAME);
                return;
            }

            if (IsStyle(ButtonStyles.Error, styles))
            {
                button.AddToClassList(STANDARD_BUTTON_ERROR_STYLE_NAME);
                return;
            }

            if (IsStyle(ButtonStyles.Toolbar, styles))
            {
                button.AddToClassList(STANDARD_BUTTON_TOOLBAR_STYLE_NAME);
                return;
            }

            if (IsStyle(ButtonStyles.MenuButton, styles))
            {
                button.AddToClassList(STANDARD_BUTTON_MENU_STYLE_NAME);
                return;
            }
        }

        /// <summary>
        /// Text buttons use their own class set instead of ApplyColour and ignore Toolbar,
        /// MenuButton and Minimized. Precedence is Primary, Secondary, Confirm, Warning, Error, and
        /// at most one colour class is added after the base.
        /// </summary>
        private void ApplyTextButtonStyles(Button button, ButtonStyles styles)
        {
            button.AddToClassList(TEXT_BUTTON_BASE_STYLE_NAME);

            if (IsStyle(ButtonStyles.Primary, styles))
            {
                button.AddToClassList(TEXT_BUTTON_PRIMARY_STYLE_NAME);
                return;
            }

            if (IsStyle(ButtonStyles.Secondary, styles))
            {
                button.AddToClassList(TEXT_BUTTON_SECONDARY_STYLE_NAME);
                return;
            }

            if (IsStyle(ButtonStyles.Confirm, styles))
            {
                button.AddToClassList(TEXT_BUTTON_CONFIRM_STYLE_NAME);
                return;
            }

            if (IsStyle(ButtonStyles.Warning, styles))
            {
                button.AddToClassList(TEXT_BUTTON_WARNING_STYLE_NAME);
                return; 
            }

            if (IsStyle(ButtonStyles.Error, styles))
            {
                button.AddToClassList(TEXT_BUTTON_ERROR_STYLE_NAME);
                return;
            }
        }

        /// <summary>
        /// Exactly one of the three branches runs, because CreateButton only calls this method when
        /// Icon, Solid or IconLabelVertical is set, with precedence in that order. In every branch
        /// a texture takes priority over a sprite, and when both are null no image is set.
        /// </summary>
        private void ApplyIconButtonStyles(Button button, ButtonStyles styles, Texture2D iconTexture, Sprite iconSprite, string caption = "", string subCaption = "")
        {
            // The icon becomes the button's own background, and the button text is left unchanged
            // on top of it.
            if (IsStyle(ButtonStyles.Icon, styles))
            {
                button.AddToClassList(ICON_BUTTON_BASE_STYLE_NAME);
                if (iconTexture != null)
                {
                    button.style.backgroundImage = iconTexture;
                }
                else if (iconSprite != null)
                {
                    button.style.backgroundImage = new StyleBackground(iconSprite);
                }
            }
            else if (IsStyle(ButtonStyles.Solid, styles))
            {
                // Solid buttons take the standard colour classes. Their icon sits in a child
                // element, so the button's background stays free for that colour.
                button.AddToClassList(ICON_BUTTON_SOLID_STYLE_NAME);
                ApplyColour(button, styles);

                var icon = new VisualElement { name = "Icon" };
                // With picking ignored, pointer events go to the button, so clicking the icon
                // still triggers it.
                icon.pickingMode = PickingMode.Ignore;
                icon.AddToClassList(ICON_BUTTON_SOLID_ICON_STYLE_NAME);
                button.Add(icon); 
                if (iconTexture != null)
                {
                    icon.style.backgroundImage = iconTexture;
                }
                else if (iconSprite != null)
                {
                    icon.style.backgroundImage = new StyleBackground(iconSprite);
                }

                // NoColor only marks the child icon; the button keeps its colour class.
                if (IsStyle(ButtonStyles.NoColor, styles))
                {
                    icon.AddToClassList(ICON_NO_TINT_STYLE_NAME);
                }
            }
            else if (IsStyle(ButtonStyles.IconLabelVertical, styles))
            {
                button.AddToClassList(ICON_AND_SUBCAPTION_STYLE_NAME);

                var icon = new VisualElement { name = "Icon" };
                // Picking is ignored for the same reason as in the solid layout, so clicks on the
                // icon reach the button.
                icon.pickingMode = PickingMode.Ignore;
                icon.AddToClassList(ICON_AND_SUBCAPTION_ICON_STYLE_NAME);
                button.Add(icon);
                if (iconTexture != null)
                {
                    icon.style.backgroundImage = iconTexture;
                }
                else if (iconSprite != null)
                {
                    icon.style.backgroundImage = new StyleBackground(iconSprite);
                }

                // The built-in text is cleared so the caption appears only through the label
                // below, not twice.
                button.text = "";
                // Caption and sub-caption share one container, so the style sheet can lay them out
                // as a unit next to the icon.
                var labelContainer = new VisualElement();
                labelContainer.AddToClassList(ICON_AND_SUBCAPTION_LABEL_CONTAINER_STYLE_NAME);
                button.Add(labelContainer);

                var labelCaption = new Label();
                labelCaption.text = caption;
                labelCaption.AddToClassList(ICON_AND_SUBCAPTION_CAPTION_STYLE_NAME);
                labelContainer.Add(labelCaption);

                var labelSubCaption = new Label();
                labelSubCaption.text = subCaption;
                labelSubCaption.AddToClassList(ICON_AND_SUBCAPTION_SUBCAPTION_STYLE_NAME);
                labelContainer.Add(labelSubCaption);

                if (IsStyle(ButtonStyles.NoColor, styles))
                {
                    icon.AddToClassList(ICON_NO_TINT_STYLE_NAME);
                }
            }
  

            // With NoSizeStyle set, no size class is added at all. Otherwise every icon variant
            // gets exactly one.
            if (!IsStyle(ButtonStyles.NoSizeStyle, styles))
            {
                ApplySizeStyle(button, styles);
            }
        }

        /// <summary>
        /// A missing size is treated as Medium. styles is a copy of an enum value, so OR-ing in
        /// Medium does not change the caller's flags. Precedence is Small, Medium, Large: Small |
        /// Large adds only the small class.
        /// </summary>
        private void ApplySizeStyle(Button button, ButtonStyles styles)
        {
            if (!IsStyle(ButtonStyles.Small, styles) && !IsStyle(ButtonStyles.Medium, styles) && !IsStyle(ButtonStyles.Large, styles))
            {
                styles = styles | ButtonStyles.Medium;
            }

            if (IsStyle(ButtonStyles.Small, styles))
            {
                button.AddToClassList(ICON_BUTTON_SMALL_STYLE_NAME);
                return;
            }

            if (IsStyle(ButtonStyles.Medium, styles))
            {
                button.AddToClassList(ICON_BUTTON_MEDIUM_STYLE_NAME);
                return;
            }

            if (IsStyle(ButtonStyles.Large, styles))
            {
                button.AddToClassList(ICON_BUTTON_LARGE_STYLE_NAME);
                return;
            }
        }

        /// <summary>
        /// A texture takes priority over a sprite for the background. The image is scaled to 70% of
        /// the button on both axes and pinned to the top, which leaves space below it.
        /// </summary>
        private void ApplyBannerButtonStyles(Button button, ButtonStyles styles, Texture2D iconTexture, Sprite iconSprite, string labelText)
        {
            if (iconTexture != null)
            {
                button.style.backgroundImage = iconTexture;
            }
            else if (iconSprite != null)
            {
                button.style.backgroundImage = new StyleBackground(iconSprite);
            }

            button.style.backgroundSize = new BackgroundSize(Length.Percent(70), Length.Percent(70));
            button.style.backgroundPositionY = new StyleBackgroundPosition(new BackgroundPosition(BackgroundPositionKeyword.Top));

            button.AddToClassList(BUTTON_BANNER_BASE_STYLE_NAME);

            // This empty element has flexGrow 1 and takes up the free space, pushing the name
            // label to the far end of the button's main axis.
            var placeholder = new VisualElement();
            placeholder.style.flexGrow = 1;
            button.Add(placeholder);

            var nameLabel = new Label();
            button.Add(nameLabel);
            nameLabel.AddToClassList(BUTTON_BANNER_NAME_LABEL_STYLE_NAME);
            nameLabel.text = labelText;

            // Clearing the text stops labelText from showing twice, once from the button and once
            // from nameLabel.
            button.text = "";

            // Squared and SelectionEntry are modifiers added on top of the banner base, and both
            // can be present at once.
            if (IsStyle(ButtonStyles.Squared, styles))
            {
                button.AddToClassList(BUTTON_BANNER_SQUARED_STYLE_NAME);
            }

            if (IsStyle(ButtonStyles.SelectionEntry, styles))
            {
                button.AddToClassList(BUTTON_BANNER_SELECTION_ENTRY_STYLE_NAME);
            }
        }

        /// <summary>
        /// Each flag is tested on its own and the classes accumulate. Full and half margins for the
        /// same side can both be added, and nothing here resolves the overlap.
        /// </summary>
        private void ApplyMargin(ButtonStyles styles, Button button)
        {
            if (IsStyle(ButtonStyles.MarginTop, styles))
            {
                button.AddToClassList(BUTTON_MARGIN_TOP_STYLE_NAME);
            }
            if (IsStyle(ButtonStyles.MarginRight, styles))
            {
                button.AddToClassList(BUTTON_MARGIN_RIGHT_STYLE_NAME);
            }
            if (IsStyle(ButtonStyles.MarginBottom, styles))
            {
                button.AddToClassList(BUTTON_MARGIN_BOTTOM_STYLE_NAME);
            }
            if (IsStyle(ButtonStyles.MarginLeft, styles))
            {
                button.AddToClassList(BUTTON_MARGIN_LEFT_STYLE_NAME);
            }

            if (IsStyle(ButtonStyles.MarginTopHalf, styles))
            {
                button.AddToClassList(BUTTON_MARGIN_TOP_HALF_STYLE_NAME);
            }
            if (IsStyle(ButtonStyles.MarginRightHalf, styles))
            {
                button.AddToClassList(BUTTON_MARGIN_RIGHT_HALF_STYLE_NAME);
            }
            if (IsStyle(ButtonStyles.MarginBottomHalf, styles))
            {
                button.AddToClassList(BUTTON_MARGIN_BOTTOM_HALF_STYLE_NAME);
            }
            if (IsStyle(ButtonStyles.MarginLeftHalf, styles))
            {
                button.AddToClassList(BUTTON_MARGIN_LEFT_HALF_STYLE_NAME);
            }

            if (IsStyle(ButtonStyles.SmallMargin, styles))
            {
                button.AddToClassList(BUTTON_SMALL_MARGIN_STYLE_NAME);
            }
        }

        /// <summary>
        /// The text is shown by a child Label placed after an icon element, and the button's own
        /// text is left empty. The method reuses the standard base, colour and Minimized classes,
        /// then adds the icon-and-text class and the margins, because CreateButton returned before
        /// its own margin step.
        /// </summary>
        private Button CreateIconAndTextButton(VisualElement parent, string labelText, ButtonStyles styles, string name = "", string tooltip = "", Texture2D iconTexture = null, Sprite iconSprite = null)
        {
            Button result = new Button
            {
                name = name,
                tooltip = tooltip
            };

            //ECS Problems because of templates -  dont attach if no parent available
            parent?.Add(result);

            ApplyDefaultButtonStyles(result, styles);
            result.AddToClassList(BUTTON_ICON_AND_TEXT_BASE_STYLE_NAME);

            // The icon is added before the label, so it comes first in the button's child order.
            var icon = new VisualElement();
            icon.AddToClassList(BUTTON_ICON_AND_TEXT_ICON_STYLE_NAME);
            if (iconTexture != null)
            {
                icon.style.backgroundImage = iconTexture;
            }
            else if (iconSprite != null)
            {
                icon.style.backgroundImage = new StyleBackground(iconSprite);
            }
            result.Add(icon);

            var label = new Label();
            label.text = labelText;
            label.AddToClassList(BUTTON_ICON_AND_TEXT_LABEL_STYLE_NAME);
            result.Add(label);

            ApplyMargin(styles, result);
            return result;
        }
    }
}

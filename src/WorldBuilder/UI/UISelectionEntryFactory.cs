using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.UI;

namespace WorldBuilder.UI
{
    /// <summary>
    /// Used to handle UI element creation.
    /// </summary>
    public class UISelectionEntryFactory
    {
        private const string SELECTION_ENTRY_BUTTON_BASE_STYLE_NAME = "button-selection-entry-base";
        private const string SELECTION_ENTRY_BUTTON_STYLE_NAME = "button-selection-entry";
        private const string SELECTION_ENTRY_NAME_LABEL = "label-selection-entry";
        private const string SELECTION_ENTRY_ACTIVE_LABEL = "label-active-selection-entry"; 
        
        /// <summary>
        /// Creates a selection entry.
        /// </summary>
        /// <param name="containerFactory">The container ui element factory to create container elements.</param>
        /// <param name="utilityFactory">The utility ui element factory to create utility elements.</param>
        /// <param name="buttonFactory">The button factory to create button elements.</param>
        /// <param name="parent">The parent to add the entry to.</param>
        /// <param name="texture">The texture to use for the entry.</param>
        /// <param name="isSelected">Whether or not the entry is selected.</param>
        /// <param name="buttonStyles">The style of the button.</param>
        /// <param name="selectionGroup">An optional selection group to group the entry with.</param>
        /// <param name="name">The name of the entry.</param>
        /// <param name="selectedLabelText">The text of the label displayed when the entry is selected.</param>
        /// <returns>The selection entry this element handles internally.</returns>
        public IUISelectionEntry CreateSelectionEntry(UIContainerFactory containerFactory, UIUtilityFactory utilityFactory, UIButtonFactory buttonFactory, VisualElement parent, Texture2D texture, bool isSelected, ButtonStyles buttonStyles, string name, string selectedLabelText, IUISelectionGroup selectionGroup = null, bool selfDeselectionEnabled = true, string subCaption = "")
        {
            Button button = null;
            // Unique entries are built by the button factory with the name and sub caption. All
            // other styles get a bare button whose texture fills it, cropped to keep its aspect.
            if (IsStyle(ButtonStyles.Unique, buttonStyles))
            {
                button = buttonFactory.CreateButton(parent, name, buttonStyles, "", "", texture, null, subCaption);
            }
            else
            {
                button = new Button();
                parent?.Add(button);
                button.AddToClassList(SELECTION_ENTRY_BUTTON_BASE_STYLE_NAME);
                button.AddToClassList(SELECTION_ENTRY_BUTTON_STYLE_NAME);
                button.style.backgroundImage = texture;
                button.style.unityBackgroundScaleMode = ScaleMode.ScaleAndCrop;
            }

            // Reached only when the button factory yields null. Callers then receive null and must
            // check for it.
            if (button is null)
            {
                Debug.LogError("Couldn't create Selection Entry. Button is null.");
                return null;
            }

            UISelectionEntry selectionEntry = null;

            // A group overrides the selfDeselectionEnabled argument: a group that requires a
            // selection disables self-deselection.
            if(selectionGroup is not null)
            {
                selfDeselectionEnabled = !selectionGroup.IsSelectionRequired;
            }

            if (IsStyle(ButtonStyles.Unique, buttonStyles))
            {
                // Unique entries have no selected-label container, selected label or name label,
                // so these are passed as null.
                selectionEntry = new UISelectionEntry(button, null, null, null, selfDeselectionEnabled, buttonStyles);
            }
            else
            {
                // Children are added in this order: container, active label, zero-height spacer,
                // name label. The active label goes on the button, not inside the container.
                var selectedLabelContainer = containerFactory.CreateContainer(button, ContainerStyles.PanelUpperAlignedPaddingAll, "", "");
                var selectedLabel = new Label();
                selectedLabel.name = "ActiveLabel";
                selectedLabel.AddToClassList(SELECTION_ENTRY_ACTIVE_LABEL);
                selectedLabel.text = selectedLabelText;
                button.Add(selectedLabel);
                utilityFactory.CreateSpaceVertical(button, 0f);
                var buttonNameLabel = new Label();
                button.Add(buttonNameLabel);
                buttonNameLabel.AddToClassList(SELECTION_ENTRY_NAME_LABEL);
                buttonNameLabel.text = name;

                selectionEntry = new UISelectionEntry(button, selectedLabelContainer, selectedLabel, buttonNameLabel, selfDeselectionEnabled, buttonStyles);
            }

            // The initial state is set before the entry joins the group.
            if (isSelected)
            {
                selectionEntry.Select(false);
            }
            else
            {
                selectionEntry.Unselect(false);
            }

            if(selectionGroup is not null)
            {
                selectionGroup.AddEntry(selectionEntry);
            }

            return selectionEntry;
        }

        /// <summary>
        /// Creates a selection group.
        /// </summary>
        /// <returns>The Selection Group.</returns>
        /// <param name="isSelectionRequired">True if a selection in the group is required at all times, false if it does not. If true, Deselecting a selected entry will result in no changes.</param>
        public IUISelectionGroup CreateSelectionGroup(bool isSelectionRequired = true)
        {
            return new UISelectionGroup(isSelectionRequired);
        }

        private bool IsStyle(ButtonStyles checkStyle, ButtonStyles styles)
        {
            return (styles & checkStyle) != ButtonStyles.None;
        }
    }
}

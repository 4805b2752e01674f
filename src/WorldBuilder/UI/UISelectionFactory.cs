using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Plugins;
using WorldBuilder.Signals;
using WorldBuilder.UI;

namespace WorldBuilder.UI
{
    /// <summary>
    /// Used to handle Selection and Switching UI element creation.
    /// </summary>
    public class UISelectionFactory
    {        
        private const string ENTRY_SELECTION_LIST_STYLE_NAME = "list-selection-entry";

        private const string CONTAINER_SELECTION_TAB_STYLE_NAME = "tab-selection-container";
        private const string CONTAINER_SELECTION_TAB_INSPECTOR_STYLE_NAME = "tab-selection-container-inspector";
        private const string ENTRY_SELECTION_TAB_STYLE_NAME = "tab-selection-button";
        private const string LEFT_ENTRY_SELECTION_TAB_STYLE_NAME = "tab-selection-button-left";
        private const string RIGHT_ENTRY_SELECTION_TAB_STYLE_NAME = "tab-selection-button-right";
        private const string SELECTED_ENTRY_SELECTION_TAB_STYLE_NAME = "tab-selection-button-selected";
        private const string ICON_ENTRY_SELECTION_TAB_STYLE_NAME = "tab-selection-button-icon";
        private const string ICON_LARGE_ENTRY_SELECTION_TAB_STYLE_NAME = "tab-selection-button-icon-large";
        private const string INSPECTOR_ENTRY_STYLE_NAME = "data-component-inspector-entry";

        /// <summary>
        /// Creates a scrollable selection list.
        /// </summary>
        /// <param name="parent">The parent to add the tab container to.</param>
        /// <param name="scrollViewFactory">The ScrollViewFactory to create a scroll view within the selection element.</param>
        /// <param name="scrollViewMode">The ScrollViewMode type of the selection.</param>
        /// <param name="scrollViewStyle">The Style to use for this scroll view.</param>
        /// <param name="name">The name of the selection element.</param>
        /// <returns>The List Selection.</returns>
        public IUISelection CreateSelectionList(VisualElement parent, UIScrollViewFactory scrollViewFactory, ScrollViewMode scrollViewMode = ScrollViewMode.Vertical, ScrollViewStyles scrollViewStyle = ScrollViewStyles.Thin, string name = "")
        {
            var scrollView = scrollViewFactory.CreateScrollView(parent, scrollViewMode, scrollViewStyle, name, "");

            // Scrollbars are forced visible only on the axes this mode scrolls. The other axis
            // keeps whatever the scroll view factory set.
            if (scrollViewMode == ScrollViewMode.Vertical || scrollViewMode == ScrollViewMode.VerticalAndHorizontal)
                scrollView.verticalScrollerVisibility = ScrollerVisibility.AlwaysVisible;

            if (scrollViewMode == ScrollViewMode.Horizontal || scrollViewMode == ScrollViewMode.VerticalAndHorizontal)
                scrollView.horizontalScrollerVisibility = ScrollerVisibility.AlwaysVisible;

            return new UISelection(this, scrollView);
        }

        /// <summary>
        /// Creates a tab group for a selection between multiple panel contents.
        /// </summary>
        /// <param name="parent">The parent to add the tab container to.</param>
        /// <returns>The tab selection.</returns>
        public IUISelection CreateTabSelection(VisualElement parent, bool isMultiSelection = false, string name = "")
        {
            var container = new VisualElement();
            container.name = name;
            parent?.Add(container);
            container.AddToClassList(CONTAINER_SELECTION_TAB_STYLE_NAME);

            // Single and multi selection share the same container and style class. Only the
            // controller type differs.
            if (isMultiSelection)
            {
                return new UITabMultiSelection(this, container);
            }
            else
            {
                return new UITabSelection(this, container);
            }
        }

        /// <summary>
        /// Creates a tab group for a selection between multiple panel contents in Inspector Customiszation.
        /// </summary>
        /// <param name="parent">The parent to add the tab container to.</param>
        /// <returns>The tab selection.</returns>
        public IUISelection CreateInspectorTabSelection(IReferenceProvider referenceProvider, UISignalConnectorFactory signalConnectorFactory, VisualElement parent, bool isMultiSelection = false, string name = "", SignalConnector signalConnector = null)
        {
            // The inspector variant wraps the tab container in a row so an optional signal
            // connector can sit beside it. The returned selection controls only the inner
            // container.
            var outerContainer = new VisualElement();
            outerContainer.name = name;
            outerContainer.style.flexDirection = FlexDirection.Row;
            outerContainer.AddToClassList(INSPECTOR_ENTRY_STYLE_NAME);

            var innerContainer = new VisualElement();
            innerContainer.AddToClassList(CONTAINER_SELECTION_TAB_INSPECTOR_STYLE_NAME);
            innerContainer.style.flexGrow = 1f;
            outerContainer?.Add(innerContainer);

            if (signalConnector is not null)
            {
                // The connector is added after the inner container, so it follows the tabs in the
                // row.
                signalConnectorFactory.CreateSignalConnector(referenceProvider, outerContainer, signalConnector);
            }

            // The outer container is attached to the parent only after its children are in place.
            parent?.Add(outerContainer);
            if (isMultiSelection)
            {
                return new UITabMultiSelection(this, innerContainer);
            }
            else
            {
                return new UITabSelection(this, innerContainer);
            }
        }

        /// <summary>
        /// Creates a selection entry in a selection tab group.
        /// </summary>
        /// <param name="parent">The parent to add the selection entry to.</param>
        /// <param name="label">The label text displayed for the selection.</param>
        /// <param name="callback">The callback of the button.</param>
        /// <returns>The selection button.</returns>
        public Button CreateSelectionListEntry(ScrollView scrollView, string label, System.Action callback)
        {
            var button = new Button();
            button.text = label;
            // The callback is subscribed to clicked. A null callback subscribes nothing.
            button.clicked += callback;
            // Unlike the tab entries, this goes into the scroll view. A null scroll view leaves
            // the button unattached.
            scrollView?.Add(button);
            button.AddToClassList(ENTRY_SELECTION_LIST_STYLE_NAME);
            return button;
        }

        /// <summary>
        /// Creates a selection entry in a selection tab group.
        /// </summary>
        /// <param name="parent">The parent to add the selection entry to.</param>
        /// <param name="label">The label text displayed for the selection.</param>
        /// <param name="callback">The callback of the button.</param>
        /// <returns>The selection button.</returns>
        public Button CreateSelectionTabEntry(VisualElement parent, string label, System.Action callback)
        {
            var button = new Button();
            button.text = label;
            button.clicked += callback;
            parent?.Add(button);
            button.AddToClassList(ENTRY_SELECTION_TAB_STYLE_NAME);
            return button;
        }

        /// <summary>
        /// Creates a selection entry using an icon in a selection tab group.
        /// </summary>
        /// <param name="parent">The parent to add the selection entry to.</param>
        /// <param name="tooltipKey">The localized tooltip of the selection entry button.</param>
        /// <param name="texture">The texture used as an icon.</param>
        /// <param name="callback">The callback of the button.</param>
        /// <returns>The selection button.</returns>
        public Button CreateSelectionTabEntry(VisualElement parent, string tooltipKey, Texture2D icon, System.Action callback, SelectionIconSize iconSize = SelectionIconSize.Default)
        {
            Button button = new Button();
            // The key string is assigned as the tooltip as-is. No lookup happens here.
            button.tooltip = tooltipKey;
            button.clicked += callback;
            
            parent?.Add(button);
            button.AddToClassList(ENTRY_SELECTION_TAB_STYLE_NAME);

            VisualElement iconContainer = new VisualElement();
            button.Add(iconContainer);

            // Only Large selects the large icon class. Any other size uses the default.
            if (iconSize == SelectionIconSize.Large)
            {
                iconContainer.AddToClassList(ICON_LARGE_ENTRY_SELECTION_TAB_STYLE_NAME);
            }
            else
            {
                iconContainer.AddToClassList(ICON_ENTRY_SELECTION_TAB_STYLE_NAME);
            }

            iconContainer.style.backgroundImage = icon;
            // The icon ignores pointer picking, so presses on it reach the button and the click
            // still fires.
            iconContainer.pickingMode = PickingMode.Ignore;

            return button;
        }

        /// <summary>
        /// Finalized a tab group styles by properly adding the left and right ends and removing existing ones.
        /// </summary>
        /// <param name="buttons">The tab buttons to apply the style to.</param>
        public void ApplyTabButtonsEndStyles(List<Button> buttons)
        {
            // The end classes are first cleared from every button, so earlier ends do not keep
            // their rounded styles after tabs are added, removed or reordered.
            foreach (var button in buttons)
            {
                button.RemoveFromClassList(LEFT_ENTRY_SELECTION_TAB_STYLE_NAME);
                button.RemoveFromClassList(RIGHT_ENTRY_SELECTION_TAB_STYLE_NAME);
            }
            // The list must hold at least one button, or the index access throws. With a single
            // button it gets both the left and the right class.
            buttons[0].AddToClassList(LEFT_ENTRY_SELECTION_TAB_STYLE_NAME);
            buttons[buttons.Count - 1].AddToClassList(RIGHT_ENTRY_SELECTION_TAB_STYLE_NAME);
        }

        /// <summary>
        /// Toggles a button style between unselected and selected if the button is part of the tab group.
        /// </summary>
        /// <param name="button">The button element to toggle styles for.</param>
        public void ToggleTabButtonSelectionStyle(Button button)
        {
            // This flips the class rather than setting it, so a second call restores the previous
            // look. Callers must keep the calls paired with the real selection state.
            button.ToggleInClassList(SELECTED_ENTRY_SELECTION_TAB_STYLE_NAME);
        }
    }
}

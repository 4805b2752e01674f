/*
 * Builds a modal picker inside the document's "HUD" element, with one button per publishing plugin
 * that the plugin provider returns and a Cancel row beneath them. CreateWindow adds a background
 * blocker to that parent and hangs the whole window off the blocker. Show and Hide only toggle the
 * blocker's display, while CloseWindow detaches it from the parent and forgets it. Clicking a
 * plugin button closes the picker first, then asks that plugin to open its own target-creation
 * flow. A later CreateWindow call on the same parent removes the earlier blocker before building a
 * new one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UIElements;
using WorldBuilder.Core;
using WorldBuilder.Plugins;
using WorldBuilder.Plugins.UI;

namespace WorldBuilder.UI
{
    public class UICreatePublishingTargetWindow
    {
        private const string PARENT_NAME = "HUD";
        private const string BACKGROUND_BLOCKER_STYLE_NAME = "background-blocker";
        private const string WINDOW_STYLE_NAME = "window-create-publishing-target";
        private const string CREATE_PUBLISHING_BUTTON_STYLE_NAME = "button-create-publishing-target";
        private const string CREATE_PUBLISHING_LABEL_STYLE_NAME = "label-create-publishing-target";
        private const string CREATE_PUBLISHING_ICON_STYLE_NAME = "icon-create-publishing-target";
        private const string CREATE_PUBLISHING_COLORED_ICON_STYLE_NAME = "icon-colored-create-publishing-target";

        /// <summary>
        /// Root of everything this class builds. It is null before CreateWindow runs and again
        /// after CloseWindow, and Show and Hide then do nothing.
        /// </summary>
        private VisualElement m_BackgroundBlocker;
        private VisualElement m_Window;
        private VisualElement m_Parent;

        public void CreateWindow(IReferenceProvider referenceProvider,
           UIDocument document)
        {
            // Missing inputs make the call a no-op. If no "HUD" element is found, nothing is built
            // and any earlier blocker stays where it was.
            if (referenceProvider == null ||
               document == null)
            {
                return;
            }

            m_Parent = document.rootVisualElement.Q(PARENT_NAME);

            if (m_Parent != null)
            {
                // Dropping the previous blocker first stops repeated CreateWindow calls from
                // stacking several pickers under the parent.
                if (m_BackgroundBlocker != null)
                    m_Parent.Remove(m_BackgroundBlocker);

                m_BackgroundBlocker = new VisualElement();
                m_BackgroundBlocker.AddToClassList(BACKGROUND_BLOCKER_STYLE_NAME);
                m_Parent.Add(m_BackgroundBlocker);

                // The window is parented to the blocker, so removing the blocker in CloseWindow
                // also takes the window, scroll view and buttons out of the tree.
                m_Window = referenceProvider.ElementFactory.CreateWindow(m_BackgroundBlocker, WindowStyles.Default, "CreatePublishingTarget", false);
                m_Window.AddToClassList(WINDOW_STYLE_NAME);
                m_Window.style.position = Position.Relative;
                m_Window.BringToFront();

                var contentContainer = referenceProvider.ElementFactory.CreateContainer(m_Window, ContainerStyles.ForceContent | ContainerStyles.Border, "", "");
                var publishingSystemsScrollView = referenceProvider.ElementFactory.CreateScrollView(contentContainer, ScrollViewMode.Horizontal, ScrollViewStyles.scollViewVeryHighBorder, "", "");

                // A flex grow of 0 keeps the plugin row at its content size instead of stretching
                // to fill the container.
                publishingSystemsScrollView.style.flexGrow = 0;
                publishingSystemsScrollView.horizontalScrollerVisibility = ScrollerVisibility.AlwaysVisible;

                // The plugin row is built before the bottom container, so Cancel ends up below the
                // plugin buttons in the window.
                CreateSelection(referenceProvider, publishingSystemsScrollView);
                CreateBottomContainer(referenceProvider, m_Window);

                Show();
            }
        }

        /// <summary>
        /// Hiding keeps the elements attached, so Show can reveal the same picker again; only
        /// CloseWindow detaches them.
        /// </summary>
        public void Hide()
        {
            if (m_BackgroundBlocker == null)
            {
                return;
            }

            m_BackgroundBlocker.style.display = DisplayStyle.None;
        }

        public void Show()
        {
            if (m_BackgroundBlocker == null)
            {
                return;
            }

            m_BackgroundBlocker.style.display = DisplayStyle.Flex;
        }

        /// <summary>
        /// Adds one button per plugin in the order GetPlugins yields them. With no plugins, the
        /// scroll view stays empty and only Cancel does anything.
        /// </summary>
        private void CreateSelection(IReferenceProvider referenceProvider,
           ScrollView scrollView)
        {
            var _ = referenceProvider.ElementFactory.CreateSelectionGroup(true);
            var project = (Project)referenceProvider.Project;
            var publishingSystems = referenceProvider.PluginProvider.GetPlugins<IPublishing>();

            foreach (var publishingPlugin in publishingSystems)
            {
                var button = CreateButton(scrollView, publishingPlugin);
                // Each lambda captures its own iteration's plugin. The picker is removed before
                // the plugin's flow opens, so the two windows are never up together.
                button.clicked += () =>
                {
                    CloseWindow();
                    publishingPlugin.OpenCreatePublishingTarget();
                };
            }
        }

        private void CreateBottomContainer(IReferenceProvider referenceProvider,
           VisualElement parent)
        {
            if (referenceProvider == null ||
               parent == null)
            {
                return;
            }

            var elementFactory = referenceProvider.ElementFactory;
            var mainContainer = elementFactory.CreateContainer(parent, ContainerStyles.HorizontalContainer | ContainerStyles.ClearBackground, "", "");

            elementFactory.CreateSpaceHorizontal(mainContainer, 0);
            var cancelButton = elementFactory.CreateButton(mainContainer, "Cancel", ButtonStyles.primaryButton, "", "");
            cancelButton.clicked += CloseWindow;
            cancelButton.style.marginRight = 10;
        }

        /// <summary>
        /// The null check makes a second call harmless. Clearing the field makes later Show and
        /// Hide calls no-ops until CreateWindow builds a new picker.
        /// </summary>
        private void CloseWindow()
        {
            if (m_Parent == null ||
                m_BackgroundBlocker == null)
            {
                return;
            }

            m_Parent.Remove(m_BackgroundBlocker);
            m_BackgroundBlocker = null;
        }

        /// <summary>
        /// The button holds an icon element, drawn from the plugin's Icon, followed by a label with
        /// PluginName. An extra icon class is added depending on the plugin's IconIsColored flag.
        /// </summary>
        private Button CreateButton(ScrollView scrollView, IPublishing publishingPlugin)
        {
            var button = new Button();
            scrollView.Add(button);
            button.AddToClassList(CREATE_PUBLISHING_BUTTON_STYLE_NAME);

            var circle = new VisualElement();
            button.Add(circle);
            circle.style.backgroundImage = publishingPlugin.Icon;
            circle.AddToClassList(CREATE_PUBLISHING_ICON_STYLE_NAME);

            if (!publishingPlugin.IconIsColored)
            {
                circle.AddToClassList(CREATE_PUBLISHING_COLORED_ICON_STYLE_NAME);
            }

            var label = new Label();
            button.Add(label);
            label.AddToClassList(CREATE_PUBLISHING_LABEL_STYLE_NAME);
            label.text = publishingPlugin.PluginName;

            return button;
        }
    }
}

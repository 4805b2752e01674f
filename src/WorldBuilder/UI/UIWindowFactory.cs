/*
 * Builds a window as a VisualElement tree whose structure and USS classes follow a WindowStyles
 * flag set. An optional darkened blocking layer is created first and takes the place of parent, so
 * the window becomes its child and goes away with it when the layer closes. Header, content and
 * footer children are added in that order and named "header", "content" and "footer", so callers
 * can look them up by name. The method returns the window itself in every case.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    public class UIWindowFactory
    {
        // ================================================================
        // STYLE CLASS CONSTANTS - Window Styles
        // ================================================================
        private const string SIMPLE_WINDOW_STYLE_NAME = "window-simple";
        private const string WINDOW_TRANSITION_STYLE_NAME = "window-transition-base";

        private const string STANDARD_WINDOW_STYLE_NAME = "window-standard";

        private const string HORIZONTAL_STYLE_NAME = "window-horizontal";

        private const string HEADER_STYLE_NAME = "window-header";
        private const string HEADER_PADDING_STYLE_NAME = "window-header-padding";

        private const string CONTENT_CONTAINER_STYLE_NAME = "window-content-container";

        private const string FOOTER_STYLE_NAME = "window-footer";
        private const string FOOTER_PADDING_STYLE_NAME = "window-footer-padding";

        private const string COMPACT_STYLE_NAME = "window-compact";
        private const string DARKENED_BLOCKING_LAYER_STYLE_NAME = "window-darkened-blocking-layer";
        private const string ASSET_IMPORT_SELECTION_STYLE_NAME = "window-asset-import-selection";

        // ================================================================
        // WINDOW FACTORY METHODS
        // ================================================================
        public VisualElement CreateWindow(VisualElement parent,  WindowStyles styles, string name = "", bool isAnimated = true)
        {
            // Should we create a blocking layer?
            if (IsStyle(WindowStyles.DarkenedBlockingLayer, styles))
            {
                VisualElement blockingLayer = CreateBlockingLayer(parent);
                blockingLayer.AddToClassList(DARKENED_BLOCKING_LAYER_STYLE_NAME);
                parent?.Add(blockingLayer);
                // From here on the window goes into the layer, not the original parent; the
                // returned element is still the window, not the layer.
                parent = blockingLayer;
            }

            // Create the window.
            VisualElement window = new VisualElement();
            window.name = name;
            parent?.Add(window);
            window.AddToClassList(SIMPLE_WINDOW_STYLE_NAME);

            // Add styles.
            if (isAnimated)
            {
                // isAnimated only adds the transition base class; any animation comes from the
                // stylesheet.
                window.AddToClassList(WINDOW_TRANSITION_STYLE_NAME);
            }

            // Window styles.
            if (IsStyle(WindowStyles.Standard, styles))
            {
                window.AddToClassList(STANDARD_WINDOW_STYLE_NAME);
            }

            if (IsStyle(WindowStyles.Header, styles))
            {
                VisualElement headerElement = new VisualElement();
                headerElement.name = "header";
                headerElement.AddToClassList(HEADER_STYLE_NAME);

                if (IsStyle(WindowStyles.HeaderPadding, styles))
                {
                    headerElement.AddToClassList(HEADER_PADDING_STYLE_NAME);
                }

                window.Add(headerElement);
            }

            // A content element exists only when a header or footer does; e.g. Header alone gives
            // header then content, and Footer alone gives content then footer.
            if (IsStyle(WindowStyles.Header, styles) || IsStyle(WindowStyles.Footer, styles))
            {
                VisualElement contentElement = new VisualElement();
                contentElement.name = "content";

                // Scrollable only holds back the content container class here; no scroll view is
                // created.
                if (IsStyle(WindowStyles.Scrollable, styles) == false)
                {
                    contentElement.AddToClassList(CONTENT_CONTAINER_STYLE_NAME);
                }

                if (IsStyle(WindowStyles.Horizontal, styles))
                {
                    contentElement.AddToClassList(HORIZONTAL_STYLE_NAME);
                }

                window.Add(contentElement);
            }
            else if (IsStyle(WindowStyles.Horizontal, styles))
            {
                // With no header or footer, Horizontal is applied to the window itself instead of
                // to a content element.
                window.AddToClassList(HORIZONTAL_STYLE_NAME);
            }

            if (IsStyle(WindowStyles.Footer, styles))
            {
                VisualElement footerElement = new VisualElement();
                footerElement.name = "footer";
                footerElement.AddToClassList(FOOTER_STYLE_NAME);

                // FotterPadding is only checked inside the Footer branch, just as HeaderPadding is
                // only checked inside the Header branch.
                if (IsStyle(WindowStyles.FotterPadding, styles))
                {
                    footerElement.AddToClassList(FOOTER_PADDING_STYLE_NAME);
                }

                window.Add(footerElement);
            }

            if (IsStyle(WindowStyles.Compact, styles))
            {
                window.AddToClassList(COMPACT_STYLE_NAME);
            }

            return window;
        }

        // ================================================================
        // PRIVATE HELPER METHODS
        // ================================================================
        private bool IsStyle(WindowStyles checkStyle, WindowStyles styles)
        {
            return (styles & checkStyle) != 0;
        }

        /// <summary>
        /// The handlers capture the original parent, so closing removes the layer, and the window
        /// inside it, from that element.
        /// </summary>
        private VisualElement CreateBlockingLayer(VisualElement parent)
        {
            VisualElement blockingLayer = new VisualElement();
            blockingLayer.name = "DarkenedBlockingLayer";

            blockingLayer.RegisterCallback<MouseDownEvent>(evt =>
            {
                // AtTarget limits closing to clicks on the layer itself; clicks inside the window
                // reach the layer only while bubbling up and are ignored.
                if (evt.propagationPhase == PropagationPhase.AtTarget)
                {
                    parent?.Remove(blockingLayer);
                }
            });

            blockingLayer.RegisterCallback<KeyDownEvent> (evt =>
            {
                // An Escape key press that reaches the layer also closes it, whatever element it
                // started from.
                if (evt.keyCode == KeyCode.Escape)
                {
                    parent?.Remove(blockingLayer);
                }
            });

            return blockingLayer;
        }
    }
}

/*
 * Builds UI Toolkit scroll views: CreateScrollView sets the name, tooltip and mode, attaches the
 * view to an optional parent, and adds one stylesheet class chosen from the style flags.
 */
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.UI;

namespace WorldBuilder
{
    public class UIScrollViewFactory
    {
        private const string STANDARD_SCROLL_VIEW_STYLE_NAME = "scroll-view-standard";
        private const string FRAMED_SCROLL_VIEW_STYLE_NAME = "scroll-view-framed";

        public ScrollView CreateScrollView(VisualElement parent,
            ScrollViewMode scrollViewMode,
            ScrollViewStyles style = ScrollViewStyles.Standard,
            string name = "",
            string tooltip = "")
        {
            ScrollView scrollView = new ScrollView();
            scrollView.name = name;
            scrollView.tooltip = tooltip;
            scrollView.mode = scrollViewMode;

            // A null parent leaves the view detached; it is still returned.
            parent?.Add(scrollView);

            // Standard is tested first, so a value with both the Standard and Framed bits gets
            // only the standard class.
            if (IsStyle(ScrollViewStyles.Standard, style))
            {
                scrollView.AddToClassList(STANDARD_SCROLL_VIEW_STYLE_NAME);
            }
            else if (IsStyle(ScrollViewStyles.Framed, style))
            {
                scrollView.AddToClassList(FRAMED_SCROLL_VIEW_STYLE_NAME);
            }

            return scrollView;
        }

        private bool IsStyle(ScrollViewStyles checkStyle, ScrollViewStyles styles)
        {
            // True when the two values share any set bit.
            return (styles & checkStyle) != 0;
        }
    }
}

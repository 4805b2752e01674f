using System;

namespace WorldBuilder.UI
{
    /// <summary>
    /// A button of a popup (see <see cref="PopupSystem"/>). The popup reads <see cref="onClick"/> when the button is clicked,
    /// so it may be set after the popup is shown.
    /// </summary>
    public class PopupButton
    {
        /// <summary>
        /// type chooses the button's look; several PopupButtonType names share one look.
        /// </summary>
        public PopupButtonType type;
        public string label;
        public Action onClick;
        /// <summary> Clicking the button closes its popup. </summary>
        public bool onClickClosePopup = true;
    }
}

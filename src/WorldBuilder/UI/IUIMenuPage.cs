using System;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    /// <summary>
    /// A page with a column of section buttons; each opens its own panel.
    /// </summary>
    public interface IUIMenuPage
    {
        /// <summary>
        /// name is the key for OpenMenuItem and DeregisterMenuItem; the localized variant takes a
        /// localization key for the label.
        /// </summary>
        void RegisterMenuItem(string name, string buttonLabel, string tooltip, Action<bool, VisualElement> onOpenCloseItem = null);
        void RegisterMenuItemLocalized(string name, string buttonLabelKey, string tooltip, Action<bool, VisualElement> onOpenCloseItem = null);
        void DeregisterMenuItem(string name);
        bool OpenMenuItem(string name);
    }
}

using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    /// <summary>
    /// The incoming/outgoing signal buttons of an inspector entry.
    /// </summary>
    public interface IUISignalConnector
    {
        VisualElement Root { get; }
        /// <summary>
        /// Re-applies the button styles; call it when the signals they show change.
        /// </summary>
        void RefreshButtonStyles();
    }
}

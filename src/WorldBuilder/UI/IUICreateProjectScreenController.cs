using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    /// <summary>The create-project screen; plugins add buttons to its button bar.</summary>
    public interface IUICreateProjectScreenController
    {
        /// <summary>
        /// Exposed so plugins can add their own buttons to the screen.
        /// </summary>
        VisualElement ButtonBar { get; }

        void Show();
    }
}

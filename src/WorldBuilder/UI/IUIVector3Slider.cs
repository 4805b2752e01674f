using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    /// <summary>
    /// Three sliders for the x, y and z of a vector.
    /// </summary>
    public interface IUIVector3Slider
    {
        Slider X { get; }
        Slider Y { get; }
        Slider Z { get; }
        /// <summary>
        /// Root contains all three sliders; add Root to place them together.
        /// </summary>
        VisualElement Root { get; }
    }
}

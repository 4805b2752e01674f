using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    /// <summary>
    /// A colour swatch button; clicking it opens the colour picker on its colour.
    /// </summary>
    public interface IUIColorField
    {
        Button Button { get; }
        VisualElement Root { get; }
        Color GetColor();
        void ChangeColor(Color color);
        /// <summary>
        /// This and the next two methods configure the colour picker that this field opens, not the
        /// field itself.
        /// </summary>
        void SetColorPickerWindowOffset(Vector2 offset);
        void SetColorPickerParent(VisualElement parent);
        void ResetColorPickerParent();
    }
}

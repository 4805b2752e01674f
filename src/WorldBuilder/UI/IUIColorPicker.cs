using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    /// <summary>
    /// The colour picker window; it edits the colour of an external colour field.
    /// </summary>
    public interface IUIColorPicker
    {
        /// <summary>
        /// Starts from the given colour; edits go to the field set with SetExternalColorField.
        /// </summary>
        void Show(Color color);
        void SetExternalColorField(IUIColorField colorField);
        void SetWindowOffset(Vector2 offset);
        void SetParent(VisualElement newParent);
    }
}

/*
 * A colour swatch button with an optional label that keeps its current colour in one field and
 * shows it as the button's background. A click registers this field with the colour picker
 * controller and opens the picker on the stored colour. ChangeColor updates the stored colour and
 * the swatch, then invokes the callback. The three colour-picker methods pass window offset and
 * parent settings on to the controller, and do nothing when no controller was given.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    /// <summary>
    /// A colour swatch (with an optional label); clicking it opens the colour picker on its colour.
    /// Every colour change is handed to the callback.
    /// </summary>
    public class UIColorField : IUIColorField
    {
        public Button Button => m_Button;
        public VisualElement Root => m_Root;

        private readonly VisualElement m_Root;
        private readonly Button m_Button;
        private readonly UIColorPickerController m_ColorPickerController;
        private readonly Action<Color> m_Callback;
        private Color m_Color;

        public UIColorField(Color color, VisualElement parent, UIColorPickerController colorPickerController, UILabelFactory labelFactory, LabelStyles labelStyle, Action<Color> callback, string label)
        {
            m_ColorPickerController = colorPickerController;
            m_Callback = callback;
            m_Color = color;

            m_Root = new VisualElement { name = "ColorField" };
            m_Root.style.flexDirection = FlexDirection.Row;
            // The root is only attached when a parent is given; without one, the caller must add
            // Root itself.
            parent?.Add(m_Root);

            if (!string.IsNullOrEmpty(label))
            {
                // The label is added before the button, so in the row layout it sits to the left
                // of the swatch.
                labelFactory?.CreateLabel(m_Root, label, labelStyle);
            }

            m_Button = new Button { name = "ColorFieldButton" };
            m_Button.style.backgroundColor = color;
            m_Button.clicked += () =>
            {
                // Without a controller the click does nothing, and the field only changes through
                // ChangeColor.
                if (m_ColorPickerController == null)
                {
                    return;
                }
                m_ColorPickerController.SetExternalColorField(this);
                // Show gets m_Color rather than the constructor's colour, so the picker opens on
                // the latest colour set through ChangeColor.
                m_ColorPickerController.Show(m_Color);
            };
            m_Root.Add(m_Button);
        }

        public Color GetColor()
        {
            return m_Color;
        }

        public void ChangeColor(Color color)
        {
            m_Color = color;
            m_Button.style.backgroundColor = color;
            // The callback runs on every call, even when the colour is unchanged; a null callback
            // is skipped.
            m_Callback?.Invoke(color);
        }

        public void SetColorPickerWindowOffset(Vector2 offset)
        {
            m_ColorPickerController?.SetWindowOffset(offset);
        }

        public void SetColorPickerParent(VisualElement parent)
        {
            m_ColorPickerController?.SetParent(parent);
        }

        public void ResetColorPickerParent()
        {
            m_ColorPickerController?.ResetParent();
        }
    }
}

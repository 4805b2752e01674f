/*
 * Raises OnSearch with the text field's current value when Return or keypad Enter is pressed in
 * the field, or when the button is clicked. The container is only stored for callers.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    public class UISearchField : IUISearchField
    {
        VisualElement m_Container;
        TextField m_TextField;
        Button m_Button;

        public VisualElement Container => m_Container;
        public TextField TextField => m_TextField;
        public Button Button => m_Button;

        public event Action<string> OnSearch;

        public UISearchField(VisualElement container, TextField textField, Button button)
        {
            m_Container = container;

            m_TextField = textField;
            m_TextField.RegisterCallback<KeyDownEvent>(evt =>
            {
                // Both the main Return key and keypad Enter trigger a search; other keys are left
                // to the field.
                if (evt.keyCode == KeyCode.Return || evt.keyCode == KeyCode.KeypadEnter)
                {
                    OnSearch?.Invoke(m_TextField.value);
                }
            });

            m_Button = button;
            // Reads the constructor's textField argument, the same object stored in m_TextField.
            m_Button.clicked += () => OnSearch?.Invoke(textField.value);
        }
    }
}

/*
 * Wraps a button as one selectable entry. A click toggles the selected flag, swaps a style class
 * on the button, hides the top element and shows the active label (or the reverse), then raises
 * OnSelect or OnUnselect. Select and Unselect can also be called directly with invoke false, which
 * changes state and visuals without raising either event. When self-deselection is off, clicking a
 * selected entry does nothing, so only a direct Unselect call clears it.
 */
using UnityEngine.UIElements;
using System;

namespace WorldBuilder.UI
{
    public class UISelectionEntry : IUISelectionEntry
    {
        public event Action<IUISelectionEntry> OnSelect;
        public event Action<IUISelectionEntry> OnUnselect;
        public bool IsSelected { get { return m_IsSelected; } }
        public VisualElement TopElement { get { return m_TopElement; } }

        /// <summary>
        /// Select and Unselect must choose the same class from the style flags, so the class that
        /// is removed matches the one that was added.
        /// </summary>
        private const string CURRENT_SELECTION_ENTRY_BUTTON_STYLE_NAME = "button-current-selection-entry";
        private const string CURRENT_SELECTION_ENTRY_BUTTON_ICON_SUBCAPTION_STYLE_NAME = "button-icon-and-subcaption-current-selection-entry";
        private VisualElement m_Root;
        private VisualElement m_TopElement;
        private Label m_ActiveLabel;
        private Label m_NameLabel;
        
        private ButtonStyles m_ButtonStyles;
        private bool m_IsSelected;
        /// <summary>
        /// When false, a click on an entry that is already selected is ignored.
        /// </summary>
        private bool m_IsSelfDeselectionEnabled = true;

        public UISelectionEntry(Button root, VisualElement topElement, Label activeLabel, Label nameLabel, bool isSelfDeselectionEnabled, ButtonStyles styles)
        {
            m_Root = root;
            m_TopElement = topElement;
            m_ActiveLabel = activeLabel;
            m_NameLabel = nameLabel;
            m_IsSelfDeselectionEnabled = isSelfDeselectionEnabled;
            m_ButtonStyles = styles;

            // The click handler is attached once here and is never detached by this class.
            root.clicked += ToggleSelection;
        }

        /// <summary>
        /// With invoke false, the flag, class and element visibility still change, but OnSelect is
        /// not raised.
        /// </summary>
        public void Select(bool invoke=true)
        {
            m_IsSelected = true;
            if (IsStyle(ButtonStyles.WithIconAndSubcaption, m_ButtonStyles))
            {
                m_Root.AddToClassList(CURRENT_SELECTION_ENTRY_BUTTON_ICON_SUBCAPTION_STYLE_NAME);
            }
            else
            {
                m_Root.AddToClassList(CURRENT_SELECTION_ENTRY_BUTTON_STYLE_NAME);
            }

            // The top element and the active label are optional, and a null one is skipped.
            if (m_TopElement != null)
            {
                m_TopElement.style.display = DisplayStyle.None;
            }
            if (m_ActiveLabel != null)
            {
                m_ActiveLabel.style.display = DisplayStyle.Flex;
            }

            if (invoke)
            {
                OnSelect?.Invoke(this);
            }
        }

        public void Unselect(bool invoke=true)
        {
            m_IsSelected = false;
            if (IsStyle(ButtonStyles.WithIconAndSubcaption, m_ButtonStyles))
            {
                m_Root.RemoveFromClassList(CURRENT_SELECTION_ENTRY_BUTTON_ICON_SUBCAPTION_STYLE_NAME);
            }
            else
            {
                m_Root.RemoveFromClassList(CURRENT_SELECTION_ENTRY_BUTTON_STYLE_NAME);
            }

            if (m_TopElement != null)
            {
                m_TopElement.style.display = DisplayStyle.Flex;
            }
            if (m_ActiveLabel != null)
            {
                m_ActiveLabel.style.display = DisplayStyle.None;
            }

            if (invoke)
            {
                OnUnselect?.Invoke(this);
            }
        }

        public void ToggleSelection()
        {
            // Trace: selected with self-deselection off returns here; selected with it on goes to
            // Unselect; unselected always goes to Select, whatever the flag.
            if (m_IsSelected && !m_IsSelfDeselectionEnabled)
            {
                return;
            }

            if (m_IsSelected)
            {
                Unselect();
            }
            else
            {
                Select();
            }
        }

        private bool IsStyle(ButtonStyles checkStyle, ButtonStyles styles)
        {
            return (styles & checkStyle) != 0;
        }
    }
}

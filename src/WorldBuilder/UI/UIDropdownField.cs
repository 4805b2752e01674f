/*
 * A dropdown made of a button and a ScrollView of entry buttons that stays detached until it is
 * shown. AddEntry fills the list and can set the button's text. Clicking the button toggles the
 * list by adding it to, or removing it from, the scroll view parent, placed against the button's
 * world bound. Choosing an entry sets the button text, detaches the list, then runs the entry's
 * action and after it the shared selected callback.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Plugins;

namespace WorldBuilder.UI
{
    /// <summary>
    /// A button showing the chosen entry; clicking it opens the list of entries below it (above it for a drop-up)
    /// in the scroll view parent. Choosing an entry shows it, calls its action and then the selected callback.
    /// </summary>
    public class UIDropdownField : IUIDropdownField
    {
        private const string STANDARD_DROPDOWN_FIELD_STYLE_NAME = "dropdown-field-standard";
        private const string FANCY_DROPDOWN_FIELD_STYLE_NAME = "dropdown-field-fancy";
        private const string INSPECTOR_DROPDOWN_FIELD_STYLE_NAME = "dropdown-field-inspector";
        private const string ENTRY_LIST_STYLE_NAME = "dropdown-field-entry-list";
        private const string ENTRY_STYLE_NAME = "dropdown-field-entry";

        /// <summary>
        /// Root is the button alone; the entry list is never placed under it.
        /// </summary>
        public VisualElement Root => m_Button;

        private readonly Button m_Button;
        private readonly ScrollView m_EntryList;
        private readonly VisualElement m_ScrollViewParent;
        private readonly Action m_SelectedCallback;
        private readonly bool m_IsDropup;

        public UIDropdownField(IReferenceProvider referenceProvider, VisualElement parent, VisualElement scrollViewParent, Action selectedCallback, DropdownStyles styles, bool isDropup)
        {
            m_ScrollViewParent = scrollViewParent;
            m_SelectedCallback = selectedCallback;
            m_IsDropup = isDropup;

            m_Button = new Button { name = "DropdownField" };
            // The flags are checked in order, so Fancy together with Inspector gets only the fancy
            // class, and Standard is the fallback.
            if ((styles & DropdownStyles.Fancy) != 0)
            {
                m_Button.AddToClassList(FANCY_DROPDOWN_FIELD_STYLE_NAME);
            }
            else if ((styles & DropdownStyles.Inspector) != 0)
            {
                m_Button.AddToClassList(INSPECTOR_DROPDOWN_FIELD_STYLE_NAME);
            }
            else
            {
                m_Button.AddToClassList(STANDARD_DROPDOWN_FIELD_STYLE_NAME);
            }
            m_Button.clicked += ToggleEntryList;
            // The button is attached only when a parent is given.
            parent?.Add(m_Button);

            m_EntryList = new ScrollView(ScrollViewMode.Vertical) { name = "DropdownFieldEntries" };
            m_EntryList.AddToClassList(ENTRY_LIST_STYLE_NAME);
            // Absolute positioning lets the list float over the parent's other content instead of
            // taking space in its layout.
            m_EntryList.style.position = Position.Absolute;
        }

        public void AddEntry(string label, bool isSelected, object contextObject, Action onSelect)
        {
            // The context object is stored as the entry's userData; nothing here reads it back.
            Button entry = new Button { name = label, text = label, userData = contextObject };
            entry.AddToClassList(ENTRY_STYLE_NAME);
            entry.clicked += () =>
            {
                m_Button.text = label;
                m_EntryList.RemoveFromHierarchy();
                onSelect?.Invoke();
                m_SelectedCallback?.Invoke();
            };
            m_EntryList.Add(entry);

            // If several entries are marked selected, the last one added sets the button text; if
            // none is, the button stays empty until a choice is made.
            if (isSelected)
            {
                m_Button.text = label;
            }
        }

        private void ToggleEntryList()
        {
            // Having a parent means the list is showing, so a second click hides it.
            if (m_EntryList.parent != null)
            {
                m_EntryList.RemoveFromHierarchy();
                return;
            }
            // Without a scroll view parent the list has nowhere to go, and the click does nothing.
            if (m_ScrollViewParent == null)
            {
                return;
            }

            Rect bound = m_Button.worldBound;
            // A drop-down anchors at the button's bottom edge and a drop-up at its top edge,
            // converted into the scroll view parent's local space.
            Vector2 position = m_ScrollViewParent.WorldToLocal(new Vector2(bound.xMin, m_IsDropup ? bound.yMin : bound.yMax));
            m_EntryList.style.left = position.x;
            // The list is given the button's width, so its entries line up under or over it.
            m_EntryList.style.width = bound.width;
            if (m_IsDropup)
            {
                // For a drop-up, bottom is the distance from the parent's bottom edge, so the list
                // grows upwards: a parent height of 500 and y of 300 gives a bottom of 200.
                m_EntryList.style.bottom = m_ScrollViewParent.layout.height - position.y;
            }
            else
            {
                m_EntryList.style.top = position.y;
            }
            m_ScrollViewParent.Add(m_EntryList);
            // Brought to front so the list draws above the scroll view parent's other children.
            m_EntryList.BringToFront();
        }
    }
}

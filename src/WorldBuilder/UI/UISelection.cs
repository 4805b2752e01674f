/*
 * Single-choice list of buttons in a scroll view, where the selected entry's button is disabled
 * and the others stay enabled. Each button's click handler captures its entry's index when added.
 * Select runs the previously selected entry's unselected callback, then the new entry's selected
 * callback. SelectNoNotify only swaps the button states.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    public class UISelection : IUISelection
    {
        private class Entry
        {
            public Button m_Button;

            public Action m_OnSelected;
            public Action m_OnUnselected;
        };

        UISelectionFactory m_SelectionListFactory = default;
        ScrollView m_ScrollView = default;

        List<Entry> m_Entries = new();
        /// <summary>
        /// -1 means nothing is selected yet.
        /// </summary>
        int m_SelectedIndex = -1;

        public int SelectedIndex => m_SelectedIndex;
        public VisualElement Root => m_ScrollView;

        public UISelection(UISelectionFactory selectionListFactory, ScrollView scrollView)
        {
            m_SelectionListFactory = selectionListFactory;
            m_ScrollView = scrollView;
        }

        public void Add(string label, Action onSelected, Action onUnselected = null, bool hasBorder = false)
        {
            // The new entry's future position in m_Entries, captured by its click handler.
            int index = m_Entries.Count;

            Entry entry = new() { 
                m_Button = m_SelectionListFactory.CreateSelectionListEntry(m_ScrollView, label, () => Select(index)),
                m_OnSelected = onSelected,
                m_OnUnselected = onUnselected
            };
            // A one-pixel border on every side plus a one-pixel side margin.
            if (hasBorder)
            {
                entry.m_Button.style.borderBottomWidth = 1;
                entry.m_Button.style.borderTopWidth = 1;
                entry.m_Button.style.borderLeftWidth = 1;
                entry.m_Button.style.borderRightWidth = 1;
                entry.m_Button.style.marginLeft = new StyleLength(1.0f);
                entry.m_Button.style.marginRight = new StyleLength(1.0f);
            }

            m_Entries.Add(entry);
        }

        public void Add(string tooltipKey, Texture2D icon, Action onSelected, Action onUnselected = null, SelectionIconSize iconSize = SelectionIconSize.Small)
        {
            int index = m_Entries.Count;

            Entry entry = new()
            {
                m_Button = m_SelectionListFactory.CreateSelectionTabEntry(m_ScrollView, tooltipKey, icon, () => Select(index), iconSize),
                m_OnSelected = onSelected,
                m_OnUnselected = onUnselected
            };

            m_Entries.Add(entry);
        }

        public void Clear()
        {
            m_ScrollView?.Clear();
            m_Entries.Clear();
        }

        /// <summary>
        /// Out-of-range indexes are ignored. Reselecting the current index runs that entry's
        /// unselected callback and then its selected callback.
        /// </summary>
        public void Select(int index)
        {
            if (index < 0 || index >= m_Entries.Count)
            {
                return;
            }

            if (SelectedIndex >= 0 && SelectedIndex < m_Entries.Count)
            {
                m_Entries[SelectedIndex].m_Button.SetEnabled(true);
                m_Entries[SelectedIndex].m_OnUnselected?.Invoke();
            }

            m_SelectedIndex = index;
            m_Entries[SelectedIndex].m_Button.SetEnabled(false);

            m_Entries[SelectedIndex].m_OnSelected?.Invoke();
        }

        /// <summary>
        /// Same button state changes as Select but runs neither callback, for syncing the view to
        /// state changed elsewhere.
        /// </summary>
        public void SelectNoNotify(int index)
        {
            if (index < 0 || index >= m_Entries.Count)
            {
                return;
            }

            if (SelectedIndex >= 0 && SelectedIndex < m_Entries.Count)
            {
                m_Entries[SelectedIndex].m_Button.SetEnabled(true);
            }

            m_SelectedIndex = index;
            m_Entries[SelectedIndex].m_Button.SetEnabled(false);
        }
    }
}

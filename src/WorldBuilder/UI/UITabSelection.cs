/*
 * Builds a row of tab buttons with at most one active tab. The active tab's button is disabled so
 * it cannot be clicked again. Switching re-enables the previous button and calls its onUnselected,
 * then disables the new one and calls its onSelected. SelectedIndex starts at -1 for no tab,
 * SelectNoNotify switches buttons without callbacks, and Clear empties the container and entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
	public class UITabSelection : IUISelection
	{
		private class Entry
		{
			public Button m_Button;
			public Action m_OnSelected;
			public Action m_OnUnselected;
		}

		public int SelectedIndex { get { return m_SelectedIndex; } }
		public VisualElement Root { get { return m_Container; } }

		private List<Entry> m_Entries = new List<Entry>();
		private UISelectionFactory m_SelectionListFactory;
		private VisualElement m_Container;
		private int m_SelectedIndex = -1;

		public UITabSelection(UISelectionFactory selectionListFactory, VisualElement container)
		{
			m_SelectionListFactory = selectionListFactory;
			m_Container = container;
		}

		public void Add(string label, Action onSelected, Action onUnselected = null, bool hasBorder = false)
		{
			// The click closure captures this position; for example, the second tab added calls
			// Select(1).
			int index = m_Entries.Count;

			Entry entry = new Entry()
			{
				m_Button = m_SelectionListFactory.CreateSelectionTabEntry(m_Container, label, () => { Select(index); }),
				m_OnSelected = onSelected,
				m_OnUnselected = onUnselected
			};

			// Optional 1-pixel border on all sides, plus 1-pixel side margins.
			if (hasBorder)
			{
				entry.m_Button.style.borderBottomWidth = 1;
				entry.m_Button.style.borderTopWidth = 1;
				entry.m_Button.style.borderLeftWidth = 1;
				entry.m_Button.style.borderRightWidth = 1;

				entry.m_Button.style.marginLeft = 1;
				entry.m_Button.style.marginRight = 1;
			}

			m_Entries.Add(entry);

			// The factory receives every button in the row after each add, not only the new one.
			List<Button> buttons = new List<Button>();
			foreach (var e in m_Entries)
			{
				buttons.Add(e.m_Button);
			}

			m_SelectionListFactory.ApplyTabButtonsEndStyles(buttons);
		}

		public void Add(
			string tooltipKey,
			Texture2D icon,
			Action onSelected,
			Action onUnselected = null,
			SelectionIconSize iconSize = default)
		{
			int index = m_Entries.Count;

			Entry entry = new Entry()
			{
				m_Button = m_SelectionListFactory.CreateSelectionTabEntry(
					m_Container,
					tooltipKey,
					icon,
					() => { Select(index); }, 
					iconSize),
				m_OnSelected = onSelected,
				m_OnUnselected = onUnselected
			};

			m_Entries.Add(entry);

			List<Button> buttons = new List<Button>();
			foreach (var e in m_Entries)
			{
				buttons.Add(e.m_Button);
			}

			m_SelectionListFactory.ApplyTabButtonsEndStyles(buttons);
		}

		public void Clear()
		{
			m_Container?.Clear();
			m_Entries.Clear();
		}

		public void Select(int index)
		{
			if (index < 0 || index >= m_Entries.Count)
			{
				return;
			}

			// The previous tab is re-enabled and notified before the new index is stored. Going
			// from 0 to 2 runs entry 0's onUnselected and then entry 2's onSelected. Selecting the
			// current index runs its onUnselected and then its onSelected again. The range check
			// also covers an index left over after Clear.
			if (SelectedIndex >= 0 && SelectedIndex < m_Entries.Count)
			{
				m_Entries[SelectedIndex].m_Button.SetEnabled(true);
				m_Entries[SelectedIndex].m_OnUnselected?.Invoke();
			}

			m_SelectedIndex = index;
			// A disabled button receives no clicks, so the active tab cannot call Select on
			// itself.
			m_Entries[SelectedIndex].m_Button.SetEnabled(false);
			m_Entries[SelectedIndex].m_OnSelected?.Invoke();
		}

		public void SelectNoNotify(int index)
		{
			if (index < 0 || index >= m_Entries.Count)
			{
				return;
			}

			// Same switch as Select, but neither callback runs.
			if (SelectedIndex >= 0 && SelectedIndex < m_Entries.Count)
			{
				m_Entries[SelectedIndex].m_Button.SetEnabled(true);
			}

			m_SelectedIndex = index;
			m_Entries[SelectedIndex].m_Button.SetEnabled(false);
		}
	}
}

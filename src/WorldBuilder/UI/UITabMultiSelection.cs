/*
 * Builds a row of tab buttons in which each tab toggles on and off on its own. Each entry keeps
 * its own flag and calls its selected or unselected callback on every change. The selection
 * factory creates the buttons, receives the whole row after every Add, and flips a tab's selection
 * style on each toggle. SelectNoNotify flips the flag and style without callbacks, and Clear
 * empties both the container and the entry list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
	public class UITabMultiSelection : IUISelection, IUIMultiSelection
	{
		private class Entry
		{
			public bool m_IsSelected = false;
			public Button m_Button;
			public Action m_OnSelected;
			public Action m_OnUnselected;
		}

		public VisualElement Root { get { return m_Container; } }

		private List<Entry> m_Entries = new List<Entry>();
		private UISelectionFactory m_SelectionListFactory;
		private VisualElement m_Container;

		public UITabMultiSelection(UISelectionFactory selectionListFactory, VisualElement container)
		{
			m_SelectionListFactory = selectionListFactory;
			m_Container = container;
		}

		public void Add(string label, Action onSelected, Action onUnselected = null, bool hasBorder = false)
		{
			// The button's click closure captures this position; for example, the third tab added
			// calls Select(2). After Clear, numbering starts again at 0.
			int index = m_Entries.Count;

			Entry entry = new Entry()
			{
				m_Button = m_SelectionListFactory.CreateSelectionTabEntry(m_Container, label, () => { Select(index); }),
				m_OnSelected = onSelected,
				m_OnUnselected = onUnselected
			};

			// Optional 1-pixel border on all four sides, with 1-pixel left and right margins.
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

			// The whole current row is passed after each add, not just the new button.
			List <Button> buttons = new List<Button>();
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

			var selectedElement = m_Entries[index];
			// Select toggles rather than sets: calling Select(1) twice selects and then unselects
			// tab 1, running onSelected and then onUnselected.
			selectedElement.m_IsSelected = !selectedElement.m_IsSelected;
			// The style is flipped rather than set, so it matches the flag only while the two
			// always change together, as they do here and in SelectNoNotify.
			m_SelectionListFactory.ToggleTabButtonSelectionStyle(selectedElement.m_Button);

			if (selectedElement.m_IsSelected)
			{
				selectedElement.m_OnSelected?.Invoke();
			}
			else
			{
				selectedElement.m_OnUnselected?.Invoke();
			}
		}
		
		public void SelectNoNotify(int index)
		{
			if (index < 0 || index >= m_Entries.Count)
			{
				return;
			}

			var selectedElement = m_Entries[index];
			selectedElement.m_IsSelected = !selectedElement.m_IsSelected;
			m_SelectionListFactory.ToggleTabButtonSelectionStyle(selectedElement.m_Button);
		}
		
		/// <summary>
		/// An out-of-range index reads as unselected.
		/// </summary>
		public bool IsSelectedByIndex(int index)
		{
			if (index < 0 || index >= m_Entries.Count)
			{
				return false;
			}

			return m_Entries[index].m_IsSelected;
		}

		/// <summary>
		/// Icon variant of Add with a tooltip key and no border option; iconSize defaults to the
		/// enum's zero value.
		/// </summary>
		public void Add(string tooltipKey, Texture2D icon, Action onSelected, Action onUnselected = null, SelectionIconSize iconSize = 0)
		{
			int index = m_Entries.Count;

			Entry entry = new Entry()
			{
				m_Button = m_SelectionListFactory.CreateSelectionTabEntry(m_Container, tooltipKey, icon, () => { Select(index); }, iconSize),
				m_OnSelected = onSelected,
				m_OnUnselected = onUnselected
			};

			m_Entries.Add(entry);

			List <Button> buttons = new List<Button>();
			foreach (var e in m_Entries)
			{
				buttons.Add(e.m_Button);
			}

			m_SelectionListFactory.ApplyTabButtonsEndStyles(buttons);
		}
	}
}

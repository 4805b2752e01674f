/*
 * Keeps at most one entry of a set selected. Each added entry's OnSelect is routed to Select,
 * which unselects the previously recorded entry before recording and selecting the new one.
 * Removing the selected entry unselects it and falls back to the first remaining entry.
 */
using System.Collections.Generic;
using WorldBuilder.UI;

namespace WorldBuilder.UI
{
	public class UISelectionGroup : IUISelectionGroup
	{
		public IUISelectionEntry SelectedEntry { get { return m_SelectedEntry; } }
		public bool IsSelectionRequired { get { return m_IsSelectionRequired; } }

		private List<IUISelectionEntry> m_Entries = new List<IUISelectionEntry>();
		private IUISelectionEntry m_SelectedEntry;
		private bool m_IsSelectionRequired = true;

		public UISelectionGroup(bool isSelectionRequired)
		{
			m_IsSelectionRequired = isSelectionRequired;
		}

		public void AddEntry(IUISelectionEntry entry)
		{
			if (entry == null)
			{
				return;
			}

			if (m_Entries.Contains(entry))
			{
				return;
			}

			m_Entries.Add(entry);

			// An entry that is already selected when added replaces the recorded selection
			// directly, without Unselect being called on the earlier one.
			if (entry.IsSelected)
			{
				m_SelectedEntry = entry;
			}

			entry.OnSelect += Select;
		}

		public void RemoveEntry(IUISelectionEntry entry)
		{
			if (entry == null)
			{
				return;
			}

			m_Entries.Remove(entry);
			entry.OnSelect -= Select;

			if (entry == m_SelectedEntry)
			{
				m_SelectedEntry = null;
				entry.Unselect();

				if (m_Entries.Count > 0)
				{
					Select(m_Entries[0]);
				}
			}
		}
		
		public void Select(IUISelectionEntry entry)
		{
			// This check also ends the round trip when entry.Select() raises OnSelect and that
			// event calls back into this method with the same entry.
			if (entry == m_SelectedEntry)
			{
				return;
			}

			m_SelectedEntry?.Unselect();
			// The entry is recorded before entry.Select() so that the re-entrant call above finds
			// it already selected.
			m_SelectedEntry = entry;
			entry.Select();
		}
	}
}

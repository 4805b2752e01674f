using System;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    /// <summary>
    /// A field showing the chosen entry; clicking it opens the list of entries.
    /// </summary>
    public interface IUIDropdownField
    {
        VisualElement Root { get; }
        /// <summary>
        /// contextObject stays with the entry; onSelect runs when that entry is chosen.
        /// </summary>
        void AddEntry(string label, bool isSelected, object contextObject, Action onSelect);
    }
}

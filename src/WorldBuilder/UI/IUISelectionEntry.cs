using System;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    /// <summary>
    /// A button that can be selected and unselected, alone or in a <see cref="IUISelectionGroup"/>.
    /// </summary>
    public interface IUISelectionEntry
    {
        event Action<IUISelectionEntry> OnSelect;
        event Action<IUISelectionEntry> OnUnselect;
        bool IsSelected { get; }
        VisualElement TopElement { get; }
        /// <summary>
        /// Passing false for invoke changes the state without raising OnSelect or OnUnselect.
        /// </summary>
        void Select(bool invoke = true);
        void Unselect(bool invoke = true);
        void ToggleSelection();
    }
}

using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    /// <summary>
    /// A list or tab row of entries of which one (or several) is selected.
    /// </summary>
    public interface IUISelection
    {
        VisualElement Root { get; }
        void Add(string label, Action onSelected, Action onUnselected = null, bool hasBorder = false);
        /// <summary>
        /// Icon entries take a tooltip key instead of a label; iconSize defaults to the enum's zero
        /// value.
        /// </summary>
        void Add(string tooltipKey, Texture2D icon, Action onSelected = null, Action onUnselected = null, SelectionIconSize iconSize = default);
        void Clear();
        void Select(int index);
        void SelectNoNotify(int index);
    }
}

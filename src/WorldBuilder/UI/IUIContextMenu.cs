using System;
using UnityEngine;

namespace WorldBuilder.UI
{
    /// <summary>
    /// A menu of items opened at a position.
    /// </summary>
    public interface IUIContextMenu
    {
        void AddMenuItem(string label, Action action);
        /// <summary>
        /// Add the items before opening; position is where the menu appears.
        /// </summary>
        void Open(Vector2 position);
    }
}

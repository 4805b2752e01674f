using System;
using System.Collections.Generic;
using WorldBuilder.Core.Components;

namespace WorldBuilder.UI
{
    /// <summary>
    /// The tree of the location's objects.
    /// </summary>
    public interface IUIHierarchyTreeView
    {
        /// <summary>
        /// Passes every selected object at once, so one event covers a multi-selection.
        /// </summary>
        event Action<List<ObjectIdentifierData>> OnSelectionChanged;
        void Refresh();
        void Select(List<ObjectIdentifierData> selectedObjects);
    }
}

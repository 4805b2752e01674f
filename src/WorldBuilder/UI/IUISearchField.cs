using System;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    /// <summary>
    /// A text field with a search button.
    /// </summary>
    public interface IUISearchField
    {
        VisualElement Container { get; }
        TextField TextField { get; }
        Button Button { get; }
        /// <summary>
        /// Handlers receive the text to search for.
        /// </summary>
        event Action<string> OnSearch;
    }
}

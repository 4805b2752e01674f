using System.Collections.Generic;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    /// <summary>
    /// A text field showing the path(s) chosen with its file or folder button.
    /// </summary>
    public interface IUIPathsElement
    {
        VisualElement Root { get; }
        TextField TextField { get; }
        /// <summary>
        /// A list, since the button may choose more than one path.
        /// </summary>
        List<string> Paths { get; }
    }
}

using System;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    /// <summary>
    /// A tag chip with a remove button.
    /// </summary>
    public interface IUITag
    {
        VisualElement Root { get; }
        /// <summary>
        /// The action runs when the tag's remove button is clicked.
        /// </summary>
        void AddOnButtonClickAction(Action onClickButton);
    }
}

using System;
using UnityEngine.UIElements;

namespace WorldBuilder.Core
{
    /// <summary>
    /// Calls back when an element is clicked twice in a short time.
    /// </summary>
    public interface IDoubleClickHandler
    {
        /// <summary>
        /// evt is the current mouse-down on element; callback runs only for a double click.
        /// </summary>
        void InvokeCallbackOnDoubleClick(MouseDownEvent evt, VisualElement element, Action callback);
    }
}

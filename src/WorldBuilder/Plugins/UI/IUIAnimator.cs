using System;
using UnityEngine.UIElements;

namespace WorldBuilder.Plugins.UI
{
    /// <summary>
    /// Plays UI animations, e.g. a processing icon until a job is finished.
    /// </summary>
    public interface IUIAnimator
    {
        void AnimateProcessingIcon(VisualElement window, Button button, Func<bool> isFinished, Action onFinished);
    }
}

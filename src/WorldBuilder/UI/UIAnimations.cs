/*
 * Holds shared USS class names for window, tooltip and popup transitions, plus a coroutine that
 * shows a spinning busy icon on a button while some work runs. The coroutine locks the whole
 * window, hides the button text through a class toggle, and rotates the icon each frame until the
 * predicate returns true. It then undoes those steps in reverse order and calls the completion
 * callback.
 */
using System.Collections;
using UnityEngine.UIElements;
using UnityEngine;

namespace WorldBuilder.UI
{
    public static class UIAnimations
    {
        public const string StartWindowTransitionBaseClass = "start-window-transition-base";
        public const string TopSideTransitionClass = "top-side-transition";
        public const string BottomSideTransitionClass = "bottom-side-transition";
        public const string LeftSideTransitionClass = "left-side-transition";
        public const string RightSideTransitionClass = "right-side-transition";
        public const string TransparentTextClass = "transparent-text";
        public const string TooltipEnlargeTransition = "tooltip-enlarge-transition";
        public const string LinkCursorClassName = "link-cursor";
        public const string AssetSelectionWindowTransitionBase = "popup-window-transition-base";
        public const string AssetSelectionWindowTransition = "popup-window-transition";


        /// <summary>
        /// Must be run with StartCoroutine. isFinished is polled once per frame, before each yield,
        /// so the loop ends on the first frame it returns true.
        /// </summary>
        public static IEnumerator ProcessingIconAnimationCoroutine(VisualElement window, Button button, VisualElement icon, System.Func<bool> isFinished, System.Action onFinished)
        {
            UIHelper.SetInteractabilityForVisualElementAndAllItsChildren(window, false, false);
            icon.style.display = DisplayStyle.Flex;
            // The class is toggled, not added, so the matching toggle after the loop puts the
            // button back in whatever class state it started in.
            button.ToggleInClassList(TransparentTextClass);
            while(!isFinished())
            {
                // Scaling by deltaTime gives 90 degrees per second about the z axis whatever the
                // frame rate; at 60 fps each frame adds 1.5 degrees.
                icon.transform.rotation *= Quaternion.Euler(0,0,90*Time.deltaTime);
                yield return null;
            }
            button.ToggleInClassList(TransparentTextClass);
            icon.style.display = DisplayStyle.None;
            UIHelper.SetInteractabilityForVisualElementAndAllItsChildren(window, true, false);
            onFinished?.Invoke();
        }
    }
}

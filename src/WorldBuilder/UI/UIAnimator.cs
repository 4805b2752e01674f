/*
 * Shows a spinning processing icon inside a button until a caller-supplied condition becomes true,
 * and blocks pointer input on the surrounding window meanwhile. AnimateProcessingIcon finds or
 * creates the icon and starts a coroutine. The coroutine hides the button text with a class
 * toggle, rotates the icon each frame and checks isFinished once per frame. When it is done, it
 * reverses those steps and then calls onFinished.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
	public class UIAnimator : MonoBehaviour, Plugins.UI.IUIAnimator
	{
		[SerializeField]
		private VisualTreeAsset m_ProcessingIconTemplate = null;
		private const string PROCESSING_ICON_ELEMENT_NAME = "ProcessingIcon";

		public void AnimateProcessingIcon(VisualElement window, Button button, System.Func<bool> isFinished, System.Action onFinished)
		{
			VisualElement processingIcon = button.Q(PROCESSING_ICON_ELEMENT_NAME);
			// The created icon stays in the button, so later calls find it here and reuse it.
			if (processingIcon == null)
			{
				// Create icon from its tree asset and add it to the buttons hierarchy
				processingIcon = m_ProcessingIconTemplate.CloneTree().Children().First();
				button.Add(processingIcon);
			}

			StartCoroutine(ProcessingIconAnimationCoroutine(window, button, processingIcon, isFinished, onFinished));
		}

		private IEnumerator ProcessingIconAnimationCoroutine(VisualElement window, Button button, VisualElement icon, System.Func<bool> isFinished, System.Action onFinished)
		{
			// Disable button interaction
			UIHelper.SetInteractabilityForVisualElementAndAllItsChildren(window, false);
			
			// Show icon
			icon.style.display = DisplayStyle.Flex;
			// A toggle flips the class, so the second toggle below restores whatever state the
			// button had before.
			button.ToggleInClassList("transparent-text");

			// Loop begin
			while (!isFinished())
			{
				// Scaling by frame time gives 90 degrees per second at any frame rate; a 0.02 s
				// frame adds 1.8 degrees. Rotation is never reset, so it continues from the last
				// angle on reuse.
				icon.transform.rotation *= Quaternion.Euler(0f, 0f, 90f * Time.deltaTime);

				yield return null;
			}

			// Loop end

			// Restore icon and button
			button.ToggleInClassList("transparent-text");
			icon.style.display = DisplayStyle.None;

			// Restore button interaction
			UIHelper.SetInteractabilityForVisualElementAndAllItsChildren(window, true);

			onFinished?.Invoke();
		}
	}
}

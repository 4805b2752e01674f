/*
 * Static helpers that attach validity styling to text fields and toggles through value-changed
 * callbacks. They also switch pointer picking, and optionally the enabled state, for an element
 * and all its descendants.
 */
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
	public static class UIHelper
	{
		/// <summary>
		/// Registers the validation style for given TextField to set "standard-text-field-invalid" if the input is invalid.
		/// </summary>
		/// <param name="textField">The text field to bind.</param>
		/// <param name="validationFunc">Validation function.</param>
		public static void BindValidationToTextField(TextField textField, System.Func<string, bool> validationFunc)
		{
			// The check runs only on value changes, so the current value is not checked when
			// binding.
			textField.RegisterValueChangedCallback(changeEvent =>
			{
				if (validationFunc(changeEvent.newValue))
					textField.RemoveFromClassList("standard-text-field-invalid");
				else
					textField.AddToClassList("standard-text-field-invalid");
			});
		}

		/// <summary>
		/// The toggle is flagged invalid whenever its value differs from the expected value; with
		/// the default true, unchecking it adds the class.
		/// </summary>
		public static void BindValidationToToggle(Toggle toggle, bool value = true)
		{
			toggle.RegisterValueChangedCallback(changeEvent =>
			{
				if (toggle.value == value)
					toggle.RemoveFromClassList("standard-toggle-invalid");
				else
					toggle.AddToClassList("standard-toggle-invalid");
			});
		}

		public static void SetInteractabilityForVisualElementAndAllItsChildren(VisualElement visualElement, bool isInteractable, bool setEnabled = false)
		{
			UQueryBuilder<VisualElement> elements = visualElement.Query<VisualElement>();
			// The matches are collected into a list before any element is changed.
			var elementList = elements.ToList();

			// Ignore stops the element from receiving pointer events without greying it out.
			// SetEnabled, applied only when setEnabled is true, also changes the disabled state.
			visualElement.pickingMode = isInteractable ? PickingMode.Position : PickingMode.Ignore;

			if (setEnabled)
				visualElement.SetEnabled(isInteractable);

			foreach (VisualElement element in elementList)
			{
				element.pickingMode = isInteractable ? PickingMode.Position : PickingMode.Ignore;

				if (setEnabled)
					element.SetEnabled(isInteractable);
			}
		}
	}
}

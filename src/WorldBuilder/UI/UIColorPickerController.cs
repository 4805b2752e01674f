using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
	/// <summary>
	/// Thin wrapper around one picker from the element factory, parented to this document's root.
	/// </summary>
	public class UIColorPickerController : MonoBehaviour
	{
		[SerializeField]
		private Plugins.ReferenceProvider m_ReferenceProvider;
		[SerializeField]
		private UIDocument m_Document;

		private IUIColorPicker m_ColorPicker;

		/// <summary>
		/// The picker exists only after Start. Calling any public method earlier hits a null
		/// m_ColorPicker.
		/// </summary>
		private void Start()
		{
			Setup();
		}

		/// <summary>
		/// Set the color of the color picker
		/// </summary>
		/// <param name="color">The color to set</param>
		public void Show(Color color)
		{
			m_ColorPicker.Show(color);
		}

		/// <summary>
		/// Let the color picker free standing and associated with a color field
		/// </summary>
		/// <param name="colorField">The color field to associate the color picker with</param>
		public void SetExternalColorField(IUIColorField colorField)
		{
			m_ColorPicker.SetExternalColorField(colorField);
		}

		/// <summary>
		/// Sets an offset for the color picker window (panel)
		/// Default offset: (15, 0)
		/// </summary>
		/// <param name="offset">The offset on x and y axis</param>
		public void SetWindowOffset(Vector2 offset)
		{
			m_ColorPicker.SetWindowOffset(offset);
		}

		/// <summary>
		/// Sets a given parent visual element
		/// </summary>
		/// <param name="parent">The parent to set</param>
		public void SetParent(VisualElement parent)
		{
			m_ColorPicker.SetParent(parent);
		}

		/// <summary>
		/// Sets root visual element as parent
		/// </summary>
		public void ResetParent()
		{
			// Returns the picker to the same root it was created under in Setup.
			m_ColorPicker.SetParent(m_Document.rootVisualElement);
		}

		private void Setup()
		{
			m_ColorPicker = m_ReferenceProvider.ElementFactory.CreateColorPicker(m_Document.rootVisualElement);
		}
	}
}

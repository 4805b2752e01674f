using UnityEngine;

namespace WorldBuilder.Core
{
	/// <summary>The controller of the cursor.</summary>
	public class CursorController : MonoBehaviour, ICursorController
	{
		[SerializeField]
		private Texture2D m_GrabCursor = null;
		[SerializeField]
		private Texture2D m_ApplyCursor = null;


		/// <summary>Sets the cursor.</summary>
		/// <param name="mode">The mode defines the cursor texture.</param>
		public void SetCursor(ICursorController.Modes mode)
		{
			// Stays null for any other mode, which restores the default system cursor.
			Texture2D cursorTexture = null;
			switch (mode)
			{
				case ICursorController.Modes.Grab:
					cursorTexture = m_GrabCursor;
					break;
				case ICursorController.Modes.Apply:
					cursorTexture = m_ApplyCursor;
					break;
				default:
					break;
			}
			

			// The hotspot sits at the texture's top-left corner.
			Cursor.SetCursor(cursorTexture, new Vector2(0, 0), CursorMode.Auto);
		}
	}
}

/*
 * Asks the user to confirm removing a named item. A popup with the given title offers Yes, which
 * runs the optional callback, and No, which only closes it.
 */
using System;
using WorldBuilder.Plugins;
using WorldBuilder.UI;

namespace WorldBuilder.Core.Commands
{
	public class AskForRemoveCommand : Command
	{
		private Action m_DoneCallback;
		private string m_Name;
		private string m_PopUpTitle;

		public AskForRemoveCommand(string name, string popUpTitle, Action doneCallback = null)
		{
			m_DoneCallback = doneCallback;
			m_Name = name;
			m_PopUpTitle = popUpTitle;
		}

		/// <summary>
		/// Returns true as soon as the popup is shown, before the user answers. The removal itself
		/// happens only inside the callback.
		/// </summary>
		public override bool Do(IReferenceProvider referenceProvider)
		{
			PopupButton yesButton = new PopupButton();
			yesButton.label = "Yes";
			yesButton.type = PopupButtonType.Delete;
			yesButton.onClick = () =>
			{
				m_DoneCallback?.Invoke();
			};



			PopupButton[] popupButtons =
			{
				yesButton,
				new PopupButton()
				{
					label = "No",
					type = PopupButtonType.Cancel
				}
			};
			((PopupSystem)referenceProvider.PopupSystem).ShowPopup(m_PopUpTitle, $"Do you really want to remove '{m_Name}' ?", popupButtons);
			return true;
		}
	}
}

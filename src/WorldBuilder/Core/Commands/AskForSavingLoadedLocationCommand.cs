/*
 * Asks whether to save the currently loaded location before going on, and runs the optional
 * callback after either answer. For No it runs straight away; for Yes it runs when the save
 * process finishes.
 */
using System;
using Daltavio.Processes;
using WorldBuilder.Plugins;
using WorldBuilder.Scripts.Processes;
using WorldBuilder.UI;

namespace WorldBuilder.Core.Commands
{
	public class AskForSavingLoadedLocationCommand : Command
	{
		private Action m_DoneCallback;

		public AskForSavingLoadedLocationCommand(Action doneCallback = null)
		{
			m_DoneCallback = doneCallback;
		}

		public override bool Do(IReferenceProvider referenceProvider)
		{
			PopupButton yesButton = new PopupButton()
			{
				type = PopupButtonType.Cancel,
				label = "Yes",
				onClick = () =>
				{
					// The location is looked up again by the loaded location's name in the current
					// project. That object and its stored path are what get saved.
					Location location = (Location)ProjectManager.CurrentProject.GetLocationByName(referenceProvider.LoadedLocation.Name);
					SaveLocationProcess saveLocationProcess = new SaveLocationProcess(referenceProvider.SaveProcessHooks, location, location.LocationPath);
					// The callback fires on any finish status, so the caller continues even if
					// saving did not succeed.
					saveLocationProcess.onFinished += (Process.ProcessStatus status) =>
					{
						m_DoneCallback?.Invoke();
					};
					referenceProvider.ProgressScreen.Show(saveLocationProcess);
					saveLocationProcess.Start();
				}
			};

			PopupButton noButton = new PopupButton()
			{
				type = PopupButtonType.Delete,
				label = "No",
				onClick = () =>
				{
					m_DoneCallback?.Invoke();
				}
			};

			PopupButton[] popupButtons = new PopupButton[] { yesButton, noButton };
			// The popup starts empty; the question label and a 20-unit vertical gap are added to
			// it afterward.
			var element = referenceProvider.PopupSystem.ShowEmptyPopup("Save Location", popupButtons);
			referenceProvider.ElementFactory.CreateLabel(element, $"Do you want to save the current location \"{referenceProvider.LoadedLocation.Name}\"?", LabelStyles.Header);
			referenceProvider.ElementFactory.CreateSpaceVertical(element, 20.0f);


			return true;
		}
	}
}

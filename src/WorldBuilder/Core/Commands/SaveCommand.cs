/*
 * Saves the placing slots, then saves the loaded location to its own location path, running the
 * save process behind a progress screen. Returns true once the save has started.
 */
using WorldBuilder.Plugins;
using WorldBuilder.Scripts.Processes;

namespace WorldBuilder.Core.Commands
{
	public class SaveCommand : Command
	{
		public override bool Do(IReferenceProvider referenceProvider)
		{
			referenceProvider.PlacingManager.SavePlacingSlots();

			Location loadedLocation = referenceProvider.LoadedLocation as Location;

			SaveLocationProcess saveLocationProcess = new SaveLocationProcess(referenceProvider.SaveProcessHooks, loadedLocation, loadedLocation.LocationPath);
			referenceProvider.ProgressScreen.Show(saveLocationProcess);
			saveLocationProcess.Start();
			return true;

		}
	}
}

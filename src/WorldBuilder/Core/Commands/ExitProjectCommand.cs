/*
 * Leaving a project raises two static events in a row, so every OnExitProject subscriber runs
 * before any OnExitProjectFinished subscriber.
 */
using WorldBuilder.Plugins;

namespace WorldBuilder.Core.Commands
{
	public class ExitProjectCommand : Command
	{
		public static event System.Action OnExitProject;
		public static event System.Action OnExitProjectFinished;

		public override bool Do(IReferenceProvider referenceProvider)
		{
			OnExitProject?.Invoke();
			OnExitProjectFinished?.Invoke();

			return true;
		}
	}
}

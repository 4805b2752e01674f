/*
 * Toggles simulation mode on the scene's logic runner, if there is one, and always returns true.
 */
using UnityEngine;

using WorldBuilder.Nodes;
using WorldBuilder.Plugins;

namespace WorldBuilder.Core.Commands
{
	public class ToggleSimulationMode : Command
	{
		public override bool Do(IReferenceProvider referenceProvider)
		{
			Object.FindObjectOfType<LogicRunner>()?.ToggleSimulationMode();
			return true;
		}
	}
}

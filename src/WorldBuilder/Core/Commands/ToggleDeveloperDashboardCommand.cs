/*
 * Toggles the developer dashboard if its controller exists in the scene, and returns true whether
 * or not one was found.
 */
using UnityEngine;

using WorldBuilder.Plugins;
using WorldBuilder.UI;

namespace WorldBuilder.Core.Commands
{
	public class ToggleDeveloperDashboardCommand : Command
	{
		public override bool Do(IReferenceProvider referenceProvider)
		{
			Object.FindObjectOfType<UIDeveloperDashboardController>()?.ToggleDeveloperDashboard();
			return true;
		}
	}
}

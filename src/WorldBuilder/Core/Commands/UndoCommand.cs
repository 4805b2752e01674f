/*
 * Runs ExecuteUndo on the command system found in the scene, returning false when none exists.
 */
using UnityEngine;

using WorldBuilder.Plugins;

namespace WorldBuilder.Core.Commands
{
	public class UndoCommand : Command
	{
		public override bool Do(IReferenceProvider referenceProvider)
		{
			CommandSystem commandSystem = GameObject.FindAnyObjectByType<CommandSystem>();
			if (commandSystem == null)
			{
				return false;
			}

			commandSystem.ExecuteUndo();
			return true;
		}
	}
}

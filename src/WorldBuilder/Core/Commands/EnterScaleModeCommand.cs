/*
 * Switches the world editor, found by searching the scene, into scale mode and reports success.
 */
using UnityEngine;
using WorldBuilder.Editor;
using WorldBuilder.Plugins;

namespace WorldBuilder.Core.Commands
{
	public class EnterScaleModeCommand : Command
	{
		public override bool Do(IReferenceProvider referenceProvider)
		{
			GameObject.FindObjectOfType<WorldEditor>().EnterScaleMode();
			return true;
		}
	}
}

/*
 * Switches the world editor, found by a type search in the scene, into rotate mode and returns
 * true.
 */
using UnityEngine;
using WorldBuilder.Editor;
using WorldBuilder.Plugins;

namespace WorldBuilder.Core.Commands
{
	public class EnterRotateModeCommand : Command
	{
		public override bool Do(IReferenceProvider referenceProvider)
		{
			GameObject.FindObjectOfType<WorldEditor>().EnterRotateMode();
			return true;
		}
	}
}

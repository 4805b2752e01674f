/*
 * Puts the world editor found in the scene into translate mode and returns true.
 */
using UnityEngine;
using WorldBuilder.Editor;
using WorldBuilder.Plugins;

namespace WorldBuilder.Core.Commands
{
	public class EnterTranslateModeCommand : Command
	{
		public override bool Do(IReferenceProvider referenceProvider)
		{
			GameObject.FindObjectOfType<WorldEditor>().EnterTranslateMode();
			return true;
		}
	}
}

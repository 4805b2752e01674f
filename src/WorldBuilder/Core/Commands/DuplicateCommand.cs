/*
 * Duplicates selected objects through the scene's copy-paste handler, but only while the mouse is
 * in the location view. Elsewhere, or without a handler, it returns false.
 */
using UnityEngine;

using WorldBuilder.Editor;
using WorldBuilder.Plugins;

namespace WorldBuilder.Core.Commands
{
	public class DuplicateCommand : Command
	{
		public override bool Do(IReferenceProvider referenceProvider)
		{
			if (referenceProvider.MouseHandler.IsInLocationView)
			{
				ObjectCopyPasteHandler objectCopier = GameObject.FindAnyObjectByType<ObjectCopyPasteHandler>();
				if (objectCopier == null)
				{
					return false;
				}
				objectCopier.Duplicate();
				return true;
			}

			return false;
		}
	}
}

/*
 * Copies the current selection. When the mouse is in the location view it uses the scene's object
 * copy-paste handler; otherwise it uses the node tree visualizer's handler.
 */
using UnityEngine;
using WorldBuilder.Editor;
using WorldBuilder.Nodes;
using WorldBuilder.Plugins;

namespace WorldBuilder.Core.Commands
{
	public class CopyCommand : Command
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
				objectCopier.Copy();
				return true;
			}

			var visualizer = GameObject.FindAnyObjectByType<NodeTreeVisualizer>();
			var nodeCopyPasteHandler = visualizer.CopyPasteHandler;
			// Nodes are copied only while the mouse is over the node root; otherwise the command
			// reports false.
			if (nodeCopyPasteHandler == null || !nodeCopyPasteHandler.MouseInNodeRoot)
			{
				return false;
			}
			nodeCopyPasteHandler.Copy();
			return true;
		}
	}
}

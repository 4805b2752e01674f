/*
 * Deletes every selected object in the location view except those carrying a StartPointComponent,
 * then clears the selection.
 */
using UnityEngine;

using WorldBuilder.Editor;
using WorldBuilder.Plugins;

namespace WorldBuilder.Core.Commands
{
	public class LocationViewDeleteCommand : Command
	{
		public override bool Do(IReferenceProvider referenceProvider)
		{
			if (referenceProvider.MouseHandler.IsInLocationView)
			{
				WorldEditor worldEditor = referenceProvider.WorldEditor as WorldEditor;
				if (worldEditor != null)
				{
					foreach (WorldEditor.SelectedObject selectedObject in worldEditor.SelectedGameObjects)
					{
						// Objects with a start point component are skipped and never destroyed
						// here.
						if (selectedObject.gameObject.GetComponent<StartPointComponent>() != null)
						{
							continue;
						}

						Object.Destroy(selectedObject.gameObject);
					}

					worldEditor.DeselectAll(true);
				}
			}
			// Returns true even when the mouse is outside the location view and nothing was
			// deleted.
			return true;
		}
	}
}

/*
 * Pastes into whichever view the mouse is over and can undo the paste. Do records whether the
 * paste was skipped and which view it targeted. Undo uses those flags to remove what the matching
 * copy-paste handler last pasted: scene objects are deregistered and destroyed, and nodes are
 * destroyed through the node handler.
 */
using UnityEngine;
using UnityEngine.UIElements;

using WorldBuilder.Core.Components;
using WorldBuilder.Editor;
using WorldBuilder.Nodes;
using WorldBuilder.Plugins;

namespace WorldBuilder.Core.Commands
{
	public class PasteCommand : UndoableCommand
	{
		private bool m_PastedNothing;
		private bool m_PastedInLocationView;

		public override bool Do(IReferenceProvider referenceProvider)
		{
			// While a text or numeric input field has focus, nothing is pasted, success is
			// reported, and a later Undo does nothing.
			if (IsInputFieldFocused(referenceProvider))
			{
				m_PastedNothing = true;
				return true;
			}

			// This flag is stored before the handler lookup, so it is set even when the paste then
			// fails.
			m_PastedInLocationView = referenceProvider.MouseHandler.IsInLocationView;
			if (m_PastedInLocationView)
			{
				ObjectCopyPasteHandler objectCopier = GameObject.FindAnyObjectByType<ObjectCopyPasteHandler>();
				if (objectCopier == null)
				{
					return false;
				}
				objectCopier.Paste();
				return true;
			}

			var visualizer = GameObject.FindAnyObjectByType<NodeTreeVisualizer>();
			// The null-conditional keeps a missing visualizer from throwing. A missing handler and
			// a mouse outside the node root both give false.
			var nodeCopyPasteHandler = visualizer?.CopyPasteHandler;
			if (nodeCopyPasteHandler == null || !nodeCopyPasteHandler.MouseInNodeRoot)
			{
				return false;
			}
			nodeCopyPasteHandler.Paste();
			return true;
	}

		public override bool Undo(IReferenceProvider referenceProvider)
		{
			if (m_PastedNothing)
			{
				return true;
			}
			if (m_PastedInLocationView)
			{
				WorldEditor worldEditor = referenceProvider.WorldEditor as WorldEditor;
				ObjectCopyPasteHandler objectCopier = GameObject.FindAnyObjectByType<ObjectCopyPasteHandler>();
				if (worldEditor == null || objectCopier == null)
				{
					return false;
				}

				// Ids the object manager no longer knows are skipped.
				foreach (System.Guid uuid in objectCopier.LastPastedObjects)
				{
					ObjectIdentifierData objId = ObjectManager.Instance.GetObjectIdentifierData(uuid);
					if (objId != null)
					{
						ObjectManager.Instance.DeregisterObject(objId);
						GameObject.Destroy(objId.gameObject);
					}
				}

				worldEditor.DeselectAll(true);
				return true;
			}

			var visualizer = GameObject.FindAnyObjectByType<NodeTreeVisualizer>();
			var nodeCopyPasteHandler = visualizer?.CopyPasteHandler;
			if (nodeCopyPasteHandler == null)
			{
				return false;
			}
			nodeCopyPasteHandler.DestroyLastPastedNodes();
			return true;
		}

		/// <summary>
		/// Returns true when the HUD root's focused element is one of eight UI Toolkit field types.
		/// A null focused element matches none of them and gives false.
		/// </summary>
		private bool IsInputFieldFocused(IReferenceProvider referenceProvider)
		{
			var focusedElement = referenceProvider.HUD_UIRoot.focusController.focusedElement;
			if (focusedElement is TextField)
			{
				return true;
			}
			if (focusedElement is FloatField)
			{
				return true;
			}
			if (focusedElement is IntegerField)
			{
				return true;
			}
			if (focusedElement is Vector3Field)
			{
				return true;
			}
			if (focusedElement is Vector2Field)
			{
				return true;
			}
			if (focusedElement is Vector3IntField)
			{
				return true;
			}
			if (focusedElement is Vector2IntField)
			{
				return true;
			}
			if (focusedElement is Vector4Field)
			{
				return true;
			}
			return false;
		}
	}
}

/*
 * Moves a transform to a target position as an undoable step that can absorb later moves of the
 * same transform.
 */
using UnityEngine;
using WorldBuilder.Plugins;

namespace WorldBuilder.Core.Commands
{
	public class TranslateCommand : AggregateCommand
	{
		private Transform m_Target;
		private Vector3 m_StartPostion = Vector3.zero;
		private Vector3 m_FinalPosition = Vector3.zero;
		public Transform Target { get { return m_Target; } }
		public Vector3 FinalPosition { get { return m_FinalPosition; } }

		public TranslateCommand(Transform target, Vector3 position)
		{
			m_Target = target;
			// The start position is taken at construction, not in Do, and Undo returns there.
			m_StartPostion = target.position;
			m_FinalPosition = position;
		}

		public override bool Do(IReferenceProvider referenceProvider)
		{
			m_Target.position = FinalPosition;
			return true;
		}

		public override bool Undo(IReferenceProvider referenceProvider)
		{
			m_Target.position = m_StartPostion;
			return true;
		}

		/// <summary>
		/// Merging keeps the original start but adopts the newer final position and moves there. So
		/// after moves A→B and B→C, one Undo goes straight back to A. A command for a different
		/// target is not merged.
		/// </summary>
		public override bool TryCombine(IReferenceProvider referenceProvider, AggregateCommand command)
		{
			TranslateCommand translateCommand = command as TranslateCommand;
			if (Target != translateCommand.Target)
			{
				return false;
			}
			m_FinalPosition = translateCommand.FinalPosition;
			m_Target.position = m_FinalPosition;
			return true;
		}
	}
}

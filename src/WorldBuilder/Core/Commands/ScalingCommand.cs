/*
 * Sets an object's local scale to a fixed value and undoes this by restoring the scale it had
 * right before Do.
 */
using UnityEngine;

using WorldBuilder.Plugins;

namespace WorldBuilder.Core.Commands
{
	public class ScalingCommand : UndoableCommand
	{
		private GameObject m_Target;
		private Vector3 m_Scale;
		private Vector3 m_OldScale;

		public ScalingCommand(GameObject target, Vector3 scale)
		{
			m_Target = target;
			m_Scale = scale;
		}

		public override bool Do(IReferenceProvider referenceProvider)
		{
			if (m_Target == null)
			{
				return false;
			}

			// The old scale is captured in Do, not in the constructor, so Undo is only meaningful
			// after a successful Do; until then the stored scale is zero.
			m_OldScale = m_Target.transform.localScale;
			m_Target.transform.localScale = m_Scale;
			return true;
		}

		public override bool Undo(IReferenceProvider referenceProvider)
		{
			if (m_Target == null)
			{
				return false;
			}
			m_Target.transform.localScale = m_OldScale;

			return true;
		}
	}
}

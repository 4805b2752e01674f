/*
 * Multiplies an object's local scale by a factor and undoes this by dividing by the same factor.
 * For example, (2,2,2) times 0.5 gives (1,1,1), and Undo restores (2,2,2).
 */
using UnityEngine;

using WorldBuilder.Plugins;
namespace WorldBuilder.Core.Commands
{
	public class MultiplyScalingCommand : UndoableCommand
	{
		private GameObject m_Target;
		private float m_Factor;

		public MultiplyScalingCommand(GameObject target, float factor)
		{
			m_Target = target;
			m_Factor = factor;
		}

		public override bool Do(IReferenceProvider referenceProvider)
		{
			// A zero factor is rejected, since Undo would then divide by zero.
			if (m_Target == null || m_Factor == 0.0f)
			{
				return false;
			}

			m_Target.transform.localScale *= m_Factor;
			return true;
		}

		public override bool Undo(IReferenceProvider referenceProvider)
		{
			if (m_Target == null)
			{
				return false;
			}
			m_Target.transform.localScale /= m_Factor;
			return true;
		}
	}
}

using WorldBuilder.Plugins;

namespace WorldBuilder.Core.Commands
{
    /// <summary>An undoable command that later commands of its type join until it is marked as completed
    /// (e.g. the steps of one drag become one undo step).</summary>
    public abstract class AggregateCommand : UndoableCommand
    {
        /// <summary>
        /// Only MarkAsCompleted changes this, and only to true.
        /// </summary>
        private bool m_IsComplete = false;

        public bool IsComplete => m_IsComplete;

        public void MarkAsCompleted()
        {
            m_IsComplete = true;
        }

        /// <summary>Takes the given command into this one; answers whether it did.</summary>
        public abstract bool TryCombine(IReferenceProvider referenceProvider, AggregateCommand command);
    }
}

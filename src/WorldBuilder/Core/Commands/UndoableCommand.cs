using WorldBuilder.Plugins;

namespace WorldBuilder.Core.Commands
{
    /// <summary>A command the command system keeps on its undo stack.</summary>
    public abstract class UndoableCommand : Command
    {
        /// <summary>
        /// Reverses the effect of Do on this same instance.
        /// </summary>
        public abstract bool Undo(IReferenceProvider referenceProvider);
    }
}

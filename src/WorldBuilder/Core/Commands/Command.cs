using WorldBuilder.Plugins;

namespace WorldBuilder.Core.Commands
{
    /// <summary>An action of the user that runs through the command system.</summary>
    public abstract class Command
    {
        /// <summary>Does the command; answers whether it succeeded.</summary>
        public abstract bool Do(IReferenceProvider referenceProvider);

        /// <summary>Hands the command to the command system, which runs it.</summary>
        public void Execute()
        {
            // The shared command system instance must exist before any command is executed.
            CommandSystemBase.Instance.ExecuteCommand(this);
        }
    }
}

using UnityEngine;

namespace WorldBuilder.Core.Commands
{
    /// <summary>The command system of the scene, reachable through Instance.</summary>
    public abstract class CommandSystemBase : MonoBehaviour
    {
        public static CommandSystemBase Instance { get; private set; }

        protected virtual void Awake()
        {
            // The last instance to run Awake becomes Instance, replacing any earlier one.
            Instance = this;
        }

        public abstract void ExecuteCommand(Command command);
    }
}

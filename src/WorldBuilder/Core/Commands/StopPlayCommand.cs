/*
 * Ends the external process named "http-server-process" through the scene's ExternalProcessManager
 * and reports success. As a plain Command it runs without undo history.
 */
using UnityEngine;
using WorldBuilder.Core.Utils;
using WorldBuilder.Plugins;

namespace WorldBuilder.Core.Commands
{
    public class StopPlayCommand : Command
    {
        public override bool Do(IReferenceProvider referenceProvider)
        {
            // Kill eventually running servers
            Object.FindObjectOfType<ExternalProcessManager>().EndExternalProcess("http-server-process");
            return true;
        }
    }
}

/*
 * Declares a class that derives from nothing and holds only an empty parameterless constructor.
 */
using UnityEngine;
using UnityEngine.Networking;
using Daltavio.Processes;
using WorldBuilder.Plugins;

namespace EllaRa.AccountManagment
{
    class CALRINORRefreshTokenWebRequestProcess
    {
        public CALRINORRefreshTokenWebRequestProcess() {

        }
    }
}

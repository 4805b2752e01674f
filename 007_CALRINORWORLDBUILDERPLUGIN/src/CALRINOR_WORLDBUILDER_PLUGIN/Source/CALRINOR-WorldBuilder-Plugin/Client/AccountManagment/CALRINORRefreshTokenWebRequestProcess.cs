using UnityEngine;
using UnityEngine.Networking;
using Nuro.Processes;
using WorldBuilder.Plugins;

namespace EllaRa.AccountManagment
{
    class CALRINORRefreshTokenWebRequestProcess
    {
        public CALRINORRefreshTokenWebRequestProcess() {

        }
    }
}

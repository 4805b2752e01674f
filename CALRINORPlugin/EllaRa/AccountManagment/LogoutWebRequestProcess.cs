/*
 * Process that POSTs to the backend's logout endpoint with an empty body.
 */
using Nuro.Web;
using EllaRa.BackendCalls;

namespace EllaRa.AccountManagment
{
    internal class LogoutWebRequestProcess : CALRINORWebRequest
    {
        public LogoutWebRequestProcess(): base("CALRINOR Logout", CALRINORCommunicationSettings.CreateUri("micro_auth/oauth/logout"))
        {
            m_Method = MethodTypes.POST;
        }
    }
}

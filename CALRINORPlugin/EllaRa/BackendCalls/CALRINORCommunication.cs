/*
 * Holds the process-wide backend state that every web request reads: the base URI, the access and
 * refresh tokens and the user id. Endpoints are formed by appending a path to the base. The tokens
 * start empty and the user id starts at -1, and they change only through the two setters. Tokens
 * must be set before requests are built, because CALRINORWebRequest copies the access token into
 * its header at construction.
 */
using UnityEngine;
using Daltavio.Processes;
using UnityEngine.Networking;

namespace EllaRa.BackendCalls
{
	static class CALRINORCommunicationSettings
	{
        // The environment setting CALRINOR_URL points the plugin at another backend (e.g. the stand-in, stubs/CALRINORBackend).
        private static readonly string URI_BASE = System.Environment.GetEnvironmentVariable("CALRINOR_URL") ?? "https://marketplace.example/";
        /// <summary>
        /// Empty until SetAccessAndRefreshTokens runs. A request built before then sends "Bearer "
        /// with no token after it.
        /// </summary>
        private static string m_AccessToken = "";
        private static string m_RefreshToken = "";
        /// <summary>
        /// -1 means no user id has been set yet.
        /// </summary>
        private static int m_UserId = -1;

        public static string AccessToken
        {
            get => m_AccessToken;
        }

        public static string RefreshToken
        {
            get => m_RefreshToken;
        }

        public static string HomeUrl
        {
            get => URI_BASE;
        }

        public static string ShopUrl
        {
            get => URI_BASE;
        }

        public static string RegistrationUrl
        {
            get => URI_BASE;
        }

        public static int UserId
        {
            get => m_UserId;
        }

        public static string CreateUri(string uriEnd)
        {
            // Plain concatenation with no separator handling. The fallback base ends in a slash,
            // so endpoint paths are written without a leading one.
            return URI_BASE + uriEnd;
        }

		public static void SetAccessAndRefreshTokens(string accessToken, string refreshToken)
        {
			m_AccessToken = accessToken;
			m_RefreshToken = refreshToken;
		}

        public static void SetUserId(int userId)
        {
            m_UserId = userId;
        }
	}
}

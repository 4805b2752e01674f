/*
 * Holds the URLs that the wizard window writes to and reads from the project's JSON config file.
 */
using UnityEngine.Networking;

namespace EllaRa.DALNOREN
{
    public class CALRINOR_DALNOREN_ArAppConfig
    {
        public string[] PanoramaUrls;
        public string PresentationsUrl;
        public string VideoUrl;
        public string AvatarUrl;
    }
}

/*
 * Holds the video URL that VideoAssetInspector uses to rebuild its player element.
 */
namespace WorldBuilder.UI
{
    public class VideoPreview : AssetPreviewBase
    {
        private string m_Url;
        public string Url => m_Url;

        public VideoPreview(string url)
        {
            m_Url = url;
        }
    }
}

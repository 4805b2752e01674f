/*
 * Shows a loaded video asset, whose object is a URL string, as a video player element placed first
 * in the content list, ahead of the thumbnails. The URL is kept in a VideoPreview so the
 * navigation hooks can rebuild the player element from it with the inspector's shared video
 * player. A null or empty URL, or an element that fails to build, sends the asset to the base
 * inspector.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;
using WorldBuilder.AssetManagment;
using WorldBuilder.Plugins;

namespace WorldBuilder.UI
{
    public class VideoAssetInspector : AssetInspectorBase
    {
        public VideoAssetInspector(ReferenceProvider referenceProvider, UIAssetDataProvider assetDataProvider, UIAssetInspector assetInspector, UnityEngine.Video.VideoPlayer videoPlayer) : base(referenceProvider, assetDataProvider, assetInspector, videoPlayer)
        {
        }

        public override void Show(Asset asset)
        {
            if (!asset.IsLoaded)
            {
                return;
            }

            if (m_InspectorWindow == null)
            {
                m_InspectorWindow = CreateInspectorWindow(asset.MetaData.Name);
            }

            RemoveContentAndDataLabel();

            var url = asset.GetObject() as string;
            if (string.IsNullOrEmpty(url)) { base.Show(asset); return; }

            var preview = new VideoPreview(url);
            m_Preview = preview;
            m_PreviewElement = CreateVideoPlayerElement(m_VideoPlayer, url);
            if (m_PreviewElement == null) { base.Show(asset); return; }

            m_Contents = new List<Content>() { new Content(m_PreviewElement) };

            AddThumbnailsToContents(asset);
            ShowContentAndDataLabel(asset);
        }

        protected override void BeforeShowPreviousContent(Content content)
        {
            if (content.PreviewElement == null) { return; }
            if (m_Preview is not VideoPreview preview) { return; }

            // This runs only for the video content entry. The element is created anew from the
            // stored URL rather than reusing the one made in Show.
            m_PreviewElement = CreateVideoPlayerElement(m_VideoPlayer, preview.Url);
        }

        protected override void BeforeShowNextContent(Content content)
        {
            if (content.PreviewElement == null) { return; }
            if (m_Preview is not VideoPreview preview) { return; }

            m_PreviewElement = CreateVideoPlayerElement(m_VideoPlayer, preview.Url);
        }
    }
}

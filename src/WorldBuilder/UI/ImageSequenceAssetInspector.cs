/*
 * Shows a loaded image-sequence asset in the shared inspector window as one browsable content
 * entry per frame, followed by the asset's thumbnails. Show builds an ImageSequencePreview that
 * holds the frame count and the current frame number. The navigation hooks update that number from
 * the content index, and CreateContentData reads it back for the data label. If the asset holds no
 * usable frames, Show passes the whole asset to the base inspector instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UIElements;
using WorldBuilder.AssetManagment;
using WorldBuilder.Plugins;

namespace WorldBuilder.UI
{
    public class ImageSequenceAssetInspector : AssetInspectorBase
    {
        /// <summary>
        /// Frames from the most recent Show of a loaded asset. This is null until the first such
        /// call and is replaced on each one.
        /// </summary>
        private List<TextureFrame> m_Images = null;

        public ImageSequenceAssetInspector(ReferenceProvider referenceProvider, UIAssetDataProvider assetDataProvider, UIAssetInspector assetInspector, UnityEngine.Video.VideoPlayer videoPlayer) : base(referenceProvider, assetDataProvider, assetInspector, videoPlayer)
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

            m_Images = asset.GetObject() as List<TextureFrame>;
            if (m_Images == null || m_Images.Count == 0) { base.Show(asset); return; }
            // Only the first frame's texture is checked, so later frames are still added even if
            // their texture is null.
            if (m_Images[0]?.Texture == null) { base.Show(asset); return; }

            // Frame numbers are one-based, so a new preview starts at "1 of Count".
            m_Preview = new ImageSequencePreview(m_Images.Count, 1);

            m_Contents = new List<Content>();
            foreach (var image in m_Images)
            {
                m_Contents.Add(new Content(image));
            }

            AddThumbnailsToContents(asset);
            ShowContentAndDataLabel(asset);
        }

        protected override string CreateContentData(Content content)
        {
            if (content.Image != null)
            {
                if (m_Preview is not ImageSequencePreview preview) { return null; }

                string data = "";
                data += "Image: \t\t" + preview.CurrentImageNumber.ToString() + " of " + preview.NrImages.ToString();
                data += Environment.NewLine;
                data += Environment.NewLine;
                return data;
            }

            return base.CreateContentData(content);
        }

        protected override void BeforeShowNextContent(Content content)
        {
            if (content.Image == null) { return; }
            if (m_Preview is not ImageSequencePreview preview) { return; }

            // Converts the zero-based m_ContentIndex to the one-based number shown in the label.
            // For example, index 2 gives "3 of N".
            preview.SetCurrentImageNumber(m_ContentIndex + 1);
        }

        protected override void BeforeShowPreviousContent(Content content)
        {
            if (content.Image == null) { return; }
            if (m_Preview is not ImageSequencePreview preview) { return; }

            preview.SetCurrentImageNumber(m_ContentIndex + 1);
        }
    }
}

/*
 * Inspects loaded image assets whose object is a Texture2D, or a TextureFrame that carries a
 * texture. The image becomes the first page, followed by the asset's thumbnails, and its size is
 * shown above the metadata. Any other object, or a missing texture, falls back to the base view.
 */
namespace WorldBuilder.UI
{
    public class ImageAssetInspector : AssetInspectorBase
    {
        public ImageAssetInspector(
            Plugins.ReferenceProvider referenceProvider,
            UIAssetDataProvider assetDataProvider,
            UIAssetInspector assetInspector,
            UnityEngine.Video.VideoPlayer videoPlayer)
            : base(referenceProvider, assetDataProvider, assetInspector, videoPlayer)
        {
        }

        public override void Show(AssetManagment.Asset asset)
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

            // A Texture2D is tried first and then a TextureFrame's Texture. A frame with a null
            // texture is caught by the second null check.
            UnityEngine.Texture2D texture = asset.GetObject() as UnityEngine.Texture2D;
            if (texture == null)
            {
                AssetManagment.TextureFrame textureFrame = asset.GetObject() as AssetManagment.TextureFrame;
                if (textureFrame == null)
                {
                    base.Show(asset);
                    return;
                }

                texture = textureFrame.Texture;
            }

            if (texture == null)
            {
                base.Show(asset);
                return;
            }

            // m_Preview supplies the size text, and the element is scaled by CreateTextureContent
            // to at most 600 pixels tall.
            m_Preview = new ImagePreview(texture);
            m_PreviewElement = CreateTextureContent(texture);

            // Replaced on each Show, so the image is always page 0.
            m_Contents = new System.Collections.Generic.List<Content>()
            {
                new Content(m_PreviewElement),
            };

            AddThumbnailsToContents(asset);
            ShowContentAndDataLabel(asset);
        }

        /// <summary>
        /// Reports the source texture's size, not the scaled preview's. A 2048x1024 image reads
        /// "Image size: 2048 x 1024 px" although it is displayed at 1200x600.
        /// </summary>
        protected override string CreateContentData(Content content)
        {
            if (content.PreviewElement != null)
            {
                ImagePreview preview = m_Preview as ImagePreview;
                if (preview == null)
                {
                    return null;
                }

                return "Image size: \t" + preview.GetImageWidth().ToString() + " x " + preview.GetImageHeight().ToString() + " px" + System.Environment.NewLine + System.Environment.NewLine;
            }

            return base.CreateContentData(content);
        }
    }
}

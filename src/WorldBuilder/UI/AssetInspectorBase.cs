/*
 * Shows an asset in a popup window made of a content row and a metadata label, and lets the user
 * page through a list of contents (a preview element, thumbnails or texture frames) with arrow
 * buttons. Show creates the window once and then reuses it. It removes the old row and label,
 * appends the asset's thumbnails to m_Contents and renders index 0. The arrows call
 * ShowNextContent or ShowPreviousContent, which rebuild both elements for the new index.
 * Subclasses fill m_Contents and m_Preview first and override CreateContentData and the hooks.
 * Video thumbnails play through a single VideoPlayer, which is disabled when the window closes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    public class AssetInspectorBase
    {
        private const string META_DATA_STYLE_NAME = "asset-inspector-meta-data";
        /// <summary>
        /// Caps the height of texture previews and both sides of video previews, in pixels.
        /// </summary>
        private const int MAX_PREVIEW_HEIGHT = 600;
        private const string PREVIEW_STYLE_NAME = "asset-inspector-preview";
        private const string PREVIOUS_BUTTON_STYLE_NAME = "asset-inspector-previous-button";
        private const string NEXT_BUTTON_STYLE_NAME = "asset-inspector-next-button";

        protected Plugins.ReferenceProvider m_ReferenceProvider;
        protected UIAssetDataProvider m_AssetDataProvider;
        protected UIAssetInspector m_AssetInspector;
        /// <summary>
        /// Shared by every video thumbnail this inspector shows; setting a new url replaces the
        /// previous video.
        /// </summary>
        protected UnityEngine.Video.VideoPlayer m_VideoPlayer;

        /// <summary>
        /// The popup body, created on the first Show or ShowIcon and never reset afterwards.
        /// </summary>
        protected VisualElement m_InspectorWindow;
        /// <summary>
        /// The row or icon currently in the window, removed and replaced on each page change.
        /// </summary>
        protected VisualElement m_ContentElement;
        protected VisualElement m_DataLabelElement;

        /// <summary>
        /// The pages the arrows move through. It is null until the first Show or until a subclass
        /// fills it.
        /// </summary>
        protected List<Content> m_Contents;

        protected VisualElement m_PreviewElement;
        /// <summary>
        /// The base class never assigns this. Subclass CreateContentData overrides cast it back to
        /// their own preview type.
        /// </summary>
        protected AssetPreviewBase m_Preview;

        /// <summary>
        /// Index of the page being shown; ShowContentAndDataLabel resets it to 0.
        /// </summary>
        protected int m_ContentIndex;

        public AssetInspectorBase(
            Plugins.ReferenceProvider referenceProvider,
            UIAssetDataProvider assetDataProvider,
            UIAssetInspector assetInspector,
            UnityEngine.Video.VideoPlayer videoPlayer)
        {
            m_ReferenceProvider = referenceProvider;
            m_AssetDataProvider = assetDataProvider;
            m_AssetInspector = assetInspector;
            m_VideoPlayer = videoPlayer;
        }

        public virtual void Show(AssetManagment.Asset asset)
        {
            // Because the window is created only once, its title stays the name of the first asset
            // shown, even when later assets are shown.
            if (m_InspectorWindow == null)
            {
                m_InspectorWindow = CreateInspectorWindow(asset.MetaData.Name);
            }

            RemoveContentAndDataLabel();

            AddThumbnailsToContents(asset);
            ShowContentAndDataLabel(asset);
        }

        /// <summary>
        /// Replaces the displayed element with the asset's icon and a label without content data.
        /// It leaves m_Contents and m_ContentIndex as they are and shows no arrows.
        /// </summary>
        public void ShowIcon(AssetManagment.Asset asset)
        {
            if (m_InspectorWindow == null)
            {
                m_InspectorWindow = CreateInspectorWindow(asset.MetaData.Name);
            }

            RemoveContentAndDataLabel();

            m_ContentElement = CreateTextureContent(m_AssetDataProvider.GetIconForAsset(asset));
            m_DataLabelElement = CreateDataLabelElement(asset);

            m_InspectorWindow.Add(m_ContentElement);
            m_InspectorWindow.Add(m_DataLabelElement);
        }

        /// <summary>
        /// Detaches the current elements, while the fields keep their references until they are
        /// replaced. The null checks make the first call, before anything is shown, do nothing.
        /// </summary>
        protected void RemoveContentAndDataLabel()
        {
            m_ContentElement?.RemoveFromHierarchy();
            m_DataLabelElement?.RemoveFromHierarchy();
        }

        /// <summary>
        /// Appends one Content per thumbnail after any entries already present, creating the list
        /// on first use. A null thumbnail list leaves the list unchanged.
        /// </summary>
        protected void AddThumbnailsToContents(AssetManagment.Asset asset)
        {
            if (m_Contents == null)
            {
                m_Contents = new List<Content>();
            }

            List<AssetManagment.Thumbnail> thumbnails = m_AssetDataProvider.GetThumbnailsForAsset(asset);
            if (thumbnails == null)
            {
                return;
            }

            foreach (AssetManagment.Thumbnail thumbnail in thumbnails)
            {
                m_Contents.Add(new Content(thumbnail));
            }
        }

        /// <summary>
        /// Always renders index 0. With no contents, or an empty first content, it falls back to
        /// the icon and plain label and returns null. Otherwise it builds the paged row and a label
        /// prefixed with CreateContentData's text, and returns the content shown. It requires
        /// m_Contents to be non-null and the window to exist.
        /// </summary>
        protected Content ShowContentAndDataLabel(AssetManagment.Asset asset)
        {
            m_ContentIndex = 0;

            if (m_Contents.Count == 0)
            {
                m_ContentElement = CreateTextureContent(m_AssetDataProvider.GetIconForAsset(asset));
                m_DataLabelElement = CreateDataLabelElement(asset);

                m_InspectorWindow.Add(m_ContentElement);
                m_InspectorWindow.Add(m_DataLabelElement);

                return null;
            }

            Content content = m_Contents[m_ContentIndex];

            if (content.IsEmpty())
            {
                m_ContentElement = CreateTextureContent(m_AssetDataProvider.GetIconForAsset(asset));
                m_DataLabelElement = CreateDataLabelElement(asset);

                m_InspectorWindow.Add(m_ContentElement);
                m_InspectorWindow.Add(m_DataLabelElement);

                return null;
            }

            m_ContentElement = CreateContentElement(asset, content);
            m_DataLabelElement = CreateDataLabelElement(asset, CreateContentData(content));

            m_InspectorWindow.Add(m_ContentElement);
            m_InspectorWindow.Add(m_DataLabelElement);

            return content;
        }

        /// <summary>
        /// Returns null for a null thumbnail or for a type other than video or texture;
        /// CreateContentElement skips a null result.
        /// </summary>
        protected VisualElement CreateThumbnailElement(AssetManagment.Thumbnail thumbnail)
        {
            if (thumbnail == null)
            {
                return null;
            }

            if (thumbnail.Type == AssetManagment.Thumbnail.ThumbnailType.Video)
            {
                return CreateVideoPlayerElement(m_VideoPlayer, thumbnail.GetVideoFilePath());
            }
            else if (thumbnail.Type == AssetManagment.Thumbnail.ThumbnailType.Texture)
            {
                Texture2D tex = thumbnail.GetTextureThumbnail();

                return CreateTextureContent(tex);
            }

            return null;
        }

        protected VisualElement CreateInspectorWindow(string title)
        {
            // Opens an empty popup with a single Ok button and passes OnInspectorClosed as its
            // callback, so closing disables the video player and lets subclasses clean up.
            return m_ReferenceProvider.PopupSystem.ShowEmptyPopup(title, new PopupButton[] { new PopupButton() { label = "Ok", type = PopupButtonType.Ok } }, "", OnInspectorClosed);
        }

        /// <summary>
        /// Returns null for a null texture.
        /// </summary>
        protected Image CreateTextureContent(Texture2D texture)
        {
            if (texture == null)
            {
                return null;
            }

            Image textureElement = new Image();
            textureElement.image = texture;

            // Height is capped at 600 and width keeps the aspect ratio. A 1920x1080 texture
            // becomes 600 tall and 1920/1080*600 ≈ 1066.7 wide, while a 300x200 texture stays 200
            // tall and 300 wide.
            int height = System.Math.Min(MAX_PREVIEW_HEIGHT, texture.height);
            textureElement.style.height = height;
            textureElement.style.width = (float)texture.width / (float)texture.height * height;

            textureElement.AddToClassList(PREVIEW_STYLE_NAME);

            return textureElement;
        }

        /// <summary>
        /// Builds one label whose text is prependData followed by a line for each non-empty
        /// metadata field, with tabs aligning the values. The asset ID line comes last and has no
        /// trailing newline.
        /// </summary>
        protected Label CreateDataLabelElement(AssetManagment.Asset asset, string prependData = null)
        {
            AssetManagment.AssetMetaData metaData = asset.MetaData;

            string typeString = m_ReferenceProvider.LocalizationSystem.Localize(m_AssetDataProvider.GetAssetTypeData(metaData.AssetType).NameLocalizationKey);
            // When localization returns null, the enum name is used as the type text and a warning
            // is logged.
            if (typeString == null)
            {
                typeString = System.Enum.GetName(typeof(AssetManagment.AssetTypes), metaData.AssetType);
                UnityEngine.Debug.LogWarning("Localization returned null for assetType " + metaData.AssetType.ToString() + ", using assetType Enum.GetName instead: " + typeString);
            }

            string description = metaData.Description;
            string creator = metaData.Origin.Creator;
            string creatorUrl = metaData.Origin.CreatorUrl;
            string license = metaData.Origin.License;
            string guid = metaData.Id.ToString();

            Label meta = m_ReferenceProvider.ElementFactory.CreateLabel(null, "");
            meta.AddToClassList(META_DATA_STYLE_NAME);

            if (!string.IsNullOrEmpty(prependData))
            {
                meta.text += prependData;
            }

            if (!string.IsNullOrEmpty(typeString))
            {
                meta.text += "Type: " + "\t\t" + typeString;
                meta.text += System.Environment.NewLine;
            }

            if (!string.IsNullOrEmpty(description))
            {
                meta.text += "Description: " + "\t" + description;
                meta.text += System.Environment.NewLine;
            }

            if (!string.IsNullOrEmpty(creator))
            {
                meta.text += "Creator: " + "\t\t" + creator;
                meta.text += System.Environment.NewLine;
            }

            if (!string.IsNullOrEmpty(creatorUrl))
            {
                meta.text += "Creator URL: " + "\t" + creatorUrl;
                meta.text += System.Environment.NewLine;
            }

            if (!string.IsNullOrEmpty(license))
            {
                meta.text += "License: " + "\t\t" + license;
                meta.text += System.Environment.NewLine;
            }

            if (!string.IsNullOrEmpty(guid))
            {
                meta.text += "Asset ID: " + "\t\t" + guid;
            }

            return meta;
        }

        /// <summary>
        /// Returns the text prepended to the metadata label. A texture thumbnail gives its size,
        /// e.g. "Thumbnail Size: 512 x 256 px". Video and other thumbnail types give a fixed line,
        /// and each result ends with a blank line. It returns null when there is no thumbnail or
        /// the texture comes back null. Subclasses override it for their preview element.
        /// </summary>
        protected virtual string CreateContentData(Content content)
        {
            if (content.Thumbnail != null)
            {
                if (content.Thumbnail.Type == AssetManagment.Thumbnail.ThumbnailType.Texture)
                {
                    string contentData = "Thumbnail Size: \t";

                    Texture2D texture = content.Thumbnail.GetTextureThumbnail();
                    if (texture == null)
                    {
                        return null;
                    }

                    contentData += texture.width.ToString() + " x " + texture.height.ToString() + " px";

                    return contentData + System.Environment.NewLine + System.Environment.NewLine;
                }
                else if (content.Thumbnail.Type == AssetManagment.Thumbnail.ThumbnailType.Video)
                {
                    return "Thumbnail Video" + System.Environment.NewLine + System.Environment.NewLine;
                }

                return "Thumbnail" + System.Environment.NewLine + System.Environment.NewLine;
            }

            return null;
        }

        /// <summary>
        /// An icon-only left arrow. Each page rebuild creates new buttons, so each button carries
        /// only the handler passed here.
        /// </summary>
        protected Button CreatePreviousButton(System.Action onClicked)
        {
            Button button = m_ReferenceProvider.ElementFactory.CreateButton(null, "", ButtonStyles.ContentOnly, "", "", m_ReferenceProvider.IconProvider.GetIconByName("ArrowLeft"), null, "");
            button.AddToClassList(PREVIOUS_BUTTON_STYLE_NAME);
            button.clicked += onClicked;

            return button;
        }

        protected Button CreateNextButton(System.Action onClicked)
        {
            Button button = m_ReferenceProvider.ElementFactory.CreateButton(null, "", ButtonStyles.ContentOnly, "", "", m_ReferenceProvider.IconProvider.GetIconByName("ArrowRight"), null, "");
            button.AddToClassList(NEXT_BUTTON_STYLE_NAME);
            button.clicked += onClicked;

            return button;
        }

        /// <summary>
        /// A 35-pixel horizontal gap that fills the slot of an arrow button that is not shown.
        /// </summary>
        protected VisualElement CreateButtonSizedEmptySpace()
        {
            return m_ReferenceProvider.ElementFactory.CreateSpaceHorizontal(null, 35);
        }

        /// <summary>
        /// Lays out a horizontal row of previous arrow or spacer, then the content, then next arrow
        /// or spacer. The content is picked in the order PreviewElement, Thumbnail, Image. With 3
        /// contents, index 0 gives spacer, content, next, and index 2 gives previous, content,
        /// spacer. The arrow lambdas capture the asset, so paging stays within the same asset.
        /// </summary>
        protected VisualElement CreateContentElement(AssetManagment.Asset asset, Content content)
        {
            VisualElement contentElement = m_ReferenceProvider.ElementFactory.CreateContainer(null, ContainerStyles.Horizontal);

            if (m_ContentIndex > 0)
            {
                contentElement.Add(CreatePreviousButton(() => { ShowPreviousContent(asset); }));
            }
            else
            {
                contentElement.Add(CreateButtonSizedEmptySpace());
            }

            if (content.PreviewElement != null)
            {
                contentElement.Add(content.PreviewElement);
            }
            else if (content.Thumbnail != null)
            {
                VisualElement thumbnailElement = CreateThumbnailElement(content.Thumbnail);
                if (thumbnailElement != null)
                {
                    contentElement.Add(thumbnailElement);
                }
            }
            else if (content.Image != null)
            {
                contentElement.Add(CreateTextureContent(content.Image.Texture));
            }

            if (m_ContentIndex < m_Contents.Count - 1)
            {
                contentElement.Add(CreateNextButton(() => { ShowNextContent(asset); }));
            }
            else
            {
                contentElement.Add(CreateButtonSizedEmptySpace());
            }

            return contentElement;
        }

        /// <summary>
        /// Returns null unless a player is given and the path names an existing file whose
        /// extension maps to the video asset type. The element starts at 400x225 and shows the
        /// player's target render texture as its background. It is resized once the asset inspector
        /// reports the player ready.
        /// </summary>
        protected VisualElement CreateVideoPlayerElement(UnityEngine.Video.VideoPlayer videoPlayer, string urlPath)
        {
            if (string.IsNullOrEmpty(urlPath) || !System.IO.File.Exists(urlPath) || videoPlayer == null)
            {
                return null;
            }

            if (AssetManagment.AssetTypeSettings.GetAssetTypeByFileEnding(System.IO.Path.GetExtension(urlPath)) != AssetManagment.AssetTypes.Video)
            {
                return null;
            }

            videoPlayer.enabled = true;
            videoPlayer.url = urlPath;
            videoPlayer.isLooping = true;

            var videoElement = new VisualElement()
            {
                name = "videoElement"
            };

            videoElement.style.height = 225;
            videoElement.style.width = 400;

            var background = new Background();
            background.renderTexture = videoPlayer.targetTexture;
            videoElement.style.backgroundImage = new StyleBackground(background);
            videoElement.AddToClassList(PREVIEW_STYLE_NAME);

            m_AssetInspector.StartWaitUntilVideoPlayerIsReady(() =>
            {
                ShowVideoWhenVideoPlayerIsReady(videoPlayer, videoElement);
            });

            return videoElement;
        }

        /// <summary>
        /// Advances one page, and the bounds check returns early at the last page.
        /// BeforeShowNextContent sees the new content before anything is rebuilt. An empty content
        /// switches to ShowIcon, which leaves the index advanced but shows no arrows.
        /// </summary>
        protected void ShowNextContent(AssetManagment.Asset asset)
        {
            int nextIndex = m_ContentIndex + 1;
            if (nextIndex <= 0 || nextIndex >= m_Contents.Count || m_Contents == null)
            {
                return;
            }

            m_ContentIndex = nextIndex;

            Content content = m_Contents[m_ContentIndex];

            BeforeShowNextContent(content);

            if (content.IsEmpty())
            {
                ShowIcon(asset);
                return;
            }

            RemoveContentAndDataLabel();

            m_ContentElement = CreateContentElement(asset, content);
            m_DataLabelElement = CreateDataLabelElement(asset, CreateContentData(content));

            m_InspectorWindow.Add(m_ContentElement);
            m_InspectorWindow.Add(m_DataLabelElement);
        }

        /// <summary>
        /// Steps back one page and stops at index 0. Otherwise it follows the same steps as
        /// ShowNextContent, with BeforeShowPreviousContent as its hook.
        /// </summary>
        protected void ShowPreviousContent(AssetManagment.Asset asset)
        {
            int newIndex = m_ContentIndex - 1;
            if (newIndex < 0 || newIndex > m_Contents.Count || m_Contents == null)
            {
                return;
            }

            m_ContentIndex = newIndex;

            Content content = m_Contents[m_ContentIndex];

            BeforeShowPreviousContent(content);

            if (content.IsEmpty())
            {
                ShowIcon(asset);
                return;
            }

            RemoveContentAndDataLabel();

            m_ContentElement = CreateContentElement(asset, content);
            m_DataLabelElement = CreateDataLabelElement(asset, CreateContentData(content));

            m_InspectorWindow.Add(m_ContentElement);
            m_InspectorWindow.Add(m_DataLabelElement);
        }

        /// <summary>
        /// Runs after the index changes and before the page is rebuilt; it is empty in the base
        /// class.
        /// </summary>
        protected virtual void BeforeShowNextContent(Content content)
        {

        }

        protected virtual void BeforeShowPreviousContent(Content content)
        {

        }

        /// <summary>
        /// Invoked through the popup's close callback. Overrides should call base so the video
        /// player is disabled.
        /// </summary>
        protected virtual void OnInspectorClosed()
        {
            DisableVideoPlayer();
        }

        private void DisableVideoPlayer()
        {
            if (m_VideoPlayer == null)
            {
                return;
            }

            m_VideoPlayer.enabled = false;
        }

        /// <summary>
        /// Runs from the inspector's wait callback, once the player reports the video's dimensions.
        /// The render texture is released before its size changes and recreated afterwards, because
        /// Unity rejects size changes on a created RenderTexture. The element then takes the
        /// texture's new size.
        /// </summary>
        private void ShowVideoWhenVideoPlayerIsReady(UnityEngine.Video.VideoPlayer videoPlayer, VisualElement videoElement)
        {
            float aspectRatio = (float)videoPlayer.width / (float)videoPlayer.height;
            int maxWidth = MAX_PREVIEW_HEIGHT;
            int maxHeight = MAX_PREVIEW_HEIGHT;

            videoPlayer.targetTexture.Release();
            SetRenderTextureWidthAndHeight(videoPlayer, aspectRatio, maxWidth, maxHeight);
            videoPlayer.targetTexture.Create();

            videoElement.style.height = videoPlayer.targetTexture.height;
            videoElement.style.width = videoPlayer.targetTexture.width;
        }

        /// <summary>
        /// Fits the larger side into the limit and derives the other side from the aspect ratio. A
        /// 1920x1080 video (ratio ≈1.778) gives 600 wide by (int)(600/1.778) = 337 tall. A 720x1280
        /// video (ratio 0.5625) gives 600 tall by 337 wide. A 640x320 video stays 640 wide by 320
        /// tall.
        /// </summary>
        private void SetRenderTextureWidthAndHeight(UnityEngine.Video.VideoPlayer videoPlayer, float aspectRatio, int maxWidth, int maxHeight)
        {
            if (aspectRatio >= 1)
            {
                videoPlayer.targetTexture.width = System.Math.Min((int)videoPlayer.width, maxWidth);
                videoPlayer.targetTexture.height = (int)((float)videoPlayer.targetTexture.width / aspectRatio);
            }
            else
            {
                videoPlayer.targetTexture.height = System.Math.Min((int)videoPlayer.height, maxHeight);
                videoPlayer.targetTexture.width = (int)((float)videoPlayer.targetTexture.height * aspectRatio);
            }
        }

        /// <summary>
        /// One page of the inspector. Each constructor sets exactly one of the three fields, so
        /// IsEmpty is true only when that argument was null.
        /// </summary>
        public class Content
        {
            public VisualElement PreviewElement;
            public AssetManagment.Thumbnail Thumbnail;
            public AssetManagment.TextureFrame Image;

            public Content(VisualElement previewElement)
            {
                PreviewElement = previewElement;
            }

            public Content(AssetManagment.Thumbnail thumbnail)
            {
                Thumbnail = thumbnail;
            }

            public Content(AssetManagment.TextureFrame image)
            {
                Image = image;
            }

            public bool IsEmpty()
            {
                return Thumbnail == null && PreviewElement == null && Image == null;
            }
        }
    }
}

/*
 * Shows a loaded 3D model as a live render in the inspector. Show clones the model into a
 * Model3DPreview scene, wraps the preview's render texture in a 400 by 400 UI element, and puts
 * that element first in the content list, ahead of the thumbnails. CreateContentData turns the
 * preview's model bounds into a width, height and depth label in metres. Closing the inspector
 * destroys the preview scene. If the object is not a GameObject, or the preview or its element
 * cannot be made, the asset goes to the base inspector.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.AssetManagment;
using WorldBuilder.Plugins;

namespace WorldBuilder.UI
{
    public class Model3DAssetInspector : AssetInspectorBase
    {
        private const int PREVIEW_WIDTH = 400;
        private const int PREVIEW_HEIGHT = 400;

        public Model3DAssetInspector(ReferenceProvider referenceProvider, UIAssetDataProvider assetDataProvider, UIAssetInspector assetInspector, UnityEngine.Video.VideoPlayer videoPlayer) : base(referenceProvider, assetDataProvider, assetInspector, videoPlayer)
        {
        }

        public override void Show(Asset asset)
        {
            if (!asset.IsLoaded) { return; }

            if (m_InspectorWindow == null) { m_InspectorWindow = CreateInspectorWindow(asset.MetaData.Name); }

            RemoveContentAndDataLabel();

            var model = asset.GetObject() as GameObject;
            if (model == null) { base.Show(asset); return; }
            var preview = new Model3DPreview();
            // m_Preview is set before Setup runs, so a failed setup still leaves a preview whose
            // root DestroyPreview can remove on close.
            m_Preview = preview;
            if (preview.Setup(PREVIEW_WIDTH, PREVIEW_HEIGHT, model) == null) { base.Show(asset); return; }
            m_PreviewElement = ShowPreview(preview);
            if (m_PreviewElement == null) { base.Show(asset); return; }

            m_Contents = new List<Content>() { new Content(m_PreviewElement) };

            AddThumbnailsToContents(asset);
            ShowContentAndDataLabel(asset);
        }

        protected override void OnInspectorClosed()
        {
            base.OnInspectorClosed();

            DestroyPreview();
        }

        private VisualElement ShowPreview(Model3DPreview preview)
        {
            var previewElement = new VisualElement()
            {
                name = "previewElement",
                style =
                {
                    width = preview.Width,
                    height = preview.Height,
                }
            };

            // The element's background is the render texture that the preview camera targets, so
            // the element shows what that camera draws.
            var background = new Background() { renderTexture = preview.GetRenderTexture() };
            previewElement.style.backgroundImage = new StyleBackground(background);
            return previewElement;
        }

        private void DestroyPreview()
        {
            if (m_Preview is not Model3DPreview preview) { return; }
            preview?.DestroyPreview();
        }

        protected override string CreateContentData(Content content)
        {
            if (content.PreviewElement != null)
            {
                if (m_Preview is not Model3DPreview preview) { return null; }

                float width = preview.ModelBounds.size.x;
                float height = preview.ModelBounds.size.y;
                float depth = preview.ModelBounds.size.z;

                string format = "0.0";
                // The smallest dimension picks the number of decimals, and each later check
                // overrides the earlier one. For sizes (1.2, 0.05, 3) the minimum is 0.05, the
                // format is "0.00", and the width prints as "1.20 m". A minimum of 0.0005 gives
                // "0.0000".
                if (Mathf.Min(new float[] { width, height, depth }) < 0.1f) { format = "0.00"; }
                if (Mathf.Min(new float[] { width, height, depth }) < 0.01f) { format = "0.000"; }
                if (Mathf.Min(new float[] { width, height, depth }) < 0.001f) { format = "0.0000"; }

                string data = "";
                data += "Width: \t\t" + width.ToString(format) + " m";
                data += Environment.NewLine;
                data += "Height: \t\t" + height.ToString(format) + " m";
                data += Environment.NewLine;
                data += "Depth: \t\t" + depth.ToString(format) + " m";
                data += Environment.NewLine;
                data += Environment.NewLine;
                return data;
            }

            return base.CreateContentData(content);
        }
    }
}

using Daltavio.Processes;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core.Processes;

namespace CyvaZo.AssetManagment
{
    /// <summary>
    /// This process creates thumbnails from the given list of thumbnails.
    /// This is mainly used for video thumbnails (when selecting a video as thumbnail) as
    /// for videos we only get the path to the video, not the thumbnail path.
    /// </summary>
    public class CreateThumbnailsProcess : Process
    {
        public List<Thumbnail> CreatedThumbnails => m_CreatedThumbnails;

        private List<Thumbnail> m_CreatedThumbnails = null;
        private List<Texture2D> m_ThumbnailTextures = null;
        private List<string> m_ThumbnailVideoPaths = null;

        /// <summary>
        /// <paramref name="thumbnailLoadProcesses"/>
        /// using this parameter is more efficient than having to load the images again if we already have them in memory.
        /// </summary>
        public CreateThumbnailsProcess(List<string> videoThumbnailPaths, List<DownloadImageWebRequestProcess> thumbnailLoadProcesses, string name = "Create Thumbnails Process") : base(name)
        {
            m_ThumbnailTextures = new List<Texture2D>();
            foreach (DownloadImageWebRequestProcess thumbnailLoadProcess in thumbnailLoadProcesses)
            {
                // A null process or a null result still adds a null entry, keeping the count
                // aligned with the input. Null entries are skipped later.
                m_ThumbnailTextures.Add(thumbnailLoadProcess?.ResultTexture);
            }

            m_ThumbnailVideoPaths = new List<string>();
            foreach (string videoThumbnailPath in videoThumbnailPaths)
            {
                // Only paths whose extension maps to Mp4Video are kept. Other files in this list
                // are silently dropped.
                if (AssetTypeSettings.GetAssetTypeByFileEnding(Path.GetExtension(videoThumbnailPath)) == AssetTypes.Mp4Video)
                {
                    m_ThumbnailVideoPaths.Add(videoThumbnailPath);
                }
            }
        }

        protected override IEnumerator ProcessFunc()
        {
            // Returns early when there is no input. CreatedThumbnails then stays null rather than
            // becoming an empty list, so callers must check for null.
            if ((m_ThumbnailVideoPaths == null || m_ThumbnailVideoPaths.Count == 0) &&
                (m_ThumbnailTextures == null || m_ThumbnailTextures.Count == 0))
            {
                yield break;
            }

            // Video thumbnails come first, followed by the downsized texture thumbnails, in input
            // order.
            List<Thumbnail> thumbnails = new List<Thumbnail>();
            if (m_ThumbnailVideoPaths != null)
            {
                foreach (string videoThumbnailPath in m_ThumbnailVideoPaths)
                {
                    if (!string.IsNullOrEmpty(videoThumbnailPath))
                        thumbnails.Add(new Thumbnail(Thumbnail.ThumbnailType.VideoUrl, videoThumbnailPath));
                }
            }

            if (m_ThumbnailTextures != null)
            {
                foreach (Texture2D thumbnailTexture in m_ThumbnailTextures)
                {
                    if (thumbnailTexture != null)
                    {
                        Thumbnail thumbnail = ThumbnailCreator.CreateDownSizedThumbnailFromTexture(thumbnailTexture);
                        thumbnails.Add(thumbnail);

                        // Yields once per texture, since downsizing each one is the costly part.
                        // Video entries are added without yielding.
                        yield return null;
                    }
                }
            }

            m_CreatedThumbnails = thumbnails;
        }
    }
}

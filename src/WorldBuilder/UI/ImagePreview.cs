/*
 * Holds a texture and reports its pixel width and height for the image inspector's size line,
 * returning 0 for both when the texture is null.
 */
using UnityEngine;

namespace WorldBuilder.UI
{
    public class ImagePreview : AssetPreviewBase
    {
        private Texture2D m_Tex;

        public ImagePreview(Texture2D tex)
        {
            m_Tex = tex;
        }

        public int GetImageWidth()
        {
            if (m_Tex == null)
            {
                return 0;
            }

            return m_Tex.width;
        }

        public int GetImageHeight()
        {
            if (m_Tex == null)
            {
                return 0;
            }

            return m_Tex.height;
        }
    }
}

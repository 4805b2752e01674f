using UnityEngine;

namespace WorldBuilder.AssetManagment
{
    /// <summary>
    /// One image of an image asset: a still image, a frame of an animated image (with its time stamp)
    /// or a page of a document (with its page number).
    /// </summary>
    public class TextureFrame
    {
        public Texture2D Texture;

        /// <summary>Time of the frame in an animation in milliseconds; -1 for a still image.</summary>
        public long TimeStampMS = -1;

        /// <summary>
        /// The page of a document; it stays 0 unless the creating code sets it.
        /// </summary>
        public int PageNumber;
    }
}

/*
 * Decodes PNG or JPG bytes into a new Texture2D; LoadImage replaces the 2x2 placeholder size with
 * the image's own size.
 */
namespace WorldBuilder.Misc
{
    using UnityEngine;

    public static class LoadImageWrapper
    {
        public static Texture2D LoadImage(byte[] bytes)
        {
            Texture2D t = new Texture2D(2, 2);
            t.LoadImage(bytes);
            return t;
        }
    }
}

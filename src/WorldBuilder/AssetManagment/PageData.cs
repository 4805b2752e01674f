/*
 * Bundles an image's width and height with its pixels as Color32 values.
 */
using UnityEngine;

namespace WorldBuilder.AssetManagment
{
    public class PageData
    {
        public int Width;
        public int Height;

        public Color32[] Colors;
    }
}

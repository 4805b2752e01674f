/*
 * Builds texture thumbnails from an image or a material. The downsized and skybox thumbnails both
 * go through Resample, which samples the source bilinearly inside a UV rectangle, one sample per
 * target pixel. The single-colour thumbnail fills a 64×64 texture with one averaged colour. Each
 * result is a new Texture2D wrapped in a Thumbnail, which encodes it when it is serialized.
 */
using UnityEngine;

namespace WorldBuilder.AssetManagment
{
    /// <summary>Makes the small texture thumbnails of assets.</summary>
    public static class ThumbnailCreator
    {
        private const int THUMBNAIL_SIZE = 256;

        public static Thumbnail CreateDownSizedThumbnailFromTexture(Texture2D texture)
        {
            // The scale is capped at 1, so only large images shrink and the longest side becomes
            // 256. For example, 1024×512 gives scale 0.25 and a 256×128 thumbnail, while 100×50
            // stays 100×50.
            float scale = Mathf.Min(1f, (float)THUMBNAIL_SIZE / Mathf.Max(texture.width, texture.height));
            // Max(1, …) keeps a very thin image from reaching a zero dimension. For example,
            // 4000×2 gives scale 0.064, and its height rounds to 0 and becomes 1.
            int width = Mathf.Max(1, Mathf.RoundToInt(texture.width * scale));
            int height = Mathf.Max(1, Mathf.RoundToInt(texture.height * scale));
            // The UV rectangle (0,0,1,1) covers the whole source image.
            return new Thumbnail(Thumbnail.ThumbnailType.Texture, Resample(texture, new Rect(0, 0, 1, 1), width, height));
        }

        /// <summary>Skybox images are wider than high: the thumbnail is the square from their middle.</summary>
        public static Thumbnail GenerateThumbnailFromSkyboxTexture(Texture2D texture)
        {
            float side = Mathf.Min(texture.width, texture.height);
            // The rectangle is centred on the longer axis. For example, 2048×1024 gives side 1024,
            // u from 0.25 with width 0.5, and v from 0 with height 1. A taller image is centred
            // vertically in the same way.
            Rect square = new Rect((1f - side / texture.width) / 2f, (1f - side / texture.height) / 2f, side / texture.width, side / texture.height);
            // The size is capped at both 256 and the square's side, so a small skybox is never
            // enlarged.
            int size = Mathf.Min(THUMBNAIL_SIZE, (int)side);
            return new Thumbnail(Thumbnail.ThumbnailType.Texture, Resample(texture, square, size, size));
        }

        /// <summary>A thumbnail of one colour: the average colour of the material's texture (a skybox's cubemap), else its colour.</summary>
        public static Thumbnail CreateSingleColorThumbnailFromMaterial(Material material)
        {
            Color color = material.HasProperty("_BaseColor") ? material.GetColor("_BaseColor") : material.color;
            // A cubemap in _Tex replaces the colour with the average of the four side faces, so
            // the tint is ignored and the up and down faces are skipped. A 2D _BaseMap is averaged
            // and multiplied by the tint.
            if (material.GetTexture("_Tex") is Cubemap cubemap)
                color = Average(cubemap.GetPixels(CubemapFace.PositiveX), cubemap.GetPixels(CubemapFace.NegativeX), cubemap.GetPixels(CubemapFace.PositiveZ), cubemap.GetPixels(CubemapFace.NegativeZ));
            else if (material.GetTexture("_BaseMap") is Texture2D texture)
                color = Average(texture.GetPixels()) * color;

            Texture2D thumbnail = new Texture2D(THUMBNAIL_SIZE / 4, THUMBNAIL_SIZE / 4);
            Color[] pixels = new Color[thumbnail.width * thumbnail.height];
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = color;
            thumbnail.SetPixels(pixels);
            thumbnail.Apply();
            return new Thumbnail(Thumbnail.ThumbnailType.Texture, thumbnail);
        }

        private static Texture2D Resample(Texture2D source, Rect uvRect, int width, int height)
        {
            Texture2D target = new Texture2D(width, height);
            Color[] pixels = new Color[width * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    pixels[y * width + x] = source.GetPixelBilinear(uvRect.x + (x + 0.5f) / width * uvRect.width, uvRect.y + (y + 0.5f) / height * uvRect.height);
            target.SetPixels(pixels);
            target.Apply();
            return target;
        }

        /// <summary>
        /// All sets are pooled pixel by pixel, so a larger set weighs more in the result.
        /// </summary>
        private static Color Average(params Color[][] pixelSets)
        {
            Color sum = Color.clear;
            int count = 0;
            foreach (Color[] pixels in pixelSets)
            {
                foreach (Color pixel in pixels)
                    sum += pixel;
                count += pixels.Length;
            }
            // With no pixels at all, the result is Color.clear instead of a division by zero.
            return count == 0 ? Color.clear : sum / count;
        }
    }
}

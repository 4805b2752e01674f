/*
 * Decodes WebP bytes into texture frames. LoadWEBPFromBytes has a SkiaSharp codec draw each frame
 * into one reused RGBA bitmap. After each pass, ToTexture copies the bitmap into a new Unity
 * texture, so every frame keeps its own pixels.
 */
using System;
using System.Collections.Generic;
using SkiaSharp;
using UnityEngine;

namespace WorldBuilder.AssetManagment
{
    public partial class AssetImport
    {
        /// <summary>
        /// Decodes a WebP image with SkiaSharp: one frame for a still image (TimeStampMS -1),
        /// every frame with its start time for an animated one.
        /// </summary>
        public static List<TextureFrame> LoadWEBPFromBytes(byte[] bytes)
        {
            var results = new List<TextureFrame>();
            using (var codec = SKCodec.Create(new SKMemoryStream(bytes)))
            {
                if (codec == null)
                    return results;

                var info = new SKImageInfo(codec.Info.Width, codec.Info.Height, SKColorType.Rgba8888, SKAlphaType.Unpremul);
                SKCodecFrameInfo[] frameInfos = codec.FrameInfo;
                // When the codec reports no frame infos, one pass is still made, with default
                // options.
                int frameCount = Math.Max(1, frameInfos.Length);
                long timeStamp = 0;
                using (var bitmap = new SKBitmap(info))
                {
                    for (int i = 0; i < frameCount; i++)
                    {
                        // A frame that needs no earlier frame is decoded alone. Otherwise i - 1 is
                        // named as the prior frame, whose pixels the reused bitmap still holds,
                        // and the new frame is drawn over them.
                        var options = frameInfos.Length > 0 ? new SKCodecOptions(i, frameInfos[i].RequiredFrame == -1 ? -1 : i - 1) : new SKCodecOptions();
                        codec.GetPixels(info, bitmap.GetPixels(), options);
                        // Start times are running sums of the durations: frames of 100, 100 and 50
                        // ms start at 0, 100 and 200. A single frame gets -1.
                        results.Add(new TextureFrame { Texture = ToTexture(bitmap), TimeStampMS = frameInfos.Length > 1 ? timeStamp : -1 });
                        if (frameInfos.Length > 0)
                            timeStamp += frameInfos[i].Duration;
                    }
                }
            }
            return results;
        }

        /// <summary>The bitmap's pixels as a texture (rows turned: a texture's row 0 is at the bottom).</summary>
        private static Texture2D ToTexture(SKBitmap bitmap)
        {
            int width = bitmap.Width, height = bitmap.Height;
            byte[] bytes = bitmap.Bytes;
            var colors = new Color32[width * height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // Texture row y reads bitmap row height - 1 - y, at four bytes per pixel; with
                    // height 4, texture row 0 reads bitmap row 3.
                    int source = ((height - 1 - y) * width + x) * 4;
                    colors[y * width + x] = new Color32(bytes[source], bytes[source + 1], bytes[source + 2], bytes[source + 3]);
                }
            }
            var texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
            texture.SetPixels32(colors);
            texture.Apply();
            return texture;
        }
    }
}

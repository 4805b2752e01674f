// Stand-in for Superla's RadianceHDR (a Unity asset that reads Radiance .hdr images; see README "Stand-ins").
// The decoding is handed on to StbImageSharp; the result is a float RGB texture, row 0 at the bottom as in Unity.
using StbImageSharp;
using UnityEngine;

namespace Superla.RadianceHDR
{
    public class RadianceHDRTexture
    {
        public Texture2D texture { get; private set; }

        public RadianceHDRTexture(byte[] data)
        {
            ImageResultFloat image = ImageResultFloat.FromMemory(data, ColorComponents.RedGreenBlue);
            Color[] pixels = new Color[image.Width * image.Height];
            for (int y = 0; y < image.Height; y++)
            {
                for (int x = 0; x < image.Width; x++)
                {
                    int source = ((image.Height - 1 - y) * image.Width + x) * 3;
                    pixels[y * image.Width + x] = new Color(image.Data[source], image.Data[source + 1], image.Data[source + 2], 1f);
                }
            }
            texture = new Texture2D(image.Width, image.Height, TextureFormat.RGBAFloat, false);
            texture.SetPixels(pixels);
            texture.Apply();
        }
    }
}

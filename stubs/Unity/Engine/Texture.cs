// Stand-in for UnityEngine.Texture, Texture2D, Cubemap, RenderTexture, Sprite and Font (Unity engine; see README "Stand-ins").
// Texture2D keeps real pixels (row 0 at the bottom, as in Unity) and decodes/encodes PNG and JPEG with SkiaSharp.
// Nothing is rendered: a RenderTexture keeps what is written to it (cleared pixels unless ReadPixels/Blit give it some).
using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;

namespace UnityEngine
{
	public enum TextureFormat
	{
		Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14,
		RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, BC6H = 24, BC7 = 25, RGB9e5Float = 22, R8 = 63, RG16 = 62
	}
	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15, R8 = 16, DefaultHDR = 9 }
	public enum RenderTextureReadWrite { Default, Linear, sRGB }
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
	public enum CubemapFace { Unknown = -1, PositiveX = 0, NegativeX = 1, PositiveY = 2, NegativeY = 3, PositiveZ = 4, NegativeZ = 5 }
	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
	public enum SpriteMeshType { FullRect, Tight }

	public class Texture : Object
	{
		protected int m_Width, m_Height;
		public virtual int width { get => m_Width; set => m_Width = value; }
		public virtual int height { get => m_Height; set => m_Height = value; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; }
		public int anisoLevel { get; set; } = 1;
		public virtual int mipmapCount => 1;
		public virtual bool isReadable => true;
		public Vector2 texelSize => new Vector2(1f / width, 1f / height);
	}

	public class Texture2D : Texture
	{
		internal Color32[] m_Pixels;
		internal Color[] m_FloatPixels;
		int m_MipCount = 1;
		bool m_Readable = true;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
		{
			format = textureFormat;
			Allocate(width, height, mipChain);
		}
		public Texture2D(int width, int height, TextureFormat textureFormat, int mipCount, bool linear) : this(width, height, textureFormat, mipCount > 1, linear) { }

		public TextureFormat format { get; private set; }
		public override int mipmapCount => m_MipCount;
		public override bool isReadable => m_Readable;
		/// <summary>
		/// Each get builds a new 4x4 texture in this stub; Unity returns one shared built-in
		/// texture.
		/// </summary>
		public static Texture2D whiteTexture => Filled(Color.white);
		public static Texture2D blackTexture => Filled(Color.black);
		public static Texture2D grayTexture => Filled(Color.gray);

		static Texture2D Filled(Color c)
		{
			var t = new Texture2D(4, 4);
			t.SetPixels(Enumerable.Repeat(c, 16).ToArray());
			return t;
		}

		static bool IsFloat(TextureFormat f) => f == TextureFormat.RHalf || f == TextureFormat.RGHalf || f == TextureFormat.RGBAHalf || f == TextureFormat.RFloat
			|| f == TextureFormat.RGFloat || f == TextureFormat.RGBAFloat || f == TextureFormat.BC6H || f == TextureFormat.RGB9e5Float;

		void Allocate(int w, int h, bool mipChain)
		{
			m_Width = Math.Max(1, w); m_Height = Math.Max(1, h);
			m_MipCount = mipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(m_Width, m_Height), 2)) : 1;
			m_Pixels = null; m_FloatPixels = null;
			if (IsFloat(format)) m_FloatPixels = new Color[m_Width * m_Height];
			else m_Pixels = new Color32[m_Width * m_Height];
		}

		public bool Reinitialize(int width, int height) { Allocate(width, height, m_MipCount > 1); return true; }
		public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap) { this.format = format; Allocate(width, height, hasMipMap); return true; }
		public bool Resize(int width, int height) => Reinitialize(width, height);

		void CheckReadable() { if (!m_Readable) throw new UnityException($"Texture '{name}' is not readable, the texture memory can not be accessed from scripts."); }

		#region Pixels

		public Color GetPixel(int x, int y)
		{
			CheckReadable();
			// Out-of-range coordinates are always clamped here; Unity clamps or repeats them by
			// the wrap mode.
			x = Mathf.Clamp(x, 0, m_Width - 1); y = Mathf.Clamp(y, 0, m_Height - 1);
			int i = y * m_Width + x;
			return m_FloatPixels != null ? m_FloatPixels[i] : (Color)m_Pixels[i];
		}
		public void SetPixel(int x, int y, Color color)
		{
			CheckReadable();
			if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
			int i = y * m_Width + x;
			if (m_FloatPixels != null) m_FloatPixels[i] = color; else m_Pixels[i] = color;
		}
		public Color GetPixelBilinear(float u, float v)
		{
			float fx = u * m_Width - 0.5f, fy = v * m_Height - 0.5f;
			int x0 = Mathf.FloorToInt(fx), y0 = Mathf.FloorToInt(fy);
			float tx = fx - x0, ty = fy - y0;
			Color Sample(int x, int y) => GetPixel(wrapMode == TextureWrapMode.Repeat ? ((x % m_Width) + m_Width) % m_Width : x, wrapMode == TextureWrapMode.Repeat ? ((y % m_Height) + m_Height) % m_Height : y);
			return Color.LerpUnclamped(Color.LerpUnclamped(Sample(x0, y0), Sample(x0 + 1, y0), tx), Color.LerpUnclamped(Sample(x0, y0 + 1), Sample(x0 + 1, y0 + 1), tx), ty);
		}
		public Color[] GetPixels() => GetPixels(0, 0, m_Width, m_Height);
		/// <summary>
		/// The mip level is ignored and the full-size pixels are returned; Unity returns the pixels
		/// of that mip level.
		/// </summary>
		public Color[] GetPixels(int miplevel) => GetPixels();
		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			CheckReadable();
			var result = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++)
					result[j * blockWidth + i] = GetPixel(x + i, y + j);
			return result;
		}
		public Color32[] GetPixels32()
		{
			CheckReadable();
			if (m_Pixels != null) return (Color32[])m_Pixels.Clone();
			return Array.ConvertAll(m_FloatPixels, c => (Color32)c);
		}
		public void SetPixels(Color[] colors) => SetPixels(0, 0, m_Width, m_Height, colors);
		/// <summary>
		/// The mip level is ignored and the full-size level is written; Unity writes the given
		/// level.
		/// </summary>
		public void SetPixels(Color[] colors, int miplevel) => SetPixels(colors);
		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			CheckReadable();
			if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++)
					SetPixel(x + i, y + j, colors[j * blockWidth + i]);
		}
		public void SetPixels32(Color32[] colors)
		{
			CheckReadable();
			if (colors == null || colors.Length < m_Width * m_Height) throw new ArgumentException("Array size must be at least width*height");
			if (m_Pixels != null) Array.Copy(colors, m_Pixels, m_Pixels.Length);
			else for (int i = 0; i < m_FloatPixels.Length; i++) m_FloatPixels[i] = colors[i];
		}
		public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
		{
			CheckReadable();
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++)
					SetPixel(x + i, y + j, colors[j * blockWidth + i]);
		}
		/// <summary>
		/// Always 4 bytes per pixel in RGBA order with no mip levels, whatever the format; Unity
		/// returns the data in the texture's own format.
		/// </summary>
		public byte[] GetRawTextureData()
		{
			CheckReadable();
			var bytes = new byte[m_Width * m_Height * 4];
			Color32[] px = GetPixels32();
			for (int i = 0; i < px.Length; i++) { bytes[i * 4] = px[i].r; bytes[i * 4 + 1] = px[i].g; bytes[i * 4 + 2] = px[i].b; bytes[i * 4 + 3] = px[i].a; }
			return bytes;
		}
		public void LoadRawTextureData(byte[] data)
		{
			var px = new Color32[m_Width * m_Height];
			for (int i = 0; i < px.Length && i * 4 + 3 < data.Length; i++) px[i] = new Color32(data[i * 4], data[i * 4 + 1], data[i * 4 + 2], data[i * 4 + 3]);
			SetPixels32(px);
		}
		public void Apply() => Apply(true, false);
		public void Apply(bool updateMipmaps) => Apply(updateMipmaps, false);
		/// <summary>
		/// Only marks the texture unreadable when asked; nothing is uploaded, since the stored
		/// pixels are all there is, whereas Unity uploads the changes to the GPU.
		/// </summary>
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { if (makeNoLongerReadable) m_Readable = false; }

		/// <summary>Copies from RenderTexture.active into this texture.</summary>
		public void ReadPixels(Rect source, int destX, int destY) => ReadPixels(source, destX, destY, true);
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
		{
			// With no active RenderTexture the area is filled with clear here; Unity reads from
			// the screen.
			RenderTexture rt = RenderTexture.active;
			Texture2D src = rt != null ? rt.Pixels : null;
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++)
					SetPixel(destX + x, destY + y, src != null ? src.GetPixel((int)source.x + x, (int)source.y + y) : Color.clear);
		}

		#endregion

		#region Image files

		/// <summary>Decodes a PNG or JPEG into this texture (its size and format change to the image's); false when the data is no image.</summary>
		public bool LoadImage(byte[] data) => LoadImage(data, false);
		public bool LoadImage(byte[] data, bool markNonReadable)
		{
			if (data == null || data.Length == 0) return false;
			using SKBitmap decoded = SKBitmap.Decode(data);
			if (decoded == null) return false;
			using SKBitmap bitmap = decoded.ColorType == SKColorType.Rgba8888 && decoded.AlphaType == SKAlphaType.Unpremul ? decoded.Copy() : ToRgba(decoded);
			bool jpeg = data.Length > 2 && data[0] == 0xFF && data[1] == 0xD8;
			format = jpeg ? TextureFormat.RGB24 : TextureFormat.RGBA32;
			Allocate(bitmap.Width, bitmap.Height, m_MipCount > 1);
			byte[] bytes = bitmap.Bytes;
			for (int y = 0; y < m_Height; y++)
			{
				int src = (m_Height - 1 - y) * bitmap.RowBytes;
				for (int x = 0; x < m_Width; x++, src += 4)
					m_Pixels[y * m_Width + x] = new Color32(bytes[src], bytes[src + 1], bytes[src + 2], jpeg ? (byte)255 : bytes[src + 3]);
			}
			m_Readable = !markNonReadable;
			return true;
		}

		static SKBitmap ToRgba(SKBitmap source)
		{
			var target = new SKBitmap(new SKImageInfo(source.Width, source.Height, SKColorType.Rgba8888, SKAlphaType.Unpremul));
			using (var canvas = new SKCanvas(target))
			{
				canvas.Clear(SKColors.Transparent);
				canvas.DrawBitmap(source, 0, 0);
			}
			return target;
		}

		SKBitmap ToBitmap()
		{
			CheckReadable();
			var bitmap = new SKBitmap(new SKImageInfo(m_Width, m_Height, SKColorType.Rgba8888, SKAlphaType.Unpremul));
			var bytes = new byte[m_Width * m_Height * 4];
			Color32[] px = GetPixels32();
			for (int y = 0; y < m_Height; y++)
				for (int x = 0; x < m_Width; x++)
				{
					Color32 c = px[(m_Height - 1 - y) * m_Width + x];
					int d = (y * m_Width + x) * 4;
					bytes[d] = c.r; bytes[d + 1] = c.g; bytes[d + 2] = c.b; bytes[d + 3] = c.a;
				}
			System.Runtime.InteropServices.Marshal.Copy(bytes, 0, bitmap.GetPixels(), bytes.Length);
			return bitmap;
		}

		byte[] Encode(SKEncodedImageFormat imageFormat, int quality)
		{
			using SKBitmap bitmap = ToBitmap();
			using SKData data = bitmap.Encode(imageFormat, quality);
			return data.ToArray();
		}
		public byte[] EncodeToPNG() => Encode(SKEncodedImageFormat.Png, 100);
		public byte[] EncodeToJPG() => EncodeToJPG(75);
		public byte[] EncodeToJPG(int quality) => Encode(SKEncodedImageFormat.Jpeg, quality);

		#endregion

		internal protected override Object CloneObject()
		{
			var copy = (Texture2D)MemberwiseClone();
			copy.m_Pixels = (Color32[])m_Pixels?.Clone();
			copy.m_FloatPixels = (Color[])m_FloatPixels?.Clone();
			return copy;
		}
	}

	public class Cubemap : Texture
	{
		readonly Dictionary<CubemapFace, Color[]> m_Faces = new Dictionary<CubemapFace, Color[]>();
		public Cubemap(int width, TextureFormat textureFormat, bool mipChain) { m_Width = m_Height = width; format = textureFormat; }
		public TextureFormat format { get; }
		public void SetPixels(Color[] colors, CubemapFace face) => m_Faces[face] = (Color[])colors.Clone();
		public void SetPixels(Color[] colors, CubemapFace face, int miplevel) => SetPixels(colors, face);
		public Color[] GetPixels(CubemapFace face) => m_Faces.TryGetValue(face, out Color[] c) ? (Color[])c.Clone() : new Color[m_Width * m_Width];
		public void SetPixel(CubemapFace face, int x, int y, Color color)
		{
			if (!m_Faces.ContainsKey(face)) m_Faces[face] = new Color[m_Width * m_Width];
			m_Faces[face][y * m_Width + x] = color;
		}
		public Color GetPixel(CubemapFace face, int x, int y) => m_Faces.TryGetValue(face, out Color[] c) ? c[y * m_Width + x] : default;
		public void Apply() { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
	}

	public class RenderTexture : Texture
	{
		Texture2D m_Pixels;
		Color? m_PendingClear;
		public static RenderTexture active { get; set; }

		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { m_Width = width; m_Height = height; this.depth = depth; this.format = format; }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : this(width, height, depth, format) { }

		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }
		public int antiAliasing { get; set; } = 1;
		public bool useMipMap { get; set; }
		public bool autoGenerateMips { get; set; } = true;
		public bool enableRandomWrite { get; set; }
		public bool IsCreated() => m_Pixels != null;
		public bool Create() { _ = Pixels; return true; }
		public void Release() { m_Pixels = null; }
		public void DiscardContents() { }
		/// <summary>
		/// A new RenderTexture on each call; Unity reuses pooled ones, and releasing here only
		/// drops the pixels.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default) => new RenderTexture(width, height, depthBuffer, format);
		public static void ReleaseTemporary(RenderTexture temp) => temp?.Release();

		/// <summary>The pixels held (cleared unless something copied into them).</summary>
		internal Texture2D Pixels
		{
			get
			{
				// Pixels are kept as RGBA32 whatever format is set.
				if (m_Pixels == null || m_Pixels.width != m_Width || m_Pixels.height != m_Height) m_Pixels = new Texture2D(m_Width, m_Height, TextureFormat.RGBA32, false);
				if (m_PendingClear is Color clear)
				{
					m_PendingClear = null;
					if (m_Pixels.m_FloatPixels != null) Array.Fill(m_Pixels.m_FloatPixels, clear); else Array.Fill(m_Pixels.m_Pixels, (Color32)clear);
				}
				return m_Pixels;
			}
		}

		/// <summary>A camera's clear: done when the pixels are next used (a camera renders every frame, and nothing reads most of them).</summary>
		internal void Clear(Color clear) => m_PendingClear = clear;
	}

	public sealed class Sprite : Object
	{
		Sprite() { }
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Rect textureRect => rect;
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; } = 100f;
		public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));
		public Vector4 border { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border) =>
			new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, border = border, name = texture ? texture.name : "" };
	}

	public sealed class Font : Object
	{
		public Font() { }
		public Font(string name) { this.name = name; }
		public string[] fontNames { get; set; } = new string[0];
		public int fontSize { get; set; }
		public bool dynamic => true;
		public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font(fontname) { fontNames = new[] { fontname }, fontSize = size };
		/// <summary>
		/// Always empty here; Unity lists the fonts installed on the system.
		/// </summary>
		public static string[] GetOSInstalledFontNames() => new string[0];
	}

	public class UnityException : Exception
	{
		public UnityException() { }
		public UnityException(string message) : base(message) { }
		public UnityException(string message, Exception innerException) : base(message, innerException) { }
	}
}

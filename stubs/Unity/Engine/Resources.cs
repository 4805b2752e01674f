// Stand-in for UnityEngine.Resources and TextAsset (Unity engine; see README "Stand-ins"): Resources.Load reads
// <dataPath>/Resources/<path>.<ext>, the extension chosen by the type asked for.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine.UIElements;
using UnityEngine.Video;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] m_Bytes;
		public TextAsset() : this("") { }
		public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
		internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
		public string text => Encoding.UTF8.GetString(m_Bytes).TrimStart('\uFEFF');
		public byte[] bytes => m_Bytes;
		public long dataSize => m_Bytes.Length;
		public override string ToString() => text;
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

		/// <summary>File extensions Resources.Load looks for, by the type asked for, and the reader of each.</summary>
		static readonly (Type type, string[] extensions, Func<string, Object> read)[] s_Kinds =
		{
			(typeof(TextAsset), new[] { ".txt", ".json", ".csv", ".bytes", ".xml", ".html", ".htm", ".yaml", ".md" }, f => new TextAsset(File.ReadAllBytes(f))),
			(typeof(Texture2D), new[] { ".png", ".jpg", ".jpeg" }, ReadTexture),
			(typeof(Sprite), new[] { ".png", ".jpg", ".jpeg" }, f => ReadTexture(f) is Texture2D t ? Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f)) : null),
			(typeof(AudioClip), new[] { ".wav", ".ogg", ".mp3" }, AudioClip.FromFile),
			(typeof(VideoClip), new[] { ".mp4", ".webm", ".mov" }, VideoClip.FromFile),
			(typeof(VisualTreeAsset), new[] { ".uxml" }, VisualTreeAsset.FromFile),
			(typeof(ThemeStyleSheet), new[] { ".tss" }, ThemeStyleSheet.FromFile),
			(typeof(StyleSheet), new[] { ".uss" }, StyleSheet.FromFile),
		};

		public static string ResourcesPath => Path.Combine(Application.dataPath, "Resources");

		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
		public static Object Load(string path) => Load(path, typeof(Object));
		public static Object Load(string path, Type systemTypeInstance)
		{
			foreach (var kind in s_Kinds)
			{
				if (!systemTypeInstance.IsAssignableFrom(kind.type)) continue;
				foreach (string ext in kind.extensions)
				{
					string file = Path.Combine(ResourcesPath, path + ext);
					if (!File.Exists(file)) continue;
					string key = kind.type.Name + "|" + Path.GetFullPath(file);
					if (s_Cache.TryGetValue(key, out Object cached) && cached) return cached;
					Object asset = kind.read(file);
					if (asset == null) continue;
					asset.name = Path.GetFileName(path);
					return s_Cache[key] = asset;
				}
			}
			return null;
		}

		public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
		public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			string folder = Path.Combine(ResourcesPath, path);
			if (!Directory.Exists(folder)) { Object single = Load(path, systemTypeInstance); return single ? new[] { single } : new Object[0]; }
			return Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
				.Select(f => Path.ChangeExtension(Path.GetRelativePath(ResourcesPath, f), null).Replace('\\', '/'))
				.Distinct().Select(p => Load(p, systemTypeInstance)).Where(o => o).ToArray();
		}

		public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
		public static ResourceRequest LoadAsync(string path, Type type)
		{
			var request = new ResourceRequest();
			request.Begin(() => true, () => request.m_Asset = Load(path, type));
			return request;
		}

		/// <summary>
		/// Does nothing in this stub; Unity unloads the asset from memory.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload) { }
		/// <summary>
		/// Unloads nothing in this stub, and the loaded assets stay in the cache; Unity unloads
		/// assets that nothing references.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets()
		{
			var op = new AsyncOperation();
			op.Begin(() => true, null);
			return op;
		}

		static Object ReadTexture(string file)
		{
			var texture = new Texture2D(2, 2);
			return texture.LoadImage(File.ReadAllBytes(file)) ? texture : null;
		}
	}
}

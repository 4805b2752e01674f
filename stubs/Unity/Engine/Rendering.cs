// Stand-in for Unity's rendering and physics objects (Unity engine; see README "Stand-ins"): meshes, materials, shaders,
// renderers, colliders, rigid bodies, cameras and lights keep their data and state; nothing is drawn or simulated.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
	/// <summary>
	/// Mesh, Shader and Material keep whatever a caller sets in plain arrays and dictionaries and
	/// hand back copies. Shader property IDs are numbered in the order they are first requested.
	/// Material turns an ID back into its name before it stores or reads a value.
	/// </summary>
	public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

	public sealed class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		Vector3[] m_Normals = new Vector3[0];
		Vector4[] m_Tangents = new Vector4[0];
		Vector2[] m_UV = new Vector2[0];
		Vector2[] m_UV2 = new Vector2[0];
		Color[] m_Colors = new Color[0];
		List<(int[] indices, MeshTopology topology)> m_SubMeshes = new List<(int[], MeshTopology)> { (new int[0], MeshTopology.Triangles) };

		public Mesh() { }

		public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
		public Bounds bounds { get; set; }
		/// <summary>
		/// Always true, and UploadMeshData below does nothing, unlike Unity, where
		/// UploadMeshData(true) frees the CPU copy and makes the mesh unreadable.
		/// </summary>
		public bool isReadable => true;
		public int vertexCount => m_Vertices.Length;
		public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set => m_Vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); }
		public Vector3[] normals { get => (Vector3[])m_Normals.Clone(); set => m_Normals = (Vector3[])(value ?? new Vector3[0]).Clone(); }
		public Vector4[] tangents { get => (Vector4[])m_Tangents.Clone(); set => m_Tangents = (Vector4[])(value ?? new Vector4[0]).Clone(); }
		public Vector2[] uv { get => (Vector2[])m_UV.Clone(); set => m_UV = (Vector2[])(value ?? new Vector2[0]).Clone(); }
		public Vector2[] uv2 { get => (Vector2[])m_UV2.Clone(); set => m_UV2 = (Vector2[])(value ?? new Vector2[0]).Clone(); }
		public Color[] colors { get => (Color[])m_Colors.Clone(); set => m_Colors = (Color[])(value ?? new Color[0]).Clone(); }
		public Color32[] colors32 { get => m_Colors.Select(c => (Color32)c).ToArray(); set => m_Colors = (value ?? new Color32[0]).Select(c => (Color)c).ToArray(); }
		public int[] triangles
		{
			get => m_SubMeshes.Where(s => s.topology == MeshTopology.Triangles).SelectMany(s => s.indices).ToArray();
			set { m_SubMeshes = new List<(int[], MeshTopology)> { ((int[])value.Clone(), MeshTopology.Triangles) }; }
		}
		public int subMeshCount
		{
			get => m_SubMeshes.Count;
			set
			{
				while (m_SubMeshes.Count < value) m_SubMeshes.Add((new int[0], MeshTopology.Triangles));
				if (m_SubMeshes.Count > value) m_SubMeshes.RemoveRange(value, m_SubMeshes.Count - value);
			}
		}

		public void Clear() => Clear(true);
		/// <summary>
		/// keepVertexLayout is ignored: every array and the submesh list are reset whatever its
		/// value.
		/// </summary>
		public void Clear(bool keepVertexLayout)
		{
			m_Vertices = new Vector3[0]; m_Normals = new Vector3[0]; m_Tangents = new Vector4[0]; m_UV = new Vector2[0]; m_UV2 = new Vector2[0]; m_Colors = new Color[0];
			m_SubMeshes = new List<(int[], MeshTopology)> { (new int[0], MeshTopology.Triangles) };
		}
		public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
		public void SetVertices(Vector3[] inVertices) => vertices = inVertices;
		public void GetVertices(List<Vector3> result) { result.Clear(); result.AddRange(m_Vertices); }
		public void SetNormals(List<Vector3> inNormals) => normals = inNormals.ToArray();
		public void SetNormals(Vector3[] inNormals) => normals = inNormals;
		public void GetNormals(List<Vector3> result) { result.Clear(); result.AddRange(m_Normals); }
		/// <summary>
		/// Every channel other than 0 writes uv2, unlike Unity, where channel 1 is uv2 and higher
		/// channels fill further UV sets.
		/// </summary>
		public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv = uvs.ToArray(); else uv2 = uvs.ToArray(); }
		public void SetUVs(int channel, Vector2[] uvs) { if (channel == 0) uv = uvs; else uv2 = uvs; }
		public void SetColors(List<Color> inColors) => colors = inColors.ToArray();
		public void SetTriangles(int[] triangles, int submesh) => SetIndices(triangles, MeshTopology.Triangles, submesh);
		/// <summary>
		/// calculateBounds is ignored and bounds are always recalculated, unlike Unity, which skips
		/// the recalculation when it is false.
		/// </summary>
		public void SetTriangles(int[] triangles, int submesh, bool calculateBounds) => SetTriangles(triangles, submesh);
		public void SetTriangles(List<int> triangles, int submesh) => SetTriangles(triangles.ToArray(), submesh);
		public void SetIndices(int[] indices, MeshTopology topology, int submesh) => SetIndices(indices, topology, submesh, true);
		public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds)
		{
			if (submesh < 0 || submesh >= m_SubMeshes.Count) throw new IndexOutOfRangeException("Failed setting triangles. Submesh index is out of bounds.");
			m_SubMeshes[submesh] = ((int[])indices.Clone(), topology);
			if (calculateBounds) RecalculateBounds();
		}
		public int[] GetTriangles(int submesh) => m_SubMeshes[submesh].topology == MeshTopology.Triangles ? (int[])m_SubMeshes[submesh].indices.Clone() : new int[0];
		public int[] GetIndices(int submesh) => (int[])m_SubMeshes[submesh].indices.Clone();
		public MeshTopology GetTopology(int submesh) => m_SubMeshes[submesh].topology;

		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0) { bounds = new Bounds(); return; }
			Vector3 min = m_Vertices[0], max = m_Vertices[0];
			foreach (Vector3 v in m_Vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
			var b = new Bounds(); b.SetMinMax(min, max); bounds = b;
		}
		public void RecalculateNormals()
		{
			var n = new Vector3[m_Vertices.Length];
			foreach (var sub in m_SubMeshes.Where(s => s.topology == MeshTopology.Triangles))
				for (int i = 0; i + 2 < sub.indices.Length; i += 3)
				{
					int a = sub.indices[i], b = sub.indices[i + 1], c = sub.indices[i + 2];
					Vector3 face = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
					n[a] += face; n[b] += face; n[c] += face;
				}
			m_Normals = n.Select(v => v.normalized).ToArray();
		}
		/// <summary>
		/// Fills zero vectors, unlike Unity, which computes tangents from the normals and UVs.
		/// </summary>
		public void RecalculateTangents() { m_Tangents = new Vector4[m_Vertices.Length]; }
		/// <summary>
		/// Does nothing, unlike Unity, which reorders the mesh data.
		/// </summary>
		public void Optimize() { }
		public void UploadMeshData(bool markNoLongerReadable) { }

		internal protected override Object CloneObject()
		{
			var copy = new Mesh { indexFormat = indexFormat, bounds = bounds };
			copy.m_Vertices = m_Vertices; copy.m_Normals = m_Normals; copy.m_Tangents = m_Tangents; copy.m_UV = m_UV; copy.m_UV2 = m_UV2; copy.m_Colors = m_Colors;
			copy.m_SubMeshes = m_SubMeshes.ToList();
			return copy;
		}

		/// <summary>The built-in meshes of GameObject.CreatePrimitive, as plain geometry.</summary>
		internal static Mesh CreatePrimitive(PrimitiveType type)
		{
			var mesh = new Mesh { name = type.ToString() };
			switch (type)
			{
				case PrimitiveType.Plane:
				case PrimitiveType.Quad:
					float s = type == PrimitiveType.Plane ? 5f : 0.5f;
					mesh.vertices = type == PrimitiveType.Plane
						? new[] { new Vector3(-s, 0, -s), new Vector3(s, 0, -s), new Vector3(-s, 0, s), new Vector3(s, 0, s) }
						: new[] { new Vector3(-s, -s, 0), new Vector3(s, -s, 0), new Vector3(-s, s, 0), new Vector3(s, s, 0) };
					mesh.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
					mesh.triangles = type == PrimitiveType.Plane ? new[] { 0, 2, 1, 2, 3, 1 } : new[] { 0, 2, 1, 2, 3, 1 };
					break;
				default:
					var v = new List<Vector3>();
					for (int i = 0; i < 8; i++) v.Add(new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f));
					mesh.vertices = v.ToArray();
					mesh.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
					break;
			}
			mesh.RecalculateNormals();
			mesh.RecalculateBounds();
			return mesh;
		}
	}

	public sealed class Shader : Object
	{
		static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
		Shader(string name) { this.name = name; }
		/// <summary>There are no compiled shaders: every name gives a shader object of that name.</summary>
		public static Shader Find(string name) => string.IsNullOrEmpty(name) ? null : new Shader(name);
		public static int PropertyToID(string name)
		{
			lock (s_Ids) { if (!s_Ids.TryGetValue(name, out int id)) s_Ids[name] = id = s_Ids.Count + 1; return id; }
		}
		internal static string IdToName(int id) { lock (s_Ids) return s_Ids.FirstOrDefault(p => p.Value == id).Key; }
		public bool isSupported => true;
		/// <summary>
		/// Fixed at 2000 for every shader, unlike Unity, which reports the queue the shader
		/// declares.
		/// </summary>
		public int renderQueue => 2000;
	}

	public class Material : Object
	{
		Dictionary<string, object> m_Properties = new Dictionary<string, object>();
		HashSet<string> m_Keywords = new HashSet<string>();

		public Material(Shader shader) { this.shader = shader; name = shader ? shader.name : ""; }
		public Material(Material source)
		{
			shader = source.shader; name = source.name; renderQueue = source.renderQueue;
			m_Properties = new Dictionary<string, object>(source.m_Properties);
			m_Keywords = new HashSet<string>(source.m_Keywords);
		}

		public Shader shader { get; set; }
		public int renderQueue { get; set; } = -1;
		public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; }
		public bool enableInstancing { get; set; }
		public bool doubleSidedGI { get; set; }
		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
		public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }
		public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
		public string[] shaderKeywords { get => m_Keywords.ToArray(); set => m_Keywords = new HashSet<string>(value ?? new string[0]); }

		T Get<T>(string name, T fallback) => m_Properties.TryGetValue(name, out object v) && v is T t ? t : fallback;
		/// <summary>
		/// Only properties set on this material count, unlike Unity, which also reports the
		/// properties the shader declares.
		/// </summary>
		public bool HasProperty(string name) => m_Properties.ContainsKey(name);
		public bool HasProperty(int nameID) => HasProperty(Shader.IdToName(nameID) ?? "");
		public void SetColor(string name, Color value) => m_Properties[name] = value;
		public void SetColor(int nameID, Color value) => SetColor(Shader.IdToName(nameID), value);
		public Color GetColor(string name) => Get(name, name == "_Color" || name == "_BaseColor" ? Color.white : Color.clear);
		public Color GetColor(int nameID) => GetColor(Shader.IdToName(nameID) ?? "");
		public void SetFloat(string name, float value) => m_Properties[name] = value;
		public void SetFloat(int nameID, float value) => SetFloat(Shader.IdToName(nameID), value);
		public float GetFloat(string name) => Get<float>(name, Get(name, 0));
		public float GetFloat(int nameID) => GetFloat(Shader.IdToName(nameID) ?? "");
		public void SetInt(string name, int value) => m_Properties[name] = (float)value;
		public int GetInt(string name) => (int)GetFloat(name);
		public void SetInteger(string name, int value) => m_Properties[name] = value;
		public int GetInteger(string name) => Get(name, 0);
		public void SetVector(string name, Vector4 value) => m_Properties[name] = value;
		public Vector4 GetVector(string name) => Get(name, Vector4.zero);
		public void SetTexture(string name, Texture value) => m_Properties[name] = value;
		public void SetTexture(int nameID, Texture value) => SetTexture(Shader.IdToName(nameID), value);
		public Texture GetTexture(string name) => Get<Texture>(name, null);
		public Texture GetTexture(int nameID) => GetTexture(Shader.IdToName(nameID) ?? "");
		public void SetTextureScale(string name, Vector2 value) => m_Properties[name + "_ST_Scale"] = value;
		public Vector2 GetTextureScale(string name) => Get(name + "_ST_Scale", Vector2.one);
		public void SetTextureOffset(string name, Vector2 value) => m_Properties[name + "_ST_Offset"] = value;
		public Vector2 GetTextureOffset(string name) => Get(name + "_ST_Offset", Vector2.zero);
		public string[] GetTexturePropertyNames() => m_Properties.Where(p => p.Value is Texture || p.Value == null).Select(p => p.Key).ToArray();
		public void EnableKeyword(string keyword) => m_Keywords.Add(keyword);
		public void DisableKeyword(string keyword) => m_Keywords.Remove(keyword);
		public bool IsKeywordEnabled(string keyword) => m_Keywords.Contains(keyword);
		public void SetOverrideTag(string tag, string val) => m_Properties["tag:" + tag] = val;
		/// <summary>
		/// searchFallbacks is ignored and shader tags are never read, unlike Unity; only values
		/// from SetOverrideTag are found.
		/// </summary>
		public string GetTag(string tag, bool searchFallbacks) => Get<string>("tag:" + tag, "");
		public void CopyPropertiesFromMaterial(Material mat)
		{
			m_Properties = new Dictionary<string, object>(mat.m_Properties);
			m_Keywords = new HashSet<string>(mat.m_Keywords);
		}

		internal protected override Object CloneObject() => new Material(this);
	}

	[Flags]
	public enum MaterialGlobalIlluminationFlags { None = 0, RealtimeEmissive = 1, BakedEmissive = 2, EmissiveIsBlack = 4, AnyEmissive = 3 }
}

using System.Collections.Generic;
using UnityEngine;

namespace WorldBuilderModelImport
{
    /// <summary>
    /// A model read from a model file, before it becomes GameObjects: a node tree with meshes, the textures
    /// its materials use (by their path in the file) and the factor that turns its units into centimetres.
    /// </summary>
    public class Model
    {
        /// <summary>
        /// A value of 1 means the units are already centimetres; the Assimp importer sets 100.
        /// </summary>
        public float ScaleFactor = 1f;
        public Node Node;
        public int MeshCount;
        /// <summary>
        /// Keyed by the texture path as written in the file, as the materials hold it. Textures
        /// that were not found or not decoded are absent.
        /// </summary>
        public Dictionary<string, Texture2D> Textures = new Dictionary<string, Texture2D>();
    }

    public class Node
    {
        public string Name;
        public Assimp.Matrix4x4 Transform;
        /// <summary>The node's mesh (one sub mesh per material), or null.</summary>
        public Mesh Mesh;
        public List<Node> Children = new List<Node>();
    }

    /// <summary>Vertices in Unity's left-handed space.</summary>
    public class Mesh
    {
        /// <summary>
        /// Vertices, Normals and UVs run in parallel: entry i of each belongs to vertex i.
        /// </summary>
        public List<Vector3> Vertices = new List<Vector3>();
        public List<Vector3> Normals = new List<Vector3>();
        public List<Vector2> UVs = new List<Vector2>();
        public List<SubMesh> SubMeshes = new List<SubMesh>();
    }

    /// <summary>
    /// Three indices per triangle, so the count of Indices is a multiple of 3.
    /// </summary>
    public class SubMesh
    {
        /// <summary>Triangles, as indices into the mesh's vertices.</summary>
        public int[] Indices;
        public Material Material;
    }

    public class Material
    {
        public Vector3 AlbedoColor = Vector3.one;
        public float Smoothness;
        public float Metalness;
        public float NormalFactor = 1f;
        public string AlbedoTexturePath;
        public string MetallicTexturePath;
        public string NormalTexturePath;
        public string HeightTexturePath;
        public string OcclusionTexturePath;
        public string EmissionTexturePath;
    }
}

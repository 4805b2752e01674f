// Stand-in for AssimpNet (the .NET wrapper of the Open Asset Import Library; see README "Stand-ins").
// Only the members World Builder calls. AssimpContext reads Wavefront OBJ files (with their MTL material
// libraries) into a Scene: a root node with one child node per object or group, one mesh per material used in it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Assimp.Configs
{
    /// <summary>Base of Assimp's import settings; World Builder sets none.</summary>
    public abstract class PropertyConfig
    {
    }
}

namespace Assimp
{
    [Flags]
    public enum PostProcessSteps
    {
        None = 0,
        Triangulate = 0x8,
        GenerateNormals = 0x20
    }

    public struct Vector3D
    {
        public float X, Y, Z;

        public Vector3D(float x, float y, float z)
        {
            X = x; Y = y; Z = z;
        }
    }

    public struct Color4D
    {
        public float R, G, B, A;

        public Color4D(float r, float g, float b, float a)
        {
            R = r; G = g; B = b; A = a;
        }
    }

    /// <summary>Row-major 4x4 matrix (translation in A4, B4, C4), as Assimp's.</summary>
    public struct Matrix4x4
    {
        public float A1, A2, A3, A4, B1, B2, B3, B4, C1, C2, C3, C4, D1, D2, D3, D4;

        public static Matrix4x4 Identity => new Matrix4x4 { A1 = 1, B2 = 1, C3 = 1, D4 = 1 };
    }

    public struct TextureSlot
    {
        public string FilePath;
    }

    public class Face
    {
        public List<int> Indices = new List<int>();
    }

    public class Material
    {
        public string Name;
        public Color4D ColorDiffuse = new Color4D(1, 1, 1, 1);
        public float Shininess;
        public TextureSlot TextureDiffuse;
        public TextureSlot TextureNormal;
        public bool HasTextureDiffuse => !string.IsNullOrEmpty(TextureDiffuse.FilePath);
        public bool HasTextureNormal => !string.IsNullOrEmpty(TextureNormal.FilePath);
    }

    public class Mesh
    {
        public string Name;
        public List<Vector3D> Vertices = new List<Vector3D>();
        public List<Vector3D> Normals = new List<Vector3D>();
        public List<Vector3D>[] TextureCoordinateChannels = { new List<Vector3D>() };
        public List<Face> Faces = new List<Face>();
        public int MaterialIndex;
    }

    public class Node
    {
        public string Name;
        public Matrix4x4 Transform = Matrix4x4.Identity;
        public List<Node> Children = new List<Node>();
        public List<int> MeshIndices = new List<int>();
    }

    public class Scene
    {
        public Node RootNode;
        public List<Mesh> Meshes = new List<Mesh>();
        public List<Material> Materials = new List<Material>();
    }

    public class AssimpContext : IDisposable
    {
        public Scene ImportFile(string file, PostProcessSteps postProcessFlags)
        {
            using (var stream = File.OpenRead(file))
                return Import(stream, Path.GetExtension(file), Path.GetDirectoryName(Path.GetFullPath(file)), Path.GetFileName(file), postProcessFlags);
        }

        /// <summary>Reads a model from a stream; side files (material libraries) can't be found from there.</summary>
        public Scene ImportFileFromStream(Stream stream, PostProcessSteps postProcessFlags, string formatHint)
        {
            return Import(stream, formatHint, null, "Model." + formatHint, postProcessFlags);
        }

        public void Dispose()
        {
        }

        private static Scene Import(Stream stream, string format, string directory, string name, PostProcessSteps flags)
        {
            if (!string.Equals(format.TrimStart('.'), "obj", StringComparison.OrdinalIgnoreCase))
                throw new AssimpException("Unsupported model format: " + format + " (this stand-in reads Wavefront OBJ only)");
            return new ObjReader(directory, flags).Read(new StreamReader(stream), name);
        }
    }

    public class AssimpException : Exception
    {
        public AssimpException(string message) : base(message) { }
    }

    internal class ObjReader
    {
        private readonly string m_Directory;
        private readonly PostProcessSteps m_Flags;
        private readonly List<Vector3D> m_Positions = new List<Vector3D>();
        private readonly List<Vector3D> m_TexCoords = new List<Vector3D>();
        private readonly List<Vector3D> m_Normals = new List<Vector3D>();
        private readonly Dictionary<string, int> m_MaterialIndices = new Dictionary<string, int>();
        private readonly Scene m_Scene = new Scene();

        private Node m_Node;
        private Mesh m_Mesh;
        private Dictionary<string, int> m_MeshVertices;
        private int m_Material;

        public ObjReader(string directory, PostProcessSteps flags)
        {
            m_Directory = directory;
            m_Flags = flags;
        }

        public Scene Read(TextReader reader, string name)
        {
            m_Scene.RootNode = new Node { Name = name };
            m_Scene.Materials.Add(new Material { Name = "DefaultMaterial" });

            string line;
            while ((line = reader.ReadLine()) != null)
            {
                string[] parts = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0 || parts[0].StartsWith("#"))
                    continue;
                switch (parts[0])
                {
                    case "v": m_Positions.Add(ReadVector(parts)); break;
                    case "vt": m_TexCoords.Add(ReadVector(parts)); break;
                    case "vn": m_Normals.Add(ReadVector(parts)); break;
                    case "o":
                    case "g": StartNode(parts.Length > 1 ? string.Join(" ", parts, 1, parts.Length - 1) : "defaultobject"); break;
                    case "usemtl": m_Material = parts.Length > 1 && m_MaterialIndices.TryGetValue(parts[1], out int index) ? index : 0; m_Mesh = null; break;
                    case "mtllib": if (m_Directory != null) ReadMaterialLibrary(Path.Combine(m_Directory, string.Join(" ", parts, 1, parts.Length - 1))); break;
                    case "f": AddFace(parts); break;
                }
            }

            foreach (Mesh mesh in m_Scene.Meshes)
            {
                if ((m_Flags & PostProcessSteps.GenerateNormals) != 0 && mesh.Normals.Count == 0)
                    GenerateNormals(mesh);
            }
            return m_Scene;
        }

        private static float Parse(string value)
        {
            return float.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private static Vector3D ReadVector(string[] parts)
        {
            return new Vector3D(Parse(parts[1]), parts.Length > 2 ? Parse(parts[2]) : 0f, parts.Length > 3 ? Parse(parts[3]) : 0f);
        }

        private void StartNode(string name)
        {
            m_Node = new Node { Name = name };
            m_Scene.RootNode.Children.Add(m_Node);
            m_Mesh = null;
        }

        private void AddFace(string[] parts)
        {
            if (m_Node == null)
                StartNode("defaultobject");
            if (m_Mesh == null)
            {
                m_Mesh = new Mesh { Name = m_Node.Name, MaterialIndex = m_Material };
                m_MeshVertices = new Dictionary<string, int>();
                m_Node.MeshIndices.Add(m_Scene.Meshes.Count);
                m_Scene.Meshes.Add(m_Mesh);
            }

            var corners = new List<int>();
            for (int i = 1; i < parts.Length; i++)
                corners.Add(GetVertex(parts[i]));

            if ((m_Flags & PostProcessSteps.Triangulate) != 0)
            {
                // Polygons are split as a fan from the first corner, which gives correct triangles
                // only for convex faces; Assimp's Triangulate step also copes with concave
                // polygons. For a quad with corners 0,1,2,3 the loop makes (0,1,2) and (0,2,3),
                // and a face with fewer than three corners adds nothing.
                for (int i = 1; i + 1 < corners.Count; i++)
                    m_Mesh.Faces.Add(new Face { Indices = { corners[0], corners[i], corners[i + 1] } });
            }
            else
                m_Mesh.Faces.Add(new Face { Indices = corners });
        }

        /// <summary>One mesh vertex per distinct position/texture coordinate/normal triple of a face corner.</summary>
        private int GetVertex(string corner)
        {
            if (m_MeshVertices.TryGetValue(corner, out int index))
                return index;

            string[] references = corner.Split('/');
            m_Mesh.Vertices.Add(m_Positions[Resolve(references[0], m_Positions.Count)]);
            if (references.Length > 1 && references[1].Length > 0)
                m_Mesh.TextureCoordinateChannels[0].Add(m_TexCoords[Resolve(references[1], m_TexCoords.Count)]);
            if (references.Length > 2 && references[2].Length > 0)
                m_Mesh.Normals.Add(m_Normals[Resolve(references[2], m_Normals.Count)]);

            index = m_Mesh.Vertices.Count - 1;
            m_MeshVertices[corner] = index;
            return index;
        }

        /// <summary>OBJ indices start at 1; negative ones count back from the last element read.</summary>
        private static int Resolve(string reference, int count)
        {
            int index = int.Parse(reference, CultureInfo.InvariantCulture);
            return index < 0 ? count + index : index - 1;
        }

        private void ReadMaterialLibrary(string path)
        {
            if (!File.Exists(path))
                return;

            Material material = null;
            foreach (string line in File.ReadAllLines(path))
            {
                string[] parts = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 2)
                    continue;
                string rest = string.Join(" ", parts, 1, parts.Length - 1);
                // Only these keys are read here. Assimp also takes ambient, specular and emissive
                // colours, other texture maps, and the options written before a map's file name;
                // here only the last word is kept as the path.
                switch (parts[0])
                {
                    case "newmtl":
                        material = new Material { Name = rest };
                        m_MaterialIndices[rest] = m_Scene.Materials.Count;
                        m_Scene.Materials.Add(material);
                        break;
                    case "Kd": if (material != null) material.ColorDiffuse = new Color4D(Parse(parts[1]), Parse(parts[2]), Parse(parts[3]), material.ColorDiffuse.A); break;
                    case "d": if (material != null) material.ColorDiffuse.A = Parse(parts[1]); break;
                    case "Ns": if (material != null) material.Shininess = Parse(parts[1]); break;
                    case "map_Kd": if (material != null) material.TextureDiffuse = new TextureSlot { FilePath = parts[parts.Length - 1] }; break;
                    case "map_Bump":
                    case "bump":
                    case "norm": if (material != null) material.TextureNormal = new TextureSlot { FilePath = parts[parts.Length - 1] }; break;
                }
            }
        }

        /// <summary>Vertex normals: the normalized sum of the normals of the faces around each vertex.</summary>
        private static void GenerateNormals(Mesh mesh)
        {
            // This gives smooth, shared normals. Assimp's GenerateNormals step makes flat per-face
            // normals, and smooth ones come from GenerateSmoothNormals. Here each face's normal
            // comes from its first three corners only and is left unnormalized, so larger faces
            // weigh more in the sum.
            var sums = new Vector3D[mesh.Vertices.Count];
            foreach (Face face in mesh.Faces)
            {
                if (face.Indices.Count < 3)
                    continue;
                Vector3D a = mesh.Vertices[face.Indices[0]], b = mesh.Vertices[face.Indices[1]], c = mesh.Vertices[face.Indices[2]];
                float ux = b.X - a.X, uy = b.Y - a.Y, uz = b.Z - a.Z, vx = c.X - a.X, vy = c.Y - a.Y, vz = c.Z - a.Z;
                var normal = new Vector3D(uy * vz - uz * vy, uz * vx - ux * vz, ux * vy - uy * vx);
                foreach (int index in face.Indices)
                    sums[index] = new Vector3D(sums[index].X + normal.X, sums[index].Y + normal.Y, sums[index].Z + normal.Z);
            }
            foreach (Vector3D sum in sums)
            {
                float length = (float)Math.Sqrt(sum.X * sum.X + sum.Y * sum.Y + sum.Z * sum.Z);
                mesh.Normals.Add(length > 0f ? new Vector3D(sum.X / length, sum.Y / length, sum.Z / length) : new Vector3D(0, 1, 0));
            }
        }
    }
}

/*
 * Imports model files through Assimp. Each entry point opens an AssimpContext, imports with
 * triangulation and normal generation, and passes the scene to CreateModel. CreateModel builds the
 * materials first, loading their textures into the model's shared table, then walks the node tree
 * recursively, turning each node's meshes into sub meshes of one mesh. Vertices and normals are
 * mirrored on x and triangle winding is reversed for Unity's left-handed space. Textures are
 * loaded only for path imports, because stream imports pass no directory.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace WorldBuilderModelImport.AssimpNetImplementation
{
    /// <summary>Reads model files with Assimp and turns the scene into a Model (Unity's left-handed space, textures loaded).</summary>
    public class AssimpNetImporter : IAssetImport3D
    {
        /// <summary>
        /// Triangulate lets AddSubMesh treat faces as triangles, and GenerateNormals supplies
        /// normals where the file has none.
        /// </summary>
        private const Assimp.PostProcessSteps POST_PROCESS_STEPS = Assimp.PostProcessSteps.Triangulate | Assimp.PostProcessSteps.GenerateNormals;

        /// <summary>The files carry no unit: they are taken as metres, the model import works in centimetres.</summary>
        private const float METRES_TO_CENTIMETRES = 100f;

        public Model LoadMesh3D(string path)
        {
            using (var context = new Assimp.AssimpContext())
                return CreateModel(context.ImportFile(path, POST_PROCESS_STEPS), Path.GetDirectoryName(Path.GetFullPath(path)));
        }

        public Model LoadMesh3D(byte[] file, string filePath)
        {
            // The file path only supplies the format hint; the bytes are read from memory.
            return LoadMesh3D(new MemoryStream(file), filePath);
        }

        public Model LoadMesh3D(Stream file, string filePath)
        {
            using (var context = new Assimp.AssimpContext())
                return CreateModel(context.ImportFileFromStream(file, POST_PROCESS_STEPS, Path.GetExtension(filePath).TrimStart('.')), null);
        }

        private static Model CreateModel(Assimp.Scene scene, string directory)
        {
            // MeshCount counts the scene's meshes, not the meshes the nodes end up with.
            var model = new Model { ScaleFactor = METRES_TO_CENTIMETRES, MeshCount = scene.Meshes.Count };
            // The list keeps the order of scene.Materials, so a mesh's MaterialIndex picks its
            // material directly.
            List<Material> materials = scene.Materials.Select(material => CreateMaterial(material, model, directory)).ToList();
            model.Node = CreateNode(scene, scene.RootNode, materials);
            return model;
        }

        private static Node CreateNode(Assimp.Scene scene, Assimp.Node assimpNode, List<Material> materials)
        {
            // The node transform is kept as Assimp's matrix, without mirroring.
            var node = new Node { Name = assimpNode.Name, Transform = assimpNode.Transform };
            if (assimpNode.MeshIndices.Count > 0)
            {
                node.Mesh = new Mesh();
                // All of a node's meshes become sub meshes of one Mesh that shares a single vertex
                // list.
                foreach (int meshIndex in assimpNode.MeshIndices)
                    AddSubMesh(node.Mesh, scene.Meshes[meshIndex], materials[scene.Meshes[meshIndex].MaterialIndex]);
            }
            foreach (Assimp.Node child in assimpNode.Children)
                node.Children.Add(CreateNode(scene, child, materials));
            return node;
        }

        /// <summary>Adds the Assimp mesh's vertices (x mirrored into Unity's space) and its triangles (winding turned).</summary>
        private static void AddSubMesh(Mesh mesh, Assimp.Mesh assimpMesh, Material material)
        {
            // Indices are shifted past the vertices already added: after a first sub mesh of 4
            // vertices, the second one's index 0 becomes 4.
            int offset = mesh.Vertices.Count;
            // Only the first texture coordinate channel is used.
            List<Assimp.Vector3D> uvs = assimpMesh.TextureCoordinateChannels[0];
            for (int i = 0; i < assimpMesh.Vertices.Count; i++)
            {
                Assimp.Vector3D vertex = assimpMesh.Vertices[i];
                mesh.Vertices.Add(new Vector3(-vertex.X, vertex.Y, vertex.Z));
                // A missing normal falls back to straight up, (0, 1, 0), and a missing UV falls
                // back to zero.
                Assimp.Vector3D normal = i < assimpMesh.Normals.Count ? assimpMesh.Normals[i] : new Assimp.Vector3D(0, 1, 0);
                mesh.Normals.Add(new Vector3(-normal.X, normal.Y, normal.Z));
                mesh.UVs.Add(i < uvs.Count ? new Vector2(uvs[i].X, uvs[i].Y) : Vector2.zero);
            }

            var indices = new List<int>();
            // Faces without exactly three indices, such as points or lines left after
            // triangulation, are skipped.
            foreach (Assimp.Face face in assimpMesh.Faces.Where(face => face.Indices.Count == 3))
                indices.AddRange(new[] { offset + face.Indices[0], offset + face.Indices[2], offset + face.Indices[1] });
            mesh.SubMeshes.Add(new SubMesh { Indices = indices.ToArray(), Material = material });
        }

        private static Material CreateMaterial(Assimp.Material assimpMaterial, Model model, string directory)
        {
            var material = new Material
            {
                AlbedoColor = new Vector3(assimpMaterial.ColorDiffuse.R, assimpMaterial.ColorDiffuse.G, assimpMaterial.ColorDiffuse.B),
                Smoothness = Mathf.Clamp01(assimpMaterial.Shininess / 1000f),
                AlbedoTexturePath = assimpMaterial.HasTextureDiffuse ? assimpMaterial.TextureDiffuse.FilePath : null,
                NormalTexturePath = assimpMaterial.HasTextureNormal ? assimpMaterial.TextureNormal.FilePath : null
            };
            LoadTexture(model, directory, material.AlbedoTexturePath);
            LoadTexture(model, directory, material.NormalTexturePath);
            return material;
        }

        private static void LoadTexture(Model model, string directory, string texturePath)
        {
            // Nothing is loaded without a path, without a directory (stream imports), or when the
            // path is already in the table, so a texture shared by several materials is read once.
            if (string.IsNullOrEmpty(texturePath) || directory == null || model.Textures.ContainsKey(texturePath))
                return;
            string path = Path.Combine(directory, texturePath);
            if (!File.Exists(path))
                return;
            // A 1x1 texture is created first; LoadImage resizes it to the image, and if loading
            // fails the texture is left out of the table.
            var texture = new Texture2D(1, 1) { name = Path.GetFileNameWithoutExtension(path) };
            if (texture.LoadImage(File.ReadAllBytes(path)))
                model.Textures[texturePath] = texture;
        }
    }
}

/*
 * Converts a Unity mesh and its materials to binary streams and back. SerializeMesh writes an
 * int32 count and then the elements for vertices, normals and UVs, followed by per-submesh index
 * lists. DeserializeMesh reads the same layout in the same order and checks each count against the
 * bytes still left in the stream. SerializeMaterials returns the material stream first and then
 * one PNG stream for each texture it finds. DeserializeMaterials resolves each stored texture
 * filename through a dictionary of those PNG streams. Errors are logged rather than rethrown, so
 * callers get a partly written result or null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Rendering;
using WorldBuilder.AssetManagment;
/// <summary>
/// Pairs a target filename with the bytes written for it.
/// </summary>
public class SerializationResult
{
    public string Filename = "";
    public MemoryStream MemoryStream = new();
}

public static class MeshMaterialSerializer
{
    public static SerializationResult SerializeMesh(Mesh mesh,string filePathMesh)
    {
        SerializationResult res = new();
        res.Filename = filePathMesh;
        try
        {
            // leaveOpen keeps res.MemoryStream usable after the writer is disposed. The stream is
            // left positioned at its end, so a reader must rewind it before passing it to
            // DeserializeMesh.
            using (BinaryWriter writer = new(res.MemoryStream, Encoding.UTF8, leaveOpen: true))
            {
                // Write vertices
                var vertices = mesh.vertices;
                // Each block is an int32 count followed by that many elements. For example, 4
                // vertices take 4 + 4*12 = 52 bytes.
                writer.Write(vertices.Length);
                foreach (var vertex in vertices)
                {
                    writer.Write(vertex.x);
                    writer.Write(vertex.y);
                    writer.Write(vertex.z);
                }

                // Write normals
                var normals = mesh.normals;
                writer.Write(normals.Length);
                foreach (var normal in normals)
                {
                    writer.Write(normal.x);
                    writer.Write(normal.y);
                    writer.Write(normal.z);
                }

                // Write UVs
                var uvs = mesh.uv;
                writer.Write(uvs.Length);
                foreach (var uv in uvs)
                {
                    writer.Write(uv.x);
                    writer.Write(uv.y);
                }

                // Write submeshes (triangles)
                int subMeshCount = mesh.subMeshCount;
                // Indices are stored per submesh as a count followed by raw int32 values, so
                // submesh boundaries survive the round trip.
                writer.Write(subMeshCount);
                for (int i = 0; i < subMeshCount; i++)
                {
                    var triangles = mesh.GetTriangles(i);
                    writer.Write(triangles.Length);
                    foreach (var triangle in triangles)
                    {
                        writer.Write(triangle);
                    }
                }
            }

        }
        catch (Exception ex)
        {
            // The partly written stream is still returned after an exception is logged.
            HandleError(ex);
        }
        return res;
    }
    public static Mesh DeserializeMesh(MemoryStream memoryStream)
    {
        try
        {
            using (BinaryReader reader = new(memoryStream, Encoding.UTF8, leaveOpen: true))
            {
                var mesh = new Mesh();
                // UInt32 indices allow meshes with more than 65535 vertices, which the default
                // 16-bit index format cannot address.
                mesh.indexFormat = IndexFormat.UInt32;

                // Read vertices
                int vertexCount = ReadCount(reader, 3 * sizeof(float));
                // vertexCount has already been bounded at 12 bytes per vertex, so a corrupt count
                // throws instead of allocating a huge array.
                Vector3[] vertices = new Vector3[vertexCount];
                for (int i = 0; i < vertexCount; i++)
                {
                    vertices[i] = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                }

                // Read normals
                int normalCount = ReadCount(reader, 3 * sizeof(float));
                Vector3[] normals = new Vector3[normalCount];
                for (int i = 0; i < normalCount; i++)
                {
                    normals[i] = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                }

                // Read UVs
                int uvCount = ReadCount(reader, 2 * sizeof(float));
                Vector2[] uvs = new Vector2[uvCount];
                for (int i = 0; i < uvCount; i++)
                {
                    uvs[i] = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                }

                // Vertices are assigned before normals and UVs because Unity checks those arrays
                // against the current vertex count.
                mesh.vertices = vertices;
                mesh.normals = normals;
                mesh.uv = uvs;

                // Read submeshes (triangles)
                int subMeshCount = ReadCount(reader, sizeof(int));
                // Setting subMeshCount first makes each index i a valid slot for the SetTriangles
                // calls below.
                mesh.subMeshCount = subMeshCount;
                for (int i = 0; i < subMeshCount; i++)
                {
                    int triangleCount = ReadCount(reader, sizeof(int));
                    int[] triangles = new int[triangleCount];
                    for (int j = 0; j < triangleCount; j++)
                    {
                        triangles[j] = reader.ReadInt32();
                    }
                    mesh.SetTriangles(triangles, i);
                }

                return mesh;
            }
        }
        catch (Exception ex)
        {
            // Any failure, including InvalidDataException from ReadCount, yields null, so callers
            // must check the result.
            HandleError(ex);
            return null;
        }
    }

    public static List<SerializationResult> SerializeMaterials(Material[] materials, string filePathMaterial)
    {
        var serializationResults = new List<SerializationResult>();
        // Entry 0 is always the material stream. Texture results are appended after it, in
        // material order and then in map-slot order.
        serializationResults.Add(new SerializationResult());
        serializationResults[0].Filename = filePathMaterial;
        try
        {
            using (BinaryWriter writer = new(serializationResults[0].MemoryStream, Encoding.UTF8, leaveOpen: true))
            {
                writer.Write(materials.Length);
                for (int i = 0; i < materials.Length; i++)
                {
                    Material material = materials[i];

                    // Serialize material properties
                    Color baseColor = material.GetColor("_BaseColor");
                    writer.Write(baseColor.r);
                    writer.Write(baseColor.g);
                    writer.Write(baseColor.b);
                    writer.Write(baseColor.a);
                    writer.Write(material.GetFloat("_Metallic"));
                    writer.Write(material.GetFloat("_Smoothness"));

                    // This slot order must match the array in DeserializeMaterials exactly,
                    // because the stream stores only filenames and the reader maps the nth string
                    // to the nth property.
                    string[] textureProperties = { "_BaseMap", "_MetallicGlossMap", "_BumpMap", "_ParallaxMap", "_OcclusionMap", "_EmissionMap" };
                    foreach (var texName in textureProperties)
                    {
                        // A texture that is not a Texture2D becomes null here and is written as
                        // the "NoTexture" entry.
                        Texture2D tex = material.GetTexture(texName) as Texture2D;
                        var result = SerializeTexture(writer, tex,texName);
                        if(result != null)
                        {
                            serializationResults.Add(result);
                        }
                    }
                }

            }
        }
        catch (Exception ex)
        {
            HandleError(ex);
        }
        return serializationResults;
    }

    public static Material[] DeserializeMaterials(MemoryStream memoryStream,Dictionary<string,MemoryStream> textures)
    {
        try
        {
            using (BinaryReader reader = new(memoryStream, Encoding.UTF8, leaveOpen: true))
            {
                // The count is bounded by 24 bytes per material: four color floats plus metallic
                // and smoothness. The texture strings follow those floats.
                int count = ReadCount(reader, 6 * sizeof(float));
                Material[] materials = new Material[count];

                for (int i = 0; i < count; i++)
                {
                    var material = MaterialHelper.CreateURPLitMaterial();

                    // Deserialize material properties
                    Color baseColor = new Color(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                    material.SetColor("_BaseColor", baseColor);
                    material.SetFloat("_Metallic", reader.ReadSingle());
                    material.SetFloat("_Smoothness", reader.ReadSingle());

                    string[] textureProperties = { "_BaseMap", "_MetallicGlossMap", "_BumpMap", "_ParallaxMap", "_OcclusionMap", "_EmissionMap" };
                    foreach (var texName in textureProperties)
                    {
                        // This is called for every slot, because each slot has exactly one string
                        // in the stream and the reader must stay aligned.
                        Texture2D tex = DeserializeTexture(reader,textures);
                        if (tex != null)
                        {
                            material.SetTexture(texName, tex);
                        }
                    }
                    materials[i] = material;
                }

                return materials;
            }
        }
        catch (Exception ex)
        {
            HandleError(ex);
            return null;
        }
    }

    private static SerializationResult SerializeTexture(BinaryWriter writer, Texture2D texture,string mapName)
    {
     
        if (texture != null)
        {
            // The new Guid keeps filenames unique, so two textures with the same name and map do
            // not collide as dictionary keys, e.g. "Bricks__BaseMap_<guid>.png".
            string textureFilename = texture.name + "_" + mapName + "_" + Guid.NewGuid().ToString() + ".png";
            writer.Write(textureFilename);
            // Textures in other formats are copied pixel by pixel into a new RGBA32 texture before
            // PNG encoding. GetPixels requires the source texture to be readable.
            if (texture.format != TextureFormat.RGBA32)
            {
                // Create a new texture with RGBA32 format and copy the contents
                var newTexture = new Texture2D(texture.width, texture.height, TextureFormat.RGBA32, texture.mipmapCount > 1);
                newTexture.SetPixels(texture.GetPixels());
                newTexture.Apply();
                texture = newTexture;
            }
            byte[] textureData = texture.EncodeToPNG();
            SerializationResult res = new();
            res.Filename = textureFilename;
            res.MemoryStream.Write(textureData);
            return res;
        }
        else
        {
            // The sentinel still writes one string for the slot, keeping the layout fixed at six
            // strings per material.
            writer.Write("NoTexture");
            return null;
        }
    }

    private static Texture2D DeserializeTexture(BinaryReader reader,Dictionary<string,MemoryStream> textures)
    {
        var pngTexture = reader.ReadString(); // Read the PNG texture filename
        if (pngTexture != "NoTexture" )
        {
            // A filename that is not a key in textures throws KeyNotFoundException, which makes
            // DeserializeMaterials log the error and return null.
            byte[] pngData = textures[pngTexture].ToArray();
            // LoadImage resizes the texture to the PNG's own dimensions.
            Texture2D tex = new Texture2D(2, 2); // Size will be replaced upon loading
            tex.LoadImage(pngData); // Load PNG data into the texture

            return tex;
        }
        
        return null;
    }

    private static int ReadCount(BinaryReader reader, int bytesPerElement)
    {
        int count = reader.ReadInt32();
        long remaining = reader.BaseStream.Length - reader.BaseStream.Position;
        // Rejects negative counts and counts that cannot fit in the bytes left. For example, with
        // 40 bytes left and 12 bytes per vertex at most 3 vertices fit, so a count of 4 throws.
        if (count < 0 || count > remaining / bytesPerElement)
        {
            throw new InvalidDataException($"Element count {count} exceeds the remaining data.");
        }
        return count;
    }

    private static void HandleError(Exception e)
    {
        // Only the exception message is logged; the exception type and stack trace are dropped.
        Debug.LogError("An error occurred: " + e.Message);
    }
}

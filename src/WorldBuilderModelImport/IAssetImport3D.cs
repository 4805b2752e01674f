/*
 * Declares loading a Model from a path, a byte array or a stream; the byte and stream overloads
 * also take a path.
 */
using System.Diagnostics;
using Assimp;
using Assimp.Configs;
using Debug = UnityEngine.Debug;

namespace WorldBuilderModelImport
{
    public interface IAssetImport3D
    {
        public Model LoadMesh3D(string path);
        public Model LoadMesh3D(byte[] file, string filePath);
        public Model LoadMesh3D(System.IO.Stream file, string filePath);
    }
}

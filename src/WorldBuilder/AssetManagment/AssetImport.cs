using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PDFtoImage;
using SkiaSharp;
using Superla.RadianceHDR;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Video;
using Daltavio.Utility;
using WorldBuilder.Database;
using Material = UnityEngine.Material;
using Mesh = UnityEngine.Mesh;
using Debug = UnityEngine.Debug;
using Daltavio.Process;
using WorldBuilderModelImport;
using WorldBuilderModelImport.AssimpNetImplementation;
using Scripts.Serialization;

namespace WorldBuilder.AssetManagment
{
    public partial class AssetImport : IAssetImporter
    {
        /// <summary>
        /// One importer instance is shared by every model load, through both LoadModel overloads.
        /// </summary>
        private static WorldBuilderModelImport.AssimpNetImplementation.AssimpNetImporter m_AssimpNetImporter = new WorldBuilderModelImport.AssimpNetImplementation.AssimpNetImporter();
        /// <summary>
        /// Holds the converter process started by the latest CreateTempPowerPointImagesExternal
        /// call; each call replaces it with a new Process.
        /// </summary>
        private static Process m_ConvertionProcess;
        /// <summary>
        /// Relative path that is resolved under Application.streamingAssetsPath when the converter
        /// is launched.
        /// </summary>
        private const string POWER_POINT_CONVERTER_FILE_PATH = "PowerPointConverter/PowerPointConverter.exe";
        /// <summary>
        /// The model being built. GenerateGameObject looks up material textures in
        /// m_Model.Textures, so it has to hold this model from LoadMesh3D until the whole hierarchy
        /// is generated.
        /// </summary>
        private static Model m_Model;
        /// <summary>
        /// The instance members carry no state of their own; each one forwards to the static method
        /// that does the work.
        /// </summary>
        public IEnumerator ImportAudioFromMemoryStream(MemoryStream ms, Action<AudioClip> callback, string filename)
        {
            return ImportAudioFromMemoryStreamStatic(ms, callback, filename);
        }

        public List<TextureFrame> ImportImage(Stream stream, string path)
        {
            return ImportImageStatic(stream, path);
        }

        public string ImportVideoFileUrl(string path)
        {
            return ImportVideoFileUrlStatic(path);
        }

        public IEnumerator CreateTempPDFImages(string path, Action<List<string>> resultCallback)
        {
            return CreateTempPDFImagesStatic(path, resultCallback);
        }

        public IEnumerator CreateTempPowerPointImages(string path, Action<List<string>, string> resultCallback)
        {
            return CreateTempPowerPointImagesStatic(path, resultCallback);
        }

        public GameObject ImportModel(Stream stream, string path)
        {
            return ImportModelStatic(stream, path);
        }
        public List<TextureFrame> ImportImage(string path)
        {
            return ImportImageStatic(path);
        }
        public string ImportText(Stream stream)
        {
            return ImportTextStatic(stream);
        }
        public static List<TextureFrame> ImportImageStatic(string path)
        {
            // The extension is taken from the path, upper-cased and stripped of its dot, so
            // "Sky.hdr" selects the "HDR" case. A path with no extension gives an empty string,
            // and Remove(0, 1) then throws ArgumentOutOfRangeException. Unrecognised extensions
            // return null instead of a list.
            string extension = Path.GetExtension(path).ToUpper().Remove(0, 1);
            switch (extension)
            {
                case "HDR":
                    return LoadHDRImage(path);
                case "JPG":
                case "JPEG":
                case "PNG":
                    return LoadImage(path);
                case "WEBP":
                    return LoadWEBP(path);
                default:
                    return null;
            }
        }
        public static List<TextureFrame> ImportImageStatic(Stream stream, string path)
        {
            // Only the extension of path is used here; the image data itself is read from stream.
            string extension = Path.GetExtension(path).ToUpper().Remove(0, 1);
            switch (extension)
            {
                case "HDR":
                    return LoadHDRImage(stream);
                case "JPG":
                case "JPEG":
                case "PNG":
                    return LoadImage(stream);
                case "WEBP":
                    return LoadWEBP(stream);
                default:
                    return null;
            }
        }
        public static AudioClip ImportAudio(string path)
        {
            // Builds the clip straight from a file URL; the arguments ask for a non-3D clip that
            // is streamed.
            return new WWW("file://" + path).GetAudioClip(false, true);
        }
        public static IEnumerator ImportAudio(string path, Action<AudioClip> callback)
        {
            // AudioType.UNKNOWN leaves Unity to detect the format from the file, unlike the
            // memory-stream variant, which picks a type from the file name.
            var url = "file://" + path;

            using (UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip(url, AudioType.UNKNOWN))
            {
                yield return www.SendWebRequest();
                // The callback gets null on a connection or protocol error and the decoded clip
                // otherwise, so it is invoked exactly once per completed request.
                if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
                {
                    Debug.LogError(www.error);
                    callback(null);
                }
                else
                {
                    var myClip = DownloadHandlerAudioClip.GetContent(www);
                    callback(myClip);
                }
            }
        }

        public static IEnumerator ImportAudioFromMemoryStreamStatic(MemoryStream ms, Action<AudioClip> callback, string filename)
        {
            // The audio request API loads from a URL rather than from memory, so the bytes are
            // written to a temporary file first. The format is chosen case-insensitively from the
            // file name's extension.
            string tempFilePath = "";
            AudioType type;
            if (filename.ToLower().EndsWith(".wav"))
            {
                tempFilePath = Path.Combine(Application.temporaryCachePath, "tempaudio.wav");
                type = AudioType.WAV;
            }
            else if (filename.ToLower().EndsWith(".mp3"))
            {
                tempFilePath = Path.Combine(Application.temporaryCachePath, "tempaudio.mp3");
                type = AudioType.MPEG;
            }
            else if (filename.ToLower().EndsWith(".ogg"))
            {
                tempFilePath = Path.Combine(Application.temporaryCachePath, "tempaudio.ogg");
                type = AudioType.OGGVORBIS;
            }
            else
            {
                // For an unsupported extension the coroutine ends here without calling the
                // callback, so a caller waiting on it gets no result.
                Debug.LogError("Couldn't import audio file " + filename);
                yield break;
            }

            // A GUID in "N" format (32 hex digits, no dashes) is inserted before the extension,
            // giving tempaudio_<guid>.wav, so overlapping imports do not overwrite each other's
            // temporary file.
            tempFilePath = Path.Combine(Path.GetDirectoryName(tempFilePath), Path.GetFileNameWithoutExtension(tempFilePath) + "_" + Guid.NewGuid().ToString("N") + Path.GetExtension(tempFilePath));
            // MemoryStream.ToArray copies the whole buffer regardless of the stream's current
            // Position.
            File.WriteAllBytes(tempFilePath, ms.ToArray());

            var url = "file://" + tempFilePath;

            using (UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip(url, type))
            {
                yield return www.SendWebRequest();
                if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
                {
                    Debug.LogError(www.error);
                    callback(null);
                }
                else
                {
                    var myClip = DownloadHandlerAudioClip.GetContent(www);
                    callback(myClip);
                }
            }

            // The temporary file is removed only after the request has finished and the callback
            // has run.
            File.Delete(tempFilePath);
        }

        public static VideoClip ImportVideoClip(string path)
        {
            Debug.LogWarning("This feature doesn't exist yet");
            return null;
        }
        public static string ImportVideoFileUrlStatic(string path)
        {
            // Nothing is loaded; the caller receives the file location unchanged.
            return path;
        }
        public static GameObject ImportModel(string path)
        {
            return LoadModel(path);
        }

        public static GameObject ImportModelStatic(Stream stream, string path)
        {
            return LoadModel(stream, path);
        }

        /// <summary>
        /// Turns the callback-based external conversion into a coroutine: the callback only records
        /// the result and clears isRunning, and the coroutine resumes on the main thread to pass
        /// the result on.
        /// </summary>
        public static IEnumerator CreateTempPowerPointImagesStatic(string path, Action<List<string>, string> resultCallback)
        {
            bool isRunning = true;
            List<string> result = null;
            string processOutput = null;
            // This lambda runs from the process's Exited event, off the main thread, so it only
            // sets the captured locals and never touches Unity objects.
            CreateTempPowerPointImagesExternal(path, (List<string> list, string output) =>
            {
                isRunning = false;
                result = list;
                processOutput = output;
            });
            // WaitWhile re-checks isRunning every frame; the failure path of the external call
            // also invokes the callback, so the wait ends on errors caught there as well.
            yield return new WaitWhile(() =>
            {
                return isRunning;
            });
            // Invoked on the main thread with the PNG paths and the converter's standard output.
            resultCallback?.Invoke(result, processOutput);
        }
        public static void CreateTempPowerPointImagesExternal(string path, Action<List<string>, string> resultCallback)
        {
            try
            {
                string PowerPointConverterPath = Path.Combine(Application.streamingAssetsPath, POWER_POINT_CONVERTER_FILE_PATH);
                // For "C:/decks/Intro.pptx" the export folder is <temporaryCachePath>/Temp/Intro.
                // It is emptied and recreated so PNGs left by an earlier conversion of a
                // same-named file are not returned; different files with the same name share this
                // folder.
                string exportPath = System.IO.Path.Combine(Application.temporaryCachePath, "Temp", Path.GetFileNameWithoutExtension(path));
                if (System.IO.Directory.Exists(exportPath))
                    System.IO.Directory.Delete(exportPath, true);
                System.IO.Directory.CreateDirectory(exportPath);
                // Each path is wrapped in double quotes with embedded quotes backslash-escaped, so
                // paths containing spaces reach the converter as single arguments: input first,
                // export folder second.
                ProcessStartInfo startInfo = new ProcessStartInfo(PowerPointConverterPath, "\"" + path.Replace("\"", "\\\"") + "\" \"" + exportPath.Replace("\"", "\\\"") + "\"");
                // Redirecting standard output and error requires UseShellExecute to be false.
                startInfo.UseShellExecute = false;
                startInfo.RedirectStandardOutput = true;
                startInfo.RedirectStandardError = true;
                startInfo.CreateNoWindow = true;
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                m_ConvertionProcess = new Process();
                m_ConvertionProcess.StartInfo = startInfo;
                // Exited is raised only when EnableRaisingEvents is true, and the result callback
                // depends on that event.
                m_ConvertionProcess.EnableRaisingEvents = true;
                string outputFilePath = System.IO.Path.Combine(exportPath, "process_output.txt");
                StringBuilder outputBuilder = new StringBuilder();
                StringBuilder errorBuilder = new StringBuilder();
                // Lines are collected as they arrive; a null Data marks the end of the stream and
                // is skipped.
                m_ConvertionProcess.OutputDataReceived += (object s, DataReceivedEventArgs a) => { if (a.Data != null) outputBuilder.AppendLine(a.Data); };
                m_ConvertionProcess.ErrorDataReceived += (object s, DataReceivedEventArgs a) => { if (a.Data != null) errorBuilder.AppendLine(a.Data); };
                // Calling WaitForExit() with no timeout inside Exited blocks until the
                // asynchronous output and error readers have drained, so both builders are
                // complete before they are read.
                m_ConvertionProcess.Exited += new EventHandler((object obj, EventArgs args) =>
                {
                    ((Process)obj).WaitForExit();
                    var output = outputBuilder.ToString();
                    // The log file gets standard output followed by standard error, while only
                    // standard output goes to the callback.
                    File.WriteAllText(outputFilePath, output);
                    File.AppendAllText(outputFilePath, errorBuilder.ToString());
                    // Returns every PNG in the export folder in the order Directory.GetFiles
                    // yields them; the slide order is not enforced here.
                    resultCallback?.Invoke(Directory.GetFiles(exportPath, "*.png").ToList(), output);
                });
                // BeginOutputReadLine and BeginErrorReadLine are valid only after Start, which is
                // why they come last.
                m_ConvertionProcess.Start();
                m_ConvertionProcess.BeginOutputReadLine();
                m_ConvertionProcess.BeginErrorReadLine();
            }
            catch (Exception e)
            {
                Debug.Log("An error occurred while converting the PowerPoint presention: " + e.Message + "\nPath: " + path);
                // The callback is still invoked, with an empty list and the exception message, so
                // the coroutine polling isRunning can finish.
                resultCallback?.Invoke(new List<string>(), e.Message);
                return;
            }
        }
        public static string ImportTextStatic(Stream stream)
        {
            var bytes = GetBytesFromStream(stream);
            // The bytes are decoded with Encoding.Default, the platform's default encoding, with
            // no byte-order-mark detection.
            return Encoding.Default.GetString(bytes);

        }
        /// <summary>
        /// HDR files are treated as equirectangular panoramas; every other supported image is
        /// treated as a 4x3 cross layout. Both depend on ImportImage returning a non-null list with
        /// at least one frame.
        /// </summary>
        public Material ImportCubemapMaterial(string path)
        {
            List<TextureFrame> skyboxFrames = ImportImage(path);
            if (Path.GetExtension(path).ToUpper().Remove(0, 1) == "HDR")
            {
                // The face size is half the panorama's height, so a 4096x2048 HDR image gives
                // 1024x1024 faces.
                Cubemap cubemap = ConvertEquirectangularToCubemap(skyboxFrames[0].Texture, skyboxFrames[0].Texture.height / 2);
                return CreateCubemapMaterial(cubemap);
            }
            else
            {
                Cubemap cubemap = ConvertCubemapTextureToCubemap(skyboxFrames[0].Texture);
                return CreateCubemapMaterial(cubemap);
            }
        }
        public Material ImportCubemapMaterial(Stream stream, string path)
        {
            // Same branching as the path overload, but the image data comes from stream and only
            // the extension of path is used.
            List<TextureFrame> skyboxFrames = ImportImage(stream, path);
            if (Path.GetExtension(path).ToUpper().Remove(0, 1) == "HDR")
            {
                Cubemap cubemap = ConvertEquirectangularToCubemap(skyboxFrames[0].Texture, skyboxFrames[0].Texture.height / 2);
                return CreateCubemapMaterial(cubemap);
            }
            else
            {
                Cubemap cubemap = ConvertCubemapTextureToCubemap(skyboxFrames[0].Texture);
                return CreateCubemapMaterial(cubemap);
            }
        }
        public WBMaterial ImportMaterial(Stream stream, string path)
        {
            // The bytes go through AssetFileHandler.DecodeString before being parsed as JSON with
            // the project's shared serializer settings.
            string json = AssetFileHandler.DecodeString(GetBytesFromStream(stream));
            WBMaterial WBMaterial = JsonConvert.DeserializeObject<WBMaterial>(json, JsonSerializationHelper.CreateJsonSerializerSettings());
            return WBMaterial;
        }

        private static List<TextureFrame> LoadHDRImage(Stream dataStream)
        {
            RadianceHDRTexture hdrTex = null;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // RadianceHDRTexture takes a byte array, so the stream is copied from its current
                // position into a buffer first.
                dataStream.CopyTo(memoryStream);
                hdrTex = new RadianceHDRTexture(memoryStream.ToArray());
            }
            var results = new List<TextureFrame>
            {
                new TextureFrame
                {
                    // Still images yield a single frame with TimeStampMS set to -1, as do the
                    // other still loaders here.
                    Texture = hdrTex.texture,
                    TimeStampMS = -1
                }
            };
            return results;
        }
        private static List<TextureFrame> LoadHDRImage(string filepath)
        {
            // Reads the whole file at once and decodes it the same way as the stream overload.
            var bytes = File.ReadAllBytes(filepath);
            var hdrTex = new RadianceHDRTexture(bytes);
            var results = new List<TextureFrame>
            {
                new TextureFrame
                {
                    Texture = hdrTex.texture,
                    TimeStampMS = -1
                }
            };
            return results;
        }
        private static List<TextureFrame> LoadImage(string path)
        {
            // JPG and PNG share this path; despite its name, LoadPNGFromBytes decodes either
            // format through Texture2D.LoadImage.
            var bytes = File.ReadAllBytes(path);
            var results = new List<TextureFrame>();
            results.Add(LoadPNGFromBytes(bytes));
            return results;
        }
        private static List<TextureFrame> LoadImage(Stream stream)
        {
            var bytes = GetBytesFromStream(stream);
            var results = new List<TextureFrame>();
            results.Add(LoadPNGFromBytes(bytes));
            return results;
        }
        private static TextureFrame LoadPNGFromBytes(byte[] bytes)
        {
            // The 1x1 size is a placeholder; LoadImage resizes the texture to the decoded image's
            // dimensions.
            Texture2D tex = new Texture2D(1, 1);
            tex.LoadImage(bytes);
            TextureFrame textureFrame = new TextureFrame { Texture = tex, TimeStampMS = -1 };
            return textureFrame;
        }
        public static byte[] GetBytesFromStream(Stream stream)
        {
            // For a MemoryStream, ToArray returns the entire contents whatever the Position is;
            // any other stream is copied from its current position to the end.
            if (stream is MemoryStream memoryStream)
                return memoryStream.ToArray();
            else
            {
                using (MemoryStream memStream = new MemoryStream())
                {
                    stream.CopyTo(memStream);
                    return memStream.ToArray();
                }
            }
        }
        private static List<TextureFrame> LoadWEBP(Stream stream)
        {
            // Both WEBP overloads reduce the input to a byte array and hand it to
            // LoadWEBPFromBytes.
            var bytes = GetBytesFromStream(stream);
            return LoadWEBPFromBytes(bytes);
        }
        private static List<TextureFrame> LoadWEBP(string path)
        {
            var bytes = File.ReadAllBytes(path);
            return LoadWEBPFromBytes(bytes);
        }

        /// <summary>
        /// The world units relate to centimeters
        /// </summary>
        private static GameObject LoadModel(string path, float scaleFactor = 1f)
        {
            // The result is kept in the static m_Model because GenerateGameObject resolves texture
            // paths through it.
            m_Model = m_AssimpNetImporter.LoadMesh3D(path);
            // Combines the model's own scale, the caller's factor and 0.01; with ScaleFactor 1 and
            // the default argument, 100 model units become 1 Unity unit, and with ScaleFactor 100
            // the result is 1.0.
            float toUnitScaleFactor = m_Model.ScaleFactor * scaleFactor * 0.01f;
            // The root node has no parent, so its transform values are applied in world space.
            GameObject root = GenerateGameObject(m_Model.Node, null, toUnitScaleFactor, m_Model.MeshCount == 1);
            // Pivots are recentered and $AssimpFbx$ helper nodes are collapsed only after the full
            // hierarchy exists.
            Cleanup(root.transform);
            return root;
        }
        /// <summary>
        /// The world units relate to centimeters
        /// </summary>
        private static GameObject LoadModel(Stream stream, string path, float scaleFactor = 1f)
        {
            // Same steps as the path overload; the importer receives the path together with the
            // stream.
            m_Model = m_AssimpNetImporter.LoadMesh3D(stream, path);
            float toUnitScaleFactor = m_Model.ScaleFactor * scaleFactor * 0.01f;
            GameObject root = GenerateGameObject(m_Model.Node, null, toUnitScaleFactor, m_Model.MeshCount == 1);
            Cleanup(root.transform);
            return root;
        }
        /// <summary>
        /// Builds one GameObject per node, decomposing the node matrix into local position,
        /// rotation and scale, attaching a mesh with per-submesh materials when present, and
        /// recursing through the children under the new transform.
        /// </summary>
        private static GameObject GenerateGameObject(Node node, Transform parent, float scaling, bool singleObject)
        {
            GameObject current = new GameObject();
            current.name = node.Name;
            current.transform.parent = parent;
            var matrix = ConvertToUnityMatrix4x4(node.Transform);
            // Each axis's scale is the length of its basis column; a first column of (2, 0, 0)
            // gives x scale 2.
            Vector3 scale = new Vector3(
                    matrix.GetColumn(0).magnitude,
                    matrix.GetColumn(1).magnitude,
                    matrix.GetColumn(2).magnitude
                );
            // If the cross product of the X and Y columns does not point along the Z column, the
            // basis is mirrored, and the mirroring is carried by a negative x scale. Unity's
            // Vector3 != compares approximately, so tiny floating-point differences do not count
            // as mirroring.
            if (Vector3.Cross(matrix.GetColumn(0), matrix.GetColumn(1)).normalized != (Vector3)matrix.GetColumn(2).normalized)
            {
                scale.x *= -1;
            }
            // The translation sits in column 3. X and Z are negated and all three axes are scaled,
            // so (200, 50, -100) with scaling 0.01 becomes (-2, 0.5, 1).
            var position = (Vector3)matrix.GetColumn(3);
            position.x *= -scaling;
            position.y *= scaling;
            position.z *= -scaling;

            // Rotation is derived from the Z column as forward and the Y column as up;
            // LookRotation normalises both, so scale does not affect it.
            var rotation = Quaternion.LookRotation(matrix.GetColumn(2), matrix.GetColumn(1)).eulerAngles;
            // X and Z angles are negated to match the negated X and Z of the position.
            rotation = new Vector3(-rotation.x, rotation.y, -rotation.z);
            current.transform.localEulerAngles = rotation;
            current.transform.localPosition = position;
            current.transform.localScale = scale;

            if (node.Mesh != null)
            {
                var wbMesh = node.Mesh;
                // Vertices are multiplied by the import scale, while normals and UVs are copied
                // unchanged, since uniform scaling leaves normal directions and texture
                // coordinates the same.
                Vector3[] meshVertices = wbMesh.Vertices.ToArray();

                for (int i = 0; i < meshVertices.Length; i++)
                {
                    meshVertices[i] *= scaling;
                }

                Mesh mesh = new Mesh();
                mesh.vertices = meshVertices;
                mesh.normals = wbMesh.Normals.ToArray();
                mesh.uv = wbMesh.UVs.ToArray();
                // subMeshCount has to be set before SetIndices can address submesh i.
                mesh.subMeshCount = wbMesh.SubMeshes.Count;
                List<UnityEngine.Material> materials = new List<UnityEngine.Material>();
                for (int i = 0; i < wbMesh.SubMeshes.Count; i++)
                {
                    var wbSubMesh = wbMesh.SubMeshes[i];
                    mesh.SetIndices(wbSubMesh.Indices, MeshTopology.Triangles, i);
                    var wbMaterial = wbSubMesh.Material;
                    // Every submesh gets its own new URP Lit material, and the materials list is
                    // filled in submesh order, so materials[i] renders submesh i.
                    var material = MaterialHelper.CreateURPLitMaterial();
                    // The three-component Color constructor sets alpha to 1, so any albedo alpha
                    // is not carried over.
                    material.SetColor("_BaseColor", new Color(wbMaterial.AlbedoColor.x, wbMaterial.AlbedoColor.y, wbMaterial.AlbedoColor.z));
                    material.SetFloat("_Smoothness", wbMaterial.Smoothness);
                    material.SetFloat("_Metallic", wbMaterial.Metalness);
                    material.SetFloat("_BumpScale", wbMaterial.NormalFactor);
                    // A texture is assigned only when its path is non-empty and present in
                    // m_Model.Textures; otherwise the material keeps its default for that slot.
                    if (!string.IsNullOrEmpty(wbMaterial.AlbedoTexturePath) && m_Model.Textures.ContainsKey(wbMaterial.AlbedoTexturePath))
                        material.SetTexture("_BaseMap", m_Model.Textures[wbMaterial.AlbedoTexturePath]);
                    if (!string.IsNullOrEmpty(wbMaterial.MetallicTexturePath) && m_Model.Textures.ContainsKey(wbMaterial.MetallicTexturePath))
                        material.SetTexture("_MetallicGlossMap", m_Model.Textures[wbMaterial.MetallicTexturePath]);
                    if (!string.IsNullOrEmpty(wbMaterial.NormalTexturePath) && m_Model.Textures.ContainsKey(wbMaterial.NormalTexturePath))
                        material.SetTexture("_BumpMap", m_Model.Textures[wbMaterial.NormalTexturePath]);
                    if (!string.IsNullOrEmpty(wbMaterial.HeightTexturePath) && m_Model.Textures.ContainsKey(wbMaterial.HeightTexturePath))
                        material.SetTexture("_ParallaxMap", m_Model.Textures[wbMaterial.HeightTexturePath]);
                    if (!string.IsNullOrEmpty(wbMaterial.OcclusionTexturePath) && m_Model.Textures.ContainsKey(wbMaterial.OcclusionTexturePath))
                        material.SetTexture("_OcclusionMap", m_Model.Textures[wbMaterial.OcclusionTexturePath]);
                    if (!string.IsNullOrEmpty(wbMaterial.EmissionTexturePath) && m_Model.Textures.ContainsKey(wbMaterial.EmissionTexturePath))
                        material.SetTexture("_EmissionMap", m_Model.Textures[wbMaterial.EmissionTexturePath]);
                    materials.Add(material);
                }

                // The renderer's material array follows submesh order, matching the indices set
                // above.
                var renderer = current.AddComponent<MeshRenderer>();
                renderer.materials = materials.ToArray();
                var meshFilter = current.AddComponent<MeshFilter>();
                meshFilter.mesh = mesh;
            }
            // Children are generated recursively under the current transform with the same
            // scaling.
            foreach (var child in node.Children)
            {
                GenerateGameObject(child, current.transform, scaling, false);
            }
            return current;
        }
        /// <summary>
        /// Copies the matrix row for row, A through D, so Assimp's translation in A4, B4 and C4
        /// lands in column 3, where GenerateGameObject reads it.
        /// </summary>
        private static Matrix4x4 ConvertToUnityMatrix4x4(Assimp.Matrix4x4 matrixToConvert)
        {
            Matrix4x4 newMatrix = new Matrix4x4();
            var topRow = new Vector4(matrixToConvert.A1, matrixToConvert.A2, matrixToConvert.A3, matrixToConvert.A4);
            var middleRow = new Vector4(matrixToConvert.B1, matrixToConvert.B2, matrixToConvert.B3, matrixToConvert.B4);
            var bottomRow = new Vector4(matrixToConvert.C1, matrixToConvert.C2, matrixToConvert.C3, matrixToConvert.C4);
            var lastRow = new Vector4(matrixToConvert.D1, matrixToConvert.D2, matrixToConvert.D3, matrixToConvert.D4);
            newMatrix.SetRow(0, topRow);
            newMatrix.SetRow(1, middleRow);
            newMatrix.SetRow(2, bottomRow);
            newMatrix.SetRow(3, lastRow);
            return newMatrix;
        }
        /// <summary>
        /// Runs depth-first: the node's own pivot is centred before its children are processed, and
        /// helper nodes are removed only after their subtree has been cleaned.
        /// </summary>
        public static void Cleanup(Transform node)
        {
            // CenterMeshPivot moves this node and shifts its children back by the same world
            // offset, so the children keep their world positions.
            CenterMeshPivot(node);
            // The loop runs backwards because children of a removed helper node are appended to
            // this node; those land at indices above i, so they are not visited a second time,
            // having already been cleaned in the recursive call.
            for (int i = node.childCount - 1; i >= 0; --i)
            {
                Cleanup(node.GetChild(i));
            }

            // When an FBX object is loaded all the data for the object's hierarchy
            // will be generated, including a pivot for the overall object. These
            // pivots will have $AssimpFbx$ as part of their name, and we will want to strip
            // them out so our hierarchy is cleaner (The local gizmo allows us to move the
            // main object pivot, even if the rotation is strange in some cases)
            if (node.name.Contains("$AssimpFbx$"))
            {
                var parent = node.parent;
                while (node.childCount > 0)
                {
                    var child = node.GetChild(0);

                    // World position, rotation and lossy scale are captured so the child looks the
                    // same after moving up one level.
                    Vector3 pos = child.position;
                    Quaternion rot = child.rotation;
                    Vector3 scale = child.lossyScale;

                    // Parenting with worldPositionStays false and then assigning world position
                    // and rotation places the child exactly where it was.
                    child.SetParent(parent, false);
                    child.position = pos;
                    child.rotation = rot;
                    // Local scale is the saved world scale divided per axis by the new parent's
                    // lossy scale; a world scale of 2 under a parent at 0.5 gives a local scale of
                    // 4.
                    child.localScale = new Vector3(scale.x / parent.lossyScale.x, scale.y / parent.lossyScale.y, scale.z / parent.lossyScale.z);
                }
                // Destroy is deferred until the end of the frame; by then the helper node has no
                // children left.
                UnityEngine.Object.Destroy(node.gameObject);
            }
        }

        /// <summary>
        /// Copied from https://discussions.unity.com/t/how-to-align-the-mesh-pivot-to-the-its-center/209437/2
        /// </summary>
        private static void CenterMeshPivot(Transform obj)
        {
            // Moves a mesh's pivot to the average of its vertices without changing how the object
            // or its children appear, then gives it a MeshCollider built from the recentered mesh.
            MeshFilter meshFilter = obj.GetComponent<MeshFilter>();

            if (meshFilter != null && meshFilter.mesh != null)
            {
                Mesh mesh = meshFilter.mesh;
                Vector3[] vertices = mesh.vertices;

                // Calculate the offset to move vertices towards the center
                Vector3 offset = Vector3.zero;

                for (int i = 0; i < vertices.Length; i++)
                {
                    offset += vertices[i];
                }

                // The centre is the vertex average, not the bounds centre: vertices (0,0,0),
                // (2,0,0), (2,2,0) and (0,2,0) give offset (1,1,0) and become (-1,-1,0) through
                // (-1,1,0).
                offset /= vertices.Length; // Average to find the center


                for (int i = 0; i < vertices.Length; i++)
                {
                    vertices[i] -= offset;
                }

                mesh.vertices = vertices;
                // Bounds are recalculated because every vertex moved by the same offset.
                mesh.RecalculateBounds();


                // Transforms points from local to world space to rearrange pivot
                Vector3 newPosition = obj.TransformPoint(offset);

                // Set origin point to the new position
                obj.position = newPosition;

                // The object was moved by the offset in world space, so each child is moved by the
                // opposite world vector to keep its world position.
                for (int i = 0; i < obj.childCount; i++)
                {
                    obj.GetChild(i).position += obj.TransformVector(-offset);
                }

                // An existing collider is reused; either way it receives the recentered mesh.
                MeshCollider meshCollider = obj.GetComponent<MeshCollider>();
                if (meshCollider == null)
                {
                    meshCollider = obj.gameObject.AddComponent<MeshCollider>();
                }
                meshCollider.sharedMesh = mesh;
            }
        }
        /// <summary>
        /// Create Temp texture frames, save to file
        /// </summary>
        public static IEnumerator CreateTempPDFImagesStatic(string path, Action<List<string>> resultCallback)
        {
            // Renders the PDF pages to textures, writes each page as a PNG and reports the file
            // paths.
            List<TextureFrame> textureFrames = null;
            // Yielding the nested coroutine suspends this one until the conversion finishes, and
            // the lambda stores its frames.
            yield return ConvertPDFToTextureFrames(path, (List<TextureFrame> result) =>
            {
                textureFrames = result;
            });
            // If the conversion produced no list, or an empty one, the callback is never invoked.
            if (textureFrames != null)
            {
                if (textureFrames.Count == 0)
                    yield break;
                // "Temp" is relative to the process working directory, unlike the PowerPoint
                // export, which goes under temporaryCachePath.
                string tempPath = "Temp";
                if (!Directory.Exists(tempPath))
                    Directory.CreateDirectory(tempPath);
                string filename = Path.Combine(tempPath, Path.GetFileNameWithoutExtension(path));
                List<string> imagePaths = new List<string>();
                foreach (var textureFrame in textureFrames)
                {
                    // Page numbers are padded to three digits, so page 12 of deck.pdf becomes
                    // Temp/deck_012.png; pages past 999 get four digits.
                    string finalFilename = filename + "_" + textureFrame.PageNumber.ToString("D3") + ".png";
                    byte[] bytes = textureFrame.Texture.EncodeToPNG();
                    File.WriteAllBytes(finalFilename, bytes);
                    imagePaths.Add(finalFilename);
                    // Yields after each file, so encoding and writing are spread across frames.
                    yield return null;
                }
                resultCallback?.Invoke(imagePaths);
            }
        }
        public static IEnumerator ConvertPDFToTextureFrames(string path, Action<List<TextureFrame>> resultCallback)
        {
            List<SKBitmap> images = null;
            // PDF rasterisation runs on a background Task, and the coroutine polls IsCompleted
            // every frame.
            Task readTask = new Task(() =>
            {
                ReadPDFFile(path, out images);
            });
            readTask.Start();
            yield return new WaitUntil(() =>
            {
                return readTask.IsCompleted;
            });
            // images stays null if ReadPDFFile threw, since the out value is never assigned; the
            // coroutine then ends without invoking the callback.
            if (images == null)
                yield break;

            List<TextureFrame> loadedTextureFrames = new List<TextureFrame>(images.Count);

            yield return null;
            // Each page is converted on its own Task and writes only its own slot of pagesData, so
            // the tasks never write the same element.
            PageData[] pagesData = new PageData[images.Count];
            List<Task> tasks = new List<Task>();
            for (int i = 0; i < images.Count; i++)
            {
                // Copying i into id gives every task lambda its own page index instead of the
                // shared loop variable.
                int id = i;
                Task convertTask = new Task(() =>
                {
                    ConvertSKBitmapIntoPageData(images[id], ref pagesData, id);
                });
                convertTask.Start();
                tasks.Add(convertTask);
            }
            yield return new WaitUntil(() =>
            {
                return AreTasksFinished(tasks);
            });
            // Textures are created here on the main thread after all tasks finish; PageNumber
            // counts from 0 in the order of pagesData.
            int pageCount = 0;
            foreach (var pageData in pagesData)
            {
                Texture2D texture2D = new Texture2D(pageData.Width, pageData.Height);
                texture2D.SetPixels32(0, 0, pageData.Width, pageData.Height, pageData.Colors);
                texture2D.Apply();
                TextureFrame textureFrame = new TextureFrame
                {
                    Texture = texture2D,
                    PageNumber = pageCount++
                };
                loadedTextureFrames.Add(textureFrame);
            }
            resultCallback?.Invoke(loadedTextureFrames);
        }
        private static void ReadPDFFile(string path, out List<SKBitmap> images)
        {
            // PDFtoImage's string overload takes the PDF as Base64, so the whole file is read and
            // encoded first.
            string dataStr = Convert.ToBase64String(File.ReadAllBytes(path));
            images = Conversion.ToImages(dataStr).ToList();
        }
        /// <summary>
        /// Copies the pixels while reversing row order, because SkiaSharp stores the top row first
        /// and SetPixels32 expects the bottom row first.
        /// </summary>
        private static void ConvertSKBitmapIntoPageData(SKBitmap skbitmap, ref PageData[] pagesData, int index)
        {
            var pageData = new PageData();
            pagesData[index] = pageData;
            pageData.Width = skbitmap.Width;
            pageData.Height = skbitmap.Height;
            Color32[] colors = new Color32[skbitmap.Pixels.Length];
            SKColor[] skColors = skbitmap.Pixels;
            // Trace for width 3, height 2: lastRow starts at 6 and currentRow at 3, so source
            // pixels 0 to 2 fill 3 to 5; then lastRow becomes 3 and currentRow 0, so pixels 3 to 5
            // fill 0 to 2.
            int lastRow = skbitmap.Width * skbitmap.Height;
            int currentRow = lastRow - skbitmap.Width;
            for (int i = 0; i < colors.Length; i++)
            {
                colors[currentRow] = new Color32(skColors[i].Red, skColors[i].Green, skColors[i].Blue, skColors[i].Alpha);
                currentRow++;
                if (currentRow == lastRow)
                {
                    lastRow -= skbitmap.Width;
                    currentRow = lastRow - skbitmap.Width;
                }
            }
            pageData.Colors = colors;
        }
        /// <summary>
        /// IsCompleted is also true for faulted or cancelled tasks, so this only says that none of
        /// them is still running.
        /// </summary>
        private static bool AreTasksFinished(List<Task> tasks)
        {
            foreach (var task in tasks)
            {
                if (!task.IsCompleted)
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Builds a Cubemap without mipmaps by sampling every texel of each of the six faces from
        /// the panorama.
        /// </summary>
        Cubemap ConvertEquirectangularToCubemap(Texture2D equirectangularTexture, int cubemapSize)
        {
            Cubemap cubemap = new Cubemap(cubemapSize, TextureFormat.RGB24, false);
            // Indices 0 to 5 cast to CubemapFace cover PositiveX through NegativeZ.
            for (int i = 0; i < 6; ++i)
            {
                CubemapFace face = (CubemapFace)i;
                Color[] facePixels = GetCubeMapFacePixels(equirectangularTexture, face, cubemapSize);
                cubemap.SetPixels(facePixels, face);
            }
            cubemap.Apply();

            return cubemap;
        }
        Color[] GetCubeMapFacePixels(Texture2D texture, CubemapFace face, int faceSize)
        {
            // Pixels are row-major, index y * faceSize + x, matching the layout Cubemap.SetPixels
            // expects for one face; a 1024 face needs 1,048,576 bilinear samples.
            Color[] pixels = new Color[faceSize * faceSize];

            for (int y = 0; y < faceSize; y++)
            {
                for (int x = 0; x < faceSize; x++)
                {
                    // Calculate normalized direction vector
                    Vector3 dir = CubeMapFaceCoordinatesToDirection(face, x, y, faceSize);

                    // Convert direction to equirectangular coordinates
                    Vector2 eqUV = DirectionToEquirectangularUV(dir);

                    // Sample color from the equirectangular texture
                    Color color = texture.GetPixelBilinear(eqUV.x, eqUV.y);

                    // Set the pixel color in the cubemap face
                    int faceIndex = y * faceSize + x;
                    pixels[faceIndex] = color;
                }
            }
            return pixels;
        }
        /// <summary>
        /// Texel centres map into the open range (-1, 1); with faceSize 4, x = 0 gives u = -0.75
        /// and x = 3 gives 0.75. v is negated on the side faces, so rising y points downward in
        /// direction space.
        /// </summary>
        private static Vector3 CubeMapFaceCoordinatesToDirection(CubemapFace face, int x, int y, int faceSize)
        {
            // Normalize pixel coordinates to [-1, 1] range
            float u = ((float)x + 0.5f) / faceSize * 2f - 1f;
            float v = ((float)y + 0.5f) / faceSize * 2f - 1f;

            // Map coordinates to direction vector based on cubemap face
            switch (face)
            {
                case CubemapFace.PositiveX: return new Vector3(1f, -v, -u).normalized;
                case CubemapFace.NegativeX: return new Vector3(-1f, -v, u).normalized;
                case CubemapFace.PositiveY: return new Vector3(u, 1f, v).normalized;
                case CubemapFace.NegativeY: return new Vector3(u, -1f, -v).normalized;
                case CubemapFace.PositiveZ: return new Vector3(u, -v, 1f).normalized;
                case CubemapFace.NegativeZ: return new Vector3(-u, -v, -1f).normalized;
                default: return Vector3.zero;
            }
        }
        /// <summary>
        /// Longitude from Atan2 becomes u and latitude from Asin becomes v; direction (1, 0, 0)
        /// gives (0.5, 0.5), the image centre, and (0, 1, 0) gives v = 1, the top row.
        /// </summary>
        private static Vector2 DirectionToEquirectangularUV(Vector3 dir)
        {
            // Calculate spherical coordinates in the range [-pi, pi]
            Vector2 eqUV = new Vector2(
                Mathf.Atan2(dir.z, dir.x) / (2f * Mathf.PI) + 0.5f,
                Mathf.Asin(dir.y) / Mathf.PI + 0.5f
            );

            // Return normalized UV coordinates in the range [0, 1]
            return eqUV;
        }

        /// <summary>
        /// Reads a horizontal 4x3 cross: the face size is a quarter of the width, so a 2048x1536
        /// image yields 512x512 faces.
        /// </summary>
        Cubemap ConvertCubemapTextureToCubemap(Texture2D texture2D)
        {
            Cubemap cubemap = new Cubemap(texture2D.width / 4, TextureFormat.RGBA32, false);

            // Get pixels from the Texture2D
            for (int i = 0; i < 6; ++i)
            {
                CubemapFace face = (CubemapFace)i;
                int width = texture2D.width / 4;
                int height = texture2D.height / 3;
                Rect faceRect = GetFaceRect(face, width, height);
                // Rect values are whole numbers here, so FloorToInt just converts them to pixel
                // coordinates.
                Color[] pixels = texture2D.GetPixels(Mathf.FloorToInt(faceRect.x), Mathf.FloorToInt(faceRect.y), Mathf.FloorToInt(faceRect.width), Mathf.FloorToInt(faceRect.height));
                Texture2D tex = new Texture2D(width, height, TextureFormat.RGBA32, false);
                tex.SetPixels(pixels);
                tex.Apply();
                // Each face block is flipped vertically before being copied into the cubemap face.
                FlipTextureVertically(tex);
                cubemap.SetPixels(tex.GetPixels(), face);
                // The intermediate texture is destroyed immediately, so six temporary textures do
                // not stay alive until the next frame.
                UnityEngine.Object.DestroyImmediate(tex);

            }
            cubemap.Apply();
            return cubemap;
        }

        Rect GetFaceRectAlt(CubemapFace face, int textureWidth, int textureHeight)
        {
            float Clamp(float value, float min, float max)
            {
                return Mathf.Max(min, Mathf.Min(value, max));
            }
            int width = textureWidth / 4;
            int height = textureHeight / 3;
            float extraWidth = 1.5f;
            switch (face)
            {
                case CubemapFace.PositiveX:
                    return new Rect(
                        Clamp(2 * width - extraWidth, 0, textureWidth),
                        height,
                        Clamp(width + 2 * extraWidth, 0, textureWidth),
                        height);

                case CubemapFace.NegativeX:
                    return new Rect(0, height, Clamp(width + 2 * extraWidth, 0, textureWidth), height);

                case CubemapFace.PositiveY:
                    return new Rect(width, Clamp(2 * height - extraWidth, 0, textureHeight), width, Clamp(height + 2 * extraWidth, 0, textureHeight));

                case CubemapFace.NegativeY:
                    return new Rect(width, 0, width, Clamp(height + 2 * extraWidth, 0, textureHeight));

                case CubemapFace.PositiveZ:
                    return new Rect(width, height, Clamp(width + 2 * extraWidth, 0, textureWidth), height);

                case CubemapFace.NegativeZ:
                    return new Rect(Clamp(3 * width - extraWidth, 0, textureWidth), height, Clamp(width + 2 * extraWidth, 0, textureWidth), height);

                default:
                    throw new System.ArgumentOutOfRangeException("face", string.Format("Invalid cubemap face: {0}", face));
            }
        }

        /// <summary>
        /// Texture coordinates start at the bottom left, so the top cross row (y = 2 * height) is
        /// PositiveY, the bottom (y = 0) is NegativeY, and the middle row holds NegativeX,
        /// PositiveZ, PositiveX and NegativeZ from left to right.
        /// </summary>
        Rect GetFaceRect(CubemapFace face, int width, int height)
        {
            switch (face)
            {
                case CubemapFace.PositiveX:
                    return new Rect(2 * width, height, width, height);

                case CubemapFace.NegativeX:
                    return new Rect(0, height, width, height);

                case CubemapFace.PositiveY:
                    return new Rect(width, 2 * height, width, height);

                case CubemapFace.NegativeY:
                    return new Rect(width, 0, width, height);

                case CubemapFace.PositiveZ:
                    return new Rect(width, height, width, height);

                case CubemapFace.NegativeZ:
                    return new Rect(3 * width, height, width, height);

                default:
                    throw new System.ArgumentOutOfRangeException("face", string.Format("Invalid cubemap face: {0}", face));
            }
        }
        /// <summary>
        /// Swaps rows through a separate buffer: row y receives row height - 1 - y, so with height
        /// 512 row 0 takes row 511.
        /// </summary>
        void FlipTextureVertically(Texture2D texture)
        {
            int width = texture.width;
            int height = texture.height;
            Color[] originalPixels = texture.GetPixels();
            Color[] flippedPixels = new Color[originalPixels.Length];

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    flippedPixels[x + y * width] = originalPixels[x + (height - y - 1) * width];
                }
            }

            texture.SetPixels(flippedPixels);
            texture.Apply();
        }
        Material CreateCubemapMaterial(Cubemap cubemap)
        {
            // The built-in Skybox/Cubemap shader reads its cubemap from the _Tex property.
            Material material = new Material(Shader.Find("Skybox/Cubemap"));
            material.SetTexture("_Tex", cubemap);
            return material;
        }
    }
}

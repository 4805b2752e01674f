using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Daltavio.Processes;
using UnityEngine;
using WorldBuilder.Plugins.Serialization;

namespace WorldBuilder.AssetManagment
{
    /// <summary>
    /// The base of the processes that load an asset's object. Until the owning Asset hands itself in,
    /// m_Asset is an asset made from the meta data alone (its file is the meta data's WbbUrl).
    /// </summary>
    public abstract class LoadAssetProcessBase : Process
    {
        /// <summary>
        /// The asset whose meta data names a loaded model. LoadedObject is read after the process
        /// has ended.
        /// </summary>
        protected Asset m_Asset;
        protected object m_LoadedObject;

        public object LoadedObject => m_LoadedObject;

        private static GameObject s_HiddenParent;

        /// <summary>
        /// Null meta data is allowed. The asset's file is the origin's WbbUrl, which is null when
        /// there is no origin.
        /// </summary>
        protected LoadAssetProcessBase(AssetMetaData metaData) : base("Load asset " + metaData?.Name)
        {
            m_Asset = new Asset(null, metaData, metaData?.Origin?.WbbUrl, null, null, null, null);
        }

        /// <summary>
        /// Replaces the asset made from the meta data in the constructor with the owning asset.
        /// </summary>
        internal void SetAsset(Asset asset)
        {
            m_Asset = asset;
        }

        /// <summary>An inactive object that holds loaded models, so that they stay out of the scene; placing clones them.</summary>
        protected static Transform HiddenParent
        {
            // Created on first use, and again after it has been destroyed, since Unity's == null
            // is true for destroyed objects. It is inactive, so its children neither render nor
            // run.
            get
            {
                if (s_HiddenParent == null)
                {
                    s_HiddenParent = new GameObject("Loaded Assets");
                    s_HiddenParent.SetActive(false);
                }
                return s_HiddenParent.transform;
            }
        }

        /// <summary>Reads the entries of an asset file (a zip) into memory streams, by entry name.</summary>
        protected static Dictionary<string, MemoryStream> ReadAssetFile(string path)
        {
            // Keys are entry names without folders, so entries of the same name overwrite each
            // other and the last one wins.
            var files = new Dictionary<string, MemoryStream>();
            using (var archive = System.IO.Compression.ZipFile.OpenRead(path))
            {
                foreach (var entry in archive.Entries)
                {
                    // Each entry is held fully in memory and rewound to 0 for its reader. The
                    // streams are left open for the caller.
                    var memoryStream = new MemoryStream();
                    using (var entryStream = entry.Open())
                        entryStream.CopyTo(memoryStream);
                    memoryStream.Position = 0;
                    files[entry.Name] = memoryStream;
                }
            }
            return files;
        }

        /// <summary>
        /// Makes the asset's object from the files of its asset file: a Texture2D for an image, a list of
        /// TextureFrames for an image sequence or collection, an AudioClip, a model GameObject, a Material for a
        /// material or skybox, the file URL of a video (written to videoDirectory) or the text of a text asset.
        /// A material's texture asset is taken from the shallow assets when they are given, else from the asset database.
        /// </summary>
        protected IEnumerator LoadObject(Dictionary<string, MemoryStream> files, AssetTypes assetType, IAssetImporter importer, string videoDirectory, List<ShallowAsset> shallowAssets = null)
        {
            importer = importer ?? new AssetImport();
            // Files are taken in name order, ordinal and ignoring case. Single-file kinds use the
            // first name, e.g. "A.png" before "b.png".
            var names = files.Keys.OrderBy(name => name, StringComparer.OrdinalIgnoreCase).ToList();
            string first = names.FirstOrDefault();
            // An asset file without entries loads nothing, and LoadedObject stays null.
            if (first == null)
                yield break;

            // Only single kinds match a case. Combined flags and unlisted kinds such as
            // EmptyObject or Light load nothing.
            switch (assetType)
            {
                case AssetTypes.Image:
                case AssetTypes.HDRIImage:
                case AssetTypes.Ultimap:
                case AssetTypes.SvgImage:
                case AssetTypes.AvatarTexture:
                    // Only the first frame's texture is kept. The result is null when the import
                    // gives nothing.
                    m_LoadedObject = importer.ImportImage(files[first], first)?.FirstOrDefault()?.Texture;
                    break;
                case AssetTypes.ImageSequence:
                case AssetTypes.ImageCollection:
                    var frames = new List<TextureFrame>();
                    foreach (string name in names)
                    {
                        var imported = importer.ImportImage(files[name], name);
                        // A file that can't be imported is skipped without failing the process.
                        if (imported == null)
                            continue;
                        foreach (TextureFrame frame in imported)
                        {
                            // Page numbers run from 0 across all files in name order. Files of 3
                            // and 2 frames give pages 0 to 4.
                            frame.PageNumber = frames.Count;
                            frames.Add(frame);
                        }
                        // One file per frame, so long sequences don't stall a frame.
                        yield return null;
                    }
                    m_LoadedObject = frames;
                    break;
                case AssetTypes.Audio:
                    // The clip arrives through the callback. LoadedObject stays null if the
                    // callback is never called.
                    yield return importer.ImportAudioFromMemoryStream(files[first], clip => m_LoadedObject = clip, first);
                    break;
                case AssetTypes.Video:
                    // The video is played from a file URL, so it is written to disk. A file of the
                    // same name there is replaced.
                    Directory.CreateDirectory(videoDirectory);
                    string videoPath = Path.Combine(videoDirectory, first);
                    File.WriteAllBytes(videoPath, files[first].ToArray());
                    m_LoadedObject = importer.ImportVideoFileUrl(videoPath);
                    break;
                case AssetTypes.Model:
                case AssetTypes.ObjMesh:
                case AssetTypes.FbxMesh:
                case AssetTypes.GltfMesh:
                    // the model's side files (materials, textures) are found beside it, so the files are written out first
                    string modelDirectory = Path.Combine(Application.temporaryCachePath, "Models", Guid.NewGuid().ToString());
                    Directory.CreateDirectory(modelDirectory);
                    foreach (var file in files)
                        File.WriteAllBytes(Path.Combine(modelDirectory, file.Key), file.Value.ToArray());
                    // The main file is the first name with a model ending (obj, fbx, gltf, glb);
                    // otherwise the first file is used.
                    string modelFile = names.FirstOrDefault(name => (AssetTypeSettings.GetAssetTypeByFileEnding(Path.GetExtension(name)) & AssetTypes.Model) != 0) ?? first;
                    GameObject model = AssetImport.ImportModel(Path.Combine(modelDirectory, modelFile));
                    // The folder is deleted right after the import, so everything the model needs
                    // must be read by then.
                    Directory.Delete(modelDirectory, true);
                    model.name = m_Asset?.MetaData?.Name ?? model.name;
                    // Under the inactive parent the model stays hidden. Placing clones it out of
                    // there.
                    model.transform.SetParent(HiddenParent, false);
                    m_LoadedObject = model;
                    break;
                case AssetTypes.Skybox:
                    m_LoadedObject = importer.ImportCubemapMaterial(files[first], first);
                    break;
                case AssetTypes.Material:
                    WBMaterial wbMaterial = importer.ImportMaterial(files[first], first);
                    Material material = wbMaterial?.Material;
                    if (material != null)
                    {
                        MaterialHelper.SetSurfaceType(material, wbMaterial.SurfaceType);
                        // Without a parsable texture id, the material keeps the texture it was
                        // imported with.
                        if (Guid.TryParse(wbMaterial.TextureAssetGuidAsString, out Guid textureId))
                        {
                            object texture = null;
                            // With shallow assets given, only they are searched, by the id's
                            // ToString text. A miss sets the main texture to null.
                            if (shallowAssets != null)
                                texture = shallowAssets.FirstOrDefault(shallowAsset => shallowAsset.Guid == textureId.ToString())?.Object;
                            else if (AssetDatabase.Instance != null && AssetDatabase.Instance.Search(textureId) is Asset textureAsset)
                            {
                                // The process waits here until the texture asset has loaded.
                                textureAsset.Load();
                                yield return new WaitUntil(() => textureAsset.IsLoaded);
                                texture = textureAsset.GetObject();
                            }
                            // An image asset may hold a TextureFrame or a Texture. Anything else
                            // results in no texture.
                            material.mainTexture = texture is TextureFrame textureFrame ? textureFrame.Texture : texture as Texture;
                        }
                    }
                    // Null when the import gave no material.
                    m_LoadedObject = material;
                    break;
                case AssetTypes.Text:
                case AssetTypes.BuildInText:
                case AssetTypes.Font:
                case AssetTypes.WordCollection:
                case AssetTypes.Script:
                    // Only the first file's text is used.
                    m_LoadedObject = importer.ImportText(files[first]);
                    break;
            }
        }
    }
}

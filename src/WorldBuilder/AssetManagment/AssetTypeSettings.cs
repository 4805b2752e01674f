using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using WorldBuilder.Core.Components;

namespace WorldBuilder.AssetManagment
{
    /// <summary>What belongs to each asset type: its file endings (without the dot) and the data component it is applied to.</summary>
    public static class AssetTypeSettings
    {
        /// <summary>
        /// Endings are lower case and without the dot, because GetAssetTypeByFileEnding compares
        /// them that way. Several types share endings (png, jpg, jpeg, hdr). The lookup returns the
        /// first entry in the dictionary's enumeration that lists the ending.
        /// </summary>
        private static readonly Dictionary<AssetTypes, string[]> s_FileEndings = new Dictionary<AssetTypes, string[]>
        {
            { AssetTypes.Image, new[] { "png", "jpg", "jpeg", "webp" } },
            { AssetTypes.HDRIImage, new[] { "hdr" } },
            { AssetTypes.Ultimap, new[] { "png", "jpg", "jpeg" } },
            { AssetTypes.Skybox, new[] { "hdr", "png", "jpg", "jpeg" } },
            { AssetTypes.ImageSequence, new[] { "pdf", "ppt", "pptx" } },
            { AssetTypes.Video, new[] { "mp4" } },
            { AssetTypes.Audio, new[] { "wav", "mp3", "ogg" } },
            { AssetTypes.Model, new[] { "obj", "fbx", "gltf", "glb" } },
            { AssetTypes.Text, new[] { "txt" } },
            { AssetTypes.Script, new[] { "cs" } },
        };

        /// <summary>
        /// Kinds missing here, such as Model or Skybox, can't be applied to an object. Keys are
        /// single values, so a combined filter never matches.
        /// </summary>
        private static readonly Dictionary<AssetTypes, Type> s_ApplyComponentTypes = new Dictionary<AssetTypes, Type>
        {
            { AssetTypes.Material, typeof(VisualObjectData) },
            { AssetTypes.Image, typeof(ImageScreenData) },
            { AssetTypes.ImageCollection, typeof(ImageCollectionScreenData) },
            { AssetTypes.Font, typeof(TextObjectData) },
            { AssetTypes.Text, typeof(TextObjectData) },
            { AssetTypes.Audio, typeof(AudioData) },
            { AssetTypes.Video, typeof(VideoScreenData) },
        };

        /// <summary>The data component that an asset of the type is applied to; null if it can't be applied.</summary>
        public static Type GetApplyComponentType(AssetTypes assetType)
        {
            return s_ApplyComponentTypes.TryGetValue(assetType, out Type componentType) ? componentType : null;
        }

        public static bool HasRequiredComponent(GameObject gameObject, AssetTypes assetType)
        {
            Type componentType = GetApplyComponentType(assetType);
            // False for a null object, for a type with no component, or for an object without that
            // component.
            return gameObject != null && componentType != null && gameObject.GetComponent(componentType) != null;
        }

        public static string[] GetFileEndingsByAssetType(AssetTypes assetType)
        {
            // A copy is returned so callers can't change the table. An unlisted type gives an
            // empty array, never null.
            return s_FileEndings.TryGetValue(assetType, out string[] endings) ? (string[])endings.Clone() : new string[0];
        }

        /// <summary>The type of a file by its ending (".png" or "png", any case); the first type that lists the ending.</summary>
        public static AssetTypes GetAssetTypeByFileEnding(string fileEnding)
        {
            // Null counts as no ending. ".PNG", "png" and "Png" all match the same entry, and an
            // ending no entry lists gives Unknown.
            string ending = (fileEnding ?? "").TrimStart('.').ToLowerInvariant();
            foreach (var entry in s_FileEndings)
            {
                if (entry.Value.Contains(ending))
                    return entry.Key;
            }
            return AssetTypes.Unknown;
        }
    }
}

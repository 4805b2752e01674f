using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using WorldBuilder.AssetManagment;
using WorldBuilder.Plugins.Serialization;

namespace WorldBuilder.Core.Components
{
    /// <summary>
    /// Base of the data components an object of a location carries. Only their [JsonProperty] members are saved
    /// to the location file; loading creates detached instances from the file, adds the component to the new
    /// object, copies the fields over (DataComponentBaseExtensions.CopyFrom) and calls AfterDeserialization.
    /// Fields that subclasses keep must therefore not be private in intermediate base classes.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class DataComponentBase : MonoBehaviour
    {
        /// <summary>
        /// These are static, so the mode and the asset map apply to every data component at once.
        /// </summary>
        private static bool s_LoadShallowAssets;
        private static Dictionary<string, ShallowAsset> s_ShallowAssets;

        /// <summary>While true, assets are taken from the location's asset archive (shallow assets) instead of the asset database.</summary>
        public static void SetLoadShallowAssets(bool loadShallowAssets) => s_LoadShallowAssets = loadShallowAssets;

        public static void SetShallowAssets(Dictionary<string, ShallowAsset> shallowAssets) => s_ShallowAssets = shallowAssets;

        /// <summary>Guids of the assets this component uses (loaded before the component is rebuilt), or null.</summary>
        public virtual List<string> GetAssetReferences() => null;

        /// <summary>Called after the saved values were copied onto a new component: rebuilds the component's state.</summary>
        public virtual void AfterDeserialization() { }

        public virtual void OnInspectorOpened() { }

        public virtual void OnInspectorClosed() { }

        public T AddOrGetComponent<T>() where T : Component
        {
            T component = GetComponent<T>();
            // Reuses an existing component, so repeated calls never add a second one.
            return component != null ? component : gameObject.AddComponent<T>();
        }

        public T GetObjectFromAssetGuid<T>(string assetGuid) where T : class
        {
            return Guid.TryParse(assetGuid, out Guid guid) ? GetObjectFromAssetGuid<T>(guid) : null;
        }

        /// <summary>The loaded object (GameObject, Texture2D, AudioClip, ...) of an asset, or null.</summary>
        public T GetObjectFromAssetGuid<T>(Guid assetGuid) where T : class
        {
            // Guid.Empty means no asset and is never looked up.
            if (assetGuid == Guid.Empty)
            {
                return null;
            }

            if (s_LoadShallowAssets)
            {
                // In shallow mode a missing map or entry gives null and the asset database is not
                // consulted; keys are in Guid.ToString() form, lowercase with hyphens.
                return s_ShallowAssets != null && s_ShallowAssets.TryGetValue(assetGuid.ToString(), out ShallowAsset shallowAsset) ? shallowAsset.Object as T : null;
            }

            // Null when there is no database, no matching asset, or the object is not a T.
            return AssetDatabase.Instance?.Search(assetGuid)?.GetObject() as T;
        }
    }
}

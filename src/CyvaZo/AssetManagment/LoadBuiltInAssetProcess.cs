/*
 * Loads an asset that ships inside the application through Resources.Load, using the asset's
 * LocalAssetPath as the resource path. The asset type decides which Unity object type is
 * requested. The result is stored in m_LoadedObject, and the process finishes in a single step.
 */
using System.Collections;
using UnityEngine;
using WorldBuilder.AssetManagment;

namespace CyvaZo.AssetManagment
{
    /// <summary>
    /// Similar to the LoadLocalAssetProcess, but loades an asset file that's already in the apps file system
    /// using the Resources functionality.
    /// </summary>
    public class LoadBuiltInAssetProcess : LoadAssetProcessBase
    {
        public LoadBuiltInAssetProcess(AssetMetaData metaData) : base(metaData)
        {
        }

        protected override IEnumerator ProcessFunc()
        {
            // Types without a case here leave m_LoadedObject unchanged.
            switch(m_Asset.MetaData.AssetType)
            {
                case AssetTypes.WavSound:
                    m_LoadedObject = Resources.Load<AudioClip>(m_Asset.LocalAssetPath);
                    break;
                case AssetTypes.ObjMesh:
                case AssetTypes.FbxMesh:
                case AssetTypes.GltfMesh:
                    m_LoadedObject = Resources.Load<GameObject>(m_Asset.LocalAssetPath);
                    break;
                case AssetTypes.PngImage:
                case AssetTypes.SvgImage:
                    m_LoadedObject = Resources.Load<Texture2D>(m_Asset.LocalAssetPath);
                    break;
                case AssetTypes.CustomMaterial:
                case AssetTypes.AvatarTexture:
                    m_LoadedObject = Resources.Load<Material>(m_Asset.LocalAssetPath);
                    break;
                case AssetTypes.ScriptAsset:
                    // Script assets keep the text string, not the TextAsset object.
                    m_LoadedObject = Resources.Load<TextAsset>(m_Asset.LocalAssetPath).text;
                    break;
                case AssetTypes.Mp4Video:
                    m_LoadedObject = Resources.Load<UnityEngine.Video.VideoClip>(m_Asset.LocalAssetPath);
                    break;
            }

            // The load is synchronous, so the coroutine ends at once.
            yield break;
        }
    }
}

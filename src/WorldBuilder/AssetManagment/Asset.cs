using System;
using System.Collections.Generic;
using Daltavio.Processes;

namespace WorldBuilder.AssetManagment
{
    /// <summary>
    /// An asset known to the asset database: its meta data, the provider it comes from, its file
    /// and the process that loads its object (texture frame(s), audio clip, model GameObject, material, text, ...).
    /// </summary>
    public class Asset
    {
        public event Action<Asset> OnAssetLoaded;

        private const AssetTypes PLACEABLE_TYPES = AssetTypes.EmptyObject | AssetTypes.Light | AssetTypes.Text | AssetTypes.TriggerZone | AssetTypes.SnapField |
            AssetTypes.Button | AssetTypes.Slider | AssetTypes.Knob | AssetTypes.Model | AssetTypes.Font | AssetTypes.Image | AssetTypes.ImageCollection |
            AssetTypes.Audio | AssetTypes.Video;

        private readonly IAssetsProvider m_Provider;
        private readonly AssetMetaData m_MetaData;
        private readonly string m_LocalAssetPath;
        private readonly Action<Asset> m_OnDelete;
        private readonly Action<Asset> m_OnEdit;
        private readonly IEnumerable<string> m_DependantAssets;
        private readonly LoadAssetProcessBase m_LoadProcess;

        private object m_Object;
        private bool m_IsLoaded;
        private bool m_IsLoading;

        public IAssetsProvider Provider => m_Provider;
        public AssetMetaData MetaData => m_MetaData;
        public string LocalAssetPath => m_LocalAssetPath;
        /// <summary>Ids of the assets this one needs (e.g. textures and materials of a model); may be null.</summary>
        public IEnumerable<string> DependantAssets => m_DependantAssets;
        public bool IsLoaded => m_IsLoaded;

        /// <summary>An asset without provider and file, e.g. the special assets that place empty objects, lights, ...</summary>
        public Asset(AssetMetaData metaData, LoadAssetProcessBase loadProcess = null)
            : this(null, metaData, null, null, null, null, loadProcess)
        {
        }

        public Asset(IAssetsProvider provider, AssetMetaData metaData, string localAssetPath, Action<Asset> onDelete, Action<Asset> onEdit, IEnumerable<string> dependantAssets, LoadAssetProcessBase loadProcess)
        {
            m_Provider = provider;
            m_MetaData = metaData;
            m_LocalAssetPath = localAssetPath;
            m_OnDelete = onDelete;
            m_OnEdit = onEdit;
            m_DependantAssets = dependantAssets;
            m_LoadProcess = loadProcess;
            // The load process is bound to this asset here, before any call to Load can start it.
            m_LoadProcess?.SetAsset(this);
        }

        /// <summary>Starts loading the object; OnAssetLoaded is raised (and IsLoaded set) when the load has ended.</summary>
        public void Load()
        {
            // Load does nothing while a load is running or after one has ended, so OnAssetLoaded
            // is raised once per load. After Unload, a new Load runs again.
            if (m_IsLoaded || m_IsLoading)
                return;

            // Special assets have no load process. They count as loaded at once with a null
            // object, and the event fires synchronously inside this call.
            if (m_LoadProcess == null)
            {
                OnLoaded(null);
                return;
            }

            // A process that has already finished is not started again; its LoadedObject is taken
            // as it is.
            if (m_LoadProcess.IsFinished())
            {
                OnLoaded(m_LoadProcess.LoadedObject);
                return;
            }

            // The flag is set before subscribing and starting, so a second Load during the run
            // returns early instead of subscribing twice.
            m_IsLoading = true;
            m_LoadProcess.onFinished += OnLoadProcessFinished;
            m_LoadProcess.Start();
        }

        /// <summary>
        /// This only drops this asset's reference and flag. Nothing is destroyed here.
        /// </summary>
        public void Unload()
        {
            m_Object = null;
            m_IsLoaded = false;
        }

        public void Delete()
        {
            m_OnDelete?.Invoke(this);
        }

        public void Edit()
        {
            m_OnEdit?.Invoke(this);
        }

        public object GetObject()
        {
            return m_Object;
        }

        /// <summary>Whether the asset has content that can be applied to an object's data component (special assets have none).</summary>
        public bool CanBeApplied()
        {
            // Both are needed: a load process to produce content, and an apply component type for
            // this asset type.
            return m_LoadProcess != null && AssetTypeSettings.GetApplyComponentType(m_MetaData.AssetType) != null;
        }

        /// <summary>Whether placing the asset makes an object: the special assets, models and the assets shown on screens, text or audio objects.</summary>
        public bool CanBePlaced()
        {
            // Flags test: an asset whose type shares any bit with the placeable set can be placed.
            return (m_MetaData.AssetType & PLACEABLE_TYPES) != 0;
        }

        public bool CanBeInADynamicSlot()
        {
            return CanBePlaced() || CanBeApplied();
        }

        private void OnLoadProcessFinished(Process.ProcessStatus status)
        {
            // Unsubscribed first, so a later start of the same process does not call this asset
            // back twice.
            m_LoadProcess.onFinished -= OnLoadProcessFinished;
            m_IsLoading = false;
            OnLoaded(m_LoadProcess.LoadedObject);
        }

        private void OnLoaded(object loadedObject)
        {
            // Object and flag are set before the event, so handlers can already read GetObject and
            // IsLoaded.
            m_Object = loadedObject;
            m_IsLoaded = true;
            OnAssetLoaded?.Invoke(this);
        }
    }
}

/*
 * Shows an inspector for one asset at a time, choosing the inspector class from the asset's
 * metadata type and falling back to AssetInspectorBase for other types. Start creates one
 * VideoPlayer that renders into a 400x225 render texture and one AudioSource, both as children of
 * this object, and every inspector receives them. Start must therefore run before
 * ShowInspectorWindow, or the inspectors get null players. If the asset is not loaded yet, its
 * icon is shown first and the full inspector appears when the asset's load event fires. The
 * component also offers coroutine waits that run a callback once the video player reports a size
 * or the audio source has a clip.
 */
using UnityEngine;
using UnityEngine.UIElements;
using System.Collections;
using UnityEngine.Video;
using WorldBuilder.AssetManagment;
using WorldBuilder.Plugins;
using Image = UnityEngine.UIElements.Image;

namespace WorldBuilder.UI
{
    public class UIAssetInspector : MonoBehaviour
    {
        [SerializeField] private UIAssetDataProvider m_AssetDataProvider;

        /// <summary>
        /// The most recently created inspector; it is replaced on every ShowInspectorWindow call.
        /// </summary>
        private AssetInspectorBase m_Inspector;
        /// <summary>
        /// Remembered so that a load that finishes after the user has moved on to another asset
        /// does not show a stale inspector.
        /// </summary>
        private Asset m_InspectedAsset;
        private VideoPlayer m_VideoPlayer;
        private AudioSource m_AudioSource;
        /// <summary>
        /// The running wait coroutines are kept so that starting a new wait can stop the previous
        /// one, leaving at most one wait of each kind.
        /// </summary>
        private Coroutine m_VideoPlayerIsReadyCoroutine;
        private Coroutine m_AudioSourceHasClipCoroutine;

        private void Start()
        {
            // The players are parented under this object so they move and are destroyed together
            // with it.
            GameObject inspectorVideoPlayerGO = new GameObject("Asset Inspector Video Player ");
            inspectorVideoPlayerGO.transform.SetParent(this.transform);
            m_VideoPlayer = inspectorVideoPlayerGO.AddComponent<VideoPlayer>();
            m_VideoPlayer.renderMode = VideoRenderMode.RenderTexture;
            // A 400x225 target, which is a 16:9 frame, with a 32-bit depth buffer.
            m_VideoPlayer.targetTexture = new RenderTexture(400, 225, 32);
            
            GameObject inspectorAudioPlayerGO = new GameObject("Asset Inspector Audio Player ");
            inspectorAudioPlayerGO.transform.SetParent(this.transform);
            m_AudioSource = inspectorAudioPlayerGO.AddComponent<AudioSource>();
        }

        public void ShowInspectorWindow(ReferenceProvider referenceProvider, Asset asset)
        {
            m_InspectedAsset = asset;
            // Only the audio inspector gets the AudioSource, while every inspector shares the same
            // VideoPlayer.
            if(asset.MetaData.AssetType == AssetTypes.Image)
            {
                m_Inspector = new ImageAssetInspector(referenceProvider, m_AssetDataProvider, this, m_VideoPlayer);
            }
            else if (asset.MetaData.AssetType == AssetTypes.Audio)
            {
                m_Inspector = new AudioAssetInspector(referenceProvider, m_AssetDataProvider, this, m_VideoPlayer, m_AudioSource);
            }
            else if (asset.MetaData.AssetType == AssetTypes.ImageSequence)
            {
                m_Inspector = new ImageSequenceAssetInspector(referenceProvider, m_AssetDataProvider, this, m_VideoPlayer);
            }
            else if (asset.MetaData.AssetType == AssetTypes.Model3D)
            {
                m_Inspector = new Model3DAssetInspector(referenceProvider, m_AssetDataProvider, this, m_VideoPlayer);
            }
            else if (asset.MetaData.AssetType == AssetTypes.Video)
            {
                m_Inspector = new VideoAssetInspector(referenceProvider, m_AssetDataProvider, this, m_VideoPlayer);
            }
            else if (asset.MetaData.AssetType == AssetTypes.Material)
            {
                m_Inspector = new MaterialAssetInspector(referenceProvider, m_AssetDataProvider, this, m_VideoPlayer);
            }
            else if (asset.MetaData.AssetType == AssetTypes.Skybox)
            {
                m_Inspector = new SkyboxAssetInspector(referenceProvider, m_AssetDataProvider, this, m_VideoPlayer);
            }
            else
            {
                m_Inspector = new AssetInspectorBase(referenceProvider, m_AssetDataProvider, this, m_VideoPlayer);
            }

            // The handler is subscribed before Load is called, so it is already in place even if
            // Load raises the event straight away. Meanwhile only the icon is shown.
            if (asset.IsLoaded == false)
            {
                asset.OnAssetLoaded += OnAssetLoadedShowInspector;
                m_Inspector.ShowIcon(asset);
                asset.Load();
            }
            else
            {
                m_Inspector.Show(asset);
            }
        }

        public void StartWaitUntilVideoPlayerIsReady(System.Action callback)
        {
            // Stopping the earlier coroutine means its callback never runs, and only the newest
            // callback is invoked.
            if(m_VideoPlayerIsReadyCoroutine != null)
                StopCoroutine(m_VideoPlayerIsReadyCoroutine);

            m_VideoPlayerIsReadyCoroutine = StartCoroutine(WaitUntilVideoPlayerIsReady(callback));
        }

        public void StartWaitUntilAudioPlayerHasClip(System.Action callback)
        {
            if (m_AudioSourceHasClipCoroutine != null)
                StopCoroutine(m_AudioSourceHasClipCoroutine);

            m_AudioSourceHasClipCoroutine = StartCoroutine(WaitUntilAudioSourceHasClip(callback));
        }

        /// <summary>
        /// The handler always unsubscribes itself, even when the asset is no longer the inspected
        /// one, so each load triggers it once.
        /// </summary>
        private void OnAssetLoadedShowInspector(Asset asset)
        {
            if (asset == m_InspectedAsset)
                m_Inspector.Show(asset);
            asset.OnAssetLoaded -= OnAssetLoadedShowInspector;
        }

        private IEnumerator WaitUntilVideoPlayerIsReady(System.Action callback)
        {
            // WaitUntil re-checks the condition every frame. A nonzero width and height is taken
            // as the sign that the video is ready.
            yield return new WaitUntil(() => {  return m_VideoPlayer.width != 0 && m_VideoPlayer.height != 0; });
            callback?.Invoke();
        }

        private IEnumerator WaitUntilAudioSourceHasClip(System.Action callback)
        {
            // Completes on the first frame in which the audio source has a clip assigned, then
            // invokes the callback if there is one.
            yield return new WaitUntil(() => { return m_AudioSource.clip != null; });
            callback?.Invoke();
        }
    }
}

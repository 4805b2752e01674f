/*
 * Drives a full-screen loading overlay defined in a UI document. StartLoading shows it, slides the
 * window in by toggling a transition class, resets the label and progress, and starts cycling
 * background images. Callers then update the label and progress, and LoadingFinished stops the
 * cycle, slides the window out and hides the document once the transition is over. Setup, run from
 * Start, caches the named elements and replaces the inspector backgrounds with PNG files loaded
 * asynchronously from a streaming assets folder. The transition class is toggled once in Setup and
 * once per start and finish, so start and finish must alternate.
 */
using WorldBuilder.Core.Processes;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Plugins;

namespace WorldBuilder.UI
{
    public class UILoadingScreenController : MonoBehaviour
    {
        [SerializeField]
        private UIDocument m_Document;

        [SerializeField]
        private ReferenceProvider m_ReferenceProvider;

        [SerializeField]
        private GameObject m_HudBlockerGameObject;

        /// <summary>
        /// Interval in seconds, measured in real time, so the time scale does not affect it.
        /// </summary>
        [SerializeField]
        private float m_BackgroundImageChangeInterval = 5f;

        /// <summary>
        /// Images assigned in the inspector. They are replaced when the folder holds at least one
        /// PNG.
        /// </summary>
        [SerializeField]
        private List<Texture2D> m_LoadingScreenBackgroundImages = new List<Texture2D>();

        private VisualElement m_LoadingScreenWindow;
        private VisualElement m_BackgroundImageElement;
        private Label m_LoadingLabel;
        private VisualElement m_ProgressBar;

        /// <summary>
        /// Non-null while the background cycle runs, which prevents a second cycle from being
        /// started.
        /// </summary>
        private Coroutine m_ChangeBackgroundCoroutine;

        private const string LOADING_SCREEN_WINDOW_NAME = "LoadingWindow";
        private const string BACKGROUND_IMAGE_ELEMENT_NAME = "BackgroundImage";
        private const string LOADING_LABEL_NAME = "LoadingLabel";
        private const string PROGRESS_BAR_NAME = "ProgressBar";

        /// <summary>
        /// Setup must run before any public method is used, because those methods rely on the
        /// element references it caches.
        /// </summary>
        private IEnumerator Start()
        {
            Setup();

            yield return null;
        }

        public void StartLoading()
        {
            m_Document.rootVisualElement.style.display = DisplayStyle.Flex;
            m_LoadingScreenWindow.ToggleInClassList("bottom-side-transition");
            ChangeLoadingLabel("Loading...");
            UpdateProgress(0f);

            // Calling StartLoading again before the load finishes leaves the running cycle alone.
            if (m_ChangeBackgroundCoroutine == null)
            {
                m_ChangeBackgroundCoroutine = StartCoroutine(ChangeBackgroundCoroutine());
            }
        }

        public void ChangeLoadingLabel(string text)
        {
            m_LoadingLabel.text = text;
        }

        public void UpdateProgress(float progress)
        {
            // Out-of-range values are clamped. For example, 1.5 gives a 100% bar width, -0.2 gives
            // 0%, and 0.37 gives 37%.
            progress = Mathf.Clamp01(progress);
            m_ProgressBar.style.width = Length.Percent(progress * 100f);
        }

        public void LoadingFinished()
        {
            if (m_ChangeBackgroundCoroutine != null)
            {
                StopCoroutine(m_ChangeBackgroundCoroutine);
                // The field is reset so that the next StartLoading starts a fresh cycle from index
                // 0.
                m_ChangeBackgroundCoroutine = null;
            }

            StartCoroutine(FinishCoroutine());
        }

        public void LoadingFailed(string failedMessage)
        {
            // Only the popup is shown. The overlay stays visible and the background cycle keeps
            // running.
            m_ReferenceProvider.PopupSystem.ShowErrorPopup(failedMessage);
        }

        private void Setup()
        {
            VisualElement uiRoot = m_Document.rootVisualElement;
            m_LoadingScreenWindow = uiRoot.Q<VisualElement>(LOADING_SCREEN_WINDOW_NAME);
            // This is the first toggle. StartLoading's toggle reverses it to bring the window in.
            m_LoadingScreenWindow.ToggleInClassList("bottom-side-transition");
            m_BackgroundImageElement = uiRoot.Q<VisualElement>(BACKGROUND_IMAGE_ELEMENT_NAME);
            m_LoadingLabel = uiRoot.Q<Label>(LOADING_LABEL_NAME);
            m_ProgressBar = uiRoot.Q<VisualElement>(PROGRESS_BAR_NAME);
            m_Document.rootVisualElement.style.display = DisplayStyle.None;

            string loadingScreenImagesFolder = Path.Combine(Application.streamingAssetsPath, "Loading Screens");
            // The folder is created when it is missing, so the file listing below always has a
            // directory to read.
            if (!Directory.Exists(loadingScreenImagesFolder))
            {
                Directory.CreateDirectory(loadingScreenImagesFolder);
            }

            string[] imagePaths = Directory.GetFiles(loadingScreenImagesFolder, "*.png");
            if (imagePaths != null && imagePaths.Length > 0)
            {
                // The list is cleared before the loads finish. Until the first load completes, the
                // cycle finds no image and leaves the background unchanged.
                m_LoadingScreenBackgroundImages.Clear();
                LoadImages(imagePaths);
            }
        }

        private void LoadImages(string[] paths)
        {
            foreach (string path in paths)
            {
                // Each file loads in its own process. Textures are appended in the order they
                // complete, and failed loads add nothing.
                var loadProcess = new DownloadImageWebRequestProcess("Load Loading Screen Image", path, null);
                loadProcess.onFinished += (status) =>
                {
                    if (status == Daltavio.Processes.Process.ProcessStatus.Completed)
                    {
                        m_LoadingScreenBackgroundImages.Add(loadProcess.ResultTexture);
                    }
                };
                loadProcess.Start();
            }
        }

        private IEnumerator FinishCoroutine()
        {
            m_HudBlockerGameObject.SetActive(false);
            // This toggle reverses the one from StartLoading, starting the slide-out transition.
            m_LoadingScreenWindow.ToggleInClassList("bottom-side-transition");

            // Wait for transition to finish
            yield return new WaitForSeconds(1.5f);

            // The document is hidden only after the 1.5 s wait, so the transition can play out
            // first.
            m_Document.rootVisualElement.style.display = DisplayStyle.None;
        }

        private IEnumerator ChangeBackgroundCoroutine()
        {
            int backgroundIndex = 0;
            while (true)
            {
                if (m_LoadingScreenBackgroundImages.Count > 0)
                {
                    // The index advances before an image is shown, so with three images the order
                    // is 1, 2, 0, 1. The modulo keeps it valid when images are added while the
                    // cycle runs.
                    backgroundIndex = (backgroundIndex + 1) % m_LoadingScreenBackgroundImages.Count;
                    m_BackgroundImageElement.style.backgroundImage = m_LoadingScreenBackgroundImages[backgroundIndex];
                }
                yield return new WaitForSecondsRealtime(m_BackgroundImageChangeInterval);
            }
        }
    }
}

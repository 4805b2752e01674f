/*
 * Shows a progress overlay while registered processes run. Show enables the UI document, applies
 * the custom theme, queues the process and starts a single update coroutine if none is running.
 * The coroutine builds the window, then every frame drops finished processes and shows the average
 * progress of the rest. When the list empties, it disables the document and clears its handle so
 * the next Show starts over.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using Daltavio.Processes;

namespace WorldBuilder.UI
{
    public class UIProgressScreen : MonoBehaviour, IUIProgressScreen
    {
        [SerializeField] private UICustomThemeLoader m_CustomThemeLoader;
        [SerializeField] private UIDocument m_Document;
        [SerializeField] private UIElementFactory m_ElementFactory;
        
        private const string PROGRESS_SCREEN_BACKGROUND_NAME = "ProgressScreenBackground";
        private List<Process> m_Processes = new List<Process>();
        private Coroutine m_UpdateProgressCoroutine;
        private ProgressBar m_ProgressBar;

        private void Start()
        {
            m_Document.enabled = false;
        }

        public void Show(Process process)
        {
            if (process == null) return;
            
            m_Document.enabled = true;
            m_CustomThemeLoader.ApplyCustomTheme(m_Document);
            m_Processes.Add(process);
            // Processes added while the coroutine is running join the list and are counted in the
            // next average.
            if (m_UpdateProgressCoroutine == null)
            {
                m_UpdateProgressCoroutine = StartCoroutine(UpdateProgressCoroutine());
            }
        }

        private void Setup()
        {
            // The window is built into the element named ProgressScreenBackground each time the
            // coroutine starts.
            VisualElement container = m_Document.rootVisualElement.Q<VisualElement>(PROGRESS_SCREEN_BACKGROUND_NAME);
            VisualElement parent = m_ElementFactory.CreateWindow(container, WindowStyles.Regular, "", true);
            parent.style.width = 400;
            m_ElementFactory.CreateLabel(parent, "Hold on", LabelStyles.Heading1, "", "");
            m_ProgressBar = new ProgressBar();
            parent.Add(m_ProgressBar);
            // The bar runs from 0 to 1, the same range used for the value
            // CalcProgressAndRemoveFinished returns when the list is empty.
            m_ProgressBar.lowValue = 0;
            m_ProgressBar.highValue = 1;
        }

        private void Hide()
        {
            m_Document.enabled = false;
        }

        private float CalcProgressAndRemoveFinished()
        {
            float progress = 0;
            // Walking backwards lets RemoveAt drop finished processes without skipping the next
            // entry.
            for (var i = m_Processes.Count - 1; i >= 0; i--)
            {
                if (m_Processes[i].IsFinished())
                {
                    m_Processes.RemoveAt(i);
                    continue;
                }

                progress += m_Processes[i].Progress;
            }

            // Only unfinished processes are averaged. With progress 0.2 and 0.6 plus one finished
            // process, the result is 0.8 / 2 = 0.4. An empty list returns 1, so the bar shows full
            // for the final frame before the loop exits.
            return m_Processes.Count != 0 ? progress /  m_Processes.Count : 1;
        }

        private void UpdateProgressUi(float progress)
        {
            if (m_ProgressBar == null) return;

            m_ProgressBar.value = progress;
        }

        private IEnumerator UpdateProgressCoroutine()
        {
            Setup();

            while (m_Processes.Count > 0)
            {
                var progress = CalcProgressAndRemoveFinished();

                UpdateProgressUi(progress);

                yield return null;
            }

            Hide();
            // Cleared so Show can start a new coroutine for the next batch.
            m_UpdateProgressCoroutine = null;
        }
    }
}

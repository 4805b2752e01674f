/*
 * Waits one frame at a time until the audio component reports IsPlaying. It then clears the
 * inspector window and runs the rebuild callback, so the inspector is redrawn once playback has
 * started.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Core.Components;
using Daltavio.Processes;

namespace CyvaZo.InspectorViews.Helper
{
    internal class RecreateAudioDataInspectorProcess : Process
    {
        #region Private Members

        private VisualElement m_Window;
        private AudioData m_Instance;
        private System.Action m_RecreateInspector;

        #endregion

        #region Constructors

        public RecreateAudioDataInspectorProcess(VisualElement window, AudioData instance, System.Action recreateInspector) : base() 
        {
            m_Window = window;
            m_Instance = instance;
            m_RecreateInspector = recreateInspector;
        }

        #endregion

        #region Process Life Cycle

        protected override IEnumerator ProcessFunc()
        {
            // The do-while always waits at least one end of frame, even if the audio is already
            // playing when the process starts.
            do
            {
                yield return new WaitForEndOfFrame();
            } while (!m_Instance.IsPlaying);

            m_Window.Clear();
            m_RecreateInspector.Invoke();
        }

        #endregion
    }
}

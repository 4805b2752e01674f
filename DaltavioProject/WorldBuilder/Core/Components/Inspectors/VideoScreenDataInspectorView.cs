/*
 * Extends the screen inspector with video-specific entries: the URL, the play-on-start and loop
 * switches, a playing-state signal connector and preview buttons. The base entries are drawn
 * first, and then the instance is treated as VideoScreenData. Turning play-on-start on also starts
 * a RecreateVideoScreenDataInspectorProcess, which is handed a callback that runs this method
 * again. The Play/Pause and Stop buttons drive the instance directly and keep the Play button's
 * label in step with IsPlaying through the m_PlayButton field.
 */
using Newtonsoft.Json;

using CyvaZo.InspectorViews.Helper;

using UnityEngine;
using UnityEngine.UIElements;

using WorldBuilder.AssetManagment;
using WorldBuilder.Plugins;
using WorldBuilder.Plugins.UI;
using WorldBuilder.UI;

using System;
using System.Threading.Tasks;

namespace WorldBuilder.Core.Components.Inspectors
{
    /// <summary>
    /// Inspector view for screen data.
    /// </summary>
    public class VideoScreenDataInspectorView : ScreenDataInspectorView
    {
        #region Properties

        /// <summary>
        /// Gets the type of data component for which the inspector is for.
        /// </summary>
        public override Type TypeOfDataComponent
        {
            get
            {
                return typeof(VideoScreenData);
            }
        }

        #endregion

        #region Variables

        /// <summary>
        /// Set on each build of the controls. The click handlers read this field rather than a
        /// local variable.
        /// </summary>
        private Button m_PlayButton = null;

        private Task m_Task = null;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="VideoScreenDataInspectorView"/> class.
        /// </summary>
        /// <param name="icon">Icon.</param>
        public VideoScreenDataInspectorView(Texture2D icon) : base(icon)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Creates the inspector entries.
        /// </summary>
        /// <param name="window">Window.</param>
        /// <param name="referenceProvider">Reference provider.</param>
        /// <param name="elementFactory">Element factory.</param>
        /// <param name="instance">The <see cref="TComponent"/> instance.</param>
        protected override void CreateInspectorEntries(VisualElement window, IReferenceProvider referenceProvider, IUIElementFactory elementFactory, ScreenData instance)
        {
            // The base screen entries come first, so the video entries appear below them.
            base.CreateInspectorEntries(window, referenceProvider, elementFactory, instance);
            // The instance must really be a VideoScreenData; any other ScreenData throws
            // InvalidCastException here.
            VideoScreenData videoScreenDataInstance = (VideoScreenData)instance;

            // The callback gets the old and the new text, and only the new one is stored.
            elementFactory.CreateInspectorTextField(window, "Video URL", videoScreenDataInstance.VideoUrl, (string x, string y) =>
            {
                videoScreenDataInstance.ChangeVideoUrl(y);
            });

            elementFactory.CreateLabel(window, "Play On Start");
            IUISelection selection1 = elementFactory.CreateInspectorTabSelection(window);
            // Choosing On stores the flag and then starts the process, passing it the window, the
            // instance and a callback that redraws this inspector. Off only stores the flag.
            selection1.Add("On", () => 
            {
                videoScreenDataInstance.ChangePlayOnStart(true);

                RecreateVideoScreenDataInspectorProcess proc = new RecreateVideoScreenDataInspectorProcess(window, videoScreenDataInstance, () => CreateInspectorEntries(window, referenceProvider, elementFactory, instance));
                proc.Start();
            });
            selection1.Add("Off", () => videoScreenDataInstance.ChangePlayOnStart(false));
            // Index 0 is On and index 1 is Off, matching the order of the Add calls.
            selection1.SelectNoNotify(videoScreenDataInstance.PlayOnStart ? 0 : 1);

            elementFactory.CreateLabel(window, "Loop");
            IUISelection selection2 = elementFactory.CreateInspectorTabSelection(window);
            selection2.Add("On", () => videoScreenDataInstance.ChangeIsLooping(true));
            selection2.Add("Off", () => videoScreenDataInstance.ChangeIsLooping(false));
            // Same mapping as above: 0 for looping, 1 for not looping.
            selection2.SelectNoNotify(videoScreenDataInstance.IsLooping ? 0 : 1);

            elementFactory.CreateSpaceVertical(window, 10);

            elementFactory.CreateInspectorSignalConnector(window, videoScreenDataInstance.IsPlayingSignalConnector, "Playing / Not Playing");

            elementFactory.CreateSpaceVertical(window, 10);

            // Video controls
            elementFactory.CreateLabel(window, "Video Preview Controls");

            elementFactory.CreateSpaceVertical(window, 10);

            CreateVideoControlButtons(elementFactory, window, videoScreenDataInstance);
            
            elementFactory.CreateSpaceVertical(window, 5);
        }

        /// <summary>
        /// Adds a container holding Play/Pause and Stop buttons. The first button toggles on the
        /// instance's IsPlaying state at click time, so its label is only a reflection of that
        /// state.
        /// </summary>
        private void CreateVideoControlButtons(IUIElementFactory elementFactory, VisualElement window, VideoScreenData instance)
        {
            VisualElement videoControlsContainer = elementFactory.CreateContainer(window, ContainerStyles.DIV);

            m_PlayButton = elementFactory.CreateButton(videoControlsContainer, "Play");
            m_PlayButton.clicked += () =>
            {
                // If the video is stopped or paused, a click plays it and the label becomes Pause;
                // otherwise the click pauses it and the label returns to Play.
                if (!instance.IsPlaying)
                {
                    instance.Play();
                    m_PlayButton.text = "Pause";
                }
                else
                {
                    instance.Pause();
                    m_PlayButton.text = "Play";
                }
            };

            Button stopButton = elementFactory.CreateButton(videoControlsContainer, "Stop");
            stopButton.clicked += () =>
            {
                // After a stop the next click on the first button must start playback, so its
                // label goes back to Play.
                instance.Stop();
                m_PlayButton.text = "Play";
            };

            // Sets the starting label from the current state, so a panel rebuilt during playback
            // shows Pause instead of Play.
            if (instance.IsPlaying)
            {
                m_PlayButton.text = "Pause";
            }
            else
            {
                m_PlayButton.text = "Play";
            }
        }

        #endregion
    }
}

/*
 * Builds the inspector panel for an AudioData component. It shows an asset dropdown, on/off
 * toggles, sliders, a signal connector and preview playback buttons. Every control writes straight
 * through to the instance's Change or Set methods. Toggling 3D audio clears the window and
 * rebuilds it, so the Doppler and distance sliders appear or vanish. Toggling play-on-start hands
 * the rebuild to a helper process. SetPlayButtonState keeps the play button label in step with
 * playback, and it is called from clicks, asset changes and the instance's stop callback.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UIElements;
using UnityEngine.Windows;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core;
using WorldBuilder.Core.Components;
using WorldBuilder.Plugins;
using WorldBuilder.Plugins.UI;
using WorldBuilder.Signals;
using WorldBuilder.UI;

namespace WorldBuilder.Core.Components.Inspectors
{
    public class AudioDataInspectorView : GenericDataComponentInspectorViewBase<AudioData>
    {
        enum PlayButtonStates
        {
            ShowPlaySymbol,
            ShowPauseSymbol
        };

        public override Type TypeOfDataComponent => typeof(AudioData);

        /// <summary>
        /// Holds the instance while an asset load is pending, so OnAssetLoaded knows which
        /// component to update. It is cleared once the load finishes.
        /// </summary>
        private AudioData m_Instance = null;
        private Button m_PlayButton = null;
        /// <summary>
        /// Records the last state passed to SetPlayButtonState, while the button text is the
        /// visible copy.
        /// </summary>
        private PlayButtonStates m_PlayButtonState = PlayButtonStates.ShowPlaySymbol;

        public AudioDataInspectorView(Texture2D icon) : base(icon)
        {
        }

        protected override void CreateInspectorEntries(VisualElement window, IReferenceProvider referenceProvider, IUIElementFactory elementFactory, AudioData instance)
        {
            // With no window, factory or instance there is nothing to build into, so the method
            // returns without adding controls.
            if (window == null || elementFactory == null || instance == null)
                return;

            CreateAssetSelectionDropdown(elementFactory, window, instance);
            elementFactory.CreateSpaceVertical(window, 10);

            CreateToggleSection(elementFactory, window, "Play on start", instance.PlayOnStart, (value) => {
                instance.ChangePlayOnStart(value);
                // The rebuild callback is handed to the helper, which decides when to run it. This
                // lambda does not clear the window itself.
                var process = new CyvaZo.InspectorViews.Helper.RecreateAudioDataInspectorProcess(window, instance, () => { CreateInspectorEntries(window, referenceProvider, elementFactory, instance); });
                process.Start();
            });

            CreateToggleSection(elementFactory, window, "Loop", instance.IsLooping, (value) => instance.ChangeIsLooping(value));

            CreateToggleSection(elementFactory, window, "3DAudio", instance.Is3DAudio, (value) =>
            {
                instance.ChangeIs3DAudio(value);

                // The window is cleared before rebuilding, or every control would be appended a
                // second time.
                window.Clear();
                CreateInspectorEntries(window, referenceProvider, elementFactory, instance);
            });

            // The Doppler (0 to 5) and max volume distance (0 to 100 m) sliders are only built
            // while 3D audio is on.
            if (instance.Is3DAudio)
            {
                elementFactory.CreateLabel(window, "Doppler", LabelStyles.h5, "", "");
                var dopplerSlider = elementFactory.CreateInspectorSlider(window, 0.0f, 5.0f, true, "", null);
                dopplerSlider.SetValueWithoutNotify(instance.Doppler);
                dopplerSlider.RegisterValueChangedCallback(evt => { instance.ChangeDoppler(evt.newValue); });

                elementFactory.CreateLabel(window, "Max Volume Distance", LabelStyles.h5, "", "");
                var maxVolumeDistanceSlider = elementFactory.CreateInspectorSlider(window, 0.0f, 100.0f, true, "m", null);
                maxVolumeDistanceSlider.SetValueWithoutNotify(instance.MaxVolumeDistance);
                maxVolumeDistanceSlider.RegisterValueChangedCallback(evt => { instance.ChangeMaxVolumeDistance(evt.newValue); });
            }

            elementFactory.CreateLabel(window, "Volume", LabelStyles.h5, "", "");
            var slider = elementFactory.CreateInspectorSlider(window, 0.0f, 100.0f, true, "%", null);
            // Volume is stored from 0 to 1 but shown in percent. A stored 0.75 shows as 75, and
            // moving the slider to 40 stores 0.4.
            slider.SetValueWithoutNotify(instance.Volume * 100.0f);
            slider.RegisterValueChangedCallback(evt => { instance.ChangeVolume(evt.newValue / 100.0f); });

            elementFactory.CreateSpaceVertical(window, 10);

            elementFactory.CreateInspectorSignalConnector(window, instance.IsPlayingSignalConnector, "Playing / Not Playing");

            elementFactory.CreateSpaceVertical(window, 10);

            elementFactory.CreateLabel(window, "Audio Preview Controls", LabelStyles.h5, "", "");

            CreateAudioControlButtons(elementFactory, window, instance);

            elementFactory.CreateSpaceVertical(window, 5);

            
            // When the instance stops on its own, the button label returns to Play.
            instance.RegisterOnStoppedCallback(() => SetPlayButtonState(PlayButtonStates.ShowPlaySymbol));
        }

        private void CreateAudioControlButtons(IUIElementFactory elementFactory, VisualElement window, AudioData instance)
        {
            // to create space between the buttons
            var buttonContainer = elementFactory.CreateContainer(window, ContainerStyles.displayFlex, "", "");

            // m_PlayButton is replaced on every build, and SetPlayButtonState writes to it, so it
            // must exist before any state change.
            m_PlayButton = elementFactory.CreateButton(buttonContainer, "Play", ButtonStyles.inspector, "", "", null, null, "");
            m_PlayButton.clicked += () =>
            {
                // One button toggles between play and pause based on the instance's current
                // playing flag.
                if(!instance.IsPlaying)
                {
                    instance.Play();
                    SetPlayButtonState(PlayButtonStates.ShowPauseSymbol);
                }
                else
                {
                    instance.Pause();
                    SetPlayButtonState(PlayButtonStates.ShowPlaySymbol);
                }
            };

            var stopButton = elementFactory.CreateButton(buttonContainer, "Stop", ButtonStyles.inspector, "", "", null, null, "");
            stopButton.clicked += () => 
            { 
                instance.Stop();
                SetPlayButtonState(PlayButtonStates.ShowPlaySymbol);
            };

            // The first label matches current playback, so reopening the inspector during playback
            // shows Pause.
            if (instance.IsPlaying)
                SetPlayButtonState(PlayButtonStates.ShowPauseSymbol);
            else
                SetPlayButtonState(PlayButtonStates.ShowPlaySymbol);
        }

        private void CreateAssetSelectionDropdown(IUIElementFactory elementFactory, VisualElement window, AudioData instance)
        {
            // Guid.Parse throws a FormatException if AssetGuid is not a valid Guid string.
            elementFactory.CreateInspectorAssetSelectionDropdownField(window, AssetTypes.Audio, "Audio Asset", Guid.Parse(instance.AssetGuid), (asset) => {
                // An already loaded asset is applied at once. Otherwise the instance is stored and
                // the assignment waits for OnAssetLoaded.
                if (asset.IsLoaded)
                {
                    instance.SetAsset(asset.MetaData.Id);
                    SetPlayButtonState(PlayButtonStates.ShowPlaySymbol);
                }
                else
                {
                    m_Instance = instance;
                    asset.OnAssetLoaded += OnAssetLoaded;
                    asset.Load();
                }
            }, false, "");
        }

        /// <summary>
        /// Builds the play-on-start, loop and volume controls like CreateInspectorEntries does, but
        /// without rebuilding the window on toggle.
        /// </summary>
        private void CreateOtherSettings(IUIElementFactory elementFactory, VisualElement window, AudioData instance)
        { 
            CreateToggleSection(elementFactory, window, "Play on start", instance.PlayOnStart, (value) => instance.ChangePlayOnStart(value));

            CreateToggleSection(elementFactory, window, "Loop", instance.IsLooping, (value) => instance.ChangeIsLooping(value));

            elementFactory.CreateLabel(window, "Volume", LabelStyles.h5, "", "");

            var slider = elementFactory.CreateInspectorSlider(window, 0.0f, 100.0f, true, "%", null);
            slider.SetValueWithoutNotify(instance.Volume * 100.0f);
            slider.RegisterValueChangedCallback(evt => { instance.ChangeVolume(evt.newValue / 100.0f); });
        }

        private void OnAssetLoaded(Asset asset)
        {
            m_Instance?.SetAsset(asset.MetaData.Id);
            m_Instance = null;
            // Unsubscribing means later loads of the same asset do not run this handler again.
            asset.OnAssetLoaded -= OnAssetLoaded;

            SetPlayButtonState(PlayButtonStates.ShowPlaySymbol);
        }

        private void CreateToggleSection(IUIElementFactory elementFactory, VisualElement parent, string label, bool isOn, Action<bool> onValueChanged)
        {
            elementFactory.CreateLabel(parent, label, LabelStyles.h5, "", "");

            var tabSelect = elementFactory.CreateInspectorTabSelection(parent, false, "", null);
            // Tab 0 is "on" and tab 1 is "off", which is why the initial selection maps true to 0.
            tabSelect.Add("on", () => { onValueChanged?.Invoke(true); }, null, false);
            tabSelect.Add("off", () => { onValueChanged?.Invoke(false); }, null, false);
            // Selecting without notifying shows the current value without calling onValueChanged
            // and writing it back.
            tabSelect.SelectNoNotify(isOn ? 0 : 1);
        }

        private void SetPlayButtonState(PlayButtonStates state)
        {
            if(state == PlayButtonStates.ShowPlaySymbol)
                m_PlayButton.text = "Play";
            else if (state == PlayButtonStates.ShowPauseSymbol)
                m_PlayButton.text = "Pause";

            m_PlayButtonState = state;
        }
}
}

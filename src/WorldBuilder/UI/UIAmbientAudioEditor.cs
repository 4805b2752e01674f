/*
 * Toggles a window in the location view that edits the loaded location's ambient audio. Show
 * rebuilds the window each time from the current location data and asset database. Its dropdown
 * and slider write straight into that data through Apply, which then passes the data to an
 * AmbientAudioComponent in the scene if one exists. Hide only hides the window; the next Show
 * removes it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core;
using WorldBuilder.Plugins;

namespace WorldBuilder.UI
{
    /// <summary>The ambient audio of the loaded location (location-view toolbar): an audio asset and its volume, kept in the
    /// location data and played by the scene's ambient audio.</summary>
    public class UIAmbientAudioEditor : MonoBehaviour
    {
        [SerializeField] private UIDocument m_Document;
        [SerializeField] private ReferenceProvider m_ReferenceProvider;

        private const string PARENT_NAME = "LocationViewWorkSpace";
        private const string NO_AUDIO = "None";

        private VisualElement m_Window;
        private bool m_IsShowing;

        public void ToggleVisibility()
        {
            if (m_IsShowing)
                Hide();
            else
                Show();
        }

        public void Hide()
        {
            if (m_Window == null)
                return;

            m_Window.style.display = DisplayStyle.None;
            m_IsShowing = false;
        }

        private void Show()
        {
            // Without a loaded location with data, or without the target area, Show returns early
            // and m_IsShowing stays false, so the next toggle tries again.
            if (!(m_ReferenceProvider.LoadedLocation is Location location) || location.LocationData == null)
                return;

            VisualElement targetArea = m_Document.rootVisualElement.Q(PARENT_NAME);
            if (targetArea == null)
                return;

            if (m_Window != null)
                m_Window.RemoveFromHierarchy();

            AmbientAudioData audioData = location.LocationData.AmbientAudioData;
            List<Asset> audioAssets = m_ReferenceProvider.AssetDatabase.Search(new List<AssetTypes> { AssetTypes.Audio });
            List<string> choices = new List<string> { NO_AUDIO };
            choices.AddRange(audioAssets.ConvertAll(x => x.MetaData.Name));
            // Choice 0 is NO_AUDIO, so asset index i is choice i + 1: a match at 2 selects choice
            // 3, and no match (-1) selects 0.
            int selected = audioAssets.FindIndex(x => x.MetaData.Id.ToString() == audioData.AssetGuidString) + 1;

            var factory = m_ReferenceProvider.ElementFactory;
            m_Window = factory.CreateWindow(targetArea, WindowStyles.Help, "AmbientAudioEditor", false);
            var header = factory.CreateContainer(m_Window);
            factory.CreateLabel(header, "Ambient Audio");
            var closeButton = factory.CreateButton(header, "", ButtonStyles.Close, "", "", m_ReferenceProvider.IconProvider.GetIconByName("Close2"));
            closeButton.clicked += Hide;

            DropdownField audio = factory.CreateDropdownField(m_Window, "Audio", choices, selected);
            audio.RegisterValueChangedCallback(evt =>
            {
                // Undoes the +1: NO_AUDIO gives -1 and stores Guid.Empty; with duplicate names,
                // IndexOf returns the first match.
                int index = choices.IndexOf(evt.newValue) - 1;
                Apply(location, data => data.AssetGuidString = index < 0 ? Guid.Empty.ToString() : audioAssets[index].MetaData.Id.ToString());
            });

            Slider volume = factory.CreateSlider(m_Window, "Volume", 0f, 1f, true);
            // The value is set before the callback is registered, so filling in the stored volume
            // doesn't call Apply.
            volume.value = audioData.Volume;
            volume.RegisterValueChangedCallback(evt => Apply(location, data => data.Volume = evt.newValue));

            m_Window.style.display = DisplayStyle.Flex;
            m_IsShowing = true;
        }

        private void Apply(Location location, Action<AmbientAudioData> change)
        {
            change(location.LocationData.AmbientAudioData);
            // The location data is changed even when no AmbientAudioComponent is found.
            FindAnyObjectByType<AmbientAudioComponent>()?.ApplyLocationAmbientAudioData(location.LocationData.AmbientAudioData);
        }
    }
}

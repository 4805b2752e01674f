/*
 * A small sun settings window inside the location view work space. ToggleVisibility switches
 * between Show and Hide according to a flag. Show needs a loaded Location with location data and
 * the work space element, and rebuilds the window from the current SunData each time. Each control
 * writes into that SunData through Apply, which then hands it to the scene's SunComponent if there
 * is one. Hide only hides the window; it stays in the tree until the next Show replaces it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Core;
using WorldBuilder.Plugins;

namespace WorldBuilder.UI
{
    /// <summary>The sun settings of the loaded location (location-view toolbar): the sun's height and direction, colour
    /// and intensity, kept in the location data and applied to the scene's sun.</summary>
    public class UISunDataEditor : MonoBehaviour
    {
        [SerializeField] private UIDocument m_Document;
        [SerializeField] private ReferenceProvider m_ReferenceProvider;

        private const string PARENT_NAME = "LocationViewWorkSpace";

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
            // With no location or no data, Show returns and the flag stays false, so the next
            // toggle tries again.
            if (!(m_ReferenceProvider.LoadedLocation is Location location) || location.LocationData == null)
                return;

            VisualElement targetArea = m_Document.rootVisualElement.Q(PARENT_NAME);
            if (targetArea == null)
                return;

            // The old window is removed so that repeated Show calls do not stack windows.
            if (m_Window != null)
                m_Window.RemoveFromHierarchy();

            SunData sunData = location.LocationData.SunData;
            var factory = m_ReferenceProvider.ElementFactory;
            m_Window = factory.CreateWindow(targetArea, WindowStyles.Help, "SunDataEditor", false);
            var header = factory.CreateContainer(m_Window);
            factory.CreateLabel(header, "Sun");
            var closeButton = factory.CreateButton(header, "", ButtonStyles.Close, "", "", m_ReferenceProvider.IconProvider.GetIconByName("Close2"));
            // The close button reuses Hide, which keeps the visibility flag in step with the
            // window.
            closeButton.clicked += Hide;

            Slider height = factory.CreateSlider(m_Window, "Height", 0f, 90f, true, SliderStyles.DEFAULT, "°");
            // Initial values are set before the callbacks are registered, so filling the window
            // does not trigger Apply; height is Rotation.x in 0..90 degrees, direction Rotation.y
            // in -180..180.
            height.value = sunData.Rotation.x;
            height.RegisterValueChangedCallback(evt => Apply(location, data => data.Rotation.x = evt.newValue));

            Slider direction = factory.CreateSlider(m_Window, "Direction", -180f, 180f, true, SliderStyles.DEFAULT, "°");
            direction.value = sunData.Rotation.y;
            direction.RegisterValueChangedCallback(evt => Apply(location, data => data.Rotation.y = evt.newValue));

            Slider intensity = factory.CreateSlider(m_Window, "Intensity", 0f, 2f, true);
            intensity.value = sunData.Intensity;
            intensity.RegisterValueChangedCallback(evt => Apply(location, data => data.Intensity = evt.newValue));

            // The colour field's callback runs on every colour change, so each picker change is
            // applied at once.
            factory.CreateColorField(m_Window, sunData.Color, color => Apply(location, data => data.Color = color), "Color");

            m_Window.style.display = DisplayStyle.Flex;
            m_IsShowing = true;
        }

        private void Apply(Location location, System.Action<SunData> change)
        {
            // The change is made to the SunData of the location captured when the window was
            // built.
            change(location.LocationData.SunData);
            // The SunComponent is searched for on each change; with none in the scene, only the
            // location data changes.
            FindAnyObjectByType<SunComponent>()?.ApplyLocationSunData(location.LocationData.SunData);
        }
    }
}

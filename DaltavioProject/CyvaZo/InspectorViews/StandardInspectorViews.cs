/*
 * Registers an inspector view for each standard data component with the host's inspector
 * controller during plugin setup, each paired with an icon looked up by name. CreateSetupProcess
 * runs the base setup first and then CreateStandardInspectorViews, which calls the generic
 * RegisterInspectorView once per view type. RegisterInspectorView fetches the icon from the icon
 * provider, builds the view by reflection with that icon as its only constructor argument, and
 * hands the view to the inspector controller.
 */
using CyvaZo.InspectorViews.Views;
using System;
using UnityEngine;
using WorldBuilder.Core.Components.Inspectors;
using WorldBuilder.Plugins;
using static WorldBuilder.Plugins.PluginBase;

namespace CyvaZo.InspectorViews
{
    public class StandardInspectorViews : PluginBase
    {
        #region Base Members
        public override PluginFeatureFlags Features => PluginFeatureFlags.CustomDataComponentInspectorView;
        #endregion

        #region Base Functions
        public override void CreateSetupProcess()
        {
            base.CreateSetupProcess();
            CreateStandardInspectorViews();
        }
        #endregion

        #region Private Functions
        private void CreateStandardInspectorViews()
        {
            // Each string is an icon name for the icon provider, not a component name.
            RegisterInspectorView<ObjectIdentifierDataInspectorView>("Tag");
            RegisterInspectorView<VisibilityDataInspectorView>("Visible");
            RegisterInspectorView<TransformDataInspectorView>("CoordinateSystem");
            RegisterInspectorView<LightDataInspectorView>("Light");
            RegisterInspectorView<VisualObjectDataInspectorView>("VisualObject");
            RegisterInspectorView<VideoScreenDataInspectorView>("Video");
            RegisterInspectorView<ImageScreenDataInspectorView>("Image");
            RegisterInspectorView<ImageCollectionScreenDataInspectorView>("ImageCollection");
            RegisterInspectorView<TextObjectDataInspectorView>("Text");
            RegisterInspectorView<AudioDataInspectorView>("Audio");
            RegisterInspectorView<TriggerZoneDataInspectorView>("TriggerZone");
            RegisterInspectorView<SnapFieldDataInspectorView>("SnapField");
            RegisterInspectorView<ButtonDataInspectorView>("Button");
            RegisterInspectorView<SliderDataInspectorView>("Slider");
            RegisterInspectorView<KnobDataInspectorView>("Knob");
        }

        /// <summary>
        /// The where clause cannot require a constructor taking one Texture2D, so a view type
        /// without one makes Activator.CreateInstance throw MissingMethodException here at runtime.
        /// </summary>
        private void RegisterInspectorView<T>(string iconName) where T : DataComponentInspectorViewBase
        {
            Texture2D icon = ReferenceProvider.IconProvider.GetIconByName(iconName);
            T view = (T) Activator.CreateInstance(typeof(T), new object[] { icon }); 
            ReferenceProvider.InspectorController.RegisterInspectorView(view);
        }
        #endregion
    }
}

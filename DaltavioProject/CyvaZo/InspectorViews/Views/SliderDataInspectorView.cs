/*
 * Builds the inspector panel for a SliderData component, binding each field to a change method on
 * that component. CreateInspectorEntries clears and refills the window with a type tab, a 0 to 1
 * value slider created with the component's value signal connector, min and max position fields,
 * an Asset or Object picker depending on SliderType, and model position, rotation and scale
 * fields. Switching the tab changes the type and rebuilds the panel. Model assets that are not yet
 * loaded are held in m_PendingModelSliders and applied by OnModelAssetLoaded once their load event
 * fires.
 */
using WorldBuilder.Core.Components.Inspectors;
using WorldBuilder.Plugins.UIManagement;
using UnityEngine.UIElements;
using WorldBuilder.UI;
using WorldBuilder.AssetManagment;
using UnityEngine;
using System;
using System.Collections.Generic;
using WorldBuilder.Core.Components;

namespace CyvaZo.InspectorViews.Views
{
    public class SliderDataInspectorView : GenericDataComponentInspectorViewBase<SliderData>
    {
        SliderData m_SliderData;
        IUIAssetSelectionDropdownField m_AssetSelectionModel = null;
        /// <summary>
        /// Sliders waiting on their chosen model asset, keyed by asset. Selecting the same unloaded
        /// asset again replaces the waiting slider.
        /// </summary>
        readonly Dictionary<Asset, SliderData> m_PendingModelSliders = new Dictionary<Asset, SliderData>();

        public SliderDataInspectorView(Texture2D icon) : base(icon)
        {

        }

        protected override void CreateInspectorEntries(VisualElement window, WorldBuilder.Plugins.IReferenceProvider referenceProvider, WorldBuilder.Plugins.UI.IUIElementFactory elementFactory, SliderData instance)
        {
            if (window == null || elementFactory == null || instance == null) return;

            m_SliderData = instance;

            window.Clear();

            Action<SliderData.SliderTypes> changeSliderType = (SliderData.SliderTypes snapFieldType) =>
            {
                instance.ChangeSliderType(snapFieldType);
                // Recursing with the same arguments rebuilds the panel so the picker matching the
                // new type appears.
                CreateInspectorEntries(window, referenceProvider, elementFactory, instance);
            };

            IUISelection sliderTypeSelection = elementFactory.CreateInspectorTabSelection(window, false, "");
            sliderTypeSelection.Add("Asset", () => changeSliderType(SliderData.SliderTypes.Asset));
            sliderTypeSelection.Add("Object", () => changeSliderType(SliderData.SliderTypes.Object));
            // Selecting without notifying keeps the initial tab state from calling
            // changeSliderType and starting another rebuild.
            sliderTypeSelection.SelectNoNotify((int)instance.SliderType);

            elementFactory.CreateLabel(window, "Value", LabelStyles.Bold);
            Slider valueSlider = elementFactory.CreateInspectorSlider(window, 0, 1, true, "", instance.ValueSignalConnector);
            valueSlider.RegisterValueChangedCallback((ChangeEvent<float> evt) =>
            {
                instance.ChangeValue(evt.newValue);
            });
            // The slider starts at the component's stored value. User drags reach ChangeValue
            // through the callback above.
            valueSlider.value = m_SliderData.Value;

            elementFactory.CreateInspectorFloatField(window, "Min Position", m_SliderData.MinPosition, (float oldValue, float newValue) => m_SliderData.ChangeMinPosition(newValue));
            elementFactory.CreateInspectorFloatField(window, "Max Position", m_SliderData.MaxPosition, (float oldValue, float newValue) => m_SliderData.ChangeMaxPosition(newValue));

            Guid sliderModelAssetGuid = Guid.Empty;
            // Guid.Parse throws FormatException on a non-empty string that is not a GUID, while an
            // empty string leaves Guid.Empty.
            if (!string.IsNullOrEmpty(instance.ModelAssetGuid))
                sliderModelAssetGuid = Guid.Parse(instance.ModelAssetGuid);

            if (instance.SliderType == SliderData.SliderTypes.Asset)
            {
                m_AssetSelectionModel = elementFactory.CreateInspectorAssetSelectionDropdownField(
                  window,
                  AssetTypes.KnobMesh,
                  "Slider Model",
                  sliderModelAssetGuid,
                  (Asset asset) => SetAsset(asset, AssetTypes.KnobMesh, instance),
                  true,
                  "Default Model");
            }

            if (instance.SliderType == SliderData.SliderTypes.Object)
            {
                // TryParse keeps a malformed or missing target from throwing and falls back to
                // Guid.Empty.
                if (!System.Guid.TryParse(instance.ObjectGuid, out Guid currentTarget))
                    currentTarget = Guid.Empty;

                elementFactory.CreateInspectorObjectSelectionDropdownField(
                    window,
                    "Object",
                    currentTarget,
                    typeof(VisualObjectData),
                    (ObjectIdentifierData obj) => instance.ChangeObjectGuid(obj != null ? obj.Guid : Guid.Empty),
                    true,
                    "None",
                    true);
            }

            elementFactory.CreateInspectorVector3Field(window, "Model Position", m_SliderData.ModelPosition, (Vector3 oldValue, Vector3 newValue) => m_SliderData.ChangeModelPosition(newValue), "m");
            elementFactory.CreateInspectorVector3Field(window, "Model Rotation", m_SliderData.ModelRotation, (Vector3 oldValue, Vector3 newValue) => m_SliderData.ChangeModelRotation(newValue), "°");
            elementFactory.CreateInspectorVector3Field(window, "Model Scale", m_SliderData.ModelScale, (Vector3 oldValue, Vector3 newValue) => m_SliderData.ChangeModelScale(newValue));
        }

        /// <summary>
        /// Clears the model on null and applies a loaded asset's id immediately. Otherwise it
        /// records the slider, subscribes to the load event and starts loading, in that order so
        /// the entry is ready if the event fires during Load.
        /// </summary>
        private void SetAsset(Asset asset, AssetTypes assetType, SliderData instance)
        {
            if (asset == null)
            {
                instance.SetAssetModel(Guid.Empty);
                return;
            }

            if (asset.IsLoaded)
            {
                instance.SetAssetModel(asset.MetaData.Id);
                return;
            }

            m_PendingModelSliders[asset] = instance;
            asset.OnAssetLoaded += OnModelAssetLoaded;
            asset.Load();
        }

        /// <summary>
        /// Applies the id only to a slider still pending for this asset, then detaches itself from
        /// this asset in every case.
        /// </summary>
        private void OnModelAssetLoaded(Asset asset)
        {
            if (m_PendingModelSliders.TryGetValue(asset, out SliderData slider))
            {
                slider.SetAssetModel(asset.MetaData.Id);
                m_PendingModelSliders.Remove(asset);
            }
            asset.OnAssetLoaded -= OnModelAssetLoaded;
        }
    }
}

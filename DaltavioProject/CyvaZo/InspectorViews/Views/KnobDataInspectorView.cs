/*
 * Builds the inspector panel for a KnobData component and writes each edit straight back to it.
 * CreateInspectorEntries clears the window and lays out a type tab, a 0 to 1 value slider, angle
 * fields, a picker for the current type and model transform fields. Picking a type rebuilds the
 * whole panel. A chosen model asset is applied at once if it is loaded; otherwise the knob waits
 * in m_PendingModelKnobs until the asset's load event reaches OnModelAssetLoaded.
 */
using WorldBuilder.Core.Components.Inspectors;
using WorldBuilder.Plugins.UIManagement;
using UnityEngine.UIElements;
using CyvaZo.Components;
using WorldBuilder.UI;
using WorldBuilder.AssetManagment;
using UnityEngine;
using System;
using System.Collections.Generic;
using WorldBuilder.Core.Components;

namespace CyvaZo.InspectorViews.Views
{
    public class KnobDataInspectorView : GenericDataComponentInspectorViewBase<KnobData>
    {
        KnobData m_KnobData;
        IUIAssetSelectionDropdownField m_AssetSelectionModel = null;
        readonly Dictionary<Asset, KnobData> m_PendingModelKnobs = new Dictionary<Asset, KnobData>();

        public KnobDataInspectorView(Texture2D icon) : base(icon)
        {

        }

        protected override void CreateInspectorEntries(VisualElement window, WorldBuilder.Plugins.IReferenceProvider referenceProvider, WorldBuilder.Plugins.UI.IUIElementFactory elementFactory, KnobData instance)
        {
            if (window == null || elementFactory == null || instance == null) return;

            m_KnobData = instance;

            // Clearing first lets the type switch below re-run this method on the same window
            // without stacking duplicate fields.
            window.Clear();

            Action<KnobData.KnobTypes> changeKnobType = (KnobData.KnobTypes snapFieldType) =>
            {
                instance.ChangeKnobType(snapFieldType);
                // The rebuild swaps the Asset picker for the Object picker or back, since each is
                // only created for its matching type.
                CreateInspectorEntries(window, referenceProvider, elementFactory, instance);
            };

            IUISelection knobTypeSelection = elementFactory.CreateInspectorTabSelection(window, false, "");
            knobTypeSelection.Add("Asset", () => changeKnobType(KnobData.KnobTypes.Asset));
            knobTypeSelection.Add("Object", () => changeKnobType(KnobData.KnobTypes.Object));
            // Marks the current type's tab by its integer value without notifying, so opening the
            // panel does not call changeKnobType and rebuild again.
            knobTypeSelection.SelectNoNotify((int)instance.KnobType);

            elementFactory.CreateLabel(window, "Value", LabelStyles.Bold);
            Slider valueSlider = elementFactory.CreateInspectorSlider(window, 0, 1, true, "", instance.ValueSignalConnector);
            valueSlider.RegisterValueChangedCallback((ChangeEvent<float> evt) =>
            {
                instance.ChangeValue(evt.newValue);
            });
            valueSlider.value = m_KnobData.Value;

            elementFactory.CreateInspectorFloatField(window, "Min Angle", m_KnobData.MinAngle, (float oldValue, float newValue) => m_KnobData.ChangeMinAngle(newValue), "");
            elementFactory.CreateInspectorFloatField(window, "Max Angle", m_KnobData.MaxAngle, (float oldValue, float newValue) => m_KnobData.ChangeMaxAngle(newValue), "");
            elementFactory.CreateInspectorFloatField(window, "Angle Increment", m_KnobData.AngleIncrement, (float oldValue, float newValue) => m_KnobData.ChangeAngleIncrement(newValue), "");

            Guid knobModelAssetGuid = Guid.Empty;
            // An empty string means no model and keeps Guid.Empty. A non-empty string that is not
            // a GUID makes Guid.Parse throw FormatException, unlike the TryParse used for the
            // object target.
            if (!string.IsNullOrEmpty(instance.ModelAssetGuid))
                knobModelAssetGuid = Guid.Parse(instance.ModelAssetGuid);

            if (instance.KnobType == KnobData.KnobTypes.Asset)
            {
                m_AssetSelectionModel = elementFactory.CreateInspectorAssetSelectionDropdownField(
                  window,
                  AssetTypes.KnobMesh,
                  "Knob Model",
                  knobModelAssetGuid,
                  (Asset asset) => SetAsset(asset, AssetTypes.KnobMesh, instance),
                  true,
                  "Default Model");
            }

            if (instance.KnobType == KnobData.KnobTypes.Object)
            {
                // A missing or malformed object GUID falls back to Guid.Empty. Clearing the
                // dropdown passes null, which is also stored as Guid.Empty.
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

            elementFactory.CreateInspectorVector3Field(window, "Model Position", m_KnobData.ModelPosition, (Vector3 oldValue, Vector3 newValue) => m_KnobData.ChangeModelPosition(newValue), "m");
            elementFactory.CreateInspectorVector3Field(window, "Model Rotation", m_KnobData.ModelRotation, (Vector3 oldValue, Vector3 newValue) => m_KnobData.ChangeModelRotation(newValue), "°");
            elementFactory.CreateInspectorVector3Field(window, "Model Scale", m_KnobData.ModelScale, (Vector3 oldValue, Vector3 newValue) => m_KnobData.ChangeModelScale(newValue));
        }

        /// <summary>
        /// Null clears the model to Guid.Empty, and a loaded asset sets its id now. An unloaded one
        /// is parked in m_PendingModelKnobs before the handler is attached and Load is called, so
        /// the entry exists even if loading finishes inside Load.
        /// </summary>
        private void SetAsset(Asset asset, AssetTypes assetType, KnobData instance)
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

            m_PendingModelKnobs[asset] = instance;
            asset.OnAssetLoaded += OnModelAssetLoaded;
            asset.Load();
        }

        /// <summary>
        /// Sets the waiting knob's model id and drops its entry, then unsubscribes from this asset
        /// whether or not an entry was found, so the handler does not run on later loads.
        /// </summary>
        private void OnModelAssetLoaded(Asset asset)
        {
            if (m_PendingModelKnobs.TryGetValue(asset, out KnobData knob))
            {
                knob.SetAssetModel(asset.MetaData.Id);
                m_PendingModelKnobs.Remove(asset);
            }
            asset.OnAssetLoaded -= OnModelAssetLoaded;
        }
    }
}

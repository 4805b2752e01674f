/*
 * Builds eight built-in assets (empty object, light, text object, trigger zone, snap field,
 * button, slider and knob) from GUIDs, names and descriptions set in the inspector. All eight
 * share one creator name, icon, URL and license. Setup must be called before the read-only
 * properties are read, because each property returns null until Setup has assigned its asset. Each
 * asset is built the same way: metadata is filled first, then its origin, and then the metadata is
 * wrapped in an Asset.
 */
using System;
using Ookii.Dialogs;
using UnityEngine;
using WorldBuilder.Plugins;
using Scripts.DLLLoading;
using WorldBuilder.Core.Components;

namespace WorldBuilder.AssetManagment
{
    public class SpecialAssetsProvider : MonoBehaviour
    {
        /// <summary>
        /// The icon is shared by every built-in asset's origin, along with the creator name, URL
        /// and license below.
        /// </summary>
        [SerializeField]
        private Texture2D m_CreatorIcon;

        #region Empty object
        /// <summary>
        /// The creator fields are passed unchanged to the origin of all eight assets built in
        /// Setup, so empty strings stay empty there too.
        /// </summary>
        [Header("Creator")]
        [SerializeField]
        private string m_CreateorName = "";

        [SerializeField]
        private string m_CreateorUrl = "";

        [SerializeField]
        private string m_License = "";

        /// <summary>
        /// Guid.NewGuid only supplies a value when the component has no serialized value yet. Once
        /// the value is saved with the scene or prefab, Setup parses the stored string, so the
        /// asset keeps the same identity across runs. Setup uses new Guid to parse it, which throws
        /// on text that is not a GUID.
        /// </summary>
        [Header("Empty object")]
        [SerializeField]
        private string m_EmptyObjectGuid = Guid.NewGuid().ToString();

        [SerializeField]
        private string m_EmptyObjectName;

        [SerializeField]
        private string m_EmptyObjectDescription;

        /// <summary>
        /// Assigned only by Setup and null before then, like every asset field in this class.
        /// </summary>
        private Asset m_EmptyObject;

        public Asset EmptyObject { get { return m_EmptyObject; } }
        #endregion

        #region Light
        /// <summary>
        /// This section follows the same GUID, name and description pattern as the empty object,
        /// here for the light asset.
        /// </summary>
        [Header("Light")]
        [SerializeField]
        private string m_LightGuid = Guid.NewGuid().ToString();

        [SerializeField]
        private string m_LightName;

        [SerializeField]
        private string m_LightDescription;

        private Asset m_Light;

        public Asset Light { get { return m_Light; } }
        #endregion

        #region TextObject
        [Header("TextObject")]
        [SerializeField]
        private string m_TextObjectGuid = Guid.NewGuid().ToString();

        [SerializeField]
        private string m_TextObjectName;

        [SerializeField]
        private string m_TextObjectDescription;

        private Asset m_TextObject;

        public Asset TextObject { get { return m_TextObject; } }
        #endregion

        #region TriggerZone
        [Header("TriggerZone")]
        [SerializeField]
        private string m_TriggerZoneGuid = Guid.NewGuid().ToString();

        [SerializeField]
        private string m_TriggerZoneName;

        [SerializeField]
        private string m_TriggerZoneDescription;

        private Asset m_TriggerZone;

        public Asset TriggerZone { get { return m_TriggerZone; } }
        #endregion

        #region SnapField
        [Header("SnapField")]
        [SerializeField]
        private string m_SnapFieldGuid = Guid.NewGuid().ToString();

        [SerializeField]
        private string m_SnapFieldName;

        [SerializeField]
        private string m_SnapFieldDescription;

        private Asset m_SnapField;

        public Asset SnapField { get { return m_SnapField; } }
        #endregion

        #region Button
        [Header("Button")]
        [SerializeField]
        private string m_ButtonGuid = Guid.NewGuid().ToString();

        [SerializeField]
        private string m_ButtonName;

        [SerializeField]
        private string m_ButtonDescription;

        private Asset m_Button;

        public Asset Button { get { return m_Button; } }
        #endregion

        #region Slider
        [Header("Slider")]
        [SerializeField]
        private string m_SliderGuid = Guid.NewGuid().ToString();

        [SerializeField]
        private string m_SliderName;

        [SerializeField]
        private string m_SliderDescription;

        private Asset m_Slider;

        public Asset Slider { get { return m_Slider; } }
        #endregion
        #region Knob
        [Header("Knob")]
        [SerializeField]
        private string m_KnobGuid = Guid.NewGuid().ToString();

        [SerializeField]
        private string m_KnobName;

        [SerializeField]
        private string m_KnobDescription;

        private Asset m_Knob;


        public Asset Knob { get { return m_Knob; } }
        #endregion

        /// <summary>
        /// For each asset, Setup sets the GUID, type, name and description on new metadata. It then
        /// fills the metadata's origin as a local source with the shared creator data, passing null
        /// for two of its arguments. Finally it wraps the metadata in a new Asset, passing null as
        /// the second argument. Calling Setup again replaces every asset with a new instance built
        /// from the current field values. If a GUID string fails to parse, the exception stops
        /// Setup, so the assets built before it are new and the ones after it keep their previous
        /// values.
        /// </summary>
        public void Setup()
        {
            //Empty object
            AssetMetaData emptyAssetMetaData = new AssetMetaData();
            emptyAssetMetaData.ChangeValues(new Guid(m_EmptyObjectGuid), AssetTypes.EmptyObject, m_EmptyObjectName, m_EmptyObjectDescription);
            emptyAssetMetaData.Origin.ChangeValues(AssetSourceTypes.Local, m_CreateorName, m_CreatorIcon, m_CreateorUrl, null, null, m_License);
            m_EmptyObject = new Asset(emptyAssetMetaData, null);

            //Light
            AssetMetaData lightAssetMetaData = new AssetMetaData();
            lightAssetMetaData.ChangeValues(new Guid(m_LightGuid), AssetTypes.Light, m_LightName, m_LightDescription);
            lightAssetMetaData.Origin.ChangeValues(AssetSourceTypes.Local, m_CreateorName, m_CreatorIcon, m_CreateorUrl, null, null, m_License);
            m_Light = new Asset(lightAssetMetaData, null);

            //TextObject
            AssetMetaData textObjectAssetMetaData = new AssetMetaData();
            textObjectAssetMetaData.ChangeValues(new Guid(m_TextObjectGuid), AssetTypes.TextObject, m_TextObjectName, m_TextObjectDescription);
            textObjectAssetMetaData.Origin.ChangeValues(AssetSourceTypes.Local, m_CreateorName, m_CreatorIcon, m_CreateorUrl, null, null, m_License);
            m_TextObject = new Asset(textObjectAssetMetaData, null);

            //TriggerZone
            AssetMetaData triggerZoneAssetMetaData = new AssetMetaData();
            triggerZoneAssetMetaData.ChangeValues(new Guid(m_TriggerZoneGuid), AssetTypes.TriggerZone, m_TriggerZoneName, m_TriggerZoneDescription);
            triggerZoneAssetMetaData.Origin.ChangeValues(AssetSourceTypes.Local, m_CreateorName, m_CreatorIcon, m_CreateorUrl, null, null, m_License);
            m_TriggerZone = new Asset(triggerZoneAssetMetaData, null);

            //SnapField
            AssetMetaData snapFieldAssetMetaData = new AssetMetaData();
            snapFieldAssetMetaData.ChangeValues(new Guid(m_SnapFieldGuid), AssetTypes.SnapField, m_SnapFieldName, m_SnapFieldDescription);
            snapFieldAssetMetaData.Origin.ChangeValues(AssetSourceTypes.Local, m_CreateorName, m_CreatorIcon, m_CreateorUrl, null, null, m_License);
            m_SnapField = new Asset(snapFieldAssetMetaData, null);

            //Button
            AssetMetaData buttonAssetMetaData = new AssetMetaData();
            buttonAssetMetaData.ChangeValues(new Guid(m_ButtonGuid), AssetTypes.Button, m_ButtonName, m_ButtonDescription);
            buttonAssetMetaData.Origin.ChangeValues(AssetSourceTypes.Local, m_CreateorName, m_CreatorIcon, m_CreateorUrl, null, null, m_License);
            m_Button = new Asset(buttonAssetMetaData, null);

            //Slider
            AssetMetaData sliderAssetMetaData = new AssetMetaData();
            sliderAssetMetaData.ChangeValues(new Guid(m_SliderGuid), AssetTypes.Slider, m_SliderName, m_SliderDescription);
            sliderAssetMetaData.Origin.ChangeValues(AssetSourceTypes.Local, m_CreateorName, m_CreatorIcon, m_CreateorUrl, null, null, m_License);
            m_Slider = new Asset(sliderAssetMetaData, null);

            //Knob
            AssetMetaData knobAssetMetaData = new AssetMetaData();
            knobAssetMetaData.ChangeValues(new Guid(m_KnobGuid), AssetTypes.Knob, m_KnobName, m_KnobDescription);
            knobAssetMetaData.Origin.ChangeValues(AssetSourceTypes.Local, m_CreateorName, m_CreatorIcon, m_CreateorUrl, null, null, m_License);
            // The knob is built last, so it is only assigned when every earlier GUID string has
            // parsed.
            m_Knob = new Asset(knobAssetMetaData, null);
        }
    }



}

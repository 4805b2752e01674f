/*
 * Unity component that turns its GameObject into an XR slider and keeps the slider's settings in
 * JsonProperty fields, rebuilding every JsonIgnore runtime reference from them. Awake and
 * AfterDeserialization both run InitSlider, which clears the children, creates a visuals holder,
 * reuses or adds the XRSlider, and picks a handle. In Asset mode the handle is an instantiated
 * model, or a generated grey box when no model resolves; in Object mode an existing scene object
 * found through ObjectManager is adopted, retried each frame by a coroutine. Every handle swap
 * goes through ReleaseSliderHandle first. Slider movement flows back through OnValueChanged into
 * m_Value and the signal connector.
 */
#nullable enable
#pragma warning disable CS8602 // Dereference of a possibly null reference.

using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.XR.Content.Interaction;
using WorldBuilder.AssetManagment;
using WorldBuilder.Signals;


namespace WorldBuilder.Core.Components
{
    /// <summary>
    /// JsonProperty fields are persisted; the JsonIgnore fields point at live scene objects and are
    /// rebuilt from the persisted ones whenever InitSlider, SetAssetModel or
    /// SetLocationObjectAsChild runs.
    /// </summary>
    public class SliderData : DataComponentBase
    {
        /// <summary>
        /// Selects where the handle comes from: Asset instantiates the model named by
        /// m_ModelAssetGuid, while Object reparents the existing scene object named by m_ObjectGuid
        /// under the visuals holder.
        /// </summary>
        [System.Serializable]
        public enum SliderTypes
        {
            Asset,
            Object
        };

        [JsonIgnore]
        private const string SLIDER_GAME_OBJECT_NAME = "Slider";

        [JsonIgnore]
        private const string SLIDER_VISUALS_GAME_OBJECT_NAME = "SliderVisuals";

        [JsonIgnore]
        private const string SLIDER_HANDLE_GAME_OBJECT_NAME = "SliderHandle";

        /// <summary>
        /// Last slider value; the constructor starts it at 0.5 and it is written back only by
        /// OnValueChanged, so ChangeValue changes it only through the XRSlider's event.
        /// </summary>
        [JsonProperty("Value")]
        private float m_Value;

        /// <summary>
        /// Built with SignalTypes.Unknown and SignalTypes.Float by the constructor, set up in
        /// AfterDeserialization, and given each new value through SetFloat.
        /// </summary>
        [JsonProperty("ValueSignalConnector")]
        private SignalConnector m_ValueSignalConnector;

        /// <summary>
        /// This and m_MaxPosition are always passed together to XRSlider.SetPositionRange; the
        /// defaults are -1 and 1.
        /// </summary>
        [JsonProperty("MinPosition")]
        private float m_MinPosition;

        [JsonProperty("MaxPosition")]
        private float m_MaxPosition;

        /// <summary>
        /// Guid.Empty's string marks "no model", which both fallback branches of SetAssetModel
        /// write back and GetAssetReferences ignores.
        /// </summary>
        [JsonProperty("ModelAssetGuid")]
        private string m_ModelAssetGuid;

        /// <summary>
        /// Applied to the visuals holder's local position, not to the handle, so the handle keeps
        /// its own local offset inside the holder.
        /// </summary>
        [JsonProperty("ModelPosition")]
        private Vector3 m_ModelPosition;

        /// <summary>
        /// Euler angles in degrees for the handle's local rotation; ChangeModelRotation only
        /// accepts components from -180 to 180.
        /// </summary>
        [JsonProperty("ModelRotation")]
        private Vector3 m_ModelRotation;

        /// <summary>
        /// SetAssetModel and SetDefaultModel reset the handle scale to one, so only SetAsset and
        /// ChangeModelScale apply this value.
        /// </summary>
        [JsonProperty("ModelScale")]
        private Vector3 m_ModelScale;

        /// <summary>
        /// Looked up through ObjectManager in Object mode; the constructor leaves it empty.
        /// </summary>
        [JsonProperty("ObjectGuid")]
        private string m_ObjectGuid;

        [JsonProperty("SliderType")]
        private SliderTypes m_SliderType;

        [JsonIgnore]
        private XRSlider m_XRSlider;

        [JsonIgnore]
        private MeshFilter m_MeshFilter;

        [JsonIgnore]
        private MeshRenderer m_MeshRenderer;

        /// <summary>
        /// Either a handle this component created or the adopted scene object; ReleaseSliderHandle
        /// compares it with m_ObjectTransform to decide between detaching and destroying.
        /// </summary>
        [JsonIgnore]
        private Transform m_SliderHandleTransform;

        [JsonIgnore]
        private Transform m_SliderVisualsTransform;

        /// <summary>
        /// Set only when a scene object is adopted; its becoming non-null is what ends
        /// SetObjectCoroutine's loop.
        /// </summary>
        [JsonIgnore]
        private Transform m_ObjectTransform;

        /// <summary>
        /// Non-null while SetObjectCoroutine is polling, which stops InitSlider from starting a
        /// second polling loop.
        /// </summary>
        [JsonIgnore]
        private Coroutine m_SetObjectCoroutine;

        /// <summary>
        /// Handle's body, kept kinematic with no gravity so that physics does not move a handle the
        /// slider positions.
        /// </summary>
        [JsonIgnore]
        private Rigidbody m_Rigidbody;

        [JsonIgnore]
        public float Value => m_Value;

        [JsonIgnore]
        public SignalConnector ValueSignalConnector => m_ValueSignalConnector;

        [JsonIgnore]
        public float MinPosition => m_MinPosition;

        [JsonIgnore]
        public float MaxPosition => m_MaxPosition;

        [JsonIgnore]
        public string ModelAssetGuid => m_ModelAssetGuid;

        [JsonIgnore]
        public Vector3 ModelPosition => m_ModelPosition;

        [JsonIgnore]
        public Vector3 ModelRotation => m_ModelRotation;

        [JsonIgnore]
        public Vector3 ModelScale => m_ModelScale;

        [JsonIgnore]
        public string ObjectGuid => m_ObjectGuid;

        [JsonIgnore]
        public SliderTypes SliderType => m_SliderType;

        /// <summary>
        /// Builds the slider from the constructor defaults; AfterDeserialization builds it again
        /// once loaded values are in the fields.
        /// </summary>
        private void Awake()
        {
            InitSlider();
        }

        /// <summary>
        /// Awake has already created the XRSlider by the time OnEnable runs, and the null check
        /// covers the case where it was never created.
        /// </summary>
        private void OnEnable()
        {
            if (m_XRSlider != null)
            {
                m_XRSlider.onValueChange.AddListener(OnValueChanged);
            }
        }

        /// <summary>
        /// Removing the listener pairs with OnEnable, so a disabled slider stops forwarding values
        /// and re-enabling does not register OnValueChanged twice.
        /// </summary>
        private void OnDisable()
        {
            if (m_XRSlider != null)
            {
                m_XRSlider.onValueChange.RemoveListener(OnValueChanged);
            }
        }

        private void InitSlider()
        {
            // Destroy is deferred to the end of the frame, so the old children still exist while
            // the rest of this method runs.
            foreach (Transform child in transform)
            {
                Destroy(child.gameObject);
            }

            // 1 << 28 at the end of this method sets only bit 28 of the interaction mask, matching
            // this layer number.
            gameObject.layer = 28;

            gameObject.name = SLIDER_GAME_OBJECT_NAME;

            // The visuals holder carries the model position, and the handle sits inside it so the
            // XRSlider can move the handle alone.
            GameObject sliderVisualsGameObject = new GameObject();
            sliderVisualsGameObject.name = SLIDER_VISUALS_GAME_OBJECT_NAME;
            m_SliderVisualsTransform = sliderVisualsGameObject.transform;

            m_SliderVisualsTransform.transform.parent = transform;
            m_SliderVisualsTransform.transform.localPosition = m_ModelPosition;
            m_SliderVisualsTransform.transform.localRotation = Quaternion.identity;

            // Reusing an existing XRSlider keeps a second InitSlider call, as AfterDeserialization
            // makes after Awake, from adding a duplicate component.
            m_XRSlider = AddOrGetComponent<XRSlider>()!;
            // Asset mode builds the handle at once, while Object mode polls every frame until
            // ObjectManager returns the target, because the lookup can come back null.
            if (m_SliderType == SliderTypes.Asset)
            {
                SetAsset(m_ModelAssetGuid);
            }
            else if (m_SliderType == SliderTypes.Object)
            {
                if (m_SetObjectCoroutine == null)
                {
                    m_SetObjectCoroutine = StartCoroutine(SetObjectCoroutine());
                }
            }

            // Range and value are applied after the handle exists, so the XRSlider positions the
            // handle that was just chosen.
            m_XRSlider.SetPositionRange(m_MinPosition, m_MaxPosition);
            m_XRSlider.value = m_Value;
            m_XRSlider.interactionLayers = 1 << 28;
        }

        /// <summary>
        /// Rebuilds from the loaded fields before connecting signals, so the connector sees the
        /// final slider.
        /// </summary>
        public override void AfterDeserialization()
        {
            InitSlider();
            m_ValueSignalConnector.Setup();

            // Unity only runs coroutines on active objects, so the restart is skipped when the
            // object itself is inactive.
            if (gameObject.activeSelf)
            {
                StartCoroutine(RestartSliderCoroutine());
            }
        }

        /// <summary>
        /// Returns a one-item list only when the model guid parses to a non-empty Guid. A missing
        /// or unparsable guid, or the value written by Guid.Empty.ToString(), gives null rather
        /// than an empty list.
        /// </summary>
        public override List<string>? GetAssetReferences()
        {
            List<string> modelAssetReferences = new();
            if (!string.IsNullOrEmpty(m_ModelAssetGuid) && Guid.TryParse(m_ModelAssetGuid, out var modelGuid) && modelGuid != Guid.Empty)
            {
                modelAssetReferences.Add(m_ModelAssetGuid);
            }

            if (modelAssetReferences.Count > 0)
            {
                return modelAssetReferences;
            }

            return null;
        }

        /// <summary>
        /// SetAssetModel resets the handle scale to one, so this reapplies the stored scale,
        /// rotation and position afterwards; binding the handle again also covers the default-box
        /// path.
        /// </summary>
        public void SetAsset(string modelAssetGuid)
        {
            SetAssetModel(modelAssetGuid);
            m_XRSlider.SetHandle(m_SliderHandleTransform);

            m_SliderHandleTransform.localScale = m_ModelScale;
            m_SliderHandleTransform.localRotation = Quaternion.Euler(m_ModelRotation);
            m_SliderVisualsTransform.localPosition = m_ModelPosition;
        }

        /// <summary>
        /// Disabling for one frame and enabling again makes the XRSlider run its own disable and
        /// enable handling after a rebuild.
        /// </summary>
        private IEnumerator RestartSliderCoroutine()
        {
            m_XRSlider.enabled = false;
            yield return null;
            m_XRSlider.enabled = true;
        }

        /// <summary>
        /// Returns early unless the type is Object; a null lookup also returns, leaving the current
        /// handle in place so SetObjectCoroutine can try again on the next frame.
        /// </summary>
        private void SetLocationObjectAsChild(string objectGuid)
        {
            if (m_SliderType != SliderTypes.Object)
            {
                return;
            }

            var objectIdentifier = ObjectManager.Instance.GetObjectIdentifierData(objectGuid);
            if (objectIdentifier == null)
            {
                return;
            }

            // The previous handle is released before the new one is recorded, because
            // ReleaseSliderHandle works on whatever m_SliderHandleTransform holds.
            ReleaseSliderHandle();

            // The slider root moves to the object's world position first; SetParent then keeps the
            // object's world pose, leaving it at the visuals holder's local offset.
            transform.position = objectIdentifier.transform.position;

            objectIdentifier.transform.SetParent(m_SliderVisualsTransform);
            m_SliderHandleTransform = objectIdentifier.transform;
            m_XRSlider.SetHandle(m_SliderHandleTransform);
            m_ObjectTransform = objectIdentifier.transform;

            objectIdentifier.SetReconstructParent(false);

            // Same kinematic, no-gravity Rigidbody setup as the asset and default handles, adding
            // a body only when the object has none.
            m_Rigidbody = m_SliderHandleTransform.gameObject.GetComponent<Rigidbody>();
            if (m_Rigidbody == null)
            {
                m_Rigidbody = m_SliderHandleTransform.gameObject.AddComponent<Rigidbody>();
            }
            m_Rigidbody.useGravity = false;
            m_Rigidbody.interpolation = RigidbodyInterpolation.None;
            m_Rigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
            m_Rigidbody.isKinematic = true;
        }

        /// <summary>
        /// Stores the value before forwarding it, so the Value property already matches when the
        /// connector's signal is sent.
        /// </summary>
        private void OnValueChanged(float newValue)
        {
            m_Value = newValue;
            m_ValueSignalConnector?.SetFloat(m_Value, true);
        }

        /// <summary>
        /// Set value of Slider
        /// </summary>
        /// <param name="value"></param>
        public void ChangeValue(float value)
        {
            // Clamped to 0..1, so 1.4 becomes 1 and -0.2 becomes 0.
            m_XRSlider.value = Mathf.Clamp01(value);
        }

        /// <summary>
        /// Set the minimum position of the Slider
        /// </summary>
        /// <param name="minPosition"></param>
        public void ChangeMinPosition(float minPosition)
        {
            // Reapplies the whole range each time, with the other end unchanged.
            m_MinPosition = minPosition;
            m_XRSlider.SetPositionRange(m_MinPosition, m_MaxPosition);
        }

        /// <summary>
        /// Set the maximum position of the Slider
        /// </summary>
        /// <param name="maxPosition"></param>
        public void ChangeMaxPosition(float maxPosition)
        {
            m_MaxPosition = maxPosition;
            m_XRSlider.SetPositionRange(m_MinPosition, m_MaxPosition);
        }

        /// <summary>
        /// Set the position of to GameObject
        /// </summary>
        /// <param name="newPosition"></param>
        public void ChangeModelPosition(Vector3 newPosition)
        {
            // Moves the holder, so the handle inside it keeps its local pose.
            m_SliderVisualsTransform.localPosition = newPosition;
            m_ModelPosition = newPosition;
        }

        /// <summary>
        /// Set the rotation of to GameObject
        /// </summary>
        /// <param name="newRotation"></param>
        public void ChangeModelRotation(Vector3 newRotation)
        {
            // Ignore values outside -180 - 180
            if (newRotation.x < -180f || newRotation.x > 180f ||
                newRotation.y < -180f || newRotation.y > 180f ||
                newRotation.z < -180f || newRotation.z > 180f)
            {
                // A rejected vector is dropped whole rather than wrapped, so (0, 190, 0) changes
                // nothing, while exactly -180 and 180 are accepted.
                return;
            }

            m_SliderHandleTransform.localRotation = Quaternion.Euler(newRotation);
            m_ModelRotation = newRotation;
        }

        /// <summary>
        /// Set the scale of to GameObject
        /// </summary>
        /// <param name="newScale"></param>
        public void ChangeModelScale(Vector3 newScale)
        {
            // Applied as given, including zero or negative components.
            m_SliderHandleTransform.localScale = newScale;
            m_ModelScale = newScale;
        }

        /// <summary>
        /// Sets the model in the object GameObject with a slider.
        /// If the Slider has a model set then that model will be replaced.
        /// Will set the model based on the provided Guid, or
        /// will reset the model if the Guid is empty or null.
        /// </summary>
        public void SetAssetModel(string? guidString)
        {
            // Null or empty goes the default-model route. Other strings go through Guid.Parse,
            // which throws FormatException for text that is not a guid, before any handle is
            // changed.
            if (string.IsNullOrEmpty(guidString))
            {
                SetAssetModel(Guid.Empty);
            }
            else
            {
                SetAssetModel(Guid.Parse(guidString));
            }
        }

        /// <summary>Lets go of a scene object taken as the handle; destroys a handle the slider made.</summary>
        private void ReleaseSliderHandle()
        {
            // An adopted scene object is detached to the scene root with its world pose kept,
            // while a created handle is destroyed; the field is left pointing at it until the
            // caller assigns a new handle.
            if (m_SliderHandleTransform == null)
                return;
            if (m_SliderHandleTransform == m_ObjectTransform)
                m_SliderHandleTransform.SetParent(null, true);
            else
                Destroy(m_SliderHandleTransform.gameObject);
        }

        /// <summary>
        /// Turns the visuals holder -90 degrees and the XRSlider's transform +90 degrees about
        /// their own up axes in world space. The turns add to whatever rotation is present, so
        /// callers reset or set both rotations just before calling it.
        /// </summary>
        private void FixRotation()
        {
            m_SliderVisualsTransform.Rotate(m_SliderVisualsTransform.up, -90, Space.World);
            m_XRSlider.transform.Rotate(m_XRSlider.transform.up, 90, Space.World);
        }

        /// <summary>
        /// Sets the model in the object GameObject with a slider.
        /// If the Slider has a model set then that model will be replaced.
        /// Will set the model based on the provided GUID, or
        /// will reset the model if the GUID is empty.
        /// </summary>
        /// <returns>Empty string if the asset model was set, or null if the default model was used</returns>
        public string? SetAssetModel(Guid modelAssetGuid)
        {
            // Releases the old handle first. An empty guid or a guid that loads nothing gives the
            // grey default box and returns null; a loaded model returns "".
            ReleaseSliderHandle();

            if (modelAssetGuid == Guid.Empty)
            {
                m_ModelAssetGuid = Guid.Empty.ToString()!;
                SetDefaultModel();
                m_SliderVisualsTransform.localRotation = Quaternion.identity;
                m_XRSlider.transform.localRotation = Quaternion.identity;
                FixRotation();
                return null;
            }

            var modelGOMain = GetObjectFromAssetGuid<GameObject>(modelAssetGuid);
            // The unresolved guid is replaced by the empty one, so the dropped reference no longer
            // appears in GetAssetReferences.
            if (modelGOMain == null)
            {
                m_ModelAssetGuid = Guid.Empty.ToString()!;
                SetDefaultModel();
                m_SliderVisualsTransform.localRotation = Quaternion.identity;
                m_XRSlider.transform.localRotation = Quaternion.identity;
                FixRotation();
                return null;
            }
            else
            {
                GameObject cGO = Instantiate(modelGOMain, m_SliderVisualsTransform);
                cGO.name = SLIDER_HANDLE_GAME_OBJECT_NAME;
                m_SliderHandleTransform = cGO.transform;
                m_SliderVisualsTransform.localPosition = m_ModelPosition;
                m_SliderHandleTransform.localRotation = Quaternion.Euler(m_ModelRotation);
                // Scale is reset to one here; SetAsset applies m_ModelScale afterwards.
                m_SliderHandleTransform.localScale = Vector3.one;
                m_XRSlider.SetHandle(m_SliderHandleTransform);
                m_XRSlider.value = m_Value;
                m_ModelAssetGuid = modelAssetGuid.ToString()!;
                // Collects colliders from every descendant of the visuals holder, which includes
                // those inside the instantiated model.
                Collider[] colliders = m_SliderVisualsTransform.GetComponentsInChildren<Collider>();
                m_XRSlider.SetColliders(colliders);
                m_Rigidbody = m_SliderHandleTransform.gameObject.GetComponent<Rigidbody>();
                if (m_Rigidbody == null)
                {
                    m_Rigidbody = m_SliderHandleTransform.gameObject.AddComponent<Rigidbody>();
                }
                m_Rigidbody.useGravity = false;
                m_Rigidbody.interpolation = RigidbodyInterpolation.None;
                m_Rigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
                m_Rigidbody.isKinematic = true;

                // Applied recursively from the root so every part of the new model ends up on the
                // slider's layer.
                SetLayer(gameObject, 28);
            }

            // Only the loaded-model branch reaches this; the fallback branches reset both
            // rotations to identity and return earlier.
            m_SliderVisualsTransform.localEulerAngles = new Vector3(0, -90, 0);
            m_XRSlider.transform.localEulerAngles = new Vector3(0, 90, 0);

            FixRotation();
            return "";
        }

        /// <summary>
        /// Each call creates a new grey, opaque URP Lit material along with the box handle it is
        /// assigned to.
        /// </summary>
        public void SetDefaultModel()
        {
            Material zoneMaterial = MaterialHelper.CreateURPLitMaterial();
            zoneMaterial.name = "ZoneMaterial";
            MaterialHelper.SetSurfaceType(zoneMaterial, MaterialHelper.SurfaceType.Opaque);
            zoneMaterial.SetColor("_BaseColor", Color.gray);

            GameObject sliderHandleGameObject = new GameObject(SLIDER_HANDLE_GAME_OBJECT_NAME);
            sliderHandleGameObject.transform.parent = m_SliderVisualsTransform;
            m_SliderHandleTransform = sliderHandleGameObject.transform;

            m_MeshFilter = sliderHandleGameObject.AddComponent<MeshFilter>();
            m_MeshRenderer = sliderHandleGameObject.AddComponent<MeshRenderer>();

            m_SliderVisualsTransform.localPosition = m_ModelPosition;
            m_SliderHandleTransform.localRotation = Quaternion.Euler(m_ModelRotation);
            m_SliderHandleTransform.localScale = Vector3.one;
            m_SliderHandleTransform.localPosition = Vector3.zero;

            // The mesh is assigned before the BoxCollider is added, so Unity sizes the new
            // collider to the 0.25 by 0.5 by 0.2 box.
            m_MeshFilter.sharedMesh = GenerateCubeMesh(0.25f, 0.5f, 0.2f);
            m_MeshRenderer.sharedMaterial = zoneMaterial;

            var boxCollider = sliderHandleGameObject.AddComponent<BoxCollider>();

            m_XRSlider.SetHandle(m_SliderHandleTransform);
            m_XRSlider.value = m_Value;
            Collider[] colliders = m_SliderVisualsTransform.GetComponentsInChildren<Collider>();
            m_XRSlider.SetColliders(colliders);
            m_Rigidbody = m_SliderHandleTransform.gameObject.GetComponent<Rigidbody>();
            if (m_Rigidbody == null)
            {
                m_Rigidbody = m_SliderHandleTransform.gameObject.AddComponent<Rigidbody>();
            }
            m_Rigidbody.useGravity = false;
            m_Rigidbody.interpolation = RigidbodyInterpolation.None;
            m_Rigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
            m_Rigidbody.isKinematic = true;

            SetLayer(gameObject, 28);
        }

        /// <summary>
        /// The type is stored first because SetLocationObjectAsChild returns early unless the type
        /// is already Object. Switching to Asset calls SetAsset, whose release step detaches an
        /// adopted object.
        /// </summary>
        public void ChangeSliderType(SliderTypes sliderType)
        {
            m_SliderType = sliderType;

            if (sliderType == SliderTypes.Object)
            {
                SetLocationObjectAsChild(m_ObjectGuid);
            }
            else if (sliderType == SliderTypes.Asset)
            {
                SetAsset(m_ModelAssetGuid);
            }
        }

        /// <summary>
        /// Tries to adopt the object once; if the lookup fails or the type is Asset, nothing else
        /// happens and no polling starts.
        /// </summary>
        public void ChangeObjectGuid(Guid id)
        {
            m_ObjectGuid = id.ToString();
            SetLocationObjectAsChild(m_ObjectGuid);
        }

        /// <summary>
        /// Generates a cube with the given width, height, and depth.
        /// Width: x-axis
        /// Height: y-axis
        /// Depth: z-axis
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="depth"></param>
        /// <returns></returns>
        private Mesh GenerateCubeMesh(float width, float height, float depth)
        {
            // Halving and then flipping negative halves gives absolute half extents; a width of
            // -0.25 becomes halfWidth 0.125, just like 0.25.
            float halfWidth = width / 2;
            float halfHeight = height / 2;
            float halfDepth = depth / 2;

            if (width < 0)
            {
                halfWidth *= -1;
            }
            if (height < 0)
            {
                halfHeight *= -1;
            }
            if (depth < 0)
            {
                halfDepth *= -1;
            }

            Vector3 pointA = new Vector3(-halfWidth, halfHeight, -halfDepth);
            Vector3 pointB = new Vector3(halfWidth, halfHeight, -halfDepth);
            Vector3 pointC = new Vector3(halfWidth, -halfHeight, -halfDepth);
            Vector3 pointD = new Vector3(-halfWidth, -halfHeight, -halfDepth);
            Vector3 pointE = new Vector3(-halfWidth, halfHeight, halfDepth);
            Vector3 pointF = new Vector3(-halfWidth, -halfHeight, halfDepth);
            Vector3 pointG = new Vector3(halfWidth, -halfHeight, halfDepth);
            Vector3 pointH = new Vector3(halfWidth, halfHeight, halfDepth);
            Vector3 pointI = new Vector3(halfWidth, halfHeight, -halfDepth);
            Vector3 pointJ = new Vector3(halfWidth, halfHeight, halfDepth);
            Vector3 pointK = new Vector3(halfWidth, -halfHeight, halfDepth);
            Vector3 pointL = new Vector3(halfWidth, -halfHeight, -halfDepth);
            Vector3 pointM = new Vector3(-halfWidth, halfHeight, halfDepth);
            Vector3 pointN = new Vector3(-halfWidth, halfHeight, -halfDepth);
            Vector3 pointO = new Vector3(-halfWidth, -halfHeight, -halfDepth);
            Vector3 pointP = new Vector3(-halfWidth, -halfHeight, halfDepth);
            Vector3 pointQ = new Vector3(-halfWidth, halfHeight, halfDepth);
            Vector3 pointR = new Vector3(halfWidth, halfHeight, halfDepth);
            Vector3 pointS = new Vector3(halfWidth, halfHeight, -halfDepth);
            Vector3 pointT = new Vector3(-halfWidth, halfHeight, -halfDepth);
            Vector3 pointU = new Vector3(-halfWidth, -halfHeight, halfDepth);
            Vector3 pointV = new Vector3(-halfWidth, -halfHeight, -halfDepth);
            Vector3 pointW = new Vector3(halfWidth, -halfHeight, -halfDepth);
            Vector3 pointX = new Vector3(halfWidth, -halfHeight, halfDepth);
            // Twenty-four vertices, four per face, so each face gets its own flat normal instead
            // of sharing corners between faces.
            Vector3[] vertices = new[]
            {
                //-z
                pointA,
                pointB,
                pointC,
                pointD,
                //z
                pointE,
                pointF,
                pointG,
                pointH,
                //x
                pointI,
                pointJ,
                pointK,
                pointL,
                //-x
                pointM,
                pointN,
                pointO,
                pointP,
                //y
                pointQ,
                pointR,
                pointS,
                pointT,
                //-y
                pointU,
                pointV,
                pointW,
                pointX
            };

            // Each face's four vertices start at a multiple of 4 and form two triangles, (n, n+1,
            // n+2) and (n+2, n+3, n), giving 12 triangles in all.
            int[] triangles = new int[]
            {
                0,
                1,
                2,
                2,
                3,
                0,
                4,
                5,
                6,
                6,
                7,
                4,
                8,
                9,
                10,
                10,
                11,
                8,
                12,
                13,
                14,
                14,
                15,
                12,
                16,
                17,
                18,
                18,
                19,
                16,
                20,
                21,
                22,
                22,
                23,
                20
            };

            // One normal per vertex, in the same face order as the vertex array.
            Vector3[] normals = new[]
            {
                //-z
                new Vector3(0, 0, -1),
                new Vector3(0, 0, -1),
                new Vector3(0, 0, -1),
                new Vector3(0, 0, -1),
                 //z
                new Vector3(0, 0, 1),
                new Vector3(0, 0, 1),
                new Vector3(0, 0, 1),
                new Vector3(0, 0, 1),
                //x
                new Vector3(1, 0, 0),
                new Vector3(1, 0, 0),
                new Vector3(1, 0, 0),
                new Vector3(1, 0, 0),
                //-x
                new Vector3(-1, 0, 0),
                new Vector3(-1, 0, 0),
                new Vector3(-1, 0, 0),
                new Vector3(-1, 0, 0),
                //y
                new Vector3(0, 1, 0),
                new Vector3(0, 1, 0),
                new Vector3(0, 1, 0),
                new Vector3(0, 1, 0),
                //-y
                new Vector3(0, -1, 0),
                new Vector3(0, -1, 0),
                new Vector3(0, -1, 0),
                new Vector3(0, -1, 0)
            };

            return new Mesh
            {
                vertices = vertices,
                triangles = triangles,
                normals = normals
            };
        }

        /// <summary>
        /// Calls the adopt step once per frame until m_ObjectTransform is set, then clears its own
        /// handle so InitSlider can start polling again later.
        /// </summary>
        private IEnumerator SetObjectCoroutine()
        {
            while (m_ObjectTransform == null)
            {
                SetLocationObjectAsChild(m_ObjectGuid);
                yield return null;
            }
            m_SetObjectCoroutine = null;
        }

        /// <summary>
        /// Iterate through all children and set the game object layer to the slider layer
        /// </summary>
        /// <param name="go"></param>
        private void SetLayer(GameObject go, int layer)
        {
            // Depth-first recursion that sets the layer on the given object and on every
            // descendant.
            go.layer = layer;
            int childCount = go.transform.childCount;
            for (int i = 0; i < childCount; i++)
            {
                GameObject cgo = go.transform.GetChild(i).gameObject;
                SetLayer(cgo, layer);
            }
        }

        /// <summary>
        /// Defaults for a new slider: value 0.5, range -1 to 1, no model, zero position and
        /// rotation, unit scale, and no object.
        /// </summary>
        public SliderData()
        {
            m_Value = 0.5f;
            m_ValueSignalConnector = new SignalConnector(SignalTypes.Unknown, SignalTypes.Float);

            m_MinPosition = -1f;
            m_MaxPosition = 1f;

            m_ModelAssetGuid = Guid.Empty.ToString();
            m_ModelPosition = Vector3.zero;
            m_ModelRotation = Vector3.zero;
            m_ModelScale = Vector3.one;

            m_ObjectGuid = "";
        }
    }
}

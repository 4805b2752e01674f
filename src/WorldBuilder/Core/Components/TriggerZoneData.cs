/*
 * Builds a trigger box and its visual child from the saved width, height and depth. CreateZone
 * rebuilds both on Start, after loading and on every size change. OnTriggerEnter reacts only while
 * a GameObject named "LogicRunner" carries a running ILogicRunner. It then looks for an
 * ObjectIdentifierData on the entering collider or its parents, runs the subclass hook and sends
 * that object through the outgoing connector. Subclasses can replace the visual, its colour,
 * whether it renders and the enter reaction through the virtual members and the protected action.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;
using WorldBuilder.AssetManagment;
using WorldBuilder.Nodes;
using WorldBuilder.Signals;

namespace WorldBuilder.Core.Components
{
    /// <summary>
    /// A box zone (width, height, depth) with a trigger collider and a transparent visual. While the logic runs,
    /// an object of the location entering it is handed to the outgoing object signal.
    /// Its saved fields are protected so that subclasses (SnapFieldData) keep them when copied on load.
    /// </summary>
    public class TriggerZoneData : DataComponentBase
    {
        [JsonIgnore] protected const string VISUAL_GAME_OBJECT_NAME = "TriggerZoneVisual";

        [JsonProperty("Width")] protected float m_Width = 1f;
        [JsonIgnore] public float Width => m_Width;

        [JsonProperty("Height")] protected float m_Height = 1f;
        [JsonIgnore] public float Height => m_Height;

        [JsonProperty("Depth")] protected float m_Depth = 1f;
        [JsonIgnore] public float Depth => m_Depth;

        /// <summary>
        /// The connector accepts no typed incoming signal and sends Object signals out.
        /// </summary>
        [JsonProperty("ObjectSignalConnector")] protected SignalConnector m_ObjectSignalConnector = new SignalConnector(SignalTypes.Unknown, SignalTypes.Object);
        [JsonIgnore] public SignalConnector ObjectSignalConnector => m_ObjectSignalConnector;

        /// <summary>
        /// An alpha of 0.35 makes the zone see-through. SetColor writes this colour into each
        /// visual material's "_BaseColor".
        /// </summary>
        [JsonIgnore] public virtual Color Color => new Color(0f, 0.6f, 1f, 0.35f);

        /// <summary>
        /// When this is false, CreateCube removes the cube's renderer, so the zone stays invisible
        /// but still gets its child object.
        /// </summary>
        [JsonIgnore] protected virtual bool HasRenderer => true;

        [JsonIgnore] protected GameObject m_Visual;
        [JsonIgnore] protected BoxCollider m_Collider;
        /// <summary>Called when an object entered the zone.</summary>
        [JsonIgnore] protected Action m_OnTriggerEnterAction;

        private void Start()
        {
            // after AfterDeserialization on load: objects that a snap field clones exist by now
            CreateZone();
        }

        public override void AfterDeserialization()
        {
            // CreateZone runs again from Start, and each run destroys the previous visual first,
            // so rebuilding leaves a single visual.
            CreateZone();
            // The object connector is set up only here, after loading.
            m_ObjectSignalConnector.Setup();
        }

        public void ChangeSize(Vector3 size)
        {
            m_Width = size.x;
            m_Height = size.y;
            m_Depth = size.z;
            CreateZone();
        }

        protected virtual void OnTriggerEnter(Collider other)
        {
            // Entries are ignored while the component is disabled and while no logic runs, for
            // example while editing.
            if (!enabled || !IsLogicRunning())
                return;

            // GetComponentInParent also checks the collider's own object, so a collider on a child
            // part reports the identified object above it.
            ObjectIdentifierData otherData = other.GetComponentInParent<ObjectIdentifierData>();
            if (otherData == null)
                return;

            // The subclass hook runs before the object is handed to the signal.
            m_OnTriggerEnterAction?.Invoke();
            m_ObjectSignalConnector.SetObject(otherData);
        }

        protected virtual GameObject CreateVisual()
        {
            GameObject visual = CreateCube();
            SetColor(visual);
            return visual;
        }

        /// <summary>A box of the zone's size under the zone, rendered only if the zone shows a renderer.</summary>
        protected GameObject CreateCube()
        {
            GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
            cube.name = VISUAL_GAME_OBJECT_NAME;
            // The primitive's own collider is removed at once, leaving the zone's BoxCollider as
            // its only collider.
            DestroyImmediate(cube.GetComponent<Collider>());
            // Passing false keeps local values, so the unit cube scaled by the size matches the
            // collider. For example, a width of 2 gives localScale.x 2 and size.x 2.
            cube.transform.SetParent(transform, false);
            cube.transform.localScale = new Vector3(m_Width, m_Height, m_Depth);
            MeshRenderer renderer = cube.GetComponent<MeshRenderer>();
            if (!HasRenderer)
            {
                DestroyImmediate(renderer);
                return cube;
            }
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            // Each visual gets its own material, switched to transparent so the colour's alpha
            // takes effect.
            Material material = MaterialHelper.CreateURPLitMaterial();
            MaterialHelper.SetSurfaceType(material, MaterialHelper.SurfaceType.Transparent);
            renderer.sharedMaterial = material;
            return cube;
        }

        protected void SetColor(GameObject visual)
        {
            if (visual == null)
                return;

            foreach (Renderer renderer in visual.GetComponentsInChildren<Renderer>(true))
            {
                foreach (Material material in renderer.sharedMaterials)
                {
                    // Empty material slots are skipped.
                    material?.SetColor("_BaseColor", Color);
                }
            }
        }

        protected static bool IsLogicRunning()
        {
            // The runner is looked up by name on every check, which means every trigger entry.
            GameObject logicRunner = GameObject.Find("LogicRunner");
            return logicRunner != null && logicRunner.GetComponent<ILogicRunner>() is ILogicRunner runner && runner.IsRunning;
        }

        private void CreateZone()
        {
            gameObject.layer = 28;
            m_Collider = AddOrGetComponent<BoxCollider>();
            m_Collider.isTrigger = true;
            m_Collider.size = new Vector3(m_Width, m_Height, m_Depth);

            // Destroy is deferred to the end of the frame, so the old visual and the new one
            // briefly exist together.
            if (m_Visual != null)
                Destroy(m_Visual);
            m_Visual = CreateVisual();
        }
    }
}

/*
 * Applies a model object's saved settings to its hierarchy after loading: it puts one material on
 * every renderer, sets gravity on its Rigidbody, exposes parts, sets up the grab signal and stores
 * the current transform as the fly-back home. Parts are addressed by child index paths.
 * ExposeChildren turns each found part into an object of its own. It gives the part an
 * ObjectIdentifierData whose guid sits at the same index in the parent identifier's
 * ExposedChildGuids, adds VisibilityData and TransformData, and registers the part with the
 * ObjectManager. SetExposedChildrenIndexPaths rebuilds the guid list for new paths, keeps the
 * guids of parts already exposed and strips data components from parts that are no longer exposed.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using WorldBuilder.Signals;

namespace WorldBuilder.Core.Components
{
    /// <summary>How a visual object behaves for the visitor (the inspector's tab index is the value).</summary>
    public enum VisualObjectTypes
    {
        /// <summary>
        /// The declaration order sets the numeric values 0 to 3, so reordering changes which type a
        /// value means.
        /// </summary>
        SOLID,
        SOLID_AND_TELEPORT,
        GHOST,
        GRABBABLE
    }

    /// <summary>
    /// An object shown from a model asset: its asset and material, its behaviour for the visitor (type, gravity,
    /// flying back after a grab) and the parts of the model exposed as objects of their own.
    /// </summary>
    public class VisualObjectData : DataComponentBase
    {
        [JsonProperty("AssetGuid")] private string m_AssetGuid = "";
        [JsonIgnore] public string AssetGuid => m_AssetGuid;

        [JsonProperty("MaterialAssetGuid")] private string m_MaterialAssetGuid = "";
        [JsonIgnore] public string MaterialAssetGuid => m_MaterialAssetGuid;
        /// <summary>
        /// This returns the first Renderer found on the object or its children.
        /// </summary>
        [JsonIgnore] public Renderer Renderer => GetComponentInChildren<Renderer>();

        [JsonProperty("ObjectType")] private VisualObjectTypes m_ObjectType = VisualObjectTypes.SOLID;
        [JsonIgnore] public VisualObjectTypes ObjectType => m_ObjectType;

        [JsonProperty("FlyBack")] private bool m_FlyBack;
        [JsonIgnore] public bool FlyBack => m_FlyBack;

        [JsonProperty("FlyBackDelay")] private float m_FlyBackDelay = 1f;
        [JsonIgnore] public float FlyBackDelay => m_FlyBackDelay;

        [JsonProperty("FlyBackTime")] private float m_FlyBackTime = 1f;
        [JsonIgnore] public float FlyBackTime => m_FlyBackTime;

        [JsonProperty("HasGravity")] private bool m_HasGravity = true;
        [JsonIgnore] public bool HasGravity => m_HasGravity;

        [JsonProperty("OnGrabSignalConnector")] private SignalConnector m_OnGrabSignalConnector = new SignalConnector(SignalTypes.Unknown, SignalTypes.Bool);
        [JsonIgnore] public SignalConnector OnGrabSignalConnector => m_OnGrabSignalConnector;

        /// <summary>Child index paths (root index first) of the model parts exposed as objects.</summary>
        [JsonProperty("ExposedChildrenIndexPaths")] private List<int[]> m_ExposedChildrenIndexPaths = new List<int[]>();

        [JsonIgnore] private Vector3 m_FlyBackPosition;
        [JsonIgnore] private Quaternion m_FlyBackRotation = Quaternion.identity;

        public override List<string> GetAssetReferences()
        {
            List<string> references = new List<string>();
            if (IsAssetGuid(m_AssetGuid)) references.Add(m_AssetGuid);
            if (IsAssetGuid(m_MaterialAssetGuid)) references.Add(m_MaterialAssetGuid);
            // With neither guid set, the result is null, not an empty list.
            return references.Count > 0 ? references : null;
        }

        public override void AfterDeserialization()
        {
            // Applying settings here replays the saved state onto the freshly built hierarchy.
            ApplyMaterial();
            ApplyGravity();
            ExposeChildren();
            m_OnGrabSignalConnector.Setup();
            // The fly-back home is wherever the object stands when loading finishes.
            SetFlyBackTransform(transform);
        }

        public void SetGuid(Guid assetGuid)
        {
            m_AssetGuid = assetGuid.ToString();
        }

        public void ChangeMaterial(Guid materialAssetGuid)
        {
            m_MaterialAssetGuid = materialAssetGuid.ToString();
            ApplyMaterial();
        }

        public void ChangeObjectType(VisualObjectTypes objectType)
        {
            m_ObjectType = objectType;
        }

        public void ToggleFlyBack(bool flyBack) => m_FlyBack = flyBack;

        public void SetFlyBack(bool flyBack) => m_FlyBack = flyBack;

        public void ChangeFlyBackDelay(float delay) => m_FlyBackDelay = delay;

        public void ChangeFlyBackTime(float time) => m_FlyBackTime = time;

        public void SetGravity(bool hasGravity)
        {
            m_HasGravity = hasGravity;
            ApplyGravity();
        }

        /// <summary>The place the object flies back to after it was let go.</summary>
        public void SetFlyBackTransform(Transform home)
        {
            m_FlyBackPosition = home.position;
            m_FlyBackRotation = home.rotation;
        }

        public void StopFlyBackCoroutine()
        {
            // the fly back is the only coroutine of this component
            StopAllCoroutines();
        }

        /// <summary>Makes the model parts at these child index paths objects of their own (and the others not).</summary>
        public void SetExposedChildrenIndexPaths(List<int[]> exposedChildrenIndexPaths)
        {
            // Without an identifier nothing changes; the new paths are not even stored.
            ObjectIdentifierData identifier = GetComponent<ObjectIdentifierData>();
            if (identifier == null)
            {
                return;
            }

            // The old parts must be resolved before the paths are replaced, because
            // FindExposedChildren reads the field.
            List<Transform> oldChildren = FindExposedChildren();
            m_ExposedChildrenIndexPaths = exposedChildrenIndexPaths ?? new List<int[]>();
            List<Transform> newChildren = FindExposedChildren();

            identifier.ExposedChildGuids.Clear();
            foreach (Transform child in newChildren)
            {
                // A path that does not resolve yields null and still gets a fresh guid, so guid
                // indices keep matching path indices.
                ObjectIdentifierData childIdentifier = child == null ? null : child.GetComponent<ObjectIdentifierData>();
                // A part that was already exposed keeps its guid, so anything pointing at it still
                // finds it.
                identifier.ExposedChildGuids.Add(childIdentifier != null ? childIdentifier.GuidString : System.Guid.NewGuid().ToString());
            }

            foreach (Transform child in oldChildren)
            {
                // Only parts that dropped out of the new set lose their data components.
                if (child != null && !newChildren.Contains(child))
                {
                    foreach (DataComponentBase component in child.GetComponents<DataComponentBase>())
                    {
                        Destroy(component);
                    }
                }
            }

            ExposeChildren();
        }

        private void ExposeChildren()
        {
            ObjectIdentifierData identifier = GetComponent<ObjectIdentifierData>();
            if (identifier == null)
            {
                return;
            }

            List<Transform> children = FindExposedChildren();
            for (int i = 0; i < children.Count; i++)
            {
                Transform child = children[i];
                // A path holding only the root index resolves to this transform, which is never
                // exposed as a part.
                if (child == null || child == transform)
                {
                    continue;
                }

                if (identifier.ExposedChildGuids.Count <= i)
                {
                    identifier.ExposedChildGuids.Add(System.Guid.NewGuid().ToString());
                }

                ObjectIdentifierData childIdentifier = child.GetComponent<ObjectIdentifierData>();
                if (childIdentifier == null) childIdentifier = child.gameObject.AddComponent<ObjectIdentifierData>();
                // Each run sets the part's guid from the parent's list, so the part keeps the same
                // guid across loads.
                childIdentifier.ChangeGuid(Guid.Parse(identifier.ExposedChildGuids[i]));
                childIdentifier.SetExposedChildOf(identifier);
                childIdentifier.ChangeName(child.name);
                if (child.GetComponent<VisibilityData>() == null) child.gameObject.AddComponent<VisibilityData>();
                if (child.GetComponent<TransformData>() == null) child.gameObject.AddComponent<TransformData>();
                // Without an ObjectManager instance, the part is set up but not registered.
                ObjectManager.Instance?.RegisterObject(childIdentifier);
            }
        }

        private List<Transform> FindExposedChildren()
        {
            List<Transform> children = new List<Transform>();
            foreach (int[] indexPath in m_ExposedChildrenIndexPaths)
            {
                // Index 0 stands for the root and is skipped. For example, [0, 2, 1] resolves to
                // GetChild(2).GetChild(1).
                Transform child = transform;
                for (int i = 1; i < indexPath.Length && child != null; i++)
                {
                    // An index outside the child count ends the walk with null. The null is still
                    // added to the list, keeping it aligned with the paths.
                    child = indexPath[i] < child.childCount ? child.GetChild(indexPath[i]) : null;
                }
                children.Add(child);
            }
            return children;
        }

        private void ApplyMaterial()
        {
            Material material = GetObjectFromAssetGuid<Material>(m_MaterialAssetGuid);
            if (material == null)
            {
                // When no material comes back, the renderers keep their current materials.
                return;
            }

            foreach (Renderer renderer in GetComponentsInChildren<Renderer>(true))
            {
                Material[] materials = new Material[renderer.sharedMaterials.Length];
                for (int i = 0; i < materials.Length; i++)
                {
                    materials[i] = material;
                }
                // Every slot gets the same material and the slot count is kept. For example, three
                // submeshes get three copies. A renderer without slots gets one.
                renderer.sharedMaterials = materials.Length > 0 ? materials : new[] { material };
            }
        }

        private void ApplyGravity()
        {
            Rigidbody body = GetComponent<Rigidbody>();
            // Without a Rigidbody, the gravity setting is only stored.
            if (body != null)
            {
                body.useGravity = m_HasGravity;
            }
        }

        /// <summary>
        /// Guid.Empty and unparsable strings both count as no asset.
        /// </summary>
        private static bool IsAssetGuid(string guid) => Guid.TryParse(guid, out Guid id) && id != Guid.Empty;
    }
}

using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using WorldBuilder.Misc;
using WorldBuilder.Nodes;

namespace WorldBuilder.Core.Components
{
    /// <summary>
    /// Trigger zone that snaps one matching world object onto itself while the logic runner is
    /// running. Its hologram is hidden while the field is occupied and shown again when the
    /// occupant leaves.
    /// </summary>
    public class SnapFieldData : TriggerZoneData
    {
        [JsonProperty("SnapFieldType")]
        private SnapFieldTypes m_SnapFieldType;

        [JsonProperty("SnapBehavior")]
        private SnapBehaviors m_SnapBehavior;

        [JsonProperty("Tags")]
        private HashSet<string> m_Tags = new HashSet<string>();

        [JsonProperty("ZoneColor")]
        private Color m_ZoneColor = new Color(1f, 0.5f, 0f, 0.35f);

        [JsonProperty("AssetGuid")]
        private string m_AssetGuid = "";

        [JsonProperty("ObjectGuid")]
        private string m_ObjectGuid = "";

        [JsonProperty("ShowHologram")]
        private bool m_ShowHologram = true;

        [JsonIgnore]
        public SnapFieldTypes SnapFieldType => m_SnapFieldType;

        [JsonIgnore]
        public SnapBehaviors SnapBehavior => m_SnapBehavior;

        [JsonIgnore]
        public HashSet<string> Tags => m_Tags;

        [JsonIgnore]
        public override Color Color => m_ZoneColor;

        [JsonIgnore]
        public string AssetGuid => m_AssetGuid;

        [JsonIgnore]
        public string ObjectGuid => m_ObjectGuid;

        [JsonIgnore]
        public bool ShowHologram => m_ShowHologram;

        [JsonIgnore]
        private OccupyingObject m_OccupyingObject;

        [JsonIgnore]
        private bool m_AvoidExit;

        [JsonIgnore]
        private Coroutine m_AvoidExitDirectlyAfterSnapCoroutine;

        [Serializable]
        public enum SnapFieldTypes
        {
            Zone,
            Asset,
            Object
        }

        [Serializable]
        public enum SnapBehaviors
        {
            /// <summary>
            /// Each uppercase alias shares the value of the member before it, so the values run
            /// 0,0,1,1,2,2,3,3. Reordering or inserting members changes the stored numbers.
            /// </summary>
            All, ALL = All,
            TagsEqual, TAGS_EQUAL = TagsEqual,
            TagsAny, TAGS_ANY = TagsAny,
            TagsContainedIn, TAGS_CONTAINIED_IN = TagsContainedIn
        }

        [JsonIgnore]
        protected override bool HasRenderer => m_ShowHologram;

        public void ChangeSnapFieldType(SnapFieldTypes type)
        {
            m_SnapFieldType = type;
            RecreateVisual();
        }

        public void ChangeSnapBehavior(SnapBehaviors behavior)
        {
            // No rebuild is needed, because the behavior is read on the next enter.
            m_SnapBehavior = behavior;
        }

        public void ChangeZoneColor(Color color)
        {
            m_ZoneColor = color;
            // Recolors the existing visual without rebuilding it.
            SetColor(m_Visual);
        }

        public void ChangeAssetGuid(Guid guid)
        {
            m_AssetGuid = guid.ToString();
            RecreateVisual();
        }

        public void ChangeObjectGuid(Guid guid)
        {
            m_ObjectGuid = guid.ToString();
            RecreateVisual();
        }

        public void ChangeShowHologram(bool show)
        {
            // Only read when a visual is built. No rebuild happens here.
            m_ShowHologram = show;
        }

        protected override void OnTriggerEnter(Collider other)
        {
            if (!enabled)
                return;

            // Requires a scene object named LogicRunner with an ILogicRunner component. No
            // snapping happens while logic is not running.
            bool isRunning = GameObject.Find("LogicRunner").GetComponent<ILogicRunner>().IsRunning;
            if (!isRunning)
                return;

            // only collide with an identifiable object that looks like a world object (not an exposed child)
            ObjectIdentifierData otherData = other.GetComponentInParent<ObjectIdentifierData>();
            if (otherData == null)
                return;
            if (otherData.IsExposedChild)
                return;

            // we can only hold one object
            if (m_OccupyingObject != null)
                return;

            // abort if no valid snapping
            if (!IsSnappingValid(otherData))
                return;

            // The occupant is recorded before it is moved, so an exit caused by the move matches
            // this object.
            m_OccupyingObject = new OccupyingObject();
            m_OccupyingObject.ObjectData = otherData;

            // The grab is released before the object is moved and frozen.
            ReleaseGrabbableOnSnap(other);

            // get proper transform component handling spawn position with pivot offset
            // order is important, first set rotation, then set position! otherwise pivot offset will not be respected!
            Vector3 centerPosition = gameObject.GetComponent<TransformData>().Center;
            TransformData otherTransform = otherData.gameObject.GetComponent<TransformData>();
            otherTransform.transform.position = transform.position;
            otherTransform.transform.rotation = transform.rotation;
            otherTransform.ChangeCenterPosition(centerPosition);

            // make sure the other object does not move freely
            Rigidbody rigidbody = other.GetComponentInParent<Rigidbody>();
            // Gravity is switched off and all motion is zeroed, so the snapped object stays at the
            // field's pose.
            rigidbody.useGravity = false;
            rigidbody.velocity = Vector3.zero;
            rigidbody.angularVelocity = Vector3.zero;
            // Save the kinematic flag before forcing it on, so the exit can restore it.
            m_OccupyingObject.RigidbodyKinematicStateBeforeSnap = rigidbody.isKinematic;
            rigidbody.isKinematic = true;

            // trigger events
            m_OnTriggerEnterAction?.Invoke();
            m_ObjectSignalConnector.SetObject(otherData);

            // use current object position as fly-back-home position for drag and drop functionality
            VisualObjectData otherVisualObjectData = other.GetComponentInParent<VisualObjectData>();
            // The field becomes the fly-back target, so a dragged-away object returns here.
            otherVisualObjectData?.SetFlyBackTransform(transform);
            otherVisualObjectData?.StopFlyBackCoroutine();

            // hide visual renderers while snapping
            ShowVisualRenderers(false);

            // Restart the window so that a new snap always gets the full three frames of exit
            // suppression.
            if (m_AvoidExitDirectlyAfterSnapCoroutine != null)
                StopCoroutine(m_AvoidExitDirectlyAfterSnapCoroutine);

            m_AvoidExitDirectlyAfterSnapCoroutine = StartCoroutine(AvoidExitDirectlyAfterSnap());
        }

        private void OnTriggerExit(Collider other)
        {
            if (!enabled)
                return;

            // Exits during the few frames after a snap are ignored, because repositioning can
            // briefly push the occupant's collider out of the zone.
            if (m_AvoidExit)
                return;

            bool isRunning = GameObject.Find("LogicRunner").GetComponent<ILogicRunner>().IsRunning;
            if (!isRunning)
                return;

            // only collide with an identifiable object that looks like a world object (not an exposed child)
            ObjectIdentifierData otherData = other.GetComponentInParent<ObjectIdentifierData>();
            if (otherData == null)
                return;
            if (otherData.IsExposedChild)
                return;

            if (m_OccupyingObject == null)
                return;

            if (m_OccupyingObject.ObjectData == null)
                return;

            // Only the occupant leaving frees the field. Other objects passing through do not.
            if (otherData != m_OccupyingObject.ObjectData)
                return;

            // This must run before the occupant is cleared, because it reads the saved kinematic
            // state.
            RestoreStateFromBeforeSnap(other);
            m_OccupyingObject = null;

            ShowVisualRenderers(true);
        }

        protected override GameObject CreateVisual()
        {
            GameObject visualObject = GenerateHologram();
            SetColor(visualObject);
            return visualObject;
        }

        private bool IsSnappingValid(ObjectIdentifierData otherObject)
        {
            bool isValidSnap;

            // Any type other than Zone or Asset is handled as Object.
            if (m_SnapFieldType == SnapFieldTypes.Zone)
                isValidSnap = HandleZone(otherObject);
            else if (m_SnapFieldType == SnapFieldTypes.Asset)
                isValidSnap = HandleAsset(otherObject);
            else
                isValidSnap = HandleObject(otherObject);

            return isValidSnap;
        }

        private bool HandleZone(ObjectIdentifierData otherData)
        {
            return HandleBehavior(otherData);
        }

        private bool HandleAsset(ObjectIdentifierData otherData)
        {
            VisualObjectData otherVisualData = otherData.GetComponent<VisualObjectData>();
            if (otherVisualData == null)
                return false;

            // The asset must match first, and the tag behavior is then applied on top.
            if (otherVisualData.AssetGuid != m_AssetGuid)
                return false;

            return HandleBehavior(otherData);
        }

        private bool HandleObject(ObjectIdentifierData otherData)
        {
            // Object mode matches only on the identifier string. Snap behavior and tags are not
            // checked.
            return otherData.GuidString == m_ObjectGuid;
        }

        private bool HandleBehavior(ObjectIdentifierData otherData)
        {
            // All ignores tags entirely. Every other value falls through to the tag checks below.
            if (m_SnapBehavior == SnapBehaviors.All)
                return true;

            if (m_SnapBehavior == SnapBehaviors.TagsEqual)
                return TagsUtility.IsEqual(m_Tags, otherData.Tags);

            if (m_SnapBehavior == SnapBehaviors.TagsAny)
                return TagsUtility.HasOverlap(m_Tags, otherData.Tags);

            // m_SnapBehavior is TagsContainedIn at this point
            return TagsUtility.IsContainedIn(m_Tags, otherData.Tags);
        }

        // make sure that this object is released fully concerning the grab interaction component (END OF GRAB)
        private void ReleaseGrabbableOnSnap(Collider other)
        {
            IMouseGrabbable otherGrabbable = other.GetComponentInParent<IMouseGrabbable>();
            otherGrabbable?.Release();
        }

        private void RestoreStateFromBeforeSnap(Collider other)
        {
            VisualObjectData otherData = other.GetComponentInParent<VisualObjectData>();
            Rigidbody rigidbody = other.GetComponentInParent<Rigidbody>();
            // Nothing is restored when the object has no VisualObjectData.
            if (otherData != null)
            {
                // If no state was recorded, fall back to non-kinematic. Gravity comes from the
                // object's own setting, not from the saved state.
                if (m_OccupyingObject.RigidbodyKinematicStateBeforeSnap != null)
                    rigidbody.isKinematic = m_OccupyingObject.RigidbodyKinematicStateBeforeSnap.Value;
                else
                    rigidbody.isKinematic = false;

                rigidbody.useGravity = otherData.HasGravity;
            }
        }

        private GameObject GenerateHologram()
        {
            if (m_SnapFieldType == SnapFieldTypes.Object)
                return CloneObject();

            if (m_SnapFieldType == SnapFieldTypes.Asset)
                return SpawnAsset();

            // if m_SnapFieldType is Zone at this point, return cube
            return CreateCube();
        }

        private GameObject SpawnAsset()
        {
            // An empty or malformed asset id yields no visual.
            bool isValidGuid = Guid.TryParse(m_AssetGuid, out var assetGuid);
            if (!isValidGuid)
                return null;

            GameObject prefab = this.GetObjectFromAssetGuid<GameObject>(assetGuid);
            if (prefab == null)
                return null;

            TransformData transformData = gameObject.GetComponent<TransformData>();
            if (transformData == null)
                return null;

            Vector3 newObjectPosition = transformData.Center;
            GameObject instantiatedPrefab = Instantiate(prefab, newObjectPosition, Quaternion.identity);
            instantiatedPrefab.transform.SetParent(transform);

            // get proper transform component handling spawn position with pivot offset
            // order is important, first set rotation, then set position! otherwise pivot offset will not be respected!
            instantiatedPrefab.transform.position = newObjectPosition;
            instantiatedPrefab.transform.rotation = transform.rotation;
            // The offset is applied in the field's rotated frame. For example, an offset of
            // (0,1,0) with the field turned 90° about Z moves the hologram one unit along world
            // -X.
            instantiatedPrefab.transform.Translate(transformData.CenterOffset, Space.Self);

            // set all colliders to be trigger colliders
            Collider[] instantiatedPrefabColliders = instantiatedPrefab.GetComponentsInChildren<Collider>();
            foreach (Collider instantiatedPrefabCollider in instantiatedPrefabColliders)
            {
                // Unity only allows convex mesh colliders to be triggers, so convex is set before
                // isTrigger.
                if (instantiatedPrefabCollider is MeshCollider instantiatedPrefabMeshCollider)
                    instantiatedPrefabMeshCollider.convex = true;
                // Every hologram collider is a trigger, so the hologram never physically blocks
                // objects.
                instantiatedPrefabCollider.isTrigger = true;
            }

            return instantiatedPrefab;
        }

        private GameObject CloneObject()
        {
            ObjectIdentifierData otherIdentifierData = ObjectManager.Instance.GetObjectIdentifierData(m_ObjectGuid);
            if (otherIdentifierData == null)
                return null;

            VisualObjectData otherVisualObjectData = otherIdentifierData.gameObject.GetComponent<VisualObjectData>();
            if (otherVisualObjectData == null)
                return null;

            // The hologram copies only meshes and transforms, not the source's components. Trigger
            // zones contribute no mesh.
            GameObject clonedObject = new GameObject("SnapFieldVisual_" + otherIdentifierData.gameObject.name);
            MeshFilter otherMeshFilter = otherIdentifierData.gameObject.GetComponent<MeshFilter>();
            bool hasMesh = otherMeshFilter != null && otherMeshFilter.sharedMesh != null;
            bool objectIsNotTriggerZone = otherIdentifierData.gameObject.GetComponent<TriggerZoneData>() == null;
            if (hasMesh && objectIsNotTriggerZone)
                AddMeshToClonedObject(clonedObject, otherMeshFilter);

            // Recursively clone all children
            CloneChildrenRecursively(otherIdentifierData.transform, clonedObject.transform);

            // get proper transform component handling spawn position with pivot offset
            // order is important, first set rotation, then set position! otherwise pivot offset will not be respected!
            Vector3 newObjectPosition = gameObject.GetComponent<TransformData>().Center;
            TransformData otherObjectTransform = otherIdentifierData.GetComponent<TransformData>();
            clonedObject.transform.SetParent(transform);
            clonedObject.transform.position = newObjectPosition;
            clonedObject.transform.rotation = transform.rotation;
            clonedObject.transform.localScale = otherIdentifierData.transform.localScale;
            clonedObject.transform.Translate(otherObjectTransform.CenterOffset, Space.Self);

            return clonedObject;
        }

        private void CloneChildrenRecursively(Transform original, Transform clone)
        {
            foreach (Transform child in original)
            {
                // Inactive children and children with their own identifier are skipped together
                // with their whole subtree, because recursion happens only after these checks.
                if (child.gameObject.activeInHierarchy == false)
                    continue;

                bool isExposedChild = child.GetComponent<ObjectIdentifierData>() != null;
                if (isExposedChild)
                    continue;

                MeshFilter originalMeshFilter = child.GetComponent<MeshFilter>();
                GameObject clonedChild = new GameObject("SnapFieldVisual_" + child.name);
                clonedChild.transform.SetParent(clone.transform);
                clonedChild.transform.localPosition = child.localPosition;
                clonedChild.transform.localRotation = child.localRotation;
                clonedChild.transform.localScale = child.localScale;
                bool hasMesh = originalMeshFilter != null && originalMeshFilter.sharedMesh != null;
                bool objectIsNotTriggerZone = original.gameObject.GetComponent<TriggerZoneData>() == null;
                if (hasMesh && objectIsNotTriggerZone)
                    AddMeshToClonedObject(clonedChild, originalMeshFilter);

                CloneChildrenRecursively(child, clonedChild.transform); // Recursive call for nested children
            }
        }

        private void AddMeshToClonedObject(GameObject clone, MeshFilter originalMeshFilter)
        {
            // Add a new MeshFilter and copy the mesh from the original
            MeshFilter newMeshFilter = clone.AddComponent<MeshFilter>();
            Mesh originalMesh = originalMeshFilter.sharedMesh;
            // The mesh is duplicated so the hologram does not share the source's mesh instance.
            Mesh duplicatedMesh = Instantiate(originalMesh);
            newMeshFilter.sharedMesh = duplicatedMesh;

            // Add a MeshCollider to the cloned object
            MeshCollider meshCollider = clone.AddComponent<MeshCollider>();
            meshCollider.convex = true;
            meshCollider.isTrigger = true;

            // Add additional renderer for hologram
            if (HasRenderer)
            {
                MeshRenderer meshRenderer = clone.AddComponent<MeshRenderer>(); ;
                meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                Renderer originalRenderer = originalMeshFilter.GetComponent<Renderer>();
                // The new array matches the source's material slot count, and its entries are left
                // empty here.
                Material[] newMaterials = new Material[originalRenderer.materials.Length];
                meshRenderer.materials = newMaterials;
            }
        }

        /// <summary>
        /// Destroy is deferred to the end of the frame, so the old visual still exists briefly
        /// alongside the new one.
        /// </summary>
        private void RecreateVisual()
        {
            if (m_Visual != null)
                Destroy(m_Visual);

            m_Visual = CreateVisual();
        }

        private void ShowVisualRenderers(bool show)
        {
            if (m_Visual == null)
                return;

            Renderer[] renderers = m_Visual.GetComponentsInChildren<Renderer>();
            if (renderers != null && renderers.Length > 0)
            {
                foreach (Renderer renderer in renderers)
                {
                    renderer.enabled = show;
                }
            }
        }

        /// <summary>
        /// Suppresses exit handling for three frames after a snap, so the occupant can settle into
        /// position.
        /// </summary>
        private IEnumerator AvoidExitDirectlyAfterSnap()
        {
            // eventually we need more frames for the rider script to apply correct positioning,
            // so it is safer to use 3 frames
            m_AvoidExit = true;
            yield return null;
            yield return null;
            yield return null;
            m_AvoidExit = false;
        }

        private class OccupyingObject
        {
            public ObjectIdentifierData ObjectData;
            public bool? RigidbodyKinematicStateBeforeSnap;
        }
    }
}

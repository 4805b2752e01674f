using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace WorldBuilder.Core.Components
{
    /// <summary>
    /// Identity of an object of the location: guid, name, tags, its parent object and its exposed children
    /// (parts of a model made into objects of their own, see VisualObjectData). Registered with the ObjectManager.
    /// </summary>
    public class ObjectIdentifierData : DataComponentBase
    {
        /// <summary>
        /// Each new component gets a fresh guid; loading overwrites it with the saved one.
        /// </summary>
        [JsonProperty("Guid")] private string m_GuidString = System.Guid.NewGuid().ToString();
        [JsonIgnore] public string GuidString => m_GuidString;
        /// <summary>
        /// Parses on every access; throws FormatException if the stored string is not a guid.
        /// </summary>
        [JsonIgnore] public Guid Guid => System.Guid.Parse(m_GuidString);

        [JsonProperty("Name")] private string m_Name = "";
        [JsonIgnore] public string Name => m_Name;

        [JsonProperty("Tags")] private HashSet<string> m_Tags = new HashSet<string>();
        [JsonIgnore] public HashSet<string> Tags => m_Tags;

        /// <summary>
        /// Empty for a root object.
        /// </summary>
        [JsonProperty("ParentGuid")] private string m_ParentGuid = "";
        [JsonIgnore] public string ParentGuidAsString => m_ParentGuid;

        [JsonProperty("IsExposedChild")] private bool m_IsExposedChild;
        [JsonIgnore] public bool IsExposedChild => m_IsExposedChild;

        [JsonProperty("ExposedChildGuids")] private List<string> m_ExposedChildGuids = new List<string>();
        [JsonIgnore] public List<string> ExposedChildGuids => m_ExposedChildGuids;
        [JsonIgnore] public bool HasExposedChild => m_ExposedChildGuids.Count > 0;

        /// <summary>False while another component (knob, slider) holds this object as its handle.</summary>
        [JsonIgnore] private bool m_ReconstructParent = true;

        public override void AfterDeserialization()
        {
            // An empty saved name keeps the GameObject's current name.
            if (!string.IsNullOrEmpty(m_Name))
            {
                gameObject.name = m_Name;
            }
            // Without an ObjectManager nothing is registered; registering twice is ignored by the
            // manager.
            ObjectManager.Instance?.RegisterObject(this);
        }

        private void OnDestroy()
        {
            ObjectManager.Instance?.DeregisterObject(this);
        }

        public void ChangeName(string name)
        {
            m_Name = name;
            gameObject.name = name;
            ObjectManager.Instance?.NotifyObjectsChanged();
        }

        public void ChangeGuid(Guid guid)
        {
            // The manager compares GuidString on each lookup, so the same registered object is
            // found by the new guid.
            m_GuidString = guid.ToString();
        }

        /// <summary>Makes this object a child of the parent object (null: a root object), keeping its world pose.</summary>
        public void SetParent(ObjectIdentifierData parent)
        {
            m_ParentGuid = parent == null ? "" : parent.GuidString;
            transform.SetParent(parent == null ? null : parent.transform, true);
            ObjectManager.Instance?.NotifyObjectsChanged();
        }

        public void SetReconstructParent(bool reconstructParent)
        {
            m_ReconstructParent = reconstructParent;
        }

        /// <summary>After loading: puts this object under its saved parent object again.</summary>
        public void ReconstructParents()
        {
            // Skipped while a knob or slider holds this object as its handle, for exposed children
            // and for root objects.
            if (!m_ReconstructParent || m_IsExposedChild || string.IsNullOrEmpty(m_ParentGuid))
            {
                return;
            }

            ObjectIdentifierData parent = ObjectManager.Instance?.GetObjectIdentifierData(m_ParentGuid);
            // A parent that is not registered leaves the object where it is.
            if (parent != null)
            {
                transform.SetParent(parent.transform, true);
            }
        }

        /// <summary>Marks this object as an exposed child of the parent object (it is rebuilt by the parent, not saved itself).</summary>
        internal void SetExposedChildOf(ObjectIdentifierData parent)
        {
            // Only the data is marked; the transform is not reparented here.
            m_IsExposedChild = true;
            m_ParentGuid = parent.GuidString;
        }
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;

namespace WorldBuilder.Core.Components
{
    /// <summary>
    /// Registry of the objects (ObjectIdentifierData) of the loaded location: placing, pasting and loading register
    /// them, deleting and cutting deregister them; the hierarchy, signals and nodes find objects here by guid.
    /// </summary>
    public class ObjectManager : MonoBehaviour
    {
        public static ObjectManager Instance { get; private set; }

        private readonly List<ObjectIdentifierData> m_Objects = new List<ObjectIdentifierData>();
        public List<ObjectIdentifierData> Objects => m_Objects;

        public event Action OnLocationObjectsChanged;

        private void Awake()
        {
            // The last ObjectManager to wake becomes Instance.
            Instance = this;
        }

        private void OnDestroy()
        {
            // Clears Instance only if it still points here, so a newer manager is not unset.
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public void RegisterObject(ObjectIdentifierData objectIdentifierData)
        {
            // Null and duplicate registrations are ignored without raising the event.
            if (objectIdentifierData == null || m_Objects.Contains(objectIdentifierData))
            {
                return;
            }
            m_Objects.Add(objectIdentifierData);
            NotifyObjectsChanged();
        }

        public void DeregisterObject(ObjectIdentifierData objectIdentifierData)
        {
            // Raises the event only if the object was in the list.
            if (m_Objects.Remove(objectIdentifierData))
            {
                NotifyObjectsChanged();
            }
        }

        public void ClearAllObjects()
        {
            m_Objects.Clear();
            NotifyObjectsChanged();
        }

        public ObjectIdentifierData GetObjectIdentifierData(string guid)
        {
            // Null or empty guid gives null; destroyed entries compare equal to null in Unity and
            // are skipped.
            return string.IsNullOrEmpty(guid) ? null : m_Objects.Find(o => o != null && o.GuidString == guid);
        }

        public ObjectIdentifierData GetObjectIdentifierData(Guid guid)
        {
            // Compares text, so stored guids must use Guid.ToString's default format to match.
            return GetObjectIdentifierData(guid.ToString());
        }

        /// <summary>The objects that carry a component of the given type (all objects for null).</summary>
        public List<ObjectIdentifierData> GetList(Type filterDataType)
        {
            return m_Objects.FindAll(o => o != null && (filterDataType == null || o.GetComponent(filterDataType) != null));
        }

        internal void NotifyObjectsChanged()
        {
            OnLocationObjectsChanged?.Invoke();
        }
    }
}

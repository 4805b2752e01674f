using System.Runtime.Serialization;
using Newtonsoft.Json;
using UnityEngine;

namespace WorldBuilder.Core.Components
{
    /// <summary>
    /// Position, rotation and scale of an object of the location, saved from its transform. The center offset is the
    /// offset of the pivot from the object's center (in the object's rotation), used to place objects by their center.
    /// </summary>
    public class TransformData : DataComponentBase
    {
        [JsonProperty("Position")] private Vector3 m_Position;
        /// <summary>
        /// This is the last saved or set value. It lags the transform after gizmos or the logic
        /// move it; WorldPosition is live.
        /// </summary>
        [JsonIgnore] public Vector3 SerializedPosition => m_Position;
        [JsonIgnore] public Vector3 WorldPosition => transform.position;

        [JsonProperty("Rotation")] private Vector3 m_Rotation;
        [JsonIgnore] public Vector3 Rotation => transform.eulerAngles;

        [JsonProperty("Scale")] private Vector3 m_Scale = Vector3.one;
        [JsonIgnore] public Vector3 Scale => transform.localScale;

        [JsonProperty("CenterOffset")] private Vector3 m_CenterOffset;
        [JsonIgnore] public Vector3 CenterOffset => m_CenterOffset;

        /// <summary>
        /// Example: position (0,1,0), no rotation and offset (0,1,0) give a center of (0,0,0).
        /// ChangeCenterPosition applies the inverse.
        /// </summary>
        [JsonIgnore] public Vector3 Center => transform.position - transform.rotation * m_CenterOffset;

        /// <summary>
        /// The center offset is data only; it never moves the transform.
        /// </summary>
        public override void AfterDeserialization()
        {
            transform.position = m_Position;
            transform.eulerAngles = m_Rotation;
            transform.localScale = m_Scale;
        }

        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            // gizmos and the logic move the transform itself
            if (gameObject == null)
            {
                return;
            }
            m_Position = transform.position;
            m_Rotation = transform.eulerAngles;
            m_Scale = transform.localScale;
        }

        public void ChangePosition(Vector3 position)
        {
            m_Position = position;
            transform.position = position;
        }

        public void ChangeRotation(Vector3 rotation)
        {
            m_Rotation = rotation;
            transform.eulerAngles = rotation;
        }

        public void ChangeScale(Vector3 scale)
        {
            m_Scale = scale;
            transform.localScale = scale;
        }

        public void ChangeCenterOffset(Vector3 centerOffset)
        {
            m_CenterOffset = centerOffset;
        }

        /// <summary>Moves the object so that its center lies at the given position.</summary>
        public void ChangeCenterPosition(Vector3 center)
        {
            // Example: center (0,0,0), no rotation and offset (0,1,0) put the pivot at (0,1,0).
            ChangePosition(center + transform.rotation * m_CenterOffset);
        }
    }
}

/*
 * Switches the location-view camera on and off with the view. The first time the view opens, it
 * puts the camera at eye height behind the scene's start point, looking along the start point's
 * forward direction. m_WasPlaced keeps later openings from resetting a camera the user has moved.
 */
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Core;

namespace WorldBuilder
{
    /// <summary>The camera of the location view: shown while the view is open, placed behind the location's start point.</summary>
    public class CameraController : MonoBehaviour, ICameraController
    {
        private const float DISTANCE_BEHIND_START_POINT = 3f;
        private const float EYE_HEIGHT = 1.7f;

        [SerializeField] private Camera m_Camera;

        private bool m_WasPlaced = false;

        public void OnWorldViewOpen(bool open, VisualElement pageRoot)
        {
            m_Camera.enabled = open;
            // Placement happens only once through here, but calling PlaceCameraBehindStartPosition
            // directly re-places the camera at any time.
            if (open && !m_WasPlaced)
                PlaceCameraBehindStartPosition();
        }

        public void PlaceCameraBehindStartPosition()
        {
            StartPointComponent startPoint = FindAnyObjectByType<StartPointComponent>();
            Vector3 position = startPoint != null ? startPoint.transform.position : Vector3.zero;
            Vector3 forward = startPoint != null ? startPoint.transform.forward : Vector3.forward;

            // For example, a start point at the origin facing +Z puts the camera at (0, 1.7, -3).
            // Without a start point, the origin and world forward are used.
            m_Camera.transform.position = position - forward * DISTANCE_BEHIND_START_POINT + Vector3.up * EYE_HEIGHT;
            m_Camera.transform.rotation = Quaternion.LookRotation(forward, Vector3.up);
            m_WasPlaced = true;
        }
    }
}

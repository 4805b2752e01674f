using UnityEngine;

namespace Daltavio.Environments.Runtime
{
    /// <summary>The user's avatar in the player: body, head and hands (rotations as Euler angles).</summary>
    public interface IRig
    {
        /// <summary>
        /// Position and forward belong to the body. Rotations are Euler angles; directions are
        /// vectors.
        /// </summary>
        Vector3 GetPosition();
        Vector3 GetForward();
        Vector3 GetHeadPosition();
        Vector3 GetHeadRotation();
        Vector3 GetGazeDirection();
        Vector3 GetLeftHandPosition();
        Vector3 GetLeftHandRotation();
        Vector3 GetLeftHandDirection();
        Vector3 GetRightHandPosition();
        Vector3 GetRightHandRotation();
        Vector3 GetRightHandDirection();
        /// <summary>
        /// Places the avatar at position, facing forward.
        /// </summary>
        void SetAvatarPosition(Vector3 position, Vector3 forward);
    }
}

/*
 * Caps the application's target frame rate at 60 once, when the component starts.
 */
using UnityEngine;

namespace WorldBuilder.UI
{
    public class FPSLimiter : MonoBehaviour
    {
        private void Start()
        {
            Application.targetFrameRate = 60;
        }
    }
}

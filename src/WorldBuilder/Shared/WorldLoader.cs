/*
 * A component whose Start coroutine waits one frame and then ends without doing any further work.
 */
using System.Collections;
using UnityEngine;
using WorldBuilder.Plugins;

namespace WorldBuilder.Shared
{
    public class WorldLoader : MonoBehaviour
    {
        private IEnumerator Start()
        {
            yield return null;
        }
    }
}

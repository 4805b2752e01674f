/*
 * An empty marker component with no fields or behaviour.
 */
using UnityEngine;
using WorldBuilder.Core.Components;

namespace WorldBuilder.Editor
{
    public class PrefabRoot : MonoBehaviour
    {
    }
}

using Newtonsoft.Json;
using UnityEngine;

namespace WorldBuilder.Core
{
    /// <summary>Where the visitor starts in a location (saved in the location data).</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class StartPointData
    {
        [JsonProperty("Position")] public Vector3 Position;
        [JsonProperty("Rotation")] public Vector3 Rotation;
    }

    /// <summary>The start point's object in the location scene.</summary>
    public class StartPointComponent : MonoBehaviour
    {
        public void SetStartPoint(StartPointData startPointData)
        {
            if (startPointData == null)
                return;

            transform.position = startPointData.Position;
            transform.eulerAngles = startPointData.Rotation;
        }
    }
}

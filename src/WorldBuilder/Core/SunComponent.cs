using Newtonsoft.Json;
using UnityEngine;

namespace WorldBuilder.Core
{
    /// <summary>The sun of a location (saved in the location data).</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class SunData
    {
        [JsonProperty("Rotation")] public Vector3 Rotation = new Vector3(50f, -30f, 0f);
        [JsonProperty("Color")] public Color Color = Color.white;
        [JsonProperty("Intensity")] public float Intensity = 1f;
    }

    /// <summary>The sun light of the location scene.</summary>
    public class SunComponent : MonoBehaviour
    {
        public void ApplyLocationSunData(SunData sunData)
        {
            if (sunData == null)
                return;

            transform.eulerAngles = sunData.Rotation;
            Light sun = GetComponent<Light>();
            if (sun != null)
            {
                sun.color = sunData.Color;
                sun.intensity = sunData.Intensity;
            }
        }
    }
}

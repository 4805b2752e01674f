using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using WorldBuilder.AssetManagment;

namespace CyvaZo.Scripts.Serialization
{
    /// <summary>Writes a colour as its four components.</summary>
    public class ColorConverter : JsonConverter<Color>
    {
        public override void WriteJson(JsonWriter writer, Color value, JsonSerializer serializer)
        {
            // The keys r, g, b and a must match the ones ReadJson reads.
            new JObject { ["r"] = value.r, ["g"] = value.g, ["b"] = value.b, ["a"] = value.a }.WriteTo(writer);
        }

        public override Color ReadJson(JsonReader reader, Type objectType, Color existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            JObject json = JObject.Load(reader);
            // All four components must be present, since casting a missing token to float throws.
            return new Color((float)json["r"], (float)json["g"], (float)json["b"], (float)json["a"]);
        }
    }

    /// <summary>Writes the shader and the values the material creator edits: colour, metallic and smoothness.</summary>
    public class MaterialConverter : JsonConverter<Material>
    {
        public override void WriteJson(JsonWriter writer, Material value, JsonSerializer serializer)
        {
            new JObject
            {
                // The shader is saved by name, so it must be findable by Shader.Find when the file
                // is read back.
                ["Shader"] = value.shader != null ? value.shader.name : null,
                ["Color"] = JToken.FromObject(value.color, serializer),
                ["Metallic"] = value.GetFloat("_Metallic"),
                ["Smoothness"] = value.GetFloat("_Smoothness")
            }.WriteTo(writer);
        }

        /// <summary>
        /// Reached both for a top-level material and for the Material field of WBMaterial, which
        /// may be written as JSON null.
        /// </summary>
        public override Material ReadJson(JsonReader reader, Type objectType, Material existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;
            JObject json = JObject.Load(reader);
            // A missing shader name falls back to URP Lit.
            Material material = new Material(Shader.Find((string)json["Shader"] ?? "Universal Render Pipeline/Lit"));
            // Colour is read through the serializer, so ColorConverter must be registered with it.
            material.color = json["Color"].ToObject<Color>(serializer);
            material.SetFloat("_Metallic", (float)json["Metallic"]);
            material.SetFloat("_Smoothness", (float)json["Smoothness"]);
            return material;
        }
    }

    /// <summary>WBMaterial has no constructor for the serializer: this converter reads its three values and creates it.</summary>
    public class WBMaterialConverter : JsonConverter<WBMaterial>
    {
        public override void WriteJson(JsonWriter writer, WBMaterial value, JsonSerializer serializer)
        {
            new JObject
            {
                // A missing material is written as an explicit JSON null, which
                // MaterialConverter.ReadJson turns back into null.
                ["Material"] = value.Material != null ? JToken.FromObject(value.Material, serializer) : JValue.CreateNull(),
                ["TextureAssetGuid"] = value.TextureAssetGuidAsString,
                ["MaterialSurfaceType"] = (int)value.SurfaceType
            }.WriteTo(writer);
        }

        public override WBMaterial ReadJson(JsonReader reader, Type objectType, WBMaterial existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            JObject json = JObject.Load(reader);
            Material material = json["Material"]?.ToObject<Material>(serializer);
            // The surface type is stored as its integer value, so renaming members keeps old files
            // readable but renumbering them does not.
            var surfaceType = (MaterialHelper.SurfaceType)(int)json["MaterialSurfaceType"];
            // A missing or malformed guid leaves Guid.Empty.
            Guid.TryParse((string)json["TextureAssetGuid"], out Guid textureAssetGuid);
            return new WBMaterial(material, surfaceType, textureAssetGuid);
        }
    }
}

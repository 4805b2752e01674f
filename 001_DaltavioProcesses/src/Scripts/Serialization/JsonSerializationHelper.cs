using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CyvaZo.Scripts.Serialization;
using UnityEngine;
using WorldBuilder.Core;

namespace Scripts.Serialization
{
    public static class JsonSerializationHelper
    {
        /// <summary>
        /// The settings of the location, asset and copy-paste files: only [JsonProperty] members are written,
        /// objects whose type differs from the declared one carry their type (data components), and Unity's
        /// math structs are written as their fields; material files (WBMaterial) go through the material converters.
        /// </summary>
        public static JsonSerializerSettings CreateJsonSerializerSettings()
        {
            return new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Auto,
                ContractResolver = new JsonPropertyOnlyContractResolver(),
                Converters = { new UnityStructConverter(), new MaterialConverter(), new WBMaterialConverter() }
            };
        }

        /// <summary>Writes Vector2/3/4, their Int forms, Quaternion and Color(32) as their public fields (they have no [JsonProperty]).</summary>
        private class UnityStructConverter : JsonConverter
        {
            private static readonly HashSet<Type> s_Types = new HashSet<Type>
            {
                typeof(Vector2), typeof(Vector3), typeof(Vector4), typeof(Vector2Int), typeof(Vector3Int),
                typeof(Quaternion), typeof(Color), typeof(Color32)
            };

            public override bool CanConvert(Type objectType)
            {
                return s_Types.Contains(objectType);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteStartObject();

                foreach (FieldInfo field in value.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    writer.WritePropertyName(field.Name);
                    serializer.Serialize(writer, field.GetValue(value));
                }

                writer.WriteEndObject();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                object value = Activator.CreateInstance(objectType);
                JObject json = JObject.Load(reader);

                foreach (FieldInfo field in objectType.GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (json.TryGetValue(field.Name, out JToken token))
                        field.SetValue(value, token.ToObject(field.FieldType));
                }

                return value;
            }
        }
    }
}

/*
 * Builds the Json.NET settings shared by the save files and supplies a converter for Unity's
 * vector, quaternion and color structs. The converter writes each struct as a JSON object keyed by
 * member name and reads it back by name. Names missing from the JSON keep their zero value.
 * Vector2Int and Vector3Int have no public fields, so for them it falls back to their settable
 * public properties.
 */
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

        /// <summary>Writes Vector2/3/4, Quaternion and Color(32) as their public fields, and the Int forms as their settable properties (they have no [JsonProperty]).</summary>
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

                // Vector3 yields x, y and z, so it is written as {"x":1,"y":2,"z":3}. Static
                // members such as Vector3.zero are left out by BindingFlags.Instance.
                FieldInfo[] fields = value.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
                foreach (FieldInfo field in fields)
                {
                    writer.WritePropertyName(field.Name);
                    serializer.Serialize(writer, field.GetValue(value));
                }

                // Only Vector2Int and Vector3Int reach this branch, since every other listed type
                // has public fields. Read-only properties such as magnitude are skipped by the
                // CanWrite test.
                if (fields.Length == 0)
                {
                    foreach (PropertyInfo property in value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    {
                        // The indexer this[int] is settable but takes an index, so GetValue
                        // without one would throw; it is skipped here.
                        if (!property.CanWrite || property.GetIndexParameters().Length != 0)
                            continue;
                        writer.WritePropertyName(property.Name);
                        serializer.Serialize(writer, property.GetValue(value));
                    }
                }

                writer.WriteEndObject();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                // The struct is kept boxed as object, so FieldInfo.SetValue and
                // PropertyInfo.SetValue change the box that is returned. For example, {"x":1} read
                // as a Vector3 gives (1, 0, 0).
                object value = Activator.CreateInstance(objectType);
                JObject json = JObject.Load(reader);

                FieldInfo[] fields = objectType.GetFields(BindingFlags.Public | BindingFlags.Instance);
                foreach (FieldInfo field in fields)
                {
                    if (json.TryGetValue(field.Name, out JToken token))
                        field.SetValue(value, token.ToObject(field.FieldType));
                }

                // The same field-or-property split as in WriteJson, so each type reads back the
                // members it wrote.
                if (fields.Length == 0)
                {
                    foreach (PropertyInfo property in objectType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    {
                        if (!property.CanWrite || property.GetIndexParameters().Length != 0)
                            continue;
                        if (json.TryGetValue(property.Name, out JToken token))
                            property.SetValue(value, token.ToObject(property.PropertyType));
                    }
                }

                return value;
            }
        }
    }
}

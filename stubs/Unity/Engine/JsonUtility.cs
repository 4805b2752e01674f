// Stand-in for UnityEngine.JsonUtility (Unity engine; see README "Stand-ins"), with Unity's field rules: public fields and
// [SerializeField] private ones (not readonly, not [NonSerialized], no properties); nested [Serializable] types, arrays and
// List<T>; enums as numbers; a null string or list is written empty and a null serializable object as its defaults;
// fields missing from the JSON keep their values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	public static class JsonUtility
	{
		public static string ToJson(object obj) => ToJson(obj, false);
		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return "";
			if (IsLeaf(obj.GetType()) || obj is IList) throw new ArgumentException("JsonUtility.ToJson: the object must be a class or struct, not a primitive, string, array or list.");
			using var stream = new MemoryStream();
			using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint, IndentSize = 4, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
				WriteObject(writer, obj, obj.GetType(), 0);
			return Encoding.UTF8.GetString(stream.ToArray());
		}

		public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) return null;
			if (type == null) throw new ArgumentNullException(nameof(type));
			if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
			if (IsLeaf(type) || typeof(IList).IsAssignableFrom(type)) throw new ArgumentException("JSON must represent an object type.");
			object target = Activator.CreateInstance(type, true);
			FromJsonOverwrite(json, target);
			return target;
		}

		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			if (string.IsNullOrEmpty(json)) return;
			if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
			using JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
			if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON parse error: The document root must be an object.");
			ReadObject(doc.RootElement, objectToOverwrite, 0);
		}

		#region Rules

		static bool IsLeaf(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal);

		static IEnumerable<FieldInfo> Fields(Type type)
		{
			var chain = new Stack<Type>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(ValueType); t = t.BaseType)
				chain.Push(t);
			foreach (Type t in chain)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Supported(f.FieldType, true))
						yield return f;
		}

		static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

		static bool Supported(Type t, bool allowCollection)
		{
			if (IsLeaf(t) || typeof(Object).IsAssignableFrom(t)) return true;
			Type element = ElementType(t);
			if (element != null) return allowCollection && (t.IsArray ? t.GetArrayRank() == 1 : true) && Supported(element, false);
			if (t.IsGenericType || t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t)) return false;
			return t.Namespace == "UnityEngine" && t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false);
		}

		#endregion

		#region Writing

		static void WriteObject(Utf8JsonWriter w, object obj, Type type, int depth)
		{
			w.WriteStartObject();
			if (depth <= 10)
				foreach (FieldInfo f in Fields(type))
				{
					w.WritePropertyName(f.Name);
					WriteValue(w, obj == null ? null : f.GetValue(obj), f.FieldType, depth + 1);
				}
			w.WriteEndObject();
		}

		static void WriteValue(Utf8JsonWriter w, object value, Type type, int depth)
		{
			if (type == typeof(string)) { w.WriteStringValue((string)value ?? ""); return; }
			if (type == typeof(bool)) { w.WriteBooleanValue((bool)value); return; }
			if (type == typeof(float)) { float f = (float)value; if (float.IsFinite(f)) w.WriteNumberValue(f); else WriteNonFinite(w, f); return; }
			if (type == typeof(double)) { double d = (double)value; if (double.IsFinite(d)) w.WriteNumberValue(d); else WriteNonFinite(w, d); return; }
			if (type == typeof(char)) { w.WriteNumberValue((int)(char)value); return; }
			if (type == typeof(ulong)) { w.WriteNumberValue((ulong)value); return; }
			if (type == typeof(decimal)) { w.WriteNumberValue((decimal)value); return; }
			if (type.IsEnum || type.IsPrimitive) { w.WriteNumberValue(Convert.ToInt64(value)); return; }
			if (typeof(Object).IsAssignableFrom(type))
			{
				w.WriteStartObject();
				w.WriteNumber("instanceID", value is Object o && o ? o.GetInstanceID() : 0);
				w.WriteEndObject();
				return;
			}
			Type element = ElementType(type);
			if (element != null)
			{
				w.WriteStartArray();
				if (value != null) foreach (object item in (IList)value) WriteValue(w, item, element, depth);
				w.WriteEndArray();
				return;
			}
			WriteObject(w, value, value?.GetType() ?? type, depth);
		}

		static void WriteNonFinite(Utf8JsonWriter w, double value) => w.WriteStringValue(double.IsNaN(value) ? "NaN" : value > 0 ? "Infinity" : "-Infinity");

		#endregion

		#region Reading

		static void ReadObject(JsonElement json, object target, int depth)
		{
			if (depth > 10) return;
			foreach (FieldInfo f in Fields(target.GetType()))
			{
				if (!json.TryGetProperty(f.Name, out JsonElement value)) continue;
				if (TryRead(value, f.FieldType, f.GetValue(target), depth, out object result)) f.SetValue(target, result);
			}
		}

		static bool TryRead(JsonElement json, Type type, object existing, int depth, out object result)
		{
			result = null;
			try
			{
				if (type == typeof(string)) { result = json.ValueKind == JsonValueKind.String ? json.GetString() : json.ValueKind == JsonValueKind.Null ? "" : json.GetRawText(); return true; }
				if (type == typeof(bool)) { result = json.ValueKind == JsonValueKind.True || (json.ValueKind == JsonValueKind.Number && json.GetDouble() != 0); return json.ValueKind != JsonValueKind.String; }
				if (type.IsEnum) { result = Enum.ToObject(type, json.ValueKind == JsonValueKind.Number ? json.GetInt64() : 0); return json.ValueKind == JsonValueKind.Number; }
				if (type.IsPrimitive || type == typeof(decimal))
				{
					if (json.ValueKind == JsonValueKind.String && (type == typeof(float) || type == typeof(double)))
					{
						string s = json.GetString();
						double d = s == "NaN" ? double.NaN : s == "Infinity" ? double.PositiveInfinity : s == "-Infinity" ? double.NegativeInfinity : double.Parse(s, CultureInfo.InvariantCulture);
						result = Convert.ChangeType(d, type, CultureInfo.InvariantCulture);
						return true;
					}
					if (json.ValueKind != JsonValueKind.Number) return false;
					result = type == typeof(char) ? (object)(char)json.GetInt32() : Convert.ChangeType(json.GetDouble(), type, CultureInfo.InvariantCulture);
					if (type == typeof(long) || type == typeof(ulong)) result = type == typeof(long) ? (object)json.GetInt64() : json.GetUInt64();
					return true;
				}
				if (typeof(Object).IsAssignableFrom(type)) { result = existing; return false; }
				Type element = ElementType(type);
				if (element != null)
				{
					if (json.ValueKind != JsonValueKind.Array) return false;
					var items = new List<object>();
					foreach (JsonElement item in json.EnumerateArray())
						items.Add(TryRead(item, element, null, depth + 1, out object r) ? r : Default(element));
					if (type.IsArray)
					{
						Array array = Array.CreateInstance(element, items.Count);
						for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
						result = array;
					}
					else
					{
						var list = (IList)Activator.CreateInstance(type);
						foreach (object item in items) list.Add(item);
						result = list;
					}
					return true;
				}
				if (json.ValueKind != JsonValueKind.Object) return false;
				object target = existing ?? Activator.CreateInstance(type, true);
				ReadObject(json, target, depth + 1);
				result = target;
				return true;
			}
			catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException) { return false; }
		}

		static object Default(Type t) => t == typeof(string) ? "" : t.IsValueType ? Activator.CreateInstance(t) : typeof(Object).IsAssignableFrom(t) ? null : Activator.CreateInstance(t, true);

		#endregion
	}
}

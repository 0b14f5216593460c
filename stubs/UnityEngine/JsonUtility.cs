// Stand-in for the Unity engine's JsonUtility (engine not rebuilt): JSON of an object's public and
// [SerializeField] fields, through [Serializable] classes, arrays and lists. Enums are written as numbers
// and read from numbers or names; engine object references are left out, except that an AudioClip the data
// names is read as a blank clip of that name (as a missing prefab loads blank); unknown keys are ignored.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
	public static class JsonUtility
	{
		public static string ToJson(object obj)
		{
			if (obj == null) return "";
			using var ms = new MemoryStream();
			using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
				WriteObject(w, obj);
			return Encoding.UTF8.GetString(ms.ToArray());
		}

		public static T FromJson<T>(string json)
		{
			if (string.IsNullOrEmpty(json)) return default;
			object obj = Activator.CreateInstance(typeof(T), true);
			FromJsonOverwrite(json, obj);
			return (T)obj;
		}

		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			using var doc = JsonDocument.Parse(json);
			Overwrite(doc.RootElement, objectToOverwrite);
		}

		// Sets each serialized field that the JSON object names; the others keep their values.
		internal static void Overwrite(JsonElement e, object obj)
		{
			foreach (FieldInfo f in Object.SerializedFields(obj.GetType()))
				if ((!IsObjectRef(f.FieldType) || f.FieldType == typeof(AudioClip)) && e.TryGetProperty(f.Name, out JsonElement v))
					f.SetValue(obj, Read(v, f.FieldType, f.GetValue(obj)));
		}

		static bool IsObjectRef(Type t) => typeof(Object).IsAssignableFrom(ElementType(t) ?? t);
		static Type ElementType(Type t) =>
			t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

		static object Read(JsonElement v, Type t, object current)
		{
			if (v.ValueKind == JsonValueKind.Null) return t.IsValueType ? current : null;
			if (t == typeof(string)) return v.GetString();
			if (t == typeof(AudioClip)) return new AudioClip { name = v.GetString() };
			if (t == typeof(bool)) return v.GetBoolean();
			if (t.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString()) : Enum.ToObject(t, v.GetInt64());
			if (t.IsPrimitive) return Convert.ChangeType(v.TryGetInt64(out long l) ? l : v.GetDouble(), t, CultureInfo.InvariantCulture);
			Type et = ElementType(t);
			if (et != null)
			{
				IList items = t.IsArray ? Array.CreateInstance(et, v.GetArrayLength()) : (IList)Activator.CreateInstance(t);
				int i = 0;
				foreach (JsonElement x in v.EnumerateArray())
				{
					object item = Read(x, et, null);
					if (t.IsArray) items[i++] = item; else items.Add(item);
				}
				return items;
			}
			object o = current ?? Activator.CreateInstance(t, true);
			Overwrite(v, o);
			return o;
		}

		static void WriteObject(Utf8JsonWriter w, object obj)
		{
			w.WriteStartObject();
			foreach (FieldInfo f in Object.SerializedFields(obj.GetType()))
			{
				if (IsObjectRef(f.FieldType)) continue;
				w.WritePropertyName(f.Name);
				WriteValue(w, f.GetValue(obj), f.FieldType);
			}
			w.WriteEndObject();
		}

		// As the engine does, a null string is written as "", a null list as [] and a null class with its default fields.
		static void WriteValue(Utf8JsonWriter w, object v, Type t)
		{
			Type et = ElementType(t);
			if (t == typeof(string)) w.WriteStringValue((string)v ?? "");
			else if (t == typeof(bool)) w.WriteBooleanValue((bool)v);
			else if (t == typeof(float)) w.WriteNumberValue((float)v);
			else if (t == typeof(double)) w.WriteNumberValue((double)v);
			else if (t.IsEnum || t.IsPrimitive) w.WriteNumberValue(Convert.ToInt64(v));
			else if (et != null)
			{
				w.WriteStartArray();
				if (v != null) foreach (object x in (IEnumerable)v) WriteValue(w, x, et);
				w.WriteEndArray();
			}
			else WriteObject(w, v ?? Activator.CreateInstance(t, true));
		}
	}
}

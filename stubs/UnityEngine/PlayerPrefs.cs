// Stand-in for the Unity engine's PlayerPrefs (engine not rebuilt): int, float and string values kept in
// playerprefs.json under Application.persistentDataPath, read on first use and written on every change.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> s_values;

		static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

		// The file holds one object per kind: {"int": {...}, "float": {...}, "string": {...}}.
		static Dictionary<string, object> Values
		{
			get
			{
				if (s_values != null) return s_values;
				s_values = new Dictionary<string, object>();
				if (!File.Exists(FilePath)) return s_values;
				using var doc = JsonDocument.Parse(File.ReadAllText(FilePath));
				foreach (JsonProperty kind in doc.RootElement.EnumerateObject())
					foreach (JsonProperty p in kind.Value.EnumerateObject())
						s_values[p.Name] = kind.Name == "int" ? p.Value.GetInt32() : kind.Name == "float" ? p.Value.GetSingle() : p.Value.GetString();
				return s_values;
			}
		}

		static void Write()
		{
			var file = new Dictionary<string, Dictionary<string, object>>
			{
				["int"] = Values.Where(p => p.Value is int).ToDictionary(p => p.Key, p => p.Value),
				["float"] = Values.Where(p => p.Value is float).ToDictionary(p => p.Key, p => p.Value),
				["string"] = Values.Where(p => p.Value is string).ToDictionary(p => p.Key, p => p.Value),
			};
			File.WriteAllText(FilePath, JsonSerializer.Serialize(file));
		}

		// Drops the values read so far, so that the next call reads the file at Application.persistentDataPath.
		internal static void Reload() => s_values = null;

		public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
		public static float GetFloat(string key, float defaultValue) => Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
		public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;

		public static void SetInt(string key, int value) { Values[key] = value; Write(); }
		public static void SetFloat(string key, float value) { Values[key] = value; Write(); }
		public static void SetString(string key, string value) { Values[key] = value; Write(); }

		public static void DeleteKey(string key) { Values.Remove(key); Write(); }
		public static void DeleteAll() { Values.Clear(); Write(); }
	}
}

// Stand-in for the Unity engine's Resources (engine not rebuilt): loads the game's data from Resources/
// next to the running assembly. A file <path>.json holds a ScriptableObject's fields plus "$type" (its
// concrete class). A prefab the tree doesn't hold comes back as a blank asset GameObject.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();

		public static T Load<T>(string path) where T : Object
		{
			if (!s_cache.TryGetValue(path, out Object asset))
			{
				asset = Read(path, typeof(T));
				if ((object)asset != null) s_cache[path] = asset;
			}
			return asset as T;
		}

		static Object Read(string path, Type type)
		{
			string name = path.Substring(path.LastIndexOf('/') + 1);
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
			if (!File.Exists(file)) return type == typeof(GameObject) ? GameObject.Asset(name) : null;
			using var doc = JsonDocument.Parse(File.ReadAllText(file));
			if (doc.RootElement.TryGetProperty("$type", out JsonElement typeName))
				type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName.GetString())).First(t => t != null);
			// As in the engine, the data is in place before Awake and OnEnable run.
			var asset = (Object)Activator.CreateInstance(type, true);
			JsonUtility.Overwrite(doc.RootElement, asset);
			asset.name = name;
			Player.SendTo(asset, "Awake");
			Player.SendTo(asset, "OnEnable");
			return asset;
		}

		public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
	}
}

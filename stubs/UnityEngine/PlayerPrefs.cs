// Stand-in for UnityEngine.PlayerPrefs: int/float/string values kept in PlayerPrefs.json under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		private sealed class Store
		{
			public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
		}

		private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { WriteIndented = true, NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals };
		private static readonly object _lock = new object();
		private static Store _store;
		private static string _storePath;

		private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		private static Store Values
		{
			get
			{
				var path = FilePath;
				if (_store == null || _storePath != path)
				{
					_storePath = path;
					_store = File.Exists(path) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(path), Options) ?? new Store() : new Store();
				}
				return _store;
			}
		}

		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { lock (_lock) return Values.Ints.TryGetValue(key, out var v) ? v : defaultValue; }
		public static float GetFloat(string key, float defaultValue) { lock (_lock) return Values.Floats.TryGetValue(key, out var v) ? v : defaultValue; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { lock (_lock) return Values.Strings.TryGetValue(key, out var v) ? v : defaultValue; }

		/// <summary>
		/// Unity keeps changes in memory until Save or quit, but here every Set and DeleteKey
		/// writes the whole store to disk at once, through a temporary file that then replaces
		/// PlayerPrefs.json.
		/// </summary>
		public static void SetInt(string key, int value) { lock (_lock) { Remove(key); Values.Ints[key] = value; Write(); } }
		public static void SetFloat(string key, float value) { lock (_lock) { Remove(key); Values.Floats[key] = value; Write(); } }
		public static void SetString(string key, string value) { lock (_lock) { Remove(key); Values.Strings[key] = value ?? ""; Write(); } }

		public static bool HasKey(string key)
		{
			lock (_lock) return Values.Ints.ContainsKey(key) || Values.Floats.ContainsKey(key) || Values.Strings.ContainsKey(key);
		}

		public static void DeleteKey(string key) { lock (_lock) { Remove(key); Write(); } }
		public static void DeleteAll() { lock (_lock) { _store = new Store(); _storePath = FilePath; Write(); } }
		public static void Save() { lock (_lock) Write(); }

		internal static void ClearCache() { lock (_lock) _store = null; }

		private static void Remove(string key)
		{
			var store = Values;
			store.Ints.Remove(key);
			store.Floats.Remove(key);
			store.Strings.Remove(key);
		}

		private static void Write()
		{
			var store = Values;
			var temp = _storePath + ".tmp";
			File.WriteAllText(temp, JsonSerializer.Serialize(store, Options));
			File.Move(temp, _storePath, true);
		}
	}
}

// Stand-in for the Unity engine's PlayerPrefs (headless): a key/value store persisted as JSON under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		private const string FileName = "PlayerPrefs.json";

		private sealed class Entry
		{
			public string type { get; set; }
			public string value { get; set; }
		}

		private static readonly object gate = new object();
		private static Dictionary<string, Entry> store;
		private static string loadedFrom;

		public static void SetInt(string key, int value) { Set(key, "int", value.ToString(CultureInfo.InvariantCulture)); }
		public static void SetFloat(string key, float value) { Set(key, "float", value.ToString("R", CultureInfo.InvariantCulture)); }
		public static void SetString(string key, string value) { Set(key, "string", value ?? ""); }

		public static int GetInt(string key) { return GetInt(key, 0); }

		public static int GetInt(string key, int defaultValue)
		{
			string v = Get(key, "int");
			int r;
			return v != null && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out r) ? r : defaultValue;
		}

		public static float GetFloat(string key) { return GetFloat(key, 0f); }

		public static float GetFloat(string key, float defaultValue)
		{
			string v = Get(key, "float");
			float r;
			return v != null && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out r) ? r : defaultValue;
		}

		public static string GetString(string key) { return GetString(key, ""); }

		public static string GetString(string key, string defaultValue)
		{
			return Get(key, "string") ?? defaultValue;
		}

		public static bool HasKey(string key)
		{
			lock (gate)
				return Store().ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			lock (gate)
			{
				if (Store().Remove(key))
					Write();
			}
		}

		public static void DeleteAll()
		{
			lock (gate)
			{
				Store().Clear();
				Write();
			}
		}

		public static void Save()
		{
			lock (gate)
			{
				if (store != null)
					Write();
			}
		}

		private static void Set(string key, string type, string value)
		{
			if (key == null)
				throw new ArgumentNullException("key");
			lock (gate)
			{
				Store()[key] = new Entry { type = type, value = value };
				// Each Set, DeleteKey and DeleteAll writes the whole store to the file at once in
				// this stub; Unity keeps changes in memory until Save or application quit.
				Write();
			}
		}

		private static string Get(string key, string type)
		{
			if (key == null)
				return null;
			lock (gate)
			{
				Entry e;
				return Store().TryGetValue(key, out e) && e.type == type ? e.value : null;
			}
		}

		private static string FilePath(string folder) { return Path.Combine(folder, FileName); }

		// Loaded on first use, and again whenever Application.persistentDataPath points somewhere else.
		private static Dictionary<string, Entry> Store()
		{
			string folder = Application.persistentDataPath;
			if (store != null && loadedFrom == folder)
				return store;
			Dictionary<string, Entry> loaded = null;
			string path = FilePath(folder);
			if (File.Exists(path))
			{
				try
				{
					loaded = JsonSerializer.Deserialize<Dictionary<string, Entry>>(File.ReadAllText(path));
				}
				catch (Exception e)
				{
					Debug.LogWarning("PlayerPrefs: could not read " + path + ": " + e.Message);
				}
			}
			store = loaded ?? new Dictionary<string, Entry>();
			loadedFrom = folder;
			return store;
		}

		private static void Write()
		{
			string path = FilePath(loadedFrom);
			string tmp = path + ".tmp";
			try
			{
				Directory.CreateDirectory(loadedFrom);
				File.WriteAllText(tmp, JsonSerializer.Serialize(store));
				File.Move(tmp, path, true);
			}
			catch (IOException e)
			{
				throw new PlayerPrefsException("Could not store PlayerPrefs to " + path + ": " + e.Message, e);
			}
			catch (UnauthorizedAccessException e)
			{
				throw new PlayerPrefsException("Could not store PlayerPrefs to " + path + ": " + e.Message, e);
			}
		}
	}
}

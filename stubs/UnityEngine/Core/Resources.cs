// Stand-in for the Unity engine's Resources (headless): host-registered prefabs, data files under dataRoot, blank art.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, GameObject> s_Prefabs = new Dictionary<string, GameObject>();
		static string s_DataRoot;
		static readonly string[] s_DataExtensions = { ".txt", ".xml", ".json", ".bytes", ".csv" };

		public static string dataRoot
		{
			get
			{
				foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
					for (DirectoryInfo d = new DirectoryInfo(start); s_DataRoot == null && d != null; d = d.Parent)
					{
						string p = Path.Combine(d.FullName, "001_Pritevo", "Resources");
						if (Directory.Exists(p)) s_DataRoot = p;
					}
				return s_DataRoot;
			}
			set { s_DataRoot = value; }
		}

		// prefab: an inactive template kept out of the scene; Instantiate gives active clones
		public static void RegisterPrefab(string path, GameObject prefab)
		{
			if (prefab.activeSelf) prefab.SetActive(false);
			prefab.m_IsTemplate = true;
			s_Prefabs[path] = prefab;
		}

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		public static Object Load(string path, Type systemTypeInstance)
		{
			Type type = systemTypeInstance ?? typeof(Object);
			GameObject prefab;
			if (s_Prefabs.TryGetValue(path, out prefab) && !Object.IsNull(prefab))
			{
				if (type.IsAssignableFrom(typeof(GameObject))) return prefab;
				if (typeof(Component).IsAssignableFrom(type)) return prefab.GetComponent(type);
			}
			if (type.IsAssignableFrom(typeof(TextAsset)) && dataRoot != null)
				foreach (string ext in s_DataExtensions)
				{
					string file = Path.Combine(dataRoot, path + ext);
					if (File.Exists(file)) return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
				}
			// When no registered prefab or data file matches, this stub returns blank art for
			// texture, sprite, audio or font types (see Placeholder). Unity instead returns null
			// for an asset it cannot find.
			return Placeholder(path, type);
		}

		static Object Placeholder(string path, Type type)
		{
			if (type == typeof(Object))
			{
				if (path.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0) return null;
				type = path.StartsWith("Font/", StringComparison.OrdinalIgnoreCase) ? typeof(Font) : typeof(Texture2D);
			}
			return BlankArt(type, Path.GetFileName(path));
		}

		// art nobody gave: blank, of the asked type (null for what is not art)
		internal static Object BlankArt(Type type, string name)
		{
			Object o = null;
			if (type == typeof(Texture) || type == typeof(Texture2D)) o = new Texture2D(4, 4);
			else if (type == typeof(Sprite)) o = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
			else if (type == typeof(AudioClip)) o = new AudioClip();
			else if (type == typeof(Font)) o = new Font();
			if (o != null) o.name = name;
			return o;
		}

		public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }

		public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }

		public static ResourceRequest LoadAsync(string path, Type type)
		{
			ResourceRequest r = new ResourceRequest();
			// The asset is loaded synchronously and the request is already done when returned.
			// Unity completes a LoadAsync request over later frames.
			r.asset = Load(path, type);
			r.isDone = true;
			return r;
		}

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }

		// assets hold no native memory here (Unity reloads an unloaded asset on next use), so only the argument is checked
		public static void UnloadAsset(Object assetToUnload)
		{
			if (assetToUnload is GameObject || assetToUnload is Component)
				Debug.LogError("UnloadAsset may only be used on individual assets and can not be used on GameObject's / Components or AssetBundles");
		}

		internal static void ResetRegistry() { s_Prefabs.Clear(); }
	}
}

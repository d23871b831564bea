// Stand-in for the Unity engine's AssetBundle (headless): a downloaded bundle file serves the assets registered for its name; unregistered art is a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public sealed class AssetBundle : Object
	{
		// what the build put into each bundle (prefabs, art): registered by the host or a test, as Resources.RegisterPrefab
		static readonly Dictionary<string, Dictionary<string, Object>> s_Registered = new Dictionary<string, Dictionary<string, Object>>();
		readonly Dictionary<string, Object> m_Placeholders = new Dictionary<string, Object>();

		AssetBundle(string name) { m_Name = name; }

		public static void RegisterAsset(string bundleName, string assetName, Object asset)
		{
			GameObject prefab = asset as GameObject;
			if (prefab != null)
			{
				if (prefab.activeSelf) prefab.SetActive(false);
				prefab.m_IsTemplate = true;
			}
			Dictionary<string, Object> assets;
			if (!s_Registered.TryGetValue(bundleName, out assets)) s_Registered[bundleName] = assets = new Dictionary<string, Object>();
			assets[assetName] = asset;
		}

		// the bundle's name is the registered one the path ends with (bundle names may hold folders), else the file's name
		public static AssetBundle LoadFromFile(string path)
		{
			if (!File.Exists(path)) return null;
			string p = path.Replace('\\', '/');
			foreach (string bundleName in s_Registered.Keys)
				if (p.EndsWith("/" + bundleName, StringComparison.Ordinal)) return new AssetBundle(bundleName);
			return new AssetBundle(Path.GetFileName(p));
		}

		public Object LoadAsset(string name, Type type)
		{
			Dictionary<string, Object> assets;
			Object asset;
			if (s_Registered.TryGetValue(m_Name, out assets) && assets.TryGetValue(name, out asset) && !IsNull(asset))
				return type.IsInstanceOfType(asset) ? asset : asset is GameObject && typeof(Component).IsAssignableFrom(type) ? ((GameObject)asset).GetComponent(type) : null;
			string key = name + ":" + type.Name;
			if (!m_Placeholders.TryGetValue(key, out asset) || IsNull(asset)) m_Placeholders[key] = asset = Placeholder(name, type);
			return asset;
		}

		// nobody registered it: blank art of the asked type (an Object is told by its name: SpriteStudio "_Control" prefabs, "_bgm" sounds, else a texture)
		static Object Placeholder(string name, Type type)
		{
			if (type == typeof(Object)) type = name.EndsWith("_Control") ? typeof(GameObject) : name.EndsWith("_bgm") ? typeof(AudioClip) : typeof(Texture2D);
			if (type != typeof(GameObject)) return Resources.BlankArt(type, name);
			GameObject go = new GameObject(name);
			go.SetActive(false);
			go.m_IsTemplate = true;
			return go;
		}

		// the registered assets are the build's and stay; the placeholders this bundle made go with unloadAllLoadedObjects
		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects)
				foreach (Object asset in m_Placeholders.Values) Destroy(asset);
			m_Placeholders.Clear();
		}

		internal static void ResetRegistry() { s_Registered.Clear(); }
	}
}

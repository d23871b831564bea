// The start: does the part Unity does for the game (its settings asset, the SceneManager prefab and the scenes' root objects).
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Pritevo.Configurate;

namespace Pritevo.Host
{
	/// <summary>
	/// What Unity's assets give the scripts: the ConfigObject values, the prefab "Prefab/Common/SceneManager"
	/// with the singletons the code expects on it, and each scene's root objects with their components.
	/// Engine scenes (the UI objects) are not written: no UI object is built here.
	/// </summary>
	public static class GameHost
	{
		public const string SceneManagerPrefab = "Prefab/Common/SceneManager";

		/// <summary>Reads the settings file: the folders, the host-name map and the ConfigObject values.</summary>
		public static ConfigObject LoadSettings(string settingsPath)
		{
			JObject settings = JObject.Parse(File.ReadAllText(settingsPath));
			string baseDir = Path.GetDirectoryName(Path.GetFullPath(settingsPath));
			Application.persistentDataPath = Path.GetFullPath(Path.Combine(baseDir, (string)settings["persistentDataPath"]));
			Application.temporaryCachePath = Path.GetFullPath(Path.Combine(baseDir, (string)settings["temporaryCachePath"]));
			Directory.CreateDirectory(Application.persistentDataPath);
			Directory.CreateDirectory(Application.temporaryCachePath);
			foreach (KeyValuePair<string, JToken> pair in (JObject)settings["hostNameMap"])
			{
				WWW.hostNameMap[pair.Key] = (string)pair.Value;
			}
			ConfigObject config = ScriptableObject.CreateInstance<ConfigObject>();
			Newtonsoft.Json.JsonConvert.PopulateObject(settings["config"].ToString(), config);
			return config;
		}

		/// <summary>Registers the SceneManager prefab and the scenes that the code loads.</summary>
		public static void Register(ConfigObject config)
		{
			GameObject prefab = new GameObject("SceneManager");
			prefab.SetActive(false);
			prefab.AddComponent<Config>().configObject_Release = config;
			prefab.AddComponent<Pritevo.Common.DebugLog>();
			prefab.AddComponent<Pritevo.Common.SceneManager>();
			prefab.AddComponent<Store.StoreManager>();
			prefab.AddComponent<GetPlayerID>();
			prefab.AddComponent<AssetBundleManager>();
			prefab.AddComponent<Pritevo.Audio.AudioManager>();
			prefab.AddComponent<Pritevo.MasterDataManager.MasterData>();
			prefab.AddComponent<DebugConsole>();
			Resources.RegisterPrefab(SceneManagerPrefab, prefab);

			UnityEngine.SceneManagement.SceneManager.RegisterScene("BootScene", () =>
				Root("BootScene", typeof(Pritevo.Ingame.BootScene)));
			UnityEngine.SceneManagement.SceneManager.RegisterScene("DownloadSceneBeta", () =>
				Root("DownloadSceneBeta", typeof(GameManager), typeof(CorrespondenceManager), typeof(Pritevo.Common.DownloadSceneBeta)));
			UnityEngine.SceneManagement.SceneManager.RegisterScene("TitleScene", () =>
				Root("TitleScene", typeof(CorrespondenceManager), typeof(TitleScreen), typeof(Pritevo.Ingame.TitleScene)));
			UnityEngine.SceneManagement.SceneManager.RegisterScene("OutgameScene", () => {
				Root("Main Camera", typeof(GameManager), typeof(CorrespondenceManager));
				Root("OutgameScene", typeof(Pritevo.Outgame.OutgameScene));
			});
			UnityEngine.SceneManagement.SceneManager.RegisterScene("IngameScene", () =>
				Root("IngameScene", typeof(Pritevo.Ingame.ChainNum), typeof(Pritevo.Ingame.IngameScene)));
			UnityEngine.SceneManagement.SceneManager.RegisterScene("SS5Viewer", () =>
				Root("SS5Viewer", typeof(Pritevo.Ingame.SS5Viewer)));
		}

		static GameObject Root(string name, params System.Type[] components)
		{
			GameObject root = new GameObject(name);
			foreach (System.Type type in components)
			{
				root.AddComponent(type);
			}
			return root;
		}
	}
}

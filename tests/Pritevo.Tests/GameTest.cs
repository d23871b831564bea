using System;
using System.Collections;
using System.IO;
using System.Linq;
using GameServerStub;
using Pritevo.Configurate;
using Pritevo.Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pritevo.Tests
{
	/// <summary>
	/// Base of the tests: one server stand-in for the run, and for each test a fresh engine, fresh PlayerPrefs and cache
	/// folders, and the start's registrations (settings, the SceneManager prefab, the scenes) as the host makes them.
	/// </summary>
	public abstract class GameTest : IDisposable
	{
		static readonly Lazy<StubServer> server = new Lazy<StubServer>(() => StubServer.Start());
		protected static StubServer Server => server.Value;
		protected readonly ConfigObject config;
		readonly string folder;

		protected GameTest()
		{
			EngineLoop.Reset();
			GameManager.Reset();
			TestsA.ResetStatics();
			GUI.click = null;
			folder = Path.Combine(Path.GetTempPath(), "pritevo-test-" + Guid.NewGuid().ToString("N"));
			Application.persistentDataPath = Path.Combine(folder, "data");
			Application.temporaryCachePath = Path.Combine(folder, "cache");
			Directory.CreateDirectory(Application.persistentDataPath);
			Directory.CreateDirectory(Application.temporaryCachePath);
			WWW.hostNameMap["api.dev.game.example"] = "127.0.0.1:" + Server.HttpPort;
			config = ScriptableObject.CreateInstance<ConfigObject>();
			config.url_root = Server.UrlRoot;
			config.app_version = "1.0.0";
			config.asset_bundle_base_url = Server.UrlRoot + "ab/";
			config.asset_bundle_root_folder = "android";
			config.stage_num = config.debug_bg_name = config.debug_telop = config.debug_cutin = string.Empty;
			config.bgmMasterVolume = config.seMasterVolume = 1f;
			GameHost.Register(config);
		}

		/// <summary>Runs frames (sleeping a little for the server's answers) until the condition holds.</summary>
		protected static void RunUntil(Func<bool> condition, float seconds = 30f)
		{
			Assert.True(EngineLoop.RunUntil(condition, seconds, 1f / 30f, true), "timed out");
		}

		/// <summary>How many requests of the path the server stand-in has had.</summary>
		protected static int ServerCalls(string path)
		{
			return Server.RequestPaths.Count(x => x == path);
		}

		/// <summary>Runs a coroutine of the game on its MonoBehaviour until it ends.</summary>
		protected static void Run(MonoBehaviour owner, IEnumerator routine, float seconds = 30f)
		{
			bool done = false;
			owner.StartCoroutine(Wrap(routine, () => done = true));
			RunUntil(() => done, seconds);
		}

		static IEnumerator Wrap(IEnumerator routine, Action end)
		{
			yield return routine;
			end();
		}

		public void Dispose()
		{
			EngineLoop.Reset();
			TestsA.ResetStatics();
			GUI.click = null;
			try { Directory.Delete(folder, true); } catch (IOException) { }
		}
	}
}

using System;
using System.Collections;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using GameServerStub;
using Newtonsoft.Json.Linq;
using Pritevo.MasterDataManager;
using UnityEngine;
using Xunit;

namespace Pritevo.Tests
{
	/// <summary>
	/// Base of the home-menu job tests: the start (BootScene) up to a registered player with master data, then the
	/// home's GameManager and CorrespondenceManager on "Main Camera" with the player's status loaded by the game's own
	/// GetPlayerStatus. The scene is an empty one whose name lacks "Outgame", so GameManager stays passive (no Init,
	/// no menu MyUpdate) and each test calls the job's entry itself. The scene objects the entries look up are built here.
	/// </summary>
	public abstract class HomeJobTest : GameTest
	{
		protected GameManager gm;
		protected CorrespondenceManager cm;
		protected int id;
		protected GameObject windowPrefab;
		protected GameObject darkScreenPrefab;
		static int nextOwnId = 900000;

		/// <summary>Starts the program to a registered player; returns its server record to be set up before Login.</summary>
		protected Player Boot()
		{
			UnityEngine.SceneManagement.SceneManager.LoadScene("BootScene");
			RunUntil(() => GetPlayerID.Instance != null && GetPlayerID.Instance.status != GetPlayerID.kStatus.NONE);
			Assert.True(MasterData.isSuccess, "master data not loaded");
			UnityEngine.SceneManagement.SceneManager.LoadScene("Home");
			id = GetPlayerID.Instance.id;
			Player p = Server.GetPlayer(id);
			p.agree_contract = 1;
			p.name = "試験" + id;
			return p;
		}

		/// <summary>Boot, then the home's login as GameManager.Init makes it: GetPlayerId / GetPlayerStatus fill GameManager.m_player.</summary>
		protected PlayerOutgame Login(Action<Player> setup = null)
		{
			Player p = Boot();
			if (setup != null) setup(p);
			FileController.Save<bool>(GameManager.SD_TUTORIAL_COMPLETE, true);
			new GameObject("AnnounceLayer");
			new GameObject("DarkScreenLayer");
			new GameObject("Notification");
			darkScreenPrefab = Prefab("test/DarkScreen");
			darkScreenPrefab.AddComponent<UITexture>();
			darkScreenPrefab.AddComponent<DarkScreen>();
			windowPrefab = WindowPrefab();
			GameObject cam = new GameObject("Main Camera");
			cam.SetActive(false);
			gm = cam.AddComponent<GameManager>();
			cm = cam.AddComponent<CorrespondenceManager>();
			Set(gm, "windowPrefab", windowPrefab.GetComponent<ConfirmWindow>());
			Set(gm, "darkScreenPrefab", darkScreenPrefab.GetComponent<DarkScreen>());
			Set(gm, "_tabBG", new GameObject("TabBG"));
			Set(gm, "m_mask", new GameObject("Mask").AddComponent<BoxCollider>());
			cam.SetActive(true);
			EngineLoop.Step();
			GameManager.m_player = new PlayerOutgame();
			Run(gm, (IEnumerator)Call(gm, "GetPlayerId", GetPlayerID.Instance.uuid));
			Assert.Equal(id, GameManager.m_player.data.id);
			return GameManager.m_player;
		}

		/// <summary>An item put in the player's box on the server (before Login).</summary>
		protected static OwnItem Give(Player p, int itemId, int num = 1, string unknown = "0", string curse = "0")
		{
			OwnItem it = new OwnItem { id = nextOwnId++, item_id = itemId, item_num = num, opened_time = "2024-01-01 00:00:00", is_unknown = unknown, is_curse = curse };
			p.item_data.Add(it);
			return it;
		}

		/// <summary>
		/// The confirm window as the code reads it: bg, title bar with its label, text, yes, no, item panel, greco text,
		/// the labels at 7 and 11 (slot and defection windows), the item visual panel, the other button and the three
		/// onedari cards (with their item detail).
		/// </summary>
		protected GameObject WindowPrefab()
		{
			GameObject w = Prefab("test/ConfirmWindow");
			Child(w, "Bg").AddComponent<UISprite>();
			GameObject title = Child(w, "Title");
			title.AddComponent<UISprite>();
			Child(title, "Label").AddComponent<UILabel>();
			Child(w, "Text").AddComponent<UILabel>();
			foreach (string b in new[] { "Yes", "No" })
			{
				GameObject button = Child(w, b);
				button.AddComponent<UISprite>();
				button.AddComponent<UIButton>();
			}
			Child(w, "ItemPanel").AddComponent<UIPanel>();
			Child(w, "TextEx10_greco").AddComponent<UILabel>();
			Child(w, "Label7").AddComponent<UILabel>();
			Child(w, "ItemVisualPanel");
			Child(w, "OtherButton").AddComponent<UISprite>();
			GameObject onedari = Child(w, "Onedari");
			Child(w, "Label11").AddComponent<UILabel>();
			foreach (string card in new[] { "Item1", "Item2", "Item3" })
				CardImagePart(Child(onedari, card));
			w.AddComponent<OnedariItemDetail>().enabled = false;
			GameObject input = Prefab("test/InputField");
			input.AddComponent<UIInput>();
			Child(input, "Label").AddComponent<UILabel>();
			ConfirmWindow window = w.AddComponent<ConfirmWindow>();
			Set(window, "darkScreenPrefab", darkScreenPrefab);
			Set(window, "inputFieldPrefab", input);
			Set(window, "confirmWindowPrefab", w);
			Set(window, "confirmWindowPrefab_r", w);
			return w;
		}

		/// <summary>A card image: its eight sprites, the background one with an (empty) atlas.</summary>
		protected static CardImage CardImagePart(GameObject go)
		{
			CardImage card = go.AddComponent<CardImage>();
			foreach (string part in new[] { "m_bg", "m_rare", "m_elem", "m_item", "m_chara", "m_moji", "m_miniIcon", "m_miniBg" })
				Set(card, part, Child(go, part).AddComponent<UISprite>());
			((UISprite)Get(card, "m_bg")).atlas = go.AddComponent<UIAtlas>();
			return card;
		}

		/// <summary>
		/// The confirm window shown last: the newest under AnnounceLayer (ConfirmWindow.current is cleared when a window
		/// that opened the next one closes, so it is not the one on screen then).
		/// </summary>
		protected static ConfirmWindow OpenWindow()
		{
			GameObject layer = GameObject.Find("AnnounceLayer");
			ConfirmWindow last = null;
			for (int i = 0; layer != null && i < layer.transform.childCount; i++)
			{
				ConfirmWindow w = layer.transform.GetChild(i).GetComponent<ConfirmWindow>();
				if (w != null) last = w;
			}
			return last;
		}

		/// <summary>
		/// Presses "yes" on the window shown last. Its GameManager is the home's one (its Awake finds it only in a
		/// scene named Outgame*, which this passive home is not).
		/// </summary>
		protected void Accept()
		{
			ConfirmWindow w = OpenWindow();
			Set(w, "gameManager", gm);
			w.Accept();
		}

		/// <summary>The text of the confirm window shown last (null when none).</summary>
		protected static string WindowText()
		{
			ConfirmWindow w = OpenWindow();
			return w == null ? null : w.myText.text;
		}

		protected static GameObject Prefab(string path)
		{
			GameObject go = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
			Resources.RegisterPrefab(path, go);
			return go;
		}

		protected static GameObject Child(GameObject parent, string name)
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(parent.transform);
			return go;
		}

		/// <summary>Starts a game coroutine and runs frames until the condition holds (for flows that go on into UI not built here).</summary>
		protected static void StartAndWait(MonoBehaviour owner, IEnumerator routine, Func<bool> until, float seconds = 20f)
		{
			owner.StartCoroutine(routine);
			RunUntil(until, seconds);
		}

		protected static void Set(object target, string field, object value)
		{
			FieldInfo f = null;
			for (Type t = target.GetType(); f == null && t != null; t = t.BaseType)
				f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
			if (f != null) { f.SetValue(target, value); return; }
			PropertyInfo prop = null;
			for (Type t = target.GetType(); prop == null && t != null; t = t.BaseType)
				prop = t.GetProperty(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
			Assert.True(prop != null, "no member " + field);
			prop.SetValue(target, value);
		}

		protected static object Get(object target, string field)
		{
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
				if (f != null) return f.GetValue(target);
				PropertyInfo prop = t.GetProperty(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
				if (prop != null) return prop.GetValue(target);
			}
			throw new MissingFieldException(field);
		}

		protected static object Call(object target, string method, params object[] args)
		{
			MethodInfo m = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
				.First(x => x.Name == method && x.GetParameters().Length == args.Length);
			return m.Invoke(target, args);
		}

		/// <summary>Another player, made and driven over the wire as a second device would (answer as JSON).</summary>
		protected static JObject Ask(string path, string json)
		{
			using (HttpClientHandler h = new HttpClientHandler { ServerCertificateCustomValidationCallback = (a, b, c, d) => true })
			using (HttpClient client = new HttpClient(h))
				return JObject.Parse(client.GetStringAsync(Server.UrlRoot + path + "?p=" + Uri.EscapeDataString(json)).Result);
		}

		protected static int NewServerPlayer(string name)
		{
			int other = (int)Ask("user/get_player_id", "{\"uuid\":\"" + Guid.NewGuid() + "\"}")["id"];
			Server.GetPlayer(other).name = name;
			return other;
		}

		/// <summary>The country menu as the home opens it, after its country data has come in.</summary>
		protected static void OpenCountryMenu()
		{
			GameObject menu = new GameObject("CountryMenu");
			Child(menu, "Root");
			menu.AddComponent<CountryMenu>();
			EngineLoop.Step();
			RunUntil(() => !CountryMenu.loadingCountryData);
		}
	}
}

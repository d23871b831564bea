using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using Pritevo.Common;
using Pritevo.Crypto;
using Pritevo.MasterDataManager;
using UnityEngine;
using Xunit;

namespace Pritevo.Tests
{
	/// <summary>Small shared steps of the boot/login, error-handling and debug tests (helper "testsA").</summary>
	static class TestsA
	{
		/// <summary>The game keeps its flow state in statics, which outlive one test's engine: back to a fresh start.</summary>
		public static void ResetStatics()
		{
			GameManager.maintenanceMode = false;
			GameManager.needVersionUp = false;
			GameManager.serverErrorOccured = false;
			GameManager.corresponding = false;
			GameManager.resulting = true;
			GameManager.inTutorial = GameManager.inOmikuji = GameManager.inUserPolicyWindow = false;
			GameManager.loginBonusCheck = GameManager.subpageIsOpen = GameManager.mStoryMode = false;
			GameManager.reviewServer = 0;
			GameManager.m_error_no = 0;
			GameManager.m_error_msg = new StringBuilder(string.Empty);
			CryptoForServer.prm_key = string.Empty;
			CryptoForServer.player_id = 0;
			MasterData.loadStatus = MasterData.kLoadStatus.None;
			MasterData.errCou = 0;
			ConfirmWindow.current = null;
			Pritevo.SceneParameter.SceneParameter_IngameToOutgame.sceneParameter_ingameToOutgame = null;
			Pritevo.SceneParameter.SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame = null;
		}

		/// <summary>The program's start up to a registered player: BootScene, the SceneManager prefab, GetPlayerID.</summary>
		public static GetPlayerID Boot()
		{
			if (((GameObject)Resources.Load("Prefab/Common/SceneManager")).GetComponent<DebugLog>().openButton == null)
			{
				CompleteDebugLogPrefab();
			}
			UnityEngine.SceneManagement.SceneManager.LoadScene("BootScene");
			Assert.True(EngineLoop.RunUntil(() => GetPlayerID.Instance != null && GetPlayerID.Instance.status != GetPlayerID.kStatus.NONE, 60f, 1f / 30f, true), "boot timed out");
			return GetPlayerID.Instance;
		}

		/// <summary>PlayerPrefs read again from their file, as after a restart of the app.</summary>
		public static void ReloadPlayerPrefs()
		{
			string from = Application.persistentDataPath;
			string to = from + "-restart" + Guid.NewGuid().ToString("N").Substring(0, 6);
			Directory.CreateDirectory(to);
			foreach (string f in Directory.GetFiles(from))
			{
				File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
			}
			Application.persistentDataPath = to;
		}

		/// <summary>Sets a field (serialized private ones too) as the scene asset would.</summary>
		public static void Set(object target, string name, object value)
		{
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (f != null)
				{
					f.SetValue(target, value);
					return;
				}
			}
			throw new MissingFieldException(target.GetType().Name, name);
		}

		public static object Get(object target, string name)
		{
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (f != null)
				{
					return f.GetValue(target);
				}
			}
			throw new MissingFieldException(target.GetType().Name, name);
		}

		public static GameObject Child(GameObject parent, string name, params Type[] components)
		{
			GameObject go = new GameObject(name);
			foreach (Type t in components)
			{
				go.AddComponent(t);
			}
			if (parent != null)
			{
				go.transform.SetParent(parent.transform);
			}
			return go;
		}

		/// <summary>An asset prefab: built inactive, kept across scene loads, instantiated active.</summary>
		public static GameObject Prefab(string name, Action<GameObject> build)
		{
			GameObject go = new GameObject(name);
			go.SetActive(false);
			build(go);
			Resources.RegisterPrefab("TestsA/" + name, go);
			return go;
		}

		/// <summary>
		/// The confirm window prefab as ConfirmWindow.Awake reads it (children 0..5 and "TextEx10_greco"), with the
		/// layers that Init puts it in and its dark-screen prefab.
		/// </summary>
		public static ConfirmWindow WindowPrefab()
		{
			if (GameObject.Find("AnnounceLayer") == null) new GameObject("AnnounceLayer");
			if (GameObject.Find("DarkScreenLayer") == null) new GameObject("DarkScreenLayer");
			GameObject dark = Prefab("DarkScreen", go => { go.AddComponent<UITexture>(); go.AddComponent<DarkScreen>(); });
			GameObject window = Prefab("ConfirmWindow", go =>
			{
				Child(go, "BG", typeof(UISprite));
				GameObject title = Child(go, "TitleBack", typeof(UISprite));
				Child(title, "Title", typeof(UILabel));
				Child(go, "Text", typeof(UILabel));
				Child(go, "AcceptButton", typeof(UISprite), typeof(UIButton));
				Child(go, "CancelButton", typeof(UISprite), typeof(UIButton));
				Child(go, "ItemPanel", typeof(UIPanel));
				Child(go, "TextEx10_greco", typeof(UILabel));
				for (int i = 7; i <= 12; i++) Child(go, "Label" + i, typeof(UILabel));
				ConfirmWindow cw = go.AddComponent<ConfirmWindow>();
				Set(cw, "darkScreenPrefab", dark);
			});
			return window.GetComponent<ConfirmWindow>();
		}

		/// <summary>
		/// The DebugLog console objects that DebugLog's Awake/hide/close/Update set active and write (the host's prefab
		/// carries the component only): added to the SceneManager prefab before it is instantiated.
		/// </summary>
		public static void CompleteDebugLogPrefab()
		{
			GameObject prefab = (GameObject)Resources.Load("Prefab/Common/SceneManager");
			DebugLog log = prefab.GetComponent<DebugLog>();
			log.uiLabel = Child(prefab, "LogText", typeof(UILabel)).GetComponent<UILabel>();
			log.openButton = Child(prefab, "Open");
			log.closeButton = Child(prefab, "Close");
			log.sendButton = Child(prefab, "Send");
			log.uidText = Child(prefab, "Uid", typeof(UILabel));
			log.memMonoText = Child(prefab, "MemMono", typeof(UILabel));
			log.memResvText = Child(prefab, "MemResv", typeof(UILabel));
			log.displayObj = Child(prefab, "Display");
		}

		/// <summary>DownloadSceneBeta with the UI objects that DownloadSceneBeta reads (labels, fades, error dialog).</summary>
		public static void RegisterDownloadUi()
		{
			UnityEngine.SceneManagement.SceneManager.RegisterScene("DownloadSceneBeta", () =>
			{
				Child(null, "app_version", typeof(UILabel));
				GameObject root = new GameObject("DownloadSceneBeta");
				root.AddComponent<GameManager>();
				root.AddComponent<CorrespondenceManager>();
				DownloadSceneBeta scene = root.AddComponent<DownloadSceneBeta>();
				Set(scene, "statusLabel", Child(root, "Status", typeof(UILabel)).GetComponent<UILabel>());
				Set(scene, "basePanel", Child(root, "Base", typeof(UIPanel)).GetComponent<UIPanel>());
				Set(scene, "fadeIn", Child(root, "FadeIn", typeof(TweenAlpha)).GetComponent<TweenAlpha>());
				Set(scene, "fadeOut", Child(root, "FadeOut", typeof(TweenAlpha)).GetComponent<TweenAlpha>());
				GameObject dialog = Child(root, "ErrorDialog");
				Set(scene, "errorDialog", dialog);
				Set(scene, "uuidLabel", Child(root, "Uuid", typeof(UILabel)));
				Set(scene, "btnObjYes", Child(dialog, "Yes", typeof(UIButton)));
				Set(scene, "btnObjNo", Child(dialog, "No", typeof(UIButton)));
				Set(scene, "btnObjOk", Child(dialog, "Ok", typeof(UIButton)));
				Set(scene, "errTitle", Child(dialog, "Title", typeof(UILabel)).GetComponent<UILabel>());
				Set(scene, "errMsg", Child(dialog, "Msg", typeof(UILabel)).GetComponent<UILabel>());
				Set(scene, "errMsgAb", Child(dialog, "MsgAb", typeof(UILabel)).GetComponent<UILabel>());
			});
		}

		/// <summary>TitleScene with the objects TitleScreen finds and the prefabs it instantiates.</summary>
		public static void RegisterTitleUi()
		{
			ConfirmWindow window = WindowPrefab();
			UnityEngine.SceneManagement.SceneManager.RegisterScene("TitleScene", () =>
			{
				GameObject uiRoot = new GameObject("UI Root");
				Child(uiRoot, "BG", typeof(UISprite), typeof(UIButton));
				Child(uiRoot, "TouchToStart", typeof(UISprite));
				Child(uiRoot, "KishuhenAndDataShuufuku");
				Child(uiRoot, "KishuhenNyuuryoku");
				Child(null, "AnnounceLayer");
				Child(null, "DarkScreenLayer");
				GameObject root = new GameObject("TitleScene");
				root.AddComponent<CorrespondenceManager>();
				TitleScreen screen = root.AddComponent<TitleScreen>();
				root.AddComponent<Pritevo.Ingame.TitleScene>();
				Set(screen, "windowPrefab", window.gameObject);
				Set(screen, "versionInfolabel", Child(uiRoot, "Version", typeof(UILabel)).GetComponent<UILabel>());
				Set(screen, "userIDLabel", Child(uiRoot, "UserId", typeof(UILabel)).GetComponent<UILabel>());
				Set(screen, "sizeLabel", Child(uiRoot, "Size", typeof(UILabel)).GetComponent<UILabel>());
				Set(screen, "termsViewPrefab", TermsViewPrefab());
			});
		}

		/// <summary>
		/// The country carousel prefab as CountryMenu and ShopMenu instantiate it: its panel, spring and scroll view, the
		/// arrows it hangs beside itself and the country node it copies (the base's eight parts and rank holder, the event info).
		/// </summary>
		public static GameObject CountryViewPrefab()
		{
			GameObject arrows = Prefab("CountryArrows", go =>
			{
				Child(go, "ArrowL", typeof(UISprite), typeof(UIButton));
				Child(go, "ArrowR", typeof(UISprite), typeof(UIButton));
			});
			GameObject node = Prefab("CountryNode", go =>
			{
				GameObject nodeBase = Child(go, "Base");
				Child(nodeBase, "BG", typeof(UISprite));
				Child(nodeBase, "Belong");
				Child(nodeBase, "Icon", typeof(UISprite));
				Child(nodeBase, "Name", typeof(UILabel));
				Child(nodeBase, "DefectionIcon");
				Child(nodeBase, "CropRanking", typeof(UILabel));
				Child(nodeBase, "CropPoint", typeof(UILabel));
				Child(nodeBase, "Population", typeof(UILabel));
				Child(nodeBase, "Rank");
				Child(go, "EventInfo", typeof(OutgameEventInfo));
				go.AddComponent<CountryNode>();
			});
			return Prefab("CountryView", go =>
			{
				go.AddComponent<UIPanel>();
				go.AddComponent<SpringPanel>().enabled = false;
				go.AddComponent<UIScrollView>();
				CountryView view = go.AddComponent<CountryView>();
				Set(view, "m_node", node.transform);
				Set(view, "arrowsPrefab", arrows);
			});
		}

		/// <summary>TermsView with its WebViewSample prefab and close button.</summary>
		public static GameObject TermsViewPrefab()
		{
			GameObject sample = Prefab("WebViewSample", go => go.AddComponent<WebViewSample>());
			return Prefab("TermsView", go =>
			{
				TermsView view = go.AddComponent<TermsView>();
				Set(view, "webViewSamplePrefab", sample.GetComponent<WebViewSample>());
				Set(view, "closeButton", Child(go, "Close", typeof(UISprite), typeof(UIButton)));
			});
		}

		/// <summary>
		/// OutgameScene as GameManager.Init and the login flow read it: "Main Camera" (GameManager, CorrespondenceManager,
		/// its prefabs and layers), PlayerStatusWindow, PageInfo, Mask, the tab bar, Notification and the layers.
		/// </summary>
		public static void RegisterOutgameUi()
		{
			ConfirmWindow window = WindowPrefab();
			GameObject terms = TermsViewPrefab();
			GameObject policy = Prefab("UserPolicy", go =>
			{
				Child(go, "ShowUserPolicy", typeof(UISprite), typeof(UIButton));
				Child(go, "Agree", typeof(UISprite), typeof(UIButton));
				Child(go, "Close", typeof(UISprite), typeof(UIButton));
			});
			UnityEngine.SceneManagement.SceneManager.RegisterScene("OutgameScene", () =>
			{
				GameObject announce = Child(null, "AnnounceLayer");
				Child(null, "DarkScreenLayer");
				Child(null, "Notification");
				GameObject status = Child(null, "PlayerStatusWindow");
				foreach (string n in new[] { "Name", "Hyourou", "Zeni", "Ralmerex" }) Child(status, n, typeof(UILabel));
				status.AddComponent<PlayerStatusWindow>();
				GameObject page = Child(null, "PageInfo");
				Child(page, "Title", typeof(UILabel));
				Child(Child(page, "Inst"), "Label", typeof(UILabel));
				page.AddComponent<PageInfo>();
				Child(null, "Mask", typeof(BoxCollider));
				GameObject tabBg = new GameObject("TabBG");
				tabBg.SetActive(false);
				Child(tabBg, "TabView", typeof(TabView));

				GameObject camera = new GameObject("Main Camera");
				GameManager gm = camera.AddComponent<GameManager>();
				camera.AddComponent<CorrespondenceManager>();
				Set(gm, "windowPrefab", window);
				Set(gm, "_tabBG", tabBg);
				Set(gm, "announceLayer", announce.transform);
				Set(gm, "termsViewPrefab", terms);
				Set(gm, "userPolicyPrefab", policy);
			});
		}

		/// <summary>The app started again on the same device: a fresh engine and registrations, the same PlayerPrefs.</summary>
		public static GetPlayerID Relaunch(Pritevo.Configurate.ConfigObject config, Action registerScenes = null)
		{
			EngineLoop.Reset();
			ResetStatics();
			Pritevo.Host.GameHost.Register(config);
			if (registerScenes != null) registerScenes();
			return Boot();
		}

		/// <summary>Lines the game logs (Debug and the log callback), from now on.</summary>
		public static System.Collections.Generic.List<string> CaptureLog()
		{
			var lines = new System.Collections.Generic.List<string>();
			Application.logMessageReceived += (c, s, t) => { lock (lines) lines.Add(c); };
			return lines;
		}

		/// <summary>A local HTTP server giving these answers (status, body) in turn, one a request: replies the server stand-in never gives.</summary>
		public static string Serve(params (int status, string body)[] answers)
		{
			HttpListener listener = null;
			int port = 0;
			System.Random random = new System.Random();
			for (int i = 0; i < 20 && listener == null; i++)
			{
				port = 20000 + random.Next(20000);
				HttpListener l = new HttpListener();
				l.Prefixes.Add("http://127.0.0.1:" + port + "/");
				try { l.Start(); listener = l; } catch (HttpListenerException) { l.Close(); }
			}
			new Thread(() =>
			{
				foreach (var answer in answers)
				{
					HttpListenerContext ctx = listener.GetContext();
					byte[] bytes = new UTF8Encoding(false).GetBytes(answer.body);
					ctx.Response.StatusCode = answer.status;
					ctx.Response.ContentType = answer.body.StartsWith("<") ? "text/html; charset=utf-8" : "application/json; charset=utf-8";
					ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
					ctx.Response.Close();
				}
				listener.Stop();
			}) { IsBackground = true }.Start();
			return "http://127.0.0.1:" + port + "/";
		}

		/// <summary>Waits (running frames) until a WWW is done.</summary>
		public static WWW Fetch(string url)
		{
			WWW www = new WWW(url);
			Assert.True(EngineLoop.RunUntil(() => www.isDone, 20f, 1f / 30f, true), "www timed out");
			return www;
		}
	}
}

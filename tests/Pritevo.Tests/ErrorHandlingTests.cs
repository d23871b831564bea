/*
 * Tests how the client reacts to server failures, against the stub server or one-off responses
 * from TestsA.Serve. Some tests boot the game and follow its scenes and dialogs; others build only
 * the needed singletons with Singletons and call CorrespondenceManager or GameManager directly.
 * Shared static state such as config, Server.Maintenance, CryptoForServer.prm_key and
 * GameManager's error flags is set inside each test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pritevo.Common;
using Pritevo.Configurate;
using Pritevo.Crypto;
using UnityEngine;
using Xunit;

namespace Pritevo.Tests
{
	/// <summary>
	/// Job 40 (maintenance and server errors) and the rules the server jobs rest on: the response signature check,
	/// request signing, SendUrlWithRetry's retry and error registration, and DisplayErrorInfo's codes.
	/// </summary>
	public class ErrorHandlingTests : GameTest
	{
		static string ActiveScene { get { return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name; } }

		/// <summary>The singletons these rules read without the whole start: Config, the game's SceneManager, DebugLog.</summary>
		GameManager Singletons()
		{
			// The root stays inactive while components are added and wired, so DebugLog's Awake
			// runs only at SetActive(true), with its label and buttons already set.
			GameObject root = new GameObject("Singletons");
			root.SetActive(false);
			root.AddComponent<Config>().configObject_Release = config;
			root.AddComponent<Pritevo.Common.SceneManager>();
			DebugLog log = root.AddComponent<DebugLog>();
			log.uiLabel = TestsA.Child(root, "LogText", typeof(UILabel)).GetComponent<UILabel>();
			log.openButton = TestsA.Child(root, "Open");
			log.closeButton = TestsA.Child(root, "Close");
			log.sendButton = TestsA.Child(root, "Send");
			log.uidText = TestsA.Child(root, "Uid", typeof(UILabel));
			log.memMonoText = TestsA.Child(root, "MemMono", typeof(UILabel));
			log.memResvText = TestsA.Child(root, "MemResv", typeof(UILabel));
			log.displayObj = TestsA.Child(root, "Display");
			root.SetActive(true);
			GameObject owner = new GameObject("Main Camera");
			// CorrespondenceManager sits on GameManager's object, which is how the retry test
			// reaches it through gm.GetComponent.
			GameManager gm = owner.AddComponent<GameManager>();
			owner.AddComponent<CorrespondenceManager>();
			return gm;
		}

		[Fact]
		public void Job40_MaintenanceAtStart_TitleShowsTheServerMessageAndGoesBackToBoot()
		{
			TestsA.RegisterDownloadUi();
			TestsA.RegisterTitleUi();
			TestsA.Boot();
			RunUntil(() => ActiveScene == "TitleScene", 60f);
			List<string> log = TestsA.CaptureLog();
			// Maintenance is switched on only after a first boot reaches the title, so the
			// relaunch meets it; the finally turns it off even when a wait fails.
			Server.Maintenance = true;
			try
			{
				TestsA.Relaunch(config, () => { TestsA.RegisterDownloadUi(); TestsA.RegisterTitleUi(); });
				RunUntil(() => ActiveScene == "TitleScene" && GameObject.Find("TitleScene") != null && GameObject.Find("TitleScene").GetComponent<Pritevo.Ingame.TitleScene>().isReady, 60f);

				Assert.True(GameManager.maintenanceMode);
				// Maintenance sets maintenanceMode without the error-and-quit path; its message
				// appears only once the title is pressed, and accepting it reloads BootScene.
				Assert.False(SingletonMonoBehaviourOf<DebugLog>().isErrorAndQuit);
				GameObject.Find("TitleScene").GetComponent<Pritevo.Ingame.TitleScene>().Press();
				RunUntil(() => ConfirmWindow.current != null && ConfirmWindow.current.myText.text.StartsWith("メンテナンス中です"));
				Assert.Contains("ただいまメンテナンス中です。", ConfirmWindow.current.myText.text);

				ConfirmWindow.current.Accept();
				RunUntil(() => { lock (log) return log.Contains("SceneManager.loadScene(BootScene)"); });
			}
			finally
			{
				Server.Maintenance = false;
			}
		}

		[Fact]
		public void Job40_NoServerAtBoot_SystemErrorDialogThenQuit()
		{
			// Nothing listens on port 1 of the loopback address, so requests fail and the download
			// scene shows error 999.
			config.url_root = "http://127.0.0.1:1/";
			TestsA.RegisterDownloadUi();
			UnityEngine.SceneManagement.SceneManager.LoadScene("BootScene");
			UILabel message = null;
			RunUntil(() => (message = GameObject.Find("DownloadSceneBeta/ErrorDialog/Msg")?.GetComponent<UILabel>()) != null && message.text.Contains("999"), 30f);

			Assert.StartsWith("[000000]999 : 通信エラーです。", message.text);
			Assert.Equal(GetPlayerID.kStatus.NONE, GetPlayerID.Instance.status);
			// No player ID was obtained, and the quit request comes only from the dialog's OK
			// button.
			Assert.False(Application.isQuitRequested);
			GameObject.Find("DownloadSceneBeta").GetComponent<DownloadSceneBeta>().btnOK();
			RunUntil(() => Application.isQuitRequested);
		}

		static T SingletonMonoBehaviourOf<T>() where T : MonoBehaviour
		{
			return Pritevo.Utility.SingletonMonoBehaviour<T>.Instance;
		}

		[Theory]
		[InlineData("/home/get_player_status?p=%7B%7D", "k={good}; path=/", false, false)]
		[InlineData("/home/get_player_status?p=%7B%7D", "k={bad}; path=/", false, true)]
		[InlineData("/home/get_player_status?p=%7B%7D", "path=/", false, true)]
		[InlineData("/master/dt/item?id=5", "k={raw}", false, false)]
		[InlineData("/home/login?p=%7B%7D", "k={bad}", false, false)]
		[InlineData("/home/get_player_status?p=%7B%7D", "k={bad}", true, false)]
		public void SignatureCheck_OnlySignedPathsNeedACookieKOfTheBody(string path, string cookie, bool notCrypto, bool isError)
		{
			// A signed path passes only with a URL-escaped k cookie equal to the body's signature.
			// The master data path and login skip the check even with a raw or wrong k, and
			// is_not_crypto turns the check off.
			const string key = "0123456789abcdef0123456789abcdef";
			const string body = "{\"err_no\":0,\"err_msg\":\"\",\"player_data\":{\"id\":5,\"name\":\"榛名\"}}";
			Singletons();
			config.is_not_crypto = notCrypto;
			CryptoForServer.prm_key = key;
			// The bad signature covers the body plus one space, so it differs from the good one
			// under the same key.
			string good = GameServerStub.Crypto.Sign(key, body);
			cookie = cookie.Replace("{good}", Uri.EscapeDataString(good)).Replace("{raw}", good)
				.Replace("{bad}", Uri.EscapeDataString(GameServerStub.Crypto.Sign(key, body + " ")));

			Assert.Equal(isError, CorrespondenceManager.isErrorKValueFromServer(Server.UrlRoot.TrimEnd('/') + path, body, cookie));
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void RequestSigning_TheServerTakesAFormSignedWithThePlayersKeyOnly(bool rightKey)
		{
			int id = TestsA.Boot().id;
			int itemId = Pritevo.MasterDataManager.MasterData.item.data.First(m => m.id != 601).id;
			// With a wrong key the server refuses the form: no item is added, the callback never
			// runs, and the client registers 982.
			if (!rightKey) CryptoForServer.prm_key = new string('x', 32);
			var cm = GameObject.Find("DownloadSceneBeta").GetComponent<CorrespondenceManager>();
			var param = new CorrespondenceManager.StItemData { id = id };
			param.item_data.Add(new CorrespondenceManager.StItem(itemId) { item_num = 1 });
			int before = Server.GetPlayer(id).item_data.Count(i => i.item_id == itemId);
			CorrespondenceManager.StItemData_rv answer = null;

			Run(cm, cm.AddItem(param, rv => answer = rv));
			EngineLoop.RunFrames(2);

			int after = Server.GetPlayer(id).item_data.Count(i => i.item_id == itemId);
			Assert.Equal(rightKey ? before + 1 : before, after);
			Assert.Equal(rightKey, answer != null);
			Assert.Equal(rightKey ? 0 : 982, GameManager.m_error_no);
			Assert.Equal(!rightKey, GameManager.serverErrorOccured);
		}

		[Theory]
		[InlineData(500, "Internal Server Error", 200, "{\"err_no\":0,\"err_msg\":\"\",\"appli_version\":\"1.0.0\"}", false, 2, true, 0)]
		[InlineData(500, "Internal Server Error", 503, "Service Unavailable", false, 2, false, 999)]
		[InlineData(200, "{\"err_no\":800,\"err_msg\":\"メンテナンス中\",\"appli_version\":\"\"}", 200, "", false, 1, true, 800)]
		[InlineData(200, "{\"err_no\":800,\"err_msg\":\"メンテナンス中\",\"appli_version\":\"\"}", 200, "", true, 1, true, 0)]
		public void SendUrlWithRetry_TriesTwiceWithAPause_AndRegistersFailuresAndErrorCodes(int status1, string body1, int status2, string body2, bool bundlesDone, int attempts, bool answered, int registered)
		{
			// An err_no 800 answer is taken on the first try and registered unless the saved
			// bundle-load flag is set; a 500 then 503 fails after two tries and registers 999.
			FileController.Save("abLoadComplete0630___", bundlesDone);
			GameManager gm = Singletons();
			string url = TestsA.Serve((status1, body1), (status2, body2));
			config.url_root = url;
			List<string> log = TestsA.CaptureLog();
			CorrespondenceManager.VersionInfo info = null;
			float start = Time.time;

			CorrespondenceManager cm = gm.GetComponent<CorrespondenceManager>();
			Run(cm, cm.GetVersionInfo(v => info = v), 20f);

			int tries;
			// Every attempt writes a waiting log line with the URL, so counting these lines gives
			// the number of tries.
			lock (log) tries = log.Count(l => l.StartsWith("待機中 ") && l.Contains(url));
			Assert.Equal(attempts, tries);
			// About 1.5 s passes after each failed try: the 500-then-503 row needs 1.5 × 2 = 3 s,
			// the first row 1.5 s, and the one-try rows none, with 0.05 s of slack.
			Assert.True(Time.time - start >= 1.5f * (attempts - 1 + (answered ? 0 : 1)) - 0.05f);
			Assert.Equal(answered, info != null);
			List<int> errors = DebugLog.Instance.errorInfoList.Select(e => e.err_no).ToList();
			Assert.Equal(registered == 0 ? new int[0] : new[] { registered }, errors.ToArray());
			Assert.Equal(!answered, GameManager.serverErrorOccured);
		}

		[Theory]
		[InlineData("{\"err_no\":800,\"err_msg\":\"メンテナンス中です\"}", true, false, 800, "メンテナンス中です")]
		[InlineData("{\"err_no\":902,\"err_msg\":\"見つかりません\"}", false, true, 902, "見つかりません")]
		[InlineData("<!DOCTYPE html><html><body>502</body></html>", false, true, 99, "[Fu] サーバー処理が正しく行われませんでした")]
		public void DisplayErrorInfo_MaintenanceOrServerErrorThenTheTitle(string body, bool maintenance, bool serverError, int errNo, string message)
		{
			// Err_no 800 sets maintenance, and other codes set a server error with their message.
			// A non-JSON page becomes code 99 with a fixed message, and each case ends on the
			// title scene.
			GameManager gm = Singletons();
			WWW www = TestsA.Fetch(TestsA.Serve((200, body)));

			gm.DisplayErrorInfo(www);
			RunUntil(() => ActiveScene == "TitleScene", 10f);

			Assert.Equal(maintenance, GameManager.maintenanceMode);
			Assert.Equal(serverError, GameManager.serverErrorOccured);
			Assert.Equal(errNo, GameManager.m_error_no);
			Assert.Equal(message, GameManager.m_error_msg.ToString());
		}
	}
}

/*
 * Tests the app's start-up path against a test server that records every request path. Each test
 * calls TestsA.Boot or TestsA.Relaunch, advances the engine with RunUntil or EngineLoop until a
 * scene or state condition holds, and then compares client state with the server's player records
 * or with the paths in Server.RequestPaths. BootToTitle waits until the title screen is ready.
 * LoginToHome boots once, marks the tutorial done, runs an optional hook and relaunches into
 * OutgameScene. Many tests note Server.RequestPaths.Count before an action and check only the
 * later paths, so requests from an earlier boot are not counted.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using Pritevo.Crypto;
using Pritevo.MasterDataManager;
using Store;
using UnityEngine;
using Xunit;

namespace Pritevo.Tests
{
	/// <summary>The start of the program through login: boot, player id, master data, bundles, login, terms, bonus, web pages, banners.</summary>
	public class BootAndLoginTests : GameTest
	{
		static string ActiveScene { get { return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name; } }

		/// <summary>From BootScene through DownloadSceneBeta to the title, with the UI that DownloadSceneBeta reads.</summary>
		GetPlayerID BootToTitle()
		{
			// The UI is registered ahead of Boot so that it already exists when DownloadSceneBeta
			// reads it during the boot.
			TestsA.RegisterDownloadUi();
			TestsA.RegisterTitleUi();
			GetPlayerID player = TestsA.Boot();
			// Waiting for the scene name alone is not enough: the wait also needs the TitleScene
			// object to exist and its component to report isReady, with a limit of 60.
			RunUntil(() => ActiveScene == "TitleScene" && GameObject.Find("TitleScene") != null && GameObject.Find("TitleScene").GetComponent<Pritevo.Ingame.TitleScene>().isReady, 60f);
			return player;
		}

		/// <summary>A second start of the app as a player who has done the tutorial, into the home scene.</summary>
		GameManager LoginToHome(Action beforeHome = null)
		{
			// The first boot creates the player, and its id is kept to check that the relaunch
			// finds the same player instead of registering a new one.
			int id = TestsA.Boot().id;
			// Marks the tutorial as complete in saved data before the relaunch, so the second
			// start runs as a returning player who has finished it.
			FileController.Save(GameManager.SD_TUTORIAL_COMPLETE, true);
			// beforeHome runs after the first boot and before the relaunch, so a test can seed
			// saved data or server records that the login then reads (Job08 and Job10 do this).
			if (beforeHome != null) beforeHome();
			GetPlayerID again = TestsA.Relaunch(config, TestsA.RegisterOutgameUi);
			Assert.Equal(GetPlayerID.kStatus.ExistPlayer, again.status);
			Assert.Equal(id, again.id);
			// OutgameScene is loaded directly. The wait ends only when the player data loaded by
			// the login carries the id from the first boot, so callers can read
			// GameManager.m_player straight away.
			UnityEngine.SceneManagement.SceneManager.LoadScene("OutgameScene");
			RunUntil(() => GameManager.m_player != null && GameManager.m_player.data != null && GameManager.m_player.data.id == id, 30f);
			return GameObject.Find("Main Camera").GetComponent<GameManager>();
		}

		[Fact]
		public void Job01_Boot_ChecksVersionAndMaintenanceThenReachesTitle()
		{
			// Counts the paths already recorded, so the checks below look only at requests made by
			// this boot.
			int before = Server.RequestPaths.Count;
			BootToTitle();

			Assert.False(GameManager.needVersionUp);
			Assert.False(GameManager.maintenanceMode);
			Assert.Equal(0, GameManager.reviewServer);
			List<string> paths = Server.RequestPaths.Skip(before).ToList();
			int version = paths.IndexOf("/version/get_version");
			int select = paths.IndexOf("/app/boot/select_server");
			int maintenance = paths.IndexOf("/home/check_maintenance");
			// All three paths must appear in the order version, select_server, check_maintenance.
			// For example, indexes 0, 1, 2 pass. A missing path gives -1 from IndexOf, which fails
			// the chained comparisons. The joined path list is the failure message.
			Assert.True(version >= 0 && select > version && maintenance > select, string.Join(",", paths));
		}

		[Fact]
		public void Job02_NewPlayer_GetsIdAndCryptoKey_AndIsKnownOnTheNextStart()
		{
			GetPlayerID player = TestsA.Boot();

			Assert.Equal(GetPlayerID.kStatus.NewPlayer, player.status);
			Assert.True(player.id > 0);
			// The server's record for the new id must hold the same uuid, and the client's crypto
			// state must have taken that record's key and the player id.
			var record = Server.GetPlayer(player.id);
			Assert.NotNull(record);
			Assert.Equal(record.uuid, player.uuid);
			Assert.Equal(record.key, CryptoForServer.prm_key);
			Assert.Equal(player.id, CryptoForServer.player_id);

			// Read before and after the relaunch; equal values show that the second start made no
			// further call to /user/regist_new_user.
			int registrations = ServerCalls("/user/regist_new_user");
			GetPlayerID again = TestsA.Relaunch(config);
			Assert.Equal(GetPlayerID.kStatus.ExistPlayer, again.status);
			Assert.Equal(player.id, again.id);
			Assert.Equal(player.uuid, again.uuid);
			Assert.Equal(registrations, ServerCalls("/user/regist_new_user"));
		}

		[Fact]
		public void Job03_MasterData_DownloadedAfterTheKey_AndCachedPerTable()
		{
			TestsA.Boot();

			Assert.True(MasterData.isSuccess);
			Assert.True(MasterData.item.count > 0);
			Assert.NotNull(MasterData.item.data.Find(i => i.id == 601));
			Assert.True(MasterData.kuni.count >= 7);
			// The cache is a MasterData folder under temporaryCachePath with one file per table,
			// named master_data__<table>.
			string cache = Path.Combine(Application.temporaryCachePath, "MasterData");
			Assert.True(File.Exists(Path.Combine(cache, "master_data__item")));
			Assert.True(File.Exists(Path.Combine(cache, "master_data__scenario")));
			Assert.Contains("/master/dt/character", Server.RequestPaths);
		}

		/// <summary>
		/// Each case changes one thing in the cache between two starts and gives the tables the
		/// relaunch must fetch again: "" for none, one table name, or "*" for a full reload.
		/// </summary>
		[Theory]
		[InlineData("none", "")]
		[InlineData("updateTime", "item")]
		[InlineData("missingFile", "kuni")]
		[InlineData("lastLoadFailed", "*")]
		public void MasterDataCache_ATableIsFetchedAgainOnlyWhenStale(string change, string expected)
		{
			TestsA.Boot();
			string cache = Path.Combine(Application.temporaryCachePath, "MasterData");
			if (change == "updateTime")
			{
				// master_data_info holds one JSON object on its first line. Giving the row whose
				// master_name is items an old update_time should make only the item table be
				// fetched again. The object is written back as a single line with a newline, so
				// the file keeps the same layout.
				string infoPath = Path.Combine(cache, "master_data_info");
				var info = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllLines(infoPath)[0]);
				foreach (var row in info["data"]) if ((string)row["master_name"] == "items") row["update_time"] = "2000-01-01 00:00:00";
				File.WriteAllText(infoPath, info.ToString(Formatting.None) + "\n");
			}
			if (change == "missingFile") File.Delete(Path.Combine(cache, "master_data__kuni"));
			// Sets the saved load-error flag as a failed earlier load would; this case expects
			// every table to be fetched.
			if (change == "lastLoadFailed") FileController.Save("masterdataLoadError0630___", true);
			int before = Server.RequestPaths.Count;

			TestsA.Relaunch(config);

			// Keeps only master-table requests from the relaunch and cuts the 11-character
			// "/master/dt/" prefix, so "/master/dt/item" becomes "item".
			string[] fetched = Server.RequestPaths.Skip(before).Where(p => p.StartsWith("/master/dt/")).Select(p => p.Substring(11)).ToArray();
			// A full reload must make 35 requests. The other cases compare the exact list, so an
			// empty expected value allows no master request at all.
			if (expected == "*") Assert.Equal(35, fetched.Length);
			else Assert.Equal(expected == "" ? new string[0] : new[] { expected }, fetched);
			Assert.True(MasterData.isSuccess);
			Assert.True(MasterData.kuni.count >= 7);
			// In every case the flag must be cleared after the relaunch, including the case that
			// set it.
			Assert.False(FileController.Load<bool>("masterdataLoadError0630___"));
		}

		[Fact]
		public void ExpireTime_CountsDownInWholeSecondsByTheWallClock()
		{
			// Thread.Sleep lets 1.3 s of real time pass without running any engine frame, so only
			// the wall clock can move the timer from 2 to 1.
			ExpireTime timer = 2;
			System.Threading.Thread.Sleep(1300);
			Assert.Equal(1, (int)timer);
		}

		[Fact]
		public void Job04_AssetBundles_DownloadedAtBoot_AndDataRepairClearsThemAndQuits()
		{
			BootToTitle();
			string bundles = Path.Combine(Application.temporaryCachePath, "ab");
			Assert.True(FileController.Load<bool>("abLoadComplete0630___"));
			Assert.True(File.Exists(Path.Combine(bundles, "outgame")));
			Assert.True(AssetBundleManager.DownloadInfo.isDownloadCompleted);

			// The first Accept confirms the repair. The wait then checks for null before reading
			// the label, because it must find the second window, whose TextEx10_greco label
			// contains 再起動, before that window is accepted too.
			GameObject.Find("TitleScene").GetComponent<TitleScreen>().dataShuufuku();
			ConfirmWindow.current.Accept();
			RunUntil(() => ConfirmWindow.current != null && ConfirmWindow.current.transform.FindChild("TextEx10_greco").GetComponent<UILabel>().text.Contains("再起動"));
			ConfirmWindow.current.Accept();
			// The repair must end with a quit request; the asserts below check that the flag, the
			// bundle file and the download state were reset.
			RunUntil(() => Application.isQuitRequested);

			Assert.False(FileController.Load<bool>("abLoadComplete0630___"));
			Assert.False(File.Exists(Path.Combine(bundles, "outgame")));
			Assert.True(AssetBundleManager.DownloadInfo.isRequiredToDownload);
		}

		[Fact]
		public void AssetBundleCache_TheNextStartDownloadsNoBundleAgain()
		{
			BootToTitle();
			int before = Server.RequestPaths.Count;

			// Relaunch gets an action that registers the download and title UI, as BootToTitle
			// does before the first boot.
			TestsA.Relaunch(config, () => { TestsA.RegisterDownloadUi(); TestsA.RegisterTitleUi(); });
			RunUntil(() => ActiveScene == "TitleScene", 60f);

			List<string> bundles = Server.RequestPaths.Skip(before).Where(p => p.StartsWith("/ab/")).ToList();
			// Of all /ab/ requests made by the second start, only the bundle list may be fetched,
			// and no bundle file.
			Assert.Equal(new[] { "/ab/android/list.tsv" }, bundles);
			Assert.False(AssetBundleManager.DownloadInfo.isRequiredToDownload);
			Assert.True(FileController.Load<bool>("abLoadComplete0630___"));
		}

		[Fact]
		public void Job08_Login_LoadsPlayerStatus_AndResendsEveryPendingPurchase()
		{
			// Two purchases with restore set are saved, encrypted, under SD_STORE_PURCHASE inside
			// the hook, before the relaunch whose login must resend them.
			var pending = new List<StorePurchase>
			{
				new StorePurchase { productId = "pritevo.piece.10", receipt = "receipt-a", signature = "s", restore = true },
				new StorePurchase { productId = "pritevo.piece.50", receipt = "receipt-b", signature = "s", restore = true },
			};
			int id = 0;
			LoginToHome(() =>
			{
				// The id is read inside the hook, after the first boot has made the player,
				// because LoginToHome returns only the GameManager.
				id = GetPlayerID.Instance.id;
				FileController.EncryptSave(GameManager.SD_STORE_PURCHASE, JsonConvert.SerializeObject(pending));
			});
			var record = Server.GetPlayer(id);
			RunUntil(() => record.ralmerex_pay > 0 && !GameManager.corresponding, 20f);
			// The second wait continues until the server total reaches 65, the expected sum of
			// both resends, and GameManager.corresponding is false.
			EngineLoop.RunUntil(() => record.ralmerex_pay == 65 && !GameManager.corresponding, 5f, 1f / 30f, true);
			EngineLoop.RunFrames(5);

			Assert.Equal(record.zeni, GameManager.m_player.data.zeni);
			Assert.Equal(record.unit_data.Count, GameManager.m_player.general_box.Count);
			// Each purchase must be credited once. The expected server total is written as 10 + 55
			// = 65, and the client's ralmerexPiecePaid must match it.
			Assert.Equal(10 + 55, record.ralmerex_pay);
			Assert.Equal(65, GameManager.m_player.ralmerexPiecePaid);
			// Once both purchases have been accepted, the saved pending list must be the empty
			// JSON array.
			Assert.Equal("[]", FileController.DecryptLoad(GameManager.SD_STORE_PURCHASE));
		}

		[Fact]
		public void Job09_Terms_AgreeIsRecordedAndOpensTheHome()
		{
			GameManager gm = LoginToHome();
			int id = GameManager.m_player.data.id;
			GameObject policy = null;
			// Polls until Notification has a child and takes the first child as the terms window.
			// The assignment inside the condition keeps that child for the click below.
			RunUntil(() => (policy = GameObject.Find("Notification").transform.childCount > 0 ? GameObject.Find("Notification").transform.GetChild(0).gameObject : null) != null);
			// Before the click, the server must still show no agreement.
			Assert.Equal(0, Server.GetPlayer(id).agree_contract);

			policy.transform.Find("Agree").GetComponent<UIButton>().OnClick();
			// The wait ends when the window is gone, seen through policy == null, and the home tab
			// background is active.
			RunUntil(() => policy == null && gm.tabBg.activeSelf);

			Assert.Equal(1, Server.GetPlayer(id).agree_contract);
		}

		[Fact]
		public void Job10_LoginBonus_GoesToThePresentBoxAndIsAnnounced()
		{
			LoginToHome(() =>
			{
				// Seeds outgame tutorial progress of 1 << 1 (2) and marks the contract agreed on
				// the server, so the terms window that Job09 waits for is not the first window.
				FileController.Save<int>(GameManager.SD_OUTGAME_TUTORIAL, 1 << 1);
				Server.GetPlayer(GetPlayerID.Instance.id).agree_contract = 1;
			});
			int id = GameManager.m_player.data.id;
			// The present whose msg_id is 1 is treated as the login bonus; the wait also needs the
			// confirm window that announces it.
			RunUntil(() => GameManager.m_player.present_box.Exists(i => i.item_data.msg_id == 1) && ConfirmWindow.current != null);

			Item bonus = GameManager.m_player.present_box.Find(i => i.item_data.msg_id == 1);
			var present = Server.GetPlayer(id).ItemById(bonus.item_data.id);
			Assert.NotNull(present);
			Assert.Equal(present.item_id, bonus.item_data.item_id);
			// Expected label: an item_id of -1 shows the count followed by 銭, such as 500銭; any
			// other id shows the master item name in 「」, then x and the count, such as 「name」x3.
			string shown = present.item_id == -1 ? present.item_num + "銭" : "「" + MasterData.item.data.Find(m => m.id == present.item_id).name + "」x" + present.item_num;
			Assert.Equal(shown, ConfirmWindow.current.transform.GetChild(12).GetComponent<UILabel>().text);
			Assert.False(GameManager.needVersionUp);
		}

		[Fact]
		public void Job32_VersionUpdatePrompt_SendsThePlayerToTheStore()
		{
			// The app version is lowered before booting, and the test then expects needVersionUp
			// to be set.
			config.app_version = "0.9.0";
			// The log is captured before the boot so that the OpenURL line can be searched
			// afterwards; it is read under lock(log).
			List<string> log = TestsA.CaptureLog();
			int before = Server.RequestPaths.Count;
			BootToTitle();
			Assert.True(GameManager.needVersionUp);
			Assert.Contains("/version/get_version", Server.RequestPaths.Skip(before));
			// When an update is needed, the boot must stop after the version request, so
			// select_server is not among the new paths.
			Assert.DoesNotContain("/app/boot/select_server", Server.RequestPaths.Skip(before));

			GameObject.Find("TitleScene").GetComponent<Pritevo.Ingame.TitleScene>().Press();
			RunUntil(() => ConfirmWindow.current != null);
			ConfirmWindow.current.Accept();

			lock (log) Assert.Contains(log, l => l.Contains("OpenURL(" + GameManager.URL_STORE + ")"));
			Assert.Equal("TitleScene", ActiveScene);
		}

		[Fact]
		public void Job38_WebPages_OpenTheirPageInTheWebViewAndClose()
		{
			TestsA.Boot();
			// No login is run. A bare GameManager on a new Main Camera object gets the terms
			// prefab and the announce layer through TestsA.Set, and DisplayTermsView uses both.
			GameObject announce = new GameObject("AnnounceLayer");
			GameManager gm = new GameObject("Main Camera").AddComponent<GameManager>();
			TestsA.Set(gm, "termsViewPrefab", TestsA.TermsViewPrefab());
			TestsA.Set(gm, "announceLayer", announce.transform);

			gm.DisplayTermsView();
			EngineLoop.RunFrames(3);

			WebViewObject web = UnityEngine.Object.FindObjectOfType<WebViewObject>();
			Assert.NotNull(web);
			Assert.Equal("http://portal.example/member0309/rule/Rule.html", web.url);
			Assert.True(web.visibility);
			// The top margin scales 44 by the screen height over 640. With the stub's default
			// height of 1136, that is 44 * 1136 / 640 = 78 in integer division.
			Assert.Equal(44 * Screen.height / 640, web.marginTop);
			TermsView view = announce.GetComponentInChildren<TermsView>();
			Assert.NotNull(view);

			// Closing the TermsView must remove the web view within two frames.
			view.Close();
			EngineLoop.RunFrames(2);
			Assert.Null(UnityEngine.Object.FindObjectOfType<WebViewObject>());
		}

		[Fact]
		public void Job39_Banners_LoadedFromTheServerListAndScrolled()
		{
			BootToTitle();
			GameObject camera = new GameObject("Main Camera");
			camera.AddComponent<CorrespondenceManager>();
			// The banner prefab gets a UITexture, and the holder gets a child named Base, where
			// the test looks for shown banners. A StayTime of 0.5 lets paging happen within the
			// frames run below.
			GameObject bannerPrefab = TestsA.Prefab("BannerItem", go => go.AddComponent<UITexture>());
			GameObject holder = new GameObject("Banner");
			GameObject bannerBase = TestsA.Child(holder, "Base");
			DisplayBanner banner = holder.AddComponent<DisplayBanner>();
			banner.BunnerPrefab = bannerPrefab;
			banner.StayTime = 0.5f;

			// Waits for the first banner under Base, then runs 15 more frames before counting the
			// banners shown.
			RunUntil(() => bannerBase.transform.childCount > 0, 10f);
			EngineLoop.RunFrames(15);

			int shown = bannerBase.transform.childCount;
			Assert.Contains("/home/get_banner", Server.RequestPaths);
			// Every banner shown must have received a texture.
			for (int i = 0; i < shown; i++) Assert.NotNull(bannerBase.transform.GetChild(i).GetComponent<UITexture>().mainTexture);
			float start = bannerBase.transform.GetChild(0).localPosition.x;
			EngineLoop.RunFrames(60);
			// several banners page through one by one; a single one scrolls out with its base
			Assert.True(shown > 1 ? bannerBase.transform.GetChild(0).localPosition.x < start : bannerBase.transform.localPosition.x < 0);
		}
	}
}

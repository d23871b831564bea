/*
 * Tests of the title screen's start button and its device-transfer codes, all built on Title.
 * Title saves a returning player's uuid and tutorial flag, runs the player lookup, builds the
 * objects TitleScreen looks up, loads TitleScene and sets its labels and dialog prefab. Each test
 * then presses the start button or calls a transfer-code method and steps the engine with
 * RunUntil. It checks the dialogs, the scene changes, the saved data and the server stub's players
 * and request paths. AcceptDialog matches each dialog by its title, so a test must accept the
 * dialogs in the order the title shows them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using EngineScenes = UnityEngine.SceneManagement.SceneManager;

namespace Pritevo.Tests
{
	/// <summary>Jobs 5-7: the title screen's start button and the data-transfer codes, through TitleScene/TitleScreen.</summary>
	public class TitleAndTransferTests : OutgameTest
	{
		/// <summary>
		/// Set by Title and read by the tests after it returns.
		/// </summary>
		UILabel userIdLabel;
		UIButton startButton;

		/// <summary>
		/// A returning player (a uuid saved on the device) and the host's TitleScene with the scene objects that
		/// TitleScreen finds and the labels and dialog prefab its scene gives it; runs until the title takes touches.
		/// With moved, the server has since answered that the player's data went to another device, and the device asks again.
		/// </summary>
		TitleScreen Title(bool tutorialDone = true, bool moved = false)
		{
			// Clears both flags so that values left by another test don't steer the title screen.
			GameManager.needVersionUp = GameManager.maintenanceMode = false;
			// A fresh uuid on the device makes this a returning player, and the assert below
			// requires the lookup to report ExistPlayer.
			FileController.Save<string>(GameManager.SD_PLAYER_UUID, Guid.NewGuid().ToString());
			FileController.Save<bool>(GameManager.SD_TUTORIAL_COMPLETE, tutorialDone);
			GetPlayerID pid = StartPlayer();
			Assert.Equal(GetPlayerID.kStatus.ExistPlayer, pid.status);
			if (moved)
			{
				// Marks this uuid as moved in the stub's world, then reruns GetPlayerID's private
				// Start so the device asks the server again and gets that answer.
				Get<HashSet<string>>(Get<GameServerStub.World>(Server, "world"), "movedUuids").Add(pid.uuid);
				RunPrivate(pid, "Start");
			}
			GameObject ui = Obj("UI Root", null);
			GameObject bg = Obj("BG", ui.transform, typeof(UIButton), typeof(ClickToScene));
			GameObject touch = Obj("TouchToStart", ui.transform, typeof(UISprite), typeof(UIObjectWithAnimation));
			Set(bg.GetComponent<ClickToScene>(), "touchToStart", touch.GetComponent<UIObjectWithAnimation>());
			// Keeps these objects through the LoadScene call below, which would otherwise destroy
			// them.
			foreach (GameObject go in new[] { ui, Obj("KishuhenAndDataShuufuku", null), Obj("KishuhenNyuuryoku", null), Obj("AnnounceLayer", null), Obj("DarkScreenLayer", null) })
				UnityEngine.Object.DontDestroyOnLoad(go);
			GameObject window = WindowPrefab();
			EngineScenes.LoadScene("TitleScene");
			TitleScreen title = GameObject.Find("TitleScene").GetComponent<TitleScreen>();
			userIdLabel = Obj("UserID", ui.transform, typeof(UILabel)).GetComponent<UILabel>();
			Set(title, "userIDLabel", userIdLabel);
			Set(title, "versionInfolabel", Obj("Version", ui.transform, typeof(UILabel)).GetComponent<UILabel>());
			Set(title, "sizeLabel", Obj("Size", ui.transform, typeof(UILabel)).GetComponent<UILabel>());
			Set(title, "windowPrefab", window);
			startButton = bg.GetComponent<UIButton>();
			// Starts disabled so the wait below ends only once the title enables it; with moved
			// the title never gets that far, so there is no wait.
			startButton.enabled = false;
			if (!moved) RunUntil(() => startButton.enabled);
			return title;
		}

		/// <summary>Presses the dialog's accept button once it has slid in.</summary>
		static void AcceptDialog(string titleText)
		{
			// The label under child 1, child 0 holds the dialog's title, and waiting for the
			// expected text keeps an earlier dialog from being accepted by mistake.
			RunUntil(() => ConfirmWindow.current != null && ConfirmWindow.current.transform.GetChild(1).GetChild(0).GetComponent<UILabel>().text == titleText);
			ConfirmWindow.current.Accept();
		}

		[Fact]
		public void Job05_TitleStart_ShowsTheUserIdAndGoesToOutgame()
		{
			Title();
			GetPlayerID pid = GetPlayerID.Instance;
			Assert.Equal("USER ID : " + (pid.id + pid.add), userIdLabel.text);

			startButton.GetComponent<ClickToScene>().Press();
			RunUntil(() => EngineScenes.GetActiveScene().name == "OutgameScene");
			Assert.NotNull(GameObject.Find("OutgameScene"));
			// Unity's overloaded != null treats a destroyed button as null, so this passes if the
			// button is gone or disabled.
			Assert.False(startButton != null && startButton.enabled);
		}

		[Fact]
		public void Job06_IssueTransferCode_ShowsTheCodeTheServerIssued()
		{
			TitleScreen title = Title();
			title.kishuhenCodeHakkou();
			AcceptDialog("機種変更コード発行");
			RunUntil(() => ConfirmWindow.current != null && WindowText().Contains("機種変更コード「"));
			string text = WindowText();
			// Takes the text between the brackets: with 「 at index 5 and 」 at index 10 it starts
			// at 6 with length 4.
			string code = text.Substring(text.IndexOf('「') + 1, text.IndexOf('」') - text.IndexOf('「') - 1);
			Assert.False(string.IsNullOrWhiteSpace(code));
			Assert.Contains("/hikitsugi/issue_password", Server.RequestPaths);
		}

		[Fact]
		public void Job07_EnterTransferCode_MovesTheOldPlayDataHereAndQuits()
		{
			TitleScreen title = Title(tutorialDone: false);
			int oldId = GetPlayerID.Instance.id;
			// Renames the player on the server so the check at the end shows the old data reached
			// the new id.
			Server.GetPlayer(oldId).name = "旧端末の主";
			title.kishuhenCodeHakkou();
			AcceptDialog("機種変更コード発行");
			RunUntil(() => ConfirmWindow.current != null && WindowText().Contains("機種変更コード「"));
			string text = WindowText();
			string code = text.Substring(text.IndexOf('「') + 1, text.IndexOf('」') - text.IndexOf('「') - 1);
			ConfirmWindow.current.Accept();

			// Waits until the issued-code window is gone, so ConfirmWindow.current is the input
			// dialog opened next.
			RunUntil(() => GameObject.Find("ConfirmWindow(Clone)") == null);
			title.kishuhenCodeNyuuryoku();
			Assert.NotNull(ConfirmWindow.current.InputField);
			ConfirmWindow.current.InputField.GetComponent<UIInput>().value = code;
			ConfirmWindow.current.Accept();
			AcceptDialog("機種変更最終確認");
			AcceptDialog("機種変更完了");
			// The transfer ends in a quit request; the tutorial flag is then expected to be true
			// even though Title saved false.
			RunUntil(() => Application.isQuitRequested);

			int newId = FileController.Load<int>(GameManager.SD_PLAYER_ID);
			Assert.NotEqual(oldId, newId);
			Assert.Equal(newId, GetPlayerID.Instance.id);
			Assert.Equal("旧端末の主", Server.GetPlayer(newId).name);
			Assert.True(FileController.Load<bool>(GameManager.SD_TUTORIAL_COMPLETE));
		}

		// No server when the code is entered: the new player can't be registered, which the title says, and nothing moves.
		[Fact]
		public void Job07_EnterTransferCode_WithNoServerSaysNothingWasMoved()
		{
			TitleScreen title = Title(tutorialDone: false);
			int id = GetPlayerID.Instance.id;
			// Port 1 on loopback makes every request fail.
			config.url_root = "http://127.0.0.1:1/";
			title.kishuhenCodeNyuuryoku();
			ConfirmWindow.current.InputField.GetComponent<UIInput>().value = "ABCDEFGH";
			ConfirmWindow.current.Accept();
			RunUntil(() => ConfirmWindow.current != null && WindowText().Contains("新プレイヤーを登録できません"));
			Assert.Equal(id, GetPlayerID.Instance.id);
		}

		[Fact]
		public void Job07_TheOldDeviceOfMovedPlayDataIsToldSo()
		{
			Title(moved: true);
			AcceptDialog("プレイデータエラー");
			RunUntil(() => EngineScenes.GetActiveScene().name == "BootScene");
			Assert.False(startButton != null && startButton.enabled);
		}
	}
}

using System.Linq;
using GameServerStub;
using UnityEngine;
using Xunit;

namespace Pritevo.Tests
{
	/// <summary>Jobs 11-12: the new player's tutorial (name step) and receiving a present.</summary>
	public class TutorialAndPresentTests : OutgameTest
	{
		[Fact]
		public void Job11_Tutorial_NewPlayerNamesThemselvesAndTheSheetMovesOnToTheGacha()
		{
			GetPlayerID pid = StartPlayer();
			Assert.Equal(GetPlayerID.kStatus.NewPlayer, pid.status);
			Camera();
			GameObject sheet = Obj("TutorialSet", null);
			sheet.SetActive(false);
			UILabel message = Obj("Message", sheet.transform, typeof(UILabel)).GetComponent<UILabel>();
			sheet.AddComponent<UIButton>();
			TutorialSet tutorial = sheet.AddComponent<TutorialSet>();
			Set(tutorial, "messageField", message);
			Set(tutorial, "confirmWindowPrefab", WindowPrefab());
			Set(gm, "tutorialSetPrefab", Prefab(sheet));

			Run(gm, gm.RegisterNewPlayer());
			Assert.Equal(GetPlayerID.kStatus.ExistPlayer, pid.status);
			UIButton tap = GameObject.Find("Notification").GetComponentInChildren<UIButton>();
			EngineLoop.Step();
			tap.OnClick();
			RunUntil(() => ConfirmWindow.current != null && ConfirmWindow.current.InputField != null);
			ConfirmWindow.current.InputField.GetComponent<UIInput>().value = "ミツ";
			EngineLoop.Step();
			ConfirmWindow.current.Accept();

			RunUntil(() => Server.GetPlayer(pid.id).name == "ミツ");
			RunUntil(() => GameManager.m_player.data.name == "ミツ");
			UILabel shown = GameObject.Find("Notification").GetComponentInChildren<UILabel>();
			Assert.StartsWith("まずは「榛名のかけら」でガチャを引き", shown.text);
		}

		[Fact]
		public void TutorialGacha_TakesFivePiecesAndShowsTheStarterWithoutAServerDraw()
		{
			int id = Home();
			FileController.Save<bool>(GameManager.SD_TUTORIAL_COMPLETE, false);
			GameObject menu = Obj("GachaMenu", null);
			menu.SetActive(false);
			Set(gm, "gachaMenu", menu.AddComponent<GachaMenu>());
			int draws = Server.RequestPaths.Count(p => p == "/gacha/get_gacha_item");

			gm.TryGacha(new CorrespondenceManager.StGacha { id = 1, need_qty = 5 });
			EngineLoop.RunFrames(10);
			Assert.Equal(5, GameManager.m_player.ralmerexPieceFree);
			Assert.Single(GameManager.m_player.general_box);
			Assert.Equal(draws, Server.RequestPaths.Count(p => p == "/gacha/get_gacha_item"));
			Assert.Equal(10, Server.GetPlayer(id).ralmerex_free);
		}

		[Fact]
		public void TutorialBattle_FieldsQuest602sTestTeamInsteadOfTheDeck()
		{
			StartPlayer();
			Camera();
			GameManager.m_player.data = new CorrespondenceManager.StPlayer { id = 1 };
			GameManager.m_player.decks.Add(new Deck(0));
			GameManager.corresponding = false;
			GameManager.mStoryMode = false;
			GameManager.curQuestId = 602;

			gm.SetParameterForIngame();
			Pritevo.SceneParameter.SceneParameterArg_OutgameToIngame arg = Pritevo.SceneParameter.SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame;
			Assert.Equal(602, arg.quest_id);
			Assert.Equal(new[] { 1, 2, 3 }, arg.character.Select(c => c.character_id));
			Assert.All(arg.character, c => Assert.Equal(5, c.level));
			Assert.DoesNotContain(arg.character, c => c.is_helper);
		}

		[Fact]
		public void Job12_PresentBox_ReceivingPiecesAddsThemAndEmptiesTheBox()
		{
			int id = Home(arrange: p => p.item_data.Add(new OwnItem { id = 9000001, item_id = 601, item_num = 5 }));
			Assert.Single(GameManager.m_player.present_box);
			int before = GameManager.m_player.ralmerexPieceFree;

			GameObject viewObj = ReceiveTheOnePresent();

			RunUntil(() => GameManager.m_player.present_box.Count == 0);
			Assert.Equal(before + 5, GameManager.m_player.ralmerexPieceFree);
			Assert.Equal(15, Server.GetPlayer(id).ralmerex_free);
			Assert.DoesNotContain(Server.GetPlayer(id).item_data, i => i.id == 9000001);
			Assert.Contains("榛名のかけらを\n5個受け取りました。", WindowText());
			RunUntil(() => viewObj.GetComponentsInChildren<UILabel>().Any(l => l.text == "プレゼントはありません。"));
		}

		// A general in a present (item 44: character 2) comes with its weapon and armor once each: the box holds what the server holds.
		[Fact]
		public void Job12_PresentBox_AGeneralComesWithItsGearOnce()
		{
			int id = Home(arrange: p => p.item_data.Add(new OwnItem { id = 9000002, item_id = 44, item_num = 1 }));
			int items = GameManager.m_player.item_box.Count;

			ReceiveTheOnePresent();

			RunUntil(() => GameManager.m_player.present_box.Count == 0);
			General general = GameManager.m_player.general_box.Single(g => g.unit_data.unit_id == 2);
			Assert.Equal(items + 2, GameManager.m_player.item_box.Count);
			Assert.Equal(Server.GetPlayer(id).item_data.Select(i => i.id).OrderBy(i => i), GameManager.m_player.item_box.Select(i => i.item_data.id).OrderBy(i => i));
			Assert.Contains(GameManager.m_player.item_box, i => i.item_data.id == general.unit_data.weapon_own_item_id);
			Assert.Contains(GameManager.m_player.item_box, i => i.item_data.id == general.unit_data.armor_own_item_id);
		}

		/// <summary>The present box (PresentView) with a node per present; presses "receive" on the one present there.</summary>
		GameObject ReceiveTheOnePresent()
		{
			GameObject node = Obj("PresentNode", null);
			node.SetActive(false);
			Obj("Name", node.transform, typeof(UILabel));
			Obj("ReceiveButton", node.transform, typeof(UIButton));
			GameObject viewObj = Obj("PresentView(Clone)", null);
			viewObj.SetActive(false);
			PresentView view = viewObj.AddComponent<PresentView>();
			Set(view, "m_node", Prefab(node).transform);
			viewObj.SetActive(true);
			view.Init();
			RunUntil(() => viewObj.transform.childCount == 1);
			viewObj.transform.GetChild(0).Find("ReceiveButton").GetComponent<UIButton>().OnClick();
			return viewObj;
		}
	}
}

using System.Collections.Generic;
using System.Linq;
using GameServerStub;
using Pritevo.SceneParameter;
using UnityEngine;
using Xunit;

namespace Pritevo.Tests
{
	/// <summary>Jobs 11-12: the new player's tutorial (name, first gacha, first battle, country) and receiving a present.</summary>
	public class TutorialAndPresentTests : OutgameTest
	{
		[Fact]
		public void Job11_Tutorial_NewPlayerNamesThemselvesDrawsTheServersGeneralFightsAndChoosesTheirCountry()
		{
			GetPlayerID pid = StartPlayer();
			Assert.Equal(GetPlayerID.kStatus.NewPlayer, pid.status);
			TutorialScene();
			Player server = Server.GetPlayer(pid.id);

			Run(gm, gm.RegisterNewPlayer());
			Assert.Equal(GetPlayerID.kStatus.ExistPlayer, pid.status);
			Assert.Single(GameObject.Find("Notification").GetComponentsInChildren<TutorialSet>());
			UIButton tap = GameObject.Find("Notification").GetComponentInChildren<UIButton>();
			RunUntil(() => !GameManager.corresponding);
			tap.OnClick();
			RunUntil(() => ConfirmWindow.current != null && ConfirmWindow.current.InputField != null);
			ConfirmWindow.current.InputField.GetComponent<UIInput>().value = "ミツ";
			EngineLoop.Step();
			ConfirmWindow.current.Accept();

			RunUntil(() => Server.GetPlayer(pid.id).name == "ミツ");
			RunUntil(() => GameManager.m_player.data.name == "ミツ");
			UILabel shown = GameObject.Find("Notification").GetComponentInChildren<UILabel>();
			Assert.StartsWith("まずは「榛名のかけら」でガチャを引き", shown.text);
			Assert.Equal("Gacha", GameManager.curDirectoryName.ToString());

			// The tutorial's draw from the gacha the page lists: five of the pieces the server gave, no draw on the server,
			// and the expression shows the general and the Haruna the server gave.
			Obj("StatusLayer", null);
			Obj("BGImageGacha", null, typeof(SpriteRenderer));
			GachaMenu menu = Obj("GachaMenu", null, typeof(GachaMenu)).GetComponent<GachaMenu>();
			Set(menu, "darkScreenPrefab", Get<DarkScreen>(gm, "darkScreenPrefab").gameObject);
			Set(menu, "darkScreenLayer3", GameObject.Find("DarkScreenLayer3").transform);
			Set(gm, "gachaMenu", menu);
			RunUntil(() => Get<List<CorrespondenceManager.StGacha>>(menu, "m_gachas").Count > 0);
			int draws = ServerCalls("/gacha/get_gacha_item");
			Window(Get<List<CorrespondenceManager.StGacha>>(menu, "m_gachas").Single(g => g.id == 1)).Press();
			RunUntil(() => menu.newGeneral != null);
			Assert.Equal(server.unit_data.Single().unit_id, menu.newGeneral.unit_data.unit_id);
			Assert.Equal(Item.ItemType.Ralmerex, menu.newItem.itemType);
			Assert.Contains(server.item_data, i => i.id == menu.newItem.item_data.id);
			Assert.Equal(server.ralmerex_free - 5, GameManager.m_player.ralmerexPieceFree);
			Assert.Equal(draws, ServerCalls("/gacha/get_gacha_item"));

			// Closing the new general's detail (GeneralDetailWindow.Remove) tells the sheet, which starts the first battle:
			// quest 602 with its test team.
			GameObject.Find("Notification").GetComponentInChildren<TutorialSet>().ReturnFromGacha();
			RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "IngameScene");
			SceneParameterArg_OutgameToIngame arg = SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame;
			Assert.Equal(602, arg.quest_id);
			Assert.Equal(new[] { 1, 2, 3 }, arg.character.Select(c => c.character_id));
			Assert.All(arg.character, c => Assert.Equal(5, c.level));
			Assert.DoesNotContain(arg.character, c => c.is_helper);

			// Back home with quest 602 won (the battle is job 18's), the login makes a new sheet at its after-battle line;
			// a tap leads to the country step.
			Object.Destroy(gm.gameObject);
			EngineLoop.Step();
			ShopMenu shop = TutorialScene();
			SceneParameter_IngameToOutgame.sceneParameter_ingameToOutgame = new SceneParameterArg_IngameToOutgame { is_clear = true, quest_id = 602 };
			RunPrivate(gm, "GetPlayerId", pid.uuid);
			TutorialSet again = GameObject.Find("AnnounceLayer").GetComponentInChildren<TutorialSet>();
			UILabel line = again.transform.Find("Message").GetComponent<UILabel>();
			Assert.StartsWith("見事な初陣でした！", line.text);
			RunUntil(() => !GameManager.corresponding);
			again.GetComponent<UIButton>().OnClick();
			Assert.Equal("最後に、あなたが所属する国を選びましょう。", line.text);
			Assert.Equal("Defection", GameManager.curDirectoryName.ToString());

			// the shop's page for that directory (GameManager.Update's page for it): the carousel, moved one country on, and its choice
			GameManager.cur_page = GameManager.PAGE.SHOP;
			shop.MyUpdate();
			CountryView view = null;
			RunUntil(() => (view = Get<CountryView>(shop, "countryView")) != null && view.nodes.Count == 3);
			Get<GameObject>(view, "arrows").transform.GetChild(1).GetComponent<UIButton>().OnClick();
			Get<DefectionWindow>(shop, "defectionWindow").Press();
			Assert.Contains("所属国を「" + CountryMenu.countries[1].countryName + "」にします。", ConfirmWindow.current.myText.text);
			ConfirmWindow.current.Accept();

			RunUntil(() => !GameManager.inTutorial);
			Assert.Equal(2, server.shozoku_koku);
			Assert.True(server.tutorialDone);
			Assert.Equal(10, server.Pieces);
			Assert.True(FileController.Load<bool>(GameManager.SD_TUTORIAL_COMPLETE));
			Assert.True(gm.tabBg.activeSelf);
			EngineLoop.Step();
			Assert.True(again == null);
		}

		/// <summary>
		/// The outgame the tutorial runs in (the camera, the scene root, the sheet's prefab) and what its steps look up: the tab
		/// bar (its TabView with the node it copies, the arrows beside it) and the quest and shop pages TabView finds, the shop's
		/// country choice (window, dark screen, defection button, view container, carousel), the status panel whose "Country"
		/// badge the steps switch, and the layer the after-battle sheet goes under.
		/// </summary>
		ShopMenu TutorialScene()
		{
			Camera();
			OutgameRoot();
			GameObject sheet = Obj("TutorialSet", null);
			sheet.SetActive(false);
			UILabel message = Obj("Message", sheet.transform, typeof(UILabel)).GetComponent<UILabel>();
			sheet.AddComponent<UIButton>();
			TutorialSet tutorial = sheet.AddComponent<TutorialSet>();
			Set(tutorial, "messageField", message);
			Set(tutorial, "confirmWindowPrefab", WindowPrefab());
			Set(gm, "tutorialSetPrefab", Prefab(sheet));
			GameObject node = TestsA.Prefab("TabNode", go =>
			{
				go.AddComponent<UIButton>();
				Obj("Image", go.transform, typeof(UISprite));
				Obj("Label", go.transform, typeof(UILabel));
				Obj("Icon", go.transform, typeof(UISprite));
				Obj("Text", Obj("Date", go.transform).transform, typeof(UILabel));
				go.AddComponent<TabNode>();
			});
			GameObject questObj = Obj("QuestMenu", null);
			Obj("Root", questObj.transform);
			questObj.AddComponent<QuestMenu>();
			GameObject shopObj = Obj("ShopMenu", null);
			Obj("Root", shopObj.transform);
			ShopMenu shop = shopObj.AddComponent<ShopMenu>();
			Set(shop, "windowPrefab", WindowPrefab());
			Set(shop, "darkScreenPrefab", TestsA.Prefab("DarkScreen", go => { go.AddComponent<UITexture>(); go.AddComponent<DarkScreen>(); }));
			Set(shop, "defectionWindowPrefab", TestsA.Prefab("DefectionWindow", go => go.AddComponent<DefectionWindow>()));
			Set(shop, "viewContainerPrefab", TestsA.Prefab("ViewContainer", go => go.AddComponent<ViewContainer>()));
			Set(shop, "countryViewPrefab", TestsA.CountryViewPrefab());

			GameObject tabBg = Obj("TabBG", null);
			tabBg.SetActive(false);
			GameObject tabs = Obj("TabView", tabBg.transform, typeof(UIScrollView));
			Obj("TabBack", tabBg.transform);
			GameObject arrows = Obj("Arrows", tabBg.transform);
			Obj("ArrowL", arrows.transform, typeof(UISprite), typeof(Arrow));
			Obj("ArrowR", arrows.transform, typeof(UISprite), typeof(Arrow));
			TabView tabView = tabs.AddComponent<TabView>();
			Set(tabView, "m_node", node.transform);
			Set(gm, "_tabBG", tabBg);
			Set(gm, "m_tabView", tabView);
			GameObject status = Obj("PlayerStatusWindow", null);
			Obj("Country", status.transform);
			Set(gm, "playerStatusWindow", status.AddComponent<PlayerStatusWindow>());
			Set(gm, "announceLayer", GameObject.Find("AnnounceLayer").transform);
			return shop;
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

		// A treasure (item 42, category 6) is named by its master row, as the other items are.
		[Fact]
		public void Job12_PresentBox_ATreasureIsReceivedUnderItsName()
		{
			Home(arrange: p => p.item_data.Add(new OwnItem { id = 9000003, item_id = 42, item_num = 1 }));

			ReceiveTheOnePresent();

			RunUntil(() => GameManager.m_player.present_box.Count == 0);
			Assert.Contains("銀の茶碗を\n1個受け取りました。", WindowText());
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

using System.Collections.Generic;
using System.Linq;
using GameServerStub;
using UnityEngine;
using Xunit;

namespace Pritevo.Tests
{
	/// <summary>
	/// Jobs 24 (general detail: special level-up), 25 (items used on a general), 26 (break curse), 27 (appraise),
	/// 28 (sell / convert), and the rules these rest on: the server's result is applied to the player's boxes.
	/// </summary>
	public class GeneralAndItemTests : HomeJobTest
	{
		const int ExpScroll = 35, Tachi = 1, Yari = 2, BreakCurseScroll = 701;

		[Fact]
		public void Job24_GeneralDetail_PowerAttackLevelUpSpendsThePointsItShows()
		{
			PlayerOutgame me = Login(p => p.tokusei_point = 150);
			General general = me.general_box[0];
			int cost = general.powerAttackSkill.lvup_exp;
			GeneralDetailWindow detail = DetailWindow(general);

			Call(detail, "OnPowerAttack");
			Assert.Contains("特性Pを[ff0000]" + cost, WindowText());
			Accept();
			// (the window's status page that UpdateStatus redraws next is not built here)
			RunUntil(() => general.power_attack_lv == 2);

			Assert.Equal(2, general.power_attack_lv);
			Assert.Equal(150 - cost, me.data.tokusei_point);
			Player server = Server.GetPlayer(id);
			Assert.Equal(2, server.UnitById(general.unit_data.id).power_attack_lv);
			Assert.Equal(150 - cost, server.tokusei_point);
		}

		// err_no 904 (points short) from /unit/add_lv reaches the window, which leaves the general and the points as they were.
		[Fact]
		public void Job24_GeneralDetail_ShortOfPointsChangesNothing()
		{
			PlayerOutgame me = Login(p => p.tokusei_point = 0);
			General general = me.general_box[0];
			GeneralDetailWindow detail = DetailWindow(general);
			int before = general.power_attack_lv;
			List<string> log = TestsA.CaptureLog();
			Run(detail, (System.Collections.IEnumerator)Call(detail, "AddLevel", general, 1));
			lock (log)
			{
				Assert.Contains(log, l => l.StartsWith("result -> ") && l.Contains("\"err_no\":904"));
				Assert.Contains(log, l => l.StartsWith("特性レベルアップできません。"));
			}
			Assert.Equal(before, general.power_attack_lv);
			Assert.Equal(0, me.data.tokusei_point);
		}

		// Closing the detail (GeneralDetailWindow.Remove) hides its general on the outgame preview (delCharacter): the unit no longer counts as shown.
		[Fact]
		public void Job24_GeneralDetail_ClosingHidesTheGeneralsUnit()
		{
			PlayerOutgame me = Login();
			int unit = me.general_box[0].unit_data.unit_id;
			Run(AssetBundleManager.Instance, AssetBundleManager.Instance.downloadAssetBundlesForCache(), 60f);
			GameObject kage = new GameObject("UnitKage");
			kage.AddComponent<UnitKageMove>();
			AssetBundle.RegisterAsset("ingame", "UnitKage", kage);
			new GameObject("PrefabManager").AddComponent<PrefabManager>();
			GameObject root = new GameObject("UnitRoot");
			root.SetActive(false);
			root.AddComponent<Pritevo.Ingame.UnitManager>().isOutgame = true;
			Pritevo.Outgame.OutgameUnitView view = root.AddComponent<Pritevo.Outgame.OutgameUnitView>();
			view.twPosition = new GameObject("Outgame_UnitContainer").AddComponent<TweenPosition>();
			root.SetActive(true);
			RunUntil(() => view.isInitEnd());
			view.addCharacter(unit, 1f, 0f);
			RunUntil(() => view.isExistUnit(unit));
			view.delCharacter(unit);
			Assert.False(view.isExistUnit(unit));
		}

		// Equipment: the chosen weapon goes on the general and the whole unit is saved (POST update_player_unit).
		[Fact]
		public void Job24_GeneralDetail_EquippedWeaponIsSaved()
		{
			int spear = 0;
			PlayerOutgame me = Login(p => spear = Give(p, Yari).id);
			General general = me.general_box[0];
			GeneralDetailWindow detail = DetailWindow(general);
			Set(detail, "weapon", Child(detail.gameObject, "Weapon").AddComponent<UILabel>());
			Item item = me.item_box.Single(i => i.item_data.id == spear);
			int updates = ServerCalls("/home/update_player_unit");

			detail.SetEquip(item, Item.ItemType.Weapon);
			RunUntil(() => ServerCalls("/home/update_player_unit") > updates);

			Assert.Same(item, general.weapon);
			RunUntil(() => Server.GetPlayer(id).UnitById(general.unit_data.id).weapon_own_item_id == spear);
		}

		[Fact]
		public void Job25_UseItems_ExpScrollsRaiseTheGeneralAndLeaveTheBox()
		{
			List<int> own = new List<int>();
			PlayerOutgame me = Login(p => { own.Add(Give(p, ExpScroll).id); own.Add(Give(p, ExpScroll).id); });
			General general = me.general_box[0];
			ViewGeneral(0);
			List<int> indexes = own.Select(o => me.item_box.FindIndex(i => i.item_data.id == o)).ToList();
			int perScroll = me.item_box[indexes[0]].mdItem.paper_exp;

			gm.StartCoroutine(gm.UseMultiSupply(indexes));
			RunUntil(() => me.item_box.All(i => !own.Contains(i.item_data.id)));

			Assert.Equal(2 * perScroll, general.unit_data.exp);
			Player server = Server.GetPlayer(id);
			Assert.Equal(2 * perScroll, server.UnitById(general.unit_data.id).exp);
			Assert.All(own, o => Assert.Null(server.ItemById(o)));
		}

		// A refusal of the server (961: the general is at its top level) shows why and keeps the scroll and the general.
		[Fact]
		public void Job25_UseItems_RefusedUseKeepsScrollAndGeneral()
		{
			int scroll = 0;
			PlayerOutgame me = Login(p => { scroll = Give(p, ExpScroll).id; p.unit_data[0].exp = 99999999; });
			General general = me.general_box[0];
			ViewGeneral(0);
			long exp = general.unit_data.exp;
			Item item = me.item_box.Single(i => i.item_data.id == scroll);
			Run(gm, gm.UseSupply(item));
			Assert.Equal("すでに武将のレベルが最大です。", WindowText());
			Assert.Contains(item, me.item_box);
			Assert.Equal(exp, general.unit_data.exp);
			Assert.NotNull(Server.GetPlayer(id).ItemById(scroll));
		}

		[Fact]
		public void Job26_BreakCurse_TheGeneralIsFreedAndTheScrollSpent()
		{
			int scroll = 0;
			PlayerOutgame me = Login(p =>
			{
				p.ItemById(p.unit_data[0].weapon_own_item_id).is_curse = "1";
				scroll = Give(p, BreakCurseScroll).id;
			});
			General general = me.general_box[0];
			Assert.True(general.is_curse);
			BreakCurseWindow window = BreakCurseWindowObject(general);

			window.AskForExecuteBreakCurse();
			Accept();
			RunUntil(() => WindowText() == "解呪を行うと、装備していた武器・防具が外れます。よろしいですか？");
			Accept();
			RunUntil(() => Server.RequestPaths.Contains("/unit/break_curse") && me.item_box.All(i => i.item_data.id != scroll));

			Player server = Server.GetPlayer(id);
			Assert.Equal(0, server.unit_data[0].weapon_own_item_id);
			Assert.Null(server.ItemById(scroll));
			Assert.False(general.is_curse);
		}

		[Fact]
		public void Job27_Appraise_TheItemBecomesKnownAndThePriceIsPaid()
		{
			int own = 0;
			PlayerOutgame me = Login(p => own = Give(p, Tachi, unknown: "1").id);
			int zeni = me.data.zeni;
			AuthenticationWindow window = AppraiseWindow();
			Assert.Single(AuthenticationWindow.treasures);
			window.itemSelection.Add(own);

			Run(window, window.ExecuteEstiamte());

			Item appraised = me.item_box.Single(i => i.item_data.id == own);
			Assert.False(appraised.unknown);
			Assert.Equal(zeni - appraised.price, me.data.zeni);
			Player server = Server.GetPlayer(id);
			Assert.Equal("0", server.ItemById(own).is_unknown);
			Assert.Equal(me.data.zeni, server.zeni);
		}

		// err_no 904 (zeni short) from /item/judge: the item stays unknown and no zeni is taken.
		[Fact]
		public void Job27_Appraise_ShortOfZeniChangesNothing()
		{
			int own = 0;
			PlayerOutgame me = Login(p => { own = Give(p, Tachi, unknown: "1").id; p.zeni = 0; });
			AuthenticationWindow window = AppraiseWindow();
			window.itemSelection.Add(own);
			List<string> log = TestsA.CaptureLog();
			Run(window, window.ExecuteEstiamte());
			lock (log) Assert.Contains("所持金が足りない", log);
			Assert.True(me.item_box.Single(i => i.item_data.id == own).unknown);
			Assert.Equal(0, me.data.zeni);
			Assert.Equal("1", Server.GetPlayer(id).ItemById(own).is_unknown);
		}

		[Fact]
		public void Job28_Sell_AfterTheConfirmTheZeniComesAndTheItemGoes()
		{
			int own = 0;
			PlayerOutgame me = Login(p => own = Give(p, Tachi).id);
			int zeni = me.data.zeni;
			Item item = me.item_box.Single(i => i.item_data.id == own);
			DeckMenu menu = DeckMenuObject(item);

			menu.ExecSellItem();
			Assert.Contains(item.price + "銭", WindowText());
			Accept();
			RunUntil(() => !me.item_box.Contains(item));

			Assert.Equal(zeni + item.price, me.data.zeni);
			Player server = Server.GetPlayer(id);
			Assert.Null(server.ItemById(own));
			Assert.Equal(me.data.zeni, server.zeni);
		}

		// An unappraised item is offered at a tenth of its price; the zeni credited is what the confirm showed.
		[Fact]
		public void Job28_Sell_UnappraisedItemFetchesTheTenthTheConfirmShowed()
		{
			int own = 0;
			PlayerOutgame me = Login(p => own = Give(p, Tachi, unknown: "1").id);
			int zeni = me.data.zeni;
			Item item = me.item_box.Single(i => i.item_data.id == own);
			DeckMenu menu = DeckMenuObject(item);
			int shown = Mathf.FloorToInt(item.price * 0.1f);

			menu.ExecSellItem();
			Assert.Contains("\n[ff0000]" + shown + "銭", WindowText());
			Accept();
			RunUntil(() => !me.item_box.Contains(item));
			Assert.Equal(zeni + shown, me.data.zeni);
		}

		[Fact]
		public void Job28_Convert_TwoConfirmsThenPointsForTheItem()
		{
			int own = 0;
			PlayerOutgame me = Login(p => own = Give(p, Tachi).id);
			Item item = me.item_box.Single(i => i.item_data.id == own);
			DeckMenu menu = DeckMenuObject(item);

			menu.ExecConvItem();
			Assert.Contains("特性P " + item.tokusei_p + "ポイント", WindowText());
			Accept();
			RunUntil(() => WindowText() != null && WindowText().Contains("本当によろしいですか？"));
			Accept();
			RunUntil(() => !me.item_box.Contains(item));

			Assert.Equal(item.tokusei_p, me.data.tokusei_point);
			Player server = Server.GetPlayer(id);
			Assert.Equal(item.tokusei_p, server.tokusei_point);
			Assert.Null(server.ItemById(own));
		}

		/// <summary>The general whose detail is open (the deck list's selection the item use reads).</summary>
		static void ViewGeneral(int index)
		{
			typeof(DeckMenu).GetField("currentGeneralSelection", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, index);
		}

		/// <summary>The detail window for a general, on its power-attack page (its scene parts are not built: only the level-up is driven).</summary>
		GeneralDetailWindow DetailWindow(General general)
		{
			GameObject go = new GameObject("GeneralDetailWindow(Clone)");
			go.SetActive(false);
			GeneralDetailWindow detail = go.AddComponent<GeneralDetailWindow>();
			Set(detail, "windowPrefab", windowPrefab);
			Set(detail, "m_general", general);
			Set(detail, "frontWindow", 2);
			go.SetActive(true);
			return detail;
		}

		/// <summary>The break-curse window with its list holding the general as row 0, selected.</summary>
		BreakCurseWindow BreakCurseWindowObject(General general)
		{
			GameObject table = new GameObject("TableView");
			table.SetActive(false);
			TableView view = table.AddComponent<TableView>();
			TableItem row = Child(Child(table, "Row"), "Cell").AddComponent<TableItem>();
			Set(row, "_general", general);
			Set(row, "_index", 0);
			GameObject go = new GameObject("BreakCurseWindow(Clone)");
			go.SetActive(false);
			BreakCurseWindow window = go.AddComponent<BreakCurseWindow>();
			Set(window, "windowPrefab", windowPrefab);
			Set(window, "tableView", view);
			Set(window, "scrollLabel", Child(go, "Scrolls").AddComponent<UILabel>());
			go.SetActive(true);
			window.selection.Add(0);
			return window;
		}

		/// <summary>The appraisal window (its money label, an empty list) after its Start has gathered the unknown items.</summary>
		AuthenticationWindow AppraiseWindow()
		{
			GameObject go = new GameObject("AuthenticationWindow");
			Child(Child(go, "Money"), "Label").AddComponent<UILabel>();
			AuthenticationWindow window = go.AddComponent<AuthenticationWindow>();
			GameObject table = new GameObject("TableView");
			table.SetActive(false);
			Set(window, "tableView", table.AddComponent<TableView>());
			EngineLoop.Step();
			return window;
		}

		/// <summary>The deck menu (item list page) with the item checked.</summary>
		DeckMenu DeckMenuObject(Item item)
		{
			GameObject go = new GameObject("DeckMenu");
			Child(go, "Root");
			DeckMenu menu = go.AddComponent<DeckMenu>();
			Set(menu, "window", windowPrefab.GetComponent<ConfirmWindow>());
			DeckMenu.tempSelections.Clear();
			DeckMenu.tempSelections.Add(item);
			return menu;
		}
	}
}

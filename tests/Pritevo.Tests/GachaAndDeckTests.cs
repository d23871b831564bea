/*
 * Drives the gacha, deck and ralmerex screens against the test server. Home enters the home screen
 * with the player arranged on the server. Each test then builds only the scene objects a component
 * touches, and checks both GameManager.m_player and the server's Player record. Server answers
 * arrive over frames, so waits go through RunUntil. Gachas reads the server's list through
 * GameManager.GetGachaList. The cost test edits shared master data and puts it back in finally.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameServerStub;
using Pritevo.MasterDataManager;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

namespace Pritevo.Tests
{
	/// <summary>Jobs 13-16: the gacha list and draws, deck editing and the ralmerex set.</summary>
	public class GachaAndDeckTests : OutgameTest
	{
		/// <summary>The server's current gachas as the game reads them (GameManager.GetGachaList).</summary>
		List<CorrespondenceManager.StGacha> Gachas()
		{
			// list stays null until the GetGachaList callback runs, and RunUntil steps frames
			// until then.
			List<CorrespondenceManager.StGacha> list = null;
			gm.GetGachaList(res => list = res.gachas);
			RunUntil(() => list != null);
			return list;
		}

		[Fact]
		public void Job13_GachaList_ShowsTheServersGachasAndOnlyTheTutorialOneBeforeTheTutorialEnds()
		{
			Home();
			Obj("Mask", null, typeof(BoxCollider));
			Obj("StatusLayer", null);
			Obj("BGImageGacha", null, typeof(SpriteRenderer));
			GachaMenu menu = Obj("GachaMenu", null, typeof(GachaMenu)).GetComponent<GachaMenu>();
			// m_gachas fills once the server's list arrives; only then is the non-public gachas
			// property read for what the menu shows.
			RunUntil(() => Get<List<CorrespondenceManager.StGacha>>(menu, "m_gachas").Count > 0);

			PropertyInfo shown = typeof(GachaMenu).GetProperty("gachas", BindingFlags.Instance | BindingFlags.NonPublic);
			Assert.Equal(new[] { 1, 2, 3, 4 }, ((List<CorrespondenceManager.StGacha>)shown.GetValue(menu)).Select(g => g.id));
			Assert.True(Get<bool>(menu, "gacha10RalmerexVisible"));
			Assert.True(Get<bool>(menu, "zenigachaRalmerexVisible"));
			Assert.False(Get<bool>(menu, "zenigachaArmorVisible"));
			// No new fetch happens after the save, yet the property now gives only gacha 1, so the
			// tutorial filter is applied on every read.
			FileController.Save<bool>(GameManager.SD_TUTORIAL_COMPLETE, false);
			Assert.Equal(new[] { 1 }, ((List<CorrespondenceManager.StGacha>)shown.GetValue(menu)).Select(g => g.id));
		}

		/// <summary>
		/// Each row gives the gacha id, the GachaWindow method invoked by reflection, and how many
		/// items that draw adds.
		/// </summary>
		[Theory]
		[InlineData(1, "Press", 1)]
		[InlineData(2, "Press10", 10)]
		[InlineData(4, "PressZeni", 1)]
		public void Job14_GachaDraw_TakesThePriceAndAddsWhatWasDrawn(int gachaId, string button, int draws)
		{
			int id = Home(arrange: p => p.ralmerex_pay = 50);
			Player server = Server.GetPlayer(id);
			int pieces = server.Pieces, zeni = server.zeni, items = GameManager.m_player.item_box.Count;
			CorrespondenceManager.StGacha gacha = Gachas().Single(g => g.id == gachaId);

			typeof(GachaWindow).GetMethod(button).Invoke(Window(gacha), null);
			// Waits until the item box has grown by at least the number of draws.
			RunUntil(() => GameManager.m_player.item_box.Count >= items + draws);

			// A gacha with need_zeni above 0 costs zeni only, otherwise need_qty pieces. For
			// example, need_qty 5 and need_zeni 0 takes 5 pieces and no zeni.
			Assert.Equal(pieces - gacha.need_qty * (gacha.need_zeni > 0 ? 0 : 1), server.Pieces);
			Assert.Equal(zeni - gacha.need_zeni, server.zeni);
			Assert.Equal(server.ralmerex_free, GameManager.m_player.ralmerexPieceFree);
			Assert.Equal(server.ralmerex_pay, GameManager.m_player.ralmerexPiecePaid);
			Assert.Equal(server.zeni, GameManager.m_player.data.zeni);
			// The client's box holds only the server items that are not presents.
			Assert.Equal(server.item_data.Count(i => !i.IsPresent), GameManager.m_player.item_box.Count);
			Assert.Equal(server.unit_data.Count, GameManager.m_player.general_box.Count);
		}

		[Fact]
		public void Job15_DeckEditing_SetsAGeneralAndTheLeaderAndClearsTheDeckOnTheServer()
		{
			// Adds a second unit (row id 9100001, unit_id 2) whose butai strings are all zeros.
			int id = Home(arrange: p => p.unit_data.Add(new Unit { id = 9100001, player_id = p.id, unit_id = 2, get_order = 2, butai_no = "00000", butai_slot = "00000" }));
			Player server = Server.GetPlayer(id);
			int second = GameManager.m_player.general_box.FindIndex(g => g.unit_data.id == 9100001);
			GameManager.m_player.curDeckIndex = 0;

			// Placing in slot 1 of deck 0 should give the unit "10000" in both butai_no and
			// butai_slot.
			GameManager.currentDeckSlotSelection = 1;
			gm.SetGeneralToDeck(second);
			RunUntil(() => server.UnitById(9100001).butai_no == "10000");
			Assert.Equal("10000", server.UnitById(9100001).butai_slot);
			RunUntil(() => server.butai.Contains(9100001));

			gm.ClearDeck();
			RunUntil(() => server.UnitById(9100001).butai_no == "00000");
			Assert.Equal(1, GameManager.m_player.decks[0].generalCount);
			// After ClearDeck, deck 0 still holds one general, and the other unit's butai_no still
			// starts with '1'.
			Assert.Equal('1', server.unit_data.Single(u => u.id != 9100001).butai_no[0]);

			GameManager.currentDeckSlotSelection = 0;
			gm.SetGeneralToDeck(second);
			// The leader is recorded by unit_id (2), not by the unit's row id.
			RunUntil(() => server.leader_unit_id == 2);
			Assert.Equal(2, GameManager.m_player.data.leader_unit_id);
		}

		/// <summary>
		/// Rows give the slot, the cost set on character 2, and whether the general ends up placed;
		/// a cost of 21 is refused for slot 1 but placed in slot 0.
		/// </summary>
		[Theory]
		[InlineData(1, 4, true)]
		[InlineData(1, 21, false)]
		[InlineData(0, 21, true)]
		public void DeckCost_AGeneralGoesInOnlyWhileTheDeckStaysWithinTheLevelsCost(int slot, int cost, bool placed)
		{
			Home(arrange: p => p.unit_data.Add(new Unit { id = 9100001, player_id = p.id, unit_id = 2, get_order = 2, butai_no = "00000", butai_slot = "00000" }));
			Pritevo.MasterDataManager.MdCharacter chara = MasterData.character.data.Find(c => c.id == 2);
			int before = chara.cost;
			// Master data is shared by every test, so the old cost is restored in finally.
			chara.cost = cost;
			try
			{
				GameManager.m_player.curDeckIndex = 0;
				GameManager.currentDeckSlotSelection = slot;
				General candidate = GameManager.m_player.general_box.Find(g => g.unit_data.id == 9100001);
				GameObject cell = Obj("TableItem", null, typeof(UIButton));
				// The cell is kept inactive while it is built, so TableItem's Awake waits until
				// its fields are set and the cell is activated.
				cell.SetActive(false);
				foreach (string name in new[] { "SelectFrame", "StatusIcon", "Favorite", "Unable", "OptionSprite", "Check", "NewLabel", "Select" })
					Obj(name, cell.transform, typeof(UISprite));
				foreach (string name in new[] { "StatusLabel", "TeamLabel", "Number", "TimerLabel", "AdjustVal" })
					Obj(name, cell.transform, typeof(UILabel));
				TableItem item = cell.AddComponent<TableItem>();
				Set(item, "window", WindowPrefab().GetComponent<ConfirmWindow>());
				Set(item, "_general", candidate);
				Set(item, "_index", GameManager.m_player.general_box.IndexOf(candidate));
				Set(item, "m_type", TableItem.Type.General_selectDeck);
				cell.SetActive(true);

				item.Press();
				EngineLoop.RunFrames(3);
				Assert.Equal(placed, GameManager.m_player.decks[0].generals[slot] == candidate);
				// A refusal shows the cost message in the confirm window; a placement shows none.
				Assert.Equal(!placed, ConfirmWindow.current != null && ConfirmWindow.current.transform.GetChild(1).GetChild(0).GetComponent<UILabel>().text == "コストが足りません。");
			}
			finally
			{
				chara.cost = before;
			}
		}

		[Fact]
		public void Job16_RalmerexSet_RandomSetIsSavedAndShown()
		{
			int id = Home();
			GameObject node = Obj("RalmerexNode", null);
			node.SetActive(false);
			GameObject viewObj = Obj("RalmerexView(Clone)", null, typeof(RalmerexView));
			RalmerexView view = viewObj.GetComponent<RalmerexView>();
			Set(view, "m_node", Prefab(node).transform);
			view.ralmerexIndex = Obj("Index", null, typeof(UILabel)).GetComponent<UILabel>();
			EngineLoop.Step();

			gm.RandomRalmerexSet();
			// The expected set is every server item with item_id from 21 to 30, in server order;
			// the saved JSON and curRalmerexSet must match it in that order.
			List<int> owned = Server.GetPlayer(id).item_data.Where(i => i.item_id >= 21 && i.item_id <= 30).Select(i => i.id).ToList();
			Assert.NotEmpty(owned);
			Assert.Equal(owned, JsonConvert.DeserializeObject<List<int>>(FileController.Load<string>(GameManager.SD_RALMEREX_SET)));
			Assert.Equal(owned, GameManager.m_player.curRalmerexSet.Select(r => r.item_data.id));
			// The view must show one child per item, and its index label must begin with the count
			// followed by "/".
			RunUntil(() => viewObj.transform.childCount == owned.Count && view.ralmerexIndex.text.StartsWith(owned.Count + "/"));
		}
	}
}

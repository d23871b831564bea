using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static CorrespondenceManager;

namespace Pritevo.Tests
{
	/// <summary>
	/// The rules the jobs rest on: the player's level, exp and stamina from the level table, spending pieces,
	/// what a gacha result puts where and the gacha window's price checks.
	/// </summary>
	public class PlayerRulesTests : OutgameTest
	{
		const string Opened = "2020-01-01 00:00:00";

		/// <summary>The passive home's GameManager with a player of the given pieces and coins (no server call).</summary>
		void Player(int free = 0, int pay = 0, int zeni = 0)
		{
			StartPlayer();
			Camera();
			GameManager.m_player.data = new StPlayer { id = 1, ralmerex_free = free, ralmerex_pay = pay, zeni = zeni };
			GameObject menu = Obj("GachaMenu", null);
			menu.SetActive(false);
			Set(gm, "gachaMenu", menu.AddComponent<GachaMenu>());
		}

		[Theory]
		[InlineData(199, 1, 199, 200, 11, 22)]
		[InlineData(200, 2, 0, 400, 12, 24)]
		[InlineData(999999, 30, 912999, 0, 40, 80)]
		public void LevelAndStamina_FollowThePlayerLevelTable(long exp, int lv, long expAtLv, long maxExpAtLv, int maxHyourou, int maxCost)
		{
			Player();
			GameManager.m_player.data.exp = exp;
			Assert.Equal(lv, PlayerOutgame.GetLevel(exp));
			Assert.Equal(lv, GameManager.m_player.lv);
			Assert.Equal(expAtLv, GameManager.m_player.expAtCurLv);
			Assert.Equal(maxExpAtLv, GameManager.m_player.maxExpAtCurLv);
			Assert.Equal(expAtLv, PlayerOutgame.GetExpAtCurLv(exp));
			Assert.Equal(maxExpAtLv, PlayerOutgame.GetMaxExpAtCurLv(exp));
			Assert.Equal(maxHyourou, PlayerOutgame.GetMaxHyourou(exp));
			Assert.Equal(maxCost, GameManager.m_player.deckCost_max);
		}

		[Theory]
		[InlineData(3, 10, 5, 0, 8)]
		[InlineData(10, 10, 5, 5, 10)]
		public void SpendingPieces_TakesFreePiecesFirst(int free, int pay, int spend, int freeLeft, int payLeft)
		{
			Player(free, pay);
			Assert.Equal(free + pay, GameManager.m_player.ralmerexPiece);
			GameManager.m_player.ralmerexPiece -= spend;
			Assert.Equal(freeLeft, GameManager.m_player.ralmerexPieceFree);
			Assert.Equal(payLeft, GameManager.m_player.ralmerexPiecePaid);
			Assert.Equal(freeLeft, GameManager.m_player.data.ralmerex_free);
			Assert.Equal(freeLeft + payLeft, GameManager.m_player.ralmerexPiece);
		}

		void GachaResult(string method, GachaItem_rv res)
		{
			typeof(GameManager).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(gm, new object[] { res });
		}

		[Fact]
		public void GachaResult_PutsTheItemTheGeneralWithItsGearAndThePresentInTheirBoxes()
		{
			Player(10, 0, 100);
			GachaResult("ShowGachaResult", new GachaItem_rv
			{
				item = new StItem(21) { id = 501, item_num = 1, opened_time = Opened },
				own_unit = new StUnit { id = 601, unit_id = 2 },
				own_item = new StItem(2) { id = 502, item_num = 1, opened_time = Opened },
				own_item_armor = new StItem(12) { id = 503, item_num = 1, opened_time = Opened },
				own_item_present = new StItem(601) { id = 504, item_num = 3 },
				ralmerex_free = 5, ralmerex_pay = 0, zeni = 100,
			});
			Assert.Equal(new[] { 501, 502, 503 }, GameManager.m_player.item_box.Select(i => i.item_data.id));
			Assert.Equal(601, GameManager.m_player.general_box.Single().unit_data.id);
			Assert.Equal(504, GameManager.m_player.present_box.Single().item_data.id);
			Assert.Equal(5, GameManager.m_player.ralmerexPiece);
		}

		[Fact]
		public void GachaResult_OfTenAddsEveryDrawAndOnlyTheGearOfDrawnGenerals()
		{
			Player(50, 0);
			GachaItem_rv res = new GachaItem_rv { ralmerex_free = 0, ralmerex_pay = 0 };
			res.items = Enumerable.Range(0, 10).Select(i => new StGachaItem
			{
				item = new StItem(21) { id = 700 + i, item_num = 1, opened_time = Opened },
				own_unit = i == 4 ? new StUnit { id = 800, unit_id = 3 } : null,
				own_item = i == 4 ? new StItem(3) { id = 810, item_num = 1, opened_time = Opened } : null,
			}).ToArray();
			GachaResult("ShowGacha10Result", res);
			Assert.Equal(11, GameManager.m_player.item_box.Count);
			Assert.Equal(800, GameManager.m_player.general_box.Single().unit_data.id);
			Assert.Equal(0, GameManager.m_player.ralmerexPiece);
		}

		[Fact]
		public void GachaResult_ErrorChangesNothingAndSaysTheGachaIsClosed()
		{
			Player(10, 0, 100);
			GachaResult("ShowGachaResult", new GachaItem_rv { err_no = 902, item = new StItem(21) { id = 1 }, ralmerex_free = 0, zeni = 0 });
			Assert.Empty(GameManager.m_player.item_box);
			Assert.Equal(10, GameManager.m_player.ralmerexPiece);
			Assert.Equal(100, GameManager.m_player.data.zeni);
			Assert.Contains("開催期間外", ConfirmWindow.current.transform.GetChild(2).GetComponent<UILabel>().text);
		}

		[Theory]
		[InlineData("Press", 1, 5, 0, 4, 0, 0, "榛名のかけら不足")]
		[InlineData("Press10", 7, 50, 0, 60, 10, 0, "榛名のかけら不足")]
		[InlineData("PressZeni", 5, 0, 500, 0, 0, 499, "銭が足りません")]
		public void GachaWindow_RefusesADrawThePlayerCannotPayFor(string button, int type, int qty, int zeni, int free, int pay, int coins, string title)
		{
			Player(free, pay, coins);
			GameObject w = Obj("GachaWindow(Clone)", null);
			w.SetActive(false);
			Obj("BG", w.transform);
			Obj("Label", Obj("Title", w.transform).transform, typeof(UILabel));
			for (int i = 0; i < 4; i++) Obj("Text" + i, w.transform, typeof(UILabel));
			GachaWindow window = w.AddComponent<GachaWindow>();
			Set(window, "confirmWindowPrefab", WindowPrefab());
			w.SetActive(true);
			window.Init(new StGacha { id = 1, gacha_type = type, need_qty = qty, need_zeni = zeni }, "", "", "", "", "");
			int sent = Server.RequestPaths.Count;

			typeof(GachaWindow).GetMethod(button).Invoke(window, null);
			EngineLoop.RunFrames(5);
			Assert.Equal(title, ConfirmWindow.current.transform.GetChild(1).GetChild(0).GetComponent<UILabel>().text);
			Assert.Equal(sent, Server.RequestPaths.Count);
			Assert.Equal(free + pay, GameManager.m_player.ralmerexPiece);
		}
	}
}

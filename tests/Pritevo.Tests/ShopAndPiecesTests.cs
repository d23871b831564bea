using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameServerStub;
using UnityEngine;
using Xunit;

namespace Pritevo.Tests
{
	/// <summary>
	/// Jobs 29 (coin exchange), 30 (shop purchase through the billing stand-in) and 31 (spending pieces), and the rules
	/// they rest on: a purchase left unpaid credits nothing; err_no 904 (pieces short) and 905 leave everything as it was.
	/// </summary>
	public class ShopAndPiecesTests : HomeJobTest
	{
		[Fact]
		public void Job29_Exchange_GoldCoinBuysTheItem()
		{
			PlayerOutgame me = Login(p => p.gold = 3);
			OtoshidamaView view = OtoshidamaViewObject(out ShopMenu menu);
			RunUntil(() => ((UILabel)Get(view, "goldLabel")).text == "3");

			CorrespondenceManager.OtoshidamaInfo entry = menu.OtoshidamaInfo.First(i => i.need_g > 0);
			view.Ask(entry, true);
			CoinWindow(view).Press();
			CoinWindow(view).ExPress();
			RunUntil(() => ((UILabel)Get(CoinWindow(view), "_TitleText")).text == "交換完了");

			Assert.Contains(me.item_box, i => i.item_data.item_id == entry.item_id);
			Assert.Equal((3 - entry.need_g).ToString(), ((UILabel)Get(view, "goldLabel")).text);
			Player server = Server.GetPlayer(id);
			Assert.Equal(3 - entry.need_g, server.gold);
			Assert.Contains(server.item_data, i => i.item_id == entry.item_id);
		}

		// Too few coins: the list opens no exchange window and nothing is sent.
		[Fact]
		public void Job29_Exchange_TooFewCoinsAsksNothing()
		{
			Login(p => p.gold = 0);
			OtoshidamaView view = OtoshidamaViewObject(out ShopMenu menu);
			RunUntil(() => ((UILabel)Get(view, "goldLabel")).text == "0");
			int sent = ServerCalls("/item/exchange_item");

			view.Ask(menu.OtoshidamaInfo.First(i => i.need_g > 0), true);
			EngineLoop.RunFrames(5);
			Assert.Null(CoinWindow(view));
			Assert.Equal(sent, ServerCalls("/item/exchange_item"));
		}

		// The billing stand-in answers unpaid: the store's failure event ends the purchase, nothing is sent or credited.
		[Fact]
		public void Job30_Purchase_UnpaidCreditsNothing()
		{
			PlayerOutgame me = Login();
			int sent = ServerCalls("/monetize/buy_money_product");
			PressFirstProduct();
			Assert.Contains("120円で購入しますか？", WindowText());
			List<string> log = TestsA.CaptureLog();
			Accept();
			EngineLoop.RunFrames(10);

			lock (log) Assert.Contains("課金エラーorキャンセル: billing unavailable (3)", log);
			Assert.False(CorrespondenceDisplay.isForceDispSpin);
			Assert.Equal(sent, ServerCalls("/monetize/buy_money_product"));
			Assert.Equal(0, me.ralmerexPiecePaid);
			Assert.Equal(0, Server.GetPlayer(id).ralmerex_pay);
			Assert.Empty(me.store_purchase);
		}

		// With billing switched on (from the tests alone), the receipt goes to the server, which records it and credits paid pieces.
		[Fact]
		public void Job30_Purchase_PaidIsRecordedByTheServer()
		{
			FieldInfo paid = typeof(Store.StoreManager).GetField("paid", BindingFlags.Static | BindingFlags.NonPublic);
			try
			{
				PlayerOutgame me = Login();
				paid.SetValue(null, true);
				PressFirstProduct();
				Accept();
				RunUntil(() => WindowText() == "榛名のかけらを10個購入しました。");

				Player server = Server.GetPlayer(id);
				Assert.Equal(10, server.ralmerex_pay);
				Assert.Single(server.receipts);
				Assert.Equal(10, me.ralmerexPiecePaid);
				Assert.Empty(me.store_purchase);
			}
			finally
			{
				paid.SetValue(null, false);
				Store.StoreManager.consumeProduct("pritevo.piece.10");
			}
		}

		[Fact]
		public void Job31_SpendPieces_StaminaRefilledForOnePiece()
		{
			PlayerOutgame me = Login(p => p.hyourou = 0);
			int pieces = me.ralmerexPiece;
			Run(gm, gm.ChargeStamina(1));

			Assert.Equal("兵糧が回復しました。", WindowText());
			Assert.Equal(me.data.hyourou_max, me.data.hyourou);
			Assert.Equal(pieces - 1, me.ralmerexPiece);
			Player server = Server.GetPlayer(id);
			Assert.Equal(server.hyourou_max, server.hyourou);
			Assert.Equal(me.ralmerexPiece, server.Pieces);

			// a second refill in the same session goes through like the first
			me.data.hyourou = server.hyourou = 0;
			Run(gm, gm.ChargeStamina(1));
			Assert.Equal(pieces - 2, me.ralmerexPiece);
			Assert.Equal(server.hyourou_max, me.data.hyourou);
		}

		// err_no 904: every piece-spending entry says the pieces are short and changes nothing.
		[Theory]
		[InlineData("ChargeStamina")]
		[InlineData("ChargeSearchTicket")]
		[InlineData("ExtendSearchSlot")]
		[InlineData("ExtendUnitSlot")]
		[InlineData("ExtendItemSlot")]
		public void Job31_SpendPieces_ShortOfPiecesChangesNothing(string entry)
		{
			PlayerOutgame me = Login(p => { p.ralmerex_free = 0; p.hyourou = 0; p.sousaku_ticket = 0; });
			int hyourou = me.data.hyourou, ticket = me.data.sousaku_ticket, search = me.data.unit_search_max, units = me.data.unit_max, items = me.data.item_max;
			Run(gm, (IEnumerator)Call(gm, entry, 1));

			Assert.Contains("榛名のかけら", WindowText());
			Assert.Equal(0, me.ralmerexPiece);
			Assert.Equal(new[] { hyourou, ticket, search, units, items },
				new[] { me.data.hyourou, me.data.sousaku_ticket, me.data.unit_search_max, me.data.unit_max, me.data.item_max });
		}

		// Widening the search slots takes the five pieces the game asks for (TabNode offers it for 5), on the server as in the game.
		[Fact]
		public void Job31_SpendPieces_SearchSlotWidenedForFivePieces()
		{
			PlayerOutgame me = Login();
			int pieces = me.ralmerexPiece, slots = me.data.unit_search_max;
			GameObject home = new GameObject("SearchHomeWindow(Clone)");
			home.SetActive(false);
			GameObject panel = Child(home, "Panel");
			Child(panel, "Title");
			Child(panel, "Bills");
			Child(home, "Holiday").AddComponent<UISprite>();
			home.AddComponent<SearchHomeWindow>();
			home.SetActive(true);

			Run(gm, gm.ExtendSearchSlot(5));

			Assert.Equal("同時に捜索できる武将の数が", WindowText());
			Assert.Equal((slots + 1).ToString(), OpenWindow().transform.GetChild(7).GetComponent<UILabel>().text);
			Assert.Equal(pieces - 5, me.ralmerexPiece);
			Player server = Server.GetPlayer(id);
			Assert.Equal(slots + 1, server.unit_search_max);
			Assert.Equal(me.ralmerexPiece, server.Pieces);
		}

		// err_no 905: the search slots are at their top; the game takes the answer as "at the top" (its log), takes no piece
		// and shows no window claiming a widening.
		[Fact]
		public void Job31_SpendPieces_SearchSlotsAtTheTopTakeNoPiece()
		{
			PlayerOutgame me = Login(p => p.unit_search_max = World.SearchSlotMax);
			int pieces = me.ralmerexPiece;
			List<string> log = TestsA.CaptureLog();
			Run(gm, gm.ExtendSearchSlot(5));
			lock (log) Assert.Contains("捜索枠が最大", log);
			Assert.False(GameManager.serverErrorOccured);
			Assert.Null(WindowText());
			Assert.Equal(pieces, me.ralmerexPiece);
			Assert.Equal(World.SearchSlotMax, me.data.unit_search_max);
			Assert.Equal(pieces, Server.GetPlayer(id).Pieces);
		}

		/// <summary>The shop's coin list (PurchaseView) with a node per product; presses the first.</summary>
		void PressFirstProduct()
		{
			GameObject node = Prefab("test/ProductNode");
			node.AddComponent<UIButton>();
			Child(node, "Name").AddComponent<UILabel>();
			Child(node, "Price").AddComponent<UILabel>();
			GameObject go = new GameObject("PurchaseView");
			go.SetActive(false);
			PurchaseView view = go.AddComponent<PurchaseView>();
			Set(view, "nodePrefab", node);
			Set(view, "confirmWindowPrefab", windowPrefab);
			go.SetActive(true);
			RunUntil(() => go.transform.childCount > 0);
			Assert.Equal("榛名のかけら 10個", go.transform.GetChild(0).Find("Name").GetComponent<UILabel>().text);
			go.transform.GetChild(0).GetComponent<UIButton>().OnClick();
		}

		/// <summary>The shop menu once its exchange list has come in, and the exchange view with its coin labels and its window (texts, card, title, buttons).</summary>
		OtoshidamaView OtoshidamaViewObject(out ShopMenu menu)
		{
			GameObject shop = new GameObject("ShopMenu");
			Child(shop, "Root");
			ShopMenu shopMenu = menu = shop.AddComponent<ShopMenu>();
			RunUntil(() => shopMenu.OtoshidamaInfo != null);
			GameObject win = Prefab("test/OtoshidamaConfirmWindow");
			foreach (string label in new[] { "Text", "NumText", "ItemText", "KoText", "GetText", "ConfirmText" })
				Child(win, label).AddComponent<UILabel>();
			Child(Child(win, "Title"), "Label").AddComponent<UILabel>();
			CardImagePart(Child(win, "CardImage"));
			Child(win, "AcceptButton");
			Child(win, "CancelButton");
			UIButton check = Child(win, "CheckButton").AddComponent<UIButton>();
			check.onClick.Add(new EventDelegate(() => { }));
			win.AddComponent<OtoshidamaConfirmWindow>();

			GameObject go = new GameObject("OtoshidamaView");
			go.SetActive(false);
			OtoshidamaView view = go.AddComponent<OtoshidamaView>();
			Set(view, "confirmWindowPrefab", win);
			Set(view, "goldLabel", Child(go, "Gold").AddComponent<UILabel>());
			Set(view, "silverLabel", Child(go, "Silver").AddComponent<UILabel>());
			Set(menu, "otoshidamaView", view);
			go.SetActive(true);
			return view;
		}

		static OtoshidamaConfirmWindow CoinWindow(OtoshidamaView view)
		{
			return (OtoshidamaConfirmWindow)Get(view, "window");
		}
	}
}

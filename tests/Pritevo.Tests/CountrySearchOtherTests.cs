using System;
using System.Collections.Generic;
using System.Linq;
using GameServerStub;
using Pritevo.MasterDataManager;
using UnityEngine;
using Xunit;

namespace Pritevo.Tests
{
	/// <summary>
	/// Jobs 33 (country: defection and a new country), 34 (search), 35 (onedari), 36 (omikuji, gated off) and 37 (other
	/// menu: name, serial code, purchase info, inquiry mail), and the rules they rest on (err_no 903 "already done" handled).
	/// </summary>
	public class CountrySearchOtherTests : HomeJobTest
	{
		[Fact]
		public void Job33_Country_DefectionThenANewCountry()
		{
			PlayerOutgame me = Login(p => { p.shozoku_koku = 2; p.kouseki_point = 300; });
			int pieces = me.ralmerexPiece;
			OpenCountryMenu();

			// defection: two confirms, one piece, no country
			gm.AskWithWindow(ConfirmWindow.Type.Defection);
			Accept();
			RunUntil(() => WindowText() != null && WindowText().Contains("功績ポイント"));
			Accept();
			RunUntil(() => me.data.shozoku_koku == 0);
			Assert.Equal(pieces - 1, me.ralmerexPiece);

			// the country picked in the carousel (index 2: country 3), confirmed
			GameObject shop = new GameObject("ShopMenu");
			Child(shop, "Root");
			ShopMenu menu = shop.AddComponent<ShopMenu>();
			Set(menu, "windowPrefab", windowPrefab);
			GameObject carousel = new GameObject("CountryView");
			carousel.SetActive(false);
			Set(menu, "countryView", carousel.AddComponent<CountryView>());
			CountryView.countryIndexCenter = 2;
			new GameObject("DefectionWindow").AddComponent<DefectionWindow>().Press();
			string name = CountryMenu.countries[2].countryName;
			Assert.Contains("所属国を「" + name + "」にします。", WindowText());
			Accept();
			RunUntil(() => WindowText() == "所属国を「" + name + "」にしました");

			Assert.Equal(3, me.data.shozoku_koku);
			Assert.Equal(0, me.data.kouseki_point);
			Player server = Server.GetPlayer(id);
			Assert.Equal(3, server.shozoku_koku);
			Assert.Equal(0, server.kouseki_point);
			Assert.Equal(me.ralmerexPiece, server.Pieces);
		}

		[Fact]
		public void Job34_Search_SendAGeneralAndCollect()
		{
			PlayerOutgame me = Login(p => p.shozoku_koku = 1);
			General general = me.general_box[0];
			int tickets = me.data.sousaku_ticket, zeni = me.data.zeni, exp = general.unit_data.exp;
			MdSousaku area = MasterData.sousaku.data.First(s => s.kuni_id == 1 && s.need_lv == 1);
			SearchMenuObject();

			StartAndWait(gm, gm.StartSearch(0, 1), () => me.searchInfoList.Count == 1 && !(bool)Get(gm, "isSearch"));
			Assert.Equal(tickets - 1, me.data.sousaku_ticket);
			Assert.Single(Server.GetPlayer(id).searches);

			int updates = ServerCalls("/home/update_player_unit");
			try
			{
				Server.ClockOffset += TimeSpan.FromMinutes(me.searchInfoList[0].sousaku_time + 1);
				StartAndWait(gm, gm.ReceiveSearchResult(general), () => ServerCalls("/home/update_player_unit") > updates);
			}
			finally
			{
				Server.ClockOffset = TimeSpan.Zero;
			}

			Assert.Equal(zeni + area.zeni, me.data.zeni);
			Assert.Equal(exp + area.exp, general.unit_data.exp);
			Player server = Server.GetPlayer(id);
			Assert.Empty(server.searches);
			Assert.Equal(me.data.zeni, server.zeni);
			RunUntil(() => server.UnitById(general.unit_data.id).exp == general.unit_data.exp);
		}

		// err_no 907: collecting before the search ends changes nothing and keeps the search.
		[Fact]
		public void Job34_Search_CollectingTooEarlyKeepsTheSearch()
		{
			PlayerOutgame me = Login(p => p.shozoku_koku = 1);
			General general = me.general_box[0];
			SearchMenuObject();
			StartAndWait(gm, gm.StartSearch(0, 1), () => me.searchInfoList.Count == 1 && !(bool)Get(gm, "isSearch"));
			int zeni = me.data.zeni;
			Run(gm, gm.ReceiveSearchResult(general));
			Assert.Single(me.searchInfoList);
			Assert.Null(me.searchInfoList[0].stSousaku);
			Assert.Equal(zeni, me.data.zeni);
			Assert.Single(Server.GetPlayer(id).searches);
		}

		[Fact]
		public void Job35_Onedari_TheItemAskedForIsGivenAndTheRewardComes()
		{
			int asked = 0;
			PlayerOutgame me = Login(p => { p.unit_data[0].friendly = 20; asked = Give(p, 42).id; });
			General general = me.general_box[0];
			int free = me.data.ralmerex_free;
			CharaImageOutgame chara = CharaImageObject(general);

			chara.SetLoveMeter();
			RunUntil(() => CharaImageOutgame.m_onedari != null);
			Assert.Equal("20", ((UILabel)Get(chara, "loveText")).text);
			Assert.True(((GameObject)Get(chara, "loveEffect")).activeSelf);
			MdOnedari onedari = CharaImageOutgame.m_onedari.NextOnedari();
			Call(chara, "ShowConfirmOnedari");
			ConfirmWindow window = OpenWindow();
			Assert.Contains("おねだり", ((UILabel)Get(window, "titleLabel")).text);

			// the asked item's card opens its detail: a treasure's name and description come from its master row
			OnedariItemDetail cards = window.GetComponent<OnedariItemDetail>();
			Set(cards, "itemDetailWindowPrefab", ItemDetailWindowPrefab());
			EngineLoop.Step();
			UIButton.current = Child(window.transform.FindChild("Onedari/Item1").gameObject, "Button").AddComponent<UIButton>();
			cards.ShowItemDetail();
			UIButton.current = null;
			UILabel[] info = GameObject.Find("ItemDetailWindow(Clone)").transform.FindChild("Info").GetComponentsInChildren<UILabel>();
			Assert.Equal("銀の茶碗", info[0].text);
			Assert.Equal("売ると銭になる。", info[1].text);
			Accept();
			RunUntil(() => me.data.ralmerex_free != free);

			Assert.Equal(free + onedari.reward_num, me.data.ralmerex_free);
			Assert.DoesNotContain(me.item_box, i => i.item_data.id == asked);
			Player server = Server.GetPlayer(id);
			Assert.Null(server.ItemById(asked));
			Assert.Equal(me.data.ralmerex_free, server.ralmerex_free);
		}

		// StartOmikuji as far as the code runs without its sheet: the draw is asked and its answer kept; a second draw
		// the same day is answered 903, which the caller turns into "already drawn" and the server adds nothing.
		[Fact]
		public void Job36_Omikuji_StartDrawsOncePerDay()
		{
			PlayerOutgame me = Login();
			Set(gm, "omikujiSetPrefab", Prefab("test/OmikujiSet"));
			int free = Server.GetPlayer(id).ralmerex_free;

			gm.StartOmikuji();
			RunUntil(() => gm.omikujiDraw_rv != null);
			Assert.True(GameManager.inOmikuji);
			Assert.False(gm.omikujiDraw_rv.is_already_draw_today);
			Assert.Equal(free + gm.omikujiDraw_rv.add_ralmerex, Server.GetPlayer(id).ralmerex_free);

			gm.omikujiDraw_rv = null;
			int after = Server.GetPlayer(id).ralmerex_free;
			gm.StartOmikuji();
			RunUntil(() => gm.omikujiDraw_rv != null);
			Assert.True(gm.omikujiDraw_rv.is_already_draw_today);
			Assert.Equal(after, Server.GetPlayer(id).ralmerex_free);
		}

		[Fact]
		public void Job37_OtherMenu_NameSerialCodePurchaseInfoAndInquiryMail()
		{
			PlayerOutgame me = Login(p => p.ralmerex_pay = 4);
			TabNode node = OtherMenuNode();

			Assert.True(EnterName(node, "新しい名前"));
			Assert.Equal("新しい名前", me.data.name);

			node.DisplaySerialCode();
			OpenWindow().InputField.GetComponent<UIInput>().value = "GIFT-001";
			Accept();
			RunUntil(() => WindowText() != null && WindowText().StartsWith("シリアルコードが認証されました"));
			Item present = me.present_box.Last();
			Assert.Equal(35, present.item_data.item_id);
			Assert.Contains(Server.GetPlayer(id).item_data, i => i.id == present.item_data.id && i.item_id == 35);

			node.DisplayPurchaseHistory();
			Assert.Contains("購入分：4個\n無料配布分：10個", WindowText());

			List<string> logs = new List<string>();
			Application.LogCallback keep = (text, trace, type) => logs.Add(text);
			Application.logMessageReceived += keep;
			try
			{
				node.OpenMailer();
				Accept();
			}
			finally { Application.logMessageReceived -= keep; }
			Assert.Contains(logs, l => l.Contains("mailto:support@mailer.example") && l.Contains(Uri.EscapeDataString("[ID:" + GameManager.fake_id + "]")));
		}

		// err_no 903: a serial code used once is refused the second time with its own message, and nothing more is given.
		[Fact]
		public void Job37_OtherMenu_UsedSerialCodeIsRefused()
		{
			PlayerOutgame me = Login();
			Run(gm, gm.CheckSerialCode("GIFT-001"));
			int presents = me.present_box.Count, items = Server.GetPlayer(id).item_data.Count;
			Run(gm, gm.CheckSerialCode("GIFT-001"));
			Assert.Equal("このシリアルコードは使用済みです。", WindowText());
			Assert.Equal(presents, me.present_box.Count);
			Assert.Equal(items, Server.GetPlayer(id).item_data.Count);
		}

		// err_no 910 and 911: the fifth wrong code in a row locks the input, a right code is refused while it lasts, and the lock
		// lifts after a while on the server's clock.
		[Fact]
		public void Job37_OtherMenu_SerialCodeLockLiftsAfterAWhile()
		{
			const string locked = "規定回数入力に失敗したため\nシリアルコード入力をロックしました。";
			PlayerOutgame me = Login();
			int presents = me.present_box.Count;
			for (int i = 1; i < World.SerialTries; i++)
			{
				Run(gm, gm.CheckSerialCode("WRONG-01"));
				Assert.Equal("無効なシリアルコードです。", WindowText());
			}
			Run(gm, gm.CheckSerialCode("WRONG-01"));
			Assert.Equal(locked, WindowText());
			Run(gm, gm.CheckSerialCode("GIFT-001"));
			Assert.Equal(locked, WindowText());
			Assert.Equal(presents, me.present_box.Count);

			try
			{
				Server.ClockOffset = TimeSpan.FromMinutes(World.SerialLockMinutes + 1);
				Run(gm, gm.CheckSerialCode("GIFT-001"));
			}
			finally
			{
				Server.ClockOffset = TimeSpan.Zero;
			}
			Assert.StartsWith("シリアルコードが認証されました", WindowText());
			Assert.Equal(35, me.present_box.Last().item_data.item_id);
		}

		// The name rule of the input window (its field holds at most 15 characters): 15 are taken, blanks only are not.
		[Theory]
		[InlineData("あいうえおかきくけこさしすせそ", true)]
		[InlineData("　 　", false)]
		public void Job37_OtherMenu_NameRule(string name, bool accepted)
		{
			PlayerOutgame me = Login();
			string before = Server.GetPlayer(id).name;
			Assert.Equal(accepted, EnterName(OtherMenuNode(), name));
			Assert.Equal(accepted ? name : before, Server.GetPlayer(id).name);
			Assert.Equal(accepted ? name : before, me.data.name);
		}

		/// <summary>A node of the other menu's tab (its window prefab set; its own UI is not needed by the displays).</summary>
		TabNode OtherMenuNode()
		{
			GameObject go = new GameObject("OtherNode");
			go.SetActive(false);
			TabNode node = go.AddComponent<TabNode>();
			Set(node, "window", windowPrefab.GetComponent<ConfirmWindow>());
			return node;
		}

		/// <summary>The name-change window of the node: types the name and accepts; true when the name was sent.</summary>
		bool EnterName(TabNode node, string name)
		{
			node.DisplayNameChange();
			OpenWindow().InputField.GetComponent<UIInput>().value = name;
			EngineLoop.Step();
			int calls = ServerCalls("/player/set_player_name");
			Accept();
			if (WindowText() != null && WindowText().StartsWith("名前は全角15文字以内")) return false;
			RunUntil(() => GameManager.m_player.data.name == name);
			return ServerCalls("/player/set_player_name") > calls;
		}

		/// <summary>The search page with what its start expression touches: the detail window it closes, the status and page panels it slides away, its dark screen and effect.</summary>
		void SearchMenuObject()
		{
			GameObject go = new GameObject("SearchMenu");
			Child(go, "Root");
			SearchMenu menu = go.AddComponent<SearchMenu>();
			GameObject detail = new GameObject("GeneralDetailWindow");
			detail.SetActive(false);
			Set(menu, "generalDetailWindow", detail.AddComponent<GeneralDetailWindow>());
			new GameObject("PlayerStatusWindow").AddComponent<PlayerStatusWindow>();
			GameObject page = new GameObject("PageInfo");
			Child(page, "Title").AddComponent<UILabel>();
			Child(Child(page, "Help"), "Label").AddComponent<UILabel>();
			page.AddComponent<PageInfo>();
			new GameObject("SS5_View");
			Set(menu, "darkScreenPrefab", darkScreenPrefab);
			Set(menu, "darkScreenLayer", GameObject.Find("DarkScreenLayer").transform);
			Set(menu, "effect_searchStartPrefab", Prefab("test/SearchStart"));
			Set(gm, "searchMenu", menu);
		}

		/// <summary>
		/// The item detail window as its Awake reads it: four backgrounds, the info (name, card base, text, price), the
		/// status view and the buttons (confirm with Yes, back), with the dark screen, card and scroll bar it makes.
		/// </summary>
		GameObject ItemDetailWindowPrefab()
		{
			new GameObject("DarkScreenLayer3");
			new GameObject("MaskLayer");
			GameObject w = Prefab("test/ItemDetailWindow");
			GameObject bg = Child(w, "Bg");
			for (int i = 0; i < 4; i++)
				Child(bg, "Bg" + i);
			GameObject info = Child(w, "Info");
			Child(info, "Name").AddComponent<UILabel>();
			Child(info, "CardImageBase");
			Child(info, "Text").AddComponent<UILabel>();
			GameObject price = Child(info, "Price");
			price.AddComponent<UISprite>();
			Child(price, "Value").AddComponent<UILabel>();
			GameObject view = Child(Child(w, "StatusChange"), "View");
			view.AddComponent<UIPanel>();
			view.AddComponent<UIScrollView>();
			GameObject buttons = Child(w, "Buttons");
			Child(Child(buttons, "Confirm"), "Yes").AddComponent<UISprite>();
			Child(buttons, "Back");
			GameObject scrollBar = Prefab("test/ScrollBar");
			scrollBar.AddComponent<UIPanel>();
			ItemDetailWindow window = w.AddComponent<ItemDetailWindow>();
			Set(window, "darkScreenPrefab", darkScreenPrefab);
			Set(window, "cardImagePrefab", CardImagePart(Prefab("test/CardImage")));
			Set(window, "scrollBar", scrollBar.AddComponent<UIScrollBar>());
			return w;
		}

		/// <summary>The home character: its label, image base, speech, button, rarity grid and love meter (text, effect).</summary>
		CharaImageOutgame CharaImageObject(General general)
		{
			GameObject go = new GameObject("CharaImage");
			go.SetActive(false);
			Child(go, "Label").AddComponent<UILabel>();
			Child(go, "ImageBase");
			Child(go, "SayingFree");
			Child(go, "Button");
			Child(go, "Rarity").AddComponent<UIGrid>();
			GameObject meter = Child(go, "LoveMeter");
			meter.AddComponent<UIButton>();
			Child(meter, "Text").AddComponent<UILabel>();
			Child(meter, "LoveEffect");
			CharaImageOutgame chara = go.AddComponent<CharaImageOutgame>();
			Set(chara, "_unit_id", general.unit_data.unit_id);
			go.SetActive(true);
			return chara;
		}
	}
}

// Stand-in of the game's HTTP server: items (appraise, sell, convert, treasure, coin exchange), gacha, purchases, serial codes, onedari.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStub
{
	public sealed partial class World
	{
		// Gacha details the list carries besides gacha_kanri: by gacha id (type, shown in the tutorial, zeni price, caption).
		static readonly Dictionary<int, (int type, int tuto, int zeni, string tit)> GachaKinds = new Dictionary<int, (int, int, int, string)>
		{
			{ 1, (1, 1, 0, "榛名召喚") }, { 2, (3, 0, 0, "10連召喚") }, { 3, (2, 0, 0, "甲冑召喚") }, { 4, (5, 0, 500, "銭で召喚") },
		};
		// Coin exchange: (id, item, gold, silver).
		static readonly (int id, int item, int g, int s)[] Exchange = { (1, 43, 1, 0), (2, 35, 0, 2), (3, 601, 0, 1) };
		// Serial codes: code → (item, count).
		static readonly Dictionary<string, (int item, int num)> Serials = new Dictionary<string, (int, int)>
		{
			{ "START-01", (601, 10) }, { "GIFT-001", (35, 1) },
		};
		// Wrong serial codes in a row that lock the input, and for how long (on the server's clock).
		public const int SerialTries = 5, SerialLockMinutes = 30;

		void RegisterItems()
		{
			On("/item/judge", c =>
			{
				var it = c.Ints("own_item_ids").Select(c.P.ItemById).FirstOrDefault(i => i != null);
				if (it == null) return Fail(902, "アイテムがありません。");
				if (it.is_unknown != "1") return Fail(903, "鑑定済みです。", new { items = new[] { it } });
				int price = Math.Max(0, c.Int("price"));
				if (c.P.zeni < price) return Fail(904, "銭が足りません。", new { items = new OwnItem[0] });
				c.P.zeni -= price;
				it.is_unknown = "0";
				return new { items = new[] { it } };
			}, kCheck: 1);
			On("/item/sell_item", c =>
			{
				var items = TakeItems(c);
				// an unappraised item fetches a tenth of its price, as the client's confirm shows
				int gain = items.Sum(i => Int(Row("item", i.item_id), "price") / (i.is_unknown == "1" ? 10 : 1) * Math.Max(1, i.item_num));
				c.P.zeni += gain;
				return new { zeni = gain };
			}, kCheck: 1);
			On("/item/conv_ralmerex", c =>
			{
				var items = TakeItems(c);
				int gain = items.Sum(i => Int(Row("item", i.item_id), "param8") * Math.Max(1, i.item_num));
				c.P.tokusei_point += gain;
				return new { add_tokusei_p = gain, c.P.tokusei_point };
			}, kCheck: 1);
			On("/item/get_all", c =>
			{
				var ids = c.Ints("item_ids").Where(id => Row("item", id) != null).ToList();
				if (!c.P.SpendPieces(1)) return Fail(904, "榛名のかけらが足りません。", new { items = new OwnItem[0] });
				return new { items = ids.Select(id => NewItem(c.P, id, 1, true, 0, true)).ToList() };
			}, kCheck: 1);
			On("/item/get_exchange_item_list", c => new { list = Exchange.Select(e => new { e.id, item_id = e.item, need_g = e.g, need_s = e.s }) }, false);
			On("/item/exchange_item", c =>
			{
				var e = Exchange.FirstOrDefault(x => x.id == c.Int("exchange_item_id"));
				bool gold = c.Int("gs_kbn") == 1;
				int need = gold ? e.g : e.s;
				if (e.id == 0 || need <= 0) return Fail(902, "交換できません。");
				if ((gold ? c.P.gold : c.P.silver) < need) return Fail(904, "御年玉が足りません。");
				if (gold) c.P.gold -= need; else c.P.silver -= need;
				return new { own_item = NewItem(c.P, e.item, 1, true), c.P.gold, c.P.silver };
			});
			On("/item/get_exchange_status", c => new { c.P.gold, c.P.silver });
			On("/item/add_exchange", c =>
			{
				c.P.gold += Math.Max(0, c.Int("gold"));
				c.P.silver += Math.Max(0, c.Int("silver"));
				return new { };
			});

			On("/gacha/get_current_gacha", c => new { gachas = Rows("gacha_kanri").Where(g => InPeriod(g, "kaishi_nichiji", "shuuryou_nichiji", c.Now)).Select(Gacha).ToList() }, false);
			On("/gacha/get_gacha_item", c =>
			{
				var g = Row("gacha_kanri", c.Int("gacha_id"));
				if (g == null || !InPeriod(g, "kaishi_nichiji", "shuuryou_nichiji", c.Now)) return Fail(902, "開催期間外です。");
				var kind = Kind(g);
				if (kind.zeni > 0)
				{
					if (c.P.zeni < kind.zeni) return Fail(907, "銭が足りません。");
					c.P.zeni -= kind.zeni;
				}
				else if (!c.P.SpendPieces(Int(g, "need_qty"))) return Fail(907, "榛名のかけらが足りません。");
				bool ten = kind.type == 3 || kind.type == 4 || kind.type == 7 || kind.type == 8;
				var draws = Enumerable.Range(0, ten ? 10 : 1).Select(_ => Draw(c.P, Int(g, "table_id"))).ToList();
				var p = c.P;
				if (ten) return new { items = draws, p.zeni, p.ralmerex_pay, p.ralmerex_free };
				var d = draws[0];
				return new { d.item, d.own_unit, d.own_item, d.own_item_armor, p.zeni, p.ralmerex_pay, p.ralmerex_free };
			});

			On("/monetize/get_money_product_list", c => new
			{
				money_list = Rows("shop_item").Where(s => InPeriod(s, "start_date", "end_date", c.Now))
					.Select(s => new { id = Int(s, "id"), kinka = Int(s, "kosuu") + Int(s, "omake_kosuu"), zeni = 0, price = Int(s, "kakaku") }),
			});
			On("/monetize/buy_money_product", c =>
			{
				var s = Rows("shop_item").FirstOrDefault(r => Str(r, "product_id") == c.Str("product_id")) ?? Row("shop_item", c.Int("shop_item_id"));
				string receipt = c.Str("receipt");
				var none = new { got_ralmerex_pay = 0, c.P.ralmerex_pay, price_kinka = 0, got_zeni = 0, price_zeni = 0 };
				// There is no store to ask here: a purchase without a receipt is not paid.
				if (s == null || string.IsNullOrEmpty(receipt)) return Fail(900, "購入を確認できません。", none);
				if (!c.P.receipts.Add(receipt)) return Fail(903, "処理済みの購入です。", none);
				int got = Int(s, "kosuu") + Int(s, "omake_kosuu");
				c.P.ralmerex_pay += got;
				return new { got_ralmerex_pay = got, c.P.ralmerex_pay, price_kinka = Int(s, "kakaku"), got_zeni = 0, price_zeni = 0 };
			}, kCheck: 1);

			On("/serial/check_serial", c =>
			{
				var none = new { own_item_id = 0, msg_id = 0, item_id = 0, item_num = 0 };
				if (c.P.serialLockedUntil > c.Now) return Fail(911, "しばらく入力できません。", none);
				string code = (c.Str("serial") ?? "").Trim().ToUpperInvariant();
				if (!Serials.TryGetValue(code, out var gift))
				{
					if (++c.P.serialFailures < SerialTries) return Fail(902, "シリアルコードが正しくありません。", none);
					c.P.serialFailures = 0;
					c.P.serialLockedUntil = c.Now.AddMinutes(SerialLockMinutes);
					return Fail(910, "入力に続けて失敗したため、しばらく入力できません。", none);
				}
				if (!c.P.serials.Add(code)) return Fail(903, "このシリアルコードは使用済みです。", none);
				c.P.serialFailures = 0;
				var present = NewItem(c.P, gift.item, gift.num, false, 4);
				return new { own_item_id = present.id, present.msg_id, present.item_id, present.item_num };
			});

			On("/onedari/get_onedari_cleared", c =>
			{
				int chara = c.Int("unit_id");
				return new
				{
					onedari_ids = c.P.onedari.TryGetValue(chara, out var ids) ? ids : new List<int>(),
					done_today = c.P.onedariDay.TryGetValue(chara, out var day) && day.Date == c.Now.Date ? 1 : 0,
				};
			});
			On("/onedari/set_onedari_clear", c => OnedariClear(c));
		}

		List<OwnItem> TakeItems(Call c)
		{
			var equipped = new HashSet<int>(c.P.unit_data.SelectMany(u => new[] { u.weapon_own_item_id, u.armor_own_item_id }));
			var items = c.Ints("own_item_ids").Select(c.P.ItemById).Where(i => i != null && !i.IsPresent && !equipped.Contains(i.id)).Distinct().ToList();
			foreach (var i in items) c.P.item_data.Remove(i);
			return items;
		}

		static (int type, int tuto, int zeni, string tit) Kind(JsonNode g)
		{
			return GachaKinds.TryGetValue(Int(g, "id"), out var k) ? k : (1, 0, 0, Str(g, "name"));
		}

		object Gacha(JsonNode g)
		{
			var kind = Kind(g);
			return new
			{
				id = Int(g, "id"), name = Str(g, "name"), table_id = Int(g, "table_id"), gacha_type = kind.type, use_tuto = kind.tuto, category = Int(g, "category"),
				need_material = Int(g, "need_material"), need_qty = Int(g, "need_qty"), need_zeni = kind.zeni, tobirae_image = Str(g, "tobirae_image"),
				kaishi_nichiji = Str(g, "kaishi_nichiji"), shuuryou_nichiji = Str(g, "shuuryou_nichiji"), gacha_tit = kind.tit, gacha_info = Str(g, "name") + "から1つ手に入ります。",
			};
		}

		sealed class Drawn
		{
			public OwnItem item, own_item, own_item_armor;
			public Unit own_unit;
		}

		/// <summary>One draw from a server-side table: table 1 = ralmerex (a new character's ralmerex brings the general), table 2 = armor.
		/// Lower rarity is more likely (weight 4 - rarity).</summary>
		Drawn Draw(Player p, int table)
		{
			int category = table == 2 ? 2 : 3;
			var pool = Rows("item").Where(r => Int(r, "item_category") == category).ToList();
			int total = pool.Sum(r => Math.Max(1, 4 - Int(r, "param11")));
			int roll = rnd.Next(total);
			var pick = pool.First(r => (roll -= Math.Max(1, 4 - Int(r, "param11"))) < 0);
			var d = new Drawn { item = NewItem(p, Int(pick, "id"), 1, true) };
			int chara = Int(pick, "sub_category");
			if (category == 3 && Row("character", chara) != null && !p.unit_data.Any(u => u.unit_id == chara))
				d.own_unit = NewUnit(p, chara, out d.own_item, out d.own_item_armor);
			return d;
		}

		object OnedariClear(Call c)
		{
			var p = c.P;
			var md = Row("onedari", c.Int("onedari_id"));
			var none = new { used_ralmerex_num = 0, p.ralmerex_free, p.ralmerex_pay, used_own_item_ids = new int[0], add_ralmerex = 0, add_zeni = 0, p.zeni, own_items = new OwnItem[0] };
			if (md == null) return Fail(902, "おねだりがありません。", none);
			int chara = Int(md, "chara_id");
			var cleared = p.onedari.TryGetValue(chara, out var ids) ? ids : (p.onedari[chara] = new List<int>());
			if (cleared.Contains(Int(md, "id"))) return Fail(954, "もう叶えたおねだりです。", none);
			if (p.onedariDay.TryGetValue(chara, out var day) && day.Date == c.Now.Date) return Fail(955, "今日はもうおねだりを叶えました。", none);
			var unit = p.unit_data.FirstOrDefault(u => u.unit_id == chara);
			if (unit == null || unit.friendly < Int(md, "like")) return Fail(954, "まだ親しくありません。", none);
			int usedPieces = 0;
			var usedItems = new List<int>();
			if (c.Int("use_ralmerex") == 1)
			{
				usedPieces = Int(md, "use_ralmerex_num");
				if (!p.SpendPieces(usedPieces)) return Fail(903, "榛名のかけらが足りません。", none);
			}
			else
			{
				int need = Math.Max(1, Int(md, "use_item_num"));
				var have = p.item_data.Where(i => i.item_id == Int(md, "use_item_id") && !i.IsPresent).ToList();
				if (have.Sum(i => i.item_num) < need) return Fail(902, "必要なアイテムがありません。", none);
				foreach (var i in have)
				{
					if (need == 0) break;
					int n = Math.Min(need, i.item_num);
					need -= n;
					Consume(p, i, n);
					if (i.item_num <= 0) usedItems.Add(i.id);
				}
			}
			int addPieces = 0, addZeni = 0;
			var own = new List<OwnItem>();
			switch (Int(md, "reward_type"))
			{
				case 1: p.ralmerex_free += addPieces = Int(md, "reward_num"); break;
				case 2: p.zeni += addZeni = Int(md, "reward_num"); break;
				case 3: own.Add(NewItem(p, Int(md, "reward_param1"), Int(md, "reward_num"), true)); break;
			}
			cleared.Add(Int(md, "id"));
			p.onedariDay[chara] = c.Now;
			return new { used_ralmerex_num = usedPieces, p.ralmerex_free, p.ralmerex_pay, used_own_item_ids = usedItems, add_ralmerex = addPieces, add_zeni = addZeni, p.zeni, own_items = own };
		}
	}
}

// Stand-in of the game's HTTP server: home (status, login, presents, owned units and items), player resources, units, decks, friends.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServerStub
{
	public sealed partial class World
	{
		// Login bonus by day of the streak (item -1 = zeni).
		static readonly (int item, int num)[] LoginBonus = { (-1, 500), (601, 1), (35, 1), (-1, 1000), (41, 1), (601, 2), (601, 5) };

		void RegisterHome()
		{
			On("/home/get_player_status", c => new { player_data = PlayerData(c.P, c.Now) }, signed: true);
			On("/home/set_player_status", c =>
			{
				// The client's scalars win (this call is how it reports what it changed on its own); id and lists are the server's.
				if (c.Q["player_data"] is JsonObject data)
					foreach (var kv in data)
					{
						var field = typeof(Player).GetField(kv.Key);
						if (field == null || kv.Value == null || kv.Key == "id" || field.IsDefined(typeof(System.Text.Json.Serialization.JsonIgnoreAttribute), false)) continue;
						if (field.FieldType != typeof(int) && field.FieldType != typeof(long) && field.FieldType != typeof(string)) continue;
						field.SetValue(c.P, kv.Value.Deserialize(field.FieldType, Json));
					}
				return new { };
			});
			On("/home/login", c =>
			{
				var p = c.P;
				bool first = p.lastLogin.Date != c.Now.Date;
				int item = 0, num = 0, own = 0, special = 0;
				var news = new List<string>();
				if (first)
				{
					p.loginDays = p.lastLogin.Date == c.Now.Date.AddDays(-1) ? p.loginDays + 1 : 1;
					p.lastLogin = c.Now;
					var b = LoginBonus[(p.loginDays - 1) % LoginBonus.Length];
					var present = NewItem(p, b.item, b.num, false, 1);
					(item, num, own) = (b.item, b.num, present.id);
					special = p.loginDays % LoginBonus.Length == 0 ? 1 : 0;
					news = Rows("oshirase").Where(o => InPeriod(o, "kaishi_nichiji", "shuuryou_nichiji", c.Now)).Select(o => Str(o, "honbun_title")).ToList();
				}
				var next = LoginBonus[p.loginDays % LoginBonus.Length];
				bool holiday = c.Now.DayOfWeek == DayOfWeek.Saturday || c.Now.DayOfWeek == DayOfWeek.Sunday;
				return new { version_name = AppVersion, item_id = item, item_num = num, own_item_id = own, next_item_id = next.item, next_item_num = next.num, login_news_info = news, is_holiday = holiday, special };
			});
			On("/home/draw_ralmerex", c =>
			{
				if (c.P.lastOmikuji.Date == c.Now.Date)
					return Fail(903, "本日はもう引きました。", new { add_ralmerex = 0, c.P.ralmerex_free, is_already_draw_today = true });
				c.P.lastOmikuji = c.Now;
				int add = 1 + rnd.Next(3);
				c.P.ralmerex_free += add;
				return new { add_ralmerex = add, c.P.ralmerex_free, is_already_draw_today = false };
			});

			On("/home/open_item", c =>
			{
				var p = c.P;
				var items = new List<OwnItem>();
				var units = new List<object>();
				foreach (int oid in c.Ints("own_item_ids"))
				{
					var it = p.ItemById(oid);
					if (it == null || !it.IsPresent) continue;
					var md = Row("item", it.item_id);
					it.opened_time = Time(c.Now);
					items.Add(it);
					if (it.item_id == -1) { p.zeni += it.item_num; p.item_data.Remove(it); }
					else if (Int(md, "item_category") == 4) { p.ralmerex_free += it.item_num; p.item_data.Remove(it); }
					else if (Int(md, "sub_category") == 7 && Int(md, "item_category") != 5)
					{
						// a general in a present: param0 names the character; its gear comes in own_item and own_item_armor, own_items holds what
						// comes with it besides (nothing here)
						p.item_data.Remove(it);
						var u = NewUnit(p, Int(md, "param0"), out var w, out var a);
						units.Add(new { own_unit = u, own_item = w, own_item_armor = a, own_items = new OwnItem[0] });
					}
				}
				if (items.Count == 0) return Fail(903, "受け取り済みです。", new { own_items = items, own_units = units });
				return new { own_items = items, own_units = units };
			});
			On("/home/add_player_item", c =>
			{
				var added = new List<OwnItem>();
				// What the client adds (chosen treasures, debug tools) goes straight to the item box: opened now.
				foreach (var it in c.List<OwnItem>("item_data"))
				{
					var n = NewItem(c.P, it.item_id, it.item_num, true, it.msg_id, it.is_unknown == "1");
					n.hosei = it.hosei;
					n.is_curse = it.is_curse ?? "0";
					added.Add(n);
					if (n.item_id == 601) { c.P.ralmerex_free += n.item_num; c.P.item_data.Remove(n); }
				}
				return new { item_data = added };
			}, kCheck: 2);
			On("/home/del_player_item", c =>
			{
				var ids = c.Ints("del_item_id");
				c.P.item_data.RemoveAll(i => ids.Contains(i.id));
				foreach (var u in c.P.unit_data)
				{
					if (ids.Contains(u.weapon_own_item_id)) u.weapon_own_item_id = 0;
					if (ids.Contains(u.armor_own_item_id)) u.armor_own_item_id = 0;
				}
				return new { };
			});
			On("/home/update_player_item", c =>
			{
				foreach (var it in c.List<OwnItem>("item_data"))
				{
					var own = c.P.ItemById(it.id);
					if (own == null) continue;
					own.hosei = it.hosei;
					own.item_num = it.item_num;
					own.is_curse = it.is_curse ?? own.is_curse;
					own.is_unknown = it.is_unknown ?? own.is_unknown;
				}
				return new { };
			}, kCheck: 2);
			On("/home/add_player_unit", c =>
			{
				var added = new List<Unit>();
				foreach (var u in c.List<Unit>("unit_data"))
				{
					u.id = nextUnit++;
					u.player_id = c.P.id;
					u.get_order = c.P.unit_data.Count + 1;
					u.butai_no = u.butai_no ?? "";
					u.butai_slot = u.butai_slot ?? "";
					c.P.unit_data.Add(u);
					added.Add(u);
				}
				return new { unit_data = added };
			}, kCheck: 2);
			On("/home/update_player_unit", c =>
			{
				// The client owns these fields (exp after battle, friendliness, decks, equipment): take them as sent.
				foreach (var u in c.List<Unit>("unit_data"))
				{
					int i = c.P.unit_data.FindIndex(x => x.id == u.id);
					if (i < 0) continue;
					u.player_id = c.P.id;
					u.unit_id = c.P.unit_data[i].unit_id;
					u.get_order = c.P.unit_data[i].get_order;
					u.butai_no = u.butai_no ?? "";
					u.butai_slot = u.butai_slot ?? "";
					int max = MaxUnitExp(u.unit_id);
					if (max > 0) u.exp = Math.Min(u.exp, max);
					c.P.unit_data[i] = u;
				}
				var leader = Leader(c.P);
				if (leader != null) c.P.armor_item_id = c.P.ItemById(leader.armor_own_item_id)?.item_id ?? 0;
				return new { };
			}, kCheck: 2);

			// ---- player resources: 1 piece each ----
			On("/player/set_player_name", c =>
			{
				string name = (c.Str("name") ?? "").Trim();
				if (name.Length == 0 || name.Length > 15) return Fail(902, "名前が正しくありません。");  // the client allows 15
				c.P.name = name;
				return new { };
			});
			On("/player/set_shozoku", c =>
			{
				int kuni = c.Int("kuni_id");
				if (kuni < 1 || Row("kuni", kuni) == null) return Fail(902, "その国はありません。");
				bool tutorial = c.Int("is_tutorial") == 1;
				if (!tutorial && !c.P.SpendPieces(1)) return Fail(904, "榛名のかけらが足りません。");
				c.P.shozoku_koku = kuni;
				c.P.kouseki_point = 0;
				if (tutorial) c.P.tutorialDone = true;
				return new { };
			});
			On("/player/ext_item_slot", c => c.P.SpendPieces(1) ? new { slot = c.P.item_max += 5 } : Fail(904, "榛名のかけらが足りません。", new { slot = 0 }));
			On("/player/ext_unit_slot", c => c.P.SpendPieces(1) ? new { slot = c.P.unit_max += 5 } : Fail(904, "榛名のかけらが足りません。", new { slot = 0 }));
			On("/player/ext_unit_search_slot", c =>
			{
				if (c.P.unit_search_max >= SearchSlotMax) return Fail(905, "これ以上増やせません。", new { slot = 0 });
				return c.P.SpendPieces(5) ? new { slot = ++c.P.unit_search_max } : Fail(904, "榛名のかけらが足りません。", new { slot = 0 });
			});
			On("/player/fill_hyourou", c =>
			{
				if (!c.P.SpendPieces(1)) return Fail(904, "榛名のかけらが足りません。", new { hyourou = 0 });
				c.P.hyourou = Math.Max(c.P.hyourou, c.P.hyourou_max);
				c.P.hyourouAt = c.Now;
				return new { c.P.hyourou };
			});
			On("/player/fill_sousaku_ticket", c =>
			{
				if (!c.P.SpendPieces(1)) return Fail(904, "榛名のかけらが足りません。", new { sousaku_ticket = 0 });
				c.P.sousaku_ticket = Math.Max(c.P.sousaku_ticket, TicketMax);
				c.P.ticketAt = c.Now;
				return new { c.P.sousaku_ticket };
			});
			On("/player/fill_kassen_ticket", c =>
			{
				if (!c.P.SpendPieces(1)) return Fail(904, "榛名のかけらが足りません。", new { kassen_ticket = 0 });
				c.P.kassen_ticket = Math.Max(c.P.kassen_ticket, 3);
				return new { c.P.kassen_ticket };
			});
			On("/player/set_leader_unit", c =>
			{
				int chara = c.Int("leader_unit_id");
				var u = c.P.unit_data.FirstOrDefault(x => x.unit_id == chara);
				if (u == null) return Fail(902, "その武将はいません。");
				c.P.leader_unit_id = chara;
				c.P.armor_item_id = c.P.ItemById(u.armor_own_item_id)?.item_id ?? 0;
				return new { };
			});
			On("/vs/set_butai", c =>
			{
				c.P.butai = c.List<Unit>("unit").Select(u => u.id).Where(id => id > 0 && c.P.UnitById(id) != null).ToList();
				return new { };
			});

			// ---- units ----
			On("/unit/apply_item", c =>
			{
				var r = ApplyItem(c.P, c.Int("own_unit_id"), c.Int("own_item_id"), out var changed);
				if (r != null) return r;
				return new { bushou = c.P.UnitById(c.Int("own_unit_id")), used_own_item_id = c.Int("own_item_id"), item = changed };
			});
			On("/unit/apply_mult_items", c =>
			{
				var used = new List<int>();
				OwnItem item = null, weapon = null, armor = null;
				foreach (int oid in c.Ints("own_item_ids"))
				{
					var r = ApplyItem(c.P, c.Int("own_unit_id"), oid, out var changed);
					if (r != null)
					{
						if (used.Count == 0) return r;
						break;
					}
					used.Add(oid);
					if (changed != null)
					{
						item = changed;
						if (Int(Row("item", changed.item_id), "item_category") == 1) weapon = changed; else armor = changed;
					}
				}
				return new { bushou = c.P.UnitById(c.Int("own_unit_id")), used_own_item_ids = used, item, item_armor = armor, item_weapon = weapon };
			});
			On("/unit/break_curse", c =>
			{
				var scrolls = c.Ints("own_item_ids").Select(c.P.ItemById).Where(i => i != null && Int(Row("item", i.item_id), "sub_category") == 1 && Int(Row("item", i.item_id), "item_category") == 5).ToList();
				var units = c.Ints("own_unit_ids").Select(c.P.UnitById).Where(u => u != null).ToList();
				var cursed = units.Where(u => u.status == 2 || c.P.ItemById(u.weapon_own_item_id)?.is_curse == "1" || c.P.ItemById(u.armor_own_item_id)?.is_curse == "1").ToList();
				if (cursed.Count == 0) return Fail(903, "呪われている武将はいません。", new { bushous = units });
				if (scrolls.Sum(s => s.item_num) < cursed.Count) return Fail(902, "解呪の巻物が足りません。", new { bushous = units });
				foreach (var u in cursed)
				{
					// the cursed gear comes off (and stays cursed); the general is well again
					if (c.P.ItemById(u.weapon_own_item_id)?.is_curse == "1") u.weapon_own_item_id = 0;
					if (c.P.ItemById(u.armor_own_item_id)?.is_curse == "1") u.armor_own_item_id = 0;
					if (u.status == 2) u.status = 0;
					var s = scrolls.First(x => x.item_num > 0);
					Consume(c.P, s);
				}
				return new { bushous = units };
			});
			On("/unit/add_lv", c =>
			{
				var u = c.P.UnitById(c.Int("own_unit_id"));
				if (u == null) return Fail(902, "その武将はいません。");
				bool power = c.Int("target") == 1;
				int lv = Math.Max(1, power ? u.power_attack_lv : u.deathblow_lv);
				var extra = new { u.power_attack_lv, u.deathblow_lv, c.P.tokusei_point };
				// the cost is the skill row's lvup_exp (the one the client shows); 0 there is the top level
				var chara = Row("character", u.unit_id);
				int cost = Int(Row("skill", Int(chara, power ? "skill_id" : "sp_skill_id") + lv - 1), "lvup_exp");
				if (cost <= 0) return Fail(978, "これ以上上げられません。", extra);
				if (c.P.tokusei_point < cost) return Fail(904, "特性ポイントが足りません。", extra);
				c.P.tokusei_point -= cost;
				if (power) u.power_attack_lv = lv + 1; else u.deathblow_lv = lv + 1;
				return new { u.power_attack_lv, u.deathblow_lv, c.P.tokusei_point };
			});
			On("/unit/evalate_unit", c => new
			{
				value = c.List<Unit>("unit").Select(u => c.P.UnitById(u.id)).Where(u => u != null)
					.Sum(u => u.exp / 10 + 100 * (u.power_attack_lv + u.deathblow_lv) + 10 * Int(Row("character", u.unit_id), "rarity")),
			});

			// ---- friends ----
			On("/home/get_friend_info", c =>
			{
				int me = c.P.id;
				var now = friends.Where(f => f.a == me || f.b == me).Select(f => f.a == me ? f.b : f.a);
				var to = requests.Where(r => r.from == me).Select(r => r.to);
				var from = requests.Where(r => r.to == me).Select(r => r.from);
				var known = new HashSet<int>(now.Concat(to).Concat(from)) { me };
				var future = Players.Values.Where(x => !known.Contains(x.id) && x.name.Length > 0).OrderByDescending(x => x.exp).Take(5).Select(x => x.id);
				return new { friend_to = Friends(to), friend_from = Friends(from), friend_now = Friends(now), friend_future = Friends(future) };
			});
			On("/home/search_player", c =>
			{
				var other = ByShownId(c.Int("player_id"));
				var none = new { player_id = 0, name = "", exp = 0L };
				if (other == null) return Fail(901, "プレイヤーが見つかりません。", new { player = none });
				if (other == c.P) return Fail(903, "自分自身です。", new { player = none });
				if (friends.Contains(Pair(c.P.id, other.id))) return Fail(975, "すでに仲間です。", new { player = Friend(other) });
				return new { player = Friend(other) };
			});
			On("/home/set_friend_request", c =>
			{
				var other = ByShownId(c.Int("player_id")) ?? (Players.TryGetValue(c.Int("player_id"), out var o) ? o : null);
				if (other == null || other == c.P || friends.Contains(Pair(c.P.id, other.id)) || requests.Contains((c.P.id, other.id)))
					return Fail(903, "申請できません。");
				if (FriendCount(c.P.id) >= FriendMax || FriendCount(other.id) >= FriendMax) return Fail(976, "これ以上仲間を増やせません。");
				if (c.Int("debug") == 1 || requests.Contains((other.id, c.P.id)))
				{
					requests.Remove((other.id, c.P.id));
					friends.Add(Pair(c.P.id, other.id));
				}
				else requests.Add((c.P.id, other.id));
				return new { };
			});
			On("/home/agree_friend_request", c =>
			{
				int other = ByShownId(c.Int("player_id"))?.id ?? c.Int("player_id");
				if (!requests.Remove((other, c.P.id))) return Fail(902, "その申請はありません。");
				if (c.Int("agree") == 1)
				{
					if (FriendCount(c.P.id) >= FriendMax) return Fail(976, "これ以上仲間を増やせません。");
					friends.Add(Pair(c.P.id, other));
				}
				return new { };
			});
			On("/home/remove_friend", c =>
			{
				int other = ByShownId(c.Int("player_id"))?.id ?? c.Int("player_id");
				friends.Remove(Pair(c.P.id, other));
				requests.Remove((c.P.id, other));
				requests.Remove((other, c.P.id));
				return new { };
			});
		}

		static (int, int) Pair(int x, int y) { return x < y ? (x, y) : (y, x); }
		int FriendCount(int id) { return friends.Count(f => f.a == id || f.b == id); }
		List<object> Friends(IEnumerable<int> ids) { return ids.Where(Players.ContainsKey).Select(id => Friend(Players[id])).ToList(); }

		/// <summary>Uses one supply item on a general by its paper type; null when done, else the failure to answer.</summary>
		object ApplyItem(Player p, int unitId, int itemId, out OwnItem changed)
		{
			changed = null;
			var u = p.UnitById(unitId);
			var it = p.ItemById(itemId);
			var md = it == null ? null : Row("item", it.item_id);
			if (u == null || it == null || it.IsPresent || Int(md, "item_category") != 5) return Fail(902, "使用できません。");
			switch (Int(md, "sub_category"))
			{
				case 5: // exp
					int max = MaxUnitExp(u.unit_id);
					if (u.exp >= max) return Fail(961, "レベルが最大です。");
					u.exp = Math.Min(max, u.exp + Int(md, "param0"));
					break;
				case 2: // weapon correction
				case 3: // armor correction
					bool weapon = Int(md, "sub_category") == 2;
					var gear = p.ItemById(weapon ? u.weapon_own_item_id : u.armor_own_item_id);
					if (gear == null) return Fail(902, "装備がありません。");
					if (gear.hosei >= Math.Max(1, Int(Row("item", gear.item_id), "param6"))) return Fail(weapon ? 962 : 963, "補正値が最大です。");
					gear.hosei++;
					changed = gear;
					break;
				case 1: // uncurse
					if (u.status != 2 && p.ItemById(u.weapon_own_item_id)?.is_curse != "1" && p.ItemById(u.armor_own_item_id)?.is_curse != "1") return Fail(902, "呪われていません。");
					u.status = u.status == 2 ? 0 : u.status;
					foreach (var g in new[] { p.ItemById(u.weapon_own_item_id), p.ItemById(u.armor_own_item_id) }) if (g != null) g.is_curse = "0";
					break;
				case 4: // mastership scroll
					if (u.special_learn != 0) return Fail(902, "すでに習得しています。");
					u.special_learn = 1;
					break;
				case 6: // tokusei points
					p.tokusei_point += Math.Max(1, Int(md, "param0"));
					break;
				default:
					return Fail(902, "武将には使えません。");
			}
			Consume(p, it);
			return null;
		}
	}
}

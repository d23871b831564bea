// Stand-in of the game's HTTP server: quests and stories (status, clears, rewards), continue, searches (sousaku), rankings.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStub
{
	public sealed partial class World
	{
		const int SearchMinutes = 15, HiddenQuestMinutes = 60;

		void RegisterQuest()
		{
			On("/quest/get_quest_status", c =>
			{
				var p = c.P;
				foreach (var q in p.questExpire.Where(e => e.Value < c.Now).Select(e => e.Key).ToList()) { p.questExpire.Remove(q); p.quests.Remove(q); }
				var conquer = p.quests.Keys.Select(id => Row("quest_toubatsu", id)).Where(t => t != null && InPeriod(t, "kaishi_nichiji", "shuuryou_nichiji", c.Now));
				return new
				{
					quest_enable = p.quests.Select(q => new { quest_id = q.Key, clear = q.Value }),
					story_enable = p.stories.Select(s => new { story_id = s.Key, quest_id = s.Key, clear = s.Value }),
					toubatsu = conquer.Select(t => new
					{
						quest_id = Int(t, "id"), toubatsu_point = p.toubatsu.TryGetValue(Int(t, "id"), out int pt) ? pt : 0,
						toubatsu_expire_limit = Secs(Date(t, "shuuryou_nichiji"), c.Now),
					}),
					half_hyourou = HalfStamina(c.Now),
					takarabako_bairitsu = 1,
				};
			});
			On("/quest/set_quest_time", c =>
			{
				int id = c.Int("quest_id");
				if (Row("quest", id) == null) return Fail(902, "クエストがありません。");
				if (!c.P.quests.ContainsKey(id)) c.P.quests[id] = "";
				c.P.questExpire[id] = c.Now.AddMinutes(HiddenQuestMinutes);
				return new { };
			});
			On("/quest/set_quest_clear", c => Clear(c, Row("quest", c.Int("quest_id")), c.P.quests, false));
			On("/quest/set_story_clear", c => Clear(c, Row("story", c.Int("story_id")), c.P.stories, true));
			On("/quest/continue", c => c.P.SpendPieces(1) ? new { name = c.P.name } : Fail(904, "榛名のかけらが足りません。"));

			On("/scenario/set_sousaku_time", c =>
			{
				var p = c.P;
				var u = p.UnitById(c.Int("unit_id"));
				var none = new { s_id = 0, sousaku_id = 0, sousaku_time = 0, next_ticket_time = p.sousaku_ticket_time, p.sousaku_ticket };
				if (p.sousaku_ticket <= 0) return Fail(904, "捜索札が足りません。", none);
				if (u == null || p.searches.Any(s => s.own_unit_id == u.id) || p.searches.Count >= p.unit_search_max) return Fail(903, "捜索できません。", none);
				var area = Rows("sousaku").Where(s => Int(s, "kuni_id") == c.Int("kuni_id") && Int(s, "need_lv") <= Math.Max(1, c.Int("unit_lv")))
					.OrderByDescending(s => Int(s, "need_lv")).FirstOrDefault();
				if (area == null) return Fail(903, "その国では捜索できません。", none);
				if (p.sousaku_ticket >= TicketMax) p.ticketAt = c.Now;
				p.sousaku_ticket--;
				int minutes = SearchMinutes * Math.Max(1, Int(area, "need_lv"));
				var s = new Search { s_id = nextSearch++, own_unit_id = u.id, sousaku_id = Int(area, "id"), end = c.Now.AddMinutes(minutes) };
				p.searches.Add(s);
				Tick(p, c.Now);
				return new { s.s_id, s.sousaku_id, sousaku_time = minutes, next_ticket_time = p.sousaku_ticket_time, p.sousaku_ticket };
			});
			On("/scenario/set_sousaku_done", c =>
			{
				var p = c.P;
				var s = p.searches.FirstOrDefault(x => x.s_id == c.Int("s_id"));
				if (s == null) return Fail(902, "その捜索はありません。");
				var ids = new { unit_id = s.own_unit_id, s.sousaku_id };
				if (c.Now < s.end) return Fail(907, "捜索はまだ終わっていません。", ids);
				p.searches.Remove(s);
				var area = Row("sousaku", s.sousaku_id);
				int zeni = Int(area, "zeni");
				p.zeni += zeni;
				OwnItem found = null;
				if (Int(area, "item_id") > 0 && rnd.NextDouble() < Num(area, "item_hakken_ritsu")) found = NewItem(p, Int(area, "item_id"), 1, false, 3);
				int quest = 0;
				if (Int(area, "hikyou_hakken_quest_id") > 0 && rnd.NextDouble() < Num(area, "hikyou_hakken_ritsu")) quest = Int(area, "hikyou_hakken_quest_id");
				return new
				{
					ids.unit_id, ids.sousaku_id, zeni, exp = Int(area, "exp"), item_id = found?.item_id ?? 0, own_item_id = found?.id ?? 0,
					quest_id = quest, hikyo_exp_time = quest > 0 ? HiddenQuestMinutes : 0,
				};
			});

			On("/rank/get_kokudaka_ranking", c =>
			{
				var kuni = Rows("kuni").Where(k => Int(k, "id") > 0).Select(k => Int(k, "id")).ToList();
				var points = kuni.ToDictionary(k => k, k => Players.Values.Where(x => x.shozoku_koku == k).Sum(x => x.kouseki_point));
				var order = kuni.OrderByDescending(k => points[k]).ThenBy(k => k).ToList();
				return new
				{
					ranking = kuni.Select(k =>
					{
						int rank = order.IndexOf(k) + 1;
						var prize = Rows("kouseki_houshu").FirstOrDefault(r => Int(r, "rank") == rank);
						return new
						{
							id = k, point = points[k], rank, tokuten1 = Int(prize, "item_id1"), tokuten2 = Int(prize, "item_id2"), tokuten3 = 0,
							player_num = Players.Values.Count(x => x.shozoku_koku == k),
						};
					}),
				};
			}, false);
			On("/rank/get_kouseki_ranking", c => Kouseki(c, p => p.kouseki_point));
			On("/rank/get_kouseki_weekly_ranking", c => Kouseki(c, p => p.kouseki_week));
			On("/rank/zenkoku", c =>
			{
				var list = Players.Values.OrderByDescending(x => x.kassen_point).ThenBy(x => x.id).ToList();
				for (int i = 0; i < list.Count; i++) list[i].rank_zenkoku = i + 1;
				return new { rank = list.Take(100).Select(PublicData), myrank = c.P.rank_zenkoku };
			});
			On("/rank/challenge", c =>
			{
				bool time = c.Int("is_time") == 1;
				var list = Players.Values.Where(x => x.challenge != null && (time ? x.challenge.time >= 0 : x.challenge.score > 0))
					.OrderBy(x => time ? x.challenge.time : -x.challenge.score).ThenBy(x => x.id).ToList();
				return new
				{
					rank = list.Take(100).Select((x, i) => new { x.id, x.name, x.leader_unit_id, score = time ? x.challenge.time : x.challenge.score, rank = i + 1, x.shozoku_koku, x.armor_item_id }),
					myrank = list.IndexOf(c.P) + 1,
				};
			});
		}

		static bool HalfStamina(DateTime now) { return now.DayOfWeek == DayOfWeek.Sunday; }

		object Kouseki(Call c, Func<Player, int> points)
		{
			int kuni = c.Int("kuni_id");
			var list = Players.Values.Where(x => x.shozoku_koku == kuni).OrderByDescending(points).ThenBy(x => x.id).ToList();
			var rows = list.Take(100).Select((x, i) => { var o = PublicData(x); o["kouseki_rank"] = i + 1; o["kouseki_point"] = points(x); return o; }).ToList();
			return new { ranking = rows, my_rank = list.Contains(c.P) ? list.Count(x => points(x) > points(c.P)) + 1 : 0, kuni_id = kuni };
		}

		/// <summary>Back from a battle (or a story episode): stamina, exp, zeni, first-clear pieces, mission rewards, the next quest;
		/// conquer points and challenge scores. Unit exp comes separately through update_player_unit.</summary>
		object Clear(Call c, JsonNode md, SortedDictionary<int, string> progress, bool story)
		{
			var p = c.P;
			if (md == null) return Fail(902, story ? "物語がありません。" : "クエストがありません。");
			int id = Int(md, "id"), type = Int(md, "type");
			string sent = (c.Str("clear") ?? "0000").PadRight(4, '0');
			string before = progress.TryGetValue(id, out var b) ? b : "";
			string prev = before.PadRight(4, '0');
			bool won = sent[0] == '1';

			int cost = Int(md, "hyourou");
			if (HalfStamina(c.Now)) cost /= 2;
			if (p.hyourou >= p.hyourou_max) p.hyourouAt = c.Now;
			p.hyourou = Math.Max(0, p.hyourou - cost);
			p.quest_count++;

			long addExp = 0;
			int addZeni = 0, addPieces = 0, addKouseki = 0, addToubatsu = 0, bonus = 0, score = 0, rank = 0;
			var missions = new object[3];
			var rewards = new List<object>();
			if (won)
			{
				int levelBefore = Int(LevelRow(p.exp), "id");
				addExp = Int(md, "exp");
				addZeni = Int(md, "zeni");
				if (prev[0] != '1') addPieces = Int(md, "ralmerex");
				if (p.shozoku_koku > 0) addKouseki = Int(md, "kouseki");
				for (int i = 0; i < 3; i++)
					if (sent[i + 1] == '1' && prev[i + 1] == '0')
						missions[i] = MissionReward(p, Int(md, "mission" + (i + 1)), ref addZeni, ref addPieces);
				p.exp += addExp;
				p.zeni += addZeni;
				p.ralmerex_free += addPieces;
				p.kouseki_point += addKouseki;
				p.kouseki_week += addKouseki;
				var level = LevelRow(p.exp);
				if (Int(level, "id") > levelBefore)
				{
					p.hyourou_max = Math.Max(p.hyourou_max, Int(level, "max_hyourou"));
					p.hyourou = Math.Max(p.hyourou, p.hyourou_max);
				}
				var merged = new string(Enumerable.Range(0, 4).Select(i => sent[i] == '1' || prev[i] == '1' ? '1' : '0').ToArray());
				progress[id] = merged;
				int next = Int(md, "next_quest_id");
				if (next > 0 && (story ? Row("story", next) : Row("quest", next)) != null && !progress.ContainsKey(next)) progress[next] = "";

				var conquer = story ? null : Row("quest_toubatsu", id);
				if (conquer != null)
				{
					int have = p.toubatsu.TryGetValue(id, out int t) ? t : 0;
					bonus = c.Int("bonus_busho") == 1 ? 50 : 0;
					addToubatsu = Math.Max(0, Math.Min(Int(conquer, "point_limit") - have, c.Int("total_damage") / 10 + bonus));
					p.toubatsu[id] = have + addToubatsu;
				}
			}
			else if (!progress.ContainsKey(id)) progress[id] = "";
			if (!story && type == 4) (score, rank) = Challenge(c, md, won, ref addZeni, ref addPieces, rewards);

			Tick(p, c.Now);
			var o = new JsonObject
			{
				[story ? "story_id" : "quest_id"] = id,
			};
			var body = new
			{
				p.hyourou, next_hyourou_time = p.hyourou_time, p.exp, p.zeni, p.ralmerex_free, p.kouseki_point,
				toubatsu_point = p.toubatsu.TryGetValue(id, out int tp) ? tp : 0, bonus_point = bonus,
				add_exp = addExp, add_zeni = addZeni, add_ralmerex = addPieces, add_kouseki_point = addKouseki, add_toubatsu_point = addToubatsu,
				clear = before, next_quest_id = won ? Int(md, "next_quest_id") : 0,
				mission1 = missions[0], mission2 = missions[1], mission3 = missions[2], score, rank, rewards,
			};
			foreach (var kv in System.Text.Json.JsonSerializer.SerializeToNode(body, Json).AsObject().ToList())
				o[kv.Key] = kv.Value?.DeepClone();
			return o;
		}

		/// <summary>Mission reward by master mission row (quest.missionN is an index): 1 pieces, 2 zeni, 3 item, 4 a general.</summary>
		object MissionReward(Player p, int index, ref int addZeni, ref int addPieces)
		{
			var rows = Rows("mission");
			if (index < 0 || index >= rows.Count) return null;
			var m = rows[index];
			int param = Int(m, "reward_param");
			switch (Int(m, "reward"))
			{
				case 1: addPieces += param; return new { add_zeni = 0, add_ralmerex = param };
				case 2: addZeni += param; return new { add_zeni = param, add_ralmerex = 0 };
				case 3: return new { add_zeni = 0, add_ralmerex = 0, own_item = NewItem(p, param, 1, true) };
				case 4:
					if (Row("character", param) == null) return null;
					var u = NewUnit(p, param, out var w, out var a);
					return new { add_zeni = 0, add_ralmerex = 0, own_unit = u, own_item_weapon = w, own_item_armor = a };
			}
			return null;
		}

		/// <summary>Challenge quest: best score (or best time for time attack), the rank among players, and the score rewards newly reached.</summary>
		(int, int) Challenge(Call c, JsonNode md, bool won, ref int addZeni, ref int addPieces, List<object> rewards)
		{
			var p = c.P;
			var ch = Row("quest_challenge", Int(md, "id"));
			bool timeAttack = Int(ch, "limit_btl_id") == 2 || Int(ch, "limit_btl_id") == 3;
			int score = timeAttack ? c.Int("time") : c.Int("total_damage");
			if (p.challenge == null || p.challenge.id != Int(md, "id")) p.challenge = new Challenge { id = Int(md, "id"), group_id = Int(ch, "score_reward_id") };
			int oldBest = p.challenge.score;
			if (won && timeAttack) p.challenge.time = p.challenge.time < 0 ? score : Math.Min(p.challenge.time, score);
			if (!timeAttack && score > p.challenge.score) p.challenge.score = score;
			foreach (var r in Rows("challenge_reward").Where(r => Int(r, "group_id") == p.challenge.group_id && Int(r, "score") > oldBest && Int(r, "score") <= p.challenge.score))
			{
				int num = Int(r, "reward_num");
				switch (Int(r, "reward"))
				{
					case 1: p.ralmerex_free += num; addPieces += num; rewards.Add(new { add_zeni = 0, add_ralmerex = num }); break;
					case 2: p.zeni += num; addZeni += num; rewards.Add(new { add_zeni = num, add_ralmerex = 0 }); break;
					case 3: rewards.Add(new { add_zeni = 0, add_ralmerex = 0, own_item = NewItem(p, Int(r, "reward_param"), num, true) }); break;
				}
			}
			int rank = 1 + Players.Values.Count(x => x != p && x.challenge != null && x.challenge.id == p.challenge.id &&
				(timeAttack ? x.challenge.time >= 0 && x.challenge.time < p.challenge.time : x.challenge.score > p.challenge.score));
			return (score, rank);
		}
	}
}

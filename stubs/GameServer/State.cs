// Stand-in of the game's HTTP server: the in-memory state (players and what they own), master data and dispatch.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace GameServerStub
{
	/// <summary>StUnit on the wire.</summary>
	public sealed class Unit
	{
		public int id, player_id, unit_id, exp, get_order, friendly, special_learn, status;
		public string butai_no = "", butai_slot = "";
		public int weapon_own_item_id, armor_own_item_id, power_attack_lv, deathblow_lv;
	}

	/// <summary>StItem on the wire; opened_time null = unopened present.</summary>
	public sealed class OwnItem
	{
		public int id, item_id, hosei, item_num;
		public string opened_time, is_curse = "0", is_unknown = "0";
		public int msg_id;
		[JsonIgnore] public bool IsPresent { get { return string.IsNullOrEmpty(opened_time) || opened_time == "0"; } }
	}

	public sealed class Challenge
	{
		public int id, group_id, expire_limit, score, time = -1;
	}

	public sealed class Search
	{
		public int s_id, own_unit_id, sousaku_id;
		public DateTime end;
	}

	/// <summary>A player: StPlayer's fields as sent (public fields), and the server's own bookkeeping (JsonIgnore).</summary>
	public sealed class Player
	{
		public int id;
		public string name = "";
		public long exp;
		public int ralmerex_pay, ralmerex_free, tokusei_point, zeni, hyourou, hyourou_time, hyourou_max, shozoku_koku, kouseki_point, kouseki_rank,
			quest_count, sousaku_ticket, sousaku_ticket_time, rank_zenkoku, rank_reigion, rank_reigion_friend, kassen_count, win_count, lose_count,
			kassen_point, kassen_ticket, unit_max, prize_max, buki_max, bougu_max, item_max, unit_search_max;
		public string is_able_kunigae = "0";
		public int leader_unit_id, armor_item_id;
		public List<Unit> unit_data = new List<Unit>();
		public List<OwnItem> item_data = new List<OwnItem>();
		public Challenge challenge = new Challenge();
		public int agree_contract;

		[JsonIgnore] public string uuid, key;
		[JsonIgnore] public int add, os = 1, gold, silver, serialFailures, loginDays, kouseki_week;
		[JsonIgnore] public bool tutorialDone;
		[JsonIgnore] public DateTime hyourouAt, ticketAt, lastLogin, lastOmikuji, created, serialLockedUntil;
		[JsonIgnore] public string weekKey = "";
		[JsonIgnore] public List<Search> searches = new List<Search>();
		[JsonIgnore] public SortedDictionary<int, string> quests = new SortedDictionary<int, string>(), stories = new SortedDictionary<int, string>();
		[JsonIgnore] public Dictionary<int, int> toubatsu = new Dictionary<int, int>();
		[JsonIgnore] public Dictionary<int, DateTime> questExpire = new Dictionary<int, DateTime>();
		[JsonIgnore] public Dictionary<int, List<int>> onedari = new Dictionary<int, List<int>>();
		[JsonIgnore] public Dictionary<int, DateTime> onedariDay = new Dictionary<int, DateTime>();
		[JsonIgnore] public HashSet<string> serials = new HashSet<string>(), receipts = new HashSet<string>();
		[JsonIgnore] public List<int> butai = new List<int>();
		[JsonIgnore] public List<string> logs = new List<string>();

		public Unit UnitById(int ownId) { return unit_data.Find(u => u.id == ownId); }
		public OwnItem ItemById(int ownId) { return item_data.Find(i => i.id == ownId); }
		[JsonIgnore] public int Pieces { get { return ralmerex_pay + ralmerex_free; } }

		/// <summary>Spends pieces, paid ones first; false when there are not enough.</summary>
		public bool SpendPieces(int n)
		{
			if (n < 0 || Pieces < n) return false;
			int pay = Math.Min(ralmerex_pay, n);
			ralmerex_pay -= pay;
			ralmerex_free -= n - pay;
			return true;
		}
	}

	public sealed partial class World
	{
		// signs what must carry a signature when the caller is unknown (the client then rejects it, as it should)
		const string DefaultKey = "0000000000000000SERVERDEFAULTKEY";
		public const int StaminaInterval = 300, TicketInterval = 1800, TicketMax = 3, SearchSlotMax = 3, FriendMax = 20;
		public static readonly JsonSerializerOptions Json = new JsonSerializerOptions
		{
			IncludeFields = true,
			Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
			NumberHandling = JsonNumberHandling.AllowReadingFromString,
		};

		public readonly string AppVersion;
		public bool Maintenance;
		public TimeSpan ClockOffset;
		public readonly Dictionary<int, Player> Players = new Dictionary<int, Player>();
		readonly Dictionary<string, int> uuids = new Dictionary<string, int>();
		readonly HashSet<string> movedUuids = new HashSet<string>();
		readonly Dictionary<string, int> codes = new Dictionary<string, int>();
		readonly HashSet<(int from, int to)> requests = new HashSet<(int, int)>();
		readonly HashSet<(int a, int b)> friends = new HashSet<(int, int)>();
		readonly Dictionary<string, string> masterText = new Dictionary<string, string>();
		readonly Dictionary<string, JsonArray> master = new Dictionary<string, JsonArray>();
		readonly Dictionary<string, DateTime> masterTime = new Dictionary<string, DateTime>();
		readonly Dictionary<string, Route> routes = new Dictionary<string, Route>();
		readonly Random rnd = new Random(7);
		int nextPlayer = 1, nextUnit = 1, nextItem = 1, nextSearch = 1;

		sealed class Route
		{
			public Func<Call, object> Fn;
			public bool NeedsPlayer, Signed;
			public int KCheck; // 0 none, 1 verify when sent (GET &k=), 2 required (POST form k)
		}

		/// <summary>One request: the caller, its decoded p and the helpers to read it.</summary>
		public sealed class Call
		{
			public string Path, K;
			public JsonNode Q;
			public Player P;
			public DateTime Now;
			public int Int(string name) { return World.Int(Q, name); }
			public string Str(string name) { return World.Str(Q, name); }
			public List<int> Ints(string name)
			{
				var a = Q?[name] as JsonArray;
				return a == null ? new List<int>() : a.Select(n => n == null ? 0 : (int)n.GetValue<double>()).ToList();
			}
			public List<T> List<T>(string name)
			{
				var a = Q?[name] as JsonArray;
				return a == null ? new List<T>() : a.Deserialize<List<T>>(World.Json).Where(x => x != null).ToList();
			}
		}

		sealed class Failure
		{
			public int Code;
			public string Message;
			public object Extra;
		}

		public World(string appVersion, string masterDir)
		{
			AppVersion = appVersion;
			foreach (var f in Directory.GetFiles(masterDir, "*.json"))
			{
				string t = Path.GetFileNameWithoutExtension(f);
				string text = File.ReadAllText(f).Trim().Replace("\r", "").Replace("\n", "");
				masterText[t] = text;
				master[t] = (JsonNode.Parse(text)["data"] as JsonArray) ?? new JsonArray();
				masterTime[t] = File.GetLastWriteTime(f);
			}
			RegisterAccount();
			RegisterHome();
			RegisterItems();
			RegisterQuest();
		}

		DateTime Now { get { return DateTime.Now + ClockOffset; } }

		void On(string path, Func<Call, object> fn, bool needsPlayer = true, bool signed = false, int kCheck = 0)
		{
			routes[path] = new Route { Fn = fn, NeedsPlayer = needsPlayer, Signed = signed, KCheck = kCheck };
		}

		static object Fail(int code, string message, object extra = null)
		{
			return new Failure { Code = code, Message = message, Extra = extra };
		}

		/// <summary>Computes the reply body for a path (null = a path the server doesn't serve); key is the signing key for the SET-COOKIE header (null = no header).</summary>
		public string Answer(string path, string p, string k, string idQuery, out string key)
		{
			key = null;
			var c = new Call { Path = path, K = k, Now = Now };
			try { c.Q = string.IsNullOrEmpty(p) ? new JsonObject() : JsonNode.Parse(p); }
			catch (JsonException) { return Reply(Fail(982, "リクエストが正しくありません。")); }

			int id = int.TryParse(idQuery, out int qid) ? qid : c.Int("id");
			if (Players.TryGetValue(id, out var player))
			{
				c.P = player;
				key = player.key;
				Tick(player, c.Now);
			}

			if (path.StartsWith("/master/dt/"))
			{
				key = key ?? DefaultKey;
				string t = path.Substring(11);
				return masterText.TryGetValue(t, out var line) ? line : Reply(Fail(902, "マスターデータがありません。"));
			}
			if (path == "/master/data/master_info")
				return Reply(new { data = masterTime.OrderBy(m => m.Key).Select(m => new { master_name = m.Key + "s", update_time = m.Value.ToString("yyyy-MM-dd HH:mm:ss") }) });

			if (!routes.TryGetValue(path, out var route))
			{
				Logs.Add("unknown path " + path + " p=" + p);
				Console.Error.WriteLine("GameServer: unknown path " + path);
				return null;
			}
			if (Maintenance && path != "/log/add_log")
				return Reply(Fail(800, "ただいまメンテナンス中です。"));
			if (route.NeedsPlayer && c.P == null)
				return Reply(Fail(902, "プレイヤーが見つかりません。"));
			// Requests the client signs: the form field k (always sent), or &k= on GET (sent once the client has a key).
			if (c.P != null && (route.KCheck == 2 || (route.KCheck == 1 && k != null)) && !Crypto.Verify(c.P.key, p, k))
				return Reply(Fail(982, "リクエストの署名が正しくありません。"));
			if (route.Signed && key == null) key = DefaultKey;
			try { return Reply(route.Fn(c)); }
			catch (Exception e)
			{
				Logs.Add(path + ": " + e);
				Console.Error.WriteLine("GameServer: " + path + ": " + e.Message);
				return Reply(Fail(982, "サーバーでエラーが発生しました。"));
			}
		}

		public readonly List<string> Logs = new List<string>();

		static string Reply(object result)
		{
			JsonObject o;
			if (result is Failure f)
			{
				o = f.Extra == null ? new JsonObject() : JsonSerializer.SerializeToNode(f.Extra, Json).AsObject();
				o["err_no"] = f.Code;
				o["err_msg"] = f.Message;
			}
			else
			{
				o = JsonSerializer.SerializeToNode(result, Json).AsObject();
				if (!o.ContainsKey("err_no")) o["err_no"] = 0;
				if (!o.ContainsKey("err_msg")) o["err_msg"] = "";
			}
			return o.ToJsonString(Json);
		}

		// ---- master data ----
		public JsonArray Rows(string table) { return master.TryGetValue(table, out var a) ? a : new JsonArray(); }
		public JsonNode Row(string table, int id) { return Rows(table).FirstOrDefault(r => Int(r, "id") == id); }

		public static int Int(JsonNode n, string name)
		{
			if (!(n?[name] is JsonValue v)) return 0;
			if (v.TryGetValue(out double d)) return (int)d;
			if (v.TryGetValue(out int i)) return i;
			if (v.TryGetValue(out long l)) return (int)l;
			return v.TryGetValue(out string s) && int.TryParse(s, out int x) ? x : 0;
		}

		public static double Num(JsonNode n, string name)
		{
			return n?[name] is JsonValue v && v.TryGetValue(out double d) ? d : 0;
		}

		public static string Str(JsonNode n, string name)
		{
			if (!(n?[name] is JsonValue v)) return null;
			return v.TryGetValue(out string s) ? s : v.ToJsonString();
		}

		/// <summary>Seconds from now to an end time (0 when past).</summary>
		static int Secs(DateTime end, DateTime now)
		{
			return (int)Math.Clamp((end - now).TotalSeconds, 0, int.MaxValue);
		}

		static DateTime Date(JsonNode n, string name)
		{
			return DateTime.TryParse(Str(n, name), out var d) ? d : DateTime.MinValue;
		}

		bool InPeriod(JsonNode row, string from, string to, DateTime now)
		{
			var a = Date(row, from);
			var b = Date(row, to);
			return now >= a && (b == DateTime.MinValue || now <= b);
		}

		// ---- players ----
		static string Time(DateTime t) { return t.ToString("yyyy-MM-dd HH:mm:ss"); }

		/// <summary>Player level from exp (player_level_table: exp_sum is the exp a level starts at).</summary>
		public JsonNode LevelRow(long exp)
		{
			JsonNode best = null;
			foreach (var r in Rows("player_level_table"))
				if (Num(r, "exp_sum") <= exp && (best == null || Int(r, "id") > Int(best, "id"))) best = r;
			return best;
		}

		/// <summary>Highest exp a unit of that character can hold (sum of its exp table).</summary>
		public int MaxUnitExp(int charaId)
		{
			int table = Int(Row("character", charaId), "exp_table_id");
			return Rows("exp_table").Where(r => Int(r, "table_id") == table && Int(r, "lv") > 0).Sum(r => Int(r, "exp_next"));
		}

		Player CreatePlayer(string uuid)
		{
			var now = Now;
			var lv = LevelRow(0);
			var p = new Player
			{
				id = nextPlayer++, uuid = uuid, key = Crypto.NewKey(), add = 0, created = now,
				zeni = 1000, ralmerex_free = 10, hyourou_max = Int(lv, "max_hyourou"), sousaku_ticket = TicketMax, kassen_ticket = 3,
				unit_max = 50, prize_max = 100, buki_max = 100, bougu_max = 100, item_max = 100, unit_search_max = 1,
				hyourouAt = now, ticketAt = now,
			};
			p.hyourou = p.hyourou_max;
			Players[p.id] = p;
			uuids[uuid] = p.id;
			// starter: one general with its gear in every deck as leader, and one ralmerex
			var unit = NewUnit(p, 1, out var weapon, out var armor);
			unit.butai_no = "11111";
			unit.butai_slot = "00000";
			p.leader_unit_id = unit.unit_id;
			p.armor_item_id = armor?.item_id ?? 0;
			NewItem(p, Rows("item").Where(r => Int(r, "item_category") == 3).Select(r => Int(r, "id")).FirstOrDefault(), 1, true);
			// the first scenario, conquer and temple quests are open; unexplored ones are found by searches, the challenge comes with player_data;
			// the war (0) and the tutorial battle (602) are entered through their own starts, not the quest list
			foreach (int type in new[] { 0, 1, 3 })
			{
				var q = Rows("quest").FirstOrDefault(x => Int(x, "type") == type && Int(x, "id") != 0 && Int(x, "id") != 602);
				if (q != null) p.quests[Int(q, "id")] = "";
			}
			var story = Rows("story").FirstOrDefault();
			if (story != null) p.stories[Int(story, "id")] = "";
			var ch = Rows("quest_challenge").FirstOrDefault(r => InPeriod(r, "kaishi_nichiji", "shuuryou_nichiji", now));
			if (ch != null) p.challenge = new Challenge { id = Int(ch, "id"), group_id = Int(ch, "score_reward_id") };
			return p;
		}

		OwnItem NewItem(Player p, int itemId, int num, bool opened, int msgId = 0, bool unknown = false)
		{
			var it = new OwnItem { id = nextItem++, item_id = itemId, item_num = Math.Max(1, num), opened_time = opened ? Time(Now) : null, msg_id = msgId, is_unknown = unknown ? "1" : "0" };
			p.item_data.Add(it);
			return it;
		}

		/// <summary>A new general of that character with its default weapon and armor equipped.</summary>
		Unit NewUnit(Player p, int charaId, out OwnItem weapon, out OwnItem armor)
		{
			var md = Row("character", charaId);
			// special skills start at level 1 (the client reads skill_id + lv - 1)
			var u = new Unit { id = nextUnit++, player_id = p.id, unit_id = charaId, get_order = p.unit_data.Count + 1, power_attack_lv = 1, deathblow_lv = 1 };
			weapon = Int(md, "default_buki_id") > 0 ? NewItem(p, Int(md, "default_buki_id"), 1, true) : null;
			armor = Int(md, "default_bougu_id") > 0 ? NewItem(p, Int(md, "default_bougu_id"), 1, true) : null;
			u.weapon_own_item_id = weapon?.id ?? 0;
			u.armor_own_item_id = armor?.id ?? 0;
			p.unit_data.Add(u);
			return u;
		}

		void Consume(Player p, OwnItem it, int n = 1)
		{
			it.item_num -= n;
			if (it.item_num <= 0) p.item_data.Remove(it);
		}

		/// <summary>Stamina and search tickets come back with time; hyourou_time/sousaku_ticket_time are the seconds to the next one.</summary>
		void Tick(Player p, DateTime now)
		{
			p.hyourou_time = Regen(ref p.hyourou, p.hyourou_max, ref p.hyourouAt, StaminaInterval, now);
			p.sousaku_ticket_time = Regen(ref p.sousaku_ticket, TicketMax, ref p.ticketAt, TicketInterval, now);
			string week = System.Globalization.ISOWeek.GetYear(now) + "-" + System.Globalization.ISOWeek.GetWeekOfYear(now);
			if (p.weekKey != week) { p.weekKey = week; p.kouseki_week = 0; }
			if (p.challenge != null && p.challenge.id != 0)
			{
				var ch = Row("quest_challenge", p.challenge.id);
				p.challenge.expire_limit = Secs(Date(ch, "shuuryou_nichiji"), now);
			}
		}

		static int Regen(ref int value, int max, ref DateTime at, int interval, DateTime now)
		{
			if (value >= max) { at = now; return 0; }
			int gain = (int)((now - at).TotalSeconds / interval);
			if (gain > 0) { value = Math.Min(max, value + gain); at = at.AddSeconds(gain * interval); }
			if (value >= max) { at = now; return 0; }
			return Math.Max(1, interval - (int)(now - at).TotalSeconds);
		}

		/// <summary>player_data as get_player_status sends it.</summary>
		JsonObject PlayerData(Player p, DateTime now)
		{
			var o = JsonSerializer.SerializeToNode(p, Json).AsObject();
			o["sousaku"] = JsonSerializer.SerializeToNode(p.searches.Select(s => new { id = s.s_id, s.own_unit_id, exp_time = Math.Max(0, (int)(s.end - now).TotalSeconds) }), Json);
			return o;
		}

		/// <summary>A player as rankings show others: the scalar fields only.</summary>
		JsonObject PublicData(Player p)
		{
			var o = JsonSerializer.SerializeToNode(p, Json).AsObject();
			foreach (var n in new[] { "unit_data", "item_data", "challenge", "agree_contract" }) o.Remove(n);
			return o;
		}

		Unit Leader(Player p)
		{
			return p.unit_data.FirstOrDefault(u => u.butai_no.Length > 0 && u.butai_no[0] == '1' && u.butai_slot.Length > 0 && u.butai_slot[0] == '0')
				?? p.unit_data.FirstOrDefault(u => u.unit_id == p.leader_unit_id) ?? p.unit_data.FirstOrDefault();
		}

		object Friend(Player p)
		{
			return new { player_id = p.id + p.add, p.name, p.exp, p.shozoku_koku, p.kassen_point, p.rank_zenkoku, leader_exp = (long)(Leader(p)?.exp ?? 0), p.leader_unit_id, p.armor_item_id };
		}

		Player ByShownId(int shown) { return Players.Values.FirstOrDefault(x => x.id + x.add == shown); }
	}
}

// Stand-in of the game's HTTP server: boot, version, maintenance, banners, logs, accounts and device transfer.
using System;
using System.Linq;

namespace GameServerStub
{
	public sealed partial class World
	{
		void RegisterAccount()
		{
			On("/version/get_version", c => new { appli_version = AppVersion, asset_version = 1.0 }, false);
			On("/app/boot/select_server", c =>
			{
				// A build newer than the released version is a build under review: the title hides its transfer button.
				bool newer = Version.TryParse(c.Str("version"), out var v) && Version.TryParse(AppVersion, out var a) && v > a;
				return new { url_prefix = "", review = newer ? 1 : 0 };
			}, false);
			On("/home/check_maintenance", c => new { is_admin = 0 }, false);
			On("/maintenance.json", c => new { is_admin = 0 }, false);
			On("/home/get_banner", c => new
			{
				banners = Rows("gacha_kanri").Where(g => InPeriod(g, "kaishi_nichiji", "shuuryou_nichiji", c.Now))
					.Select(g => Str(g, "tobirae_image")).Distinct().Select(n => new { banner_name = "banner_" + n }),
			}, false);
			On("/log/add_log", c =>
			{
				string line = "[" + c.Int("id") + "] " + c.Str("log");
				Logs.Add(line);
				c.P?.logs.Add(line);
				return new { };
			}, false);

			On("/user/regist_new_user", c => new { uuid = CreatePlayer(Guid.NewGuid().ToString()).uuid }, false);
			On("/user/get_player_id", c =>
			{
				string uuid = c.Str("uuid");
				if (string.IsNullOrEmpty(uuid)) return Fail(902, "端末IDがありません。", new { id = 0, key = "", add = 0 });
				if (movedUuids.Contains(uuid))
					return Fail(902, "プレイデータは新しい端末へ移行されました。", new { id = 0, key = "", add = 0 });
				// An unknown uuid (the state lives in memory only) starts a new account.
				var p = uuids.TryGetValue(uuid, out int pid) ? Players[pid] : CreatePlayer(uuid);
				return new { p.id, p.key, p.add };
			}, false);
			On("/user/agree_contract", c => { c.P.agree_contract = 1; return new { }; });

			On("/hikitsugi/issue_password", c =>
			{
				foreach (var old in codes.Where(x => x.Value == c.P.id).Select(x => x.Key).ToList()) codes.Remove(old);
				string code;
				do code = Crypto.NewKey(10).ToUpperInvariant(); while (codes.ContainsKey(code));
				codes[code] = c.P.id;
				c.P.os = c.Int("os");
				return new { password = code };
			});
			On("/hikitsugi/get_player_name", c =>
			{
				var from = TransferSource(c, out object error);
				return from == null ? error : new { from.name };
			});
			On("/hikitsugi/do_hikitsugi", c =>
			{
				var from = TransferSource(c, out object error);
				if (from == null) return error;
				codes.Remove(c.Str("password").Trim().ToUpperInvariant());
				MovePlayer(from, c.P);
				return new { playerName = from.name };
			});
			On("/hikitsugi/make_data", c => new { save_data = c.Str("save_data") ?? "" });
		}

		Player TransferSource(Call c, out object error)
		{
			error = null;
			string code = (c.Str("password") ?? "").Trim().ToUpperInvariant();
			if (!codes.TryGetValue(code, out int pid) || pid == c.P.id || !Players.ContainsKey(pid))
			{
				error = Fail(902, "この機種変更コードは使用できません。");
				return null;
			}
			var from = Players[pid];
			if (from.os != c.Int("os"))
			{
				error = Fail(981, "Android と iOS の間では引き継ぎできません。");
				return null;
			}
			return from;
		}

		/// <summary>The old account's play data goes under the new id and uuid; the old uuid is answered 902 from now on.</summary>
		void MovePlayer(Player from, Player to)
		{
			int oldId = from.id;
			Players.Remove(oldId);
			Players.Remove(to.id);
			movedUuids.Add(from.uuid);
			uuids.Remove(from.uuid);
			from.id = to.id;
			from.uuid = to.uuid;
			from.key = to.key;
			from.add = to.add;
			Players[from.id] = from;
			uuids[from.uuid] = from.id;
			foreach (var u in from.unit_data) u.player_id = from.id;
			foreach (var r in requests.Where(r => r.from == oldId || r.to == oldId || r.from == to.id || r.to == to.id).ToList())
			{
				requests.Remove(r);
				if (r.from == oldId || r.to == oldId) requests.Add((r.from == oldId ? from.id : r.from, r.to == oldId ? from.id : r.to));
			}
			foreach (var f in friends.Where(f => f.a == oldId || f.b == oldId || f.a == to.id || f.b == to.id).ToList())
			{
				friends.Remove(f);
				if (f.a == oldId || f.b == oldId) friends.Add(Pair(f.a == oldId ? from.id : f.a, f.b == oldId ? from.id : f.b));
			}
		}
	}
}

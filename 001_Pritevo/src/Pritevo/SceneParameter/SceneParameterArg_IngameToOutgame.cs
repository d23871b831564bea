/*
 * Plain data holder for a battle's result sent back to the outgame; SceneParameter_SaveLoadArg
 * saves it as JSON so it survives a crash until handled.
 */
using System.Collections.Generic;

namespace Pritevo.SceneParameter
{
	/// <summary>インゲーム → アウトゲームに返す結果</summary>
	public class SceneParameterArg_IngameToOutgame
	{
		public bool is_clear;
		public bool is_quit;
		public bool is_rankup;
		/// <summary>落ちた後の復帰中（保存したサーバーの返答を使う）</summary>
		public bool is_fukki_now;
		public bool is_mission_complete1;
		public bool is_mission_complete2;
		public bool is_mission_complete3;
		public int stage_id;
		public int quest_id;
		public int help_character_id;
		public int scorePoint;
		public int kousekiPoint;
		public float timeattackTime;
		/// <summary>
		/// Item lists start empty rather than null.
		/// </summary>
		public List<int> item_takarabako_id = new List<int>();
		public List<int> item_senrihin_id = new List<int>();
	}
}

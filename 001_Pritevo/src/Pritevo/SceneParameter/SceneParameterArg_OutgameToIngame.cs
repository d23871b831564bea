/*
 * Plain data holder for one sortie: quest and stage, missions, mode flags, deployed characters and
 * ralmerex ids; SceneParameter_OutgameToIngame.SetIngame fills it and SceneParameter_SaveLoadArg
 * saves it as JSON.
 */
using System.Collections.Generic;

namespace Pritevo.SceneParameter
{
	/// <summary>アウトゲーム → インゲームに渡す引数</summary>
	public class SceneParameterArg_OutgameToIngame
	{
		/// <summary>持ち込めるハルナの数（足りない分は空き・重複で埋める）</summary>
		public const int kRalmerexMochikomiMax = 10;

		public int stage_id;
		public int quest_id;
		/// <summary>0 以外ならステージフェスタ（スコアアタックの難易度）</summary>
		public int festa_mode;
		/// <summary>所持ハルナ数。コンティニューで減る</summary>
		public int ralmerex_num;
		/// <summary>ミッション（MasterData.mission の添字、-1 なら無し）</summary>
		public int mission_id1 = -1;
		public int mission_id2 = -1;
		public int mission_id3 = -1;
		public bool is_challenge;
		public bool is_timeattack;
		public bool is_story;
		public List<SceneParameterArg_OutgameToIngame_Character> character = new List<SceneParameterArg_OutgameToIngame_Character>();
		public List<int> ralmerex_id = new List<int>();

		/// <summary>その武将が出陣しているか</summary>
		public bool hasCharacter(int characterId)
		{
			// Linear search by character_id; returns false for an empty list.
			return character.Exists(c => c.character_id == characterId);
		}
	}
}

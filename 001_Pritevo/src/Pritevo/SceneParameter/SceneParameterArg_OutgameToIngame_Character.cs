/*
 * One deployed character's level, skill levels, equipment ids with their hosei values, and leader,
 * helper and rival flags, as filled by SetIngame.
 */
namespace Pritevo.SceneParameter
{
	/// <summary>アウトゲーム → インゲーム：出陣する武将一人分</summary>
	public class SceneParameterArg_OutgameToIngame_Character
	{
		public int character_id;
		public int level;
		public int power_attack_lv;
		public int deathblow_lv;
		public int buki_id;
		public int buki_hosei;
		public int bougu_id;
		public int bougu_hosei;
		public bool is_leader;
		public bool is_helper;
		public bool is_rival;
	}
}

/*
 * Builds the battle arguments from the outgame's party and quest choice and stores them in a
 * static field that SceneParameter_SaveLoadArg also saves and restores. SetIngame copies the mode
 * flags, looks up the quest or story record for stage and missions, then turns each usable General
 * into a character entry with either its own equipment or the character's limit equipment.
 */
using System.Collections.Generic;
using Pritevo.MasterDataManager;

namespace Pritevo.SceneParameter
{
	/// <summary>アウトゲーム → インゲーム</summary>
	public static class SceneParameter_OutgameToIngame
	{
		public static SceneParameterArg_OutgameToIngame sceneParameter_outgameToIngame;

		/// <summary>出陣する部隊とクエスト（物語）から、インゲームへの引数を作る</summary>
		public static void SetIngame(List<General> generals, int questId, List<int> ralmerexIds, int ralmerexPiece, int scoreAttackDifficulty, bool isChallenge, int takarabakoBairitsu, bool isWeaponLimit, bool isStory, bool isTimeAttack)
		{
			SceneParameterArg_OutgameToIngame arg = new SceneParameterArg_OutgameToIngame();
			arg.quest_id = questId;
			arg.festa_mode = scoreAttackDifficulty;
			arg.ralmerex_num = ralmerexPiece;
			arg.is_challenge = isChallenge;
			arg.is_timeattack = isTimeAttack;
			arg.is_story = isStory;
			// The id list is copied, so later changes to the caller's list do not reach the
			// argument.
			arg.ralmerex_id = new List<int>(ralmerexIds);

			// Story ids are looked up in MasterData.story and cast to MdQuest; when nothing is
			// found, stage stays 0 and missions stay -1.
			MdQuest quest = isStory ? (MdQuest)MasterData.story.forStoryId(questId) : MasterData.quest.forQuestId(questId);
			if (quest != null)
			{
				arg.stage_id = quest.stage_id;
				arg.mission_id1 = quest.mission1;
				arg.mission_id2 = quest.mission2;
				arg.mission_id3 = quest.mission3;
			}
			else
			{
				NotEditor.Debug.LogWarning("SetIngame : クエストが見つかりません。questId = " + questId + ", isStory = " + isStory);
			}

			foreach (General g in generals)
			{
				// Empty slots are skipped, so the character list can be shorter than generals.
				if (g == null || g.unit_data == null || g.unit_data.unit_id == 0)
				{
					continue;
				}
				SceneParameterArg_OutgameToIngame_Character c = new SceneParameterArg_OutgameToIngame_Character();
				c.character_id = g.unit_data.unit_id;
				c.level = g.lv;
				c.power_attack_lv = g.power_attack_lv;
				c.deathblow_lv = g.deathblow_lv;
				// 武器制限ありなら装備は持ち込まず、制限用の武器防具にする（無ければインゲームで既定の武器防具になる）
				if (isWeaponLimit)
				{
					// With the weapon limit, both hosei values stay 0.
					c.buki_id = MasterData.character[c.character_id].seigen_buki_id;
					c.bougu_id = MasterData.character[c.character_id].seigen_bougu_id;
				}
				else
				{
					c.buki_id = g.weapon_id;
					c.buki_hosei = g.weapon != null ? g.weapon.item_data.hosei : 0;
					c.bougu_id = g.armor_id;
					c.bougu_hosei = g.armor != null ? g.armor.item_data.hosei : 0;
				}
				c.is_leader = g.isLeader;
				c.is_helper = g.isHelper;
				c.is_rival = g.isRival;
				arg.character.Add(c);
			}

			sceneParameter_outgameToIngame = arg;
			NotEditor.Debug.LogFormat("SetIngame : quest_id = {0}, stage_id = {1}, 武将 = {2}, ハルナ = {3}, 宝箱倍率 = {4}", arg.quest_id, arg.stage_id, arg.character.Count, arg.ralmerex_id.Count, takarabakoBairitsu);
		}
	}
}

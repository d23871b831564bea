/*
 * Turns a finished battle into a clear report for the server and shows what comes back, and also
 * handles friendship rolls after a sortie, the leader's line before entering battle, and the
 * window shown after a weapon or armor is strengthened. AnalyzeResultInfo picks the story or quest
 * path. That path fills a report from the shared
 * SceneParameter_IngameToOutgame.sceneParameter_ingameToOutgame, master data and the player's exp,
 * then starts a cm coroutine. Its callback reaches a ReceiveResult_Inform method, which starts the
 * score-attack or normal result coroutine. That shared parameter object is set to null in the
 * quest 602 branches and in ShowScoreAttackResult, so every read of it has to happen before then.
 */
using UnityEngine;
using System.Collections;
using System;
using Pritevo.Utility;
using Pritevo.MasterDataManager;
using System.Text;
using System.Collections.Generic;
using Pritevo.SceneParameter;
using Pritevo.Outgame;
using Pritevo.Ingame;

public partial class GameManager : MonoBehaviour
{
	// --------------------------------------
	// 武将の親密度を変化させる
	// --------------------------------------
	IEnumerator UpdateGeneralFriendly()
	{
		// Only generals whose friendly value changed are added to this request, and the request is
		// sent in one UpdateGeneral call after the loop.
		CorrespondenceManager.StUnitData data = new CorrespondenceManager.StUnitData ();
		data.id = m_player.data.id;
		foreach (var g in m_player.general_box)
		{
			// Without this flag, generals whose value did not change would be added to the
			// request.
			bool updated = false;
			if (m_player.curDeck.Contains(g))
			{
				// The leader gets +1 with no roll and can still get another +1 from the roll
				// below, so a leader gains 1 or 2 per call while other deck members gain 0 or 1.
				if (g.isLeaderOfTeam (m_player.curDeckIndex)) {
					g.unit_data.friendly += 1;
					NotEditor.Debug.Log (g.name + "は出撃部隊リーダー 100%を引き親密度+1 -> [" + g.unit_data.friendly + "]");
					updated = true;
				}
				
				// The int overload of Random.Range leaves out the upper bound, so it returns 0 to
				// 3 and three of those four values pass (75%).
				if(UnityEngine.Random.Range(0, 4) < 3)
				{
					g.unit_data.friendly += 1;
					NotEditor.Debug.Log (g.name + "は出撃部隊の武将 75%を引き親密度+1 -> [" + g.unit_data.friendly + "]");
					updated = true;
				}
				else
				{
					NotEditor.Debug.Log (g.name + "は出撃部隊の武将 25%を引き親密度増減なし -> [" + g.unit_data.friendly + "]");
				}
			}
			else if(UnityEngine.Random.Range(0, 5) < 1)
			{
				// Range(0, 5) returns 0 to 4 and only 0 passes, so a general outside the current
				// deck loses 1 with a 20% chance.
				g.unit_data.friendly -= 1;
				NotEditor.Debug.Log (g.name + "は出撃部隊でない武将 20%を引き親密度-1 -> [" + g.unit_data.friendly + "]");
				updated = true;
			}
			else
			{
				NotEditor.Debug.Log (g.name + "は出撃部隊でない武将 80%を引き親密度増減なし -> [" + g.unit_data.friendly + "]");
			}
			if (updated) {
				// The change is already applied to the local unit_data, and that same object is
				// what goes into the request.
				data.unit_data.Add(g.unit_data);
			}
		}

		// The coroutine waits until the server call ends, and the reply is passed on with an empty
		// situation and null.
		yield return StartCoroutine (cm.UpdateGeneral (data, (CorrespondenceManager.ErrorInfo obj) => {
			ReceiveResult_UpdateGeneral (obj, "", null);
		}));
	}
	
	void StopQuest()
	{
        // The new window goes into the shared window field, replacing any reference it held
        // before.
        window = (ConfirmWindow)Instantiate(windowPrefab);
        string text = "リーダー武将が配置されている\n部隊を選択してください。";
        string title = "出陣できません";
        window.Init(text, ConfirmWindow.Type.StopQuest, title, true);
	}
	
	/// <summary>
	/// The wait comes first so the character image and the scene switch happen only after the
	/// delay, which ShowCharaExpressionForQuestStart sets to 4 seconds.
	/// </summary>
	IEnumerator GotoIngameWithExpression(float gingleDur = 0)
	{
		yield return new WaitForSeconds(gingleDur);
		
		// chara image destroy
		if(charaImage != null)
			charaImage.MoveAndDestroy(0);

		// Enter to arena.
		if(GameObject.Find("SceneManager"))
		{
			// resulting is set before the scene switch starts, while the quest 602 branches set it
			// back to false.
			resulting = true;
			GameObject.Find("OutgameScene").GetComponent<OutgameScene>().gotoIngame();
		}
		else
		{
			NotEditor.Debug.LogWarning("There's no SceneManager!");
		}
	}
	
	IEnumerator ShowCharaExpressionForQuestStart(float gingleDur)
	{
		yield return new WaitForSeconds(gingleDur);
		
		// These fallbacks are shown when slot 0 of the current deck is empty.
		int chara_id = 1;
		StringBuilder chara_name = new StringBuilder("undefined");
		
		// 出撃部隊の先頭武将のセリフ
		var deck = m_player.decks[m_player.curDeckIndex];
		// Only slot 0 is read, and it is still used below for the saying even when it is empty.
		var general = deck.generals[0];
		if(!general.isEmpty)
		{
			chara_id = general.unit_data.unit_id;
			chara_name = new StringBuilder(general.name);
		}

     
        charaImage = Instantiate(charaImagePrefab).GetComponent<CharaImageOutgame>();
		// The image is placed on announceLayer before it is filled and moved into view.
		AdjustForUI(charaImage.transform, announceLayer);
		
		charaImage.SetImage(chara_id, chara_name.ToString(), "goToIngame", true);
		
		charaImage.MoveAndFit(0, Vector3.zero);
		// The saying stays for 3 seconds and the switch is scheduled 4 seconds out, so battle
		// starts about one second after the line ends.
		StartCoroutine(charaImage.SetSaying(general.GetSerifuString(General.SerifuType.gotoIngame), 3.0f));
		
		StartCoroutine(GotoIngameWithExpression(4.0f));
	}

    void _AnalyzeResultInfoStory()
    {
		// Story results use StoryClearInfo with story_id in place of quest_id, and the reply goes
		// to ReceiveResult_InformStoryClear.
		CorrespondenceManager.StoryClearInfo info = new CorrespondenceManager.StoryClearInfo ();

		info.story_id = curQuestId;

		// 試練/覇道クリア
		if (curQuestId == 602) {
			
			// For quest 602 no report is sent: a tutorial step opens, the Country panel is hidden
			// and the shared scene parameters are cleared before returning.
			tabBg.SetActive (true);
			
			// 勝利フレーム演出中　トレジャーボックスを開けられるようにboolを携帯する。
			resulting = false;
			
			tutorialSet = Instantiate (tutorialSetPrefab) as GameObject;
			AdjustForUI(tutorialSet.transform, announceLayer);

			tutorialSet.GetComponent<TutorialSet>().AdvanceText(true, 3);
			inTutorial=true;
			playerStatusWindow.transform.FindChild("Country").gameObject.SetActive(false);

			// SceneParameterを消去
			SceneParameter_IngameToOutgame.sceneParameter_ingameToOutgame = null;
			SceneParameter_SaveLoadArg.clear();
			return;
		}else if (curQuestId == 0) {
            // なんかのアクシデント！
            return;
        }

        // The result background is turned on only after both early returns, so the 602 and 0 cases
        // leave it as it was.
        bg_result = GameObject.Find("BGImageResult").GetComponent<SpriteRenderer>();
        bg_result.enabled = true;

		info.id = m_player.data.id;

        MdStory storyData = MasterData.story.forStoryId(curQuestId);
		// Mission flags are only ever set to true here, and only for a cleared story that is in
		// master data, so they add to what ingame reported.
		if (storyData != null && SceneParameter_IngameToOutgame.sceneParameter_ingameToOutgame.is_clear)
		{
			// 撃破 = クリア扱い
			if (CheckStoryMissionBoss(storyData.mdMission1.id))
			{
				SceneParameter_IngameToOutgame.sceneParameter_ingameToOutgame.is_mission_complete1 = true;
			}
	        if (CheckStoryMissionBoss(storyData.mdMission2.id))
	        {
				SceneParameter_IngameToOutgame.sceneParameter_ingameToOutgame.is_mission_complete2 = true;
	        }
	        if (CheckStoryMissionBoss(storyData.mdMission3.id))
	        {
				SceneParameter_IngameToOutgame.sceneParameter_ingameToOutgame.is_mission_complete3 = true;
			}

		}

		// setClear takes the clear flag and the three mission flags, and the log prints info.clear
		// next to the raw flags so the two can be compared.
		info.setClear (SceneParameter_IngameToOutgame.sceneParameter_ingameToOutgame.is_clear, SceneParameter_IngameToOutgame.sceneParameter_ingameToOutgame.is_mission_complete1,
			SceneParameter_IngameToOutgame.sceneParameter_ingameToOutgame.is_mission_complete2, SceneParameter_IngameToOutgame.sceneParameter_ingameToOutgame.is_mission_complete3);
		NotEditor.Debug.LogWarning($"ScenarioClearInfo: {info.story_id}, {info.clear}, {SceneParameter_IngameToOutgame.sceneParameter_ingameToOutgame.is_clear}, {SceneParameter_IngameToOutgame.sceneParameter_ingameToOutgame.is_mission_complete1}, {SceneParameter_IngameToOutgame.sceneParameter_ingameToOutgame.is_mission_complete2}, {SceneParameter_IngameToOutgame.sceneParameter_ingameToOutgame.is_mission_complete3}");
        info.total_damage = SceneParameter_IngameToOutgame.sceneParameter_ingameToOutgame.scorePoint;

		// 討伐戦ボーナス判定
		MdQuestToubatsu mdToubatu = MasterData.quest_toubatsu.forId(curQuestId);
		if(mdToubatu != null)
		{
			NotEditor.Debug.LogWarning ("討伐戦ボーナス対象武将: " + mdToubatu.bonus_busho);
			// Without a row in quest_toubatsu, bonus_busho keeps its default value. With a row, it
			// is 1 when the deck sent into battle had that character and 0 when it did not.
			info.bonus_busho = SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame.hasCharacter(mdToubatu.bonus_busho)? 1: 0;
		}

        // If no row matches curQuestId, the first quest row stays selected and its exp is used.
        MdQuest questDat = MasterData.quest[0];
        for (int i = 0; i < MasterData.quest.count; i++)
        {
            if (MasterData.quest[i].id == curQuestId)
            {
                questDat = MasterData.quest[i];
                break;
            }
        }

		int oldLv = m_player.lv;
		int gainExp = questDat.exp;
		long newExp = m_player.data.exp + gainExp;
		// Example: at level 5, if the old exp plus the quest's exp maps to level 6, the difference
		// is 1. On a clear, that sends the new hyourou maximum and sets is_rankup.
		int newLv = PlayerOutgame.GetLevel(newExp);
		int gainLvDiff = newLv - oldLv;

		if(gainLvDiff > 0 && SceneParameter_IngameToOutgame.sceneParameter_ingameToOutgame.is_clear)
		{
			info.hyourou_max = PlayerOutgame.GetMaxHyourou(newExp);
			SceneParameter_IngameToOutgame.sceneParameter_ingameToOutgame.is_rankup = true;
		}

		StartCoroutine (cm.InformStoryClear(info, (CorrespondenceManager.StoryClearInfo_rv res) => { ReceiveResult_InformStoryClear(res); } ));
    }

    bool CheckStoryMissionBoss(int id)
    {
        // The id is used as an index into mission data, not looked up, and only type 7 counts as a
        // boss mission.
        if (MasterData.mission.count > id)
        {
            MdMission ms = MasterData.mission.data[id];
            if (ms.type == 7)
            {
                return true;
            }

        }
        return false;
    }

    void _AnalyzeResultInfoQuest()
    {
        MdQuest mdQuest = MasterData.quest.forQuestId (curQuestId);
        // Challenge mode needs both a quest row and the CHALLENGE type, so an unknown id is
        // treated as a normal quest.
        bool is_challenge = mdQuest != null && mdQuest.type == (int)MasterDataTable.quest_shurui.CHALLENGE;
        bool is_challengeTimeAttack = false;
        NotEditor.Debug.LogWarning($"チャレンジモード: {is_challenge}");

		CorrespondenceManager.ScenarioClearInfo info = new CorrespondenceManager.ScenarioClearInfo ();

		info.quest_id = curQuestId;

		// 試練/覇道クリア
		if (curQuestId == 602) {
			tabBg.SetActive (true);
			
			// 勝利フレーム演出中　トレジャーボックスを開けられるようにboolを携帯する。
			resulting = false;
			
			tutorialSet = Instantiate (tutorialSetPrefab) as GameObject;
			AdjustForUI(tutorialSet.transform, announceLayer);

			tutorialSet.GetComponent<TutorialSet>().AdvanceText(true, 3);
			inTutorial=true;
			playerStatusWindow.transform.FindChild("Country").gameObject.SetActive(false);

			// SceneParameterを消去
			SceneParameter_IngameToOutgame.sceneParameter_ingameToOutgame = null;
			SceneParameter_SaveLoadArg.clear();
			return;
		}else if (curQuestId == 0) {
            // なんかのアクシデント！
            return;
        }

        bg_result = GameObject.Find("BGImageResult").GetComponent<SpriteRenderer>();
        bg_result.enabled = true;

		info.id = m_player.data.id;

		info.setClear (SceneParameter_IngameToOutgame.sceneParameter_ingameToOutgame.is_clear, SceneParameter_IngameToOutgame.sceneParameter_ingameToOutgame.is_mission_complete1,
						   SceneParameter_IngameToOutgame.sceneParameter_ingameToOutgame.is_mission_complete2, SceneParameter_IngameToOutgame.sceneParameter_ingameToOutgame.is_mission_complete3);
		NotEditor.Debug.LogWarning($"ScenarioClearInfo: {info.quest_id}, {info.clear}, {SceneParameter_IngameToOutgame.sceneParameter_ingameToOutgame.is_clear}, {SceneParameter_IngameToOutgame.sceneParameter_ingameToOutgame.is_mission_complete1}, {SceneParameter_IngameToOutgame.sceneParameter_ingameToOutgame.is_mission_complete2}, {SceneParameter_IngameToOutgame.sceneParameter_ingameToOutgame.is_mission_complete3}");
        info.total_damage = SceneParameter_IngameToOutgame.sceneParameter_ingameToOutgame.scorePoint;
		
		if (is_challenge) {

			MdQuestChallenge challengeq = MasterData.quest_challenge.data.Find (tmp => tmp.id == mdQuest.id);
			// Only limit_btl_id 2 or 3 switches the report from damage to time.
			if (challengeq.limit_btl_id == 2 || challengeq.limit_btl_id == 3) {		// 時間制限：２，３（３はテーブルに入れてない）
				is_challengeTimeAttack = true;		// 時間測定
				// The time is capped at NonClearTimeAttackScore and truncated to int, so a clear
				// in 85.7 seconds, below the cap, is sent as 85, while a failure sends the cap
				// itself.
				float timeattack_time = Mathf.Min(SceneParameter_IngameToOutgame.sceneParameter_ingameToOutgame.timeattackTime, NonClearTimeAttackScore);

				info.total_damage = (int)(SceneParameter_IngameToOutgame.sceneParameter_ingameToOutgame.is_clear? timeattack_time: NonClearTimeAttackScore);
			}
			
		}

		// 討伐戦ボーナス判定
		MdQuestToubatsu mdToubatu = MasterData.quest_toubatsu.forId(curQuestId);
		if(mdToubatu != null)
        {
			NotEditor.Debug.LogWarning ("討伐戦ボーナス対象武将: " + mdToubatu.bonus_busho);
			info.bonus_busho = SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame.hasCharacter(mdToubatu.bonus_busho)? 1: 0;
		}

        // クエストが見つからない編
        MdQuest questDat = MasterData.quest[0];
        for (int i = 0; i < MasterData.quest.count; i++)
        {
            if (MasterData.quest[i].id == curQuestId)
            {
                questDat = MasterData.quest[i];
                break;
            }
        }
		
		int oldLv = m_player.lv;
		int gainExp = questDat.exp;
		long newExp = m_player.data.exp + gainExp;
		int newLv = PlayerOutgame.GetLevel(newExp);
		int gainLvDiff = newLv - oldLv;
		
		if(gainLvDiff > 0 && SceneParameter_IngameToOutgame.sceneParameter_ingameToOutgame.is_clear)
		{
			info.hyourou_max = PlayerOutgame.GetMaxHyourou(newExp);
			SceneParameter_IngameToOutgame.sceneParameter_ingameToOutgame.is_rankup = true;		
		}

		// is_fukki_now is checked first and sends the plain report through InformScenarioClear2
		// even for time attacks. Every route sends its reply to ReceiveResult_InformScenarioClear.
		if (SceneParameter_IngameToOutgame.sceneParameter_ingameToOutgame.is_fukki_now) {
			StartCoroutine (cm.InformScenarioClear2(info, (CorrespondenceManager.ScenarioClearInfo_rv res) => { ReceiveResult_InformScenarioClear(res); } ));
		} else if (is_challenge && is_challengeTimeAttack) {
			// The time-attack report copies the shared fields, sends 0 as damage, and sends the
			// time stored in total_damage above as time.
			CorrespondenceManager.ScenarioClearTimeAttackInfo info2 = new CorrespondenceManager.ScenarioClearTimeAttackInfo ();
		
			info2.id = info.id;
			info2.quest_id = info.quest_id;
			info2.clear = info.clear;
			info2.hyourou_max = info.hyourou_max;
			info2.bonus_busho = info.bonus_busho;
			info2.total_damage = 0;
			info2.time = info.total_damage;          // クリアタイムをだす(実質、スコアと同じ扱い)

			StartCoroutine (cm.InformScenarioClear(info2, (CorrespondenceManager.ScenarioClearInfo_rv res) => { ReceiveResult_InformScenarioClear(res); } ));
		} else {
			StartCoroutine (cm.InformScenarioClear(info, (CorrespondenceManager.ScenarioClearInfo_rv res) => { ReceiveResult_InformScenarioClear(res); } ));
		}
    }

    void AnalyzeResultInfo()
    {
        // mStoryMode alone chooses the report type, the server call and the reply handler.
        if (mStoryMode)
        {
            _AnalyzeResultInfoStory();
        }
        else
        {
            _AnalyzeResultInfoQuest();
        }
    }

	
	public void ReceiveResult_UpdateItem(string situation)
	{
		// Only these two situation strings open a window, and any other value does nothing.
		if (situation == "strengthenWeapon")
		{
			window = ((ConfirmWindow)Instantiate(windowPrefab)).GetComponent<ConfirmWindow>();
			// 現在 - 1
			Item strengthenedWeapon = m_player.general_box[DeckMenu.GetCurrentGeneralSelection()].weapon;
			int hosei = strengthenedWeapon.item_data.hosei;
			// The stored value has already gone up, so the old value is shown as one less: hosei 4
			// displays as 3→4. The [rrggbb]…[-] tags set text colors.
			int rosei = hosei-1;
			
			string text = $"[000000]武器の補正値が\n{rosei}→[-][ff0000]{hosei}[-]\n[000000]へアップしました。[-]";
			string title = "補正値がアップ！";
			window.Init(text, ConfirmWindow.Type.Result, title, true);
		}
		else if (situation == "strengthenArmor")
		{
			window = ((ConfirmWindow)Instantiate(windowPrefab)).GetComponent<ConfirmWindow>();
			// 現在 - 1
			Item strengthenedArmor = m_player.general_box[DeckMenu.GetCurrentGeneralSelection()].armor;
			int hosei = strengthenedArmor.item_data.hosei;
			int rosei = hosei-1;

            string text = $"[000000]防具の補正値が\n{rosei}→[-][ff0000]{hosei}[-]\n[000000]へアップしました。[-]";
            string title = "補正値がアップ！";
            window.Init(text, ConfirmWindow.Type.Result, title, true);
		}
	}

	public static GameManager Find()
	{
		// The GameManager is found through the object named "Main Camera", so that object has to
		// exist and carry this component.
		return GameObject.Find ("Main Camera").GetComponent<GameManager>();
	}


	public IEnumerator ShowScoreAttackResult(CorrespondenceManager.ScenarioClearInfo_rv result)
	{
		NotEditor.Debug.Log("*****  スコアアタックのリザルト表示 *****");
		
		scoreAttackResultManager = Instantiate(scoreAttackResultManagerPrefab);
		AdjustForUI(scoreAttackResultManager.transform, darkScreenLayer);


		// Stamina (hyourou) and its next recovery time come from the server reply, and the raw
		// time is also kept as an ExpireTime.
		m_player.data.hyourou = result.hyourou;
		m_player.data.hyourou_time = result.next_hyourou_time;
		m_player.hyourou_time = (ExpireTime)result.next_hyourou_time;
		
		// Only the best score is kept, so a lower result does not replace it.
		m_player.data.challenge.score = Mathf.Max(m_player.data.challenge.score, result.score);
		NotEditor.Debug.LogWarning($"兵糧: {m_player.data.hyourou}/{m_player.hyourou_max}, {(int)m_player.hyourou_time}秒");

		// The shared scene parameters are cleared before the result is built, so nothing below may
		// read them.
		SceneParameter_IngameToOutgame.sceneParameter_ingameToOutgame = null;

		// 仮にローディング画面が表示されていたら削除する（想定外の怒涛の画面遷移の場合はここに残る）
		Destroy(GameObject.Find("LoadingMask(Clone)"));
		

		ScoreAttackResultManager.ScoreAttackResultInfo info = new ScoreAttackResultManager.ScoreAttackResultInfo ();
		MdQuest mdQuest = MasterData.quest.forQuestId (curQuestId);
		bool is_challenge = mdQuest != null && mdQuest.type == (int)MasterDataTable.quest_shurui.CHALLENGE;
        NotEditor.Debug.LogWarning($"チャレンジモード: {is_challenge}");

		if (is_challenge) {
			MdQuestChallenge challengeq = MasterData.quest_challenge.data.Find (tmp => tmp.id == mdQuest.id);
			if (challengeq.limit_btl_id == 2 || challengeq.limit_btl_id == 3) {		// 時間制限：２，３（３はテーブルに入れてない）
				// A negative stored time means there is no record yet. Otherwise the lower time is
				// kept: a stored 120 and a new 95 give 95.
				if (m_player.data.challenge.time >= 0) {
					m_player.data.challenge.time = Mathf.Min(m_player.data.challenge.time, result.score);
				} else {
					m_player.data.challenge.time = result.score;
				}
				info.clear_time = result.score;
			}
		}

		info.score = result.score;
		info.rank = result.rank;
		info.reward = new List<Item> ();
		if (result.rewards != null) {
			result.rewards.ForEach (rewards => {
				// Currency amounts become Item objects built from fixed ids with item_num set, so
				// the result screen can list them next to owned items.
				if (rewards.add_zeni > 0) {
					Item item = new Item(-1);
					item.item_data.item_num = rewards.add_zeni;
					info.reward.Add(item);
				}
				if (rewards.add_ralmerex > 0) {
					Item item = new Item(601);
					item.item_data.item_num = rewards.add_ralmerex;
					info.reward.Add(item);
				}
				if (rewards.own_item != null) {
					Item item = new Item(rewards.own_item);
					info.reward.Add(item);
				
					// Reward-category artifacts are only logged, and every other owned item is
					// added to item_box.
					if (item.item_category == (int)MasterDataTable.item_category.REWARD && item.sub_category == (int)MasterDataTable.reward_category.ARTIFACT) {
						NotEditor.Debug.Log ("秘宝を追加: " + item);
					} else {
						m_player.item_box.Add (item);
					}
				}
			});
		}
		scoreAttackResultManager.Init (info, tabBg);


		// The coroutine yields one frame after handing the data to the result manager.
		yield return null;
	}
	
	public void ReceiveResult_InformScenarioClear(CorrespondenceManager.ScenarioClearInfo_rv result)
	{
		MdQuest mdQuest = MasterData.quest.forQuestId (result.quest_id);
        NotEditor.Debug.LogWarning("バトルクリア: " + mdQuest);
		// An unknown quest id is logged and nothing is shown.
		if (mdQuest == null) {
			NotEditor.Debug.LogError ("クエストが見つかりません。: " + result.quest_id);
			return;
		}

		// スコアアタック判定
		if (mdQuest.type == (int)MasterDataTable.quest_shurui.CHALLENGE) {
			
			// Challenge quests get the score-attack screen, and all other quests get the normal
			// result screen.
			StartCoroutine( ShowScoreAttackResult(result) );
		}
		else {
            StartCoroutine( CreateResultInfo (result) );
        }
	}
		
	public void ReceiveResult_InformStoryClear(CorrespondenceManager.StoryClearInfo_rv result)
	{
		MdStory mdStory = MasterData.story.forStoryId (result.story_id);
        NotEditor.Debug.LogWarning("バトルクリア: " + mdStory);
		// An unknown story id is logged and no result screen is started.
		if (mdStory == null) {
			NotEditor.Debug.LogError ("クエストが見つかりません。: " + result.story_id);
			return;
		}

		StartCoroutine( CreateResultInfoStory (result));
	}
}

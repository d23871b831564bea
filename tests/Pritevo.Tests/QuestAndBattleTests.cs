using System.Collections.Generic;
using System.Linq;
using GameServerStub;
using Pritevo.MasterDataManager;
using Pritevo.Outgame;
using Pritevo.SceneParameter;
using UnityEngine;
using Xunit;
using EngineScenes = UnityEngine.SceneManagement.SceneManager;

namespace Pritevo.Tests
{
	/// <summary>Jobs 17-21: from the quest choice into the battle scene, the battle, its result, the challenge mode and the war.</summary>
	public class QuestAndBattleTests : OutgameTest
	{
		/// <summary>The character image the start of a quest shows (its label, image base, speech, button and rarity grid, as its Awake reads them).</summary>
		static GameObject CharaImagePrefab()
		{
			GameObject chara = Obj("CharaImage", null);
			chara.SetActive(false);
			Obj("Label", chara.transform, typeof(UILabel));
			Obj("ImageBase", chara.transform);
			Obj("SayingFree", chara.transform, typeof(UILabel));
			Obj("Button", chara.transform);
			Obj("Rarity", chara.transform, typeof(UIGrid));
			chara.AddComponent<CharaImageOutgame>();
			return Prefab(chara);
		}

		[Fact]
		public void Job17_QuestStart_TheQuestOpenToANewPlayerGoesIntoTheBattleWithTheDeckAndHelper()
		{
			Home();
			OutgameRoot();
			CorrespondenceManager.ScenarioStatus status = null;
			Run(gm, gm.GetComponent<CorrespondenceManager>().GetScenarioStatus(res => status = res));
			MdQuest quest = status.quest_enable.Select(q => MasterData.quest.forQuestId(q.quest_id)).Single(q => q.type == (int)Quest.Type.Scenario);
			Assert.Equal(1, quest.id);
			Set(gm, "charaImagePrefab", CharaImagePrefab());
			GameManager.mStoryMode = false;
			GameManager.selectedHelper = new CorrespondenceManager.StFriend { player_id = 99, leader_unit_id = 3 };
			General leader = GameManager.m_player.decks[0].generals[0];
			GameManager.m_player.curDeckIndex = 0;

			gm.StartCoroutine(gm.StartQuest(quest.id, quest.hyourou));
			RunUntil(() => EngineScenes.GetActiveScene().name == "IngameScene");

			SceneParameterArg_OutgameToIngame arg = SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame;
			Assert.Equal(1, arg.quest_id);
			Assert.Equal(quest.stage_id, arg.stage_id);
			Assert.Equal(new[] { leader.unit_data.unit_id, 3 }, arg.character.Select(c => c.character_id));
			Assert.True(arg.character[0].is_leader);
			Assert.Equal(leader.weapon_id, arg.character[0].buki_id);
			Assert.True(arg.character[1].is_helper);
			Assert.Equal(GameManager.m_player.ralmerexPiece, arg.ralmerex_num);
			Assert.NotNull(GameObject.Find("IngameScene"));
		}

		/// <summary>
		/// What the ingame bundle holds that the battle code reads (the unit's shadow, its card button, a Haruna card),
		/// registered as the build would have put it into the bundle; the rest of the bundle is blank art.
		/// </summary>
		static void IngameBundle()
		{
			GameObject kage = Obj("UnitKage", null);
			kage.AddComponent<UnitKageMove>();
			AssetBundle.RegisterAsset("ingame", "UnitKage", kage);

			GameObject button = Obj("UnitButton", null);
			button.SetActive(false);
			UnitButton b = button.AddComponent<UnitButton>();
			b.charaCardNormal = Obj("Card", button.transform, typeof(UISprite)).GetComponent<UISprite>();
			b.charaCardNormal_Unity2DSprite = Obj("Card2D", button.transform, typeof(UI2DSprite)).GetComponent<UI2DSprite>();
			b.charaCardDark = Obj("Dark", button.transform, typeof(UISprite)).GetComponent<UISprite>();
			b.hpBarNow = Obj("HpNow", button.transform, typeof(UISprite_oya)).GetComponent<UISprite_oya>();
			b.hpBarBase = Obj("HpBase", button.transform, typeof(UISprite)).GetComponent<UISprite>();
			b.izaShutsujin = Obj("Iza", button.transform, typeof(UISprite)).GetComponent<UISprite>();
			b.boxCollider = Obj("Collider", button.transform, typeof(BoxCollider)).GetComponent<BoxCollider>();
			b.buttonSprite = Obj("Gauge", button.transform, typeof(UISprite_oya)).GetComponent<UISprite_oya>();
			b.buttonSpriteText = Obj("GaugeText", button.transform, typeof(UISprite)).GetComponent<UISprite>();
			b.buttonSpriteBright = Obj("GaugeBright", button.transform, typeof(UISprite), typeof(BoxCollider)).GetComponent<UISprite>();
			b.slotBright = Obj("SlotBright", button.transform, typeof(UISprite)).GetComponent<UISprite>();
			b.feaverLeft = Obj("FeverLeft", button.transform, typeof(UISprite)).GetComponent<UISprite>();
			b.feaverRight = Obj("FeverRight", button.transform, typeof(UISprite)).GetComponent<UISprite>();
			b.isLeaderMark = Obj("Leader", button.transform, typeof(UISprite)).GetComponent<UISprite>();
			b.gaugeParalyzed = Obj("Paralyzed", button.transform, typeof(UISprite)).GetComponent<UISprite>();
			AssetBundle.RegisterAsset("ingame", "UnitButton", button);

			GameObject card = Obj("Ralmerex", null, typeof(Pritevo.Ingame.RalmerexOne));
			Obj("Face", card.transform, typeof(UISprite)).GetComponent<UISprite>().spriteName = "ralmerex_001";
			AssetBundle.RegisterAsset("ingame", "Ralmerex", card);
		}

		/// <summary>The battle scene's objects that IngameScene, UnitManager and the units look up, as the scene file holds them.</summary>
		static Pritevo.Ingame.IngameScene BattleScene()
		{
			foreach (string name in new[] { "PauseMenu", "ContinueMenu", "TsuushinErrorMenu", "MenuRoot", "SliderOfs", "GageOfsY", "UnitButtonRoot",
				"View_SS5", "Tutorial", "MenuButton", "ChainAbleTime", "ChainPlateOfs", "BossTelopSkipOfs", "FlashRalmerexRoot", "GotoIngame",
				"RalmerexRoot", "ShakeControl", "Ryuusei", "View_Cutin", "DamageNumRoot", "StatusIconRoot", "ScreenEffectRoot" })
				Obj(name, null);
			Obj("ContinueRemainTimes", null, typeof(UILabel));
			Obj("GameSpeed", null, typeof(UISlider)).GetComponent<UISlider>().value = 1f;
			foreach (string name in new[] { "Gage_Blue", "Gage_Red", "Gage_Base_Red" })
				Obj(name, null, typeof(UISprite));
			GameObject bg = Obj("StageBG", null, typeof(Pritevo.Ingame.StageBG));
			bg.GetComponent<Pritevo.Ingame.StageBG>().bgScale = 1f;
			bg.GetComponent<Pritevo.Ingame.StageBG>().bgConfigList = string.Empty;
			foreach (string name in new[] { "bg0", "bg1", "bg2" })
				Obj(name, bg.transform, typeof(SpriteRenderer));
			Obj("PrefabManager", null, typeof(PrefabManager));
			Obj("UnitRoot", null, typeof(Pritevo.Ingame.UnitManager));
			GameObject root = GameObject.Find("IngameScene");
			root.GetComponent<Pritevo.Ingame.ChainNum>().prefab = Prefab(Obj("ChainNumber", null));
			Pritevo.Ingame.IngameScene battle = root.GetComponent<Pritevo.Ingame.IngameScene>();
			battle.isDisableRespawn = false;
			battle.hayaokuriSpr = Obj("Hayaokuri", null, typeof(UISprite)).GetComponent<UISprite>();
			battle.flashButton = Obj("FlashButton", null);
			battle.flashRalmerex = Obj("FlashRalmerex", null);
			battle.bossTelopSkip = Obj("BossTelopSkip", null);
			return battle;
		}

		/// <summary>A registered player with the bundles downloaded, in the battle of the quest (1 unless given) with a level-20 general.</summary>
		static Pritevo.Ingame.IngameScene StartBattle(out GetPlayerID pid, int quest = 1)
		{
			pid = StartPlayer();
			RunUntil(() => AssetBundleManager.Instance.isReady);
			Run(AssetBundleManager.Instance, AssetBundleManager.Instance.downloadAssetBundlesForCache(), 60f);
			IngameBundle();
			SceneParameterArg_OutgameToIngame outArg = new SceneParameterArg_OutgameToIngame { quest_id = quest, stage_id = 1 };
			outArg.character.Add(new SceneParameterArg_OutgameToIngame_Character { character_id = 1, level = 20, power_attack_lv = 1, deathblow_lv = 1, is_leader = true });
			SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame = outArg;
			EngineScenes.LoadScene("IngameScene");
			return BattleScene();
		}

		[Fact]
		public void Job18_Battle_UnitsOfBothSidesFightToTheEndThatDecidesTheResult()
		{
			List<string> log = TestsA.CaptureLog();
			GameManager.curQuestId = 1;
			Pritevo.Ingame.IngameScene battle = StartBattle(out GetPlayerID pid);

			Assert.True(EngineLoop.RunUntil(() => battle.isClear, 240f), "the fight did not end");
			Assert.True(battle.isWin);
			Assert.Equal(2, Pritevo.Ingame.UnitManager.Instance.killCou);
			Assert.True(battle.totalDamage > 0);
			Assert.Contains(log, l => l.Contains("■■武将配置■■"));
			Assert.Contains(log, l => l.Contains("□□武将配置□□"));

			RunUntil(() => EngineScenes.GetActiveScene().name == "OutgameScene", 30f);
			SceneParameterArg_IngameToOutgame result = SceneParameter_IngameToOutgame.sceneParameter_ingameToOutgame;
			Assert.True(result.is_clear);
			Assert.Equal(battle.totalDamage, result.scorePoint);

			// the home takes the result up at its login, as after Job 19's battle
			Server.GetPlayer(pid.id).agree_contract = 1;
			FileController.Save<bool>(GameManager.SD_TUTORIAL_COMPLETE, true);
			Camera();
			ResultScreen();
			int sent = ServerCalls("/quest/set_quest_clear");
			RunPrivate(gm, "GetPlayerId", pid.uuid);
			RunUntil(() => ServerCalls("/quest/set_quest_clear") == sent + 1);
			Assert.Equal(MasterData.quest.forQuestId(1).exp, Server.GetPlayer(pid.id).exp);
		}

		// The tutorial's battle (quest 602) fights with its test team and keeps quest 602, which its result reports home.
		[Fact]
		public void Job11_TutorialBattle_KeepsItsQuestWithTheTestTeam()
		{
			Pritevo.Ingame.IngameScene battle = StartBattle(out _, 602);
			Assert.True(EngineLoop.RunUntil(() => Get<bool>(battle, "isInit")));
			SceneParameterArg_OutgameToIngame arg = SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame;
			Assert.Equal(602, arg.quest_id);
			Assert.Equal(new[] { 1, 2, 3 }, arg.character.Select(c => c.character_id));
		}

		[Fact]
		public void Battle_AFenceStopsTheUnitsThatTouchItUntilItIsBroken()
		{
			Pritevo.Ingame.IngameScene battle = StartBattle(out _);
			Assert.True(EngineLoop.RunUntil(() => Get<bool>(battle, "isInit")));
			Pritevo.Ingame.UnitManager units = Pritevo.Ingame.UnitManager.Instance;
			UnitOne fence = null;
			int fenceId = battle.putTrapUnit(6, battle.scrollPos);
			Assert.True(EngineLoop.RunUntil(() => (fence = units.searchByUnitID(fenceId)) != null));

			// the enemies come up to the fence's far edge and wait there; the own general breaks it, then the fight goes on
			float nearestEnemy = float.MaxValue;
			Assert.True(EngineLoop.RunUntil(() =>
			{
				foreach (UnitOne u in units.EnumBySide(false))
					if (u != fence) nearestEnemy = Mathf.Min(nearestEnemy, u.posx);
				return fence.isDead;
			}, 120f), "the fence was not broken");
			Assert.True(nearestEnemy >= fence.posx + 3f - 0.01f, "an enemy passed the fence: " + nearestEnemy);
			Assert.True(nearestEnemy < fence.posx + 3.5f, "no enemy came up to the fence");
			Assert.True(EngineLoop.RunUntil(() => battle.isClear, 120f));
			Assert.True(battle.isWin);
		}

		[Fact]
		public void Battle_EveryOwnSpecialMovesTheHarunaQueueOn()
		{
			Pritevo.Ingame.IngameScene battle = StartBattle(out _);
			UnitButton button = null;
			Assert.True(EngineLoop.RunUntil(() => (button = Object.FindObjectOfType<UnitButton>()) != null && button.unitOne != null
				&& battle.ralmerexMove.ralmerexInSlot != null && !battle.ralmerexMove.isReload, 60f));
			Pritevo.Ingame.RalmerexOne front = battle.ralmerexMove.ralmerexInSlot;
			Assert.NotEqual(button.unitPutInfo.character_id, front.character_id);

			button.unitOne.powChargeLvl = 1f;
			button.onClickButton();
			Assert.True(EngineLoop.RunUntil(() => battle.powerAttackCou == 1, 30f));
			Assert.True(EngineLoop.RunUntil(() => front.stat >= Pritevo.Ingame.RalmerexOne.Stat.Jump, 10f), "the queue did not move on");
			Assert.False(button.unitOne.isGacchiRalmerex);
		}

		[Fact]
		public void Battle_ContinueTakesAPieceOnTheServerAndOneFromTheBattle()
		{
			int id = StartPlayer().id;
			SceneParameterArg_OutgameToIngame outArg = new SceneParameterArg_OutgameToIngame { quest_id = 1, stage_id = 1, ralmerex_num = 3 };
			outArg.character.Add(new SceneParameterArg_OutgameToIngame_Character { character_id = 1, level = 1, is_leader = true });
			SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame = outArg;
			EngineScenes.LoadScene("IngameScene");
			Pritevo.Ingame.IngameScene battle = BattleScene();
			RunUntil(() => Get<bool>(battle, "isInit"), 60f);

			Assert.True(battle.continueMenu());
			RunUntil(() => GameObject.Find("ContinueMenu") != null);
			Assert.Equal("10", GameObject.Find("ContinueRemainTimes").GetComponent<UILabel>().text);
			battle.continueMenuYes();
			RunUntil(() => Server.GetPlayer(id).Pieces == 9);
			RunUntil(() => outArg.ralmerex_num == 2);
		}

		/// <summary>
		/// What the battle scene leaves for the home (a won quest 1 with one silver box, saved as IngameScene.gotoOutgame
		/// saves it) and the objects the result reads before its ResultManager (the result background, the exp gauge).
		/// </summary>
		static void WonQuestOne()
		{
			GameManager.mStoryMode = false;
			GameManager.curQuestId = 1;
			GameManager.selectedHelper = null;
			SceneParameterArg_OutgameToIngame outArg = new SceneParameterArg_OutgameToIngame { quest_id = 1, stage_id = 1 };
			outArg.character.Add(new SceneParameterArg_OutgameToIngame_Character { character_id = 1, is_leader = true });
			SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame = outArg;
			SceneParameterArg_IngameToOutgame result = new SceneParameterArg_IngameToOutgame { is_clear = true, quest_id = 1, stage_id = 1, scorePoint = 1200 };
			result.item_takarabako_id.Add(802);
			result.item_senrihin_id.Add(1);
			SceneParameter_IngameToOutgame.sceneParameter_ingameToOutgame = result;
			SceneParameter_SaveLoadArg.isReqSaveArg = true;
			ResultScreen();
		}

		/// <summary>The objects the result reads before its ResultManager (the result background, the exp gauge).</summary>
		static void ResultScreen()
		{
			Obj("BGImageResult", null, typeof(SpriteRenderer));
			GameObject gauge = Obj("ExpGauge", null);
			gauge.SetActive(false);
			Obj("Fill", gauge.transform, typeof(UISprite));
			Obj("Percent", gauge.transform, typeof(UILabel));
			Obj("Level", gauge.transform, typeof(UILabel));
			gauge.AddComponent<ExpGauge>();
			gauge.SetActive(true);
		}

		[Fact]
		public void Job19_BattleResult_IsSentAndTheRewardsReachThePlayer()
		{
			int id = Home(beforeLogin: WonQuestOne);
			Player server = Server.GetPlayer(id);

			RunUntil(() => GameManager.m_player.treasure_box.Count == 1);
			Assert.Equal(MasterData.quest.forQuestId(1).exp, server.exp);
			Assert.Equal(server.exp, GameManager.m_player.data.exp);
			Assert.Equal(802, GameManager.m_player.treasure_box[0].treasureBoxGrade);
			Assert.True(server.unit_data.Single(u => u.unit_id == 1).exp > 0);
			Assert.Null(SceneParameter_IngameToOutgame.sceneParameter_ingameToOutgame);
			Assert.False(string.IsNullOrEmpty(FileController.Load<string>(GameManager.SD_SCENEPARAMETER_SERERRESPONCE_SEQ_QUEST_CLEAR)));
			Assert.Equal(GameManager.m_player.lv.ToString(), GameObject.Find("ExpGauge").transform.GetChild(2).GetComponent<UILabel>().text);
		}

		[Fact]
		public void Job19_ResultGauge_ShowsHowManyLevelsWereGained()
		{
			Home();
			ResultScreen();
			ExpGauge gauge = GameObject.Find("ExpGauge").GetComponent<ExpGauge>();
			GameObject rankUp = Obj("RankUp", null);
			Obj("RankUpCount", rankUp.transform, typeof(UILabel));
			Obj("Image", rankUp.transform, typeof(UISprite));
			Set(gauge, "rankUpImagePrefab", Prefab(rankUp));
			// as the result screen has it: the exp gained took the player from 0 to level 3 of the level table
			GameManager.m_player.data.exp = 700;
			gauge.wait = true;
			gauge.UpdateGaugeWithDuration(700, 0);
			RunUntil(() => !gauge.wait);
			UILabel count = GameObject.Find("RankUp(Clone)").transform.Find("RankUpCount").GetComponent<UILabel>();
			Assert.True(count.enabled);
			Assert.Equal("2", count.text);
		}

		[Fact]
		public void Job19_CrashRecovery_ReplaysTheSavedReplyWithoutSendingTheResultAgain()
		{
			int id = Home(beforeLogin: WonQuestOne);
			RunUntil(() => GameManager.m_player.treasure_box.Count == 1);
			long exp = Server.GetPlayer(id).exp;
			int sent = ServerCalls("/quest/set_quest_clear");

			// the app dies before the result screen: the next start reads what was saved (as SceneParameter_IngameToOutgame does first)
			GameManager.curQuestId = 0;
			SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame = null;
			SceneParameter_IngameToOutgame.sceneParameter_ingameToOutgame = (SceneParameterArg_IngameToOutgame)typeof(SceneParameter_SaveLoadArg)
				.GetMethod("load", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).Invoke(null, null);
			Assert.True(SceneParameter_IngameToOutgame.sceneParameter_ingameToOutgame.is_fukki_now);
			GameManager.m_player = new PlayerOutgame();
			RunPrivate(gm, "GetPlayerId", GetPlayerID.Instance.uuid);

			RunUntil(() => GameManager.m_player.treasure_box.Count == 1);
			Assert.Equal(1, GameManager.curQuestId);
			Assert.Equal(sent, ServerCalls("/quest/set_quest_clear"));
			Assert.Equal(exp, Server.GetPlayer(id).exp);
			Assert.Equal(exp, GameManager.m_player.data.exp);
		}

		[Fact]
		public void Job20_ChallengeMode_RanksTheScoreAndStartsTheChallengeBattleWithTheLimitGear()
		{
			int id = Home(arrange: p => p.challenge.score = 5000);
			OutgameRoot();
			GameObject menuObj = Obj("OtherMenu", null);
			menuObj.SetActive(false);
			OtherMenu menu = menuObj.AddComponent<OtherMenu>();
			Set(menu, "window", WindowPrefab());
			menu.m_quest = MasterData.quest.forQuestId(GameManager.m_player.data.challenge.id);
			menuObj.SetActive(true);
			Set(gm, "otherMenu", menu);
			EngineLoop.Step();

			OtherMenu.ranking.Clear();
			menu.StartCoroutine("GetChallengeRanking");
			RunUntil(() => OtherMenu.ranking.Any(r => r.id == id && r.score == 5000));

			menu.AskForStartChallengeMode();
			RunUntil(() => ConfirmWindow.current != null);
			ConfirmWindow.current.Accept();
			RunUntil(() => EngineScenes.GetActiveScene().name == "IngameScene");
			SceneParameterArg_OutgameToIngame arg = SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame;
			Assert.Equal(401, arg.quest_id);
			Assert.True(arg.is_challenge);
			Assert.All(arg.character, c => Assert.Equal((MasterData.character[c.character_id].seigen_buki_id, MasterData.character[c.character_id].seigen_bougu_id), (c.buki_id, c.bougu_id)));
			Assert.Contains(arg.character, c => c.buki_id != 0);
			Assert.DoesNotContain(arg.character, c => c.is_helper);
		}

		[Fact]
		public void WarStart_GoesIntoTheBattleSceneWithTheDeck()
		{
			Home();
			OutgameRoot();
			GameManager.mStoryMode = false;
			GameManager.selectedHelper = new CorrespondenceManager.StFriend { player_id = 99, leader_unit_id = 3 };

			gm.StartCoroutine(gm.GotoIngameWar());
			RunUntil(() => EngineScenes.GetActiveScene().name == "IngameScene");
			SceneParameterArg_OutgameToIngame arg = SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame;
			Assert.Equal(0, arg.quest_id);
			Assert.Equal(GameManager.m_player.decks[0].generalCount + 1, arg.character.Count);
		}

		[Fact]
		public void Job21_WarTickets_RefillForAPieceAndShowOnTheWarHome()
		{
			int id = Home(arrange: p => p.kassen_ticket = 1);
			GameObject home = Obj("WarHomeWindow(Clone)", null);
			home.SetActive(false);
			GameObject panel = Obj("Panel", home.transform);
			Obj("Title", panel.transform);
			GameObject slots = Obj("Tickets", panel.transform);
			UISprite[] tickets = Enumerable.Range(0, 3).Select(i => Obj("Ticket" + i, slots.transform, typeof(UISprite)).GetComponent<UISprite>()).ToArray();
			UILabel point = Obj("Point", panel.transform, typeof(UILabel)).GetComponent<UILabel>();
			UIButton charge = Obj("ChargeWarTicket", panel.transform, typeof(UIButton)).GetComponent<UIButton>();
			home.AddComponent<WarHomeWindow>();
			home.SetActive(true);
			EngineLoop.RunFrames(2);
			Assert.Equal(new[] { 1f, 0.25f, 0.25f }, tickets.Select(t => t.alpha));
			Assert.Equal("0", point.text);
			Assert.True(charge.isEnabled);

			Run(gm, gm.ChargeWarTicket(1));
			EngineLoop.RunFrames(2);
			Assert.Equal(3, Server.GetPlayer(id).kassen_ticket);
			Assert.Equal(9, Server.GetPlayer(id).Pieces);
			Assert.Equal(9, GameManager.m_player.ralmerexPiece);
			Assert.All(tickets, t => Assert.Equal(1f, t.alpha));
			Assert.False(charge.isEnabled);
		}
	}
}

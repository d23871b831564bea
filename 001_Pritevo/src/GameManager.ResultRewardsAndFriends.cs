/*
 * Turns a quest-clear server response and the in-game results into player-state updates and a
 * ResultManager.ResultInfo for ShowResult, sends and answers friend requests, sends communication
 * errors back to the title scene, and packs the deck into the parameters for the next battle.
 * CreateResultInfoStory and CreateResultInfo run the same sequence for story and normal quests:
 * apply stamina, currency and experience from the response, give experience to the deployed
 * generals and push it with cm.UpdateGeneral, build the treasure and hihou lists, then attach
 * mission rewards through AddMissionReward. Both read the static in-game-to-outgame parameter
 * without a null check and then set it to null. Friend and error paths open their message dialogs
 * through the shared window and windowPrefab fields. GotoError stores its code and message in
 * m_error_no and m_error_msg, which DisplayErrorInfo later reads back as defaults.
 */
using UnityEngine;
using System.Collections.Generic;
using Pritevo.Common;
using System;
using Pritevo.Utility;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections;
using System.Diagnostics;
using System.Text;
using Pritevo.MasterDataManager;

public partial class GameManager : MonoBehaviour
{
    /// <summary>
    /// Story-quest version of the result coroutine; it yields once, while cm.UpdateGeneral runs,
    /// and ends by calling ShowResult with the assembled info.
    /// </summary>
    IEnumerator CreateResultInfoStory( CorrespondenceManager.StoryClearInfo_rv res )
    {
        // A null response only logs a warning and ends the coroutine, so no player data is changed
        // and no result screen is shown.
        if( res == null ) {
            NotEditor.Debug.LogWarning( "クエストクリア情報が取得できません。" );
            yield break;
        }

        //ストーリ
        {
            if( res != null )
            {
                // Error 961 zeroes stamina and leaves hyourou_time and hyourou_max untouched; any
                // other value takes stamina and the next recovery time from the response.
                if( res.err_no == 961 ) {
                    NotEditor.Debug.LogWarning( res.err_msg + "兵糧不足エラー。仮措置として兵糧を0にします。" );
                    m_player.data.hyourou = 0;
                } else {
                    m_player.data.hyourou = res.hyourou;
                    m_player.data.hyourou_time = res.next_hyourou_time;
                    m_player.hyourou_time = res.next_hyourou_time;
                    // The server value can exceed the stored maximum; in that case the maximum is
                    // raised to match, e.g. hyourou 120 over max 100 makes max 120.
                    if( m_player.data.hyourou_max < m_player.data.hyourou ) {
                        m_player.data.hyourou_max = m_player.data.hyourou;
                    }
                }
                NotEditor.Debug.LogWarningFormat( "兵糧: {0}/{1}, {2}秒", m_player.data.hyourou, m_player.hyourou_max, (int)m_player.hyourou_time );
            }

            //ストーリーはリザルト表示前に『ストーリーのデータ送信』が完了することが大前提
            Pritevo.SceneParameter.SceneParameterArg_IngameToOutgame param_itoo = Pritevo.SceneParameter.SceneParameter_IngameToOutgame.sceneParameter_ingameToOutgame;
            Pritevo.SceneParameter.SceneParameterArg_OutgameToIngame param_otoi = Pritevo.SceneParameter.SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame;
            // After this line the shared ingame-to-outgame parameter is null, so only this call
            // sees the battle results held in param_itoo.
            Pritevo.SceneParameter.SceneParameter_IngameToOutgame.sceneParameter_ingameToOutgame = null;

            //ランクアップした時は兵糧を最大値に補正する
            if( param_itoo.is_rankup ) {
                // On rank-up, stamina is set to the maximum, overriding the server value applied
                // above.
                m_player.data.hyourou = m_player.data.hyourou_max;
            }

            bool isWin = param_itoo.is_clear;

            //CreateResultInfoで使う
            MdQuest quest = MasterData.story.forStoryId( curQuestId );

            // First clear means cleared in this run and not cleared before according to the
            // server; a quest the server already marks as cleared gives false even on a win.
            bool isFirstClear = param_itoo.is_clear && !res.isQuestCleared;

            int ralmerexPiece = res.add_ralmerex;
            m_player.data.ralmerex_free = res.ralmerex_free;

            int zeni_add = res.add_zeni;
            int zeni_total = res.zeni;
            // The stored zeni is the total minus this run's gain, e.g. total 1500 and add 200
            // store 1300, while zeni_add and zeni_total go to the result info separately.
            m_player.data.zeni = zeni_total - zeni_add;

            // kouseki holds this run's points from the battle, while the stored kouseki_point is
            // overwritten with the server's total.
            int kouseki = param_itoo.kousekiPoint;
            m_player.data.kouseki_point = res.kouseki_point;
            NotEditor.Debug.LogFormat( "功績ポイント: {1}({0}) => {2}", param_itoo.scorePoint, param_itoo.kousekiPoint, m_player.data.kouseki_point );

            //今回のプレイでミッションを達成したかどうかはリザルトで入手した物で表示するので武将入手よりも先に反映しておく
            bool isMissionComplete1 = param_itoo.is_mission_complete1 && !res.isMission1Cleared;
            // Each mission counts as newly completed only when achieved in this run and not
            // already cleared on the server.
            bool isMissionComplete2 = param_itoo.is_mission_complete2 && !res.isMission2Cleared;
            bool isMissionComplete3 = param_itoo.is_mission_complete3 && !res.isMission3Cleared;
            NotEditor.Debug.LogFormat( "クリア済み:{0}/{4}, ミッション1:{1}/{5}, ミッション2:{2}/{6}, ミッション3:{3}/{7}",
                                      param_itoo.is_clear, param_itoo.is_mission_complete1, param_itoo.is_mission_complete2, param_itoo.is_mission_complete3,
                                      res.isQuestCleared, res.isMission1Cleared, res.isMission2Cleared, res.isMission3Cleared );

            //ゲージアニメ無し
            var gauge = GameObject.Find( "ExpGauge" ).GetComponent<ExpGauge>();
            // The gauge is forced to its current value and flagged to wait before experience
            // changes below.
            gauge.UpdateGaugeByForce();
            gauge.wait = true;

            //経験値の増分
            //UpdateGeneralする前のプレイヤーのレベルを保存
            int levelBefore = m_player.lv;
            // These values are read before data.exp is assigned, so the differences computed after
            // it show how much the rank, stamina cap and deck cost cap rose.
            long expBefore = m_player.data.exp;
            int staminaBefore = m_player.hyourou_max;
            int costBefore = m_player.deckCost_max;

            long exp = res.add_exp;
            m_player.data.exp = res.exp;

            // Each count is zero unless the member changes when data.exp is assigned; exp holds
            // only this run's gain from add_exp.
            int levelUpCnt = m_player.lv - levelBefore;
            int staminaUpCnt = m_player.hyourou_max - staminaBefore;
            int costUpCnt = m_player.deckCost_max - costBefore;

            //CreateResultInfoで使う
            List<General> generals = m_player.decks[m_player.curDeckIndex].generals;

            // A win takes half of exp_busho and a loss an eighth, e.g. exp_busho 1000 gives
            // exp_base 500 on a win and 125 on a loss.
            int exp_base = (isWin) ? quest.exp_busho / 2 : quest.exp_busho / 8;
            // Half of exp_base is split evenly over the deck's generalCount with integer division,
            // and the other half becomes exp_mvp; with exp_base 500 and 5 generals, unit_exp is 50
            // and exp_mvp 250.
            int unit_exp = (exp_base / 2) / m_player.decks[m_player.curDeckIndex].generalCount;
            int exp_mvp = exp_base / 2;
            NotEditor.Debug.LogWarningFormat( "クエスト経験値:{0}, 勝利したか？:{1}, 基準経験値:{2}, 出撃武将数:{3}, 1武将あたりの経験値:{4}", quest.exp_busho, isWin, exp_base, m_player.decks[m_player.curDeckIndex].generalCount, unit_exp );

            //力をつけた武将達の経験値
            foreach( var g in generals ) {
                // Only generals whose unit_id appears among the characters sent into the battle
                // get experience; the inner loop stops at the first match, so a repeated character
                // id counts once.
                foreach( var c in param_otoi.character ) {
                    if( c.character_id == g.unit_data.unit_id ) {
                        NotEditor.Debug.LogWarningFormat( "経験値倍率: {0}倍, {1}", g.expBairitsu, g );
                        // A fresh TmpParam records the level and experience before the gain, which
                        // the result screen can compare against.
                        g.tmp = new General.TmpParam();
                        g.tmp.lvPrev = g.lv;
                        g.tmp.expPrev = g.unit_data.exp;
                        // The multiplier is applied and rounded up, e.g. unit_exp 50 at 1.5 gives
                        // 75 and exp_mvp 250 gives 375.
                        g.tmp.exp = Mathf.CeilToInt( unit_exp * g.expBairitsu );
                        g.tmp.exp_mvp = Mathf.CeilToInt( exp_mvp * g.expBairitsu );
                        // Only tmp.exp is added to the unit's experience here; exp_mvp is kept in
                        // tmp and not added.
                        g.unit_data.exp += g.tmp.exp;
                        break;
                    }
                }
            }

            //武将経験値をサーバーに送信して保存
            var data = new CorrespondenceManager.StUnitData();
            data.id = m_player.data.id;
            // Every non-empty general in the deck is sent, including ones that gained nothing in
            // the loop above.
            foreach( var g in generals ) {
                if( !g.isEmpty ) {
                    data.unit_data.Add( g.unit_data );
                }
            }

            // The coroutine waits for the server call to finish before the treasures and result
            // info are built.
            yield return StartCoroutine( cm.UpdateGeneral( data, obj => { ReceiveResult_UpdateGeneral( obj, string.Empty ); } ) );

            //戦利品/秘宝
            //CreateResultInfoで使う
            m_player.treasure_box.Clear();
            // On a loss the treasure list stays empty because it was cleared just above.
            if( isWin ) {
                NotEditor.Debug.Log( "戦利品（宝箱）: " + param_itoo.item_senrihin_id.Count );
                for( int i = 0; i < param_itoo.item_senrihin_id.Count; ++i ) {
                    // Each dropped item is created as an unopened, unknown item from its id.
                    var item = new Item( new CorrespondenceManager.StItem( 0 ) { item_id = param_itoo.item_senrihin_id[i], is_unknown = "1" } );

                    // 801 is the default grade; a grade from item_takarabako_id at the same index
                    // replaces it only when it lies from 801 to 804 inclusive.
                    int treasureBoxGrade = 801;
                    // 戦利品の宝箱でランクの指定があれば適用するようにした
                    if( param_itoo.item_takarabako_id.Count > i ) {
                        int takaraGrade = param_itoo.item_takarabako_id[i];
                        if( takaraGrade >= 801 && takaraGrade <= 804 ) {
                            treasureBoxGrade = takaraGrade;
                        }
                    }
                    item.treasureBoxGrade = treasureBoxGrade;
                    item.treasureBoxOpened = false;
                    m_player.treasure_box.Add( item );
                }
                // Swapping whenever a later box has a higher grade sorts the list by grade,
                // highest first, e.g. grades 801, 803, 802 end up 803, 802, 801.
                for( int i = 0; i < m_player.treasure_box.Count; ++i ) {
                    for( int j = i + 1; j < m_player.treasure_box.Count; ++j ) {
                        if( m_player.treasure_box[i].treasureBoxGrade < m_player.treasure_box[j].treasureBoxGrade ) {
                            var tmp = m_player.treasure_box[i];
                            m_player.treasure_box[i] = m_player.treasure_box[j];
                            m_player.treasure_box[j] = tmp;
                        }
                    }
                }
            }

            //CreateResultInfoで使う
            CorrespondenceManager.StFriend helper = null;
            // A helper is offered as a future friend only when one was selected and helperIsFriend
            // is false; otherwise futureFriend stays null.
            if( selectedHelper != null ) {
                NotEditor.Debug.Log( "helper id : " + selectedHelper.player_id );
                if( helperIsFriend == false ) {
                    helper = selectedHelper;
                }
            }

            List<Item> hihou = new List<Item>();
            // A hihou id of 0 means the quest has none and no roll is made.
            if( quest.hihou_item_id != 0 ) {
                var rnd = random3();
                NotEditor.Debug.LogWarningFormat( "秘宝: {0}, {1}, {2}", quest.hihou_item_id, quest.hihou_ratio, rnd );
                // The item drops when hihou_ratio plus the averaged roll reaches 100, e.g. a ratio
                // of 30 needs a roll of at least 70.
                if( quest.hihou_ratio + rnd >= 100.0f ) {
                    hihou.Add( new Item( quest.hihou_item_id ) );
                }
            }

            ResultManager.ResultInfo info = new ResultManager.ResultInfo();
            info.generals = generals;
            // The info shares the generals list and the player's treasure_box list object rather
            // than copies of them.
            info.treasures = m_player.treasure_box;
            info.hihou = hihou;
            info.playerExp = exp;
            info.playerExpBefore = expBefore;
            info.playerRankUpCount = levelUpCnt;
            info.playerStaminaUpCount = staminaUpCnt;
            info.playerDeckCostUpCount = costUpCnt;
            info.ralmerexPiece = ralmerexPiece;
            info.zeni_add = zeni_add;
            info.zeni_total = zeni_total;
            info.kouseki = kouseki;
            info.futureFriend = helper;
            info.isFirstClear = isFirstClear;
            info.isWin = isWin;
            info.isMissionComplete1 = isMissionComplete1;
            info.isMissionComplete2 = isMissionComplete2;
            info.isMissionComplete3 = isMissionComplete3;
            info.mission1 = quest.mdMission1;
            info.mission2 = quest.mdMission2;
            info.mission3 = quest.mdMission3;
            info.is_quit = param_itoo.is_quit;
            info.add_toubatsu_point = res.add_toubatsu_point;
            info.toubatsu_point = res.toubatsu_point;
            info.bonus_point = res.bonus_point;
            info.own_quest = quest;

            // A mission reward is applied only when both the response and the quest master data
            // define that mission.
            if( res.mission1 != null && info.mission1 != null ) {
                AddMissionReward( info, info.mission1, res.mission1 );
            }
            if( res.mission2 != null && info.mission2 != null ) {
                AddMissionReward( info, info.mission2, res.mission2 );
            }
            if( res.mission3 != null && info.mission3 != null ) {
                AddMissionReward( info, info.mission3, res.mission3 );
            }

            //リザルト情報表示
            ShowResult( info );
        }
    }//アウトゲームでのリザルト処理

    //データを受け取り、通常攻略クエストが一番正しい形に近いと思われるので
    //コイツを参考に、ストーリー/アリーナもリザルト情報を作る。
    IEnumerator CreateResultInfo( CorrespondenceManager.ScenarioClearInfo_rv res )
    {
        // Normal-quest version of the same sequence; it reads the quest table instead of the story
        // table and filters mission rewards differently at the end.
        if( res == null ) {
            NotEditor.Debug.LogWarning( "クエストクリア情報が取得できません。" );
            yield break;
        }

        //通常攻略
        {
            if( res != null )
            {
                if( res.err_no == 961 ) {
                    NotEditor.Debug.LogWarning( res.err_msg + "兵糧不足エラー。仮措置として兵糧を0にします。" );
                    m_player.data.hyourou = 0;
                } else {
                    m_player.data.hyourou = res.hyourou;
                    m_player.data.hyourou_time = res.next_hyourou_time;
                    m_player.hyourou_time = res.next_hyourou_time;
                    if( m_player.data.hyourou_max < m_player.data.hyourou ) {
                        m_player.data.hyourou_max = m_player.data.hyourou;
                    }
                }
                NotEditor.Debug.LogWarningFormat( "兵糧: {0}/{1}, {2}秒", m_player.data.hyourou, m_player.hyourou_max, (int)m_player.hyourou_time );
            }

            Pritevo.SceneParameter.SceneParameterArg_IngameToOutgame param_itoo = Pritevo.SceneParameter.SceneParameter_IngameToOutgame.sceneParameter_ingameToOutgame;
            Pritevo.SceneParameter.SceneParameterArg_OutgameToIngame param_otoi = Pritevo.SceneParameter.SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame;
            // As in the story version, the shared ingame-to-outgame parameter is consumed here and
            // left null.
            Pritevo.SceneParameter.SceneParameter_IngameToOutgame.sceneParameter_ingameToOutgame = null;

            if( param_itoo.is_rankup ) {
                m_player.data.hyourou = m_player.data.hyourou_max;
            }

            bool isWin = param_itoo.is_clear;

            //CreateResultInfoで使う
            MdQuest quest = MasterData.quest.forQuestId( curQuestId );

            bool isFirstClear = param_itoo.is_clear && !res.isQuestCleared;

            int ralmerexPiece = res.add_ralmerex;
            m_player.data.ralmerex_free = res.ralmerex_free;

            int zeni_add = res.add_zeni;
            int zeni_total = res.zeni;
            // The stored zeni again excludes this run's gain so the result screen can show total
            // and increase separately.
            m_player.data.zeni = zeni_total - zeni_add;

            int kouseki = param_itoo.kousekiPoint;
            m_player.data.kouseki_point = res.kouseki_point;
            NotEditor.Debug.LogFormat( "功績ポイント: {1}({0}) => {2}", param_itoo.scorePoint, param_itoo.kousekiPoint, m_player.data.kouseki_point );

            //今回のプレイでミッションを達成したかどうかはリザルトで入手した物で表示するので武将入手よりも先に反映しておく
            bool isMissionComplete1 = param_itoo.is_mission_complete1 && !res.isMission1Cleared;
            bool isMissionComplete2 = param_itoo.is_mission_complete2 && !res.isMission2Cleared;
            bool isMissionComplete3 = param_itoo.is_mission_complete3 && !res.isMission3Cleared;
            NotEditor.Debug.LogFormat( "クリア済み:{0}/{4}, ミッション1:{1}/{5}, ミッション2:{2}/{6}, ミッション3:{3}/{7}",
                                      param_itoo.is_clear, param_itoo.is_mission_complete1, param_itoo.is_mission_complete2, param_itoo.is_mission_complete3,
                                      res.isQuestCleared, res.isMission1Cleared, res.isMission2Cleared, res.isMission3Cleared );

            //ゲージアニメ無し
            var gauge = GameObject.Find( "ExpGauge" ).GetComponent<ExpGauge>();
            gauge.UpdateGaugeByForce();
            gauge.wait = true;

            //経験値の増分
            //UpdateGeneralする前のプレイヤーのレベルを保存
            int levelBefore = m_player.lv;
            long expBefore = m_player.data.exp;
            int staminaBefore = m_player.hyourou_max;
            int costBefore = m_player.deckCost_max;

            long exp = res.add_exp;
            m_player.data.exp = res.exp;

            int levelUpCnt = m_player.lv - levelBefore;
            int staminaUpCnt = m_player.hyourou_max - staminaBefore;
            int costUpCnt = m_player.deckCost_max - costBefore;

            //CreateResultInfoで使う
            List<General> generals = m_player.decks[m_player.curDeckIndex].generals;

            int exp_base = (isWin) ? quest.exp_busho / 2 : quest.exp_busho / 8;
            // Same split as the story version: half of exp_base spread over the deck, the other
            // half kept as exp_mvp.
            int unit_exp = ( exp_base / 2 ) / m_player.decks[m_player.curDeckIndex].generalCount;
            int exp_mvp = exp_base / 2;
            NotEditor.Debug.LogWarningFormat( "クエスト経験値:{0}, 勝利したか？:{1}, 基準経験値:{2}, 出撃武将数:{3}, 1武将あたりの経験値:{4}", quest.exp_busho, isWin, exp_base, m_player.decks[m_player.curDeckIndex].generalCount, unit_exp );

            //力をつけた武将達の経験値
            foreach( var g in generals ) {
                foreach( var c in param_otoi.character ) {
                    if( c.character_id == g.unit_data.unit_id ) {
                        NotEditor.Debug.LogWarningFormat( "経験値倍率: {0}倍, {1}", g.expBairitsu, g );
                        g.tmp = new General.TmpParam();
                        g.tmp.lvPrev = g.lv;
                        g.tmp.expPrev = g.unit_data.exp;
                        g.tmp.exp = Mathf.CeilToInt( unit_exp * g.expBairitsu );
                        g.tmp.exp_mvp = Mathf.CeilToInt( exp_mvp * g.expBairitsu );
                        g.unit_data.exp += g.tmp.exp;
                        break;
                    }
                }
            }

            //武将経験値をサーバーに送信して保存
            var data = new CorrespondenceManager.StUnitData();
            data.id = m_player.data.id;
            foreach( var g in generals ) {
                if( !g.isEmpty ) {
                    data.unit_data.Add( g.unit_data );
                }
            }

            // Experience for all non-empty generals is saved on the server before the result info
            // is built.
            yield return StartCoroutine( cm.UpdateGeneral( data, obj => { ReceiveResult_UpdateGeneral( obj, string.Empty ); } ) );

            //戦利品/秘宝
            //CreateResultInfoで使う
            m_player.treasure_box.Clear();
            if( isWin ) {
                NotEditor.Debug.Log( "戦利品（宝箱）: " + param_itoo.item_senrihin_id.Count );
                for( int i = 0; i < param_itoo.item_senrihin_id.Count; ++i ) {
                    var item = new Item( new CorrespondenceManager.StItem( 0 ) { item_id = param_itoo.item_senrihin_id[i], is_unknown = "1" } );

                    int treasureBoxGrade = 801;
                    // 戦利品の宝箱でランクの指定があれば適用するようにした
                    if( param_itoo.item_takarabako_id.Count > i ) {
                        int takaraGrade = param_itoo.item_takarabako_id[i];
                        if( takaraGrade >= 801 && takaraGrade <= 804 ) {
                            treasureBoxGrade = takaraGrade;
                        }
                    }
                    item.treasureBoxGrade = treasureBoxGrade;
                    item.treasureBoxOpened = false;
                    m_player.treasure_box.Add( item );
                }
                // Treasure boxes end up ordered by grade, highest first, as in the story version.
                for( int i = 0; i < m_player.treasure_box.Count; ++i ) {
                    for( int j = i + 1; j < m_player.treasure_box.Count; ++j ) {
                        if( m_player.treasure_box[i].treasureBoxGrade < m_player.treasure_box[j].treasureBoxGrade ) {
                            var tmp = m_player.treasure_box[i];
                            m_player.treasure_box[i] = m_player.treasure_box[j];
                            m_player.treasure_box[j] = tmp;
                        }
                    }
                }
            }

            //CreateResultInfoで使う
            CorrespondenceManager.StFriend helper = null;
            if( selectedHelper != null ) {
                NotEditor.Debug.Log( "helper id : " + selectedHelper.player_id );
                if( helperIsFriend == false ) {
                    helper = selectedHelper;
                }
            }

            List<Item> hihou = new List<Item>();
            if( quest.hihou_item_id != 0 ) {
                var rnd = random3();
                NotEditor.Debug.LogWarningFormat( "秘宝: {0}, {1}, {2}", quest.hihou_item_id, quest.hihou_ratio, rnd );
                // The averaged roll is concentrated around 50, so low ratios rarely reach 100.
                if( quest.hihou_ratio + rnd >= 100.0f ) {
                    hihou.Add( new Item( quest.hihou_item_id ) );
                }
            }

            ResultManager.ResultInfo info = new ResultManager.ResultInfo();
            info.generals = generals;
            info.treasures = m_player.treasure_box;
            info.hihou = hihou;
            info.playerExp = exp;
            info.playerExpBefore = expBefore;
            info.playerRankUpCount = levelUpCnt;
            info.playerStaminaUpCount = staminaUpCnt;
            info.playerDeckCostUpCount = costUpCnt;
            info.ralmerexPiece = ralmerexPiece;
            info.zeni_add = zeni_add;
            info.zeni_total = zeni_total;
            info.kouseki = kouseki;
            info.futureFriend = helper;
            info.isFirstClear = isFirstClear;
            info.isWin = isWin;
            info.isMissionComplete1 = isMissionComplete1;
            info.isMissionComplete2 = isMissionComplete2;
            info.isMissionComplete3 = isMissionComplete3;
            info.mission1 = quest.mdMission1;
            info.mission2 = quest.mdMission2;
            info.mission3 = quest.mdMission3;
            info.is_quit = param_itoo.is_quit;
            info.add_toubatsu_point = res.add_toubatsu_point;
            info.toubatsu_point = res.toubatsu_point;
            info.bonus_point = res.bonus_point;
            info.own_quest = quest;

            // Unlike the story version, a mission reward is applied only when the mission master
            // data also has is_toubatsu set.
            if( res.mission1 != null && info.mission1 != null && info.mission1.is_toubatsu ) {
                AddMissionReward( info, info.mission1, res.mission1 );
            }
            if( res.mission2 != null && info.mission2 != null && info.mission2.is_toubatsu ) {
                AddMissionReward( info, info.mission2, res.mission2 );
            }
            if( res.mission3 != null && info.mission3 != null && info.mission3.is_toubatsu ) {
                AddMissionReward( info, info.mission3, res.mission3 );
            }

            //リザルト情報表示
            ShowResult( info );
        }
    }//通常攻略でのリザルト処理

    //0.0〜100.0までの乱数を3回生成し、それを足して3で割った物
    float random3()
    {
        // Averages three uniform draws in 0 to 100, so the result stays in that range but lands
        // near 50 more often than near the ends.
        float result = 0.0f;
        for( int i = 0; i < 3; ++i ) {
            result += UnityEngine.Random.Range( 0.0f, 100.0f );
        }
        // E.g. draws of 90, 60 and 30 sum to 180 and return 60.
        result /= 3.0f;

        return result;
    }
    //ミッション達成報酬を加算して、リザルト情報に設定
    void AddMissionReward( ResultManager.ResultInfo info, MdMission mission, CorrespondenceManager.MissionRewardData reward )
    {
        // When several missions pay out, each call overwrites own_mission, own_reward and the
        // own_* items in info, so info keeps the last mission's reward while every reward is still
        // added to the player's boxes.
        NotEditor.Debug.LogWarningFormat( "AddMissionReward: {0}", reward );
        info.own_mission = mission;
        info.own_reward = reward;

        //武将
        if( reward.own_unit != null ) {
            // The reward general is built with -1 as its second argument and added to general_box
            // right away.
            info.own_unit = new General( reward.own_unit, -1 );
            m_player.general_box.Add( info.own_unit );
        }

        //アイテム
        if( reward.own_item != null ) {
            // Items, weapons and armor all go into the same item_box.
            info.own_item = new Item( reward.own_item );
            m_player.item_box.Add( info.own_item );
        }

        //武具(武器・宝箱）
        if( reward.own_item_weapon != null ) {
            info.own_item_weapon = new Item( reward.own_item_weapon );
            m_player.item_box.Add( info.own_item_weapon );
        }

        //武具(防具・宝箱）
        if( reward.own_item_armor != null ) {
            info.own_item_armor = new Item( reward.own_item_armor );
            m_player.item_box.Add( info.own_item_armor );
        }
    }

    /// <summary>
    /// Sends a friend request from this player to the given player id and shows the outcome once
    /// the server replies.
    /// </summary>
    public IEnumerator SendFriendRequest( int id )
    {
        //type:from_friend_request
        var send_param = new CorrespondenceManager.FriendRequest_send();
        send_param.player_id = id;
        send_param.id = m_player.data.id;
        yield return StartCoroutine( cm.SendFriendRequest( send_param, res =>
        {
            ShowFriendRequest( res );
        } ) );
    }

    void ShowFriendRequest( CorrespondenceManager.ErrorInfo res )
    {
        // Only a non-null response with err_no 0 counts as success; any other outcome shows the
        // friend-limit message.
        string msg = res != null && res.err_no == 0 ? "仲間の登録を行いました。" : "これ以上仲間を増やすことはできません。";
        window = Instantiate( windowPrefab );
        window.Init( msg, "仲間登録", true );
    }

    /// <summary>
    /// Accepting checks the local friend limit first and stops with a message if it is reached;
    /// declining always goes to the server.
    /// </summary>
    public void ManageFriendRequest( CorrespondenceManager.StFriend target, bool accept )
    {
        //friend数上限チェック
        if( accept ) {
            bool isSuccess = true;
            // The limit is reached when the current friend count is at or above MAX_FRIEND.
            if( m_player.friendCurrent_box.Count >= m_player.MAX_FRIEND ) {
                isSuccess = false;
            }

            if( isSuccess == false ) {
                window = Instantiate( windowPrefab );
                window.Init( "これ以上仲間を増やすことはできません。", "仲間登録", true );
                return;
            }
        }

        var send_param = new CorrespondenceManager.FriendRequest_manage();
        send_param.id = m_player.data.id;//: (number) The user id of the requesting user. -> m_player.id
        send_param.player_id = target.player_id;//: The user id of user to reply to.
        // The server expects 1 for acceptance and 0 for denial.
        send_param.agree = accept ? 1 : 0;//(0 or 1): Denial or acceptance. 0 -> Denial , 1 -> Acceptance

        // The callback ignores the response, so the dialog reflects the choice made rather than
        // the server's answer.
        StartCoroutine( cm.ManageFriendRequest( send_param, res => { ReceiveResult_ManageFriendRequest( accept ); } ) );
    }

    public void ReceiveResult_ManageFriendRequest( bool accept )
    {
        window = Instantiate( windowPrefab );
        string msg = accept ? "仲間申請を承認しました。" : "仲間申請をお断りしました。";
        window.Init( msg, "仲間申請", true );

        // The friend menu is flagged so it reloads its friend information.
        friendMenu.needUpdateFriendInfo = true;
    }

    /// <summary>
    /// Decides how a failed request ends: a server error page or any error code other than 800 goes
    /// through GotoError, while 800 switches to maintenance mode; both paths load the title scene.
    /// </summary>
    public void DisplayErrorInfo( WWW www )
    {
        NotEditor.Debug.LogWarning( "DisplayErrorInfo()" );
        CorrespondenceManager.ErrorInfo res = null;

        // A 500 status is only logged; handling continues with the response body.
        if( www.responseHeaders.Count > 0 && www.responseHeaders["STATUS"].Contains( "500" ) ) {
            NotEditor.Debug.Log( "500 Internal Server Error" );
        }

        if( www.text != null ) {
            int result2 = www.text.IndexOf( "<!DOCTYPE" );
            // An HTML page whose DOCTYPE appears within the first 16 characters is treated as a
            // server failure and reported with code 99 before any JSON parsing.
            if( result2 >= 0 && result2 < 16 ) {//通信データの先頭付近に<!DOCTYPEの文字列があればサーバーエラーだと仮定する。
                GotoError( "[Fu] サーバー処理が正しく行われませんでした", 99 );
                return;
            }
        }
        // A non-empty body is parsed as ErrorInfo; res stays null if the body is empty or does not
        // parse.
        if( www.text != string.Empty ) {
            res = TryParseJson.parse<CorrespondenceManager.ErrorInfo>( www.text );
        }

        // Defaults come from the last stored error, so err_no keeps that earlier value when the
        // body has no error info.
        int    err_no  = m_error_no;
        StringBuilder  err_msg = m_error_msg;

        if( res != null ) {
            err_no = res.err_no;
            err_msg = new StringBuilder( res.err_msg );
            NotEditor.Debug.Log( "err_msgとerr_noが取得できた。err_no=" + err_no + " err_msg=" + err_msg );
        } else {
            err_msg = new StringBuilder( www.error );
            NotEditor.Debug.Log( "err_msgとerr_noが取得できなかった。www.errorをエラーメッセージとして表示します。err_msg=" + err_msg );
        }

        // Only code 800 is stored without calling GotoError, so serverErrorOccured is not set on
        // this path.
        if( err_no == 800 ) {
            m_error_no = err_no;
            m_error_msg = err_msg;
            NotEditor.Debug.Log( "err_noが800です。メンテナンス中として処理します。" );
            maintenanceMode = true;
            SceneManager.Instance.loadScene( "TitleScene" );
        } else {
            NotEditor.Debug.Log( "err_noは800ではありません。通信失敗として処理します。" );
            GotoError( err_msg.ToString(), err_no );
        }
    }

    /// <summary>
    /// Static so it can be called without an instance; it stores the message and code, sets
    /// serverErrorOccured and loads the title scene.
    /// </summary>
    public static void GotoError( string err_msg = "通信エラー", int err_no = 0 )
    {
        m_error_msg = new StringBuilder( err_msg );
        m_error_no = err_no;

        serverErrorOccured = true;

        SceneManager.Instance.loadScene( "TitleScene" );
    }

    /// <summary>
    /// Builds the generals, helper and ralmerex list for the next battle and hands them, with the
    /// mode flags, to SetIngame.
    /// </summary>
    public void SetParameterForIngame( int scoreAttackDifficulty = 0 )
    {
        // Nothing is prepared while corresponding is set or when the player has no decks.
        if( corresponding || m_player.decks.Count < 1 ) {
            return;
        }
        List<General> generals = null;
        // For quest 602 the generals come from the test_team master table instead of the player's
        // deck.
        if( curQuestId == 602 ){
            //テストチーム
            generals = new List<General>();
            int initial_pos = 0;
            // Finds the first row whose team_id equals the quest id; if none matches, initial_pos
            // stays 0 and reading starts at the first row.
            for( int i = 0; i < MasterData.test_team.count; ++i ) {
                var teamData = MasterData.test_team[i];
                if( teamData.team_id == curQuestId ) {
                    initial_pos = i;
                    break;
                }
            }
            // At most five rows are read from the start row, never past the end of the table.
            for( int i = initial_pos; i < initial_pos + 5 && i < MasterData.test_team.count; ++i ) {
                var teamData = MasterData.test_team[i];
                // Reading stops at a row belonging to another team; rows with team_id 0 are still
                // taken.
                if( teamData.team_id != 0 && teamData.team_id != curQuestId){
                    break;
                }
                var g = new General( null, -1 );
                g.unit_data.unit_id = teamData.character_id;
                // Only the first general gets "11111" as butai_slot; the rest get "00000".
                g.unit_data.butai_slot = ( i == initial_pos ) ? "11111" : "00000";
                // Experience is added one level's worth at a time until lv reaches the table
                // level, stopping early when a level needs 0 experience, which also prevents an
                // endless loop.
                while( g.lv < teamData.level ) {
                    if( g.maxExpAtCurLv == 0 ) {
                        break;   
                    }
                    g.unit_data.exp += g.maxExpAtCurLv;
                }
                generals.Add( g );
            }
        } else {
            var deck = m_player.decks[m_player.curDeckIndex];
            // The deck list is copied so removing empty slots leaves the deck itself unchanged.
            generals = new List<General>( deck.generals );
            // Removing from the end keeps the indexes still to be checked valid.
            for( int i = generals.Count - 1; i >= 0; --i ) {
                if( generals[i].isEmpty ) {
                    generals.RemoveAt( i );
                }
            }

            generals[0].isLeader = true;//とりあえず0にしておく
        }
        Dictionary<int, int> itemId2Type = new Dictionary<int, int>() {
                { 401 , 1 },
                { 402 , 2 },
                { 403 , 5 },
                { 404 , 3 },
                { 405 , 8 },
                { 406 , 6 },
            };

        // This match type applies only outside story mode and only for quest 602.
        bool isAtlasMatch = ( !mStoryMode && curQuestId == 602 ) ? true : false ; // 天下統一
        bool isChallengeMatch;
        bool isWeaponLimit = false;
        bool isTimeAttack = false;

        // チャレンジモードかどうかを判定する
        if ( !mStoryMode ) {
            var quest = MasterData.quest.forQuestId( curQuestId );
            // A quest counts as a challenge only when its type is 4.
            isChallengeMatch = (quest != null && quest.type == 4);//武勇集めも加える

            NotEditor.Debug.LogWarning( "チャレンジモード: " + isChallengeMatch );

            if ( isChallengeMatch ) {
                var queset_challenge = MasterData.quest_challenge.data.Find( (tmp) => tmp.id == quest.id );
                if ( queset_challenge != null ) {
                    // limit_btl_id 1 gives a weapon limit, 2 a time attack and 3 both; any other
                    // value leaves both false.
                    isWeaponLimit = (queset_challenge.limit_btl_id == 1 || queset_challenge.limit_btl_id == 3) ? true : false;
                    isTimeAttack = (queset_challenge.limit_btl_id == 2 || queset_challenge.limit_btl_id == 3) ? true : false;
                    if ( isWeaponLimit ) {
                        NotEditor.Debug.LogWarning( "チャレンジモード: 武器制限在り");
                    }
                    if ( isTimeAttack ) {
                        NotEditor.Debug.LogWarning( "チャレンジモード: タイムアタック");
                    }
                }
            }
            // The loading tips come from the quest table outside story mode and from the story
            // table in it; story mode never counts as a challenge.
            SceneManager.Instance.nextTips = quest.tips_in;
        } else {
            var story = MasterData.story.forStoryId( curQuestId );
            isChallengeMatch = false;
            SceneManager.Instance.nextTips = story.tips_in;
        }

        int bairitsu = m_player.takarabako_bairitsu;
        NotEditor.Debug.LogWarning( "宝箱ドロップ倍率: " + bairitsu );;

        //天下統一・チャレンジモード以外は助っ人を追加する
        if ( !isAtlasMatch && !isChallengeMatch ) {
            // The helper's leader unit is added as a general with isHelper set; a leader_unit_id
            // of 0 only logs an error and the battle proceeds without a helper.
            if( selectedHelper.leader_unit_id != 0 ) {
                var helper = new CorrespondenceManager.StUnit();
                helper.unit_id = selectedHelper.leader_unit_id;
                // The helper's experience is cast to int for the unit data.
                helper.exp = (int)selectedHelper.exp;

                General general = new General( null, -1 );
                general.unit_data = helper;
                general.isHelper = true;
                generals.Add( general );
            } else {
                NotEditor.Debug.LogError( "助っ人が選択されていません。" );
            }
        }

        NotEditor.Debug.LogWarning( "部隊: " + m_player.curDeckIndex );

        //榛名情報を取得
        NotEditor.Debug.LogWarning( "榛名編成: " + m_player.curRalmerexSet );
        List<int> ralmerex_id = new List<int>();
        // Collects the master ids of the non-null, non-empty items in the current set, keeping
        // their order.
        m_player.curRalmerexSet.ForEach(( Item item ) => {
            if( item != null && !item.isEmpty ) {
                NotEditor.Debug.LogFormat( "榛名{0}: {1}", ralmerex_id.Count, item.mdItem.id );
                ralmerex_id.Add( item.mdItem.id );
            }
        } );
        NotEditor.Debug.LogWarning( "榛名編成数: " + ralmerex_id.Count );

        // Only logs whether the list contains a helper; the battle setup continues either way.
        if ( generals.Find( (g) => { return g.isHelper; } ) == null ) {
            NotEditor.Debug.LogWarning( "助っ人なしのバトルです。" );
        }

        // The assembled generals, ralmerex ids and mode flags are passed together to SetIngame for
        // the in-game scene.
        Pritevo.SceneParameter.SceneParameter_OutgameToIngame.SetIngame( generals, curQuestId, ralmerex_id, m_player.ralmerexPiece, scoreAttackDifficulty, isChallengeMatch, bairitsu, isWeaponLimit, mStoryMode, isTimeAttack );
    }

}

/*
 * Player actions on the game manager: extending search, unit and item slots, starting and
 * collecting searches, changing country, and editing decks, plus restoring saved player state.
 * Each action coroutine builds a parameter object holding the player id, yields on a request
 * coroutine, and changes m_player only inside or after the reply callback. A search begins in
 * StartSearch, whose reply adds a SearchInfo. ReceiveSearchResult later finds that entry and hands
 * the reply to ReceiveResult_CheckSearchDone, which grants rewards and may record a time limit
 * that is saved to file and read back by LoadPlayerData. The isSearch flag keeps search requests
 * from overlapping, and AskWithWindow stores a directory name that DisplayNewCountry uses and then
 * clears.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Pritevo;
using Pritevo.Configurate;
using Pritevo.Utility;

public partial class GameManager : MonoBehaviour
{
    /// <summary>
    /// Extends the number of searches that can run at once. The caller passes the cost because only
    /// the local piece count is reduced here, and only after the reply reports a non-zero slot
    /// count.
    /// </summary>
    public IEnumerator ExtendSearchSlot(int cost)
    {
        CorrespondenceManager.PlayerData param = new CorrespondenceManager.PlayerData();
        param.id = m_player.data.id;

        // Zero marks failure. It stays zero when the callback takes an error branch, so the code
        // after the yield can tell success from failure.
        int newSlotNum = 0;

        yield return StartCoroutine(
            cm.ExtendSearchSlotFunc(
                param,
                (CorrespondenceManager.ExtendSearchSlot_rv obj) => {

                    // Code 904 opens the shortage window and 905 only logs. Any other err_no falls
                    // to the else branch and takes obj.slot.
                    if (obj.err_no == 904)
                    {
                        NotEditor.Debug.LogWarning("所持金不足");

                        //---------------------------
                        // 「榛名のかけら」不足
                        //---------------------------
                        window = Instantiate(windowPrefab);
                        string title = "「榛名のかけら」が足りません。";
                        string text = "榛名のかけら不足";
                        window.Init(title, text, true);
                    }
                    else if (obj.err_no == 905)
                    {
                        NotEditor.Debug.LogWarning("捜索枠が最大");
                    }
                    else
                    {
                        newSlotNum = obj.slot;
                    }
                }
            )
        );

        // Stops before deducting the cost or touching the slot maximum. A successful reply with
        // slot 0 is handled the same way.
        if (newSlotNum == 0) {
            yield break;
        }

        m_player.ralmerexPiece -= cost;
        m_player.data.unit_search_max = newSlotNum;

        // Expects the search home window to exist in the scene. NeedUpdate makes it redraw with
        // the new maximum.
        GameObject.Find("SearchHomeWindow(Clone)").GetComponent<SearchHomeWindow>().NeedUpdate();

        // メッセージ生成
        window = Instantiate(windowPrefab);
        string label1 = "捜索枠を拡大しました";
        string label2 = "同時に捜索できる武将の数が";
        string label3 = m_player.data.unit_search_max.ToString();
        string label4 = "になりました";

        // The "count became" sentence goes in the message argument and the "extended" sentence in
        // the title argument. The child labels below are then repositioned to stack the sentence,
        // the new maximum and the closing phrase.
        window.Init(label2, label1, true);
        // Child indices 2, 7 and 11 depend on the prefab's hierarchy order. Reordering the window
        // prefab changes which labels these lines edit.
        UILabel label = window.transform.GetChild(2).GetComponent<UILabel>();	// タイトル
        label.transform.localPosition = new Vector3(0f, 40f);
        label.fontSize = 26;
        label.spacingX = -3;
        label = window.transform.GetChild(7).GetComponent<UILabel>();	// 拡大個数
        label.transform.localPosition = new Vector3(0f, 16f);
        label.enabled = true;
        label.fontSize = 30;
        label.spacingX = -2;
        label.text = label3;
        label = window.transform.GetChild(11).GetComponent<UILabel>();	// オプション
        label.enabled = true;
        label.transform.localPosition = new Vector3(0f, -7f);
        label.fontSize = 26;
        label.spacingX = -3;
        label.text = label4;
    }

    /// <summary>
    /// Same flow as ExtendSearchSlot, but only err_no 904 counts as an error. Every other code
    /// copies obj.slot into unit_max.
    /// </summary>
    public IEnumerator ExtendUnitSlot(int cost)
    {
        CorrespondenceManager.PlayerData param = new CorrespondenceManager.PlayerData();
        param.id = m_player.data.id;

        int newSlotNum = 0;

        yield return StartCoroutine(
            cm.ExtendUnitSlotFunc(
                param,
                (CorrespondenceManager.ExtendUnitSlot_rv obj) => {

                    if (obj.err_no == 904)
                    {
                        NotEditor.Debug.LogWarning("榛名のかけら不足");

                        window = Instantiate(windowPrefab).GetComponent<ConfirmWindow>();

                        // The config flag chooses which shortage dialog opens. One type leads to
                        // the omikuji screen and the other to the purchase screen.
                        if (Config.Instance.configObject.is_ios_omikuji)
                        {
                            string tontext = "ガチャを引くには \n「榛名のかけら」が必要です。\n\n卑弥呼のお告げを聞きますか？";
                            window.Init(0, 0, tontext, ConfirmWindow.Type.LeadToOmikuji, "「榛名のかけら」が足りません");
                        }
                        else
                        {
                            string tontext = "ユニット枠拡張には「榛名のかけら」が必要です。\n" + "「榛名のかけら」購入画面へ進みます。";
                            window.Init(0, 0, tontext, ConfirmWindow.Type.LeadToPurchase, "「榛名のかけら」が足りません");
                        }
                    }
                    else
                    {
                        newSlotNum = obj.slot;
                    }
                }
            )
        );

        if (newSlotNum == 0)
        {
            yield break;
        }

        m_player.ralmerexPiece -= cost;
        m_player.data.unit_max = newSlotNum;

        // The reported increase is fixed at 5 rather than computed from newSlotNum. It matches the
        // 5 shown in AskWithWindow's confirmation text.
        int currentElementToExpand = 5;

        window = Instantiate(windowPrefab);
        string title = "ユニット枠拡張";
        string msg = "ユニットの最大所持数を" + currentElementToExpand + "人増やしました。";
        window.Init(msg, title, true);
    }

    /// <summary>
    /// Mirror of ExtendUnitSlot that writes item_max instead of unit_max, with item wording in the
    /// dialogs.
    /// </summary>
    public IEnumerator ExtendItemSlot(int cost)
    {
        CorrespondenceManager.PlayerData param = new CorrespondenceManager.PlayerData();
        param.id = m_player.data.id;

        int newSlotNum = 0;

        yield return StartCoroutine(
            cm.ExtendItemSlotFunc(
                param,
                (CorrespondenceManager.ExtendItemSlot_rv obj) => {

                    if (obj.err_no == 904)
                    {
                        NotEditor.Debug.LogWarning("榛名のかけら不足");

                        window = Instantiate(windowPrefab).GetComponent<ConfirmWindow>();

                        if (Config.Instance.configObject.is_ios_omikuji)
                        {
                            string tontext = "ガチャを引くには \n「榛名のかけら」が必要です。\n\n卑弥呼のお告げを聞きますか？";
                            window.Init(0, 0, tontext, ConfirmWindow.Type.LeadToOmikuji, "「榛名のかけら」が足りません");
                        }
                        else
                        {
                            string tontext = "アイテム枠拡張には「榛名のかけら」が必要です。\n" + "「榛名のかけら」購入画面へ進みます。";
                            window.Init(0, 0, tontext, ConfirmWindow.Type.LeadToPurchase, "「榛名のかけら」が足りません");
                        }
                    }
                    else
                    {
                        newSlotNum = obj.slot;
                    }
                }
            )
        );

        if (newSlotNum == 0) {
            yield break;
        }

        m_player.ralmerexPiece -= cost;
        m_player.data.item_max = newSlotNum;

        int currentElementToExpand = 5;

        window = Instantiate(windowPrefab);
        string title = "アイテム枠拡張";
        string msg = "アイテムの最大所持数を" + currentElementToExpand + "個増やしました。";
        window.Init(msg, title, true);
    }

    /// <summary>
    /// Starts a search for the general at generalBoxIdx. Out-of-range indexes are rejected, and a
    /// call made while another search request is pending returns without doing anything.
    /// </summary>
    public IEnumerator StartSearch(int generalBoxIdx, int cost)
    {
        NotEditor.Debug.LogFormat("捜索開始: {0}, {1}/{2}", generalBoxIdx, cost, m_player.data.sousaku_ticket);

        if (generalBoxIdx < 0 || generalBoxIdx >= m_player.general_box.Count)
        {
            NotEditor.Debug.LogWarning("武将が見つかりません。: " + generalBoxIdx);
            yield break;
        }
        if (isSearch)
        {
            yield break;
        }

        // Set before the yield and cleared after it, so StartSearch and ReceiveSearchResult cannot
        // send a second request while this one is pending.
        isSearch = true;
        var general = m_player.general_box [generalBoxIdx];

        CorrespondenceManager.SetSearchTime param = new CorrespondenceManager.SetSearchTime();
        param.id = m_player.data.id;
        param.unit_id = general.unit_data.id;
        param.unit_lv = general.lv;
        // The player's current country is sent with the search.
        param.kuni_id = m_player.data.shozoku_koku;
               
        yield return StartCoroutine(cm.SetSearchStartTime(
            param,
            (CorrespondenceManager.SetSearchTime_rv res) => 
            {
                this.SaveSousakuTime(res, general);
            }));

        isSearch = false;
    }

    /// <summary>
    /// Callback for the search start reply. A non-zero err_no only logs, so searchInfoList, the
    /// tickets and the UI stay as they were.
    /// </summary>
    private void SaveSousakuTime(CorrespondenceManager.SetSearchTime_rv res, General general)
    {
        if (res.err_no != 0)
        {
            NotEditor.Debug.LogWarningFormat("捜索できません。: {0}, {1}", res.err_no, res.err_msg);
            return;
        }

        PlayerOutgame.SearchInfo info = new PlayerOutgame.SearchInfo();
        info.search_id = res.s_id;
        info.general_id = general.unit_data.id;

        // The remaining ticket count and the next ticket time are taken from the reply. The time
        // is stored both raw and cast to ExpireTime for countdown use.
        m_player.data.sousaku_ticket = res.sousaku_ticket;
        m_player.data.sousaku_ticket_time = res.next_ticket_time;
        m_player.sousaku_ticket_time = (ExpireTime)res.next_ticket_time;
        NotEditor.Debug.LogFormat("捜索チケット: {0}/{1}, {2}秒",
            m_player.data.sousaku_ticket,
            m_player.max_sousakuTicket,
            m_player.data.sousaku_ticket_time);

        info.sousaku_time = res.sousaku_time;
        // This entry is what ReceiveSearchResult later finds by general id.
        m_player.searchInfoList.Add(info);
        NotEditor.Debug.LogFormat("捜索時間: {0}分 -> {1}秒",
            info.sousaku_time, info.timeToSearchEnd);

        searchMenu.ShowExpressionOfSearchStart();
        // Returns to the search home after the start animation. The argument 2 is passed to
        // BackToSearchHome unchanged.
        StartCoroutine(searchMenu.BackToSearchHome(2));     // ホームへ戻る
    }

    /// <summary>
    /// Collects the result of the first search entry whose general_id matches this general. It does
    /// nothing if no entry exists or a search request is already running.
    /// </summary>
    public IEnumerator ReceiveSearchResult(General general)
    {
        PlayerOutgame.SearchInfo searchInfo = null;
        foreach (var info in m_player.searchInfoList)
        {
            if (info.general_id == general.unit_data.id)
            {
                searchInfo = info;
                break;
            }
        }
        if (searchInfo == null)
        {
            NotEditor.Debug.LogWarning("捜索情報が見つかりません。: " + general);
            yield break;
        }
        if (isSearch)
        {
            yield break;
        }
        isSearch = true;

        // A non-null stSousaku means the result was already received, so the check request is
        // skipped and rewards are not granted twice.
        if (searchInfo != null && searchInfo.stSousaku == null)
        {
            NotEditor.Debug.LogWarningFormat("捜索完了: general_id={0}, search_id={1}", searchInfo.general_id, searchInfo.search_id);

            CorrespondenceManager.SearchDone param = new CorrespondenceManager.SearchDone();
            param.id = m_player.data.id;
            param.s_id = searchInfo.search_id;
            yield return StartCoroutine(cm.CheckSearchDone(
                param,
                (CorrespondenceManager.SearchDone_rv res) => {
                    ReceiveResult_CheckSearchDone(res, searchInfo, general);
                }));
        }

        isSearch = false;
    }

    /// <summary>
    /// Handles the completion check reply. 907 leaves the entry in place for a later retry, 902
    /// deletes it, and any other non-zero code only logs. On success the rewards are applied.
    /// </summary>
    public void ReceiveResult_CheckSearchDone(
        CorrespondenceManager.SearchDone_rv res,
        PlayerOutgame.SearchInfo searchInfo,
        General general)
    {
        // 捜索が未完了の場合は抜ける
        if (res.err_no == 907)
        {
            NotEditor.Debug.Log("捜索未完了: " + general);
            return;
        }

        // 情報がない場合は削除して抜ける
        if (res.err_no == 902)
        {
            NotEditor.Debug.Log("捜索情報なし: " + general);
            RemoveSearchInfo(general);
            return;
        }

        // それ以外のエラー
        if (res.err_no != 0)
        {
            NotEditor.Debug.LogWarningFormat("捜索エラー: {0} {1}", res.err_no, res.err_msg);
            return;
        }


        NotEditor.Debug.Log("捜索結果受け取り: " + general);

        // Storing the reply marks the entry as collected; ReceiveSearchResult checks this field
        // before sending another request.
        searchInfo.stSousaku = res;

        // アイテムのプレゼントボックスに送付
        if (searchInfo.stSousaku.item_id != 0)
        {
            // Builds a single item (item_num 1) from the reply ids and places it in the present
            // box rather than the inventory. msg_id 3 is passed through as given.
            Item item = new Item(new CorrespondenceManager.StItem(0) {
                id = searchInfo.stSousaku.own_item_id,
                item_id = searchInfo.stSousaku.item_id,
                msg_id = 3,
                item_num = 1
            });

            NotEditor.Debug.LogFormat("捜索結果アイテム: {0}", item);
            m_player.present_box.Add(item);
        }

        m_mask.enabled = true;
        int playerExp = res.exp;
        int coin = res.zeni;

        // 秘境ゲットで制限時間生成
        if (res.quest_id != 0)
        {
            NotEditor.Debug.LogFormat("秘境発見: {0}, {1}分", res.quest_id, res.hikyo_exp_time);

            // 時刻を保存しておく
            CorrespondenceManager.ScenarioStartTime st = new CorrespondenceManager.ScenarioStartTime();
            st.id = m_player.data.id;
            st.quest_id = res.quest_id;

            // Started without yield, so the reward code below runs at once. The callback ignores
            // hikyou_res and records the limit whatever the reply's error state.
            StartCoroutine(
                cm.SaveScenarioStartTime(
                    st,
                    (CorrespondenceManager.ErrorInfo hikyou_res) =>
                    {
                        ReceiveResult_SaveScenarioStartTime(res);
                    }
                )
            );
        }

        m_player.data.zeni += coin;

        General.TmpParam tmp = new General.TmpParam();
        // lvPrev keeps the level before the experience is added, so later code can compare against
        // the level after the update.
        tmp.lvPrev = general.lv;
        general.tmp = tmp;
        general.unit_data.exp += playerExp;

        // Only this one general is sent, and the same general is passed as a list to
        // ReceiveResult_UpdateGeneral with the situation "getSearchResult".
        CorrespondenceManager.StUnitData updateParam = new CorrespondenceManager.StUnitData();
        updateParam.id = m_player.data.id;
        updateParam.unit_data.Add(general.unit_data);

        List<General> generalData = new List<General>();
        generalData.Add(general);

        StartCoroutine(cm.UpdateGeneral(
            updateParam,
            (CorrespondenceManager.ErrorInfo obj) => {
                ReceiveResult_UpdateGeneral(obj, "getSearchResult", generalData);
            }
        ));
    }

    /// <summary>
    /// Also drops entries whose general_id is 0, so leftovers with no general go out together with
    /// the named one.
    /// </summary>
    private void RemoveSearchInfo(General general)
    {
        m_player.searchInfoList.RemoveAll(
            info => (info.general_id == general.unit_data.id || info.general_id == 0)
        );
        GameObject searchHome = GameObject.Find("SearchHomeWindow(Clone)");
        // Unlike ExtendSearchSlot, this checks that the search home window exists before asking it
        // to refresh.
        if (searchHome) {
            searchHome.GetComponent<SearchHomeWindow>().NeedUpdate();
        }
    }

    /// <summary>
    /// Records when a hidden area was found and how long it stays open, then writes the whole list
    /// to the SD_UNEXPLORED_TIME file that LoadPlayerData reads.
    /// </summary>
    public void ReceiveResult_SaveScenarioStartTime(CorrespondenceManager.SearchDone_rv sousaku)
    {
        // リストがない場合は生成
        if (m_player.unexploredLimits == null)
        {
            NotEditor.Debug.LogWarning("秘境データが見つかりません。: QuestMenu.unexploredLimits");
            m_player.unexploredLimits = new List<PlayerOutgame.UnexploredLimit>();
        }
        // 指定したデータを削除
        m_player.unexploredLimits.RemoveAll(u => u.limit_second == 0);
        m_player.unexploredLimits.RemoveAll(u => u.quest_id == sousaku.quest_id);

        // リストに追加
        PlayerOutgame.UnexploredLimit limit = new PlayerOutgame.UnexploredLimit();
        limit.quest_id = sousaku.quest_id;
        // The find time is stored as a local-time string in the current culture's format. Code
        // that parses it must use the same format.
        limit.findDateStr = DateTime.Now.ToString();
        limit.expireMinute = sousaku.hikyo_exp_time;
        m_player.unexploredLimits.Add(limit);
        NotEditor.Debug.LogFormat("秘境発見時刻を保存: {0}件", m_player.unexploredLimits.Count);

        string json = Newtonsoft.Json.JsonConvert.SerializeObject(m_player.unexploredLimits);
        FileController.Save<string>(SD_UNEXPLORED_TIME, json);
    }

    /// <summary>
    /// Changes the player's country. is_tutorial is 0 when the tab background is visible (normal
    /// play) and 1 during the tutorial.
    /// </summary>
    public IEnumerator AssignNewCountry(int newCountryId)
    {
        int is_tutorial = (tabBg.activeInHierarchy == true) ? 0 : 1;	// 0:通常, 1:チュートリアル
        NotEditor.Debug.LogWarningFormat("所属国変更: {0} -> {1}, is_tutorial={2}", m_player.data.shozoku_koku, newCountryId, is_tutorial);

        CorrespondenceManager.KuniParam param = new CorrespondenceManager.KuniParam();
        param.id = m_player.data.id;
        param.kuni_id = newCountryId;
        param.is_tutorial = is_tutorial;

        yield return StartCoroutine(cm.SetShozokuKoku(param, (CorrespondenceManager.ErrorInfo res) => {
            // Applied inside the callback whatever res holds. The country is rebuilt from the new
            // id and kouseki_point is reset to 0.
            m_player.data.shozoku_koku = newCountryId;
            m_player.myCountry = new Country(m_player.data.shozoku_koku);
            m_player.data.kouseki_point = 0;
            DisplayNewCountry(res);
        }));
    }

    /// <summary>
    /// The same tabBg test chooses between the normal confirmation and the tutorial-finishing
    /// branch.
    /// </summary>
    private void DisplayNewCountry(CorrespondenceManager.ErrorInfo res)
    {
        if (tabBg.activeInHierarchy == true) {
            // 通常の所属国選択

            window = Instantiate(windowPrefab).GetComponent<ConfirmWindow>();
            string toptext = m_player.myCountry.countryName;
            string midtext = "所属国を「" + toptext + "」にしました";
            string bottext = "所属国を決定";
            window.Init(midtext, ConfirmWindow.Type.OK, bottext);
            // Goes back to the directory that AskWithWindow stored before the defection prompt.
            m_tabView.ExecuteNodeAction(directryNameBeforeProcedure.ToString());
            myPageMenu.DeleteMap();
        }
        else {
            // チュートリアル時の所属国選択
            tabBg.SetActive(true);
            m_tabView.ExecuteNodeAction("TabView", true, true);
            playerStatusWindow.transform.FindChild("Country").gameObject.SetActive(true);
            tutorialSet.GetComponent<TutorialSet>().Remove();
            inTutorial = false;
            loginBonusCheckFlagForce = true;
            FileController.Save<bool>(SD_TUTORIAL_COMPLETE, true);
            NotEditor.Debug.Log("チュートリアル完了");
        }
        // Cleared after both branches, so a later call without AskWithWindow does not reuse an old
        // directory.
        directryNameBeforeProcedure = new StringBuilder(string.Empty);
    }

    /// <summary>
    /// Opens the confirmation window for a paid action. prevDirName is kept for DisplayNewCountry.
    /// Types not handled below still open a window, with cost 0, count 0 and empty text.
    /// </summary>
    public void AskWithWindow(ConfirmWindow.Type windowType, string prevDirName = "")
    {
        directryNameBeforeProcedure = new StringBuilder(prevDirName);

        window = Instantiate(windowPrefab);
        int currentElementToExpand = 0;	// 増加させるユニット数 or アイテム数
        int ralmerexPiece = 0;                 // 消費する「榛名のかけら」
        StringBuilder text = new StringBuilder(string.Empty);
        StringBuilder title = new StringBuilder(string.Empty);

        if (windowType == ConfirmWindow.Type.Defection)
        {
			// 所属国を変更する場合
			ralmerexPiece = 1;
			
			// メッセージ生成
			title = new StringBuilder("離反");
			// For Defection, text holds the first sentence. The two strings below are written
			// straight into child labels 7 and 11, whose indices depend on the prefab's hierarchy
			// order.
			text = new StringBuilder("「榛名のかけら」を" + ralmerexPiece.ToString() + "つ使用して");
			string title2 = "所属国を変更します。";
			string text2 = "離反をおこないますか？";
			UILabel label = window.transform.GetChild(2).GetComponent<UILabel>();	// タイトル
			label.transform.localPosition = new Vector3(0f, 40f);
			label.fontSize = 26;
			label.spacingX = -3;
			label = window.transform.GetChild(7).GetComponent<UILabel>();	// 本文
			label.transform.localPosition = new Vector3(0f, 26f);
			label.enabled = true;
			label.fontSize = 30;
			label.spacingX = -2;
			label.text = title2;
			label = window.transform.GetChild(11).GetComponent<UILabel>();	// オプション
			label.enabled = true;
			label.transform.localPosition = new Vector3(0f, -7f);
			label.fontSize = 26;
			label.spacingX = -3;
			label.text = text2;
        }
        else if (windowType == ConfirmWindow.Type.ExpandUnitCapacity)
        {
            // 「榛名のかけら」
            ralmerexPiece = 1;
            // 増やすユニット数をセット
            currentElementToExpand = 5;
            // メッセージ生成
            text = new StringBuilder("「榛名のかけら」を" + ralmerexPiece.ToString() + "つ使用してユニット所持数を\n" + currentElementToExpand.ToString() + "人増やします。\nよろしいですか？");
            title = new StringBuilder("ユニット枠拡張");
        }
        else if (windowType == ConfirmWindow.Type.ExpandItemCapacity)
        {
            // 「榛名のかけら」
            ralmerexPiece = 1;
            // 増やすアイテム数をセット
            currentElementToExpand = 5;
            // メッセージ生成
            text = new StringBuilder("「榛名のかけら」を" + ralmerexPiece.ToString() + "つ使用してアイテム所持数を\n" + currentElementToExpand.ToString() + "個増やします。\nよろしいですか？");
            title = new StringBuilder("アイテム枠拡張");
        }
        else if (windowType == ConfirmWindow.Type.Charge)
        {
            // 「榛名のかけら」
            ralmerexPiece = 1;
            // Cleared before the recovery confirmation opens; the flag itself is used outside this
            // code.
            isChargeStamina = false;
            // メッセージ生成
            text = new StringBuilder("「榛名のかけら」を" + ralmerexPiece.ToString() + "つ使用して\n兵糧を全回復させます。\nよろしいですか？");
            title = new StringBuilder("兵糧回復");
        }

        // Cost and count go into Init as values, so the window can show them and act on the chosen
        // type.
        window.Init(ralmerexPiece, currentElementToExpand, text.ToString(), windowType, title.ToString());
    }
    
    #region ユーティリティ

    /// <summary>
    /// Restores player state from saved files and from m_player.data. Steps run in order: deck
    /// index, country, saved piece set, decks, searches, hidden-area limits, then the challenge
    /// timer.
    /// </summary>
    void LoadPlayerData()
    {
        string json = string.Empty;

        m_player.curDeckIndex = FileController.Load<int>(SD_CURRENT_DECK);
        m_player.myCountry = new Country (m_player.data.shozoku_koku);
        // Clamps the country index to 0..7. For example, 9 becomes 7 and -1 becomes 0.
        if (m_player.myCountry.index > 7) {
            m_player.myCountry.index = 7;
        } else if (m_player.myCountry.index < 0) {
            m_player.myCountry.index = 0;
        }

        // はるなのかけら
        json = FileController.Load<string>(SD_RALMEREX_SET);
        if (!string.IsNullOrEmpty(json))
        {
            List<int> ralmerexIds = Newtonsoft.Json.JsonConvert.DeserializeObject<List<int>>(json);
            if (ralmerexIds != null)
            {
                NotEditor.Debug.LogWarning("SD_RALMEREX_SET: " + ralmerexIds.Count);

                // Each saved id is turned into an item object through GetItem, in the saved order.
                m_player.ralmerexInSet = (ralmerexIds.ConvertAll(id => m_player.GetItem(id)));
            }
        }

        // 部隊編成情報の読み込み
        LoadDeckData();

        #region 捜索情報
        // 捜索情報
        if (m_player.data.sousaku != null)
        {
            NotEditor.Debug.LogWarning("捜索: " + m_player.data.sousaku.Count);
            // Each search record from the player data becomes a SearchInfo. When the data has
            // none, an empty list is set so later Add and search calls have a list to work on.
            m_player.searchInfoList = m_player.data.sousaku.ConvertAll(
                sousaku => new PlayerOutgame.SearchInfo(sousaku));
        }
        else
        {
            NotEditor.Debug.LogWarning("捜索が見つかりません。");
            m_player.searchInfoList = new List<PlayerOutgame.SearchInfo>();
        }

        // 秘境
        json = FileController.Load<string>(SD_UNEXPLORED_TIME);
        // Only null counts as missing here; the loaded string is deserialized as is, and the list
        // it produces is read right away.
        if (json != null)
        {
            m_player.unexploredLimits = Newtonsoft.Json.JsonConvert.DeserializeObject<List<PlayerOutgame.UnexploredLimit>>(json);
            NotEditor.Debug.LogWarningFormat("秘境: {0}", m_player.unexploredLimits.Count);
            foreach (PlayerOutgame.UnexploredLimit limit in m_player.unexploredLimits)
            {
                NotEditor.Debug.LogFormat("秘境[{0}] {1} ({2})", limit.quest_id, limit.limitTimeStr, limit.limit_second);
            }
        }
        else
        {
            NotEditor.Debug.LogWarning("秘境が見つかりません。");
            m_player.unexploredLimits = new List<PlayerOutgame.UnexploredLimit>();
        }
        #endregion

        #region チャレンジモード
        // チャレンジモード
        if (m_player.data.challenge != null)
        {
            NotEditor.Debug.LogWarning("チャレンジモード: " + m_player.data.challenge);
            // The challenge expiry is cast to ExpireTime. With no challenge data the timer is set
            // from 0.
            m_player.challenge_time = (ExpireTime)(m_player.data.challenge.expire_limit);
        }
        else
        {
            NotEditor.Debug.LogWarning("チャレンジモードが見つかりません。: challenge");
            m_player.challenge_time = (ExpireTime)(0);
        }
        #endregion
    }

    #endregion

    #region 編成と武将の処理

    /// <summary>
    /// Remembers which slot and which deck (the deck centred in the deck view) are being edited,
    /// then opens the matching general selection screen. Requires the deck view to be present.
    /// </summary>
    public void MoveToGeneralSelectForDeck(int generalNodeIndex)
    {
        DeckView dv = GameObject.Find ("DeckView(Clone)").GetComponent<DeckView>();
        currentDeckSlotSelection = generalNodeIndex;
        m_player.curDeckIndex = dv.deckIndexCenter;
        General general = m_player.GetGeneralInDeck(
            m_player.curDeckIndex, currentDeckSlotSelection);

        NotEditor.Debug.LogFormat("MoveToGeneralSelectForDeck: page={0}, slot={1}, deck={2}, general={3}",
            cur_page,
            currentDeckSlotSelection,
            m_player.curDeckIndex,
            general);

        // On the quest page the current directory picks the conquer, unexplored or normal quest
        // edit screen. Pages other than deck, quest and other open nothing.
        if (cur_page == PAGE.DECK)
        {
            m_tabView.ExecuteNodeAction("GeneralSelect");
        }
        else if (cur_page == PAGE.QUEST)
        {
            if (curDirectoryName.ToString() == "ChooseDeck_conquer") {
                m_tabView.ExecuteNodeAction("EditDeckBeforeConquer");
            }
            else if (curDirectoryName.ToString() == "ChooseDeck_unexplored") {
                m_tabView.ExecuteNodeAction("EditDeckBeforeUnexplored");
            }
            else {
                m_tabView.ExecuteNodeAction("EditDeckBeforeQuest");
            }
        }
        else if (cur_page == PAGE.OTHER)
        {
            m_tabView.ExecuteNodeAction("EditDeckForChallenge");
        }
    }

    /// <summary>
    /// generalを編成。
    /// </summary>
    /// <param name="generalBoxIndex">General box index.</param>
    public void SetGeneralToDeck(int generalBoxIndex, bool saveAtEnd = true)
    {
        // Uses the deck and slot recorded by MoveToGeneralSelectForDeck. A negative
        // generalBoxIndex passes null to SetGeneral.
        int deckIndex = m_player.curDeckIndex;
        int slotIndex = currentDeckSlotSelection;
        General criteriaGeneral = (generalBoxIndex >= 0) ?
            m_player.general_box[generalBoxIndex] : null;
        Deck deck = m_player.decks [deckIndex];

        deck.SetGeneral (slotIndex, criteriaGeneral);

        // サーバーにセーブ
        CorrespondenceManager.StUnit[] atsu = new CorrespondenceManager.StUnit[deck.generals.Count];
        for (int i = 0; i < atsu.Length; ++i)
        {
            CorrespondenceManager.StUnit unit = deck.generals[i].unit_data;
            atsu[i] = unit;
        }

        // Only deck 0 sends its team and leader. The leader index is always 0, and the leader unit
        // id is taken from slot 0 after this change.
        if (deckIndex == 0) {
            int leaderIndexForServer = 0;
            CorrespondenceManager.TeamInfo ti = new CorrespondenceManager.TeamInfo();
            ti.unit = atsu;
            ti.leader = leaderIndexForServer;
            ti.id = m_player.data.id;
            StartCoroutine(cm.SetTeam(ti));

            // 主武将の交換
            General leaderGeneral = m_player.decks[0].generals[0];
            if (leaderGeneral != null)
            {
                m_player.data.leader_unit_id = leaderGeneral.unit_data.unit_id;

                CorrespondenceManager.LeaderParam param = new CorrespondenceManager.LeaderParam();
                param.id = m_player.data.id;
                param.leader_unit_id = leaderGeneral.unit_data.unit_id; 
                StartCoroutine(cm.SetLeaderUnit(
                    param,
                    (CorrespondenceManager.ErrorInfo res) => {
                        NotEditor.Debug.Log(res);
                    }));
            }
        }

        // 武将の更新を行う
        CorrespondenceManager.StUnitData unitData = new CorrespondenceManager.StUnitData();
        unitData.id = m_player.data.id;
        // Every general in the box is sent, not only those in this deck. When saveAtEnd is false
        // an empty situation is passed on.
        foreach (General gene in m_player.general_box)
        {
            unitData.unit_data.Add(gene.unit_data);
        }
        StartCoroutine(cm.UpdateGeneral(
            unitData,
            (CorrespondenceManager.ErrorInfo obj) => {
                ReceiveResult_UpdateGeneral(
                    obj, (saveAtEnd == true) ? "SetGeneralToDeck" : string.Empty
                );
            }
        ));
    }

    /// <summary>
    /// Opens the clear-deck confirmation. Its ClearDeck type is the choice that leads to ClearDeck.
    /// </summary>
    public void AskForClearDeck()
    {
        window = Instantiate(windowPrefab).GetComponent<ConfirmWindow>();

        string gonkoku = m_player.myCountry.countryName;
        string tontext = "この部隊の編成をクリアします。\nよろしいですか？";
        string midtext = "編成クリア";
        window.Init(
            0, 0, tontext, ConfirmWindow.Type.ClearDeck, midtext
        );
    }

    public void ClearDeck()
    {
        int deckIndex = m_player.curDeckIndex;
        Deck deck = m_player.decks[deckIndex];
        NotEditor.Debug.LogFormat ("ClearDeck: {0}, {1}", deckIndex, deck);

        CorrespondenceManager.StUnitData unitData = new CorrespondenceManager.StUnitData();
        unitData.id = m_player.data.id;

        // Non-empty generals are collected before the deck is cleared, so the update names the
        // generals that were in the deck.
        foreach (General gene in deck.generals)
        {
            if (gene.isEmpty == false)
            {
                unitData.unit_data.Add(gene.unit_data);
            }
        }

        // ゲーム内部の処理
        if (deckIndex == 0)
        {
            // メイン部隊：主人公武将は残します。
            General mainGene = deck.generals[0];
            deck.Clear();
            deck.SetGeneral(0, mainGene);
        }
        else
        {
            // 出陣武将すべてをはずします。
            deck.Clear();
        }

        // 武将の更新を行う
        StartCoroutine(cm.UpdateGeneral(
            unitData,
            (CorrespondenceManager.ErrorInfo obj) => {
                ReceiveResult_UpdateGeneral(obj, "ClearDeck");
            }
        ));
    }

    /// <summary>
    /// Lets callers yield until the general update reply has been handled, unlike the
    /// fire-and-forget calls above.
    /// </summary>
    public IEnumerator UpdateGeneral(CorrespondenceManager.StUnitData param, string situation = "", List<General> generals = null)
    {
        yield return StartCoroutine(
            cm.UpdateGeneral(
                param,
                (CorrespondenceManager.ErrorInfo obj) =>
                {
                    ReceiveResult_UpdateGeneral(obj, situation, generals);
                }
            ));
    }

    #endregion
}

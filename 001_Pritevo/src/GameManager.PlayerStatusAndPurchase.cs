/*
 * Central in-game controller that turns server replies and player actions into changes to the
 * shared m_player state and the matching UI. Startup runs GetPlayerId, then GetPlayerStatus, which
 * fills player data, generals and items, re-sends pending store purchases and either resumes the
 * tutorial or opens the normal home flow. Purchases move through PurchaseProduct, the store
 * success or failure callbacks and ReceiveResult_PurchaseProduct. Each purchase is saved to
 * encrypted local storage first and removed only after the server answers. The dark-screen helpers
 * share the single darkScreen field, so DarkOut and HalfDark create one only when none exists and
 * ClearDark removes it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Pritevo.Audio;
using Pritevo.MasterDataManager;
using Pritevo.SceneParameter;
using Pritevo.Utility;
using Store;
using Newtonsoft.Json;
using Debug = Pritevo.Utility.NotEditor.Debug;

public partial class GameManager : MonoBehaviour
{
    #region Functions
    /* サーバーとのやり取り全般を統合した帰り値を処理するプログラム */
    public void ReceiveResult_UpdateGeneral(CorrespondenceManager.ErrorInfo err_info, string situation = "", List<General> generals = null)
    {
        // situationで分岐
        switch (situation)
        {
            // A deck change is echoed by refreshing whichever deck view belongs to the current
            // page, so the same server reply serves the deck tab, the pre-quest deck choice and
            // the challenge deck choice.
            case "SetGeneralToDeck":
                AudioManager.Instance.playSE(FileName.se["acceptDeck"], 1.0f, 0f);
                // デッキの状態をアップデート

                if (cur_page == PAGE.DECK)
                {
                    // Re-runs the "Deck" node action so the tab shows the deck as the server now
                    // has it.
                    m_tabView.ExecuteNodeAction("Deck", false, true);
                }
                else if (cur_page == PAGE.QUEST)
                {
					// The node is picked from the current directory: "EditDeckBeforeQuest" gives
					// "ChooseDeck_quest", "EditDeckBeforeConquer" gives "ChooseDeck_conquer", and
					// any other directory falls through to "ChooseDeck_unexplored".
					string nodeName = curDirectoryName.ToString() == "EditDeckBeforeQuest" ? "ChooseDeck_quest" : curDirectoryName.ToString() == "EditDeckBeforeConquer" ? "ChooseDeck_conquer" : "ChooseDeck_unexplored";
					m_tabView.ExecuteNodeAction(nodeName, false, true);
                }
                else if (cur_page == PAGE.OTHER)
                {
                    m_tabView.ExecuteNodeAction("SelectDeckForChallenge", false, true);
                }
                break;
            case "ChangeEquipment":
            case "ChangeEquipment_cursed":
                // The "_cursed" suffix is the only thing that separates the two equipment
                // situations; the detail window gets it as a bool along with the updated generals.
                AudioManager.Instance.playSE(FileName.se["acceptEquipment"], 1.0f, 0f);
                // 武将詳細の状態をアップデート
                GameObject.Find("GeneralDetailWindow(Clone)").GetComponent<GeneralDetailWindow>().AnnounceChangeEquipment(situation.Contains("_cursed"), generals);
                break;
            case "getSearchResult":
                // Only the first general in the list is read; the caller must pass the searched
                // general at index 0.
                General gen = generals[0];
                PlayerOutgame.SearchInfo info = new PlayerOutgame.SearchInfo();
                // Finds the pending search entry for this general by unit id; if none matches, the
                // freshly created SearchInfo is used instead.
                foreach (PlayerOutgame.SearchInfo i in m_player.searchInfoList)
                {
                    if (i.general_id == gen.unit_data.id)
                    {
                        info = i;
                        break;
                    }
                }
                SearchResultManager.Info sInfo = new SearchResultManager.Info();
                sInfo.exp       = info.stSousaku.exp;
                sInfo.zeni      = info.stSousaku.zeni;
                sInfo.item_id   = info.stSousaku.item_id;
                sInfo.quest_id  = info.stSousaku.quest_id;
                sInfo.lv        = gen.lv;
                // lvPrev must be read before tmp is replaced on the next line, or the result
                // screen could not show the level before and after the search.
                sInfo.lvPrev    = gen.tmp.lvPrev;
                sInfo.general   = gen;
                // Resetting tmp and storing the current level makes the next level-up comparison
                // start from this level.
                gen.tmp = new General.TmpParam();
                gen.tmp.lvPrev = gen.lv;

                /* 捜索中だった武将を捜索待機リスト(searchInfoList)から削除する */
                int idDelete = gen.unit_data.id;
                // Walks backwards so RemoveAt does not shift entries that are still to be checked;
                // entries whose general_id is 0 are dropped as well.
                for (int i = m_player.searchInfoList.Count - 1; i >= 0; i--)
                {
                    PlayerOutgame.SearchInfo t = m_player.searchInfoList[i];
                    if (t.general_id == idDelete || t.general_id == 0)
                    {
                        m_player.searchInfoList.RemoveAt(i);
                    }
                }
                GameObject searchHome;
                // The search home window is told to refresh only if it is open at the moment.
                if ((searchHome = GameObject.Find("SearchHomeWindow(Clone)")) != null)
                {
                    searchHome.GetComponent<SearchHomeWindow>().NeedUpdate();
                }
                searchMenu.ShowExpressionOfSearchResult(sInfo);
                break;
            // Reloads the open DeckView so the emptied deck is redrawn.
            case "ClearDeck":    
                int nDeck = m_player.curDeckIndex;
                Deck curDeck = m_player.decks[nDeck];
                GameObject.Find("DeckView(Clone)").GetComponent<DeckView>().Reload();
				break;
            default:
                break;
        }
    }

    /// <summary>
    /// Commits the edited ralmerex set, writes the ids of ralmerexInSet to local storage, and returns
    /// to the ralmerex home node if the "SetRalmerex" object is present.
    /// </summary>
    public void SaveRalmerexSet()
    {
        Debug.LogWarningFormat("SaveRalmerexSet: {0}, {1}/{2}",
                               m_player.curDeckIndex, DeckMenu.tempRalmerexSet.Count, m_player.max_ralmerexSet);

        m_player.curRalmerexSet = DeckMenu.tempRalmerexSet;
        DeckMenu.tempRalmerexSet.Clear();

        // Empty slots are written as id 0, so the saved list keeps one entry per slot; for
        // example, slots [A(id 12), null, B(id 7)] are saved as [12,0,7].
        List<int> newRalmerexSet = m_player.ralmerexInSet.ConvertAll(ralmerex => ralmerex != null ? ralmerex.item_data.id : 0);
        string saveText = JsonConvert.SerializeObject(newRalmerexSet);
        FileController.Save (SD_RALMEREX_SET, saveText);
        
        GameObject curRalmerexSet = GameObject.Find("SetRalmerex");
        if (curRalmerexSet != null)
        {
            curRalmerexSet.GetComponent<TabNode>().MoveToRalmerexHome();
        }
    }
    /// <summary>
    /// Drops the pending edits in DeckMenu.tempRalmerexSet without saving anything.
    /// </summary>
    public void RevertRalmerexSet()
    {
        DeckMenu.tempRalmerexSet.Clear();
    }
    /// <summary>
    /// Picks harunas automatically: takes the harunas usable with the current deck, shuffles them,
    /// fills the temp set, saves it right away and reloads the ralmerex view.
    /// </summary>
    public void RandomRalmerexSet()
    {
        List<Item> lst = m_player.ralmerexForDeck(m_player.curDeck);
        Debug.LogFormat("おまかせ: {0}/{1}", m_player.ralmerexInSet.Count, lst.Count);

        lst = PlayerOutgame.shuffleItems(lst, 30);
        DeckMenu.tempRalmerexSet.Clear();
        foreach (Item ralmerex in lst)
        {
            DeckMenu.tempRalmerexSet.Add(ralmerex);
        }
        SaveRalmerexSet();
        GameObject.Find("RalmerexView(Clone)").GetComponent<RalmerexView>().Reload(true);
    }

    /// <summary>
    /// Builds the five decks from each general's butai_no and butai_slot strings; new decks are
    /// appended, so this should run once per fresh m_player.
    /// </summary>
    public void LoadDeckData()
    {
        int count_fill_deck = 5;
        for (int i=0; i<count_fill_deck; ++i)
        {
            Deck deck = new Deck(i);
            m_player.decks.Add(deck);
        }

        foreach (General deck_gen in m_player.general_box)
        {
            // Generals with no deck membership are skipped before any indexing; otherwise both
            // strings are read at positions 0 to 4, so each needs at least five characters.
            if (String.IsNullOrEmpty(deck_gen.unit_data.butai_no) || deck_gen.unit_data.butai_no == "00000")
            {
                continue;
            }
            else if (String.IsNullOrEmpty(deck_gen.unit_data.butai_slot))
            {
                // A general in some deck but without slot data is treated as slot 0 in every deck.
                deck_gen.unit_data.butai_slot = "00000";
            }
            for (int i=0; i<count_fill_deck; ++i)
            {
                // Character i of butai_no marks membership of deck i, and character i of
                // butai_slot gives the slot; for example, butai_no "01001" with butai_slot "03002"
                // puts the general in slot 3 of deck 1 and slot 2 of deck 4.
                if (deck_gen.unit_data.butai_no[i] == '1')
                {
                    char c = deck_gen.unit_data.butai_slot[i];
                    int slot = int.Parse(c.ToString());
                    m_player.decks[i].SetGeneral(slot, deck_gen);
                }
                else continue;
            }
        }
    }
    /// <summary>
    /// Linear search of general_box by unit id; returns null after logging when no general matches.
    /// </summary>
    General SearchGeneralByUID(int uid)
    {
        for (int i=0; i<m_player.general_box.Count; ++i)
        {
            General g = m_player.general_box[i];
            if (g.unit_data.id == uid)
            {
                return g;
            }
        }
        
        Debug.Log("no general of uid:" + uid.ToString() + "is found."); 
        return null;
    }
    public GameObject tabBg
    {
        get { return _tabBG; }
    }

    /* ダークスクリーン(画面を黒くするやつ)を消して黒くする関数
     * フェードインしてから黒くしたり、一瞬で黒くする時に使う
     */
    public void DarkOut(bool withFade = true)
    {
        // Passes 2.0 to the float overload for the fade case and 0 otherwise.
        DarkOut(withFade ? 2.0f : 0);
    }
    /// <summary>
    /// Makes sure exactly one dark screen exists and is stored in darkScreen.
    /// </summary>
    public void DarkOut(float dur)
    {
        Debug.Log("DarkOut: " + darkScreen);
        // すでにDarkスクリーンがあるなら追加しない
        if ( darkScreen != null )
        {
            Debug.Log("There's alraedy another darkScreen!");
            return;
        }
        GameObject another = null;
        // A "DarkScreen2(Clone)" already in the scene is adopted instead of creating a second one.
        if ((another = GameObject.Find("DarkScreen2(Clone)")) != null)
        {
            darkScreen = another.GetComponent<DarkScreen>();
        }
        else
        {
            darkScreen = Instantiate(darkScreenPrefab).GetComponent<DarkScreen>();
            // A new screen goes under "DarkScreenLayer3" at the origin, scaled by 100.
            AdjustForUI(darkScreen.transform, GameObject.Find ("DarkScreenLayer3").transform, Vector3.zero, Vector3.one * 100f);
        }
    }

    /* 半分暗くする関数 */
    public void HalfDark()
    {
        Debug.Log("HalfDark: " + darkScreen);
        // すでにDarkスクリーンがあるなら追加しない
        if ( darkScreen == null )
        {
            // ダークスクリーンを作成して配置
            darkScreen = Instantiate(darkScreenPrefab).GetComponent<DarkScreen>();
            darkScreen.transform.SetParent(GameObject.Find("DarkScreenLayer3").transform);
            darkScreen.transform.localPosition = Vector3.zero;
            // Alpha 0.5 and depth 0 make the half-dark overlay sit at the bottom of its layer.
            darkScreen.m_alpha = 0.5f;
            darkScreen.GetComponent<UIWidget>().depth = 0;
        }
    }

    /* 「暗くなる」ダークスクリーンを消すために使われてる */
    public void ClearDark()
    {
        // Does not reset darkScreen; the later null checks in DarkOut and HalfDark depend on the
        // destroyed object reading as null.
        if (darkScreen != null)
        {
            NGUITools.Destroy(darkScreen.gameObject);
        }
    }

    /* チュートリアルシート消す関数 */
    public void UnloadTutorial()
    {
        // Releasing the prefab reference lets UnloadUnusedAssets free it; StartTutorial
        // instantiates this prefab, so it has to run before this.
        if (tutorialSetPrefab == null)
        {
            return;
        }
        tutorialSetPrefab = null;
        Resources.UnloadUnusedAssets();
    }
    /* チュートリアルスタート */
	public void StartTutorial()
	{
        // Any dark screen still up is faded out and deleted before the tutorial sheet appears.
        if (darkScreen != null)
        {
            darkScreen.FadeInAndDelete(2.0f, 0.25f, true);
        }
		tabBg.SetActive(true);
        tutorialSet = Instantiate(tutorialSetPrefab);
        // The tutorial sheet is placed under the "Notification" object with unit scale; inTutorial
        // marks the tutorial as running.
        tutorialSet.transform.SetParent(GameObject.Find("Notification").transform);
        tutorialSet.transform.localScale = Vector3.one;
        inTutorial = true;
	}

    /* おみくじスタート */
    public void StartOmikuji()
    {
        if (darkScreen != null)
        {
            darkScreen.FadeInAndDelete(2.0f, 0.25f, true);
        }
        // The fortune draw is requested without waiting, so omikujiDraw_rv may still be unset
        // while the omikuji sheet is already showing.
        StartCoroutine(cm.GetOmikujiDraw(m_player.data.id, res =>
        {
            omikujiDraw_rv = res;
        }));
        tabBg.SetActive(true);
        omikujiSet = Instantiate(omikujiSetPrefab);
        omikujiSet.transform.SetParent(GameObject.Find("Notification").transform);
        omikujiSet.transform.localScale = Vector3.one;
        inOmikuji = true;
    }

    public int TypeLoginBonus()
    {
        // Returns the login bonus "special" value from the loaded login bonus data.
        return loginBonusData.special;
    }

    /* ログインボーナスを表示する関数 */
    public void DisplayNextLoginBonus ()
    {
        // Clears the current ConfirmWindow reference and builds a new window on the announce layer
        // showing tomorrow's bonus.
        ConfirmWindow.current = null;
        window = Instantiate(windowPrefab).GetComponent<ConfirmWindow>();
        AdjustForUI(window.transform, announceLayer);

        // 明日のボーナス内容
        StringBuilder next_item_info = new StringBuilder("Undefined");

        // next_item_id 0 leaves the text "Undefined", -1 means coins, and any other value is
        // looked up in the item master; for example, -1 with next_item_num 500 gives "500 銭".
        if (loginBonusData.next_item_id != 0)
        {
            if (loginBonusData.next_item_id == -1)
            {
                // 銭
                next_item_info = new StringBuilder(loginBonusData.next_item_num.ToString() + " 銭");
            }
            else
            {
                // 品
                for (int i = 0; i < MasterData.item.count; ++i)
                {
                    // If no master item has this id, the text stays "Undefined".
                    if (MasterData.item[i].id == loginBonusData.next_item_id)
                    {
                        next_item_info = new StringBuilder("「" + MasterData.item[i].name + "」x" + loginBonusData.next_item_num.ToString());
                        break;
                    }
                }
            }                
        }

        
        // 表示メッセージの作成
        string addMessage   = "明日のボーナス";
        string firstMessage = "明日は";
        string nameItem     = next_item_info.ToString();
        string endMessage   = "が貰えます\nお楽しみに！";
        
        
        string[] displayInfomation  = loginBonusData.login_news_info.ToArray();

        // 表示するログイン情報があるかどうか
        if (displayInfomation.Length > 0 )
        {
            window.Init(firstMessage, ConfirmWindow.Type.LoginInfoFromNextLoginBonus, addMessage);
        }
        else
        {
            window.Init (firstMessage, addMessage);
        }

        // ラベルの配置と表示内容を調整
        window.transform.GetChild(2).localPosition = new Vector3(0f, 50f);
        UILabel label = window.transform.GetChild(2).GetComponent<UILabel>();
        label.fontSize = 30;
        label.spacingX = -2;
        label = window.transform.GetChild(12).GetComponent<UILabel>();
        label.transform.localPosition = new Vector3(0f, 22f);
        label.enabled = true;
        label.fontSize = 40;
        label.spacingX = -1;
        label.text = nameItem;
        label = window.transform.GetChild(10).GetComponent<UILabel>();
        label.enabled = true;
        label.fontSize = 30;
        label.spacingX = -2;
        label.text = endMessage;
    }

    /* ログイン時にお知らせを表示する関数 */
    public void DisplayLoginInfo()
    {
        string[] displayInfomation = loginBonusData.login_news_info.ToArray();

        // 表示するお知らせがあるなら、表示するか！
        if (displayInfomation.Length > 0 && login_info_num > login_into_count && !login_info_view)
        {
            ConfirmWindow.current = null;
            window = Instantiate(windowPrefab).GetComponent<ConfirmWindow>();
            AdjustForUI(window.transform, announceLayer);

            window = Instantiate(windowPrefab);
            string message = displayInfomation[login_into_count];
            login_into_count++;
            // For example, with login_info_num 3, the first two calls use type LoginInfo and the
            // third uses LoginInfoEnd and sets login_info_view.
            if (login_info_num == login_into_count)
            {
                login_info_view = true;
                window.Init(message, ConfirmWindow.Type.LoginInfoEnd, "お知らせ");
            }
            else
            {
                window.Init(message, ConfirmWindow.Type.LoginInfo, "お知らせ");
            }
        }
    }

    /* ここから課金関係 */
    /* 課金ボタンが押されたときに呼ばれる関数 */
    public void PurchaseProduct(int id, string product_id)
    {
        Debug.LogWarningFormat("課金アイテム: {0} ({1})", id, product_id);
        // Forces the loading spinner on until the store reports success or failure, where it is
        // cleared again.
        CorrespondenceDisplay.isForceDispSpin = true;
        
        StoreManager.purchaseProduct(product_id);
    }

    /* 課金が成功した時に呼ばれる関数 */
    private void OnPurchaseSucceeded(StorePurchase purchase)
    {
        /* 課金情報を追加 */
        if (!m_player.store_purchase.Contains(purchase))
        {
            m_player.store_purchase.Add(purchase);
            string text = JsonConvert.SerializeObject(m_player.store_purchase);
            FileController.EncryptSave (SD_STORE_PURCHASE, text);
            Debug.LogWarning("課金情報追加: " + m_player.store_purchase.Count);
        }
        
        Debug.LogWarningFormat("課金成功: productId: {0}",
                               purchase.productId);
        
		// The master shop item is looked up by store product id, and its id is sent to the server
		// together with the receipt and signature.
		MdShopItem shopItem = MasterData.shop_item.forProductId(purchase.productId);

        CorrespondenceManager.PurchaseProduct purchaseParam = new CorrespondenceManager.PurchaseProduct();
        purchaseParam.shop_item_id = shopItem.id;
        purchaseParam.id = m_player.data.id;
        purchaseParam.product_id = purchase.productId;
        purchaseParam.receipt = purchase.receipt;
        purchaseParam.signature = purchase.signature;

        StartCoroutine(cm.PurchaseProductFunc(purchaseParam, (CorrespondenceManager.PurchaseProduct_rv res) =>
        {
            ReceiveResult_PurchaseProduct(purchase, res);
        }));
    }

    /* 何らかの理由で課金が失敗した時に呼ばれる関数 */
    private void OnPurchaseFailed(string error, int response)
    {
        Debug.LogWarningFormat("課金エラーorキャンセル: {0} ({1})", error, response);
        // Turns off the forced spinner; nothing is saved or sent for a failed or cancelled
        // purchase.
        CorrespondenceDisplay.isForceDispSpin = false;
    }

    private void OnPurchaseRestore(List<StorePurchase> purchaseList)
    {
        Debug.LogWarningFormat("課金復元: {0}件", purchaseList.Count);
        // Starts re-sending the given pending purchases one after another.
        StartCoroutine(PurchaseRestoreAsync(purchaseList));
    }

    /* 未送信の課金情報をサーバーへ順々に送る
     * 前の送信が返ってきてから次を送る */
    IEnumerator PurchaseRestoreAsync(List<StorePurchase> purchaseList)
    {
        foreach (StorePurchase purchase in purchaseList.ToArray())
        {
            // 順に送る
            Debug.LogWarningFormat("課金処理: {0}",
                                   purchase.productId);

            MdShopItem shopItem = MasterData.shop_item.forProductId(purchase.productId);

            CorrespondenceManager.PurchaseProduct purchaseParam = new CorrespondenceManager.PurchaseProduct();
            purchaseParam.shop_item_id = shopItem.id;
            purchaseParam.id = m_player.data.id;
            purchaseParam.product_id = purchase.productId;
            purchaseParam.receipt = purchase.receipt;
            purchaseParam.signature = purchase.signature;

            // Waiting for each request before starting the next keeps the sends strictly one at a
            // time and in list order.
            yield return StartCoroutine(cm.PurchaseProductFunc(purchaseParam, (CorrespondenceManager.PurchaseProduct_rv res) =>
            {
                PurchaseRestoreSucceeded(purchase, res);
            }));
        }
    }

    /// <summary>
    /// After a re-send is accepted, the purchase is consumed in the store and dropped from local
    /// storage.
    /// </summary>
    private void PurchaseRestoreSucceeded(StorePurchase purchase, CorrespondenceManager.PurchaseProduct_rv res)
    {
        Debug.LogWarningFormat("課金再送完了: {0}, {1}", purchase.productId, res);

        StoreManager.consumeProduct(purchase.productId);

        RemoveStorePurchase(purchase);

        // A positive ralmerex_pay from the server replaces the local paid-piece count outright.
        if (res.ralmerex_pay > 0)
        {
            m_player.ralmerexPiecePaid = res.ralmerex_pay;
        }
    }

    /// <summary>
    /// Removes the purchase from the pending list and rewrites the encrypted file; a purchase not
    /// in the list changes nothing.
    /// </summary>
    private void RemoveStorePurchase(StorePurchase purchase)
    {
        /* 課金情報を削除 */
        if (m_player.store_purchase.Contains(purchase))
        {
            m_player.store_purchase.Remove(purchase);
            string text = JsonConvert.SerializeObject(m_player.store_purchase);
            FileController.EncryptSave (SD_STORE_PURCHASE, text);
            Debug.LogWarning("課金情報削除: " + m_player.store_purchase.Count);
        }
    }

    public void ReceiveResult_PurchaseProduct(StorePurchase purchase, CorrespondenceManager.PurchaseProduct_rv res)
    {
        // The local record is dropped before the error check, so a purchase the server rejects is
        // not re-sent on the next start.
        RemoveStorePurchase(purchase);
        
        CorrespondenceDisplay.isForceDispSpin = false;
        
        if (res.err_no != 0)
        {
            Debug.LogError("課金APIエラー: " + res);
            return;
        }

        // A positive got_ralmerex_pay marks the purchase as paid pieces; otherwise it is coins, and
        // the count comes from got_zeni.
        bool paidItem = (res.got_ralmerex_pay > 0);

        int count = paidItem ? res.got_ralmerex_pay : res.got_zeni;

        int price = paidItem ? res.price_kinka : res.price_zeni;

        // For example, got_ralmerex_pay 0 and got_zeni 1000 adds 1000 to zeni, and the message reads
        // "銭を1000個購入しました。".
        if (paidItem)
        {
            m_player.ralmerexPiecePaid += count;
        }
        else
        {
            m_player.data.zeni += count;
        }

        // After the increment, a positive ralmerex_pay from the server overwrites the total with the
        // server's own count.
        if (res.ralmerex_pay > 0)
        {
            m_player.ralmerexPiecePaid = res.ralmerex_pay;
        }

        // Restored purchases are applied silently; only a live purchase shows the completion
        // window.
        if (!purchase.restore)
        {
            string itemName = paidItem ? "榛名のかけら" : "銭";
        
            window = Instantiate(windowPrefab);
            window.Init(itemName+"を"+count.ToString()+"個購入しました。", itemName+"購入完了");
        }
    }

    /// <summary>
    /// Marks the player as existing, copies the id from GetPlayerID, waits one frame, then loads
    /// the player's status from the server, which loads local player data and, for a player who
    /// has not finished the tutorial, starts it.
    /// </summary>
    public IEnumerator RegisterNewPlayer()
    {
        GetPlayerID.Instance.status = GetPlayerID.kStatus.ExistPlayer;
        m_player.data.id = GetPlayerID.Instance.id;
        yield return null;
        CorrespondenceManager.GachaItem param = new CorrespondenceManager.GachaItem();
        param.id = m_player.data.id;
        param.gacha_id = 1;
        yield return StartCoroutine(GetPlayerStatus(m_player.data.id));
    }

    /* プレイヤー名を設定する */
    public IEnumerator SetPlayerName (string newName, bool isTutorial = false)
    {
	   CorrespondenceManager.SetPlayerName param = new CorrespondenceManager.SetPlayerName();
       param.id = m_player.data.id;
       param.name = newName;
       Debug.Log("プレイヤーを登録 idは" + m_player.data.id);
       // The name is stored locally only after the server call has finished.
       yield return StartCoroutine(cm.SetPlayerNameFunc(param));

        // プレイヤー名保存
        m_player.data.name = newName;

		// During the tutorial the tutorial text moves on to its next step; outside it, the
		// PlayerName label is flagged to refresh if it exists.
		if (isTutorial)
		{
			// チュートリアルを進める
            if (tutorialSet != null)
            {
			    tutorialSet.GetComponent<TutorialSet>().AdvanceText(true);
            }
            else
            {
                Debug.LogWarning("チュートリアル関連オブジェクトがNull");
            }
		}
        else
        {
            GameObject playerName;
            if (( playerName = GameObject.Find("PlayerName") ) != null)
            {
                playerName.GetComponent<PlayerName>().needUpdate = true;
            }
        }
    }

    IEnumerator GetPlayerId (string playerUuid)
    {
        // Copies fake_id from GetPlayerID and then loads the status for GetPlayerID's id.
        fake_id = GetPlayerID.Instance.fake_id;
        yield return StartCoroutine(GetPlayerStatus(GetPlayerID.Instance.id));
    }


    /* プレイヤーの基本ステータスを取得する関数 */
    IEnumerator GetPlayerStatus (int playerId)
    {
        CorrespondenceManager.StPlayerData_rv result_player = null;
        IEnumerator coroutine = cm.GetPlayerStatus(playerId, res => result_player = res);
        
        yield return StartCoroutine (coroutine);

        if (result_player != null && result_player.player_data != null)
        {
            Debug.LogWarningFormat("プレイヤー情報を取得しました。: {0}",
                                   result_player.player_data.id);
        }


        if (result_player.player_data.unit_data == null || result_player.player_data.unit_data.Count == 0)
        {
            Debug.LogError("武将を一人も所持していません。");
        }

        // The server's player_data replaces m_player.data outright.
        m_player.data = result_player.player_data;

        // 課金情報の復元
        GameObject sm = GameObject.Find("SceneManager");
        if (MasterData.shop_item == null)
        {
            Debug.LogWarning("マスターデータが見つかりません。: MasterData.shop_item");
        }
        else if (sm == null)
        {
            Debug.LogWarning("SceneManagerが見つかりません。");
        }
        else
        {
            StoreManager storeManager = sm.GetComponent<StoreManager>();
            // Every product id in the shop master is registered with the StoreManager on
            // "SceneManager" before product data is requested.
            storeManager.productIds = MasterData.shop_item.data.ConvertAll(
                md => md.product_id).ToArray();
            storeManager.RequestProductData();
            Debug.LogWarning("課金アイテムを登録します。: " + storeManager.productIds.Length);
            
            string dataStr = null;
            // Reading or parsing the encrypted pending list is logged and otherwise ignored; a
            // missing or empty result becomes an empty list, so the re-send below always gets a
            // list.
            try
            {
                dataStr = FileController.DecryptLoad(SD_STORE_PURCHASE);
                m_player.store_purchase = JsonConvert.DeserializeObject<List<StorePurchase>>(dataStr);

            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
            }

            if (m_player.store_purchase == null)
            {
                m_player.store_purchase = new List<StorePurchase>();
            }
            Debug.LogWarningFormat("課金情報: {0}件", m_player.store_purchase.Count);
            OnPurchaseRestore(m_player.store_purchase);
        }

        // The server's timer values are converted to ExpireTime for the food and search-ticket
        // timers.
        m_player.hyourou_time = (ExpireTime)m_player.data.hyourou_time;
        Debug.LogWarningFormat("兵糧: {0}/{1}, {2}秒",
                               m_player.data.hyourou, m_player.hyourou_max, (int)m_player.hyourou_time);
        Debug.LogWarningFormat("捜索チケット: {0}/{1}, {2}秒",
                               m_player.data.sousaku_ticket, m_player.max_sousakuTicket, m_player.data.sousaku_ticket_time);

        m_player.sousaku_ticket_time = (ExpireTime)m_player.data.sousaku_ticket_time;
        if (result_player.player_data.unit_data != null)
        {
            General gen = null;
            for (int i = 0; i < result_player.player_data.unit_data.Count; i++)
            {
                // Each unit becomes a General created with -1 and is appended to general_box,
                // which is not cleared first.
                gen = new General(result_player.player_data.unit_data[i],-1);
                m_player.general_box.Add(gen);
            }
        }
        Debug.LogWarningFormat("リーダー武将: {0}", m_player.data.leader_unit_id);
        

        CorrespondenceManager.StItemData_del param = new CorrespondenceManager.StItemData_del();
        param.id = m_player.data.id;

        if (result_player.player_data.item_data != null)
        {
			Debug.LogFormat("player_data.item_data: {0}個, m_player.present_box={1}個",
			                result_player.player_data.item_data.Count, m_player.present_box.Count);
            for (int i = 0; i < result_player.player_data.item_data.Count; i++)
            {
                Item it = new Item(result_player.player_data.item_data[i]);
                // Items flagged is_present go to present_box and the rest to item_box; both are
                // appended to.
                if (it.is_present)
                {
                    m_player.present_box.Add(it);
                }
                else
                {
                    m_player.item_box.Add(it);
                }
            }
			Debug.LogFormat("m_player.item_box: {0}個, m_player.present_box={1}個",
			                m_player.item_box.Count, m_player.present_box.Count);
        }

        // The removal request is sent, and waited on, only when param lists ids to delete.
        if (param.del_item_id.Count > 0)
        {
            yield return StartCoroutine(cm.RemoveItem(param));
        }

        // Friend info is requested without waiting; its reply arrives later in
        // ReceiveResult_GetFriendInfo with situation "default".
        StartCoroutine(cm.GetFriendInfo("default"));
        LoadPlayerData();

        Debug.LogWarningFormat("捜索枠: {0}/{1}({2})", m_player.searchInfoList.Count, m_player.data.unit_search_max, m_player.max_sousakuSlot);
        SceneParameterArg_IngameToOutgame param_toOutgame = SceneParameter_IngameToOutgame.sceneParameter_ingameToOutgame;
        // Scene parameters from the in-game scene mean a return from battle, so its results are
        // handled instead of the login flow.
        if (param_toOutgame != null)
        {
            AnalyzeResultInfo();
        }
        else
        {
            bool tutorialIsComplete = FileController.Load<bool>(SD_TUTORIAL_COMPLETE);
            bool haveSomeExp = m_player.data.exp > 0;
            
            // チュートリアル終了時に死んで復帰したケースに対応
            if (!tutorialIsComplete && !haveSomeExp)
            {
                StartTutorial ();
                Debug.Log("チュートリアル復帰");
            }
            else
            {
                resulting = false;
                // A player who has not agreed to the contract gets the user-policy window first,
                // and the normal home start runs in its callback; otherwise it runs at once.
                if (m_player.data.agree_contract == 0)
                {
                    inUserPolicyWindow = true;
                    StartUserPolicyLoading(() =>
                    {
                        inUserPolicyWindow = false;
                        loginBonusCheck = true;
                        tabBg.SetActive(true);
                        AudioManager.Instance.playBGM(FileName.bgm["default"], 1.0f, 0f);
                    });
                }
                else
                {
                    loginBonusCheck = true;
                    tabBg.SetActive(true);
                    AudioManager.Instance.playBGM(FileName.bgm["default"], 1.0f, 0f);
                }
            }
        }
    }

    /* フレンド画面のデータを最新に更新する */
    public void ReceiveResult_GetFriendInfo (CorrespondenceManager.FriendInfo result, string situation = "default")
    {
        // All four friend lists are cleared before refilling, so each reply fully replaces them.
        m_player.friendRequest_box.Clear();
        m_player.friendCurrent_box.Clear();
        m_player.friendSent_box.Clear();
        m_player.friendFuture_box.Clear();
        
        Debug.LogWarningFormat("ReceiveResult_GetFriendInfo: ({0}) {1}/{2}/{3}/{4}",
                               situation,
                               result.friend_from.Length, result.friend_now.Length,
                               result.friend_to.Length, result.friend_future.Length);

        // maxLength is the longest of the four arrays; for example, lengths 2, 0, 3 and 1 give 3,
        // and the single loop copies every array in order.
        int maxLength = 0;
        maxLength = result.friend_from.Length > maxLength ? result.friend_from.Length : maxLength;
        maxLength = result.friend_now.Length > maxLength ? result.friend_now.Length : maxLength;
        maxLength = result.friend_to.Length > maxLength ? result.friend_to.Length : maxLength;
        maxLength = result.friend_future.Length > maxLength ? result.friend_future.Length : maxLength;
        
		for (int i = 0; i < maxLength; i++)
        {
            if (result.friend_from.Length > i)
            {
                //** 向こうから送られている
                m_player.friendRequest_box.Add(result.friend_from[i]);
            }
            if (result.friend_now.Length > i)
            {
                //** なかよし
                m_player.friendCurrent_box.Add(result.friend_now[i]);
            }
            if (result.friend_to.Length > i)
            {
                //** こっちから送ってる
                m_player.friendSent_box.Add(result.friend_to[i]);
            }
            if (result.friend_future.Length > i)
            {
                m_player.friendFuture_box.Add(result.friend_future[i]);
            }
		}

        // The situation chooses which screen is told about the new lists; "default" only updates
        // the data.
        switch(situation)
        {
            case "debug":
                GameObject.Find("DebAddFriend").GetComponent<TabNode>().AddAcceptedFriend();
                break;
            case "ranking":
                questMenu.SetFriendRanking();
                break;
            case "helper":
                questMenu.ViewHelperList();
                break;
            default:
                break;
        }
    }

    public void ReceiveResult_GetVersionInfo(CorrespondenceManager.VersionInfo result)
    {
        // Shows the app and asset versions in a plain window.
        window = Instantiate(windowPrefab);
        window.Init("AppVer : " + result.appli_version.ToString() + "\n AssetVer : " + result.asset_version.ToString(),
                        "NONE");
    }

	public void GetGachaList(Action<CorrespondenceManager.GachaList> callback)
	{
		// Forwards the server's gacha list to the caller's callback.
		StartCoroutine(cm.GetGachaList(res => callback.Invoke(res)));
    }

    public void TryGacha(CorrespondenceManager.StGacha gachaData)
    {
        // Until the tutorial is marked complete, no server draw happens: 5 free pieces are taken
        // and the effect shows the first general and the first Ralmerex item, so both boxes need at
        // least one entry.
        bool tutorialIsComplete = FileController.Load<bool>(SD_TUTORIAL_COMPLETE);
        if (!tutorialIsComplete)
        {
            // チュートリアル中は所持品を使った演出だけ見せる
            Debug.Log("ダミーガチャ: general_box=" + m_player.general_box.Count);
            m_player.ralmerexPieceFree -= 5;
            MdCharacter chara = m_player.general_box[0].mdChara;
            General general = m_player.general_box[0];
            Item ralmerex = TableView.FilterItemBox(m_player.item_box, Item.ItemType.Ralmerex)[0];
            StartCoroutine(gachaMenu.ShowGachaExpression(ralmerex, general));
        }
        else
        {
            StartCoroutine(GetGachaResult(gachaData));
        }
    }

    public void TryGacha10(CorrespondenceManager.StGacha gachaData)
    {
        // The ten-draw always goes to the server, whatever the tutorial state.
        StartCoroutine(GetGacha10Result(gachaData));
    }

    public void TryZeniGacha(CorrespondenceManager.StGacha gachaData)
    {
        // Coin gacha uses the same single-draw request as TryGacha does after the tutorial.
        StartCoroutine(GetGachaResult(gachaData));
    }

    void ReloadGachaList()
    {
        Debug.LogWarning("ガチャ情報を更新します。");
        // Finds the GachaMenu by object name rather than using the gachaMenu field, and asks it to
        // fetch the list again.
        GachaMenu gachaMenu = GameObject.Find("GachaMenu").GetComponent<GachaMenu>();
        gachaMenu.GetGachaList();
    }

    IEnumerator GetGachaResult(CorrespondenceManager.StGacha gachaData)
    {
        CorrespondenceManager.GachaItem param = new CorrespondenceManager.GachaItem();
        param.gacha_id = gachaData.id;
        param.id = (int)m_player.data.id;

        // Waits for the draw request, whose result goes to ShowGachaResult.
        yield return StartCoroutine(cm.GachaItemFunc(param, ShowGachaResult));

        // The gacha list is refetched only for draws that cost coins.
        if (gachaData.need_zeni > 0)
        {
            ReloadGachaList();
        }
    }
    #endregion
}

/*
 * Applies server replies to the local player model and then shows UI. Gacha replies overwrite the
 * currencies and add the drawn items, presents and generals before the gacha animation starts. The
 * login reply sets the holiday flag, compares the app version, stores the login bonus as a
 * present, and chooses between the bonus announcement and the update prompt. UseSupply checks a
 * scroll against the selected general's equipment, sends it through cm.UseItemFunc, and on success
 * replaces the general's data, removes the item and shows the result. A nonzero err_no ends each
 * flow after a window or a log.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Pritevo.MasterDataManager;
using Pritevo.Configurate;
using Pritevo.Audio;
using Pritevo.Utility;
using Debug = Pritevo.Utility.NotEditor.Debug;


public partial class GameManager : MonoBehaviour {

	/// <summary>
	/// Callback for a single gacha. Any nonzero err_no shows the same out-of-period message, with
	/// ReloadGachaList on accept, and leaves the player data untouched.
	/// </summary>
	void ShowGachaResult(CorrespondenceManager.GachaItem_rv res){
		if (res.err_no != 0) {
			Debug.LogError ("ガチャエラー: " + res);

			string message = string.Format("[ff0000]開催期間外のため\r\nガチャを実行できませんでした。"   );
			window 			= Instantiate (windowPrefab).GetComponent<ConfirmWindow> ();
			window.Init (message, ConfirmWindow.Type.ConfirmTokusei,"ガチャエラー", true );
			window.SetAcceptCallback (ReloadGachaList);
			return;
		}
		// Currencies are overwritten with the server's totals, not adjusted locally by the cost.
		m_player.data.ralmerex_free = res.ralmerex_free;
		m_player.data.ralmerex_pay = res.ralmerex_pay;
		m_player.data.zeni = res.zeni;

		Item item = new Item (res.item);
		Debug.Log ("ガチャアイテム: " + item);

		m_player.item_box.Add (item);

		if (res.own_item_present != null) {
			Item present = new Item(res.own_item_present);
			Debug.Log ("プレゼント: " + present);
			m_player.present_box.Add(present);
		}

		// Stays null unless a unit came back; the animation is then started with a null general.
		General general = null;
		if (res.own_unit != null) {
			Debug.Log ("武将と初期装備を所持品に追加した");
			if (res.own_unit != null) {
				general = new General (res.own_unit);
				m_player.general_box.Add (general);
			}
			// Weapon and armor are added only inside the own_unit branch, so they are ignored when
			// no unit is returned.
			if (res.own_item != null) {
				Item weapon = new Item (res.own_item);
				m_player.item_box.Add (weapon);
			}
			if (res.own_item_armor != null) {
				Item armor = new Item (res.own_item_armor);
				m_player.item_box.Add (armor);
			}

		}

		// Started only after every box is updated, so the animation sees the new contents.
		StartCoroutine (gachaMenu.ShowGachaExpression (item, general));
	}

	/// <summary>
	/// プレイヤーの10連ガチャ結果を取得
	/// </summary>
	/// <param name="gachaData">ガチャデータ</param>
	IEnumerator GetGacha10Result(CorrespondenceManager.StGacha gachaData){
		CorrespondenceManager.GachaItem param = new CorrespondenceManager.GachaItem ();
		param.gacha_id 	= gachaData.id;
		param.id		= m_player.data.id;

		// Waits for the request; the reply is applied in ShowGacha10Result, not here.
		yield return StartCoroutine (cm.GachaItemFunc (param, ShowGacha10Result));
	}

	/// <summary>
	/// Callback for the ten-pull gacha. Error handling matches the single draw. An empty items
	/// array logs and returns before the currencies are touched.
	/// </summary>
	void ShowGacha10Result(	CorrespondenceManager.GachaItem_rv res){
		if (res.err_no != 0) {
			Debug.LogError ("ガチャエラー: " + res);

			string message = string.Format("[ff0000]開催期間外のため\r\nガチャを実行できませんでした。"   );
			window 			= Instantiate (windowPrefab).GetComponent<ConfirmWindow> ();
			window.Init (message, ConfirmWindow.Type.ConfirmTokusei, "ガチャエラー", true );
			window.SetAcceptCallback (ReloadGachaList);
			return;
		}
		if (res.items == null || res.items.Length == 0) {
			Debug.LogError ("10連ガチャ結果が空");
			return;
		}

		if (res.own_item_present != null) {
			Item present = new Item(res.own_item_present);
			Debug.Log ("プレゼント: " + present);
			m_player.present_box.Add(present);
		}

		// The three lists stay parallel, one entry per drawn item at the same index. Example: ten
		// pulls with two units give ten generals entries, eight of them null.
		List<Item> items = new List<Item> ();
		List<int>  newIConIndex = new List<int> ();
		List<General> generals = new List<General> ();

		m_player.data.ralmerex_free = res.ralmerex_free;
		m_player.data.ralmerex_pay = res.ralmerex_pay;
		m_player.data.zeni = res.zeni;

		foreach (CorrespondenceManager.StGachaItem gachaItem in res.items) {
			Item item = new Item (gachaItem.item);
			Debug.Log ("ガチャアイテム: " + item);
			items.Add (item);

			// The new-item flag (1 or 0) is computed before this item is added to item_box on the
			// following lines.
			int type = m_player.IsNewItem (item) == true ? 1: 0;
			newIConIndex.Add (type);

			m_player.item_box.Add (item);
			if (gachaItem.own_unit != null) {
				General general = new General (gachaItem.own_unit);

				generals.Add (general);
				m_player.general_box.Add (general);
			} else {
				General general = null;
				generals.Add (general);
			}

			if (gachaItem.own_item != null) {
				Item weapon = new Item (gachaItem.own_item);
				m_player.item_box.Add (weapon);
			}
			if (gachaItem.own_item_armor != null) {
				Item armor = new Item (gachaItem.own_item_armor);
				m_player.item_box.Add (armor);
			}
		}
		StartCoroutine (gachaMenu.ShowGacha10Expression (items, newIConIndex, generals));
	}

    /// <summary>
    /// Adds every returned unit. When the box holds exactly one general after an add, that general
    /// is put into slot 0 of decks 0 to 4. This is done by switching curDeckIndex and
    /// currentDeckSlotSelection for each call and restoring both afterwards.
    /// </summary>
    public void ReceiveResult_AddGeneral(CorrespondenceManager.StUnitData_rv result, string situation, Item mdItem)
    {
        CorrespondenceManager.StUnit[] units = result.unit_data;

		General addGeneral = null;
		for (int i = 0; i < units.Length; i++) {
			addGeneral = new General (units[i]);
			m_player.general_box.Add (addGeneral);

			if (m_player.general_box.Count == 1) {
				int oldIndex = m_player.curDeckIndex;
				int oldSelection = currentDeckSlotSelection;
				currentDeckSlotSelection = 0;
				for (int deckIndex = 0; deckIndex < 5; deckIndex++) {
					m_player.curDeckIndex = deckIndex;
					SetGeneralToDeck (0, false);
				}
				m_player.curDeckIndex = oldIndex;
				currentDeckSlotSelection = oldSelection;
			}
		}

        // The situation string picks the follow-up; an unmatched value adds the generals and shows
        // nothing.
        if (situation == "tutorial")
        {
            StartTutorial();
        }
        else if (situation == "newGeneral")
        {
			MdCharacter character = General.GetMdCharacter (units[0].unit_id);

			// addGeneral is the last general created in the loop, so with several units only that
			// one is shown.
			StartCoroutine(gachaMenu.ShowGachaExpression (mdItem, addGeneral));


	    }
		else if (situation == "debug5"){
			window 			= Instantiate (windowPrefab).GetComponent<ConfirmWindow> ();
			window.Init ("武将×５", "NONE", true);
		}
		else if (situation == "debugAll"){
			window 			= Instantiate (windowPrefab).GetComponent<ConfirmWindow> ();
			window.Init ("全武将入手。", "NONE", true);
		}
	}

	/// <summary>
	/// Entries with item_id 601 are added to ralmerexPieceFree instead of item_box. If any were
	/// found, the player status is sent and the coroutine waits for that request.
	/// </summary>
	public IEnumerator DefaultCallback_AddItem(CorrespondenceManager.StItemData_rv result)
    {
		bool ralmerexPieceNumChanged = false;

		CorrespondenceManager.StItem[] items = result.item_data;

		Item item = null;
		for (int i = 0; i < items.Length; i++) {
			item = new Item (items [i]);

			if (item.item_data.item_id == 601) {
				m_player.ralmerexPieceFree += item.item_data.item_num;
				ralmerexPieceNumChanged = true;
			} else
				m_player.item_box.Add (item);
		}
		if (ralmerexPieceNumChanged) {
			yield return StartCoroutine (cm.SetPlayerStatus (m_player.data));
		}
	}

	/// <summary>
	/// Skips the login flow entirely until tutorial 1 has been watched.
	/// </summary>
	void CheckLoginBonus(){
		if (!OutgameTutorial.IsTutorialWatched (1)) {
			Debug.LogWarning ("ログインボーナスをスキップ");
			return;
		}

        Debug.LogWarning("CheckLoginBonus");

		// The reply is handled in ReceiveResult_GetLoginInfo.
		StartCoroutine(cm.GetLoginInfo((CorrespondenceManager.LoginInfo res) => {
            ReceiveResult_GetLoginInfo(res);
        }));
	}

	/// <summary>
	/// ログインボーナスのお知らせ
	/// </summary>
	void AnnounceLoginBonus(){
		
		window 			= Instantiate (windowPrefab).GetComponent<ConfirmWindow> ();
		AdjustForUI (window.transform, announceLayer, new Vector3 (), new Vector3 ());


		// Stays "Undefined" when item_id is 0 or no master item matches. -1 is shown as money, for
		// example 500 becomes "500銭". Any other id is found by a linear search of MasterData.item,
		// and the first match gives "「name」xN".
		StringBuilder itemInfo = new StringBuilder("Undefined");
		if (loginBonusData .item_id != 0) {
			if (loginBonusData.item_id == -1) { //お金
				itemInfo = new StringBuilder (loginBonusData.item_num.ToString () + "銭");
			} else {
				for (int i = 0; i < MasterData.item.count; i++) {
					if (MasterData.item [i].id == loginBonusData.item_id) {
						string itemName = MasterData.item [i].name;
						itemInfo = new StringBuilder ("「" + itemName + "」x" + loginBonusData.item_num.ToString ());
						break;
					}
				}
			}
		}

		string title = "ログインボーナス獲得！";
		string atessai = "ログインボーナスとして";
		string item_name =itemInfo.ToString();
		string myoshou = "がプレゼントされました";
		string supplement = "＊プレゼントはプレゼントボックスより受け取ることができます。";
		// The window gets only the first sentence; the other labels are filled in below.
		window.Init(atessai, ConfirmWindow.Type.ReceiveLoginBonus,title, true );

		// Child indices 2, 12, 10, 11 and 3 are fixed positions in the window prefab's hierarchy,
		// so reordering the prefab's children breaks this layout.
		UILabel label = window.transform.GetChild (2).GetComponent<UILabel>();  //atessai gameobject
		label.transform.localPosition = new Vector3(0f,40f);
		label.fontSize = 30;
		label.spacingX =  -7;

		label = window.transform.GetChild (12).GetComponent<UILabel>();  //item_name gameobject
		label.transform.localPosition = new Vector3(0f,22f);
		label.enabled = true;
		label.fontSize = 40;
		label.text = item_name;

		label = window.transform.GetChild (10).GetComponent<UILabel>();  //myoshou
		label.enabled = true;
		label.fontSize = 30;
		label.spacingX = -7;
		label.text = myoshou;

		label = window.transform.GetChild (11).GetComponent<UILabel>();  //補足説明
		label.transform.localPosition = new Vector3(0f,-20f);
		label.enabled = true;
		label.fontSize = 26;
		label.spacingX =  -7;
		label.text = supplement;



		// Shifts the window background down by 55 units to fit the extra lines.
		GameObject winBGObjet = window.transform.GetChild (3).gameObject; 
		winBGObjet.transform.localPosition = Vector3.up * -55.0f;

	}

	public void  ReceiveResult_GetLoginInfo(CorrespondenceManager.LoginInfo result){
		//週末フラグの更新
		Debug.Log( "週末キャンペーン: " + result.is_holiday);
		m_player.is_holiday = result.is_holiday;

		//バージョンチェックを行う
		version_name_app 	= new StringBuilder (SingletonMonoBehaviour<Config>.Instance.configObject.app_version);
        Pritevo.Utility.NotEditor.Debug.LogWarningFormat("ReceiveResult_GetLoginInfo: app={0}, api={1}", version_name_app, result.version_name);

        // Exact string comparison: any difference, including a server version older than the app,
        // sets needVersionUp. This method never clears that flag.
        if ( result.version_name == version_name_app.ToString())
		{
			Debug.Log ("This Application is up-to-date. version " + result.version_name);
		}
		else
		{
			needVersionUp = true;
		}

		//---お知らせを取得
		string[] login_news_info = result.login_news_info.ToArray();
		Debug.Log ("ログイン　お知らせ　個数:" + login_news_info.Length); 

		// Stores the number of news entries for later display.
		login_info_num = login_news_info.Length;

		//--ログインボーナスの処理
		//ログインボーナスがなかった場合
		if (result.item_id == 0) {
			Debug.Log ("ログインボーナスなし");
			if (login_news_info.Length > 0) {		
				loginBonusData	      = result;//---LoginBonusDataにAPIの戻りを入れておきます
				DisplayLoginInfo ();
			}
		}else {
			//アイテム数調整
			if (result.item_num < 1) {
				result.item_num = 1;
			}

			//api_ver. 02 からplayerの所持品にログインボーナスプレゼント情報があり
			CorrespondenceManager.StItem apiParam	= new CorrespondenceManager.StItem (0);
			apiParam.id								= result.own_item_id;
			apiParam.item_id						= result.item_id;
			apiParam.item_num						= result.item_num;
			apiParam.msg_id							= 1;
			apiParam.is_unknown						= "0";

			Item giftedItem		= new Item(apiParam);
			m_player.present_box.Add(giftedItem);
			loginBonusData	= result;//---LoginBonusDataにAPIの戻りを入れておきます

			// When an update is required, the bonus announcement is suppressed and only the update
			// window below is shown.
			if (!needVersionUp) {
				AnnounceLoginBonus ();
			}
		}

		if (needVersionUp) {
			window 			= Instantiate (windowPrefab);
			window.Init ("アップデートがあります。 \nゲームを続けて遊ぶには\n最新版をインストールする必要があります。", ConfirmWindow.Type.NeedUpdate,"アプリの更新", true );
		}
	}

	public static void JumpToDownloadPage() {
		Application.OpenURL (URL_STORE);
	}

	/// <summary>
	/// Linear search of general_box; returns the first general with the given unit_id, or null.
	/// </summary>
	General GetGeneralByID(int unit_id){
		foreach (General chara in m_player.general_box) {
			if (chara.unit_data.unit_id == unit_id) {
				return chara; 
			}
		}
		return null;
	}

	/// <summary>
	/// アイテム使用
	/// </summary>
	/// <param name="itemIndex">アイテムcol番号</param>
	public IEnumerator UseSupply(int itemIndex, bool finalAskForRareItem = false)
	{
		// Resolves the item_box index to an item and runs the Item overload as a nested coroutine.
		yield return this.UseSupply(m_player.item_box [itemIndex], finalAskForRareItem);
	}

	/// <summary>
	/// Validates the scroll by paper_type, sends one use request, and on success updates the
	/// general, removes the item and shows a result window that depends on paper_type. Any check or
	/// server error ends it after a message.
	/// </summary>
	public IEnumerator UseSupply(Item use_item, bool finalAskForRareItem = false)
	{
        Debug.Log("UseSupply: " + use_item);

		// The target general is whichever index DeckMenu currently reports as selected.
		General enforce_general = m_player.general_box[DeckMenu.GetCurrentGeneralSelection()];

		//---万が一、ダイアログが出ていなかった時、ダイアログを出してcoroutineを呼び直す
		if (use_item.mdItem.paper_type == 4) { //貴重な巻物	
			if (!finalAskForRareItem) {
				window 			= Instantiate (windowPrefab);
				// Shows a confirmation carrying this item's index in item_box and stops. The
				// actual use needs a later call with finalAskForRareItem true.
				window.Init (0, m_player.item_box.IndexOf (use_item), "貴重な巻物を使用します。 \n本当によろしいですか？", ConfirmWindow.Type.MastershipScroll, "貴重な巻物を使用");
				yield break;
			}
		}
		if (use_item.mdItem.paper_type == 1) { //解呪の巻物	
			window 			= Instantiate (windowPrefab);
			window.Init ( 0, 0, "解呪画面に移動します。\nよろしいですか？", ConfirmWindow.Type.MoveToBreakCurseMenu, "解呪画面に移動");
			yield break;
		}

		if (use_item.mdItem.paper_type == 2) { //補正値調整		  
			Item enforce_item = m_player.general_box [DeckMenu.GetCurrentGeneralSelection ()].weapon;
			Debug.LogFormat ("武器強化: {0}", enforce_item);

			if (enforce_item == null) {
				window = Instantiate(windowPrefab);
				window.Init("武将が武器を装備していません。", "NONE", true );
				yield break;
			}
			// The check is done on the client: equipment already at or above hosei_max is refused,
			// and the message shows its current value.
			if (enforce_item.item_data.hosei >= enforce_item.mdItem.hosei_max) {
				int value = enforce_item.item_data.hosei;
				window = Instantiate(windowPrefab);
				window.Init("この武器は補正値が最大(+" + value + ")です。", "NONE", true );
				yield break;
			}
		} else if (use_item.mdItem.paper_type == 3) {
			Item enforce_item = m_player.general_box[DeckMenu.GetCurrentGeneralSelection()].armor;

			if (enforce_item == null) {
				window = Instantiate(windowPrefab);
				window.Init("武将が防具を装備していません。", "NONE", true );
				yield break;
			}
			if (enforce_item.item_data.hosei >= enforce_item.mdItem.hosei_max) {
				int value = enforce_item.item_data.hosei;

				window = Instantiate(windowPrefab);
				window.Init("この防具は補正値が最大(+" + value + ")です。", "NONE", true );
				yield break;
			}
		}// 経験値上昇の巻物
        else if (use_item.mdItem.paper_type == 5)
        {
			Debug.LogFormat ("経験値の巻物を使用: [{0}]{1} ({2}) -> {3}",
				use_item.item_data.id, use_item.mdItem.name, use_item.mdItem.paper_exp, enforce_general.name);

			// Level and exp before the call are kept in tmp so the result window can show before
			// and after.
			enforce_general.tmp = new General.TmpParam ();
			enforce_general.tmp.lvPrev = enforce_general.lv;
			enforce_general.tmp.exp = use_item.mdItem.paper_exp;
			enforce_general.tmp.expPrev = enforce_general.unit_data.exp;
		}

		//--player_data送信用に情報を保存しておく

		//---(API)アイテム画面を調整する
		CorrespondenceManager.UseItem param = new CorrespondenceManager.UseItem ();
		param.id = m_player.data.id;
		param.own_item_id = use_item.item_data.id;
		param.own_unit_id = m_player.general_box[DeckMenu.GetCurrentGeneralSelection()].unit_data.id;

		// Both stay null on every handled error code, so the check after the call ends the
		// coroutine. A success reply with a null bushou ends it the same way.
		CorrespondenceManager.StUnit unit		= null;
		CorrespondenceManager.StItem item		= null;
		yield return StartCoroutine(cm.UseItemFunc(param, (CorrespondenceManager.UseItem_rv obj) => 
        {
            switch (obj.err_no)
            {
				case 902:
					Debug.LogWarning ("アイテムを使用できませんでした。");
					break;
				case 961:
					window 			= Instantiate (windowPrefab);
					window.Init ("すでに武将のレベルが最大です。", "NONE", true );	
					Debug.LogWarning ("経験値が最大値を超えました。");
					break;
				case 962:
					window 			= Instantiate (windowPrefab);
					window.Init ("すでに武器補正値が最大値です。", "NONE", true );	
					Debug.LogWarning ("武器補正値が最大値を超えました。");
					break;
				case 963:
					window 			= Instantiate (windowPrefab);
					window.Init ("すでに防具補正値が最大値です。", "NONE", true );	
					Debug.LogWarning ("防具補正値が最大値を超えました。");
					break;
				default:
					unit 	= obj.bushou;
					item 	= obj.item;
					break;
			}
		}));
		if (unit == null) {
			yield break;
		}

		//---ダイアログを出す

		enforce_general.unit_data	= unit;

		// Removes only the first item_box entry whose id matches the used item.
		for (int no = 0; no < m_player.item_box.Count; no++) {
			Item tmp = m_player.item_box [no];
			if (tmp.item_data.id == use_item.item_data.id) {
				m_player.item_box.Remove (tmp);
				break;
			}
		}
		// GameObject.Find sees only active objects, so this requires the general detail window to
		// be open.
		TableView generalWindow = GameObject.Find ("GeneralDetailWindow(Clone)").transform.FindChild ("ViewContainer(Clone)").GetChild (0).GetComponent<TableView> ();
		generalWindow.Reload (true);

		if (use_item.mdItem.paper_type == 1) {
			ShowBreakCurseExpression ();
		} else if (use_item.mdItem.paper_type == 4) {
			ShowMastershipScrollExpression ();
		} else if (use_item.mdItem.paper_type == 2) {
			window 			= Instantiate (windowPrefab).GetComponent<ConfirmWindow> ();

			Item addEquip				= m_player.general_box [DeckMenu.GetCurrentGeneralSelection ()].weapon;

			// Before and after come from the equipment's hosei on each side of the swap to the
			// server's item. Example: 3 before and a returned hosei of 4 show "3→4".
			int before					= addEquip.item_data.hosei;
			addEquip.item_data			= item;
			int after					= addEquip.item_data.hosei;

			string message				= string.Format ("[000000]武器の補正値が\n{0}→[-][ff0000]{1}[-]\n[000000]へアップしました。[-]", before, after);
			string title 				= "補正値がアップ！";
			window.Init (message, ConfirmWindow.Type.Result,title, true );
		}else if (use_item.mdItem.paper_type == 3) {
			window 			= Instantiate (windowPrefab).GetComponent<ConfirmWindow> ();

			Item addEquip				= m_player.general_box [DeckMenu.GetCurrentGeneralSelection ()].armor;
			int before 					= addEquip.item_data.hosei;
			addEquip.item_data 			= item;
			int after					= addEquip.item_data.hosei;

			string message				= string.Format ("[000000]防具の補正値が\n{0}→[-][ff0000]{1}[-]\n[000000]へアップしました。[-]", before,after);
			string title 				= "補正値がアップ！";

			window.Init (message, ConfirmWindow.Type.Result,title, true );
		} //経験値の巻物
        else if (use_item.mdItem.paper_type == 5) {
			Debug.LogFormat ("経験値アップ: {0} ({1}) -> {2} ({3})", 
				enforce_general.tmp.lvPrev, enforce_general.tmp.expPrev, enforce_general.lv, enforce_general.unit_data.exp);

			// lv is read after unit_data was replaced. Example: lvPrev 9 and a new lv of 11 give
			// 2, and the message adds "Lv9→Lv11".
			int lvUpCnt				= enforce_general.lv - enforce_general.tmp.lvPrev;

			StringBuilder message	= new StringBuilder (string.Format ("[000000]経験値 {0} 獲得[-]", enforce_general.tmp.exp));

			if (lvUpCnt >= 1) {
				message.Append(string.Format ("\n[000000]レベルアップ！！ Lv{0}→[-][ff0000]Lv{1}[-]", enforce_general.tmp.lvPrev, enforce_general.lv));
			}

			// Cleared after the message is built so no stale values remain on the general.
			enforce_general.tmp = null;

			string title 			= "武将経験値獲得";

			window 					= Instantiate (windowPrefab);
			window.Init (message.ToString(), ConfirmWindow.Type.Result, title, true );

			GameObject.Find ("GeneralDetailWindow(Clone)").GetComponent<GeneralDetailWindow>().UpdateStatus(enforce_general, null);
		}

			// Played on every path that reaches the end, whatever the paper_type.
			AudioManager.Instance.playSE (FileName.se[ "useAdjust" ], 1.0f);	//---バサッという音
		
	}


	/// <summary>
	/// アイテム一括使用
	/// </summary>
	/// <param name="itemsIndex">アイテムcol番号</param>
	public IEnumerator UseMultiSupply(List<int> itemsIndex, bool finalAskForRareItem = false)
	{
		// Forwards to _UseMultiSupply as a nested coroutine.
		yield return this._UseMultiSupply(itemsIndex, finalAskForRareItem);
	}

}

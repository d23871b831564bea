/*
 * Maps a scene directory name to a menu page, opens web pages and confirm dialogs, and wraps
 * server requests made through CorrespondenceManager coroutines. Most requests build a parameter
 * object stamped with m_player.data.id, start the request coroutine and get the answer through a
 * callback. That callback copies the answer into fields such as needVersionUp, maintenanceMode or
 * reviewServer, or into the player's present_box and item_box. CheckVersion and CheckMaintenance
 * clear their waitForCallbackBeforeLoadScene_ flags once their requests finish. Each dialog method
 * instantiates a new object and overwrites termsView, window or userPolicy, so only the newest one
 * stays referenced.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Pritevo.Utility;
using Pritevo.MasterDataManager;
using Pritevo.Configurate;
using Pritevo.Audio;

public partial class GameManager : MonoBehaviour {

	public enum ScreenMode{
		SCREEN_16_9,
		SCREEN_16_10,
		SCREEN_4_3
	};

	//----------------------------------------------------
	/// <summary>
	/// 呼び出し元のシーンのカレントディレクトリから現在のページを判定
	/// </summary>
	PAGE AnalyzeCurrentPage()
	{
		// The name is matched exactly and case-sensitively; any name not listed here falls to the
		// default and counts as MYPAGE, the same result as the Root group.
		switch( curDirectoryName.ToString() ){
			// かんたんリンク -> マイページ
			case "Root":
			case "Info":
			case "Present":
			case "DetailFromMypage":
				return PAGE.MYPAGE;
			// Quest -> かんたんリンク
			case "Quest":
			case "Scenario":
			case "Conquer":
			case "Story":
			case "StorySelect":
			// region0 to region11 are listed one by one, so a name such as region12 would not
			// match and would land on MYPAGE.
			case "region0":
			case "region1":
			case "region2":
			case "region3":
			case "region4":
			case "region5":
			case "region6":
			case "region7":
			case "region8":
			case "region9":
			case "region10":
			case "region11":
			case "Explore":
			case "Previous":
			case "Current":
			case "Next":
			case "Ranking":
			case "FriendRanking":
			case "TotalRanking":
			case "Matching":
			case "ChooseHelper_quest":
			case "ChooseHelper_conquer":
			case "ChooseHelper_unexplored":
			case "ChooseDeck_quest":
			case "ChooseDeck_conquer":
			case "ChooseDeck_unexplored":
			case "EditDeckBeforeQuest":
			case "EditDeckBeforeConquer":
			case "EditDeckBeforeUnexplored":
				return PAGE.QUEST;
			// Summon -> かんたんリンク
			case "Search":
			case "SelectGeneral":
				return PAGE.SEARCH;
			// Shop -> かんたんリンク
		   	case "Shop":
			case "Purchase":
			case "Charge":
			case "ExpandGeneralCapacity":
			case "ExpandItemCapacity":
			case "SwitchCountry":
			case "Authentication":
			case "Estimate":
			case "BreakCurse":
			case "Defection":
			case "Otoshidama":
				return PAGE.SHOP;
			// Country -> かんたんリンク
		   case "Country":
		   case "Achievement":
		   case "AchievementMain":
		   case "WeeklyAchievement":
		   case "Crop":
				return PAGE.COUNTRY;
			// DECK -> かんたんリンク
		   case "Deck":
		   case "DeckHome":
		   case "GeneralSelect":
		   case "GeneralList":
		   case "GeneralDetail":
		   case "UseItem":
			case "ChangeWeapon":
			case "ChangeArmor":
		   case "ItemList":
		   case "SellItem":
		   case "ConvItem":
		   case "CvProfile":
		   case "ItemDetail":
		   case "Ralmerex":
		   case "RalmerexSelect":
				return PAGE.DECK;
			// Friend -> かんたんリンク
		   case "Friend":
		   case "Friend_2":
		   case "FriendSearch":
		   case "FriendRequest":
				return PAGE.FRIEND;
			// Gacha -> かんたんリンク
		   case "Gacha":
		   case "PayGacha":
		   case "NewGeneralDetail":
				return PAGE.GACHA;
			// Challenge -> かんたんリンク
		   case "Other":
		   case "DebugFunc":
		   case "Challenge":
		   case "SelectDeckForChallenge":
		   case "EditDeckForChallenge":
		   case "ChallengeRanking":
			case "ChallengeScoreReward":
				return PAGE.OTHER;
			// 上記以外は日付をクリックしたものとする
			default:
				return PAGE.MYPAGE;
		}
	}
	// Canvasのレイヤー化をサポートする関数
	static public void AdjustForUI(Transform target, Transform parent = null, 
		Vector3 pos = new Vector3(), Vector3 scale = new Vector3())
	{
		// Optional parameters can only default to the all-zero Vector3, so zero is read as "not
		// given" and the position stays at the origin.
		if (pos == new Vector3()) {
			pos = Vector3.zero;
		}
		// An all-zero scale becomes one, so a caller can't set a zero scale through this method.
		if (scale == new Vector3()) {
			scale = Vector3.one;
		}
		if (parent != null) {
			// SetParent keeps the world position by default, which is why the local position and
			// scale are set again right after it.
			target.SetParent(parent);
		}
		target.localPosition = pos;
		target.localScale = scale;
	}

	//----------------------------------------------------
	/// <summary>
	/// 利用規約表示
	/// </summary>
	public void DisplayTermsView()
	{
		// Each call instantiates a fresh web view and termsView keeps only the newest one; the
		// view is put under announceLayer at the origin with scale one.
		termsView = Instantiate(termsViewPrefab).GetComponent<TermsView>();
		termsView.url = "http://portal.example/member0309/rule/Rule.html";
		AdjustForUI(termsView.transform, announceLayer );
	}
    //----------------------------------------------------
    /// <summary>
    /// ヘルプ　遊び方
    /// </summary>
    public void DisplayHelpView()
    {
        // Same steps as DisplayTermsView, with the help page address.
        termsView = Instantiate(termsViewPrefab).GetComponent<TermsView>();
		termsView.url = "http://portal.example/member0309/game_help/";
		AdjustForUI(termsView.transform, announceLayer );
    }

	/// <summary>
	/// 会員ページを表示する。
	/// </summary>
	public void JudgeNewPlayerAndShowDialogueTerm()
	{
		// Makes no check on the player; it opens the same web view as the methods above with the
		// member page address.
		termsView = Instantiate(termsViewPrefab).GetComponent<TermsView>();
		termsView.url = "http://portal.example/member0309/";
		AdjustForUI(termsView.transform, announceLayer );
	}
	//----------------------------------------------------
	/// <summary>
	/// 特定商取引法に基づく表記を表示する
	/// </summary>
	public void DisplayTheSpecifiedCommercialTransactionActView()
	{
		// Same web view again, with the commercial transaction notice page.
		termsView = Instantiate(termsViewPrefab).GetComponent<TermsView>();
        termsView.url = "http://portal.example/member0309/rule/tokutei_android.html";
        AdjustForUI(termsView.transform, announceLayer);
	}
	//----------------------------------------------------
	/// <summary>
	/// ご意見、不具合、お問い合わせアプリを起動する
	/// </summary>
	public void OpenMailer()
	{
		// The OpenMailer object is not kept, so anything it does happens in its constructor, which
		// is given fake_id.
		new OpenMailer(fake_id);
	}

	//----------------------------------------------
	/// <summary>
	/// バージョン確認
	/// </summary>
	public IEnumerator CheckVersion()
	{
		// cm is looked up on this GameObject only when it is still null, so the component must sit
		// beside GameManager.
		if (cm == null)
		{
			cm = GetComponent<CorrespondenceManager>();
		}
		NotEditor.Debug.LogWarning("CheckVersion: " + Config.Instance.configObject.url_root);

		CorrespondenceManager.VersionInfo versionInfo = null;
		// The callback only stores the answer; the yield on the next line waits for the request to
		// end, so versionInfo is read only after it is set or left null on failure.
		IEnumerator coroutine = cm.GetVersionInfo(
			delegate(CorrespondenceManager.VersionInfo res) {
				versionInfo = res;
			}
		);
		yield return StartCoroutine(coroutine);

		// Reset before the checks, so when no usable version info arrives the app is not asked to
		// update.
		needVersionUp = false;

		if(versionInfo==null){
			waitForCallbackBeforeLoadScene_version = false;
			NotEditor.Debug.LogWarning( "versionInfoが取得できませんでした。" );
			yield break;
		}

		// Both the server's version and the app's own version must be present; if either is empty
		// the check ends with no update demand.
		if(string.IsNullOrEmpty(versionInfo.appli_version) || string.IsNullOrEmpty(version_name_app.ToString())){
			waitForCallbackBeforeLoadScene_version = false;
			NotEditor.Debug.LogWarning( "versionInfoが取得できませんでした。" );
			yield break;
		}
		NotEditor.Debug.LogWarningFormat("CheckVersion: app={0}, api={1}", version_name_app, versionInfo.appli_version );
		// Plain string inequality, not an ordering: an app older or newer than the server, or
		// "1.2" against "1.2.0", all set needVersionUp.
		needVersionUp = (version_name_app.ToString() != versionInfo.appli_version);

		CorrespondenceManager.UrlRoot param = new CorrespondenceManager.UrlRoot();
		param.version = version_name_app.ToString();

		// 必要バージョンを満たしている場合はサーバアドレスを取得する
		if(needVersionUp == false){
			// The server address is fetched only when the versions match; reviewServer keeps its
			// old value when that request fails or err_no is not 0.
			CorrespondenceManager.UrlRoot_rv urlRoot = null;

			IEnumerator coroutine_urlroot= cm.GetUrlRoot(param,
				(result) => {
					urlRoot = result;
				}
			);
			yield return StartCoroutine(coroutine_urlroot);
			if(urlRoot!=null){
				if (urlRoot.err_no == 0){
					reviewServer = urlRoot.review;
				}
				else
				{
					NotEditor.Debug.Log("error " + urlRoot.err_no.ToString() + " : " + urlRoot.err_msg );
				}
			}

			// Every exit path clears waitForCallbackBeforeLoadScene_version, so code waiting on it
			// goes on whether or not the check succeeded.
			waitForCallbackBeforeLoadScene_version = false;
		}else{
			waitForCallbackBeforeLoadScene_version = false;
		}
	}
	//----------------------------------------------
	/// <summary>
	/// メンテナンス中かどうかの確認
	/// </summary>
    public IEnumerator CheckMaintenance()
    {
		NotEditor.Debug.Log("CheckMaintenacne() メンテナンス中かどうかサーバーに問い合わせます。");

        if (cm == null)
        {
			cm = GetComponent<CorrespondenceManager>();
        }

		CorrespondenceManager.ErrorInfo info = null;
		// The success callback keeps the result; the failure callback only logs, which leaves info
		// null.
		IEnumerator coroutine = cm.CheckMaintenance(
			/*success*/delegate(CorrespondenceManager.ErrorInfo result){
				NotEditor.Debug.Log("CheckMaintenacne成功時のコールバック");
				info = result;
			}
			,
			/*fault*/delegate() {
				NotEditor.Debug.Log("CheckMaintenacne失敗時のコールバック");
			}
		);
		yield return StartCoroutine(coroutine);
		// The flag is cleared before maintenanceMode is set, but both happen in the same step of
		// the coroutine with no yield between them, so code polling each frame sees both together.
		waitForCallbackBeforeLoadScene_maintenance = false;
		if (info == null)
		{
			// A missing answer counts as not in maintenance, and m_error_msg keeps its previous
			// value.
			maintenanceMode = false;
			// 異常レスポンスエラー
		}
		else
		{
			// Only err_no 800 means maintenance; err_msg is stored for any answer, even one with
			// err_no 0.
			maintenanceMode = (info.err_no == 800);
			m_error_msg = new StringBuilder(info.err_msg);
		}
		NotEditor.Debug.Log("メンテナンス中？ -> " + (maintenanceMode ? "YES":"NO"));
	}
	//-----------------------------------------------
	/// <summary>
	/// シリアルコードのチェック
	/// </summary>
	public IEnumerator CheckSerialCode(string tmpCode)
	{
		// tmpCode must not be null, since its Length is read for the log.
		NotEditor.Debug.LogFormat("CheckSerialCode: tmpCode={0}, length={1}", tmpCode, tmpCode.Length);
		CorrespondenceManager.CheckSerialCode param = new CorrespondenceManager.CheckSerialCode();
		// m_player must already hold the player's data, and cm is not looked up here, so it must
		// already be set.
		param.id = GameManager.m_player.data.id;
		param.serial = tmpCode;

		IEnumerator coroutine = cm.CheckSerialCodeFunc(param,
			(res) =>
			{
				// Every answer, success or error, goes to GetSerialCodePresent.
				GetSerialCodePresent(res);
			}
		);
		yield return StartCoroutine(coroutine);
	}
	//----------------------------------------------
	//シリアルコードをサーバーから取得
	void GetSerialCodePresent(CorrespondenceManager.CheckSerialCode_rv res)
	{
		// Any nonzero err_no shows an error dialog and adds nothing: 903 reports the code as used,
		// 910 or 911 as locked after too many failures, and 902 or any other code as invalid.
		if (res.err_no != 0)
		{
			NotEditor.Debug.LogWarningFormat("シリアルコード入力エラー: {0} {1}",res.err_no,res.err_msg);
			// エラー時の文言を変更
			string msg = "";
			if (res.err_no == 902)
			{
				msg = "無効なシリアルコードです。";
			}
			else if (res.err_no == 903)
			{
				msg = "このシリアルコードは使用済みです。";
			}
			else if (res.err_no == 910 || res.err_no == 911)
			{
				msg = "規定回数入力に失敗したため\nシリアルコード入力をロックしました。";
			}
			else
			{
				msg = "無効なシリアルコードです。";
			}
			
			window = ((ConfirmWindow)GameObject.Instantiate(windowPrefab)).GetComponent<ConfirmWindow>();
			window.Init( msg, "シリアルコード入力エラー", true,0 );
			return;
		}

		window = ((ConfirmWindow)GameObject.Instantiate(windowPrefab)).GetComponent<ConfirmWindow>();
		window.Init( "シリアルコードが認証されました！。\nアイテムはプレゼントボックスに送られました。", "認証完了", true,0 );

		//プレゼントボックスに追加
		CorrespondenceManager.StItem temp = new CorrespondenceManager.StItem(0);
		// The present is built from the answer and added to present_box here, so the box shows it
		// without another request; own_item_id goes to id and item_id to item_id.
		temp.id = res.own_item_id;
		temp.item_id = res.item_id;
		temp.item_num = res.item_num;
		temp.msg_id = res.msg_id;

		Item tmpItem = new Item(temp);
		GameManager.m_player.present_box.Add(tmpItem);

	}

	//----------------------------------------------
	/// <summary>
	/// デッキの武将ごとに、キャラID・武器のアイテムID・防具のアイテムIDを順にまとめて返す
	/// </summary>
	public delegate void getDefaultDeckCharacterAndBuki_cb(List<int> rv);


	/// <summary>
	/// Static and an iterator, so nothing runs until a caller starts it with its own
	/// StartCoroutine. Each non-empty general adds three ints in a row: unit id, weapon item id,
	/// armor item id. Empty slots add nothing, so a deck A, empty, B gives A's three values then
	/// B's three, six in all, and slot positions are lost.
	/// </summary>
	public static IEnumerator getDefaultDeckCharacterAndBukiAndBougu(getDefaultDeckCharacterAndBuki_cb cb)
	{
		List<int> ret = new List<int>();

		// デッキのプレイヤロが確定するまで待機
		while ( m_player == null || m_player.curDeck == null ){
			// Polls once per frame; if the player or the deck is never set, cb is never called.
			yield return null;
		}

		// During the tutorial cb gets an empty list.
		if (inTutorial)
		{
			NotEditor.Debug.Log("チュートリアル中なので空リストを返します");
			cb(ret);
			yield break;
		}

		List<General> tmpList = GameManager.m_player.curDeck.generals;
		for (int i = 0; i < tmpList.Count; i++)
		{
			General tmpGeneral = tmpList[i];

			if (tmpGeneral.isEmpty)
			{
                NotEditor.Debug.Log((i + 1) + "人目の武将は空");
			}
			else
			{
				NotEditor.Debug.Log((i + 1) + "人目の武将" + tmpGeneral.name + "の情報を追加します");
				ret.Add( tmpGeneral.unit_data.unit_id );
				NotEditor.Debug.Log(tmpGeneral.name + "のキャラID " + tmpGeneral.unit_data.unit_id + "を追加");
				
				// weapon_own_item_id is matched against each owned item's id, and that item's
				// master item_id is returned; 0 stays when no item in item_box matches.
				int weapon_item_id = 0;
				foreach( Item _item in GameManager.m_player.item_box )
				{
				 	if( _item.item_data.id == tmpGeneral.unit_data.weapon_own_item_id )
					{
						weapon_item_id = _item.item_data.item_id;
						break;
					}
				}
				ret.Add(weapon_item_id);


				// Same search for the armor, in a second full pass over item_box.
				int armor_item_id =0;
				foreach( Item _item in GameManager.m_player.item_box )
				{
				 	if( _item.item_data.id == tmpGeneral.unit_data.armor_own_item_id )
					{
						armor_item_id = _item.item_data.item_id;
						break;
					}
				}
				ret.Add( armor_item_id );
				NotEditor.Debug.Log(tmpGeneral.name +"の武器ID " + weapon_item_id + "、防具ID " + armor_item_id + " を追加");
			}
		}


		// cb runs before the final yield, so the caller has the list one frame before the
		// coroutine ends.
		cb(ret);
		yield return null;
	}

	/// <summary>
	/// Builds the status request for unit_id with the player's id and passes callback through
	/// unchanged; cm is used as it stands, without being looked up.
	/// </summary>
	public IEnumerator GetOnedariCleared(int unit_id, Action<CorrespondenceManager.OnedariStatus> callback)
	{
		// 出来事ステータスの取得
		CorrespondenceManager.OnedariStatusParam param = new CorrespondenceManager.OnedariStatusParam();
		param.id = m_player.data.id;
		param.unit_id = unit_id;

		yield return StartCoroutine(cm.GetOnedariCleared(param, callback));

	}

	/// <summary>
	/// use_ralmerex is sent as given, and callback receives the server's answer unchanged.
	/// </summary>
	public IEnumerator SetOnedariCleared(int onedari_id, int use_ralmerex, Action<CorrespondenceManager.OnedariClear> callback)
	{
		// 出来事ステータスの更新
		CorrespondenceManager.OnedariClearParam param = new CorrespondenceManager.OnedariClearParam();
		param.id = m_player.data.id;
		param.onedari_id = onedari_id;
		param.use_ralmerex = use_ralmerex;

		yield return StartCoroutine(cm.SetOnedariCleared(param, callback));
	}

	//----------------------------------------------
	/// <summary>
	/// おねだり確認ダイアログ
	/// </summary>
	public void ConfirmOnedari(string name, string item, int num, string reward, Action ok_action, Action other_action, Action cancel_action)
	{
		// [RRGGBB] sets the label color and [-] returns to the previous one, so name, item and
		// count show in red and the reward line in black.
		string str = string.Format("[FF0000]{0}が\r\n「{1}」\r\n{2}個を欲しがっています。\r\n\r\n[000000]報酬：{3}[-]"
									, name ,item, num, reward);

		window = ((ConfirmWindow)GameObject.Instantiate(windowPrefab)).GetComponent<ConfirmWindow>();
		// The ok, other and cancel actions go straight to the window; no handling of its own is
		// added here.
		window.Init(0, 0, str, ConfirmWindow.Type.ConfirmOnedari, 
					"おねだりミッション発生", 0, true, string.Empty, ok_action, other_action, cancel_action);

		// The window prefab must carry an OnedariItemDetail; it is enabled here and fed whatever
		// CharaImageOutgame.m_onedari holds at the time of the call.
		OnedariItemDetail onedari = window.GetComponent<OnedariItemDetail>();
		onedari.enabled = true;
		onedari.SetOnedari(CharaImageOutgame.m_onedari);
	}

	//----------------------------------------------
	/// <summary>
	/// おねだり確認ダイアログ（榛名使用）
	/// </summary>
	public void ConfirmOnedariRalmerex(int num, Action accept, Action cancel)
	{
		// num is the only value filled in; the three lines about it are red and the closing
		// question black.
		string str = string.Format("[FF0000]「榛名のかけら」を\r\n[FF0000]{0}個\r\n[FF0000]使用しておねだりを解決できます。\r\n\r\n[000000]よろしいですか？[-]", num);

		window = ((ConfirmWindow)GameObject.Instantiate(windowPrefab)).GetComponent<ConfirmWindow>();
		window.Init(0, 0, str, ConfirmWindow.Type.ConfirmRalmerex, 
					"榛名のかけらを使用", 0, true);
		// Unlike ConfirmOnedari, the callbacks are attached after Init through the setters.
		window.SetAcceptCallback(accept);
		window.SetCancelCallback(cancel);
	}


	//----------------------------------------------
	/// <summary>
	/// おねだり成功ダイアログ
	/// </summary>
	public void ShowOnedariSuccess(string item, int num, Action accept)
	{
		// The item name and closing text are black and the count is red.
		string str = string.Format("[000000]「{0}」を\r\n[FF0000]{1}個\r\n[000000]獲得しました！[-]", item, num);
			  
		window = ((ConfirmWindow)GameObject.Instantiate(windowPrefab)).GetComponent<ConfirmWindow>();
		window.Init(str,  ConfirmWindow.Type.OnedariSuccess, "おねだり達成", true );

		window.SetAcceptCallback(accept);

	}

	//----------------------------------------------
	/// <summary>
	/// おねだり失敗ダイアログ
	/// </summary>
	public void ShowOnedariFailure(string item, int num, Action accept, Action other = null, Action cancel = null)
	{
		// All of the text is red; other and cancel default to null and are passed to Init as they
		// are.
		string str = string.Format("[FF0000]「{0}」を\r\n[FF0000]{1}個\r\n[FF0000]所持していません。[-]", item, num);

		window = ((ConfirmWindow)GameObject.Instantiate(windowPrefab)).GetComponent<ConfirmWindow>();
		window.Init(0, 0, str, ConfirmWindow.Type.OnedariFailure, 
					"おねだり失敗", 0, true, string.Empty, accept, other, cancel);

		// Same detail panel setup as ConfirmOnedari, so the failure dialog also shows the current
		// request.
		OnedariItemDetail onedari = window.GetComponent<OnedariItemDetail>();
		onedari.enabled = true;
		onedari.SetOnedari(CharaImageOutgame.m_onedari);

	}


	//----------------------------------------------
	/// <summary>
	/// おねだりヒントダイアログ
	/// </summary>
	public void ShowOnedariHint(string hint, Action accept)
	{
		// The hint is wrapped in black, and any color tags inside the hint still apply.
		string str = string.Format("[000000]{0}[-]"	, hint);
			  
		window = ((ConfirmWindow)GameObject.Instantiate(windowPrefab)).GetComponent<ConfirmWindow>();
		window.Init(str,  ConfirmWindow.Type.OnedariHint, "ヒント", true );

		window.SetAcceptCallback(accept);

	}
	//----------------------------------------------
	/// <summary>
	/// 落武者交換
	/// </summary>
	public void ExChangeOtoshidamaItem(int id, bool bUseGold)
	{
		CorrespondenceManager.OtoshidamaExChangeItemParam param = new CorrespondenceManager.OtoshidamaExChangeItemParam();
		param.exchange_item_id = id;
		param.id = GameManager.m_player.data.id;
		// gs_kbn is 1 when paying with gold koban and 2 when paying with silver.
		param.gs_kbn = ( bUseGold ) ? 1 : 2;

		// The CorrespondenceManager on the "Main Camera" object is used here, not the cm field,
		// and the coroutine runs on this GameManager.
		CorrespondenceManager cm = GameObject.Find("Main Camera").GetComponent<CorrespondenceManager>();
		// The answer is handled in ReciveResult_OtoshidamaExChangeItem.
		StartCoroutine(cm.ExChangeOtoshidamaItem( new Action<CorrespondenceManager.exchangedInfo>( ReciveResult_OtoshidamaExChangeItem ), param ));
	}
	//----------------------------------------------
	/// <summary>
	/// 落武者交換の返答取得
	/// </summary>
	void ReciveResult_OtoshidamaExChangeItem( CorrespondenceManager.exchangedInfo recv )
	{
		// A null answer or a nonzero err_no is ignored: nothing is added and no screen is told. On
		// success the item joins item_box and ShopMenu gets the new gold and silver counts.
		if ( recv != null && recv.err_no == 0 ){
			//交換できたアイテムを取得
			Item tmp = new Item( recv.own_item );

			//消費した小判数
			NotEditor.Debug.Log("交換アイテム: " + tmp + "  Gold : " + recv.gold + "  Silver : " + recv.silver );

			// アイテム管理の更新
			GameManager.m_player.item_box.Add( tmp );

			// 画面の更新
			ShopMenu shopMenu = GameObject.Find( "ShopMenu" ).GetComponent<ShopMenu>();
			// A ShopMenu object must exist when the answer comes back, since it is found by name.
			shopMenu.ExChangedOtoshidamaItem( tmp, recv.gold, recv.silver );
		}
		return;
	}
	//----------------------------------------------
	/// <summary>
	/// 落武者交換
	/// </summary>
	public void GetExChangeStatus( Action<CorrespondenceManager.exchangedStatus> cb )
	{
		//交換状況取得
		CorrespondenceManager cm = GameObject.Find("Main Camera").GetComponent<CorrespondenceManager>();
		// cb is passed through unchanged; OtoshidamaView.Start uses it to set its gold and silver
		// counts.
		StartCoroutine( cm.GetExChangeStatus( cb ) );
	}

	//----------------------------------------------
	/// <summary>
	/// 利用規約開始
	/// </summary>
	public void StartUserPolicy(Action cb)
	{
		// policyCB is what agreeUserPolicy calls once the server accepts the agreement, so this
		// method must run before any Agree press.
		this.policyCB = cb;

		this.userPolicy = GameObject.Instantiate(userPolicyPrefab) as GameObject;
		// Put under the Notification object at 1.5 times scale; new Vector3() means the origin in
		// AdjustForUI.
		Vector3 scale = Vector3.one * 1.5f;
		AdjustForUI( this.userPolicy.transform, GameObject.Find("Notification").transform, new Vector3(), scale );

		// The children must be named ShowUserPolicy, Agree and Close. Each onClick list is
		// replaced, which drops any listener set in the prefab. Handlers are bound by method name,
		// so renaming pressShowUserPolicy, pressAgree or pressClose breaks the binding.
		UIButton btnShowPolicy = this.userPolicy.transform.Find("ShowUserPolicy").GetComponent<UIButton>();
		btnShowPolicy.enabled = true;
		btnShowPolicy.onClick = new List<EventDelegate>();
		btnShowPolicy.onClick.Add( new EventDelegate(this, "pressShowUserPolicy") );

		UIButton btnAgree = this.userPolicy.transform.Find("Agree").GetComponent<UIButton>();
		btnAgree.onClick = new List<EventDelegate>();
		btnAgree.onClick.Add( new EventDelegate(this, "pressAgree") );

		UIButton btnClose = this.userPolicy.transform.Find("Close").GetComponent<UIButton>();
		btnClose.onClick = new List<EventDelegate>();
		btnClose.onClick.Add( new EventDelegate(this, "pressClose") );
	}
	//----------------------------------------------
	/// <summary>
	/// 利用規約開始
	/// </summary>
	public void StartUserPolicyLoading(Action cb)
	{
		// Builds the same dialog, wiring and callback as StartUserPolicy.
		this.policyCB = cb;

		this.userPolicy = GameObject.Instantiate(userPolicyPrefab) as GameObject;
		Vector3 scale = Vector3.one * 1.5f;
		AdjustForUI( this.userPolicy.transform, GameObject.Find("Notification").transform, new Vector3(), scale );

		UIButton btnShowPolicy = this.userPolicy.transform.Find("ShowUserPolicy").GetComponent<UIButton>();
		btnShowPolicy.enabled = true;
		btnShowPolicy.onClick = new List<EventDelegate>();
		btnShowPolicy.onClick.Add( new EventDelegate(this, "pressShowUserPolicy") );

		UIButton btnAgree = this.userPolicy.transform.Find("Agree").GetComponent<UIButton>();
		btnAgree.onClick = new List<EventDelegate>();
		btnAgree.onClick.Add( new EventDelegate(this, "pressAgree") );

		UIButton btnClose = this.userPolicy.transform.Find("Close").GetComponent<UIButton>();
		btnClose.onClick = new List<EventDelegate>();
		btnClose.onClick.Add( new EventDelegate(this, "pressClose") );
	}

	public void pressShowUserPolicy()
	{
		// Opens the terms page through the GameManager found on Main Camera, which need not be
		// this instance.
		GameObject.Find("Main Camera").GetComponent<GameManager>().DisplayTermsView();
		AudioManager.Instance.playSE ( FileName.se["accept"],1f );
	}
	public void pressAgree()
	{
		// The request starts first and the sound plays at once, before the server answers.
		agreeUserPolicy();
		AudioManager.Instance.playSE ( FileName.se["accept"],1f );
	}

	public void pressClose()
	{
		AudioManager.Instance.playSE ( FileName.se["cancel"],1f );
        // Quits without telling the server; the Unity editor ignores Application.Quit.
        Application.Quit();
	}

	//----------------------------------------------
	/// <summary>
	/// 利用規約同意設定
	/// </summary>
	public void agreeUserPolicy()
	{
		// When the request completes, the dialog is destroyed and then policyCB runs, in that
		// order.
		CorrespondenceManager cm = GameObject.Find("Main Camera").GetComponent<CorrespondenceManager>();
        StartCoroutine(cm.AgreeUserPolicy(
		() => { 
			Destroy( this.userPolicy );
			policyCB();
		}
		));
	}
	/// <summary>
	/// AnalyzeCurrentPage never returns NONE; the values are implicit, 0 for MYPAGE up to 9 for
	/// NONE.
	/// </summary>
	public enum PAGE{
		MYPAGE,
		DECK,
		SEARCH,
		SHOP,
		GACHA,
		FRIEND,
		QUEST,
		COUNTRY,
		OTHER,		//ちゃんとしたページでないとき利用（出力フォーマットの確認で利用）
		NONE,
	};

}

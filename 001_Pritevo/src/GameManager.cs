using UnityEngine;
using System.Collections;
using System.Text;
using System.Collections.Generic;
using System;
using Pritevo.Audio;
using Pritevo.Configurate;
using Pritevo.Utility;
using Pritevo.Outgame;
using Pritevo.MasterDataManager;
using Store;	// v2.0
using Debug = Pritevo.Utility.NotEditor.Debug;

public partial class GameManager : MonoBehaviour
{
	/// <summary>
	/// 日時が記述された文字列．セーブデータのキーに含まれる．バイナリを全て捨ててリリースする場合にはここを修正する．
	/// </summary>
	private const string DATEINFO = "0630___";

	/// <summary>
	/// ユーザIDが記録されているセーブデータのキー
	/// </summary>
	public const string SD_PLAYER_ID = "PlayerId" + DATEINFO;

	/// <summary>
	/// 端末一意識別コードが記録されているセーブデータのキー
	/// </summary>
	public const string SD_PLAYER_UUID = "PlayerUuid" + DATEINFO;

	/// <summary>
	/// 【現状廃止】
	/// 管理者用フラグが記録されているセーブデータのキー
	/// </summary>
	public const string SD_PLAYER_ADD = "PlayerAdd" + DATEINFO;

	/// <summary>
	/// 【現状廃止】
	/// 実際に取得した検索武将が記録されているセーブデータのキー
	/// </summary>
	[Obsolete]
	public const string SD_GENERAL_SEARCH = "general_id_search" + DATEINFO;

	/// <summary>
	/// 【廃止？】
	/// 榛名さんの状態が記録されているセーブデータのキー
	/// </summary>
	public const string SD_RALMEREX_SET = "ralmerex_set" + DATEINFO;

	/// <summary>
	/// チュートリアルの未探索武将獲得完了を示すセーブデータのキー
	/// </summary>
	public const string SD_UNEXPLORED_TIME = "unexploredTime" + DATEINFO;

	/// <summary>
	/// 【廃止】
	/// 捜索に関する日時情報が記録されているセーブデータのキー
	/// </summary>
	[Obsolete]
	public const string SD_USETIME_SOUSAKU = "sousakuTime" + DATEINFO;

	/// <summary>
	/// 現在選択されている出陣編成が記録されているセーブデータのキー
	/// </summary>
	public const string SD_CURRENT_DECK = "currentDeck" + DATEINFO;

	/// <summary>
	/// チュートリアルの状態が記録されているセーブデータのキー
	/// </summary>
	public const string SD_TUTORIAL_COMPLETE = "tutorialComplete" + DATEINFO;

	/// <summary>
	/// OUTGAMEのチュートリアルの状態が記録されているセーブデータのキー
	/// </summary>
	public const string SD_OUTGAME_TUTORIAL = "outgameTutorial" + DATEINFO;

	/// <summary>
	/// ショップで購入した商品のIDが記録されているセーブデータのキー
	/// </summary>
	public const string SD_STORE_PURCHASE = "storePurchase" + DATEINFO;

	/// <summary>
	/// シーン間パラメータ アウトゲーム → インゲーム
	/// </summary>
	public const string SD_SCENEPARAMETER_OUTGAME_TO_INGAME_DATA = "SceneParamterOutgameToIngame_Data" + DATEINFO;

	/// <summary>
	/// シーン間パラメータ インゲーム → アウトゲーム
	/// </summary>
	public const string SD_SCENEPARAMETER_INGAME_TO_OUTGAME_DATA = "SceneParamterIngameToOutgame_Data" + DATEINFO;
	public const string SD_SCENEPARAMETER_INGAME_TO_OUTGAME_RETRYCOUNT = "SceneParamterIngameToOutgame_RetryCount" + DATEINFO;

	/// <summary>
	/// シーン間パラメータ ：マッチング情報
	/// </summary>
	public const string SD_SCENEPARAMETER_MATCHINGINFO = "SceneParamterMatchingInfo" + DATEINFO;
	public const string SD_SCENEPARAMETER_IS_MATCHINGINFO_EXIST = "IsSceneParamterMatchingInfoExist" + DATEINFO;

	/// <summary>
	/// シーン間パラメータ  ※必ず実行前にクリアすること
	/// </summary>
	public const string SD_SCENEPARAMETER_CUR_QUEST_ID = "CurQuestId" + DATEINFO;		// CurQuestId

	/// <summary>
	/// シーン間パラメータ ：ゲームリザルト後のサーバレスポンスにより取得されたクエストの無条件クリア  ※必ず実行前にクリアすること
	/// </summary>
	public const string SD_SCENEPARAMETER_SERERRESPONCE_SEQ_QUEST_CLEAR = "SceneParameterServerResponceSetQuestClear";

	/// <summary>
	/// アセットバンドルのロードが終了したかを示すセーブデータのキー
	/// </summary>
	public const string SD_AB_LOAD_COMPLETE = "abLoadComplete" + DATEINFO;

	/// <summary>
	/// マスターデータのロードにエラーが起きたかを示すセーブデータのキー
	/// </summary>
	public const string SD_MASTERDATA_LOAD_ERROR = "masterdataLoadError" + DATEINFO;

	//////////////////////////////////////////////////////////////////////////

	public const int MAX_WARTICKET = 3;
	public const int MAX_SEARCHTICKET = 3;

	/// <summary>
	/// タイムアタックの非クリアスコア
	/// </summary>
	public const float NonClearTimeAttackScore = 359999.0f;

	//////////////////////////////////////////////////////////////////////////

	private StringBuilder directryNameBeforeProcedure = new StringBuilder(string.Empty); // 必ずStringBuilder.ToString();
	public bool waitForCallbackBeforeLoadScene_version = true;
	public bool waitForCallbackBeforeLoadScene_maintenance = true;
	private bool isOutgame = true;
	private DateTime start_time = DateTime.Now;
	public static PAGE cur_page;

	[SerializeField] ConfirmWindow windowPrefab;	// 確認ウィンドウ
	private ConfirmWindow window;

	[SerializeField] DarkScreen darkScreenPrefab;
	private DarkScreen darkScreen;

	private float counter;

	private PlayerStatusWindow playerStatusWindow;
	private PageInfo pageInfo;
	private SpriteRenderer bg_result;

	[SerializeField] ItemExpression itemExpression;			// アイテム・武将の詳細表示
	[SerializeField] GameObject _tabBG;
	[SerializeField] GameObject tutorialSetPrefab;	// チュートリアルプレハブ
	private GameObject tutorialSet;
	[SerializeField] GameObject omikujiSetPrefab;	// 卑弥呼おみくじプレハブ
	private GameObject omikujiSet;

	private CorrespondenceManager cm;

	[SerializeField] ResultManager resultManagerPrefab;
	private ResultManager resultManager;
	[SerializeField] WarResultManager warResultManagerPrefab;
	private WarResultManager warResultManager;
	[SerializeField] ScoreAttackResultManager scoreAttackResultManagerPrefab;
	private ScoreAttackResultManager scoreAttackResultManager;

	//アウトゲーム専用
	public static PlayerOutgame m_player;

	// 各ウィンドウ
	[SerializeField] QuestMenu questMenu;
	[SerializeField] MyPageMenu myPageMenu;
	[SerializeField] DeckMenu deckMenu;
	[SerializeField] SearchMenu searchMenu;
	[SerializeField] CountryMenu countryMenu;
	[SerializeField] ShopMenu shopMenu;
	[SerializeField] OtherMenu otherMenu;
	[SerializeField] GachaMenu gachaMenu;
	[SerializeField] FriendMenu friendMenu;

	[SerializeField] Transform announceLayer;
	[SerializeField] Transform darkScreenLayer;
	[SerializeField] Transform maskLayer;

	// バージョンナンバー
	public static StringBuilder version_name_app;

	private TabView m_tabView;
	[SerializeField] GameObject termsViewPrefab;
	[NonSerialized] public static bool subpageIsOpen = false;
	private TermsView termsView;
	[SerializeField] GameObject tipsWindowPrefab;
	private GameObject tipsWindow;

	public static bool boxIsUpdated = false;
	public static bool deckIsUpdated = false;
	public static bool deckselectionChanged = false;
	public static int currentDeckSlotSelection = 0;

	public static bool rivalFound = false;

	public static bool countryRankingIsUpdated = true;

	public static StringBuilder curDirectoryName = new StringBuilder("root");

	//お友達武将を選んだかどうか
	public static bool corresponding = false;
	public static bool resulting = true;
	public static bool inTutorial = false;
	public static bool inOmikuji = false;
	public static bool inUserPolicyWindow = false;
	public static int fake_id = 0;

	public static bool needVersionUp = false;
	public static string URL_STORE = "https://play.google.com/store/apps/details?id=jp.dalvazo.pritevo";

	//お友達武将
	public static CorrespondenceManager.StFriend selectedHelper = null;
	public static bool helperIsFriend = false;

	[SerializeField] GameObject charaImagePrefab;			// キャラ画像プレハブ
	private CharaImageOutgame charaImage;

	private BoxCollider m_mask;

	public static int curQuestId { get; set; }

	public static bool loginBonusCheck = false;
	private bool loginBonusCheckFlagForce = false;
	public int login_info_num = 0; // 次情報サーバから取得する情報ポインタ
	public int login_into_count = 0; // ログイン情報表示回数カウント
	public bool login_info_view = false; // ログイン情報表示QA
	private CorrespondenceManager.LoginInfo loginBonusData;
	public static bool maintenanceMode = false;

	public static string maintenanceMsg = string.Empty;

	public static bool serverErrorOccured = false;
	public static int m_error_no = 0;
	public static StringBuilder m_error_msg = new StringBuilder(string.Empty);
	public static StringBuilder mainte_msg = new StringBuilder(string.Empty);
	public static bool stamina_timer_disp = true;

	private UILabel debugInfo;


	//////////////////////////////////////////////////////////////////////////
	// 約款同意ウィンドウ
	// v2.1
	[SerializeField] GameObject userPolicyPrefab;
	private GameObject userPolicy;

	//////////////////////////////////////////////////////////////////////////
	// ゲームレビュー
	public static int reviewServer = 0;

	//////////////////////////////////////////////////////////////////////////
	// ストーリーモードフラグ

	public static bool mStoryMode;

	public static bool IsStoryMode
	{
		get { return mStoryMode; }
		set { mStoryMode = value; }
	}

	private string storyFilename;

	private bool isChargeStamina;
	private bool isOpenItem;
	private bool isSearch;

	public CorrespondenceManager.StOmikujiDraw_rv omikujiDraw_rv;

	private GameObject cutin;
	private GameObject cutinskip;

	private Action policyCB;

	void Awake()
	{
		GameObject wgo = GameObject.Find("UI Root/DebugInfo");

		if (wgo != null)
		{
			debugInfo = wgo.GetComponent<UILabel>();
		}
		if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name.Contains("Outgame") == false)
		{
			isOutgame = false;
		}
		else
		{
			m_player = new PlayerOutgame();
			corresponding = true;
			curDirectoryName = new StringBuilder("TabView");

			Reset();
		}
		serverErrorOccured = false;

		// バージョンナンバー
		version_name_app = new StringBuilder(SingletonMonoBehaviour<Config>.Instance.configObject.app_version);
	}

	void OnEnable()
	{
		Debug.Log("GameManager.OnEnable");
		StoreManager.onPurchaseSucceededEvent += OnPurchaseSucceeded;
		StoreManager.onPurchaseFailedEvent += OnPurchaseFailed;
		StoreManager.onPurchaseRestoreEvent += OnPurchaseRestore;
	}

	void OnDisable()
	{
		Debug.Log("GameManager.OnDisable");
		StoreManager.onPurchaseSucceededEvent -= OnPurchaseSucceeded;
		StoreManager.onPurchaseFailedEvent -= OnPurchaseFailed;
		StoreManager.onPurchaseRestoreEvent -= OnPurchaseRestore;
	}

	public static ScreenMode screenMode
	{
		get
		{
			float r16_9 = 16.0f / 9.0f;
			float r16_10 = 16.0f / 10.0f;
			float r4_3 = 4.0f / 3.0f;

			float current = (float)Screen.width / (float)Screen.height;

			ScreenMode now;
			if (current < r4_3 + 0.001f)
			{
				now = ScreenMode.SCREEN_4_3;
			}
			else if (current < r16_10 + 0.001f)
			{
				now = ScreenMode.SCREEN_16_10;
			}
			else
			{
				now = ScreenMode.SCREEN_16_9;
			}
			Pritevo.Utility.NotEditor.Debug.LogFormat("ScreenMode: {0}x{1}, {2}({3}, {4}, {5}), {6}", Screen.width, Screen.height, current, r16_9, r16_10, r4_3, now);
			return now;
		}
	}


	public static void Reset()
	{
#if !UNITY_STANDALONE_WIN 
		Resources.UnloadUnusedAssets();
        GC.Collect();

		long memory = System.GC.GetTotalMemory(false);
		Pritevo.Utility.NotEditor.Debug.LogWarningFormat("GC: {0:f1} mb", memory / 1000.0f / 1000.0f);
#endif
	}

	// Use this for initialization
	void Start()
	{
		cm = GetComponent<CorrespondenceManager>();

		if (isOutgame == false)
		{
			return;
		}

		Time.timeScale = 1.0f;       //これがないと強制的にポーズになる!
		StartCoroutine(Init());
	}


	//////////////////////////////////////////////////////////////////////////

	private IEnumerator Init()
	{
		cm = GetComponent<CorrespondenceManager>();
        SingletonMonoBehaviour<AudioManager>.Instance.bgmStop();
		playerStatusWindow = GameObject.Find("PlayerStatusWindow").GetComponent<PlayerStatusWindow>();
		pageInfo = GameObject.Find("PageInfo").GetComponent<PageInfo>();

		m_mask = GameObject.Find("Mask").GetComponent<BoxCollider>();
		m_mask.enabled = false;

		m_tabView = tabBg.transform.FindChild("TabView").GetComponent<TabView>();

		tabBg.SetActive(false);

		m_player.data.name = string.Empty;
		if (SingletonMonoBehaviour<GetPlayerID>.Instance.status == GetPlayerID.kStatus.NewPlayer)
		{
			// チュートリアルユーザにはゲーム開始のタイミングで情報パネルを必ず表示しておく
			// しかし、この初期チェック以後は前回通信できていないときは表示しない等の条件はあってよい
			resulting = false;
			DarkOut(0.5f);
			StartCoroutine(RegisterNewPlayer());
		}
		else
		{
			resulting = true;
			StartCoroutine(GetPlayerId(SingletonMonoBehaviour<GetPlayerID>.Instance.uuid));
			tabBg.SetActive(false);
		}

		cur_page = PAGE.MYPAGE;

		yield return null;
	}

	void Update()
	{
		MdPlayerLevelArray lvArray = MasterData.player_level_table;

		if (isOutgame == false)
		{
			return;
		}

		if (counter >= 0.0f)
		{
			counter = 0.0f;

			if (m_player.data.hyourou < m_player.data.hyourou_max)
			{
				if ((int)m_player.hyourou_time < 0)
				{
					m_player.data.hyourou++;
					m_player.hyourou_time = (ExpireTime)((int)m_player.hyourou_time + m_player.gain_stamina_interval);
					Pritevo.Utility.NotEditor.Debug.LogFormat("兵糧を回復します。: {0}/{1}, {2}秒", m_player.data.hyourou, m_player.data.hyourou_max, (int)m_player.hyourou_time);
				}
			}
			if (m_player.data.sousaku_ticket < m_player.max_sousakuTicket)
			{
				if ((int)m_player.sousaku_ticket_time < 0)
				{
					m_player.data.sousaku_ticket++;
					m_player.sousaku_ticket_time = (ExpireTime)((int)m_player.sousaku_ticket_time + m_player.gain_sousaku_ticket_interval);
					Pritevo.Utility.NotEditor.Debug.LogWarningFormat("捜索チケットを回復します。: {0}/{1}, {2}秒", m_player.data.sousaku_ticket, m_player.max_sousakuTicket, (int)m_player.sousaku_ticket_time);

					// 探索ウィンドウを開いている場合更新する
					GameObject searchWindow = GameObject.Find("SearchHomeWindow(Clone)");

					if (searchWindow != null)
					{
						SearchHomeWindow search = searchWindow.GetComponent<SearchHomeWindow>();
						search.NeedUpdate();
					}
				}
			}
		}
		counter += Time.deltaTime;

		cur_page = AnalyzeCurrentPage();
		if (cur_page == PAGE.MYPAGE && (loginBonusCheck == true && resulting == false && tutorialSet == null) || loginBonusCheckFlagForce == true)
		{
			loginBonusCheck = false;
			loginBonusCheckFlagForce = false;
			CheckLoginBonus();
		}
		loginBonusCheck = (cur_page != PAGE.MYPAGE);



		myPageMenu.MyUpdate();
		questMenu.MyUpdate();
		deckMenu.MyUpdate();
		searchMenu.MyUpdate();
		countryMenu.MyUpdate();
		gachaMenu.MyUpdate();
		friendMenu.MyUpdate();
		shopMenu.MyUpdate();
		otherMenu.MyUpdate();
	}

	//////////////////////////////////////////////////////////////////////////

	public void OpenItem(Item item_inbox)
	{
		StartCoroutine(ExecuteOpenItem(item_inbox));
	}
	private IEnumerator ExecuteOpenItem(Item item_inbox)
	{
		if (item_inbox == null)
		{
			yield break;
		}
		if (item_inbox.item_data == null)
		{
			yield break;
		}

		if (isOpenItem == true)
		{
			yield break;
		}
		isOpenItem = true;

		CorrespondenceManager.OpenItem openItem = new CorrespondenceManager.OpenItem();
		openItem.id = GameManager.m_player.data.id;
		openItem.own_item_ids = new List<int> { item_inbox.item_data.id };

		yield return StartCoroutine(
			cm.OpenItemFunc(openItem, (CorrespondenceManager.OpenItem_rv res) =>
		{
			DisplayOpenItem(item_inbox, res);
		}
		)
		);

		isOpenItem = false;
	}

	private void DisplayOpenItem(Item item_inbox, CorrespondenceManager.OpenItem_rv res)
	{
		if (res == null || ((res.own_items == null || res.own_items.Length == 0) && res.own_units == null))
		{
			return;
		}

		if (res.own_items != null)
		{

			int val = item_inbox.item_data.item_num;
			foreach (CorrespondenceManager.StItem stItem in res.own_items)
			{
				Item item = new Item(stItem);
				if (item.itemType == Item.ItemType.Zeni)
				{
					Debug.Log("銭を開封: " + item);
					GameManager.m_player.data.zeni += val;
				}
				else if (item.itemType == Item.ItemType.RalmerexPiece)
				{
					Debug.Log("榛名のかけらを開封: " + item);
					GameManager.m_player.ralmerexPieceFree += val;
				}
				else if (item.sub_category == 7)
				{
					Debug.Log("武将を開封: " + item);
				}
				else if (item.sub_category == 9)
				{
					Debug.Log("秘宝を開封: " + item);
				}
				else
				{
					Debug.Log("アイテムを開封: " + item);
					GameManager.m_player.item_box.Add(item);
				}
			}
		}

		if (res.own_units != null)
		{

			foreach (CorrespondenceManager.StUnitItem stUnitItems in res.own_units)
			{
				Debug.Log("武将を開封: " + stUnitItems);

				if (stUnitItems.own_unit != null)
				{
					General generalItem = new General(stUnitItems.own_unit);
					Debug.Log("武将を開封: " + generalItem);

					// BOXに追加
					GameManager.m_player.general_box.Add(generalItem);
				}
				if (stUnitItems.own_item != null)
				{
					Item weaponItem = new Item(stUnitItems.own_item);
					Debug.Log("初期武器を開封: " + weaponItem);

					// アイテムBOXに追加
					GameManager.m_player.item_box.Add(weaponItem);
				}
				if (stUnitItems.own_item_armor != null)
				{
					Item armorItem = new Item(stUnitItems.own_item_armor);
					Debug.Log("初期防具を開封: " + armorItem);

					// アイテムBOXに追加
					GameManager.m_player.item_box.Add(armorItem);
				}
				if (stUnitItems.own_items != null)
				{
					foreach (CorrespondenceManager.StItem stItem in stUnitItems.own_items)
					{
						Item item = new Item(stItem);
						Debug.Log("榛名を開封: " + item);

						GameManager.m_player.item_box.Add(item);
					}
				}
			}
		}

		for (int i = GameManager.m_player.present_box.Count - 1; i >= 0; i--)
		{
			Item presentItem = GameManager.m_player.present_box[i];
			if (presentItem.item_data.id == item_inbox.item_data.id)
			{
				GameManager.m_player.present_box.Remove(presentItem);
			}
		}

		string message;
		if (item_inbox.itemType == Item.ItemType.Zeni)
		{
			message = string.Format("{0}{1}を受け取りました。", item_inbox.item_data.item_num, item_inbox.name);
		}
		else
		{
			message = string.Format("{0}を\n{1}個受け取りました。", item_inbox.name, item_inbox.item_data.item_num);
		}

		window = (Instantiate(windowPrefab) as ConfirmWindow);
		window.Init(message, "受け取り完了", true, 0);
		GameObject presentViewGO = GameObject.Find("PresentView(Clone)");

		PresentView pView = presentViewGO.GetComponent<PresentView>();
		pView.Reload();

	}


	public IEnumerator Defection(int val)
	{
		Debug.LogWarning("離反: " + val);

		if (m_player.ralmerexPiece < val)
		{
			window = (Instantiate(windowPrefab) as ConfirmWindow);
			window.Init("「榛名のかけら」が足りません。", "榛名のかけら不足", true, 0);
		}
		else
		{
			m_player.ralmerexPiece -= val;

			m_player.data.shozoku_koku = 0;

			GameObject tabView = GameObject.Find("TabView");
			TabView tv = tabView.GetComponent<TabView>();
			tv.ExecuteNodeAction("Defection", false, true);
		}
		yield return null;
	}

	public IEnumerator ChargeWarTicket(int val)
	{
		CorrespondenceManager.PlayerData param = new CorrespondenceManager.PlayerData();
		param.id = GameManager.m_player.data.id;

		int ticket_after = 0;

		yield return StartCoroutine(
			cm.ChargeWarTicketFunc(param, (CorrespondenceManager.ChargeWarTicket_rv obj) =>
		{
			if (obj.err_no == 904)
			{
				Debug.LogWarning("榛名のかけら不足");
				window = (Instantiate(windowPrefab) as ConfirmWindow).GetComponent<ConfirmWindow>();

				if (SingletonMonoBehaviour<Config>.Instance.configObject.is_ios_omikuji)
				{
					//窮余の策
					string message = "ガチャを引くには \n「榛名のかけら」が必要です。\n\n卑弥呼のお告げを聞きますか？";
					window.Init(
						0,
						0,
						message,
						ConfirmWindow.Type.LeadToOmikuji,
						"「榛名のかけら」が足りません",
						0,
						withDarkScreen: true
					);
				}
				else
				{
					string message = "合戦チケット回復には「榛名のかけら」が必要です。\n" + "「榛名のかけら」購入画面へ進みます。";
					window.Init(
						0,
						0,
						message,
						ConfirmWindow.Type.LeadToPurchase,
						"「榛名のかけら」が足りません",
						withDarkScreen: true
					);

				}
			}
			else
			{
				ticket_after = obj.kassen_ticket;
			}
		}
		)
		);


		if (ticket_after == 0)
		{
			yield break;
		}

		m_player.data.kassen_ticket = ticket_after;
		m_player.ralmerexPiece -= val;

		GameObject.Find("WarHomeWindow(Clone)").GetComponent<WarHomeWindow>().NeedUpdate();
	}


	public IEnumerator ChargeSearchTicket(int val)
	{
		if (isSearch == true)
		{
			yield break;
		}
		isSearch = true;
		
		CorrespondenceManager.PlayerData param = new CorrespondenceManager.PlayerData();
		param.id = GameManager.m_player.data.id;


		int ticket_after = 0;

		yield return StartCoroutine(
			cm.ChargeSearchTicketFunc(param, (CorrespondenceManager.ChargeSearchTicket_rv obj) =>
		{
			if (obj.err_no == 904)
			{
				Debug.LogWarning("榛名のかけら不足");
				window = (Instantiate(windowPrefab) as ConfirmWindow);
				window.Init("「榛名のかけら」が足りません。", "榛名のかけら不足", true, 0);
			}
			else
			{
				ticket_after = obj.sousaku_ticket;
			}
		}
		)
		);


		if (ticket_after == 0)
		{
			isSearch = false;
			yield break;
		}

		m_player.data.sousaku_ticket = ticket_after;
		m_player.ralmerexPiece -= val;
		GameObject.Find("SearchHomeWindow(Clone)").GetComponent<SearchHomeWindow>().NeedUpdate();

		// 捜索チケットボタンのコライダを非アクティブにする
		GameObject.Find("ChargePassBill").GetComponent<TabNode>().enableButton = false;
		isSearch = false;

	}

	public IEnumerator StartScoreAttack()
	{
		Debug.Log("***** チャレンジモード 開始 *****");
		if (otherMenu.m_quest == null)
		{
			Pritevo.Utility.NotEditor.Debug.LogError("チャレンジモードが見つかりません。: otherMenu.m_quest");
			yield break;
		}

		if (m_player.generalExists == false)
		{
			// 持ち武将がいないときは、戦れない
			SingletonMonoBehaviour<AudioManager>.Instance.playSE(FileName.se["accept"]);
			StopQuest();
			yield break;
		}
		SingletonMonoBehaviour<AudioManager>.Instance.bgmStop();
		SingletonMonoBehaviour<AudioManager>.Instance.playSE(FileName.se["title"]);
		GameManager.curQuestId = otherMenu.m_quest.id;
		m_mask.enabled = true;

		GameObject.Find("OutgameScene").GetComponent<OutgameScene>().gotoIngame();

		yield break;

	}

	public IEnumerator GotoIngameWar()
	{
		curQuestId = 0;
		m_mask.enabled = true;

		DarkOut(true);

		SingletonMonoBehaviour<AudioManager>.Instance.bgmStop();
		SingletonMonoBehaviour<AudioManager>.Instance.playSE(FileName.se["startWar"]);
		yield return new WaitForSeconds(2.5f);


		Debug.Log("Starting Quest( " + curQuestId.ToString() + ")");

		if (GameObject.Find("SceneManager"))
		{
			// オンライン対戦の友達武将生存度を更新
			yield return StartCoroutine(UpdateGeneralFriendly());
			resulting = true;
			GameObject.Find("OutgameScene").GetComponent<OutgameScene>().gotoIngame();
		}
		else
		{
			Debug.LogWarning("There's no SceneManager!");
		}
	}



	private void ShowResult(ResultManager.ResultInfo info)
	{


		resultManager = (Instantiate(resultManagerPrefab) as ResultManager).GetComponent<ResultManager>();
		AdjustForUI(resultManager.transform, darkScreenLayer, Vector3.zero, Vector3.zero);

		resultManager.Init(info, tabBg);
	}

	private void ShowResult(WarResultManager.ResultInfo info)
	{

		warResultManager = (Instantiate(warResultManagerPrefab) as WarResultManager).GetComponent<WarResultManager>();
		AdjustForUI(warResultManager.transform, darkScreenLayer, Vector3.zero, Vector3.zero);
		tabBg.SetActive(true);
		warResultManager.Init(info, tabBg);
	}

	public static General CreateNewGeneral(int unitId = 0)
	{
		//新規の武将情報を作成
		General myNewGeneral = new General(
			new CorrespondenceManager.StUnit
			{
				player_id = GameManager.m_player.data.id,
				unit_id = (unitId == 0) ? UnityEngine.Random.Range(1, 21) : unitId,
				power_attack_lv = 1,
				deathblow_lv = 1
			}
		);
		return myNewGeneral;
	}

	public static Item CreateNewItem(Item.ItemType itemType)
	{
		CorrespondenceManager.StItem stItem = new CorrespondenceManager.StItem(0);
		Item item = new Item(stItem);
		if (itemType == Item.ItemType.Weapon)
		{
			if (stItem.item_id == 0)
			{
				item.item_data.item_id = UnityEngine.Random.Range(1, 101);
			}
			stItem.is_curse = "0";
		}
		else if (itemType == Item.ItemType.Armor)
		{
			stItem.is_curse = "0";
			if (stItem.item_id == 0)
			{
				item.item_data.item_id = UnityEngine.Random.Range(201, 270);
			}
		}
		else if (itemType == Item.ItemType.Supply)
		{
			if (stItem.item_id == 0)
			{
				//消費アイテム
				item.item_data.item_id = UnityEngine.Random.Range(701, 709);
			}
		}
		return item;
	}


	public IEnumerator ChargeStamina(int val)
	{
		if (isChargeStamina == true)
		{
			yield break;
		}
		isChargeStamina = true;

		CorrespondenceManager.PlayerData param = new CorrespondenceManager.PlayerData();
		param.id = GameManager.m_player.data.id;


		int stamina_after = 0;
		yield return StartCoroutine(
			cm.ChargeStamina(param, (CorrespondenceManager.ChargeStamina_rv obj) =>
		{

			if (obj.err_no == 904)
			{
				Debug.LogWarning("榛名のかけら不足");
				window = (Instantiate(windowPrefab) as ConfirmWindow);
				window.Init("「榛名のかけら」が足りません。", "榛名のかけら不足", true, 0);
			}
			else
			{
				stamina_after = obj.hyourou;
			}
		}
		)
		);



		if (stamina_after == 0)
		{
			isChargeStamina = false;
			yield break;
		}

		m_player.ralmerexPiece -= val;
		m_player.data.hyourou = stamina_after;
		window = (Instantiate(windowPrefab) as ConfirmWindow);
		window.Init("兵糧が回復しました。", "NONE", true, 0);
		isChargeStamina = false;
	}


	//////////////////////////////////////////////////////////////////////////

	public void CloseSubpage()
	{
		subpageIsOpen = false;
		curDirectoryName = new StringBuilder("Root");
	}


	public void SaleGeneral(int[] order)
	{
		int unitId = order[0];

		m_player.data.zeni += order[1];

		for (int i = 0; i < m_player.general_box.Count; i++)
		{
			General general = m_player.general_box[i];
			if (general.unit_data.id == unitId)
			{
				m_player.general_box.Remove(general);
				break;
			}
		}
		Debug.Log("General No." + unitId + " has been sold");
	}
}

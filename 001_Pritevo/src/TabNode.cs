/*
 * Turns a menu node into a working button from its name, then keeps its badge, press effect and
 * slide animation in step with the menus. A parent feeds SetNameAndFunction a "name/label" string;
 * that string renames the GameObject, SetNodeVisual picks the sprite or shows the label text, and
 * ModifyNode attaches exactly one click handler per name. Nearly every handler finds its partner
 * at click time with GameObject.Find, so it needs the named scene objects (Main Camera, QuestMenu,
 * DeckMenu, the window clones) to exist. MoveAndFit and MoveAndDestroy slide nodes in and out, and
 * unableFlag keeps a disabled node disabled after its entry tween. Update refreshes the Search and
 * Conquer badges.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Text;
using DG.Tweening;
using Pritevo.Audio;
using Pritevo.Configurate;
using Pritevo.MasterDataManager;
using Pritevo.Utility;

/// <summary>
/// Every click action is chosen by the GameObject name, so the same prefab serves all menus. The
/// name must be set through SetNameAndFunction before the node is clicked or animated.
/// </summary>
public class TabNode : CommandButton {
	/// <summary>
	/// Looked up on first use by the scene name "TabView" in ExecuteCommand and in SetNodeVisual's
	/// Otoshidama case, then cached for later calls.
	/// </summary>
	protected TabView tabView;

	/// <summary>
	/// Both slide tweens share this ease and duration, so nodes leaving and entering move on the
	/// same curve and timing.
	/// </summary>
	protected Ease myEase = Ease.InOutBack;
	protected float moveDuration = 0.37f;

	// NGUIの子を参照
	protected UILabel label;
	/// <summary>
	/// The image, label and icon are read by child position (0, 1, 2) in Awake, so the child order
	/// in the prefab must not change.
	/// </summary>
	protected UISprite image;
	protected UISprite icon;
	GameObject dateObj;
	UILabel dateLabel;
	protected UIButton uiButton;
	/// <summary>
	/// Tracks whether the press-scale tween has already started, so repeated OnPress(true) or
	/// OnPress(false) calls start no new tween.
	/// </summary>
	bool pressing = false;

	[SerializeField] protected GameObject timer;

	/// <summary>
	/// Key into FileName.se for PlaySe; the area-select tabs set it to empty, which makes PlaySe
	/// return without playing.
	/// </summary>
	string seStr = "accept";

	// Use this for initialization
	protected void Awake () {
		// Only nodes with at least three children get image, label, icon and the Date objects; on
		// any other node these stay null, and SetNodeVisual writes to image or label on every
		// path. Such a node also needs children named "Date" and "Date/Text", or the .gameObject
		// and GetComponent calls throw.
		if(transform.childCount >= 3){
			image = transform.GetChild(0).GetComponent<UISprite>();
			label = transform.GetChild(1).GetComponent<UILabel>();
			icon = transform.GetChild(2).GetComponent<UISprite>();
			dateObj = transform.FindChild("Date").gameObject;
			dateLabel = transform.FindChild("Date/Text").GetComponent<UILabel>();
		}
		// Cached here, but enableButton and the EndEstimate case fetch it again whenever the field
		// is null.
		uiButton = GetComponent<UIButton>();
	}

	/// <summary>
	/// Overrides the CommandButton hook. It hands the node name to TabView.ExecuteNodeAction, which
	/// performs the menu change for that name.
	/// </summary>
	protected override void ExecuteCommand(){
		if(tabView == null){
			tabView = GameObject.Find("TabView").GetComponent<TabView>();
		}

		tabView.GetComponent<TabView>().ExecuteNodeAction(gameObject.name, false, true);

		#region isTutorialComplete AnySDK移行（化粧箱）対応
		if(gameObject.name == "Gacha"){
			NotEditor.Debug.LogFormat ("ガチャ: SD_TUTORIAL_COMPLETE={0}", FileController.Load<bool>("tutorialComplete0630___")) ;
			// A Gacha press stores this local flag as true, after logging its previous value;
			// every later Gacha press writes it again.
			FileController.Save<bool>("tutorialComplete0630___", true);
		}
		#endregion
	}

	/// <summary>
	/// Expects "name/label", for example "Quest/Quest" gives the name "Quest" and the label text
	/// "Quest". A string with no '/' makes parts[1] throw. SetNodeVisual must run before
	/// ModifyNode: for "StaminaTimer" the default visual case writes the raw label first, and
	/// ModifyNode then writes the ON/OFF text over it.
	/// </summary>
	public void SetNameAndFunction(string name){
		var parts = name.Split('/');
		gameObject.name = parts[0];
		string label = parts[1];
		
		SetNodeVisual(gameObject.name, label);
		ModifyNode();
	}
	
	/** イベントをノードごとに再セット **/
	public void ModifyNode(){
		// "Empty" nodes return before any handler is added, so they never respond to clicks.
		if(gameObject.name == "Empty"){
			SetAsEmpty();
			return;
		}

		// Only Press is removed before the new handler is added. A handler added by any other case
		// stays registered if ModifyNode runs again on the same node, and the next run adds it a
		// second time.
		EventDelegate.Remove(uiButton.onClick, Press);
		switch(gameObject.name){
		case "DeckHome":// メインメニュー：武将
		case "Gacha":// メインメニュー：ガチャ
			EventDelegate.Add(uiButton.onClick, Press);
			break;

		case "FriendList":// メインメニュー：友達一覧
			EventDelegate.Add(uiButton.onClick, GotoFriendPage);
			break;
		case "TryGacha":// メインメニュー::ガチャ
			EventDelegate.Add(uiButton.onClick, TrySingleGacha);
			break;
		case "TryGacha10":// メインメニュー::ガチャ
			EventDelegate.Add(uiButton.onClick, Try10TimesGacha);
			break;
		case "TryZeniGacha":// メインメニュー::ガチャ
			EventDelegate.Add(uiButton.onClick, TryZeniGacha);
			break;

		case "Explore":
			EventDelegate.Add(uiButton.onClick, Press);
			break;

			//// クエストメニュー
		case "CurrentScenario":
		case "NextScenario":
		case "PreviousScenario":
		case "CurrentConquer":
		case "NextConquer":
		case "PreviousConquer":
		case "CurrentExplore":
		case "NextExplore":
		case "PreviousExplore":
			// These quest-selection tabs play no sound effect, because PlaySe returns as soon as
			// seStr is empty.
			seStr = string.Empty;

			EventDelegate.Add(uiButton.onClick, AreaSelect);
			break;

			// 合戦
		case "NextWarResult":
			// No click handler is added for this name. The button is passed to WarResultManager
			// and starts disabled. unableFlag stays false, so a later MoveAndFit completion turns
			// the button on again.
			GameObject.Find("WarResultManager(Clone)").GetComponent<WarResultManager>().SetReference(this);
			enableButton = false;			// 登録直後に判定されないように
			break;
		case "FriendRanking":
			EventDelegate.Add(uiButton.onClick, ShowFriendRanking);
			break;
		case "TotalRanking":
			EventDelegate.Add(uiButton.onClick, ShowTotalRanking);
			break;

			// 捜索
		case "ChargePassBill":
			EventDelegate.Add(uiButton.onClick, PurchasePassBill);
			break;
		case "SelectGeneral":
			EventDelegate.Add(uiButton.onClick, CheckPassBillAndAction);
			break;
		case "ApplyGeneral":
			EventDelegate.Add(uiButton.onClick, StartSearch);
			// ApplyGeneral only starts enabled if a GeneralDetailWindow clone is already open.
			// Otherwise SetDisabled also sets unableFlag, so the entry tween cannot turn it back
			// on.
			if(!CheckIsAvailable("ApplyGeneral")){
				SetDisabled();
			}
			break;

			// 武将一覧 ※ここではなく詳細で処理をする
		case "ClearDeck":
			EventDelegate.Add(uiButton.onClick, ClearDeck);
			break;
		case "RemoveGeneral":
			EventDelegate.Add(uiButton.onClick, RemoveGeneral);
			break;
		case "SupplyItem":
			EventDelegate.Add(uiButton.onClick, UseSupplyItems);
			break;
		case "ClearItemSupply":
			EventDelegate.Add(uiButton.onClick, ClearSupplyItems);
			break;
		case "UseItem":
		case "ChangeWeapon":
		case "ChangeArmor":
		case "CvProfile":
			EventDelegate.Add(uiButton.onClick, SwitchDispMode);
			break;
		
			// 榛名
		case "RandomRalmerex":
			EventDelegate.Add(uiButton.onClick, RandomRalmerex);
			break;

			// メインメニュー
		case "Quest":
			// CheckForNews("Quest") always returns true, so the Quest badge is always shown.
			icon.enabled = CheckForNews("Quest");
			EventDelegate.Add(uiButton.onClick, Press);
			break;
		case "Conquer":
			// Here the Conquer badge and date are only switched on, never off. Update keeps them
			// on and refreshes the date text each frame while the limit is positive.
			if(CheckForNews("Conquer")){
				icon.enabled = true;
				dateObj.SetActive(true);
			}
			EventDelegate.Add(uiButton.onClick, Press);
			break;
		case "StartQuest":
		case "StartConquer":
			EventDelegate.Add(uiButton.onClick, GotoIngameQuest);
			break;

		case "Search":
			icon.enabled = CheckForNews("Search");
			EventDelegate.Add(uiButton.onClick, Press);
			break;
		case "Country":
			icon.enabled = CheckForNews("Country");
			EventDelegate.Add(uiButton.onClick, Press);
			break;

		case "SetRalmerex":
			EventDelegate.Add(uiButton.onClick, SaveRalmerexSetAndBack);
			break;

		case "ExecSellItem":
			EventDelegate.Add(uiButton.onClick, ExecSellItem);
			break;

		case "ExecConvItem":
			EventDelegate.Add(uiButton.onClick, ExecConvItem);
			break;

		case "Friend":
			icon.enabled = CheckForNews("Friend");	// 要望への応答状態
			EventDelegate.Add(uiButton.onClick, Press);
			break;
		case "FriendRequest":
			EventDelegate.Add(uiButton.onClick, Press);
			break;

		case "Shop":
			EventDelegate.Add(uiButton.onClick, Press);
			break;
		case "Purchase":
			// Each run of ModifyNode on a Purchase node adds another ShopButton component, and the
			// click goes to that component's Press rather than this class's Press.
			ShopButton shopbtn = this.gameObject.AddComponent<ShopButton>();
			EventDelegate.Add(uiButton.onClick, shopbtn.Press);
			break;
		case "Otoshidama":
			EventDelegate.Add(uiButton.onClick, Press);
			break;

		case "Charge":
			EventDelegate.Add(uiButton.onClick, AskForCharge);
			break;
		case "Defection":
			EventDelegate.Add(uiButton.onClick, AskWithWindow);
			break;
		case "ExpandUnitCapacity":
			EventDelegate.Add(uiButton.onClick, AskExpandUnitCapacity);
			break;
		case "ExpandItemCapacity":
			EventDelegate.Add(uiButton.onClick, AskExpandItemCapacity);
			break;
		
		case "ExecuteBreakCurse":
			EventDelegate.Add(uiButton.onClick, AskForExecute);
			break;
		case "AskForEstimate":
			EventDelegate.Add(uiButton.onClick, AskForExecute);
			break;
		case "CheckAll":
			EventDelegate.Add(uiButton.onClick, CheckAll);
			break;
		case "ClearAll":
			EventDelegate.Add(uiButton.onClick, ClearAll);
			break;
		case "ExecuteEstimate":
			EventDelegate.Add(uiButton.onClick, ExecuteEstimate);
			break;
		case "EndEstimate":
			// The UIButton is fetched again here if the field is null, in case Awake did not set
			// it.
			if(uiButton == null){
				uiButton = GetComponent<UIButton>();
			}
			EventDelegate.Add(uiButton.onClick, EndEstimate);
			break;

		//	チャレンジ
		case "StartChallenge":
			EventDelegate.Add(uiButton.onClick, AskForStartChallengeMode);
			break;

		//	削除不可　Empty
		case " ":
			SetDisabled();
			break;
			// デバッグ
		case "DebTutorial":
			EventDelegate.Add (uiButton.onClick, TutorialFlag);
			break;
		case "DebItem":
			EventDelegate.Add (uiButton.onClick, GetSupply);
			break;
		case "DebWeapon":
			EventDelegate.Add (uiButton.onClick, GetWeapon);
			break;
		case "DebArmor":
			EventDelegate.Add (uiButton.onClick, GetArmor);
			break;
		case "DebRalmerex":
			EventDelegate.Add (uiButton.onClick, GetRalmerex);
			break;
		case "DebTreasure":
			EventDelegate.Add (uiButton.onClick, GetTreasure);
			break;
		case "DebGold":
			EventDelegate.Add (uiButton.onClick, GetGold);
			break;
		case "DebRalmerexPiece":
			EventDelegate.Add (uiButton.onClick, GetRalmerexPiece);
			break;
		case "SetStageParam":
			EventDelegate.Add (uiButton.onClick, OpenDebugWindow);
			break;
		case "SetQuestClear":
			EventDelegate.Add (uiButton.onClick, SetQuestClear);
			break;
		case "DebAddFriend":
			EventDelegate.Add (uiButton.onClick, DebAddFriend);
			break;
		case "DebFiveGeneral":
			EventDelegate.Add (uiButton.onClick, DebFiveGeneral);
			break;
		case "DebAllGeneral":
			EventDelegate.Add (uiButton.onClick, DebAllGeneral);
			break;
		case "DebAllItem":
			EventDelegate.Add (uiButton.onClick, DebAllItem);
			break;
		case "DelAllItem":
			EventDelegate.Add (uiButton.onClick, DelAllItem);
			break;
		case "DebExp":
			EventDelegate.Add (uiButton.onClick, DebExp);
			break;
		case "DebExpGeneral":
			EventDelegate.Add (uiButton.onClick, DebExpGeneral);
			break;
		case "DebFriendly":
			EventDelegate.Add (uiButton.onClick, DebFriendly);
			break;
		case "DebRestart":
			EventDelegate.Add (uiButton.onClick, DebRestart);
			break;
		case "StaminaTimer":
			// The label shows the current static display flag; SetTimerDisp flips that flag and
			// rewrites the same text on each click.
			label.text = "兵糧時間表示\n" + (GameManager.stamina_timer_disp ? "ON" : "OFF");
			EventDelegate.Add(uiButton.onClick, SetTimerDisp);
			break;
		case "DispLocalData":
			EventDelegate.Add (uiButton.onClick, DispLocalData);
			break;

			// その他
		case "UsePolicy":
			EventDelegate.Add (uiButton.onClick, DisplayTermsView);
			break;
		case "Help":
			EventDelegate.Add (uiButton.onClick, DisplayHelpView);
			break;
		case "Inquiry":
			EventDelegate.Add (uiButton.onClick, OpenMailer);
			break;
		case "PurchaseHistory":
			EventDelegate.Add (uiButton.onClick, DisplayPurchaseHistory);
			break;
		case "Commercial":
			EventDelegate.Add (uiButton.onClick, DisplayTheSpecifiedCommercialTransactionActView);
			break;
		case "ChangeName":
			EventDelegate.Add (uiButton.onClick, DisplayNameChange);
			break;
		case "SerialCode":
			EventDelegate.Add (uiButton.onClick, DisplaySerialCode);
			break;

			// 功績
		case "Achievement":
		case"WeeklyAchievement":
			EventDelegate.Add (uiButton.onClick, SwitchAchieveMent);
			break;
		case "AchievementInfo":
			EventDelegate.Add (uiButton.onClick, DisplayAchievementInfo);
			break;

		case "Story":
			EventDelegate.Add (uiButton.onClick, PressStory);
			break;

		//	Warは使用中止
		case "War":
			// Press is added, but SetNotForUse then turns off the UIButton component itself, so
			// the button does not respond.
			EventDelegate.Add (uiButton.onClick, Press);
			SetNotForUse();
			break;
		// Any name not listed above falls back to Press, the CommandButton click path.
		default:
			EventDelegate.Add(uiButton.onClick, Press);
			break;
		}
	}


	/** 下か上に移動しながら消滅 **/
	public void MoveAndDestroy(float delay, bool forward){
		MoveAndDestroy(delay, forward, 0);
	}
	/// <summary>
	/// The X offset is applied at once. Y is then tweened to an absolute local Y of +60 (forward)
	/// or -60 (backward), not to a value relative to the current Y, and the object is destroyed
	/// when the tween ends. For example, delay 0.1 ends at about 0.47 s.
	/// </summary>
	public void MoveAndDestroy(float delay, bool forward, float offsetX){
		transform.localPosition += new Vector3(offsetX, 0, 0);

		float destY = 60f * (forward ? 1 : -1);
		transform.DOLocalMoveY(destY, moveDuration)
			.SetDelay(delay)
			.SetEase(myEase)
			.OnComplete(() => Destroy(gameObject));
	}

	/** 下か上から移動して所定の位置に来るのを待つ **/
	public void MoveAndFit(float delay, bool forward){
		// The current local Y is the target. The node is first moved 60 units against the
		// direction (forward starts at y-60) and then tweened back to y. With MoveAndDestroy this
		// means that on forward both the outgoing and incoming nodes move upward. On completion
		// the button is turned on unless SetDisabled has set unableFlag.
		float destY = base.transform.localPosition.y;
		float offsetY = 60f * (forward ? 1 : -1);
		base.transform.localPosition += new Vector3(0, -offsetY);
		transform.DOLocalMoveY(destY, moveDuration)
			.SetDelay(delay)
			.SetEase(myEase)
			.OnComplete(() => enableButton = !unableFlag);
	}
	
	/** 空白にしてクリックを無効に **/
	public void SetAsEmpty(){
		// Hides the sprite and label by alpha only, leaving them active. A null tweenTarget stops
		// the UIButton color tween from acting on the hidden child. SetDisabled then keeps the
		// node disabled through MoveAndFit.
		transform.GetChild(0).GetComponent<UISprite>().alpha = 0;
		transform.GetChild(1).GetComponent<UILabel>().alpha = 0;
		uiButton.tweenTarget = null;
		SetDisabled();
	}

	/// <summary>
	/// Of these checks, only ApplyGeneral is called in this class. It relies on the
	/// GameObject-to-bool conversion, which is true while the window clone exists. Matching needs
	/// at least one war ticket, Search needs fewer than 3 search tickets, and any other name
	/// returns false.
	/// </summary>
	bool CheckIsAvailable(string objectName){
		switch(objectName){
		case "Matching":
			return GameManager.m_player.data.kassen_ticket >= 1;
		case "Search":
			return GameManager.m_player.data.sousaku_ticket < 3;
		case "ApplyGeneral":
			return GameObject.Find("GeneralDetailWindow(Clone)");
		case "GeneralDetail":
			return DeckMenu.GetCurrentGeneralSelection() != -1;
		default:
			return false;
		}
	}

	/// <summary>
	/// Maps onto UIButton.isEnabled, the state that NGUI shows as greyed out. Both accessors fetch
	/// the component again whenever the cached field is null.
	/// </summary>
	public bool enableButton{
		get{
			if(uiButton == null){
				uiButton = GetComponent<UIButton>();
			}
			return uiButton.isEnabled;
		}
		set{
			if(uiButton == null){
				uiButton = GetComponent<UIButton>();
			}
			uiButton.isEnabled = value;
		}
	}
	
	/** 合戦チケットの有無で特定ボタン押下時の処理を振り分け **/
	public void CheckTicketAndAction(){
		// With no war ticket, opens a ChargeWarTicket confirm window with a cost of 1 instead of
		// pressing. With one or more tickets it behaves like a normal press.
		if(GameManager.m_player.data.kassen_ticket < 1){
			int count = 1;
			ConfirmWindow win = Instantiate(window) as ConfirmWindow;
			string msg = "榛名のかけらを１個使用することで\n合戦チケットを全て回復させる事か可能です。\n回復しますか？";
			string msg_top = "合戦チケット不足";
			win.Init(count, 0, msg, ConfirmWindow.Type.ChargeWarTicket, msg_top);
		} else{
			Press();
		}
	}

	/** 捜索チケットがありかつ捜索枠が残っている場合には通常ボタン、
	    残っていなければ購入か枠拡張を尋ねる **/
	public void CheckPassBillAndAction(){
		// The checks run in order. With no search ticket, it offers a refill costing 1. If every
		// search slot is in use, it either reports that the slot count is already at
		// max_sousakuSlot or offers to expand for 5. Otherwise it presses. For example,
		// unit_search_max 3, three searches running and max_sousakuSlot 5 give the expand offer.
		if(GameManager.m_player.data.sousaku_ticket <= 0){
			int charge = 1;
			ConfirmWindow win = Instantiate(window) as ConfirmWindow;
			string msg = "榛名のかけらを１個消費して\n「捜索チケット」を全回復させる事ができます。\n回復しますか？";
			string msg_top = "「捜索チケット」がありません";
			win.Init(charge, 0, msg, ConfirmWindow.Type.ChargeSearchTicket, msg_top);
		} else if(GameManager.m_player.searchInfoList.Count >= GameManager.m_player.data.unit_search_max){
			ConfirmWindow win = Instantiate(window) as ConfirmWindow;
			if(GameManager.m_player.data.unit_search_max >= GameManager.m_player.max_sousakuSlot){
				win.Init("もうこれ以上捜索枠を増やす事はできません。", "捜索枠が最大です。", true);
				// The notice window's "Text" label size is set after Init, so it overrides what
				// Init set.
				win.transform.FindChild("Text").GetComponent<UILabel>().fontSize = 30;
			} else{
				int charge = 5;
				string msg = string.Format("「榛名のかけら」を{0}個消費して\n同時に捜索できる武将の数を増やせます。\n\n捜索枠の拡大を行いますか？", charge);
				string msg_top = "捜索枠の拡大が可能です";
				win.Init(charge, 0, msg, ConfirmWindow.Type.ExtendSearchSlot, msg_top);
			}
		} else{
			Press();
			// The press happens first. When the player owns no generals, a notice window is also
			// opened on top.
			if(GameManager.m_player.general_box.Count <= 0){
				ConfirmWindow win = Instantiate(window) as ConfirmWindow;
				string msg = "ガチャを回して武将をゲットしよう！";
				string msg_top = "武将を一体も持っていません";
				win.Init(msg, msg_top, true);
			}
		}
	}
	
	
	/** 捜索終了ボタンから捜索チケットを購入する窓を立ち上げる **/
	public void PurchasePassBill(){
		// Init fills only the first message line. The later block fills and moves the window's
		// labels at child indices 2, 7 and 11 to show three lines, so it depends on the child
		// order of the ConfirmWindow prefab.
		ConfirmWindow win = Instantiate(window) as ConfirmWindow;
		int charge = 1;
		string top_str = "「捜索チケット」を回復します。";
		string str = "「榛名のかけら」を１個消費して";
		string str2 = "「捜索チケット」を全回復させる事ができます。";
		string str3 = "回復しますか？";
		win.Init(charge, 0, str, ConfirmWindow.Type.ChargeSearchTicket, top_str);
		
		// UI調整
		UILabel label2 = win.transform.GetChild(2).GetComponent<UILabel>();
		UILabel label7 = win.transform.GetChild(7).GetComponent<UILabel>();
		UILabel label11 = win.transform.GetChild(11).GetComponent<UILabel>();
		label2.transform.localPosition = new Vector3(0, 40, 0);
		label2.fontSize = 28;
		label2.spacingX = -3;
		label7.transform.localPosition = new Vector3(0, 26, 0);
		label7.enabled = true;
		label7.fontSize = 30;
		label7.spacingX = -2;
		label7.text = str2;
		label11.enabled = true;
		label11.transform.localPosition = new Vector3(0, -7, 0);
		label11.fontSize = 28;
		label11.spacingX = -3;
		label11.text = str3;
	}
	
	#region メニュー　メインメニュー

	// 友人一覧を表示
	public void GotoFriendPage(){
		// The subpage is closed before the page is switched to FRIEND.
		GameManager gameManager = GameObject.Find("Main Camera").GetComponent<GameManager>();
		gameManager.CloseSubpage();
		GameManager.cur_page = GameManager.PAGE.FRIEND;
	}
	
	/** Tabのタップまたはスワイプにより処理を実行　 **/
	public void AreaSelect(){
		// Reads the direction from the name: "Next…" moves the selection forward, "Previous…"
		// moves it back, and "Current…" selects the shown area. A name with none of these only
		// logs.
		QuestMenu questMenu = GameObject.Find("QuestMenu").GetComponent<QuestMenu>();
		NotEditor.Debug.LogFormat("AreaSelect: {0}, {1}", gameObject, questMenu);
		if(gameObject.name.Contains("Next")){
			questMenu.SwitchSelectionByTab(true);
		} else if(gameObject.name.Contains("Previous")){
			questMenu.SwitchSelectionByTab(false);
		} else if(gameObject.name.Contains("Current")){
			questMenu.SelectJustArea();
		} else{
			NotEditor.Debug.Log("no action has been defined.");
		}
	}
	#endregion

	#region 合戦サブメニュー
	
	/// <summary>
	/// Both ranking buttons call QuestMenu.DeleteRankingView and pass the ranking kind as "Friend"
	/// or "Total".
	/// </summary>
	public void ShowFriendRanking(){
		GameObject.Find("QuestMenu").GetComponent<QuestMenu>().DeleteRankingView("Friend");
	}
	public void ShowTotalRanking(){
		GameObject.Find("QuestMenu").GetComponent<QuestMenu>().DeleteRankingView("Total");
	}	
	#endregion
	#region 捜索サブメニュー
	/// <summary>
	/// An index of -1 means no general is selected, so the method returns. Any other index is used
	/// directly into general_box. A general at max level first gets a General_LevelMax confirm
	/// window; any other general opens the start-search window straight away.
	/// </summary>
	public void StartSearch(){
		int index = GameObject.Find("SearchMenu").GetComponent<SearchMenu>().GetCurrentSelectionInSearchMenu();
		if(index == -1){ return; }
		General general = GameManager.m_player.general_box[index];
		if(general.is_max_lv){
			ConfirmWindow win = Instantiate(window) as ConfirmWindow;
			string msg = "選択した武将はレベルが最大になっています。\n本当によろしいですか？";
			string msg_top = "武将レベルが最大です";
			win.Init(0, 0, msg, ConfirmWindow.Type.General_LevelMax, msg_top);
		} else{
			GameObject.Find("SearchMenu").GetComponent<SearchMenu>().DisplayStartSearchWindow();
		}
	}
	#endregion
	#region デッキサブメニュー

	public void SwitchDispMode(){
		// The node name is stored in GameManager.curDirectoryName before the window lookup, so it
		// is recorded even when no detail window is open.
		var tmp = new StringBuilder(gameObject.name);
		GameManager.curDirectoryName = tmp;
		UnityEngine.GameObject obj =  UnityEngine.GameObject.Find("GeneralDetailWindow(Clone)");
		if(obj == null){
			return;
		}
		GeneralDetailWindow win = obj.GetComponent<GeneralDetailWindow>();
		switch(gameObject.name)
		{
		case "UseItem":
			win.SwitchDisplayMode(GeneralDetailWindow.DispMode.Supplies);
			// Only UseItem also runs ExecuteCommand, so TabView performs its action for this node
			// after the window switches to the supplies view.
			ExecuteCommand();
			break;
		case "ChangeWeapon":
			win.SwitchDisplayMode(GeneralDetailWindow.DispMode.Weapons);
			break;
		case "ChangeArmor":
			win.SwitchDisplayMode(GeneralDetailWindow.DispMode.Armors);
			break;
		case "CvProfile":
			win.SwitchDisplayMode(GeneralDetailWindow.DispMode.CvProfile);
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Does nothing if no DeckMenu object is in the scene.
	/// </summary>
	public void UseSupplyItems(){
		UnityEngine.GameObject obj =  UnityEngine.GameObject.Find("DeckMenu");
		if(obj == null){
			return;
		}
		DeckMenu menu = obj.GetComponent<DeckMenu>();
		menu.DisplaySupplyItem();
	}

	public void ClearSupplyItems(){
		// tempSelections is the static selection list that ExecSellItem reads and that ClearAll
		// also clears as a fallback.
		DeckMenu.tempSelections.Clear();
	}
	#endregion
	#region 抽選サブメニュー
	public void AskForCharge(){
		// The shortcut variant first sends TabView to the Shop menu, which needs the node's parent
		// to hold a TabView.
		if(gameObject.name == "ChargeButton_Shortcut"){
			transform.parent.GetComponent<TabView>().ExecuteNodeAction("Shop", false, true);
		}

		ConfirmWindow win = Instantiate(window) as ConfirmWindow;
		// With full hyourou, only a notice is shown. Otherwise a Charge confirm window with a cost
		// of 1 opens. "Charge" is stored as curDirectoryName in both cases.
		if(GameManager.m_player.data.hyourou >= GameManager.m_player.hyourou_max){
			string msg = "兵糧が減少していません！";
			win.Init(msg, "NONE", true);
		} else{
			string msg = "榛名のかけらを消費して兵糧を回復させますか？\nバージョン1.2.38以降、榛名のかけらの販売は終了させて頂きました。\n榛名のかけらご使用にはご注意下さい。";
			win.Init(1, 0, msg, ConfirmWindow.Type.Charge, "NONE");
		}
		var tempName = new StringBuilder("Charge");
		GameManager.curDirectoryName = tempName;
	}
	#endregion
	#region ガチャサブメニュー
	
	public void TrySingleGacha(){
		// Returns while a GachaWindow clone is open, so a second tap cannot start another draw
		// request. The other two draw buttons use the same check.
		if(GameObject.Find("GachaWindow(Clone)")){ return; }

		GameObject.Find("GachaMenu").GetComponent<GachaMenu>().AskForGacha();
	}
	public void Try10TimesGacha(){
		if(GameObject.Find("GachaWindow(Clone)")){ return; }

		GameObject.Find("GachaMenu").GetComponent<GachaMenu>().AskForGacha10();
	}
	public void TryZeniGacha(){
		if(GameObject.Find("GachaWindow(Clone)")){ return; }

		GameObject.Find("GachaMenu").GetComponent<GachaMenu>().AskForZeniGacha();
	}
	#endregion
	#region ショッピングメニュー
	public void AskWithWindow(){
		// All three shop prompts go through GameManager.AskWithWindow. Only Defection passes a
		// follow-up name ("Shop").
		GameObject.Find("Main Camera").GetComponent<GameManager>().AskWithWindow(ConfirmWindow.Type.Defection, "Shop");
	}
	public void AskExpandUnitCapacity(){
		GameObject.Find("Main Camera").GetComponent<GameManager>().AskWithWindow(ConfirmWindow.Type.ExpandUnitCapacity, string.Empty);
	}
	public void AskExpandItemCapacity(){
		GameObject.Find("Main Camera").GetComponent<GameManager>().AskWithWindow(ConfirmWindow.Type.ExpandItemCapacity, string.Empty);
	}
	#endregion

	#region toolménu

	/// <summary>
	/// Setting both the UIButton state and unableFlag is what keeps the button off after MoveAndFit
	/// ends.
	/// </summary>
	public void SetDisabled(){
		enableButton = false;
		unableFlag = true;
	}

	private bool unableFlag = false;

	/// <summary>
	/// Turns off the UIButton component rather than setting isEnabled, and leaves unableFlag unset.
	/// </summary>
	public void SetNotForUse(){
		uiButton.enabled = false;
	}

	/** ノードの名前と隠しデータ(node.label)より画像ファイル名を割り当て、 **/
	/** 該当の画像があれば画像を、画像が無ければnode.labelをノードの表示名とする。 **/
	private void SetNodeVisual(string nodeName, string nodeLabel){
		// Each known name gets a fixed sprite and its label text is hidden by the line after the
		// switch. Any unknown name shows nodeLabel as text and returns early, so its label stays
		// visible. For example, "Foo/Bar" shows the text "Bar". Some cases also disable the node.
		switch(nodeName){
		#region メインメニュー
		case "Quest":
			image.spriteName = "020_30home_uibtn1";
			break;
		case "Story":
			image.spriteName = "020_30home_uibtn11";
			break;
		case "Country":
			image.spriteName = "020_30home_uibtn2";
			break;
		case "DeckHome":
			image.spriteName = "020_30home_uibtn7";
			break;
		case "Friend":
			image.spriteName = "020_30home_uibtn3";
			break;
		case "Gacha":
			image.spriteName = "020_30home_uibtn4";
			break;
		case "Shop":
			image.spriteName = "020_30home_uibtn5";
			break;
		case "Other":
			image.spriteName = "020_30home_uibtn6";
			break;
		#endregion
		#region クエスト冒険
		case "Scenario":
			image.spriteName = "020_40syutujin_uibtn1";
			break;
		case "Conquer":
			image.spriteName = "020_40syutujin_uibtn2";
			break;
		case "Explore":
			image.spriteName = "020_40syutujin_uibtn4";
			break;
		case "Search":
			image.spriteName = "020_40syutujin_uibtn5";
			break;
		case "Temple":
			image.spriteName = "020_30home_uibtn9";
			break;
		#endregion
		#region クエスト選択
		case "PreviousScenario":
		case "PreviousConquer":
		case "PreviousExplore":
			image.spriteName = "020_41scenario_uibtn2";
			break;
		case "CurrentScenario":
		case "CurrentConquer":
		case "CurrentExplore":
			image.spriteName = "020_41scenario_uibtn1";
			break;
		case "NextScenario":
		case "NextConquer":
		case "NextExplore":
			image.spriteName = "020_41scenario_uibtn3";
			break;
		case "StartQuest":
		case "StartConquer":
		case "StartChallenge":
			image.spriteName = "020_41scenario_uibtn4";
			break;
		#endregion
		#region 合戦
		case "Ranking":
			image.spriteName = "020_44kassen_uibtn1";
			break;
		case "Matching":
			image.spriteName = "020_44kassen_uibtn2";
			break;
		case "NextWarResult":
			image.spriteName = "020_44kassen_uibtn4";
			break;
		#endregion
		#region 捜索
		case "ChargePassBill":
			image.spriteName = "020_45sousaku_uibtn1";
			break;
		case "SelectGeneral":
			image.spriteName = "020_45sousaku_uibtn2";
			break;
		case "ApplyGeneral":
			image.spriteName = "020_45sousaku_uibtn3";
			break;
		#endregion
		#region ランキング
		case "FriendRanking":
			image.spriteName = "020_442ranking_uibtn1";
			break;
		case "TotalRanking":
			image.spriteName = "020_442ranking_uibtn2";
			break;
		case "StartWar":
			image.spriteName = "020_441kasel_uibtn1";
			break;
		case "Rematching":
			image.spriteName = "020_442ranking_btn_research";
			break;
		#endregion
		#region 内政
		case "AchievementMain":
			image.spriteName = "020_50naisei_uibtn6";
			break;
		case "Achievement":
			image.spriteName = "020_50naisei_uibtn10";
			break;
		case "WeeklyAchievement":
			image.spriteName = "020_50naisei_uibtn9";
			break;
		case "AchievementInfo":
			image.spriteName = "020_50naisei_uibtn8";
			break;
		case "Deck":
			image.spriteName = "020_50naisei_uibtn3";
			break;
		case "GeneralList":
			image.spriteName = "020_50naisei_uibtn4";
			break;
		case "ItemList":
			image.spriteName = "020_50naisei_uibtn5";
			break;
		case "SellItem":
			image.spriteName = "020_551sell_uibtn1";
			break;
		case "SupplyItem":
			image.spriteName = "020_53busyoinfo_uibtn5";
			break;
		case "ClearItemSupply":
			image.spriteName = "020_64kantei_uibtn3";
			break;
		case "ExecSellItem":
			image.spriteName = "020_551sell_uibtn2";
			break;
		case "ConvItem":
			image.spriteName = "020_551henkan_uibtn1";
			break;
		case "ExecConvItem":
			image.spriteName = "020_551henkan_uibtn2";
			break;
		case "GeneralDetail":
			image.spriteName = "020_52ichiran_uibtn1";
			break;
		case "ClearDeck":
			image.spriteName = "020_51butai_uibtn1";
			break;
		case "RemoveGeneral":
			image.spriteName = "020_51butai_uibtn2";
			// Because && binds tighter than ||, this disables the button for deck 0 slot 0 or for
			// any empty slot. GetGeneralInDeck is called before the test, so its result is used
			// even for deck 0 slot 0.
			General general = GameManager.m_player.GetGeneralInDeck(GameManager.m_player.curDeckIndex, GameManager.currentDeckSlotSelection);
			if(GameManager.m_player.curDeckIndex == 0 && GameManager.currentDeckSlotSelection == 0 || general.isEmpty){
				SetDisabled();
			}
			break;
		case "UseItem":
			image.spriteName = "020_53busyoinfo_uibtn1";
			break;
		case "ChangeWeapon":
			image.spriteName = "020_53busyoinfo_uibtn2";
			break;
		case "ChangeArmor":
			image.spriteName = "020_53busyoinfo_uibtn3";
			break;
		case "CvProfile":
			image.spriteName = "020_53busyoinfo_uibtn4";
			break;
		case "Ralmerex":
			image.spriteName = "020_50naisei_uibtn12";
			break;
		case "SetRalmerex":
			image.spriteName = "020_56haruna_uibtn1";
			break;
		case "RandomRalmerex":
			image.spriteName = "020_56haruna_uibtn2";
			break;
		#endregion
		#region 友キング
		case "FriendRequest":
			image.spriteName = "020_90nakama_uibtn1";
			break;
		case "FriendSearch":
			image.spriteName = "020_90nakama_uibtn2";
			break;
		case "Friend_2":
			image.spriteName = "020_91shinsei_uibtn1";
			break;
		#endregion

		#region ガちゃ
		case "TryGacha":
			image.spriteName = "020_81gatya_uibtn1";
			break;
		case "TryGacha10":
			image.spriteName = "020_81gatya_uibtn2";
			break;
		case "TryZeniGacha":
			image.spriteName = "020_81gatya_uibtn3";
			break;
		#endregion
		#region イベントやショップ
		case "Purchase":
			Config config = Config.Instance;
			// When the config flag is set, the Purchase node gets a blank sprite and its UIButton
			// is switched off.
			if (config.configObject.is_ios_omikuji) {
				image.spriteName = "020_60yorozuya_uibtn1_blank";
				SetNotForUse();
			} else{
				image.spriteName = "020_60yorozuya_uibtn1";
			}
			break;
		case "Otoshidama":
			image.spriteName = "010_092otoshi_uibtn1";
			if(tabView == null){
				tabView = GameObject.Find("TabView").GetComponent<TabView>();
			}
			// The New Year gift node stays disabled unless TabView reports IsOtoshidasma.
			if(!tabView.IsOtoshidasma){
				SetDisabled();
			}
			break;
		case "Charge":
			image.spriteName = "020_60yorozuya_uibtn2";
			break;
		case "ExpandUnitCapacity":
			image.spriteName = "020_60yorozuya_uibtn3";
			break;
		case "ExpandItemCapacity":
			image.spriteName = "020_60yorozuya_uibtn4";
			break;
		case "Defection":
			image.spriteName = "020_60yorozuya_uibtn5";
			break;
		case "Authentication":
			image.spriteName = "020_60yorozuya_uibtn6";
			break;
		#endregion
		#region 武将の鑑定
		case "AskForEstimate":
			image.spriteName = "020_64kantei_uibtn1";
			break;
		case "ExecuteEstimate":
			image.spriteName = "020_64kantei_uibtn4";
			break;
		case "EndEstimate":
			image.spriteName = "020_64kantei_uibtn5";
			// All UIButton state sprites are set to the same sprite, so hover or press never swaps
			// the image.
			uiButton.normalSprite = "020_64kantei_uibtn5";
			uiButton.hoverSprite = "020_64kantei_uibtn5";
			uiButton.pressedSprite = "020_64kantei_uibtn5";
			break;
		case "CheckAll":
			image.spriteName = "020_64kantei_uibtn2";
			break;
		case "ClearAll":
			image.spriteName = "020_64kantei_uibtn3";
			break;
		#endregion
		#region 呪い払い
		case "BreakCurse":
			image.spriteName = "020_60yorozuya_uibtn7";
			break;
		case "ExecuteBreakCurse":
			image.spriteName = "020_63noroi_uibtn1";
			break;
		#endregion
		#region その他
		case "PurchaseHistory":
			image.spriteName = "020_120sonota_uibtn1";
			break;
		case "ChangeName":
			image.spriteName = "020_120sonota_uibtn2";
			break;
		case "UsePolicy":
			image.spriteName = "020_120sonota_uibtn3";
			break;
		case "SerialCode":
			image.spriteName = "020_120sonota_uibtn4";
			break;
		case "Help":
			image.spriteName = "020_120sonota_uibtn8";
			break;
		case "Inquiry":
			image.spriteName = "020_120sonota_uibtn5";
			break;
		case "Commercial":
			image.spriteName = "020_120sonota_uibtn7";
			break;
		#endregion
		#region チャレンジ
		case "Challenge":
			image.spriteName = "020_300reward_uibtn4";
			break;
		case "SelectDeckForChallenge":
			image.spriteName = "020_300reward_uibtn1";
			break;
		case "ChallengeRanking":
			image.spriteName = "020_300reward_uibtn2";
			break;
		case "ChallengeScoreReward":
			image.spriteName = "020_300reward_uibtn3";
			break;
		#endregion
		#region ボタン系
		case "BackFromDeck":
		case "BackFromGeneralSelect":
		case "BackFromMypageDetail":
		case "BackFromItemList":
		case "BackFromItemDetail":
		case "BackFromRalmerex":
		case "BackFromDefection":
		case "BackFromNewGeneralDetail":
		case "BackFromChooseHelper_quest":
		case "BackFromChooseHelper_conquer":
		case "BackFromChooseHelper_unexplored":
		case "BackFromEditDeckBeforeQuest":
		case "BackFromEditDeckBeforeConquer":
		case "BackFromEditDeckBeforeUnexplored":
		case "BackFromAchievement":
		case "BackFromEditDeckForChallenge":
			image.spriteName = "back";
			break;
		#endregion
		case "War":
			image.spriteName = "020_40syutujin_uibtn3";
			break;
		default:
			label.text = nodeLabel;
			return;
		}
		// 大文字系を表示しない
		label.enabled = false;
	}
	
	public void SaveRalmerexSetAndBack(){
		GameObject.Find("Main Camera").GetComponent<GameManager>().SaveRalmerexSet();
	}
	#endregion

	/// <summary>
	/// Friend is true when friend requests are waiting; Country follows GameManager's
	/// ranking-updated flag; Quest is always true; Conquer is true while toubatsu_expire_limit is
	/// positive. Any other type, in practice "Search", is true when at least one search has
	/// timeToSearchEnd ≤ 0. An empty search list gives false.
	/// </summary>
	bool CheckForNews(string type){
		if(type == "Friend"){
			return GameManager.m_player.friendRequest_box.Count > 0;
		} else if(type == "Country"){
			return GameManager.countryRankingIsUpdated;
		} else if(type == "Quest"){
			return true;
		} else if(type == "Conquer"){
			return GameManager.m_player.toubatsu_expire_limit > 0;
		} else{
			foreach (PlayerOutgame.SearchInfo si in GameManager.m_player.searchInfoList)
			{	// 応答要求がある場合はアイコンを表示
				if(si.timeToSearchEnd <= 0){
					return true;
				}
			}
		}
		return false;
	}

	/*** --------------------  デバッグメニュー関係ここから  -------------------- ***/
	
	/** チュートリアルフラグを立てる **/
	public void TutorialFlag(){
		GameObject.Find("Main Camera").GetComponent<GameManager>().StartTutorial();
	}

#region お試し
	/** サポートアイテムをプレゼントボックスに入れる **/
	public void GetSupply(){
		// Creates one supply item locally and sends it through CorrespondenceManager.AddItem. The
		// request runs as a coroutine on this node, so it stops if the node is destroyed before it
		// finishes.
		GameObject megaphoneMain = GameObject.Find("Main Camera");
		Item newItem = GameManager.CreateNewItem(Item.ItemType.Supply);
		newItem.opened_time = System.DateTime.Now.ToString();
		newItem.item_data.item_num = 1;
		CorrespondenceManager.StItemData param = new CorrespondenceManager.StItemData();
		param.id = GameManager.m_player.data.id;
		param.item_data.Add(newItem.item_data);
		StartCoroutine( megaphoneMain.GetComponent<CorrespondenceManager>().AddItem( param) );
	}
	
	/** 武器をプレゼントボックスに入れる **/
	public void GetWeapon(){
		GameObject megaphoneMain = GameObject.Find("Main Camera");
		Item newItem = GameManager.CreateNewItem(Item.ItemType.Weapon);
		newItem.item_data.opened_time = Item.ConvertDateTimeStr( System.DateTime.Now.ToString() );
		newItem.item_data.item_num = 1;
		// The weapon is sent with is_unknown and is_curse both set to "1".
		newItem.item_data.is_unknown = "1";
		newItem.item_data.is_curse = "1";
		CorrespondenceManager.StItemData param = new CorrespondenceManager.StItemData();
		param.id = GameManager.m_player.data.id;
		param.item_data.Add(newItem.item_data);
		StartCoroutine( megaphoneMain.GetComponent<CorrespondenceManager>().AddItem(param) );
	}
	
	/** 防具をプレゼントボックスに入れる **/
	public void GetArmor(){
		GameObject megaphoneMain = GameObject.Find("Main Camera");
		Item newItem = GameManager.CreateNewItem(Item.ItemType.Armor);
		newItem.item_data.item_num = 1;
		CorrespondenceManager.StItemData param = new CorrespondenceManager.StItemData();
		param.id = GameManager.m_player.data.id;
		param.item_data.Add(newItem.item_data);
		StartCoroutine( megaphoneMain.GetComponent<CorrespondenceManager>().AddItem (param) );
	}
	
	/** 榛名の欠片をプレゼントボックスに入れる **/
	public void GetRalmerex(){
		GameObject megaphoneMain = GameObject.Find("Main Camera");
		Item newItem = GameManager.CreateNewItem(Item.ItemType.Ralmerex);
		newItem.item_data.item_num = 1;
		CorrespondenceManager.StItemData param = new CorrespondenceManager.StItemData();
		param.id = GameManager.m_player.data.id;
		param.item_data.Add(newItem.item_data);
		StartCoroutine( megaphoneMain.GetComponent<CorrespondenceManager>().AddItem(param) );
	}

	public void GetGold(){
		// Changes only the in-memory value; no server request is started here. GetRalmerexPiece
		// works the same way.
		GameManager.m_player.data.zeni += 100000;
	}

	public void GetRalmerexPiece(){
		GameManager.m_player.ralmerexPieceFree += 1000;
	}
	
	/** 宝箱を作る **/
	public void GetTreasure(){
	}
#endregion

	#region 鑑定

	/// <summary>
	/// Serves both the ExecuteBreakCurse and AskForEstimate buttons. If both windows are open, the
	/// curse-breaking window wins.
	/// </summary>
	public void AskForExecute(){
		GameObject temp = null;
		if((temp = GameObject.Find("BreakCurseWindow(Clone)")) != null){
			temp.GetComponent<BreakCurseWindow>().AskForExecuteBreakCurse();
		} else if((temp = GameObject.Find("AuthenticationWindow(Clone)")) != null){
			temp.GetComponent<AuthenticationWindow>().AskForEstimate();
		} else{
			NotEditor.Debug.Log("AskForExecute() : No target found");
		}
	}

	public void CheckAll(){
		GameObject temp = null;
		if((temp = GameObject.Find("BreakCurseWindow(Clone)")) != null){
			temp.GetComponent<BreakCurseWindow>().CheckAll();
		} else if((temp = GameObject.Find("AuthenticationWindow(Clone)")) != null){
			temp.GetComponent<AuthenticationWindow>().CheckAll();
		} else{
			NotEditor.Debug.Log("CheckAll() : No target found");
		}
	}

	public void ClearAll(){
		GameObject temp = null;
		if((temp = GameObject.Find("BreakCurseWindow(Clone)")) != null){
			temp.GetComponent<BreakCurseWindow>().ClearAll();
		} else if((temp = GameObject.Find("AuthenticationWindow(Clone)")) != null){
			temp.GetComponent<AuthenticationWindow>().ClearAll();
		} else{
			// Unlike CheckAll, when neither window is open this falls back to clearing the
			// DeckMenu selection list.
			DeckMenu.tempSelections.Clear();
		}
	}

	public void ExecuteEstimate(){
		GameObject temp = null;
		if((temp = GameObject.Find("AuthenticationWindow(Clone)")) != null){
			// The estimate coroutine runs on this node, so destroying the node (for example with
			// MoveAndDestroy) stops it.
			StartCoroutine( temp.GetComponent<AuthenticationWindow>().ExecuteEstiamte() );
		} else{
			NotEditor.Debug.Log("ExecuteEstimate() : No target found");
		}
	}
	
	
	public void EndEstimate(){
		GameObject temp = null;
		if((temp = GameObject.Find("AuthenticationWindow(Clone)")) != null){
			temp.GetComponent<AuthenticationWindow>().EndEstimate();
		} else{
			NotEditor.Debug.Log("ExecuteEstimate() : No target found");
		}
	}
	#endregion

	public void ClearDeck(){
		GameObject.Find("Main Camera").GetComponent<GameManager>().AskForClearDeck();
	}

	GameObject debugWindow;
	[SerializeField] GameObject debugWindowPrefab;
	public void OpenDebugWindow(){
		// Opens at most one debug window. After it is destroyed, Unity's null comparison is true
		// again, so a new window can be opened.
		if(debugWindow == null){
			debugWindow = Instantiate(debugWindowPrefab);
			GameManager.AdjustForUI(debugWindow.transform, GameObject.Find("AnnounceLayer").transform);
		}
	}

	public void SetQuestClear(){
		CorrespondenceManager cm = GameObject.Find("Main Camera").GetComponent<CorrespondenceManager>();
		QuestMenu qm = GameObject.Find("QuestMenu").GetComponent<QuestMenu>();
		// Fetches the scenario status from the server and passes the result to QuestMenu with the
		// "debug" tag.
		StartCoroutine(cm.GetScenarioStatus( res => qm.ReceiveResult_GetScenarioStatus(res, "debug") ));
	}
	#region toolMenu
	
	/** 利用規約の表示 **/
	public void DisplayTermsView(){
		GameObject.Find("Main Camera").GetComponent<GameManager>().DisplayTermsView();
	}
	
	/** ヘルプの表示 **/
	public void DisplayHelpView(){
		GameObject.Find("Main Camera").GetComponent<GameManager>().DisplayHelpView();
	}

	public void DisplayTheSpecifiedCommercialTransactionActView(){
		GameObject.Find("Main Camera").GetComponent<GameManager>().DisplayTheSpecifiedCommercialTransactionActView();
	}
	
	/** お問合せの表示 **/
	public void OpenMailer(){
		ConfirmWindow win = Instantiate(window) as ConfirmWindow;
		
		const string msg = "ゲーム内容に関するお問い合わせは、\nメールにて受け付けております。\n下記「お問い合わせ」ボタンよりご連絡下さい。\n\n※メールが起動します。";
		const string msg_top = "お問い合わせ";
		win.Init(0, 0, msg, ConfirmWindow.Type.MailSend, msg_top);
	}
	
	/** 「榛名のかけら」の所有状況を表示する **/
	public void DisplayPurchaseHistory(){
		ConfirmWindow win = Instantiate(window) as ConfirmWindow;
		// The text uses NGUI color tags: black for the heading, red for the paid and free counts,
		// and [-] ends the red. The label's own color is set to white below, so these tags control
		// the visible colors.
		string msg = "[000000]あなたが所持している「榛名のかけら」の内訳を確認できます \n\n[ff0000]購入分：" + GameManager.m_player.ralmerexPiecePaid + "個\n無料配布分：" + GameManager.m_player.ralmerexPieceFree + "個[-]\n\n※「榛名のかけら」は購入分から先に消費されます。";
		string msg_top = "購入情報";
		win.Init(msg, ConfirmWindow.Type.Confirm, msg_top);
		// Child index 2 of the window is the message label, which is left-aligned with tighter
		// spacing after Init.
		win.transform.GetChild(2).GetComponent<UILabel>().color = Color.white;
		win.transform.GetChild(2).GetComponent<UILabel>().spacingX = -5;
		win.transform.GetChild(2).GetComponent<UILabel>().alignment = NGUIText.Alignment.Left;
	}
	
	/** プレイヤー名の変更ウィンドウを出す **/
	public void DisplayNameChange(){
		ConfirmWindow win = Instantiate(window) as ConfirmWindow;
		const string msg = "変更する新しい名前を入力してください。";
		const string msg_top = "名前変更";
		win.Init(0, 0, msg, ConfirmWindow.Type.InputPlayerName, msg_top);
	}
	
	/** シリアルコードの入力ウィンドウを出す **/
	public void DisplaySerialCode(){
		ConfirmWindow win = Instantiate(window) as ConfirmWindow;
		const string msg = "お手持ちのシリアルコードを入力してください。";
		const string msg_top = "シリアルコード入力";
		win.Init(0, 0, msg, ConfirmWindow.Type.InputSerialCode, msg_top);
	}
	public void DisplayAchievementInfo(){
		ConfirmWindow win = Instantiate(window) as ConfirmWindow;
		string msg = "1位～50位            榛名のかけら 20個\n"
					+ "51位～100位        特性Pの書 1個\n"
					+ "101位～300位      防具補正の書、武器補正の書、経験値の書のどれか１個"
					+ "\n\n※離反を行うと週間功績ポイントは0にリセットされます。";
		string msg_top = "功績報酬確認";
		win.Init(msg, ConfirmWindow.Type.Confirm, msg_top);
		// Uses the same child-2 label changes as DisplayPurchaseHistory so the reward table lines
		// up on the left.
		win.transform.GetChild(2).GetComponent<UILabel>().spacingX = -5;
		win.transform.GetChild(2).GetComponent<UILabel>().alignment = NGUIText.Alignment.Left;
	}

	#region お試し
	public void RandomRalmerex(){
		GameObject.Find("Main Camera").GetComponent<GameManager>().RandomRalmerexSet();
	}
	#endregion

	//「売却する」ボタン
	public void ExecSellItem(){
		// The flag becomes true as soon as any selected item has rarity 3 or higher, and is passed
		// as DeckMenu.ExecSellItem's first argument. For example, selected rarities 1 and 4 give
		// true, while 1 and 2 give false.
		bool debConfirmWinFlag = false;
		foreach (Item target in DeckMenu.tempSelections)
		{
			if(target.rarity >= 3){
				debConfirmWinFlag = true;
				break;
			}
		}
		GameObject.Find("DeckMenu").GetComponent<DeckMenu>().ExecSellItem(debConfirmWinFlag, false);
	}

	//「変換する」ボタン
	public void ExecConvItem(){
		GameObject.Find("DeckMenu").GetComponent<DeckMenu>().ExecConvItem (false);
	}

	//「デッキから外す」ボタン
	public void RemoveGeneral(){
		NotEditor.Debug.LogFormat("RemoveGeneral: {0}, {1}", GameManager.m_player.curDeckIndex, GameManager.currentDeckSlotSelection);
		// Passing -1 with true to SetGeneralToDeck is how the current deck slot is cleared.
		GameObject.Find("Main Camera").GetComponent<GameManager>().SetGeneralToDeck(-1, true);
	}

	#region お試し
	
	/** 榛名選択ドラムへの遷移 **/
	public void MoveToRalmerexHome () {
		Press();
	}

	public void NextWarResult(){
		GameObject obj;
		// Advances the war result only while a WarResultManager clone exists.
		if((obj = GameObject.Find("WarResultManager(Clone)")) != null){
			obj.GetComponent<WarResultManager>().Advance();
		}
	}

	public void DebAddFriend(){
		StartCoroutine( GameObject.Find("Main Camera").GetComponent<CorrespondenceManager>().GetFriendInfo("debug") );
	}
	
	public void AddAcceptedFriend(){
		StartCoroutine(ExecuteAddAcceptedFriend());
	}
	/// <summary>
	/// Sends a request for the first entry of friendFuture_box that is not already in
	/// friendCurrent_box, then stops. Each call sends at most one request.
	/// </summary>
	IEnumerator ExecuteAddAcceptedFriend(){
		foreach (CorrespondenceManager.StFriend f in GameManager.m_player.friendFuture_box)
		{
			if(GameManager.m_player.friendCurrent_box.Contains(f)){
				continue;
			}
			CorrespondenceManager.FriendRequest_send friendRequest = new CorrespondenceManager.FriendRequest_send();
			friendRequest.player_id = f.player_id;
			friendRequest.id = GameManager.m_player.data.id;
			friendRequest.debug = 1;
			yield return StartCoroutine( GameObject.Find("Main Camera").GetComponent<CorrespondenceManager>().SendFriendRequest(friendRequest, (res) =>	{
				Pritevo.Utility.NotEditor.Debug.Log(res);
			}) );
			break;
		}
	}
	
	public void DebAllItem(){
		StartCoroutine(GetAllItem());
	}
	/// <summary>
	/// Builds one of each master-data item, skipping entries with no name or with is_not_playeritem
	/// equal to 1, and sends them in a single AddItem request. Only the item data the server
	/// returns is added to item_box. If the callback leaves items null, the method ends without
	/// showing a window.
	/// </summary>
	public IEnumerator GetAllItem(){
		CorrespondenceManager.StItemData param = new CorrespondenceManager.StItemData();
		param.id = GameManager.m_player.data.id;
		var array = Pritevo.MasterDataManager.MasterData.item;
		for (int i = 0; i < array.count; i++)
		{
			var mdItem = array[i];
			if( string.IsNullOrEmpty(mdItem.name) || mdItem.is_not_playeritem == 1 ){
				continue;
			}
			CorrespondenceManager.StItem d = new CorrespondenceManager.StItem(0);
			d.opened_time = Item.ConvertDateTimeStr(System.DateTime.Now.ToString());
			d.item_num = 1;
			d.item_id = mdItem.id;
			param.item_data.Add(d);
		}
		CorrespondenceManager cm = GameObject.Find("Main Camera").GetComponent<CorrespondenceManager>();
		CorrespondenceManager.StItem[] items = null;
		yield return StartCoroutine( cm.AddItem(param, obj => items = obj.item_data) );
		if(items == null){ yield break; }

		Item item = null;
		for (int i = 0; i < items.Length; i++)
		{
			item = new Item(items[i]);
			GameManager.m_player.item_box.Add(item);
		}

		ConfirmWindow win = Instantiate(window).GetComponent<ConfirmWindow>();
		win.Init("全アイテム入手。", "NONE", true);
	}
	
	public void DebFiveGeneral(){
		CorrespondenceManager.StUnitData param = new CorrespondenceManager.StUnitData();
		param.id = GameManager.m_player.data.id;
		if(GameManager.m_player.general_box.Count >= 5){
			ConfirmWindow win = Instantiate(window).GetComponent<ConfirmWindow>();
			win.Init("武将の数がすでに５人以上です。", "NONE", true);
			return;
		}
		// Fills up to five generals with unit ids starting at 1. For example, with 2 owned the
		// loop runs for i = 1, 2, 3 (since 3 + 2 < 6 fails at i = 4), so it adds ids 1 to 3.
		for (int i = 1; i + GameManager.m_player.general_box.Count < 6; i++)
		{
			CorrespondenceManager.StUnit s = new CorrespondenceManager.StUnit();
			s.unit_id = i;
			param.unit_data.Add(s);
		}
		StartCoroutine(GameObject.Find("Main Camera").GetComponent<CorrespondenceManager>().AddGeneral(param, "debug5", null) );
	}
	
	public void DebAllGeneral(){
		CorrespondenceManager.StUnitData param = new CorrespondenceManager.StUnitData();
		param.id = GameManager.m_player.data.id;
		
		// Requests unit ids 1 to 19, regardless of which generals are already owned.
		for (int i = 1; i < 20; i++)
		{
			CorrespondenceManager.StUnit unit = new CorrespondenceManager.StUnit();
			unit.unit_id = i;
			param.unit_data.Add(unit);
		}
		StartCoroutine(GameObject.Find("Main Camera").GetComponent<CorrespondenceManager>().AddGeneral(param, "debugAll", null) );
	}
	
	public void DelAllItem(){
		CorrespondenceManager.StItemData_del del_param = new CorrespondenceManager.StItemData_del();
		del_param.id = GameManager.m_player.data.id;
		// Item ids are collected from both the item box and the present box into one removal
		// request.
		foreach (Item item in GameManager.m_player.item_box)
		{
			del_param.del_item_id.Add(item.item_data.id);
		}
		foreach (Item item in GameManager.m_player.present_box)
		{
			del_param.del_item_id.Add(item.item_data.id);
		}
		StartCoroutine(GameObject.Find("Main Camera").GetComponent<CorrespondenceManager>().RemoveItem(del_param, "debug") );
	}

	public void DebExp(){
		// Adds a level's worth of experience per step until deckCost_max reaches 200. The
		// 1000-step cap ends the loop if deckCost_max never gets there. The change stays local;
		// the coroutine only waits one frame and shows the message.
		for (int i = 0; i < 1000 && GameManager.m_player.deckCost_max < 200; i++)
		{
			GameManager.m_player.data.exp += GameManager.m_player.maxExpAtCurLv;
		}
		StartCoroutine( ExecuteDebExp() );
	}
	IEnumerator ExecuteDebExp(){
		CorrespondenceManager cm = GameObject.Find("Main Camera").GetComponent<CorrespondenceManager>();
		yield return null;
		ConfirmWindow win = Instantiate(window).GetComponent<ConfirmWindow>();
		string str = "デッキコストが200になるまでプレイヤーのLVを上げました。";
		win.Init (str, "NONE", true);
	}
	
	public void DebExpGeneral(){
		foreach (General g in GameManager.m_player.general_box)
		{
			// The loop ends only because lv is derived from unit_data.exp, so each 10000 added can
			// raise the level until it reaches max_lv.
			while(g.lv < g.max_lv){
				g.unit_data.exp += 10000;
			}
		}
		StartCoroutine( ExecuteDebExpGeneral() );
	}
	/// <summary>
	/// Sends every owned general's changed unit_data in one UpdateGeneral call, then shows the
	/// message once that call finishes. ExecuteDebFriendly sends its changes the same way.
	/// </summary>
	IEnumerator ExecuteDebExpGeneral(){
		GameManager gm = GameObject.Find("Main Camera").GetComponent<GameManager>();
		CorrespondenceManager.StUnitData param = new CorrespondenceManager.StUnitData();
		param.id = GameManager.m_player.data.id;
		foreach(General g in GameManager.m_player.general_box){
			param.unit_data.Add(g.unit_data);
		}
		yield return StartCoroutine( gm.UpdateGeneral(param, string.Empty, null));
		ConfirmWindow win = Instantiate(window).GetComponent<ConfirmWindow>();
		string str = "全所持武将のLVをMAXにしました。";
		win.Init(str, "NONE", true);
	}

	public void DebFriendly(){
		foreach (General g in GameManager.m_player.general_box)
		{
			g.unit_data.friendly += 10;
		}
		StartCoroutine( ExecuteDebFriendly() );
	}

	IEnumerator ExecuteDebFriendly(){
		GameManager gm = GameObject.Find("Main Camera").GetComponent<GameManager>();
		CorrespondenceManager.StUnitData param = new CorrespondenceManager.StUnitData();
		param.id = GameManager.m_player.data.id;
		foreach(General g in GameManager.m_player.general_box){
			param.unit_data.Add(g.unit_data);
		}
		yield return StartCoroutine( gm.UpdateGeneral(param, string.Empty, null));
		ConfirmWindow win = Instantiate(window).GetComponent<ConfirmWindow>();
		string msg = "全所持武将の親密度を+10しました。";
		win.Init(msg, "NONE", true);
	}

	public void DebRestart(){
		ConfirmWindow win = Instantiate(window).GetComponent<ConfirmWindow>();
		string msg = "ゲームを最初からやりなおします。\nよろしいですか？";
		win.Init(0, 0, msg, ConfirmWindow.Type.AskForRestarting, "NONE");
	}

#endregion
	#endregion

	public void SetTimerDisp(){
		// Flips the static display flag and rewrites the label with the same text used when the
		// node was set up.
		GameManager.stamina_timer_disp = !GameManager.stamina_timer_disp;
		label.text = "兵糧時間表示\n" + (GameManager.stamina_timer_disp ? "ON" : "OFF");
	}

	#region SD_LocalData
	public void DispLocalData(){
		StringBuilder result = new StringBuilder( string.Empty );
		// Reads four locally saved values and writes them only to the debug log; nothing is shown
		// on screen.
		result.Append( "SD_PLAYER_ID = " + FileController.Load<int>("PlayerId0630___") +"\n\n" );
		result.Append( "SD_RALMEREX_SET = " + FileController.Load<string>("ralmerex_set0630___") +"\n\n" );
		result.Append( "SD_UNEXPLORED_TIME = " + FileController.Load<string>("unexploredTime0630___") +"\n\n" );
		result.Append( "SD_CURRENT_DECK = " + FileController.Load<int>("currentDeck0630___").ToString() +"\n\n" );
		NotEditor.Debug.Log(result.ToString());
	}
	#endregion

	//	チャレンジ開始ボタンより
	private void AskForStartChallengeMode(){
		GameObject.Find ("OtherMenu").GetComponent<OtherMenu> ().AskForStartChallengeMode ();
	}

	public void GotoIngameQuest(){
		GameObject.Find("QuestMenu").GetComponent<QuestMenu>().GotoIngameQuest();
	}

	#region 音
	public void PlaySe(){
		// An empty seStr means no sound for this node. Any other key must exist in FileName.se.
		if(seStr == string.Empty){ return; }
		string filePath = FileName.se[seStr];
		Pritevo.Utility.NotEditor.Debug.Log(filePath + " を再生");
		SingletonMonoBehaviour<AudioManager>.Instance.playSE(filePath, 1f, 0);
	}
	#endregion

	/// <summary>
	/// The Search badge is checked again every 3 seconds. The timer starts at 0, so the first
	/// Update already checks it.
	/// </summary>
	float iconUpdateInterval = 3f;
	float iconUpdatetimer = 0;

	/// <summary>
	/// NGUI calls OnPress with true on touch-down and false on release. The image scales to 1.2
	/// over 0.25 s and then back to 1. Nodes without an image are skipped.
	/// </summary>
	public void OnPress(bool pressed){
		if(image == null){ return; }
		if(pressed){
			if(!pressing){
				pressing = true;
				image.transform.DOScale(1.2f, 0.25f);
			}
		} else{
			if(pressing){
				pressing = false;
				image.transform.DOScale(1f, 0.25f);
			}
		}
	}

	public void SwitchAchieveMent(){
		// Records which achievement tab (Achievement or WeeklyAchievement) was pressed, in
		// curDirectoryName.
		var tempName = new StringBuilder (gameObject.name);
		GameManager.curDirectoryName = tempName;
	}

	/// <summary>
	/// Search polls its badge on the 3-second timer. Conquer checks every frame and, while the
	/// limit is positive, shows the badge and the remaining time from the integer part of
	/// toubatsu_expire_limit. Once the limit reaches zero, neither badge nor date is hidden here.
	/// </summary>
	protected override void Update(){
		if(gameObject.name == "Search"){
			iconUpdatetimer -= Time.deltaTime;
			if(iconUpdatetimer <= 0){
				iconUpdatetimer = iconUpdateInterval;
				icon.enabled = CheckForNews(gameObject.name);
			}
		} else if(gameObject.name == "Conquer" && CheckForNews("Conquer")){
			icon.enabled = true;
			dateObj.SetActive(true);
			dateLabel.text = AreaIcon.TimeLimitString((int)GameManager.m_player.toubatsu_expire_limit);
		}
	}

    /// <summary>
    /// ストーリータブ選択（クエスト選択時のショートカット用）
    /// </summary>
	public void PressStory(){
		// The normal press runs first, then QuestMenu is told to select the story tab.
		Press();
		QuestMenu qm = GameObject.Find ("QuestMenu").GetComponent<QuestMenu> ();
		qm.SelectedStory();
	}
}

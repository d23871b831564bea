/*
 * Runs the post-battle result screen as an ordered list of phase methods. Init builds that list
 * from the ResultInfo it receives, and Update runs the current phase once, then polls it by method
 * name every frame to choose the command button's state and whether to dim the screen. A phase
 * moves on through Advance, which is called by the command button, by Update once m_advanceFlag is
 * set and no ConfirmWindow is open, or by coroutines after server calls and tweens. Shared fields
 * such as m_advanceFlag, window, inProcess and selection carry state between the phase methods,
 * the per-frame polling and the public callbacks that buttons and confirm windows invoke. After
 * the last phase the characters walk off, and once every one of them has been destroyed, CleanUp
 * restores the menu and destroys this object.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Pritevo.Audio;
using Pritevo.Outgame;
using Pritevo.MasterDataManager;
using Pritevo.SceneParameter;
using Pritevo.Utility;

public class ResultManager : MonoBehaviour {
	/// <summary>
	/// Ordered phase list that currentPhase indexes. Update takes each entry's Method.Name as
	/// curMethod and matches it as a string in its switch, in Skip and in several guards, so
	/// renaming a phase method silently breaks those checks.
	/// </summary>
	private List<Action> functions = new List<Action>();
	/// <summary>
	/// Starts at -1 so that the Advance call at the end of Init lands on phase 0.
	/// </summary>
	private int currentPhase = -1;
	/// <summary>
	/// Written by Update every frame. It decides the command button's visibility, enabled state and
	/// sprite, and whether PressCommandButton skips or confirms.
	/// </summary>
	private ButtonStatus currentButtonStatus = ButtonStatus.Disable;
	/// <summary>
	/// Disable hides the command button. Disable_Confirm keeps it visible with the confirm sprite
	/// but turns it off. Next, Skip and Confirm show it enabled.
	/// </summary>
	private enum ButtonStatus {
		Next,
		Skip,
		Disable,
		Confirm,
		Disable_Confirm
	}

	private enum resultType {
		Scenario,
		BossBattle,
		Unexplored
	}

	/// <summary>
	/// Everything one result screen needs, handed to Init. The treasures count decides whether the
	/// treasure phases are added, and a null futureFriend allows two treasure picks and makes the
	/// friend phase advance straight away.
	/// </summary>
	public class ResultInfo
	{
		/// <summary>
		/// When true, Update stops running phases and goes straight to the cleanup path once all
		/// characters are gone.
		/// </summary>
		public bool is_quit = false;
		public int add_toubatsu_point = 0;
		public int toubatsu_point = 0;
		public int bonus_point = 0;
		public List<Item> hihou;
		public List<General> generals {get;set;}
		public List<Item> treasures{get;set;}
		
		public MdQuest own_quest;
		public MdMission own_mission;
		public CorrespondenceManager.MissionRewardData own_reward;
		public General own_unit;
		public Item own_item;
		public Item own_item_weapon;
		public Item own_item_armor;

		public long playerExpBefore {get;set;}
		public long playerExp {get;set;}
		/// <summary>
		/// Besides holding the count, AnnounceRankUp sets playerStaminaUpCount to -1 once its
		/// window has been shown and playerDeckCostUpCount to 0, so each window appears only once
		/// while Update keeps polling.
		/// </summary>
		public int playerRankUpCount{get;set;}
		public int playerStaminaUpCount{get;set;}
		public int playerDeckCostUpCount{get;set;}

		public int zeni_add{get;set;}
		public int zeni_total{get;set;}

		public int kouseki{get;set;}

		/// <summary>
		/// A value of 1 or more makes Init hold back the status window's label update until the
		/// GetFirstClearReward phase releases it.
		/// </summary>
		public int ralmerexPiece{get;set;}
		public CorrespondenceManager.StFriend futureFriend{get;set;}
		public bool isFirstClear{get;set;}
		public bool isWin{get;set;}

		public bool isMissionComplete1{get;set;}
		public bool isMissionComplete2{get;set;}
		public bool isMissionComplete3{get;set;}

		public MdMission mission1{get;set;}
		public MdMission mission2{get;set;}
		public MdMission mission3{get;set;}
	}

	private ResultInfo m_info;

	/// <summary>
	/// Pairs a flash effect instance with the table cell it belongs to. Every frame Update moves
	/// the effect onto the cell, and destroys the effect once the cell is gone.
	/// </summary>
	private class FlashEffect {
		public GameObject effect;
		public FlashEffect () {}
		public GameObject belongs {get; set;}
	}

	/// <summary>
	/// Seconds over which the exp gauge and exp popups run. zeniGainDur is the time for the zeni
	/// count-down.
	/// </summary>
	private const float expGainDurBase = 5f;
	private const float zeniGainDur = 5f;
	
	private List<FlashEffect> effects_flash = new List<FlashEffect>();
	/// <summary>
	/// While positive, Update only counts it down and runs nothing else. Skip resets it to 0.
	/// </summary>
	private float advanceTimer = 0;

	[SerializeField]
	private GameObject[] effect_heart;
	[SerializeField]
	private GameObject effect_angry;
	[SerializeField]
	private GameObject effect_flashPrefab;
	[SerializeField]
	private GameObject charaImagePrefab;
	private CharaImageOutgame charaImage;

	[SerializeField]
	private GameObject popupTextPrefab_exp;
	private GameObject popupText_exp;
	private UILabel popupText_exp_label;
	[SerializeField]
	private GameObject effect_confettiPrefab;
	private GameObject effect_confetti;
	[SerializeField]
	private GameObject spotLightPrefab;
	private GameObject spotLight;
	[SerializeField]
	private GameObject text_chooseMvpPrefab;
	private GameObject text_chooseMvp;
	[SerializeField]
	private GameObject text_chooseTreasurePrefab;
	private GameObject text_chooseTreasure;

	/// <summary>
	/// Popup objects created in DisplayExp. GetFirstClearReward and CleanUp destroy them.
	/// </summary>
	private List<GameObject> texts = new List<GameObject>();
	private bool isChosenTreasure;
	
	/// <summary>
	/// Remaining exp shown in the player exp popup, counted down at expGainDur per second. For
	/// example, playerExp 1000 gives expGainDur 200, so the popup reaches 0 after 5 seconds, the
	/// same time as the gauge.
	/// </summary>
	private float expValForGauge = 1;
	private float expGainDur = 1;

	[SerializeField]
	private GameObject popupTextPrefab_rankup;
	private GameObject popupText_rankup;
	private UILabel popupText_rankup_label;

	[SerializeField]
	private GameObject popupTextPrefab_zeni;
	private GameObject popupText_zeni;
	private UILabel popupText_zeni_label;
	/// <summary>
	/// Remaining zeni shown in the zeni popup. It starts at zeni_add and is counted down in Update.
	/// </summary>
	private int zeniValForPopup;

	//コンファーム表示用ウィンドウ
	[SerializeField]
	private GameObject windowPrefab;
	private ConfirmWindow window;

	[SerializeField]
	private GameObject miniItem;
	[SerializeField]
	private GameObject miniItem2;

	private SpriteRenderer darkScreenObject;

	/// <summary>
	/// Layout for the characters. They spawn charaInterval apart and characterMoveOffset further
	/// left, walk right by that offset into place, and at the end walk another offset right off
	/// screen.
	/// </summary>
	private float originPosBaseY = -24;
	private float characterMoveOffset = 480;
	private float charaInterval = 80;

	[SerializeField]
	private GameObject effect_rankupPrefab;
	private GameObject effect_rankup;

	[SerializeField]
	private ResultCharacter resultCharacterPrefab;
	private List<ResultCharacter> resultChatacters = new List<ResultCharacter>();
	[SerializeField]
	private GameObject tableViewPrefab;
	private TableView tableView;
	private ViewContainer viewContainer;

	/// <summary>
	/// Table cells from the treasure TableView, including empty ones. A cell's position in this
	/// list is the index stored in selection.
	/// </summary>
	private List<TableItem> treasureItems = new List<TableItem>();
	#pragma warning disable 0414
	public int currentTreasureSelection = 0;
	#pragma warning restore 0414
	/// <summary>
	/// Set by Init: 2 when there is no future friend, 1 otherwise.
	/// </summary>
	public int maxTreasureSelection = 1;
	/// <summary>
	/// Indexes into treasureItems that the player picked. An empty list counts as "take all" in
	/// RemoveTreasures and CompleteDestroyViewContainer.
	/// </summary>
	public List<int> selection = new List<int>();

	private PageInfo pageInfo;

	private UIButton commandButton;
	private UIButton clearButton;
	private UIButton useRalmerexPieceButton;

	/// <summary>
	/// The command button sits at pos_right during ChooseTreasures and at pos_center otherwise.
	/// </summary>
	private Vector3 pos_center = new Vector3(0,-112);
	private Vector3 pos_right = new Vector3(135,-112);

	private GameObject buttonScreen;

	[SerializeField]
	private GameObject friendNodePrefab;
	private FriendNode friendNode;

	[SerializeField]
	private UILabel chooseMVP_textPrefab;
	private UILabel chooseMVP_text;

	private GameObject tabBG;
	/// <summary>
	/// Phase readiness flag. Phase methods, coroutines and the Update cases set it, the Update
	/// cases read it before advancing, and Advance clears it.
	/// </summary>
	private bool m_advanceFlag;
	
	/// <summary>
	/// True while characters walk in or boxes are opening. The Update cases use it to choose Skip
	/// over Next, and Skip clears it.
	/// </summary>
	private bool inProcess = false;
	/// <summary>
	/// Makes sure each phase method runs only once. Advance resets it for the next phase.
	/// </summary>
	private bool functionIsExecuted = false;
	private string curMethod = string.Empty;

	/// <summary>
	/// Set by Update's AskForFriendRequest case when it finds a ConfirmWindow created elsewhere.
	/// Once that window closes, the phase advances.
	/// </summary>
	public bool afterFriendRequest = false;

	private PlayerStatusWindow statusWindow;

	private Transform buttonBase;

	/// <summary>
	/// Set by Skip during DisplayExp or ChooseMvp. It makes the DisplayExp case show Next without
	/// running the counters.
	/// </summary>
	private bool skipped = false;

	[SerializeField]
	private GameObject effectHihouPrefab;
	private GameObject effectHihou;

	/// <summary>
	/// Stays 0 until DisplayCharacters sets it to one second after that call. Skip and
	/// PressCommandButton ignore input while it is 0 or not yet reached.
	/// </summary>
	private float skipEnableTime = 0;

	/// <summary>
	/// Depends on the prefab's child order. Child 0 is the button base, which holds the command,
	/// clear and piece buttons as its children 0, 1 and 2. Child 1 is the view container and child
	/// 2 is the button screen. Reordering the hierarchy breaks these lookups.
	/// </summary>
	void Awake () {
		buttonBase = transform.GetChild(0).transform;
		commandButton = buttonBase.GetChild(0).GetComponent<UIButton>();
		commandButton.gameObject.SetActive(false);

		viewContainer = transform.GetChild(1).GetComponent<ViewContainer>();

		clearButton = buttonBase.GetChild(1).GetComponent<UIButton>();
		clearButton.gameObject.SetActive(false);

		useRalmerexPieceButton = buttonBase.GetChild(2).GetComponent<UIButton>();
		useRalmerexPieceButton.gameObject.SetActive(false);

		buttonScreen = transform.GetChild(2).gameObject;
	}

	void Start () {
		AudioManager.Instance.playBGM (FileName.bgm["result"], 1.0f, 0.0f);

	}

	/// <summary>
	/// Must be called once after instantiation, before the first Update reads m_info. The order of
	/// the Add calls is the phase order. With no treasures the list has 15 phases; with treasures
	/// it has 20.
	/// </summary>
	public void Init (ResultInfo info, GameObject tabBG) {
		this.tabBG = tabBG;
		pageInfo = GameObject.Find("PageInfo").GetComponent<PageInfo>();
		pageInfo.SetLabelWithExpression("リザルト", "今回の戦の結果です。",false);
		statusWindow = GameObject.Find ("PlayerStatusWindow").GetComponent<PlayerStatusWindow> ();

		// Holds the piece label on the status window. The GetFirstClearReward case in Update sets
		// it back to true and shows a second window at that point.
		if (info.ralmerexPiece >= 1) {
			statusWindow.updateRalmerexLabel = false;
		}

		m_info = info;
		if (info.futureFriend == null) {
			maxTreasureSelection = 2;
		} else {
			maxTreasureSelection = 1;
		}
		
		functions.Add(DisplayCharacters);
		functions.Add(DisplayExp);
		functions.Add(ChooseMvp);
		functions.Add(GetFirstClearReward);
		functions.Add(GetCreditReward);
		functions.Add(GetMissionCompleteReward1);
		functions.Add(GetMissionCompleteReward2);
		functions.Add(GetMissionCompleteReward3);
		functions.Add(GetToubatsuPoint);
		functions.Add(GetToubatsuCompleteReward1);
		functions.Add(GetToubatsuCompleteReward2);
		functions.Add(GetToubatsuCompleteReward3);
		functions.Add(AnnounceRankUp);
		// The four treasure phases are added only when there are treasures.
		// ChooseCommandForTreasure, which also depends on treasures, comes after the friend
		// request and is the last phase.
		if (info.treasures.Count > 0) {
			functions.Add(DisplayTreasureBoxes);
			functions.Add(OpenBoxes);
			functions.Add(ChooseTreasures);
			functions.Add(RemoveTreasures);
		}
		functions.Add(GetHihou);
		functions.Add(AskForFriendRequest);
		if (info.treasures.Count > 0) {
			functions.Add(ChooseCommandForTreasure);
		}
		
		Advance();
	}

	/// <summary>
	/// Does nothing until the outgame scene is ready. While the unit view is still preloading, it
	/// returns early each frame, and the first frame that finds preloading finished marks the scene
	/// ready.
	/// </summary>
	public void Update () {
		OutgameScene outgameScene = GameObject.Find("OutgameScene").GetComponent<OutgameScene>();
		if (outgameScene.isReady == false)
		{	
			var unitRoot = GameObject.Find("UnitRoot").GetComponent<OutgameUnitView>();
			if(unitRoot != null && unitRoot.isProcess())//ちびキャラの読み込み終わって無いならなにもしない
			{
				NotEditor.Debug.Log("ちびキャラ先読み完了まち。。。");
				return;
			}
			NotEditor.Debug.Log("■■■ ちびキャラ先読み完了！ ■■■");
			outgameScene.isReady = true;
		}

		if (darkScreenObject == null)
		{
			darkScreenObject = GameObject.Find ("DarkScreen").gameObject.GetComponent<SpriteRenderer>();
		}

		bool darkScreenEnabled = false;
		
		//遷移チェック
		if (currentPhase >= functions.Count || m_info.is_quit) {
			foreach (ResultCharacter rc in resultChatacters) {
				if(rc != null)
				{
					return;
				}
			}

			CleanUp();
			return;
		}

		// Taken from the delegate so the switch below and Skip can branch on the phase by name.
		curMethod = functions [currentPhase].Method.Name;

		if(advanceTimer > 0)
		{
			advanceTimer -= Time.deltaTime;
			return;
		}

		//実行
		if (functionIsExecuted == false) {
			functionIsExecuted = true;
			NotEditor.Debug.LogFormat("currentPhase: {0}/{1}, {2}", currentPhase + 1, functions.Count, curMethod);
			functions [currentPhase] ();
		}

		//表示管理
		switch (curMethod) {
		// Shows Skip while any character is still walking in, then Next.
		case "DisplayCharacters":
			inProcess = false;
			foreach (ResultCharacter g in resultChatacters) {
				if (g.walking)
				{
					inProcess = true;
					break;
				}
			}
			currentButtonStatus = (inProcess ? ButtonStatus.Skip : ButtonStatus.Next);
			break;
		// m_advanceFlag ends up true only when every character's exp gauge is done and both the
		// zeni and exp counters have reached 0. Until then the button shows Skip. If there are no
		// characters, the flag is not set true here.
		case "DisplayExp":
			if(skipped)
			{
				currentButtonStatus = ButtonStatus.Next;
			}else{
				if (resultChatacters.Count > 0) {
					m_advanceFlag = true;
					for(int i = 0; i < resultChatacters.Count; i++)
					{
						if (resultChatacters[i].gaugeExpIsDone == false)
						{	
							m_advanceFlag = false;
							break;
						}
					}

					currentButtonStatus = ButtonStatus.Next;
				}

				//銭更新
				if (popupText_zeni_label != null && m_info.zeni_add > 0) {
					// Ceil makes each frame move at least 1. For example, zeni_add 500 with
					// deltaTime 0.016 gives 500 / 5 * 0.016 = 1.6, so 2 per frame is added to the
					// player's zeni and taken off the popup.
					var val = Mathf.Ceil(m_info.zeni_add / zeniGainDur * Time.deltaTime);
					GameManager.m_player.data.zeni += (int)val;

					zeniValForPopup -= (int)val;
					// When the counter runs out it is clamped to 0 and the player's zeni is set to
					// the exact total, which absorbs the rounding overshoot.
					if (zeniValForPopup <= 0) {
						zeniValForPopup = 0;
						GameManager.m_player.data.zeni = m_info.zeni_total;
					} else {
						m_advanceFlag = false;
					}
					popupText_zeni_label.text = zeniValForPopup.ToString();
				}
			
				//経験値表記基準値
				if (popupText_exp_label != null && expValForGauge > 0) {
					var val = expGainDur * Time.deltaTime;
					expValForGauge -= val;

					if (expValForGauge < 0) {
						expValForGauge = 0;
					} else {
						m_advanceFlag = false;
					}
					popupText_exp_label.text = ((int)expValForGauge).ToString();
				}

				currentButtonStatus = (m_advanceFlag ? ButtonStatus.Next : ButtonStatus.Skip);
			}
			break;
		// The button stays hidden until ChooseAsMvp sets m_advanceFlag, then shows Skip while
		// gauges are still filling. The screen stays dimmed until the MVP spotlight exists, and
		// the prompt text is removed once a choice is made.
		case "ChooseMvp":
			if (m_advanceFlag && chooseMVP_text != null) {
				Destroy (chooseMVP_text.gameObject);
			}
			inProcess = false;
			foreach (ResultCharacter g in resultChatacters) {
				if (g.gaugeExpIsDone == false)
				{
					inProcess = true;
				}
			}
			currentButtonStatus = (m_advanceFlag == false ? ButtonStatus.Disable : (inProcess ? ButtonStatus.Skip : ButtonStatus.Next));
			darkScreenEnabled = spotLight == null;
			break;
		// Runs after the phase method's window (if any) has closed. If the piece label was held
		// back in Init, it is released here and a second window shows zeni_add. Once that window
		// closes, the flag is already true and the label is no longer held, so the else branch
		// advances.
		case "GetFirstClearReward":
			if (m_advanceFlag && window == null) {
				
				if (statusWindow.updateRalmerexLabel == false) {
					statusWindow.updateRalmerexLabel = true;

					window = GameObject.Instantiate (windowPrefab).GetComponent<ConfirmWindow> ();
					GameManager.AdjustForUI (window.transform, GameObject.Find("AnnounceLayer").transform, default(Vector3), default(Vector3));
					window.transform.GetChild (0).GetComponent<UISprite>().spriteName = "020_110result_window_bg";
					window.Init (string.Empty, "初クリア報酬", true, 0, "");
					UILabel l = window.transform.GetChild (15).GetComponent<UILabel> ();
					l.text = "[ff0000]" + m_info.zeni_add + "銭\n\n" + "[000000]獲得しました！";
					l.enabled = true;
					l.color = Color.white;
					l.fontSize = 32;
					l.transform.localPosition = new Vector3 (0, -4);

					GameObject o = GameObject.Instantiate (miniItem2);
					o.transform.SetParent (window.itemPanel.transform);
					o.transform.localPosition = new Vector3 (0, 35);
					o.transform.localScale = Vector3.one * 0.75f;

					AudioManager.Instance.playSE (FileName.se["showQuestReward"], 1, 0);
				} else {
					Advance ();
				}
			}
			currentButtonStatus = ButtonStatus.Disable;
			break;
		// These phases show at most one window. They advance once the phase has set m_advanceFlag
		// and that window has closed. For GetHihou the flag is set only in ShowGetHihou.
		case "GetCreditReward":
		case "GetMissionCompleteReward1":
		case "GetMissionCompleteReward2":
		case "GetMissionCompleteReward3":
		case "GetToubatsuPoint":
		case "GetToubatsuCompleteReward1":
		case "GetToubatsuCompleteReward2":
		case "GetToubatsuCompleteReward3":
		case "GetHihou":
			if (m_advanceFlag && window == null) {
				Advance ();
			}
			break;
		// The flag stays false until the rank-up effect (destroyed after 3 seconds) is gone. Then,
		// each time the previous window has closed, the stamina window, the deck cost window and
		// finally the character-image exit and Advance follow in that order.
		case "AnnounceRankUp":
			if (m_advanceFlag) {
				if (window == null) {
					if (m_info.playerStaminaUpCount != -1) {
						window = GameObject.Instantiate (windowPrefab).GetComponent<ConfirmWindow> ();
						GameManager.AdjustForUI (window.transform, GameObject.Find("AnnounceLayer").transform, default(Vector3), default(Vector3));
						window.transform.GetChild (0).GetComponent<UISprite>().spriteName = "020_110result_window_bg";
						// The window appears whenever the count is not -1, including 0. Only a
						// positive count adds the max-increase line, and a different title is used
						// for the zero case.
						string t = m_info.playerStaminaUpCount > 0 ? "兵糧上限アップ" : "兵糧回復";
						window.Init (string.Empty, t, true, 0, "");
						UILabel l2 = window.transform.GetChild (15).GetComponent<UILabel> ();
						l2.text = "";
						if (m_info.playerStaminaUpCount > 0) {
							// The old max is the current max minus the increase. For example, a
							// max of 120 with a count of 10 shows 110→120.
							l2.text += "[000000]兵糧の上限が\n" + (GameManager.m_player.hyourou_max - m_info.playerStaminaUpCount) + "→[ff0000]" + GameManager.m_player.hyourou_max + "[-]\nへアップしました。\n";
						}
						l2.text += "[000000]兵糧が全回復しました。";
						l2.enabled = true;
						l2.color = Color.white;
						l2.fontSize = 32;

						m_info.playerStaminaUpCount = -1;

						AudioManager.Instance.playSE (FileName.se["showQuestReward"], 1, 0);
					} else if (m_info.playerDeckCostUpCount > 0) {
						window = GameObject.Instantiate (windowPrefab).GetComponent<ConfirmWindow> ();
						window.transform.GetChild (0).GetComponent<UISprite>().spriteName = "020_110result_window_bg";
						GameManager.AdjustForUI (window.transform, GameObject.Find("AnnounceLayer").transform, default(Vector3), default(Vector3));
						string ai = "[000000]部隊コストが\n" + (GameManager.m_player.deckCost_max - m_info.playerDeckCostUpCount) + "→[ff0000]" + GameManager.m_player.deckCost_max + "[-]\nへアップしました。";
						window.Init (string.Empty, "部隊コストアップ", true, 0, "");
						UILabel l2 = window.transform.GetChild (15).GetComponent<UILabel> ();
						l2.text = ai;
						l2.enabled = true;
						l2.color = Color.white;
						l2.fontSize = 32;

						m_info.playerDeckCostUpCount = 0;

						AudioManager.Instance.playSE (FileName.se["showQuestReward"], 1, 0);
					} else {
						if (charaImage != null)
						{
							charaImage.MoveAndDestroy(0);
						}
						
						Advance ();
					}
				}
			} else {
				if (effect_rankup == null) {
					m_advanceFlag = true;
				}
			}
			currentButtonStatus = ButtonStatus.Disable;
			break;
		// All treasure phases keep the dark screen on.
		case "DisplayTreasureBoxes":
			currentButtonStatus = ButtonStatus.Next;
			darkScreenEnabled = true;
			break;
		case "OpenBoxes":
			currentButtonStatus = (inProcess ? ButtonStatus.Skip : ButtonStatus.Next);
			darkScreenEnabled = true;
			break;
		case "ChooseTreasures":
			// The confirm button is active once at least one treasure is selected. Otherwise it is
			// visible but disabled.
			currentButtonStatus = selection.Count >= 1 ? ButtonStatus.Confirm : ButtonStatus.Disable_Confirm;
			if (text_chooseTreasure == null) {
				text_chooseTreasure = Instantiate(text_chooseTreasurePrefab);
				GameManager.AdjustForUI(text_chooseTreasure.transform, buttonBase, Vector3.up * -70);
			}
			darkScreenEnabled = true;
			break;
		// The clear and piece buttons are hidden once treasures are being removed.
		case "RemoveTreasures":
			if (text_chooseTreasure != null) {
				Destroy (text_chooseTreasure);
			}
			currentButtonStatus = ButtonStatus.Disable;
			if(clearButton.gameObject.activeInHierarchy)clearButton.gameObject.SetActive (false);
			if(useRalmerexPieceButton.gameObject.activeInHierarchy)useRalmerexPieceButton.gameObject.SetActive (false);
			darkScreenEnabled = true;
			break;
		// The scene is searched for a ConfirmWindow clone only after friendNode has been
		// destroyed. A window that is found becomes this.window, and the phase advances after it
		// closes.
		case "AskForFriendRequest":
			currentButtonStatus = ButtonStatus.Disable;
			if (m_advanceFlag) {
				if (friendNode == null) {
					GameObject go;
					if (go = GameObject.Find ("ConfirmWindow(Clone)")) {
						window = go.GetComponent<ConfirmWindow> ();
						afterFriendRequest = true;
					}
				}

				if (afterFriendRequest) {
					if (window == null) {
						Advance ();
					}
				}
			}
			darkScreenEnabled = true;
			break;
		// As the last phase, advancing here after its window closes ends the result screen through
		// ShowResultEnd.
		case "ChooseCommandForTreasure":
			currentButtonStatus = ButtonStatus.Disable;
			if (m_advanceFlag) {
				if (window == null) {
					Advance ();
				}
			}
			break;
		default:
			break;
		}

		//ボタン表示
		commandButton.gameObject.SetActive(currentButtonStatus != ButtonStatus.Disable);
		// Disable_Confirm keeps the button visible but unclickable. UpdateButtonImage also sets
		// its disabled state.
		commandButton.enabled = currentButtonStatus != ButtonStatus.Disable_Confirm;
		commandButton.transform.localPosition = (curMethod.Equals("ChooseTreasures") ? pos_right : pos_center);

		//ダークスクリーン表示
		darkScreenObject.enabled = darkScreenEnabled;

		//ボタン画像設定
		UpdateButtonImage(currentButtonStatus);

		//ボタンスクリーン
		buttonScreen.SetActive (commandButton.gameObject.activeInHierarchy && 
			useRalmerexPieceButton.gameObject.activeInHierarchy == false && 
			clearButton.gameObject.activeInHierarchy == false);

		//フラッシュ
		var efs = effects_flash;
		// Flash effects follow their table cell, and are destroyed when the cell has been
		// destroyed.
		foreach (FlashEffect e in efs) {
			if (e.effect == null) continue;
			if (e.belongs == null) {
				Destroy (e.effect);
				continue;
			}
			e.effect.transform.position = e.belongs.transform.position;
		}

	}

	/// <summary>
	/// Next and Disable both use the next sprite. Disable_Confirm also turns the button off and
	/// puts it in the disabled color state.
	/// </summary>
	void UpdateButtonImage(ButtonStatus status) {
		if (status == ButtonStatus.Skip) {
			commandButton.normalSprite = "020_110result_btn_skip";
		} else if (status == ButtonStatus.Confirm) {
			commandButton.normalSprite = "020_110result_btn_kakutei";
		} else if (status == ButtonStatus.Disable_Confirm) {
			commandButton.normalSprite = "020_110result_btn_kakutei";
			commandButton.enabled = false;
			commandButton.state = UIButtonColor.State.Disabled;
		} else {
			commandButton.normalSprite = "020_110result_btn_next";
		}
	}

	/// <summary>
	/// Sets inProcess so Update shows Skip while the characters walk in.
	/// </summary>
	void DisplayCharacters() {
		inProcess = true;

		var menu = GameObject.Find("MyPageMenu").transform;

		//〇エフェクトを消し去ってから再生しないと、移動に時間かかるみたいなので、ここでキャラの読み込みタスクを投げておく
		var unitRoot = GameObject.Find("UnitRoot").GetComponent<OutgameUnitView>();

		//出撃武将数
		var originNum = 0;
		// Counts non-empty generals after index 0, which is the number of gaps when index 0 is
		// filled, so that the row is centered. With 4 filled generals: originNum 3, basePosX -120,
		// spawn x -600, -520, -440, -360, and after the 480 walk they stand at -120, -40, 40, 120.
		for (int i = 1; i < m_info.generals.Count; i++)
		{
			if (m_info.generals[i].isEmpty) continue;
			originNum++;
		}

		//開始位置
		var basePosX = -charaInterval * 0.5f * (originNum);
		var basePos = new Vector3(basePosX - characterMoveOffset, originPosBaseY);

		//出撃武将生成
		for (int i = 0; i < m_info.generals.Count; i++)
		{
			if (m_info.generals[i].isEmpty) continue;

			// The slot index comes from how many characters are already placed, so empty generals
			// leave no holes in the row.
			int count = resultChatacters.Count;

			var resultChara = Instantiate(resultCharacterPrefab).GetComponent<ResultCharacter>();
			resultChara.transform.SetParent(menu);
			resultChara.transform.localScale = Vector3.one;
			resultChara.transform.localPosition = basePos + new Vector3(charaInterval * count, 0);
			resultChara.Init(m_info.generals[i], unitRoot);
			resultChara.MoveToTarget(resultChara.transform.localPosition.x + characterMoveOffset, 3, -i * 0.1f, false);
			NotEditor.Debug.LogFormat("出撃武将[{0}] {1}, {2}", i, resultChara.transform.localPosition.x + characterMoveOffset, -i * 0.1f);
			resultChatacters.Add(resultChara);
		}

		// Clears the saved scene parameters after a 0.2 second delay.
		StartCoroutine (_SceneParameter_SaveLoadArg_clear());
		// The command button and Skip respond only from one second after this point.
		skipEnableTime = Time.time + 1;
	}

	IEnumerator _SceneParameter_SaveLoadArg_clear() {
		yield return new WaitForSeconds (0.2f);
		SceneParameter_SaveLoadArg.clear ();
	}

	/// <summary>
	/// Builds the treasure table inside the view container. The second Init argument is whether the
	/// player's treasure box holds more than 28 entries. The resulting cells are kept in
	/// treasureItems for the later treasure phases.
	/// </summary>
	void DisplayTreasureBoxes(){
		pageInfo.SetLabelWithExpression("獲得報酬", string.Empty,true);

		tableView = Instantiate(tableViewPrefab).GetComponent<TableView>();
		GameManager.AdjustForUI(tableView.transform, viewContainer.transform, default(Vector3), default(Vector3));
		tableView.GetComponent<UIPanel>().depth = 72;
		tableView.Init(TableItem.Type.Treasure_result, GameManager.m_player.treasure_box.Count > 28, 0); //宝箱書庫表示
		viewContainer.MoveAndFit (0);
		treasureItems = tableView.GetTableItem();
	}

	/// <summary>
	/// Opens the boxes one after another, 0.25 seconds apart. The cell that is last, or is followed
	/// by an empty cell, is marked as the end. For example, with 6 cells and 3 items, cell 2 is the
	/// end, and the empty cells return at once in OpenWithEffect.
	/// </summary>
	void OpenBoxes(){
		inProcess = true;
		if (viewContainer != null && treasureItems != null) {
			for (int i = 0; i < treasureItems.Count; i++) {
				TableItem t = treasureItems [i];
				float delay = i * 0.25f;
				bool end = false;
				if (i == treasureItems.Count - 1) {
					end = true;
				} else {
					if (treasureItems.Count > i + 1 && treasureItems [i + 1].m_item == null) {
						end = true;
					}
				}
				StartCoroutine(OpenWithEffect (t, delay, end));
			}
		}
	}

	/// <summary>
	/// Marks the item opened after its delay and attaches a flash effect that follows the cell. The
	/// end cell clears inProcess, so the button switches from Skip to Next, and marks every item in
	/// the player's treasure box as opened.
	/// </summary>
	IEnumerator OpenWithEffect(TableItem tableItem, float delay, bool end = false){
		if (tableItem.m_item == null) {
			yield break;
		}
		yield return new WaitForSeconds (delay);
		tableItem.m_item.treasureBoxOpened = true;

		FlashEffect efs = new FlashEffect ();
		var obj = Instantiate(effect_flashPrefab);
		GameManager.AdjustForUI(obj.transform, tableItem.transform, new Vector3(-2,8), Vector3.one*0.15f);
		obj.transform.SetParent (this.transform);
		efs.effect = obj;
		efs.belongs = tableItem.gameObject;
		effects_flash.Add(efs);
		if (end) {
			inProcess = false;
			foreach(var item in GameManager.m_player.treasure_box)
			{
				item.treasureBoxOpened = true;
			}
		}
	}

	/// <summary>
	/// Called from Skip right after StopAllCoroutines, which also stops any other coroutine running
	/// on this component. It opens every box that is not yet open at once, with the same flash, and
	/// marks the whole treasure box as opened.
	/// </summary>
	void SkipOpen()
	{
		for (int i = 0; i < treasureItems.Count; i++)
		{
			TableItem t = treasureItems [i];

			if (t.m_item == null) continue;
			if (t.m_item.treasureBoxOpened) continue;

			t.m_item.treasureBoxOpened = true;

			FlashEffect efs = new FlashEffect ();
			var obj = Instantiate(effect_flashPrefab);
			GameManager.AdjustForUI(obj.transform, t.transform, new Vector3(-2,8), Vector3.one*0.15f);
			obj.transform.SetParent (this.transform);
			efs.effect = obj;
			efs.belongs = t.gameObject;
			effects_flash.Add(efs);
		}

		foreach(var item in GameManager.m_player.treasure_box)
		{
			item.treasureBoxOpened = true;
		}
	}

	/// <summary>
	/// Shows the clear and piece buttons. If the number of real items is at most
	/// maxTreasureSelection, the piece button is disabled and no window is shown. For example, 3
	/// items with a max of 2 opens the window explaining the limit.
	/// </summary>
	void ChooseTreasures(){
		clearButton.gameObject.SetActive (true);
		useRalmerexPieceButton.gameObject.SetActive (true);

		int cardCount = 0;
		foreach(TableItem tableItem in treasureItems){
			if (tableItem.m_item != null) {
				cardCount++;
			}
		}
		NotEditor.Debug.LogFormat("useRalmerexPieceButton: {0}/{1}", cardCount, maxTreasureSelection);
		if (cardCount <= maxTreasureSelection) {
			useRalmerexPieceButton.enabled = false;
			useRalmerexPieceButton.state = UIButtonColor.State.Disabled;
		} else {
			window = GameObject.Instantiate (windowPrefab).GetComponent<ConfirmWindow> ();
			window.transform.SetParent (GameObject.Find ("AnnounceLayer").transform);
			window.transform.localPosition = Vector3.zero;
			window.transform.localScale = Vector3.one;
			string mes = "[000000]戦利品を[ff0000]"+maxTreasureSelection+"個[-]まで持ち帰ることができます。\n[000000]持ち帰る戦利品を選択してください。[-]\n\n[ff0000]また、「榛名のかけら」を使用することで\n全ての戦利品を持ち帰ることができます。[-]";
			window.Init (string.Empty, "持ち帰る戦利品を選択", true, 0, "");
			UILabel l = window.transform.GetChild(15).GetComponent<UILabel> ();
			l.enabled = true;
			l.color = Color.white;
			l.text = mes;
			l.fontSize = 30;
		}
	}

	void RemoveTreasures(){
		// Takes everything when nothing is selected or when the selection covers every cell. For
		// example, 4 cells with 4 picks counts as taking all.
		bool takeAll = (selection.Count == 0 || selection.Count >= treasureItems.Count);
		m_advanceFlag = true;
		// Without a view container it just advances after one second.
		if (viewContainer == null) {
			StartCoroutine (WaitAndAdvance (1));
			return;
		}
		viewContainer.SetDuration (1);
		if (takeAll) {
			viewContainer.MoveAndDestroy (true,() => {StartCoroutine(WaitAndAdvance(1));});
		} else {
			// Shared by all the scale-down callbacks, so only the first finished tween starts
			// MoveAndDestroy, which advances one second after it completes.
			bool first = true;
			int tableItemIndex;
			foreach(TableItem tableItem in treasureItems){
				// The list position here matches the index that GetIndexAndSelect stored in
				// selection.
				tableItemIndex = treasureItems.IndexOf(tableItem);
				if (!selection.Contains (tableItemIndex)) {
					foreach (FlashEffect efs in effects_flash) {
						if (efs.belongs == tableItem.gameObject) {
							Destroy(efs.effect);
							break;
						}
					}
					tableItem.gameObject.transform.DOScale(Vector2.zero,1).OnComplete(()=>{
						if (first) {
							first = false;
							viewContainer.MoveAndDestroy (true,() => {StartCoroutine(WaitAndAdvance(1));});
						}});
				}
			}
		}
	}

	/// <summary>
	/// Used after animations. It advances the phase after wait seconds.
	/// </summary>
	IEnumerator WaitAndAdvance(float wait){
		yield return new WaitForSeconds (wait);
		Advance ();
	}

	/// <summary>
	/// Clears the MVP-phase visuals (spotlight, character labels, exp and zeni popups, rank-up
	/// image) and shows the status window again. It sets the flag before the first-clear check, so
	/// without a first clear, Update advances as soon as the held piece label, if any, has been
	/// handled.
	/// </summary>
	void GetFirstClearReward() {
		if (spotLight != null) {
			Destroy (spotLight.gameObject);
		}

		if (darkScreenObject != null) {
			darkScreenObject.enabled = true;
		}

		if (statusWindow != null && !statusWindow.gameObject.activeInHierarchy) {
			statusWindow.gameObject.SetActive (true);
		}

		for (int i = 0; i < resultChatacters.Count; i++) {
			ResultCharacter rc = resultChatacters [i];
			rc.RemoveLabels ();
		}
		foreach (GameObject u in texts) {
			Destroy (u);
		}
		var gauge = statusWindow.transform.GetChild (3).GetComponent<ExpGauge> ();
		gauge.RemoveRankUpImage ();

		m_advanceFlag = true;

		if (m_info.isFirstClear == false) {
			return;
		}

		window = GameObject.Instantiate (windowPrefab).GetComponent<ConfirmWindow> ();
		GameManager.AdjustForUI (window.transform, GameObject.Find("AnnounceLayer").transform, default(Vector3), default(Vector3));
		window.transform.GetChild (0).GetComponent<UISprite>().spriteName = "020_110result_window_bg";
		window.Init (string.Empty, "初クリア報酬", true, 0, "");
		UILabel l = window.transform.GetChild (15).GetComponent<UILabel> ();
		l.enabled = true;
		l.text = "「榛名のかけら」を" + m_info.ralmerexPiece + "個獲得しました！";
		l.fontSize = 32;
		l.transform.localPosition = new Vector3 (0, -16);

		GameObject o = GameObject.Instantiate (miniItem);
		o.transform.SetParent (window.itemPanel.transform);
		o.transform.localPosition = new Vector3 (0, 35);
		o.transform.localScale = Vector3.one * 0.75f;

		AudioManager.Instance.playSE (FileName.se["showQuestReward"], 1, 0);
	}
	
	/// <summary>
	/// Always shows a window. The {0:#,0} format adds thousands separators, so 12345 is shown as
	/// 12,345.
	/// </summary>
	void GetCreditReward() {
		m_advanceFlag = true;

		window = GameObject.Instantiate (windowPrefab).GetComponent<ConfirmWindow> ();
		GameManager.AdjustForUI (window.transform, GameObject.Find("AnnounceLayer").transform, default(Vector3), default(Vector3));
		var t = string.Format ("[000000]功績ポイントを\n" 
		                       + "[ff0000]{0:#,0}ポイント\n\n" 
		                       + "[000000]獲得しました！", m_info.kouseki);
		
		window.Init (t, ConfirmWindow.Type.ConfirmCredit, "功績ポイント獲得", true, 0, string.Empty);
		
		AudioManager.Instance.playSE (FileName.se["rankUp"], 1, 0);
	}

	/// <summary>
	/// Sets the flag first, so an incomplete mission or a toubatsu-type mission shows no window and
	/// Update advances on the next frame. The same pattern applies to missions 2 and 3.
	/// </summary>
	void GetMissionCompleteReward1() {
		m_advanceFlag = true;
		if (m_info.isMissionComplete1 == false) {
			return;
		}
		if (m_info.mission1.is_toubatsu)
		{
			return;
		}

		window = GameObject.Instantiate (windowPrefab).GetComponent<ConfirmWindow> ();
		GameManager.AdjustForUI (window.transform, GameObject.Find("AnnounceLayer").transform, default(Vector3), default(Vector3));
		window.Init (string.Empty, ConfirmWindow.Type.ConfirmMission, "ミッション1クリア報酬獲得", true, 0, string.Empty, 
		             m_info.mission1, m_info.own_quest);
		
		AudioManager.Instance.playSE (FileName.se["rankUp"], 1, 0);
	}

	void GetMissionCompleteReward2() {
		m_advanceFlag = true;
		if (m_info.isMissionComplete2 == false) {
			return;
		}
		if (m_info.mission2.is_toubatsu)
		{
			return;
		}

		window = GameObject.Instantiate (windowPrefab).GetComponent<ConfirmWindow> ();
		GameManager.AdjustForUI (window.transform, GameObject.Find("AnnounceLayer").transform, default(Vector3), default(Vector3));
		window.Init (string.Empty, ConfirmWindow.Type.ConfirmMission, "ミッション2クリア報酬獲得", true, 0, string.Empty, 
		             m_info.mission2, m_info.own_quest);
		
		AudioManager.Instance.playSE (FileName.se["rankUp"], 1, 0);
	}

	void GetMissionCompleteReward3() {
		m_advanceFlag = true;
		if (m_info.isMissionComplete3 == false) {
			return;
		}
		if (m_info.mission3.is_toubatsu)
		{
			return;
		}

		window = GameObject.Instantiate (windowPrefab).GetComponent<ConfirmWindow> ();
		GameManager.AdjustForUI (window.transform, GameObject.Find("AnnounceLayer").transform, default(Vector3), default(Vector3));
		window.Init (string.Empty, ConfirmWindow.Type.ConfirmMission, "ミッション3クリア報酬獲得", true, 0, string.Empty, 
		             m_info.mission3, m_info.own_quest);
		
		AudioManager.Instance.playSE (FileName.se["rankUp"], 1, 0);
	}

	/// <summary>
	/// Shows a window only when points were added. The total is compared with mission3.type_param,
	/// and it turns red once reached: 800/1000 shows the total in black, 1000/1000 in red.
	/// </summary>
	void GetToubatsuPoint() {
		m_advanceFlag = true;
		if (m_info.add_toubatsu_point > 0) {
			NotEditor.Debug.LogFormat ("討伐ポイント獲得: {0}, {1}/{2}", m_info.add_toubatsu_point, m_info.toubatsu_point, m_info.mission3.type_param);
			NotEditor.Debug.LogWarning ("ボーナスポイント: " + m_info.bonus_point);

			window = GameObject.Instantiate (windowPrefab).GetComponent<ConfirmWindow> ();
			GameManager.AdjustForUI (window.transform, GameObject.Find("AnnounceLayer").transform, default(Vector3), default(Vector3));
			string mes = string.Format ("[000000]討伐ポイントを\n[ff0000]{0:#,0}ポイント\n", m_info.add_toubatsu_point);
			if(m_info.bonus_point > 0){
				mes += string.Format("[008800][sup](エピソードボーナス+{0:#,0}ポイント)[/sup]\n", m_info.bonus_point);
			}
			mes += "[000000]獲得しました！\n\n";
			if (m_info.toubatsu_point < m_info.mission3.type_param) {
				mes += string.Format ("[000000]{0:#,0} / [ff0000]{1:#,0}", m_info.toubatsu_point, m_info.mission3.type_param);
			} else {
				mes += string.Format ("[ff0000]{0:#,0} [000000]/ [ff0000]{1:#,0}", m_info.toubatsu_point, m_info.mission3.type_param);
			}

			window.Init (mes, ConfirmWindow.Type.ConfirmCredit, "討伐ポイント獲得", true, 0, string.Empty);
		
			AudioManager.Instance.playSE (FileName.se["rankUp"], 1, 0);
		}
	}

	/// <summary>
	/// The unit is placed on the player only for the duration of window.Init and cleared straight
	/// after.
	/// </summary>
	void GetToubatsuCompleteReward1() {
		m_advanceFlag = true;
		if (m_info.add_toubatsu_point > 0) {
			if (m_info.own_unit != null && m_info.own_unit.isEmpty == false) {
				NotEditor.Debug.LogFormat ("討伐戦報酬(武将): {0}, {1}, {2}", m_info.own_unit, m_info.own_item_weapon, m_info.own_item_armor);

				window = GameObject.Instantiate (windowPrefab).GetComponent<ConfirmWindow> ();
				GameManager.AdjustForUI (window.transform, GameObject.Find("AnnounceLayer").transform, default(Vector3), default(Vector3));
				GameManager.m_player.toubatsu_unit = m_info.own_unit;
				window.Init (string.Empty, ConfirmWindow.Type.ConfirmMission, "討伐戦報酬獲得", true, 0, string.Empty, 
				             m_info.own_mission, m_info.own_quest);
				GameManager.m_player.toubatsu_unit = null;
				
				AudioManager.Instance.playSE (FileName.se["showQuestReward"], 1, 0);
			}
		}
	}

	/// <summary>
	/// The item is placed on the player only for the duration of window.Init and cleared straight
	/// after.
	/// </summary>
	void GetToubatsuCompleteReward2() {
		m_advanceFlag = true;
		if (m_info.add_toubatsu_point > 0) {
			if (m_info.own_item != null) {
				NotEditor.Debug.LogFormat ("討伐戦報酬(榛名): {0}", m_info.own_item);

				window = GameObject.Instantiate (windowPrefab).GetComponent<ConfirmWindow> ();
				GameManager.AdjustForUI (window.transform, GameObject.Find("AnnounceLayer").transform, default(Vector3), default(Vector3));
				GameManager.m_player.toubatsu_item = m_info.own_item;
				window.Init (string.Empty, ConfirmWindow.Type.ConfirmMission, "討伐戦報酬獲得", true, 0, string.Empty, 
				             m_info.own_mission, m_info.own_quest);
				GameManager.m_player.toubatsu_item = null;
				
				AudioManager.Instance.playSE (FileName.se["showQuestReward"], 1, 0);
			}
		}
	}

	/// <summary>
	/// Replaces own_mission with a clone carrying reward 1 for pieces or reward 2 for zeni. When
	/// both are positive, the zeni clone is made last and is the one the window receives.
	/// </summary>
	void GetToubatsuCompleteReward3() {
		m_advanceFlag = true;
		if (m_info.add_toubatsu_point > 0) {
			if (m_info.own_reward != null) {
				if (m_info.own_reward.add_zeni > 0 || m_info.own_reward.add_ralmerex > 0) {
					NotEditor.Debug.LogFormat ("討伐戦報酬(銭): {0}/{1}", m_info.own_reward.add_zeni, m_info.own_reward.add_ralmerex);

					window = GameObject.Instantiate (windowPrefab).GetComponent<ConfirmWindow> ();
					GameManager.AdjustForUI (window.transform, GameObject.Find("AnnounceLayer").transform, default(Vector3), default(Vector3));

					if (m_info.own_reward.add_ralmerex > 0) {
						m_info.own_mission = m_info.own_mission.Clone ();
						m_info.own_mission.reward = 1;
						m_info.own_mission.reward_param = m_info.own_reward.add_ralmerex;
					}
					if (m_info.own_reward.add_zeni > 0) {
						m_info.own_mission = m_info.own_mission.Clone ();
						m_info.own_mission.reward = 2;
						m_info.own_mission.reward_param = m_info.own_reward.add_zeni;
					}


					window.Init (string.Empty, ConfirmWindow.Type.ConfirmMission, "討伐戦報酬獲得", true, 0, string.Empty, 
					             m_info.own_mission, m_info.own_quest);
					
					AudioManager.Instance.playSE (FileName.se["showQuestReward"], 1, 0);

				}
			}
		}
	}

	/// <summary>
	/// With no hidden treasure it sets the flag and Update advances. Otherwise the flag stays false
	/// while the exchange request runs, with the counts of the two item ids. ShowGetHihou then
	/// shows the window and sets the flag.
	/// </summary>
	void GetHihou(){
		m_advanceFlag = true;
		if (m_info.hihou.Count <= 0) {
			return;
		}
		m_advanceFlag = false;

		AudioManager.Instance.playSE (FileName.se["getHihou"], 1, 0);

		effectHihou = GameObject.Instantiate (effectHihouPrefab);
		GameManager.AdjustForUI(effectHihou.transform, GameObject.Find("SS5_View").transform, Vector3.zero, Vector3.one);
		GameObject.Destroy (effectHihou, 3f);

		CorrespondenceManager cc = GameObject.Find("Main Camera").GetComponent<CorrespondenceManager>();
		CorrespondenceManager.AddExchangeParam cp = new CorrespondenceManager.AddExchangeParam();
		cp.id = GameManager.m_player.data.id;
		cp.gold = Item.ItemCount (m_info.hihou, (int)Item.ItemId.Ebisu_Gold);
		cp.silver = Item.ItemCount (m_info.hihou, (int)Item.ItemId.Ebisu_Silver);
		StartCoroutine(cc.AddExchange(cp, (CorrespondenceManager.ErrorInfo res)=>{ StartCoroutine(ShowGetHihou(res));}));
	}
	
	/// <summary>
	/// Waits one second, then shows only the first hidden treasure. The response is logged but does
	/// not change what is shown.
	/// </summary>
	IEnumerator ShowGetHihou(CorrespondenceManager.ErrorInfo res){
		NotEditor.Debug.Log("ShowGetHihou: " + res);

		yield return new WaitForSeconds(1f);
		var hihou_item = m_info.hihou [0];
		NotEditor.Debug.Log ("秘宝獲得: " + hihou_item);
		string message = string.Format ("[ff0000]{0}[000000]をみつけた！", hihou_item.name);
		
		window = GameObject.Instantiate (windowPrefab).GetComponent<ConfirmWindow> ();
		GameManager.AdjustForUI (window.transform, GameObject.Find("AnnounceLayer").transform, default(Vector3), default(Vector3));
		window.Init (message, ConfirmWindow.Type.ConfirmItem, "秘宝発見", true, 0, string.Empty, 
		             null, null, hihou_item);

		m_advanceFlag = true;
	}

	/// <summary>
	/// With no rank-up it advances at once. Otherwise the flag stays false, and the 3 second effect
	/// lifetime decides when Update lets the stamina and deck cost windows follow.
	/// </summary>
	void AnnounceRankUp() {

		if(m_info.playerRankUpCount <= 0)
		{
			Advance();
			return;
		}else{
			m_advanceFlag = false;
		}

		effect_rankup = GameObject.Instantiate (effect_rankupPrefab);
		GameManager.AdjustForUI(effect_rankup.transform, GameObject.Find("SS5_View").transform, Vector3.zero, Vector2.one*0.5f);
		GameObject.Destroy (effect_rankup, 3.0f);

		//キャラスポット表示
		charaImage = GameObject.Instantiate (charaImagePrefab).GetComponent<CharaImageOutgame>();
		GameManager.AdjustForUI(charaImage.transform, transform, new Vector3(105,-4), default(Vector3));
		charaImage.MoveAndFit(0.5f);
		var g = m_info.generals [0];
		// The image and clap line are set only if the image does not already show the first
		// general.
		if (charaImage.imageIdx != g.unit_data.unit_id) {
			charaImage.SetImage (g.unit_data.unit_id, string.Empty, string.Empty, true, 1);
			string clap = g.GetSerifuString(General.SerifuType.clap);
			StartCoroutine(charaImage.SetSaying(clap, 3));
		}

		AudioManager.Instance.playSE (FileName.se["rankUp"], 1, 0);
	}
	
	/// <summary>
	/// Disables the flag so the phase waits for ChooseAsMvp. When the fade-in finishes, this
	/// object's BoxCollider is disabled and the choose prompt appears. ChooseAsMvp enables the
	/// collider again.
	/// </summary>
	void ChooseMvp() {
		for (int i = 0; i < resultChatacters.Count; i++) {
			ResultCharacter rc = resultChatacters [i];
			rc.RemoveLabels ();
		}

		statusWindow.gameObject.SetActive(false);

		m_advanceFlag = false;
		chooseMVP_text = Instantiate (chooseMVP_textPrefab);
		GameManager.AdjustForUI (chooseMVP_text.transform, GameObject.Find("AnnounceLayer").transform, new Vector3(0, 40), Vector3.one*5);
		chooseMVP_text.color = new Color(chooseMVP_text.color.r,chooseMVP_text.color.g,chooseMVP_text.color.b, 0);
		TweenScale.Begin (chooseMVP_text.gameObject, 1, Vector3.one*0.5f);
		TweenAlpha.Begin (chooseMVP_text.gameObject, 1, 1).AddOnFinished (delegate {
			GetComponent<BoxCollider>().enabled = false;
			text_chooseMvp = Instantiate (text_chooseMvpPrefab);
			GameManager.AdjustForUI (text_chooseMvp.transform, buttonBase, Vector3.up * -110);
		});

		AudioManager.Instance.playSE (FileName.se["chooseMvp"], 1, 0);
	}

	/// <summary>
	/// Runs when a character is chosen. It is ignored outside the ChooseMvp phase or once a choice
	/// has been made, but the prompt text is destroyed before those checks either way.
	/// </summary>
	public IEnumerator ChooseAsMvp(int unit_id) {
		
		//消す
		if (text_chooseMvp != null) {
			Destroy (text_chooseMvp);
		}
		//途中から押せないようにする
		if (curMethod != "ChooseMvp") {
			yield break;
		}
		if (m_advanceFlag)
		{
			yield break;
		}
		GetComponent<BoxCollider>().enabled = true;
		

		General mvp = null;

		List<int> angries = new List<int>();
		CorrespondenceManager.StUnitData data = new CorrespondenceManager.StUnitData ();
		data.id = GameManager.m_player.data.id;

		foreach (General g in m_info.generals) {
			if (g.unit_data == null) {
				NotEditor.Debug.Log ("武将データが空なのでスキップ");
				continue;
			}
			//選んだキャラ
			if (g.unit_data.unit_id == unit_id) {
				// Random.Range with integers excludes the maximum, so the friendliness gain is 1,
				// 2 or 3.
				int addFriendly = UnityEngine.Random.Range (1, 4);
				g.tmp.exp = g.tmp.exp_mvp;
				g.tmp.expPrev = g.unit_data.exp;
				g.tmp.lvPrev = g.lv;
				g.unit_data.exp += g.tmp.exp_mvp;
				g.unit_data.friendly += addFriendly;
				data.unit_data.Add (g.unit_data);
				
				mvp = g;
				
				NotEditor.Debug.Log (g.name + "の親密度が" + addFriendly + "増加して" + g.unit_data.friendly + "になった。");
			}else{
				//キャラが苦笑い
				if(g.unit_data.friendly >= 50)
				{
					// A value from 1 to 10, where only 1 to 3 lower friendliness by that amount.
					// That is 3 chances in 10 for each other general with friendliness 50 or more.
					int down = UnityEngine.Random.Range(1, 11);
					switch(down)
					{
					case 1:case 2:case 3:
						g.unit_data.friendly -= down;
						angries.Add(g.unit_data.unit_id);
						data.unit_data.Add (g.unit_data);
						NotEditor.Debug.Log(g.name + "の親密度が" + down + "減少して" + g.unit_data.friendly + "になった。");
						break;
					default:
						NotEditor.Debug.Log(g.name + "の親密度は減少しなかった");
						break;
					}
				}
			}
		}
		
		//MVPがいない場合処理を中断する
		if (mvp == null) {
			NotEditor.Debug.LogWarning("MVP対象がいない");
			yield break;
		}

		NotEditor.Debug.LogWarningFormat("取得したMVP経験値:{0}", mvp.tmp.exp_mvp);

		// Waits for the server update of every changed unit before any on-screen changes.
		yield return StartCoroutine (GameObject.Find("Main Camera").GetComponent<GameManager>().UpdateGeneral (data, string.Empty));
		
		//キャラ親密度更新
		foreach (ResultCharacter rc in resultChatacters) {
			if (rc.m_general.unit_data.unit_id == mvp.unit_data.unit_id) {
				//Lvは遅れて反映される
				rc.m_general.unit_data = mvp.unit_data;
				if(!rc.m_general.is_max_lv)rc.DisplayPopupText(0,0.75f,true);

				// intimacyLv 1 maps to the first heart effect. Levels outside the array show no
				// heart.
				int intimacyRank = rc.m_general.intimacyLv-1;
				if(intimacyRank >= 0 && intimacyRank < effect_heart.Length){
					var effect = Instantiate(effect_heart[intimacyRank]);
					GameManager.AdjustForUI(effect.transform, rc.transform, Vector2.down * 80);
				}

				spotLight = Instantiate (spotLightPrefab);
				GameManager.AdjustForUI(spotLight.transform, GameObject.Find("DarkScreenLayer2").transform, default(Vector3), default(Vector3));
				// The spotlight is placed at the chosen character's world x with y 0. Once it
				// exists, the ChooseMvp case stops dimming the screen.
				spotLight.transform.position = new Vector3(rc.transform.position.x, 0);
			} else if (angries.Contains (rc.m_general.unit_data.unit_id)) {
				rc.DisplayAngryIcon();
			}
		}
		//紙吹雪
		effect_confetti = Instantiate (effect_confettiPrefab);

		//MVPボイス再生
		var voiceAvailable = true;
		
		// In story mode the voice depends only on win or loss. Otherwise "mvp2" plays at
		// friendliness 50 or more and "mvp1" below.
		if (voiceAvailable) {
			// メインストーリー：親密度関係なく、勝利時クラップ・敗北時アブルを再生。
			if(GameManager.mStoryMode)
			{
				NotEditor.Debug.Log("ボイス再生：mvp選択バリエーション" + (m_info.isWin ? "clap" : "abuse"));

				string voiceSituationKey = m_info.isWin ? "clap" : "abuse";
				
				string fileName = FileName.GetVoiceFileStr(voiceSituationKey, mvp.unit_data.unit_id);
				NotEditor.Debug.Log(fileName + "を再生");

				// ボイス再生
				AudioManager.Instance.playVoiceFile (fileName, -1, -1);
			}
			else	// 武将編成
			{
				int UnitVal = 50;

				NotEditor.Debug.Log("ボイス再生：mvp選択バリエーション" + (mvp.unit_data.friendly >= UnitVal ? "2" : "1"));

				string voiceSituationKey = mvp.unit_data.friendly >= UnitVal ? "mvp2" : "mvp1";

				string fileName = FileName.GetVoiceFileStr(voiceSituationKey, mvp.unit_data.unit_id);
				NotEditor.Debug.Log(fileName + "を再生");

				// ボイス再生
				AudioManager.Instance.playVoiceFile (fileName, -1, -1);
			}
		}

		
		m_advanceFlag = true;
		AudioManager.Instance.playSE (FileName.se["decideMvp"], 1, 0);

		//音量調節
		var delaySecond = 2f;
		var downVolume = 0.5f;
		var defaultBgmvolume = AudioManager.Instance.bgmMasterVolume;
		var defaultSeVolume = AudioManager.Instance.seMasterVolume;

		AudioManager.Instance.bgmMasterVolume = downVolume;
		AudioManager.Instance.seMasterVolume = downVolume;

		StartCoroutine (ResetVolume(delaySecond, defaultBgmvolume, defaultSeVolume));
	}

	IEnumerator ResetVolume(float delaySecond, float bgmVolume, float seVolume){
		yield return new WaitForSeconds (delaySecond);
		AudioManager.Instance.bgmMasterVolume = bgmVolume;
		AudioManager.Instance.seMasterVolume = seVolume;
	}

	/// <summary>
	/// With no friend candidate it advances at once. Otherwise the flag is set, and Update waits
	/// for the friend node to go away and for any confirm window to close.
	/// </summary>
	void AskForFriendRequest() {
		if (m_info.futureFriend == null) {
			Advance ();
			return;
		}

		m_advanceFlag = true;
		pageInfo.SetLabelWithExpression("仲間登録", "今回の戦の助っ人を仲間登録する事ができます。",false);
		friendNode = Instantiate (friendNodePrefab).GetComponent<FriendNode>();
		friendNode.transform.SetParent (this.transform);
		friendNode.transform.localScale = Vector3.one;
		friendNode.Init (m_info.futureFriend, 0, FriendView.Mode.FriendRequest, false);
		friendNode.MoveAndFit (0);
	}

	/// <summary>
	/// Starts each character's exp popup over expGainDurBase seconds, skipping max-level
	/// characters, and starts the gauge. It then creates the exp and zeni popups that Update counts
	/// down. Both go into texts for later removal.
	/// </summary>
	void DisplayExp() {

		for (int i = 0; i < resultChatacters.Count; i++) {
			ResultCharacter rc = resultChatacters [i];
			if(rc.m_general.is_max_lv == false)rc.DisplayPopupText(0, expGainDurBase, false);
		}

		expValForGauge = m_info.playerExp;
		// Rate per second that empties the popup in expGainDurBase seconds. For example, 1000 / 5
		// = 200.
		expGainDur = m_info.playerExp / expGainDurBase;

		//ゲージ表記
		var gauge = statusWindow.transform.GetChild(3).GetComponent<ExpGauge> ();
		gauge.UpdateGaugeWithDuration(m_info.playerExp,m_info.playerExpBefore,expGainDurBase);

		//プレイヤー経験値表記
		popupText_exp = Instantiate(popupTextPrefab_exp);
		popupText_exp_label = popupText_exp.transform.GetChild (0).GetComponent<UILabel>();
		popupText_exp_label.text = m_info.playerExp.ToString();
		GameManager.AdjustForUI(popupText_exp.transform, gauge.transform, new Vector3(0, -15), default(Vector3));
		texts.Add (popupText_exp);

		//現在銭の表記
		var zeniImage = GameObject.Find("Zeni").transform;
		popupText_zeni = Instantiate(popupTextPrefab_zeni);
		popupText_zeni_label = popupText_zeni.transform.GetChild (0).GetComponent<UILabel>();
		GameManager.AdjustForUI(popupText_zeni.transform, zeniImage.transform, new Vector3(0, -15), Vector3.one * 2);
		popupText_zeni_label.text = m_info.zeni_add.ToString();
		zeniValForPopup = m_info.zeni_add;
		texts.Add (popupText_zeni);
	}

	/// <summary>
	/// Sets the flag so that Update advances once this final window closes.
	/// </summary>
	void ChooseCommandForTreasure() {
		m_advanceFlag = true;

		window = Instantiate (windowPrefab).GetComponent<ConfirmWindow> ();
		string mes = "戦利品は鑑定を行うことで\n" + "中身の識別が可能です。";
		string finish = "リザルト終了";
		window.Init (0, 0, string.Empty, 
		                    ConfirmWindow.Type.AskForACtionOfTreasure,
		                    finish, 0, true, string.Empty, null, null, null);

		UILabel l = window.transform.GetChild(15).GetComponent<UILabel> ();
		
		l.enabled = true;
		l.text = mes;
		l.fontSize = 32;
	}

	/// <summary>
	/// Ignored until skipEnableTime has passed. Each phase gets its own shortcut. DisplayCharacters
	/// advances straight away; DisplayExp puts zeni at its total and shows both counters as 0,
	/// while the skipped flag makes the Update case show Next.
	/// </summary>
	public void Skip() {
		if (skipEnableTime == 0 || Time.time < skipEnableTime)
		{
			NotEditor.Debug.Log("■■■ まだ押せないヨ！！(1)");
			return;
		}
		NotEditor.Debug.Log("Skip: " + curMethod);
		switch (curMethod) {
		case "DisplayCharacters":
			foreach(ResultCharacter g in resultChatacters)
			{
				g.SkipMove();
			}
			Advance();
			break;
		case "DisplayExp":
			foreach (ResultCharacter rc in resultChatacters) {
				rc.SkipExpExpresssion();
			}
			GameManager.m_player.data.zeni = m_info.zeni_total;
			popupText_zeni_label.text = 0.ToString();

			ExpGauge gauge = GameObject.Find("ExpGauge").GetComponent<ExpGauge>();
			gauge.SkipAndDisplayResult();
			popupText_exp_label.text = 0.ToString();
			skipped = true;
			break;
		case "ChooseMvp":
			foreach (ResultCharacter rc in resultChatacters) {
				rc.SkipExpExpresssion();
			}
			skipped = true;
			break;
		case "GetFirstClearReward":
			statusWindow.updateRalmerexLabel = true;
			break;
		case "AnnounceRankUp":
			break;
		case "DisplayTreasureBoxes":
			pageInfo.SetLabelWithExpression("獲得報酬", string.Empty,false);
			break;
		case "OpenBoxes":
			this.StopAllCoroutines();
			SkipOpen();
			break;
		case "ChooseTreasures":
			break;
		case "RemoveTreasures":
			break;
		case "AskForFriendRequest":
			break;
		case "ChooseCommandForTreasure":
			break;
		default:
			break;
		}

		advanceTimer = 0;
		inProcess = false;
	}

	/// <summary>
	/// Clears the flag and moves to the next phase. Past the end it starts the characters' exit and
	/// leaves functionIsExecuted as it is, because Update's transition check takes over from there.
	/// </summary>
	public void Advance() {
		m_advanceFlag = false;
		NotEditor.Debug.Log("AdvanceFrom : " + currentPhase + " : " + curMethod);

		currentPhase++;

		if (currentPhase >= functions.Count) {
			ShowResultEnd();
			return;
		}
		functionIsExecuted = false;
	}

	/// <summary>
	/// Walks every character another characterMoveOffset to the right. Update waits for all of them
	/// to be destroyed before CleanUp.
	/// </summary>
	void ShowResultEnd() {
		foreach (ResultCharacter g in resultChatacters) {
			g.MoveToTarget(g.transform.localPosition.x + characterMoveOffset, 3, 0, true);
		}
	}

	/// <summary>
	/// Restores the tab background, BGM and page state, then navigates back. Destroy runs at the
	/// end of the frame, so the lines after it still run.
	/// </summary>
	void CleanUp() {

		tabBG.SetActive(true);
		pageInfo.inResult = false;
		foreach (GameObject g in texts) {
			Destroy (g);
		}

		if (effect_confetti != null) {
			Destroy (effect_confetti.gameObject);
		}

		var gauge = statusWindow.transform.GetChild(3).GetComponent<ExpGauge>();
		gauge.RemoveRankUpImage();

		AudioManager.Instance.playBGM (FileName.bgm["default"], 1.0f, 0.0f);
		darkScreenObject.enabled = false;

		BackToQuestMenu ();

		GameObject.Find ("BGImageResult").GetComponent<SpriteRenderer> ().enabled = false;

		Destroy (this.gameObject);

		statusWindow.updateRalmerexLabel = true;
		GameManager.resulting = false;
	}

	//結果から別ゲームモードへ移動
	public void MoveToAuthentication(){

		tabBG.SetActive(true);
		pageInfo.inResult = false;
		foreach(ResultCharacter rc in resultChatacters){
			Destroy (rc.gameObject);
		}
		foreach (GameObject g in texts) {
			Destroy (g);
		}
		
		if (effect_confetti != null) {
			Destroy (effect_confetti.gameObject);
		}
		
		var gauge = statusWindow.transform.GetChild(3).GetComponent<ExpGauge>();
		gauge.RemoveRankUpImage();
		
		AudioManager.Instance.playBGM (FileName.bgm["default"], 1.0f, 0.0f);
		tabBG.SetActive(true);
		tabBG.transform.FindChild ("TabView").GetComponent<TabView> ().ExecuteNodeAction ("Authentication", true, true);

		GameObject.Find ("BGImageResult").GetComponent<SpriteRenderer> ().enabled = false;
		
		Destroy (this.gameObject);
		
		statusWindow.updateRalmerexLabel = true;
		GameManager.resulting = false;
		GameManager.mStoryMode = false;
	}

	/// <summary>
	/// Toggles a cell index during ChooseTreasures only. New picks are refused once
	/// maxTreasureSelection is reached. For example, with a max of 2 and picks [0, 3], tapping 5 is
	/// ignored and tapping 3 removes it.
	/// </summary>
	public void GetIndexAndSelect(int index){
		NotEditor.Debug.LogFormat("GetIndexAndSelect: {0}/{1}, {2}", index, treasureItems.Count, curMethod);
		if (curMethod != "ChooseTreasures") {
			return;
		}

		if (selection.Contains (index) == false) {
			if (selection.Count >= maxTreasureSelection) {
				return;
			}
			AudioManager.Instance.playSE (FileName.se["setRalmerex"], 1, 0);
			selection.Add (index);
			Transform effect;
			if (effect = treasureItems[index % treasureItems.Count].transform.FindChild ("CardImage(Clone)")) {
				effect.transform.DOPunchPosition (Vector3.up * 10, 0.25f);
			}
		} else {
			selection.Remove (index);
		}
	}

	/// <summary>
	/// Shares Skip's time guard and does nothing while a window is open. A Skip state skips the
	/// phase. In ChooseTreasures it opens the confirmation window; otherwise it advances.
	/// </summary>
	public void PressCommandButton() {
		NotEditor.Debug.Log("PressCommandButton: " + window);

		if (skipEnableTime == 0 || Time.time < skipEnableTime)
		{
			NotEditor.Debug.Log("■■■ まだ押せないヨ！！(2)");
			return;
		}

		if (window != null) {
			return;
		}
		AudioManager.Instance.playSE (FileName.se["accept"], 1, 0);

		if (currentButtonStatus == ButtonStatus.Skip) {
			Skip();
		} else {
			if (curMethod == "ChooseTreasures") {
				if (window != null) {
					return;
				}
				window = Instantiate (windowPrefab).GetComponent<ConfirmWindow> ();
				window.transform.SetParent (GameObject.Find ("AnnounceLayer").transform);
				window.transform.localPosition = Vector3.zero;
				window.transform.localScale = Vector3.one;
				string mes = "[000000]選択した[ff0000]" + selection.Count + "個[-]の戦利品を持ち帰ります。\n\n" +
					"よろしいですか？";
				window.Init (0, 0, string.Empty, 
			                    ConfirmWindow.Type.ConfirmTreasure,
			                    "持ち帰る戦利品を確認", 0, true, string.Empty, null, null, null);
				UILabel l = window.transform.GetChild(15).GetComponent<UILabel> ();
				l.text = mes;
				l.enabled = true;
				l.color = Color.white;
				l.fontSize = 32;
			} else {
				Advance ();
			}
		}
	}

	/// <summary>
	/// Empties the selection. On the next frame Update switches the button to Disable_Confirm.
	/// </summary>
	public void PressClearButton() {
		NotEditor.Debug.Log("PressClearButton: " + window);

		AudioManager.Instance.playSE (FileName.se["cancel"], 1, 0);
		selection.Clear();
	}
	
	/// <summary>
	/// Does nothing while another window is open. It opens the confirmation window for taking every
	/// treasure.
	/// </summary>
	public void PressUseharunaPieceButton() {
		NotEditor.Debug.Log("PressUseharunaPieceButton: " + window);

		if (window != null) {
			return;
		}

		AudioManager.Instance.playSE (FileName.se["accept"], 1, 0);
		
		window = Instantiate (windowPrefab).GetComponent<ConfirmWindow> ();
		GameManager.AdjustForUI (window.transform, GameObject.Find("AnnounceLayer").transform, default(Vector3), default(Vector3));
		window.Init (1, 0, string.Empty, 
		             ConfirmWindow.Type.GetAllTreasure,
		             "「榛名のかけら」を使用", 0, true, string.Empty, null, null, null);
		UILabel l = window.transform.GetChild(15).GetComponent<UILabel> ();
		l.text = "「榛名のかけら」を使用して、\n全ての戦利品を持ち帰ります。 \n\nよろしいですか？";
		l.enabled = true;
		l.color = Color.red;
		l.fontSize = 32;
	}

	/// <summary>
	/// isChosenTreasure blocks a second run. Every item id in the player's treasure box is sent. On
	/// error 904, items stays null and the guard is reset so the player can try again.
	/// </summary>
	public IEnumerator ConfirmGetAllTreasure() {
		//二回押させない
		if (isChosenTreasure)
			yield break;
		
		isChosenTreasure = true;

		//まとめて持ち帰る処理

		CorrespondenceManager cm = GameObject.Find("Main Camera").GetComponent<CorrespondenceManager>();
		CorrespondenceManager.GetAllTreasure param = new CorrespondenceManager.GetAllTreasure ();
		param.id = GameManager.m_player.data.id;
		foreach (Item item in GameManager.m_player.treasure_box) {
			param.item_ids.Add (item.item_data.item_id);
		}
		CorrespondenceManager.StItem[] items = null;
		yield return StartCoroutine (cm.GetAllTreasureFunc (param, (CorrespondenceManager.GetAllTreasure_rv obj) => {
			if (obj.err_no == 904) {
				NotEditor.Debug.LogWarning ("榛名のかけら不足");
			} else {
				items = obj.items;
			}
		}));

		if (items == null) {
			isChosenTreasure = false;
			yield break;
		}

		// On success the local piece count drops by one and the selection is cleared, so
		// RemoveTreasures treats it as taking all. The items are added marked as unknown.
		GameManager.m_player.ralmerexPiece--;
		selection.Clear ();
		foreach (CorrespondenceManager.StItem stItem in items) {
			Item item = new Item (stItem);
			item.unknown = true;
			GameManager.m_player.item_box.Add (item);
		}

		Advance ();
	}

	/// <summary>
	/// Guarded the same way as ConfirmGetAllTreasure. The selection indexes are used directly as
	/// indexes into the player's treasure box, with item_num set to 1. It advances even when the
	/// request returned no items.
	/// </summary>
	public IEnumerator ConfirmTreasure() {
		//二回押させない
		if (isChosenTreasure)
			yield break;
		
		isChosenTreasure = true;

		//個別に貰う宝を処理

		CorrespondenceManager cm = GameObject.Find("Main Camera").GetComponent<CorrespondenceManager>();
		CorrespondenceManager.StItemData param = new CorrespondenceManager.StItemData ();
		param.id = GameManager.m_player.data.id;
		foreach (int index in selection) {
			CorrespondenceManager.StItem si = GameManager.m_player.treasure_box [index].item_data;
			si.item_num = 1;
			param.item_data.Add (si);
		}
		CorrespondenceManager.StItem[] items = null;
		yield return StartCoroutine (cm.AddItem (param, (CorrespondenceManager.StItemData_rv obj) => {
			items = obj.item_data;
		}));

		if (items == null) {
			NotEditor.Debug.LogWarning ("アイテムの追加に失敗");
		} else {
			Item i = null;
			for (int r = 0; r < items.Length; r++) {
				i = new Item(items[r]);
				GameManager.m_player.item_box.Add (i);
			}
		}
		Advance ();
	}

	/// <summary>
	/// If there are any cells, it shows how many treasures were kept, or the take-all message when
	/// the selection is empty. It then sets the flag.
	/// </summary>
	public void CompleteDestroyViewContainer() {
		//残ったものを持ち帰り
		if (treasureItems.Count > 0) {
			bool takeAll = (selection.Count == 0);
			window = Instantiate (windowPrefab).GetComponent<ConfirmWindow> ();
			GameManager.AdjustForUI (window.transform, GameObject.Find("AnnounceLayer").transform, default(Vector3), default(Vector3));
			string mes = takeAll ? "[000000]全ての戦利品を持ち帰りました。" : "[000000]戦利品を[ff0000]"+selection.Count+"個[-]持ち帰りました。";
			window.Init (string.Empty, "戦利品獲得", true, 0, "");
			UILabel l = window.transform.GetChild(15).GetComponent<UILabel> ();
			l.enabled = true;
			l.color = Color.white;
			l.text = mes;
			l.fontSize = 32;
		}
		m_advanceFlag = true;
		AudioManager.Instance.playSE (FileName.se["showQuestReward"], 1, 0);
	}

	/// <summary>
	/// Opens the story select tab in story mode and the quest tab otherwise. In both cases it asks
	/// the quest menu to focus the quest that was just played.
	/// </summary>
	void BackToQuestMenu() {
		NotEditor.Debug.LogWarning ("BackToQuestMenu: " + m_info.own_quest);
		tabBG.SetActive(true);
		if (GameManager.mStoryMode) {
			tabBG.transform.FindChild ("TabView").GetComponent<TabView> ().ExecuteNodeAction ("StorySelect", true, true);
		} else {
			tabBG.transform.FindChild ("TabView").GetComponent<TabView> ().ExecuteNodeAction ("Quest", true, true);
		}
		GameObject.Find ("QuestMenu").GetComponent<QuestMenu>().ReservedFocusQuest(m_info.own_quest.id);
	}
}

/*
 * A modal yes/no window, one per screen, whose look and button behaviour are chosen by a Type
 * value. Callers instantiate the prefab first, because Awake finds the child widgets by index, and
 * then call one of the Init overloads; every overload ends in the full Init(cost, num, text, ...),
 * which reparents the window, sets its title and text, adds a dark background and restyles the
 * buttons for that type. Accept, Cancel and OnOtherButton first run any stored callbacks, and
 * otherwise act by type through GameManager or other scene objects before closing. The static
 * current field holds the window on screen: a newer window destroys the older one, and
 * MoveAndDestroy clears the field.
 */
using Pritevo;
using Pritevo.MasterDataManager;
using Pritevo.Audio;
using Pritevo.Configurate;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using System.Text.RegularExpressions;
using Pritevo.Utility;
using System.Text;
using System;
using UnityEngine;
/// <summary>
/// 汎用的な基板付き確認ウィンドウ
/// </summary>
public class ConfirmWindow : TweeningObject {

    public static ConfirmWindow current;        // カレント表示ConfirmWindowインスタンス
    /// <summary>
    /// Set only by the full Init; Update, Accept and Cancel all branch on it.
    /// </summary>
    private ConfirmWindow.Type type;
    private UISprite mySprite;      // 背景
    public UILabel myText { get; set; }         // ウィンドウ内テキスト
    private UISprite bg { get; set; }            // 基盤
    private UISprite titleBack { get; set; }     // 基盤上部のバー
    private UILabel titleLabel { get; set; }     // 基盤上部のバーに表示するラベル
    private UISprite acceptButton { get; set; }  // 「はい」ボタン
    private UISprite cancelButton { get; set; }  // 「いいえ」ボタン
    /// <summary>
    /// Count passed to Init; Accept forwards it for Sale, UseSupply, MastershipScroll,
    /// SendFriendRequest and NewCountry.
    /// </summary>
    private int num;
    /// <summary>
    /// Cost passed to Init; used by the charge and expand actions, compared with the player's
    /// balance for Gacha, and carried from Defection into Defection_re.
    /// </summary>
    private int price;
    /// <summary>
    /// Passed as the product id for PurchaseProduct and read as the deck index for
    /// ConfirmEquipmentChange.
    /// </summary>
    private int m_id;
    private string m_param = string.Empty;

    /// <summary>
    /// The full Init sets all three of these to its optional arguments, which default to null, so
    /// SetAcceptCallback, SetCancelCallback and SetOtherCallback must be called after Init or their
    /// values are lost.
    /// </summary>
    private System.Action m_callback;
    private System.Action m_other_callback;
    private System.Action m_cancel_callback;

    [SerializeField]
    private GameObject confirmWindowPrefab_r;
    [SerializeField]
    private GameObject confirmWindowPrefab;
    /// <summary>
    /// Holds a follow-up window that Accept opens, such as an error, a re-entry prompt or the
    /// second Defection step.
    /// </summary>
    private ConfirmWindow confirmWindow;    
    [SerializeField]
    private GameObject darkScreenPrefab;
    private DarkScreen darkScreen;
    [SerializeField]
    private PlayerName playerNameFieldPrefab;
    private PlayerName playerNameField;

    public GameObject InputField
    {
    	get { return inputField; }
    }
    [SerializeField]
    private GameObject inputFieldPrefab;
    /// <summary>
    /// Created by Init only for the name, Kishuhen-code and serial-code types; it stays null for
    /// every other type.
    /// </summary>
    private GameObject inputField;
    private UIInput uiinput;

    private GameManager gameManager
    {
        get;
        set;
    }

    [SerializeField]
    GameObject webViewSamplePrefab;
    WebViewSample webViewSample;

    UISprite otherButton;
    CardImage onedariItem1;
    CardImage onedariItem2;
    CardImage onedariItem3;

    public UIPanel itemPanel { get; set; }

    // 入力済みNameが使用可能ならtrueにします。
    bool nameInputDone = false;
#region Internal API Calling Callback

    public delegate void CbFunc();
    public delegate IEnumerator CbFuncCo();

    /// <summary>
    /// Checked before m_callback and the type switch: Accept and Cancel run these first and return
    /// early when they are set.
    /// </summary>
    public CbFunc m_cbAccept = null;
    public CbFunc m_cbCancel = null;
    public CbFuncCo m_cbAcceptCo = null;
    public CbFuncCo m_cbCancelCo = null;
#endregion

    // Confirm With Mission
    Pritevo.MasterDataManager.MdMission m_mission = null;
    /// <summary>
    /// Set only through Init(string, Type, ...), which also hides the cancel button. The
    /// ConfirmMission and ConfirmItem styling read these.
    /// </summary>
    Pritevo.MasterDataManager.MdQuest m_quest = null;
    Item m_item = null;

    /// <summary>
    /// Unity calls this when the window is instantiated, before any Init call.
    /// </summary>
    protected override void Awake()
    {
        // 複数のダイアログインスタンスは不味い。
        // 開いたらCurrentにします。
        if (current != null && current != this)
        {
            Pritevo.Utility.NotEditor.Debug.LogWarning("ダイアログが2重になるので古い方を削除します。: " + current);
            GameObject.Destroy(current.gameObject);
        }
        current = this;


        // Child order is a prefab rule: 0 background, 1 title bar, 2 text, 3 accept, 4 cancel, 5
        // item panel. Reordering the prefab breaks these lookups.
        bg = transform.GetChild(0).GetComponent<UISprite>();
        titleBack = transform.GetChild(1).GetComponent<UISprite>();
        titleLabel = titleBack.transform.GetChild(0).GetComponent<UILabel>();
        myText = transform.GetChild(2).GetComponent<UILabel>();
        acceptButton = transform.GetChild(3).GetComponent<UISprite>();
        cancelButton = transform.GetChild(4).GetComponent<UISprite>();


        itemPanel = transform.GetChild(5).GetComponent<UIPanel>();

        // OtherButton and the Onedari items are optional. ConfirmOnedari and OnedariFailure need
        // OtherButton, and the Onedari and ConfirmItem types need the item images, so those types
        // need a prefab that has these children.
        if (transform.FindChild("OtherButton"))
        {
            otherButton = transform.FindChild("OtherButton").GetComponent<UISprite>();
        }
        if (transform.FindChild("Onedari/Item1") ) {
            onedariItem1 = transform.FindChild("Onedari/Item1").GetComponent<CardImage>();
            onedariItem2 = transform.FindChild("Onedari/Item2").GetComponent<CardImage>();
            onedariItem3 = transform.FindChild("Onedari/Item3").GetComponent<CardImage>();
        }

        // gameManager is looked up only in scenes whose name contains "Outgame". Every Accept case
        // and Init branch that calls gameManager depends on that.
        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name.Contains("Outgame"))
        {
            gameManager = GameObject.Find ("Main Camera").GetComponent<GameManager>();
        }
    }

    /// <summary>
    /// The full Init resets this field, so this call must come after Init.
    /// </summary>
    public void SetAcceptCallback(System.Action callback)
    {
        m_callback = callback;
    }

    public void SetCancelCallback(System.Action callback)
    {
        m_cancel_callback = callback;
    }

    public void SetOtherCallback(System.Action callback)
    {
        m_other_callback = callback;
    }

    /// <summary>
    /// 指定したタイプのメッセージボックスをセットします
    /// </summary>
    /// <param name="text">テキスト</param>
    /// <param name="textOnTitle">タイトルに使うテキスト</param>
    public void Init(string text, string textOnTitle = "NONE", bool withDarkScreen = true, int id = 0, string param = "")
    {
        // Resolves to Init(string, Type, ...), so this variant also hides the cancel button and
        // centres the accept button.
        Init( text, ConfirmWindow.Type.OK,textOnTitle,  withDarkScreen, id, param);
    }

    /// <summary>
    /// Goes straight to the full Init rather than through Init(string, Type), so the cancel button
    /// keeps its prefab state; m_cbAccept and m_cbCancel are stored first and survive that call.
    /// </summary>
    public void InitYesNo(string text, CbFunc cbAccept, CbFunc cbCancel, string textOnTitle = "NONE", bool withDarkScreen = true, int id = 0, string param = "", ConfirmWindow.Type type = ConfirmWindow.Type.OK)
    {
        m_cbAccept = cbAccept;
        m_cbCancel = cbCancel;
        Init(0, 0, text, newType: type, textOnTitle: textOnTitle, id: id, withDarkScreen: withDarkScreen, param: param);
    }

    /// <summary>
    /// Accept runs cbAcceptCo as a nested coroutine and closes the window when it ends. Cancel
    /// checks only m_cbCancel and m_cancel_callback, so cbCancelCo is not invoked here.
    /// </summary>
    public void InitYesNoWithCoroutine(string text, CbFuncCo cbAcceptCo, CbFuncCo cbCancelCo, string textOnTitle = "NONE",bool withDarkScreen = true, int id = 0, string param = "", ConfirmWindow.Type type = ConfirmWindow.Type.OK)
    {
        m_cbAcceptCo = cbAcceptCo;
        m_cbCancelCo = cbCancelCo;
        Init(0, 0, text, newType: type, textOnTitle: textOnTitle,  id: id, withDarkScreen: withDarkScreen, param: param);
    }

    public void InitOK(string text, CbFunc cbAccept, string textOnTitle = "NONE")
    {
        m_cbAccept = cbAccept;
        Init(text, ConfirmWindow.Type.OK, textOnTitle);
    }

    /// <summary>
    /// Single-button form: hides cancel and moves accept to x = 0 at its current height, then
    /// stores the mission, quest and item that some types display.
    /// </summary>
    public void Init(string text, ConfirmWindow.Type newType, string textOnTitle = "NONE", bool withDarkScreen = true, int id = 0, string param = "", MdMission mission = null, MdQuest quest = null, Item item = null ) {
        cancelButton.gameObject.SetActive(false);
		acceptButton.transform.localPosition = new Vector2(0f, acceptButton.transform.localPosition.y);
        m_mission = mission;
        m_quest = quest;
        m_item = item;

        Init(0, 0, text, newType: newType, textOnTitle: textOnTitle, id: id, withDarkScreen: withDarkScreen, param: param);
    }

    /// <summary>
    /// 数量と値段が必要な購入・販売ダイアログ
    /// </summary>
    /// <param name="cost">値段</param>
    /// <param name="num">個数</param>
    /// <param name="text">表示するテキスト</param>
    public void Init(int cost, int num, string text, int id, ConfirmWindow.Type newType = Type.OK, bool withDarkScreen = true, string param = "")
    {
        // Always passes "NONE" as the title, so the full Init hides the title bar.
        Init( cost,  num, text, newType, "NONE", id, withDarkScreen, param);
    }

    /// <summary>
    /// Every Init overload ends here. It reparents the window, fills in text and title, adds the
    /// dark background, builds any input field, restyles by type, and finally calls MoveAndFit.
    /// </summary>
    public void Init(int cost, int num, string text, ConfirmWindow.Type newType = Type.OK, string textOnTitle = "NONE", int id = 0, bool withDarkScreen = true, string param = "", System.Action callback = null, System.Action other_callback = null, System.Action cancel_callback = null) {

        m_id = id;
        m_param = param;

        m_callback = callback;
        m_other_callback = other_callback;
        m_cancel_callback = cancel_callback;

        // Needs an object named AnnounceLayer in the scene. The window becomes its child, and this
        // also becomes the parent layer the dark screen is searched for below.
        Transform AnnounceLayer = GameObject.Find("AnnounceLayer").transform;
        this.transform.SetParent(AnnounceLayer);

        // "NONE" is the marker for no title; any other string, including an empty one, keeps the
        // bar and shows that text.
        if (textOnTitle == "NONE") {
            titleBack.gameObject.SetActive(false);
        }else{
            titleLabel.text = textOnTitle;
        }

        // 引数を保持
        price = cost;
        this.num = num;
        this.type = newType;
        myText.text = text;

        // スケールと座標を調整
        this.transform.localScale = Vector3.one;
        this.transform.localPosition = Vector3.zero;

        // ダークスクリーン(背景)
        if (withDarkScreen)
        {
            Transform parentLayer = this.transform.parent.transform;

            Transform AnReLayer = GameObject.Find("DarkScreenLayer").transform;

            Transform darkScreenTransform = null;
            //全画面用のダークスクリーンがまだ出ていない場合、生成する。
            if (darkScreenTransform = parentLayer.FindChild("DarkScreen(Clone)"))
            {
                darkScreen = darkScreenTransform.GetComponent<DarkScreen>();
                darkScreen.Cancel();
            }
            else if (darkScreenTransform = AnReLayer.FindChild("DarkScreen(Clone)"))
            {
                darkScreen = darkScreenTransform.GetComponent<DarkScreen>();
                darkScreen.Cancel();
            }
            else
            {
                darkScreen = GameObject.Instantiate(darkScreenPrefab).GetComponent<DarkScreen>();
            }

            // The dark screen is sized at ten times unit scale under the parent layer, drawn at
            // depth -1 behind the window at half alpha, and tied to this window's GameObject.
            Vector3 v = Vector3.one *10;
            GameManager.AdjustForUI(darkScreen.transform, parentLayer, Vector3.zero, v);
            darkScreen.GetComponent<UIWidget>().depth = -1;
            darkScreen.m_alpha = 0.5f;
            darkScreen.SetContentWith(this.gameObject);
        }


        // 種類ごとに変更する箇所
        if (newType == Type.InputPlayerName || newType == Type.InputPlayerNameInTutorial || newType == Type.InputKishuhenCode) {
            inputField = GameObject.Instantiate(inputFieldPrefab) as GameObject;
			if (newType == Type.InputKishuhenCode) {
				UILabel label = inputField.GetComponentInChildren<UILabel>();
				// Only the Kishuhen-code type swaps the field's label to a font loaded from
				// Resources.
				Font fontGreco = Resources.Load ("Font/FOT-GrecoStd-B") as Font;
				label.trueTypeFont = fontGreco;
			}
            // Attaches the field under this window, ten units down from its centre.
            GameManager.AdjustForUI(inputField.transform, this.transform, Vector3.down * 10);
            
			inputField.GetComponent<UIInput>().validation = UIInput.Validation.None;
			inputField.GetComponent<UIInput>().characterLimit = 15;
			inputField.GetComponent<UIInput>().value = null;
			inputField.GetComponent<UIInput>().keyboardType = UIInput.KeyboardType.NamePhonePad;
			uiinput = inputField.GetComponent<UIInput>();
            // When the user submits, the accept button switches to the name-confirmed sprite.
            // Update does the same as soon as any text is present, so either path unlocks Accept.
            EventDelegate.Add( inputField.GetComponent<UIInput>().onSubmit, delegate() {
				nameInputDone = true;
                acceptButton.GetComponent<UIButton>().normalSprite = "020_20tuto_btn_nameok";
                acceptButton.GetComponent<UIButton>().hoverSprite = "020_20tuto_btn_nameok";
                acceptButton.GetComponent<UIButton>().pressedSprite = "020_20tuto_btn_nameok";
            });
        } else if (newType == Type.InputSerialCode) {
            Pritevo.Utility.NotEditor.Debug.Log("シリアルコード入力");
            inputField = GameObject.Instantiate(inputFieldPrefab) as GameObject;
            GameManager.AdjustForUI(inputField.transform, this.transform, Vector3.down * 10);
            // Serial codes get a limit of 8 characters, an email-style keyboard, an empty starting
            // value and no validator.
            UIInput input = inputField.GetComponent<UIInput>();
            input.validation = UIInput.Validation.None;
            input.keyboardType = UIInput.KeyboardType.EmailAddress;
            input.characterLimit = 8;
            input.value = string.Empty;
            input.onValidate = null;
        }

        // 種類ごとに変更する箇所
        if ( newType == ConfirmWindow.Type.Charge || newType == ConfirmWindow.Type.ChargeWarTicket || newType == ConfirmWindow.Type.ChargeSearchTicket) {
            acceptButton.spriteName = "020_45sousaku_btn_kaifuku";
            cancelButton.spriteName = "020_45sousaku_btn_shinai";
        } else if (newType == ConfirmWindow.Type.Search) {
            acceptButton.spriteName = "020_45sousaku_btn_start";
            cancelButton.spriteName = "020_45sousaku_btn_shinai";
        } else if (newType == ConfirmWindow.Type.ExtendSearchSlot || newType == ConfirmWindow.Type.ExpandItemCapacity || newType == ConfirmWindow.Type.ExpandUnitCapacity) {
            acceptButton.spriteName = "020_45sousaku_btn_kakudai";
            cancelButton.spriteName = "020_45sousaku_btn_shinai";
            // The expand types, StopQuest and UseItem use 30-point text in place of the prefab
            // size.
            myText.fontSize = 30;
        } else if (newType == ConfirmWindow.Type.Confirm) {
            acceptButton.spriteName = "020_43hikyou_btn_yes";
        } else if (newType == ConfirmWindow.Type.ConfirmTokusei) {
            acceptButton.spriteName = "020_43hikyou_btn_yes";
			myText.color = Color.white;
        } else if (newType == ConfirmWindow.Type.TokuseiOK) {
            acceptButton.spriteName = "020_31hanyou_btn_ok";
			myText.color = Color.white;
        } else if (newType == ConfirmWindow.Type.StopQuest) {
            acceptButton.spriteName = "020_43hikyou_btn_yes";
            myText.fontSize = 30;
		} else if (newType == ConfirmWindow.Type.AskForACtionOfTreasure){
			acceptButton.spriteName = "020_110result_btn_syutujin";
			cancelButton.spriteName = "020_110result_btn_kantei";
		} else if(newType == ConfirmWindow.Type.MailSend) {
			acceptButton.spriteName = "020_121toiawase_btn_ok";
			cancelButton.spriteName = "020_121toiawase_btn_cancel";
		} else if(newType == ConfirmWindow.Type.InputPlayerName || newType == ConfirmWindow.Type.InputPlayerNameInTutorial) {
			acceptButton.spriteName = "020_20tuto_btn_namein";
			cancelButton.spriteName = "020_20tuto_btn_cancel";
		} else if(newType == Type.InputKishuhenCode) {
            acceptButton.spriteName = "020_43hikyou_btn_yes";
        } else if (newType == ConfirmWindow.Type.UseItem)
        {
            myText.fontSize = 30;
            myText.spacingX = -2;
        } else if (newType == Type.Result) {
			// Result and ConfirmCredit switch myText to a separate label, so the text is assigned
			// again on the new label.
			GrecoLabelEnabled ();
            myText.text = text;
            acceptButton.spriteName = "020_31hanyou_btn_ok";
        } else if (newType == Type.ConfirmCredit) {
			GrecoLabelEnabled ();
            myText.text = text;
			acceptButton.spriteName = "020_43hikyou_btn_yes";
        } else if (newType == Type.ConfirmItem) {
            acceptButton.spriteName = "020_43hikyou_btn_yes";
			// Left-aligned text moved 100 units to the right leaves room for an item image on the
			// left. The image is shown only when an item was passed in.
			SetTextLayout (new Vector3(100, 15, 0), NGUIText.Alignment.Left);
			if (m_item != null) {
				onedariItem3.cardName = m_item.imageName;
				onedariItem3.gameObject.SetActive (true);
			}
		} else if (newType == Type.Defection_re) {
			myText.color = Color.white;
		} else if (newType == Type.ConfirmMission) {
			// ConfirmMission hides the plain text and fills the Mission child instead. With no
			// quest it logs an error and returns here, before the sprite change and MoveAndFit.
			myText.enabled = false;

			Transform missionContainer = transform.FindChild ("Mission");
            missionContainer.gameObject.SetActive (true);
            if (m_quest == null) {
                Pritevo.Utility.NotEditor.Debug.LogError ("クエストが見つかりません。: m_quest");
                return;
            }
            DetailWindow.SetMission (missionContainer, m_mission, true, m_quest.id, 0, true);
			acceptButton.spriteName = "020_43hikyou_btn_yes";
		} else if (newType == Type.UseTokusei) {
			acceptButton.spriteName = "020_31hanyou_btn_yes";
			cancelButton.spriteName = "020_31hanyou_btn_no";
			myText.color = Color.white;
		} else if (newType == Type.ConfirmOnedari) {
            acceptButton.spriteName = "020_290onedari_give_btn";
            cancelButton.spriteName = "020_290onedari_notgive_btn";
            // Three-button layout: accept, cancel and other sit at x = -105, 0 and 105, all at y =
            // -50. The item images are filled only when CharaImageOutgame.m_onedari is set.
            otherButton.spriteName = "020_290onedari_kaiketu_btn";
            otherButton.gameObject.SetActive (true);
            acceptButton.transform.localPosition = new Vector3 (-105, -50, 0);
            cancelButton.transform.localPosition = new Vector3 (0, -50, 0);
            otherButton.transform.localPosition = new Vector3 (105, -50, 0);
            SetTextLayout(new Vector3(100, 15, 0), NGUIText.Alignment.Left);
			if (CharaImageOutgame.m_onedari != null) {
				Item item1 = CharaImageOutgame.m_onedari.use_item;
				Item item2 = CharaImageOutgame.m_onedari.reward_item;
				onedariItem1.cardName = item1.imageName;
				onedariItem1.gameObject.SetActive (true);
				onedariItem2.cardName = item2.imageName;
				onedariItem2.gameObject.SetActive (true);
			}
        } else if (newType == Type.ConfirmRalmerex) {
            acceptButton.spriteName = "020_290onedari_kaiketu2_btn";
            cancelButton.spriteName = "020_20tuto_btn_cancel";
            SetTextLayout (new Vector3(0, 15, 0), NGUIText.Alignment.Center);
		} else if (newType == Type.OnedariSuccess) {
            acceptButton.spriteName = "020_43hikyou_btn_yes";
            SetTextLayout(new Vector3(100, 15, 0), NGUIText.Alignment.Left);
			if (CharaImageOutgame.m_onedari != null) {
				Item item2 = CharaImageOutgame.m_onedari.reward_item;
				onedariItem3.cardName = item2.imageName;
				onedariItem3.gameObject.SetActive (true);
			}
        } else if (newType == Type.OnedariHint) {
            acceptButton.spriteName = "020_43hikyou_btn_yes";
            SetTextLayout(new Vector3(0, 15, 0), NGUIText.Alignment.Left);
		} else if (newType == Type.OnedariFailure) {
            acceptButton.spriteName = "020_43hikyou_btn_yes";
            cancelButton.spriteName = "020_290onedari_hint_btn";
            otherButton.spriteName = "020_290onedari_kaiketu_btn";
            otherButton.gameObject.SetActive (true);
            acceptButton.transform.localPosition = new Vector3 (-105, -50, 0);
            cancelButton.transform.localPosition = new Vector3 (0, -50, 0);
            otherButton.transform.localPosition = new Vector3 (105, -50, 0);
            SetTextLayout(new Vector3(100, 15, 0), NGUIText.Alignment.Left);
			if (CharaImageOutgame.m_onedari != null) {
				Item item1 = CharaImageOutgame.m_onedari.use_item;
				onedariItem3.cardName = item1.imageName;
				onedariItem3.gameObject.SetActive (true);
			}
        } else if (newType == Type.ChallengeOK) {
            // The sprite depends on whether cancel is visible: a yes/no window gets the yes
            // sprite, while one opened through Init(string, Type) has cancel hidden and gets the
            // OK sprite.
            acceptButton.spriteName = cancelButton.gameObject.activeInHierarchy ? "020_31hanyou_btn_yes" : "020_31hanyou_btn_ok";
            myText.color = Color.white;
            myText.transform.localPosition = Vector3.up * 24.4f;
        } else if (newType == ConfirmWindow.Type.ReceiveLoginBonus)
        {
            // Uses gameManager, so this type needs the Outgame scene. Only login-bonus type 1
            // replaces the background and hides the title.
            if (gameManager.TypeLoginBonus() == 1)
            {
                bg.spriteName = "020_32loginbonus_window_bg_00";
                titleBack.enabled = false;
                titleLabel.enabled = false;
            }

        } else if (newType == Type.LoginInfo || newType == Type.LoginInfoEnd ) {
            bg.spriteName = "020_31hanyou_window_bg_2";
        } else {
            // Default for types without their own branch, using the same yes/OK rule as
            // ChallengeOK.
            acceptButton.spriteName = cancelButton.gameObject.activeInHierarchy ? "020_31hanyou_btn_yes" : "020_31hanyou_btn_ok";
        }


        // オートサイズ
        this.MoveAndFit(0);

    }

    /// <summary>
    /// Accepts one added character if it is an ASCII letter or digit and returns '\0' for anything
    /// else; for example 'a' is kept and '-' gives '\0'.
    /// </summary>
    private char OnValidateAlphanumeric (string text, int charIndex, char addedChar)
    {
        Pritevo.Utility.NotEditor.Debug.LogFormat("OnValidateAlphanumeric: {0}, {1}, {2}, IsSurrogate={3}", text, charIndex, addedChar, char.IsSurrogate(addedChar));
        var r = new Regex(@"[0-9a-zA-Z]");
        return (r.IsMatch(addedChar.ToString())) ? addedChar : '\0';
    }

    /// <summary>
    /// Needs a child named TextEx10_greco. After this runs, myText refers to that label, so later
    /// code writes to it rather than to child 2.
    /// </summary>
    private void GrecoLabelEnabled() {
		Transform grecoLabelTransform = transform.FindChild ("TextEx10_greco");

		myText.enabled = false;
		myText = grecoLabelTransform.GetComponent<UILabel> ();

		myText.fontSize = 32;
		myText.spacingX = -2;
		myText.color = Color.white;
		myText.enabled = true;
	}

	/// <summary>
	/// Every text layout change also turns the text white.
	/// </summary>
	private void SetTextLayout(Vector3 pos, NGUIText.Alignment alignment = NGUIText.Alignment.Left) {
		myText.color = Color.white;
		myText.alignment = alignment;
		myText.transform.localPosition = pos;
    }

	/// <summary>
	/// Polls the name field each frame so that typing alone, without submitting, unlocks Accept;
	/// once nameInputDone is true the check stops.
	/// </summary>
	protected override void Update() {
		base.Update ();
		if (type == ConfirmWindow.Type.InputPlayerNameInTutorial || type == ConfirmWindow.Type.InputPlayerName) {
			if (!nameInputDone) {
				if (uiinput != null && uiinput.value.Length > 0) {
					nameInputDone = true;
					acceptButton.GetComponent<UIButton>().normalSprite = "020_20tuto_btn_nameok";
                    acceptButton.GetComponent<UIButton>().hoverSprite = "020_20tuto_btn_nameok";
                    acceptButton.GetComponent<UIButton>().pressedSprite = "020_20tuto_btn_nameok";
				}
			}
		}
	}

    /// <summary>
    /// Clears current only when it still points at this window, so closing an older window leaves a
    /// newer current in place.
    /// </summary>
    public override void MoveAndDestroy(float delay = 0)
    {
        if (current == this)
        {
            current = null;
        }
        base.MoveAndDestroy(delay);
    }

    /// <summary>
    /// 「はい」ボタンを押したら発動する関数
    /// </summary>
    public void Accept()
    {
        // Checks run in this order: m_cbAccept, then m_cbAcceptCo, then m_callback together with
        // the type switch. The two delegate paths close the window without a sound, while
        // m_callback does not stop the type action from running.
        Pritevo.Utility.NotEditor.Debug.LogFormat("Accept: {0}, {1}", type, m_callback);
        #region 何らかの処理をする前に呼び出し

        if (m_cbAccept != null)
        {
            m_cbAccept();
            MoveAndDestroy(0);
            return;
        }

        if (m_cbAcceptCo != null)
        {
            StartCoroutine(ExecuteFunctionAndDeleteWindow(m_cbAcceptCo));
            return;
        }

        #endregion

        if (m_callback != null) {
            m_callback();
        }

        // The sound is "accept" unless a case changes it; GoToScoreAttack uses "title" and
        // UseTokusei uses "tokuseiUp".
        string se_name = "accept";

        // Cases that hand a coroutine to ExecuteFunctionAndDeleteWindow set this to false, because
        // that helper closes the window when the coroutine ends. NeedUpdate also sets it to false
        // and leaves the window open.
        bool destroy = true;
        switch (type)
        {
            case Type.PurchaseProduct:
				gameManager.PurchaseProduct(m_id, m_param);
                break;

            case Type.Gacha:
            case Type.GoldGacha:
                // Gacha compares against ralmerexPiece and GoldGacha against zeni. For example,
                // with price 300 and 250 held, a follow-up window opens; with 300 or more, nothing
                // happens here and the window just closes.
                int haveMoney = type == Type.Gacha ? GameManager.m_player.ralmerexPiece : GameManager.m_player.data.zeni;
                if (haveMoney < price)
                {
                    confirmWindow = GameObject.Instantiate(confirmWindowPrefab_r).GetComponent<ConfirmWindow>();
                    confirmWindow.transform.GetChild(2).GetComponent<UILabel>().fontSize = 30;

                    // The Config flag decides where the follow-up window leads: LeadToOmikuji,
                    // whose Accept calls StartOmikuji, or LeadToPurchase, whose Accept opens the
                    // Shop tab.
                    if (Config.Instance.configObject.is_ios_omikuji)
                    {
                        string str = "ガチャを引くには \n「榛名のかけら」が必要です。\n\n" + "卑弥呼のお告げを聞きますか？";
                        confirmWindow.Init(0, 0, str, Type.LeadToOmikuji, "「榛名のかけら」が足りません");
                    }
                    else
                    {
                        string str = "ガチャを引くには \n「榛名のかけら」が必要です。\n\n" + "「榛名のかけら」購入画面へ進みます。";
                        confirmWindow.Init(0, 0, str, Type.LeadToPurchase, "「榛名のかけら」が足りません");
                    }
                }
                break;

            case Type.Charge:
                destroy = false;
                StartCoroutine(ExecuteFunctionAndDeleteWindow(gameManager.ChargeStamina(price)));
                break;

            case Type.Sale:
                // SaleGeneral receives count and price as a two-element array, in that order, and
                // the TableView is reloaded so the list shows the sale.
                int[] param = { num, price };
                gameManager.SaleGeneral(param);

                GameObject.Find("TableView").GetComponent<TableView>().Reload();
                break;

            case Type.ChargeWarTicket:
                destroy = false;
                StartCoroutine(ExecuteFunctionAndDeleteWindow(gameManager.ChargeWarTicket(price)));
                break;

            case Type.ChargeSearchTicket:
                destroy = false;
                StartCoroutine(ExecuteFunctionAndDeleteWindow(gameManager.ChargeSearchTicket(price)));
                break;

            case Type.ExtendSearchSlot:
                destroy = false;
                StartCoroutine(ExecuteFunctionAndDeleteWindow(gameManager.ExtendSearchSlot(price)));
                break;
            case ConfirmWindow.Type.General_LevelMax:
                GameObject.Find("SearchMenu").GetComponent<SearchMenu>().DisplayStartSearchWindow();
                break;
            case Type.UseSupply:
                destroy = false;
                StartCoroutine(ExecuteFunctionAndDeleteWindow(gameManager.UseSupply(num, finalAskForRareItem: false)));
                break;

            case Type.SendFriendRequest:
                destroy = false;
                StartCoroutine(ExecuteFunctionAndDeleteWindow(gameManager.SendFriendRequest(num)));
                break;

            case Type.Defection:
                confirmWindow = GameObject.Instantiate(confirmWindowPrefab_r).GetComponent<ConfirmWindow>();
                // First step of a two-step confirmation: the follow-up window carries the same
                // price, and only its Defection_re Accept calls gameManager.Defection.
                string str2 = "[FF0000]離反により所属国を変更すると\n「功績ポイント」が0に戻ります。\n\n" + "本当によろしいですか？";
                confirmWindow.Init(price, 0, str2, Type.Defection_re, "離反");
                break;

            case Type.Defection_re:
                destroy = false;
                StartCoroutine(ExecuteFunctionAndDeleteWindow(gameManager.Defection(price)));
                break;

            case Type.NewCountry:
                destroy = false;
                StartCoroutine(ExecuteFunctionAndDeleteWindow(gameManager.AssignNewCountry(num)));
                break;

            case Type.ExpandUnitCapacity:
                destroy = false;
                StartCoroutine(ExecuteFunctionAndDeleteWindow(gameManager.ExtendUnitSlot(price)));
                break;

            case Type.ExpandItemCapacity:
                destroy = false;
                StartCoroutine(ExecuteFunctionAndDeleteWindow(gameManager.ExtendItemSlot(price)));
                break;

            case ConfirmWindow.Type.LeadToPurchase:
                GameObject.Find("TabView").GetComponent<TabView>().ExecuteNodeAction("Shop", false, true);
                // Sets the current directory name to Purchase after the Shop tab is opened.
                GameManager.curDirectoryName = new StringBuilder("Purchase");
                break;

            case Type.MastershipScroll:
                destroy = false;
                StartCoroutine(ExecuteFunctionAndDeleteWindow(gameManager.UseSupply(num, finalAskForRareItem: true)));
                break;

            case Type.TermsOfUse:
                if (webViewSample != null)
                {
                    Destroy(webViewSample);
                }
                break;

            case Type.GetAllTreasure:
                destroy = false;
                // These cases look up other windows by their clone names in the scene and run
                // their confirm coroutines before closing this window.
                StartCoroutine(ExecuteFunctionAndDeleteWindow(GameObject.Find("ResultManager(Clone)").GetComponent<ResultManager>().ConfirmGetAllTreasure()));
                break;

            case Type.ConfirmTreasure:
                destroy = false;
                StartCoroutine(ExecuteFunctionAndDeleteWindow(GameObject.Find("ResultManager(Clone)").GetComponent<ResultManager>().ConfirmTreasure()));
                break;

            case Type.GetNewGeneral:
                GameObject.Find("GachaMenu").GetComponent<GachaMenu>().ShowNewGeneralExpression();
                break;

            case Type.SetCursedEquipment:
                GameObject.Find("ItemDetailWindow(Clone)").GetComponent<ItemDetailWindow>().Yes(true);
                break;

            case Type.BreakCurse:
                destroy = false;
                StartCoroutine(ExecuteFunctionAndDeleteWindow(GameObject.Find("BreakCurseWindow(Clone)").GetComponent<BreakCurseWindow>().ConfirmBreakCurse(false)));
                break;

            case Type.BreakCurse_re:
                destroy = false;
                StartCoroutine(ExecuteFunctionAndDeleteWindow(GameObject.Find("BreakCurseWindow(Clone)").GetComponent<BreakCurseWindow>().ConfirmBreakCurse(true)));
                break;

            case Type.Estimate:
                GameObject.Find("AuthenticationWindow(Clone)").GetComponent<AuthenticationWindow>().ConfirmEstimate();
                break;

            case Type.ConfirmEquipmentChange:
                {
                    var deck_index = m_id;
                    GameObject.Find ("GeneralDetailWindow(Clone)").GetComponent<GeneralDetailWindow> ().ConfirmEquipmentChange (deck_index);
                }
                break;

            case Type.MoveToBreakCurseMenu:
                GameObject.Find("TabView").GetComponent<TabView>().ExecuteNodeAction("BreakCurse", false, true);
                var parent = GameObject.Find("GeneralDetailWindow(Clone)");
                if(parent)
                	parent.GetComponent<GeneralDetailWindow>().Remove();
				break;
			case Type.InputPlayerName:
			case Type.InputPlayerNameInTutorial:
			{
				// While no name has been entered, the field is focused and Accept returns early,
				// which skips the sound and leaves the window open.
				if (!nameInputDone) {
					var field = inputField.GetComponent<UIInput>();
					field.isSelected = true;
					return;
				}
				string tmpName = inputField.GetComponent<UIInput>().value;
				Pritevo.Utility.NotEditor.Debug.Log ("tmpName=" + tmpName + " / length =" + tmpName.Length.ToString ());

				// An invalid name opens an error window of the matching tutorial or normal type;
				// accepting that error window opens a fresh input window, so the user can try
				// again.
				if (!CheckIfValidate (tmpName)) {
					var errorType = (type == Type.InputPlayerNameInTutorial) ? Type.ErrorInPlayerNameInTutorial : Type.ErrorInPlayerName;
					confirmWindow = GameObject.Instantiate (confirmWindowPrefab_r).GetComponent<ConfirmWindow> ();
					var errorMessage = "名前は全角15文字以内にしてください。\n\n空白のみの名前や一部の絵文字は\n使用することが出来ません。";
					confirmWindow.Init (errorMessage, errorType, "名前エラー");
					confirmWindow.transform.FindChild ("Text").GetComponent<UILabel> ().fontSize = 30;
				} else {
					destroy = false;
					StartCoroutine (ExecuteFunctionAndDeleteWindow (gameManager.SetPlayerName (tmpName, type == Type.InputPlayerNameInTutorial)));
				}
			}
            break;

			case Type.ErrorInPlayerName:
			case Type.ErrorInPlayerNameInTutorial:
			// Re-entry uses the plain prefab; the tutorial form has no title and no dark screen,
			// and moves its text up to y = 44.
			confirmWindow = (GameObject.Instantiate (confirmWindowPrefab) as GameObject).GetComponent<ConfirmWindow>();
			if (type == Type.ErrorInPlayerName) {
				confirmWindow.Init (0, 0, "変更する新しい名前を入力してください。", Type.InputPlayerName, "名前変更");
			} else {
				confirmWindow.Init ("貴方の名前を入力してください。", Type.InputPlayerNameInTutorial, "NONE", false);
				UILabel messageLabel = confirmWindow.transform.FindChild ("Text").GetComponent<UILabel> ();
				messageLabel.transform.localPosition = Vector3.up * 44;
				messageLabel.fontSize = 32;
			}
			break;
		case ConfirmWindow.Type.InputSerialCode:
			// The code is sent as typed, up to the 8-character limit set in Init, and the window
			// closes when CheckSerialCode finishes.
			var code = inputField.GetComponent<UIInput>().value;
			destroy = false;
			StartCoroutine(ExecuteFunctionAndDeleteWindow(gameManager.CheckSerialCode(code)));
			break;

		case ConfirmWindow.Type.MailSend:
			GameObject.Find ("Main Camera").GetComponent<GameManager>().OpenMailer();
			break;
		case ConfirmWindow.Type.ReceiveLoginBonus: 
			gameManager.DisplayNextLoginBonus();
			break;
		case ConfirmWindow.Type.NeedUpdate: 
            destroy = false;
			GameManager.JumpToDownloadPage();
            break;

        case ConfirmWindow.Type.ClearDeck: 
            gameManager.ClearDeck();
            break;

        // AskForRestarting and LoginInfoEnd only play the sound and close.
        case ConfirmWindow.Type.AskForRestarting: 
            break;



        case ConfirmWindow.Type.UseItem:
            destroy = false;
            StartCoroutine(ExecuteFunctionAndDeleteWindow(GameObject.Find("ItemDetailWindow(Clone)").GetComponent<ItemDetailWindow>().UseMultiSupply()));
            break;


        case ConfirmWindow.Type.GoToScoreAttack:
			destroy = false;
            se_name = "title";
			// Stops the BGM before the score-attack coroutine starts.
			AudioManager.Instance.bgmStop ();
			StartCoroutine (ExecuteFunctionAndDeleteWindow(gameManager.StartScoreAttack ()));

			break;

		case ConfirmWindow.Type.LeadToOmikuji:
			gameManager.StartOmikuji();
			break;

		case ConfirmWindow.Type.UseTokusei:
			se_name = "tokuseiUp";
			break;

		case Type.LoginInfo:
			gameManager.DisplayLoginInfo ();
			break;
		case Type.LoginInfoFromNextLoginBonus:
			gameManager.DisplayLoginInfo ();
			break;
		case Type.LoginInfoEnd:
			break;
		}
        // Needs an entry for se_name in FileName.se. It plays on every path that reaches this
        // point, which excludes the early returns above.
        AudioManager.Instance.playSE(FileName.se[se_name]);

        if (destroy)
        {
            MoveAndDestroy(0);
        }
    }

    /// <summary>
    /// 「いいえ」ボタンを押したら発動() 
    /// </summary>
    public void Cancel() {
        // The cancel sound plays before any check, so it plays on every cancel path.
        AudioManager.Instance.playSE( FileName.se[ "cancel" ]);

        #region Internal API Callback

        // Checked in order: m_cbCancel, then m_cancel_callback, then the type switch. Each path
        // closes the window.
        if (m_cbCancel != null)
        {
            m_cbCancel();
            MoveAndDestroy(0);
            return;
        }

        #endregion

        if ( m_cancel_callback != null ) {
            m_cancel_callback();
            MoveAndDestroy(0);
            return;
        }

        switch (type) {
        // The types listed here also notify the treasure result or item detail window; every other
        // type just closes.
        case Type.AskForACtionOfTreasure:
            GameObject.Find ("ResultManager(Clone)").GetComponent<ResultManager> ().MoveToAuthentication ();
            break;
        case Type.UseItem:
            GameObject.Find("ItemDetailWindow(Clone)").GetComponent<ItemDetailWindow>().CloseWindow();
            break;
        default:
            break;
        }

        MoveAndDestroy(0);
    }

    /// <summary>
    /// Runs the third button's callback if set and always closes the window, without playing a
    /// sound.
    /// </summary>
    public void OnOtherButton() {
        if (m_other_callback != null) {
            m_other_callback();
        }
        MoveAndDestroy(0);
    }

    /// <summary>
    /// 名前のバリデートチェック
    /// </summary>
    private bool CheckIfValidate(string tmpName)
    {
        const int MAX_LENGTH = 15;

        // 結合文字やサロゲートペアを含むかをチェック
        int nameLength = new StringInfo(tmpName).LengthInTextElements;
        bool isNotJapanese = nameLength != tmpName.Length;

        // 空白のみの名前かをチェック
        int space = 0;
        // Counts both the ASCII space and the full-width space U+3000. A name made only of these,
        // in any mix, is rejected.
        foreach (char c in tmpName)
        {
            if (c == ' ') { space++; }
            if (c == '　') { space++; }
        }
        bool isSpace = space == tmpName.Length;
        Pritevo.Utility.NotEditor.Debug.Log("文字数 = " + nameLength + " スペースのみ？ = " + isSpace + " マルチバイト文字含む？ = " + isNotJapanese);

        bool flag;
        // Valid means 1 to 15 text elements, not all spaces, and no surrogate pairs or combining
        // sequences. An empty string fails on length below 1; a 16-character name fails on the
        // upper limit.
        if (nameLength > MAX_LENGTH || nameLength < 1 || isSpace || isNotJapanese)
        {
            flag = false;
        }
        else {
            flag = true;
        }

        return flag;


    }

	/// <summary>
	/// Disables both buttons' UIButton components while the coroutine runs so a second press can't
	/// start the action again, then closes the window when it ends.
	/// </summary>
	private IEnumerator ExecuteFunctionAndDeleteWindow(IEnumerator ie) {
		acceptButton.gameObject.GetComponent<UIButton>().enabled = false;
		cancelButton.gameObject.GetComponent<UIButton>().enabled = false;
		yield return StartCoroutine(ie);
		MoveAndDestroy(0);
	}
	/// <summary>
	/// Runs the callback at once, then closes the window.
	/// </summary>
	private IEnumerator ExecuteFunctionAndDeleteWindow(CbFunc func) {
		func ();
		MoveAndDestroy (0);
		yield break;
	}
	/// <summary>
	/// Yielding the returned IEnumerator makes Unity run it as a nested coroutine; this overload
	/// does not disable the buttons.
	/// </summary>
	private IEnumerator ExecuteFunctionAndDeleteWindow(CbFuncCo cb) {
		yield return cb ();
		MoveAndDestroy (0);
	}

    /// <summary>
    /// The window type that Init, Update, Accept and Cancel branch on; each member has an explicit
    /// number.
    /// </summary>
    public enum Type {
        OK = 0,
        Confirm = 1,
        PurchaseProduct = 2,
        ChargeWarTicket = 3,
        ChargeSearchTicket = 4,
        Gacha = 5,
        GoldGacha = 6,
        Charge = 7,
        Sale = 8,
        Search = 9,
        ExtendSearchSlot = 10,
        General_LevelMax = 11,
        UseSupply = 12,
        FriendSearch = 13,
        SendFriendRequest = 14,
        Defection = 15,
        Defection_re = 16,
        NewCountry = 17,
        LeadToPurchase = 18,
        ExpandUnitCapacity = 19,
        ExpandItemCapacity = 20,
        MastershipScroll = 21,
        CostOver_deck = 22,
        TermsOfUse = 23,
        GetAllTreasure = 24,
        ConfirmTreasure = 25,
        GetNewGeneral = 26,
        SetCursedEquipment = 27,
        BreakCurse = 28,
        BreakCurse_re = 29,
        Estimate = 30,
        ConfirmEquipmentChange = 31,
        MoveToBreakCurseMenu = 32,
        InputPlayerName = 33,
        InputPlayerNameInTutorial = 34,
        ErrorInPlayerName = 35,
        ErrorInPlayerNameInTutorial = 36,
        InputSerialCode = 37,
        MailSend = 38,
        ReceiveLoginBonus = 39,
        NeedUpdate = 40,
        AskForACtionOfTreasure = 41,
        ClearDeck = 42,
        AskForRestarting = 43,
        StopQuest = 44,
        UseItem = 45,
        Result = 46,
        GoToScoreAttack = 47,
        ConfirmCredit = 48,
        ConfirmMission = 49,
        ConfirmTokusei = 50,
        UseTokusei = 51,
        TokuseiOK = 52,
        InputKishuhenCode = 53,
        LeadToOmikuji = 54,
        ConfirmOnedari = 55,
        ConfirmRalmerex = 56,
        OnedariSuccess = 57,
        OnedariFailure = 58,
        OnedariHint = 59,
        ConfirmItem = 60,
        ChallengeOK = 61,
        LoginInfo = 62,
        LoginInfoEnd = 63,
        LoginInfoFromNextLoginBonus = 64,
    }

}

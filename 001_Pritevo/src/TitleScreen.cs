/*
 * Runs the title screen. Awake decides which device-change buttons show, based on a saved tutorial
 * flag. Start reads the player state that GetPlayerID already holds: it either enables the
 * tap-to-start background or shows an error dialog whose OK reloads BootScene. The device-change
 * region runs three flows: data repair, code issue and code entry. Each flow is guarded by
 * isProcessKishuhen, whose setter also turns off the title tap while a flow runs. Follow-up
 * coroutines wait in waitConfirmWindowClose until no ConfirmWindow clone exists before they open
 * their next dialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using DG.Tweening;
using Pritevo.Utility;
using Pritevo.Common;


using MasterDataTable;
using Pritevo.Configurate;
using Debug = Pritevo.Utility.NotEditor.Debug;

/// <summary>
/// タイトル画面の処理を管理するクラス
/// </summary>
public class TitleScreen : MonoBehaviour {
	#region フィールド変数
	// タイトル画面で表示するウィンドウのPrefab
	[SerializeField]
	private GameObject windowPrefab = null;
	/// <summary>
	/// Holds the most recent dialog; every Show method and device-change coroutine overwrites it,
	/// and callbacks read it when they run rather than when they were created.
	/// </summary>
	private ConfirmWindow window = null;
	
	// 通信状態に基づく表示をする
	[SerializeField]
	private UILabel versionInfolabel = null;
	[SerializeField]
	private UILabel userIDLabel = null; //ユーザーID

	// 規約表示用のハンドラ
	[SerializeField]
	private GameObject termsViewPrefab = null;
	/// <summary>
	/// Assigned only by JudgeNewPlayerAndShowDialogueTerm.
	/// </summary>
	private TermsView termsView = null;
	// 端末情報確認用
	[SerializeField]
	private UILabel sizeLabel = null;

	//プレイヤーの固有ID
	string playerUuid;
	private int playerId; //ユーザーのプレイヤーID（通常）
	/// <summary>
	/// Added to playerId to form the displayed user ID; for example, id 1000 and add 5 show "USER
	/// ID : 1005".
	/// </summary>
	private int playerAdd;
	/// <summary>
	/// Code returned by the issue request; it stays null when the response carries error 800, and
	/// the empty-or-null check then selects the error dialog.
	/// </summary>
	private string password;
	/// <summary>
	/// Last server error number; each request path resets it to 0 first, so a stale value cannot
	/// leak into the next decision.
	/// </summary>
	private int errorNo;
	private int osType;
	/// <summary>
	/// Static, so the count keeps growing across reloads of this screen for as long as the app
	/// process lives.
	/// </summary>
	private static int error_count = 0;
	/// <summary>
	/// Backing field; assign through isProcessKishuhen so the title tap state stays in sync.
	/// </summary>
	private bool _isProcessKishuhen = false;

	#endregion

	#region MonoBehaviourイベント
	/// <summary>
	/// 初期化処理
	/// </summary>
	private void Awake()
	{
		//AssetBundle差分取得後、機種変更ボタンを隠す
		GameObject.Find("KishuhenAndDataShuufuku").SetActive(FileController.Load<bool>("tutorialComplete0630___"));
		//newPlayerなら機種変更コード入力を有効にする。
		GameObject.Find("KishuhenNyuuryoku").SetActive(GameManager.reviewServer == 0 && !FileController.Load<bool>("tutorialComplete0630___"));
		// Sent as the OS type with every code-issue, name-lookup and transfer request.
		osType = 1;
	}

	/// <summary>
	/// Use this for initialization
	/// </summary>
	private IEnumerator Start()
	{
		errorNo = 0;
		// The title tap target and its prompt stay disabled until the player checks below pass, so
		// the player cannot start the game before they finish.
		UIButton titleBG = GameObject.Find("UI Root/BG").GetComponent<UIButton>();
		UISprite touchStart = GameObject.Find("UI Root/TouchToStart").GetComponent<UISprite>();
		titleBG.enabled = false;
		touchStart.enabled = false;
		versionInfolabel.text = "Version " + Config.Instance.configObject.app_version;
		userIDLabel.enabled = false;
		// ユーザーIDの取得
		if (GetPlayerID.Instance.status != GetPlayerID.kStatus.NewPlayer) {
			playerId = GetPlayerID.Instance.id;
			playerAdd = GetPlayerID.Instance.add;
			errorNo = GetPlayerID.Instance.err_no;
		} else {
			//Newプレイヤー
			titleBG.enabled = true;
			touchStart.enabled = true;
			yield break;
		}
		// A zero ID means no usable account; errorNo then picks which failure path runs, and none
		// of them re-enable tapping.
		if (playerId != 0) {
			// ユーザーIDの表示
			userIDLabel.enabled = true;
			Int32 userid = playerId + playerAdd;
			userIDLabel.text = ("USER ID : " + userid);
			Debug.LogWarningFormat ("プレイヤーID: {0}", userid);
		} else {
			// Logs only; no dialog is shown and the screen stays untappable.
			if (errorNo == 800) {
				Debug.LogWarningFormat ("errorNo: {0}", errorNo);
				yield break;
			} else if (errorNo == 902) {
				// Shows a fixed message in the inner label; OK reloads BootScene.
				this.window = Instantiate(this.windowPrefab).GetComponent<ConfirmWindow>();
				Transform greco = this.window.transform.FindChild("TextEx10_greco");
				UILabel label = greco.GetComponent<UILabel>();
				label.enabled = true;
				label.text = "[ff0000]プレイデータは新しい端末へ移行されたので\nこの端末ではプレイすることができません。";
				label.color = new Color(1.0f,1.0f,1.0f);
				label.fontSize = 24;
				label.spacingY = 8;
				this.window.InitOK(string.Empty, new ConfirmWindow.CbFunc(() => {
					SceneManager.Instance.loadScene("BootScene");
				}), "プレイデータエラー");
				this.window.transform.localScale = Vector3.one*2;
				yield break;
			} else {
				// Sets m_error_no to 0 so ShowDialogueServerError leaves out the error_no line and
				// shows only this message.
				Debug.LogWarningFormat ("プレイヤーIDが取得できません。: {0}回目", ++error_count);
				GameManager.m_error_msg = new StringBuilder("\nユーザーデータが正しく取得できませんでした。\n通信環境の良い所でプレイしてください。");
				GameManager.m_error_no = 0;
				ShowDialogueServerError();
				
				yield break;
			}
		}

		//音声再生フラグの初期化(起動時に再生だけはできるように)
		MyPageMenu.voiceFlagAbsolute = true;
		//本体
		titleBG.enabled = true;
		touchStart.enabled = true;
	}
	#endregion

	#region privateメソッド

	/// <summary>
	/// Refreshes the resolution label every frame, so it stays current when the screen size
	/// changes.
	/// </summary>
	private void Update()
	{
		sizeLabel.text = string.Format("{0}x{1}", Screen.width, Screen.height);
	}

	/// <summary>
	/// アップデートがある旨伝えるダイアログの表示用データを作り、表示
	/// </summary>
	public void ShowDialogueVersionup()
	{
		// The window is doubled in scale here, as in every dialog on this screen.
		this.window = Instantiate(this.windowPrefab).GetComponent<ConfirmWindow>();
		this.window.Init("アップデートがあります。 " + "\n" + "ゲームを続けて遊ぶには" + "\n" + "最新版をインストールする必要があります。",
		                 ConfirmWindow.Type.NeedUpdate,
		                 "アプリの更新", true);
		this.window.transform.localScale = Vector3.one*2;
	}

	public void ShowDialogueMaintenance()
	{
		this.window = Instantiate(this.windowPrefab).GetComponent<ConfirmWindow>();
		// GameManager.m_error_msg must already be set, because ToString is called on it without a
		// null check.
		var input = "メンテナンス中です\n\n"+GameManager.m_error_msg.ToString();
		this.window.InitOK(input, new ConfirmWindow.CbFunc(() => {
			SceneManager.Instance.loadScene("BootScene");
		} ), "NONE");
		this.window.transform.localScale = Vector3.one*2;
	}

	//========================== 規約表示 ======================
	/// <summary>
	/// 規約確認ダイアログを表示
	/// </summary>
	public void JudgeNewPlayerAndShowDialogueTerm()
	{
		// The URL is set right after instantiation, then the view is placed under AnnounceLayer.
		this.termsView = Instantiate(this.termsViewPrefab).GetComponent<TermsView>();
		this.termsView.url = "http://game-terms.example/member0309/";
		GameManager.AdjustForUI(this.termsView.transform, GameObject.Find("AnnounceLayer").transform, Vector3.zero, Vector3.zero);
	}

	/// <summary>
	/// サーバーからのメッセージがエラーだった時に出すダイアログ
	/// </summary>
	public void ShowDialogueServerError()
	{
		// The body text goes into the inner label instead, so the window's own message is left
		// empty.
		var input = "";
		this.window = Instantiate(this.windowPrefab).GetComponent<ConfirmWindow>();
		Transform greco = this.window.transform.FindChild("TextEx10_greco");
		UILabel label = greco.GetComponent<UILabel>();
		label.enabled = true;

		// The error_no line appears only for a non-zero number; with a null or empty message,
		// contact text replaces the error_msg line.
		string error_no = (GameManager.m_error_no == 0 ? "" :"\nerror_no : " + GameManager.m_error_no.ToString());
		string error_msg = ((GameManager.m_error_msg == null || GameManager.m_error_msg.Length == 0)?
		                    "お問い合わせ先\nsupport@game-support.example":
		                      "error_msg : " + GameManager.m_error_msg);
		// This number selects different wording that asks the user to contact support with a
		// screenshot; every other number gets the generic communication error text.
		if (GameManager.m_error_no == 982){
			label.text = string.Format(
				"予期せぬエラーが発生しました。\u0008\n" +
		    	"お手数ですが、ユーザーIDとこのスクリーンショットを添えて\nユーザーサポートへお問い合わせください。\n{0}\n{1}",
			    error_no, 
			    error_msg);
		}
		else {
			label.text = string.Format(
				"通信処理中にエラーが発生しました。\nタイトル画面に戻りました。\n{0}\n{1}",
			error_no, 
			error_msg);
		}
			
		// OK reloads BootScene whatever the error was.
		this.window.InitOK(input,new ConfirmWindow.CbFunc(() => {
			SceneManager.Instance.loadScene("BootScene");
		}), "通信エラー");
		this.window.transform.localScale = Vector3.one*2;
	}
	#endregion

	#region 機種変更


	/// <summary>
	/// Asks whether to repair downloaded data. Yes clears the bundle cache and the load-complete
	/// flag, then asks for a restart. No closes the dialog and releases the lock.
	/// </summary>
	public void dataShuufuku()
	{
		if (!isProcessKishuhen) {
			isProcessKishuhen = true;
			this.window = Instantiate(this.windowPrefab).GetComponent<ConfirmWindow>();
			Transform greco = this.window.transform.FindChild("TextEx10_greco");
			UILabel label = greco.GetComponent<UILabel>();
			label.enabled = true;
			label.text = "[000000]ダウンロードするデータの修復を行いますか？\n\n"
				+"[ff0000]※データのダウンロードサイズが大きい為\n" 
					+"Wifi環境などの通信環境の良いところで\n"
					+"実行してください。";
			label.color = new Color(1.0f,1.0f,1.0f);
			label.fontSize = 24;
			label.spacingY = 8;
			this.window.InitYesNo(string.Empty,
			                      new ConfirmWindow.CbFunc(() => {
											// バンドルのキャッシュファイルを削除
											AssetBundleManager.cleanCacheAndDeleteTSV();
											FileController.Save<bool>("abLoadComplete0630___", false);
											// _appliClose polls for the clone, so it moves on only
											// after this window has gone.
											this.window.MoveAndDestroy(0.0f);
											StartCoroutine(_appliClose());
											}),
			                      new ConfirmWindow.CbFunc(() => {
												this.window.MoveAndDestroy(0.0f);
												isProcessKishuhen = false;
												}),
			                      "確認",true,0,string.Empty,ConfirmWindow.Type.OK);
			this.window.transform.localScale = Vector3.one*2;
		}
	}

	/// <summary>
	/// The lambda captures isDispResult, so the loop ends when OK is pressed and the app then
	/// quits; the lock is never released because the process ends.
	/// </summary>
	IEnumerator _appliClose(){
		bool isDispResult = true;
		yield return waitConfirmWindowClose();

		//結果表示
		this.window = Instantiate(this.windowPrefab).GetComponent<ConfirmWindow>();
		Transform greco = this.window.transform.FindChild("TextEx10_greco");
		UILabel label = greco.GetComponent<UILabel>();
		label.color = new Color(1.0f,1.0f,1.0f);
		label.spacingY = 8;
		label.fontSize = 32;
		label.enabled = true;
		label.text = "[000000]アプリを再起動してください。";
		this.window.InitOK(string.Empty,new ConfirmWindow.CbFunc(() => {isDispResult = false;}),"確認");
		this.window.transform.localScale = Vector3.one*2;
		while (isDispResult) {
			yield return null;
		}
		Application.Quit();
	}
	
	/// <summary>
	/// Every write looks up the title objects again and enables them exactly when no flow is
	/// running.
	/// </summary>
	private bool isProcessKishuhen{
		get{
			return this._isProcessKishuhen;
		}
		set{
			this._isProcessKishuhen = value;
			UIButton titleBG = GameObject.Find("UI Root/BG").GetComponent<UIButton>();
			UISprite touchStart = GameObject.Find("UI Root/TouchToStart").GetComponent<UISprite>();
			if (this._isProcessKishuhen){
				titleBG.enabled = false;
				touchStart.enabled = false;
			}
			else
			{
				titleBG.enabled = true;
				touchStart.enabled = true;
			}
		}
	}
	/// <summary>
	/// [機種変更]機種変更コード発行
	/// </summary>
	public void kishuhenCodeHakkou()
	{
		// This guard stops a second device-change dialog from opening while any flow is active.
		if (!isProcessKishuhen) {
			isProcessKishuhen = true;
			this.window = Instantiate(this.windowPrefab).GetComponent<ConfirmWindow>();
			Transform greco = this.window.transform.FindChild("TextEx10_greco");
			UILabel label = greco.GetComponent<UILabel>();
			label.enabled = true;
			label.text = "[000000]機種変更コードの発行を行います。\n\n"
				+"[ff0000]機種変更コードは現在プレイしているプレイデータを\n別の端末に移行する際に必要になります。";
			label.color = new Color(1.0f,1.0f,1.0f);
			label.fontSize = 24;
			label.spacingY = 8;
			this.window.InitYesNo(string.Empty,
			                      new ConfirmWindow.CbFunc(() => {
											// The request starts only for a known player ID.
											if (playerId != 0) {
												StartCoroutine(_getKishuhenCode());
												this.window.MoveAndDestroy(0.0f);
											}
			                      }),
			                      new ConfirmWindow.CbFunc(() => {
												this.window.MoveAndDestroy(0.0f);
												isProcessKishuhen = false;
											}),
			                      "機種変更コード発行",true,0,string.Empty,ConfirmWindow.Type.OK);
			this.window.transform.localScale = Vector3.one*2;
		}
	}

	/// <summary>
	/// Requests a code for playerId and osType, waits for the confirm window to go, then shows
	/// either the code or an error and releases the lock after OK.
	/// </summary>
	IEnumerator _getKishuhenCode(){
		errorNo = 0;
		password = null;
        CorrespondenceManager.KishuhenCode kishuhenCode = new CorrespondenceManager.KishuhenCode(playerId,osType);
		CorrespondenceManager cm = GetComponent<CorrespondenceManager>();
		yield return StartCoroutine(cm.GetKishuhenCode(kishuhenCode,
		                                              (CorrespondenceManager.KishuhenCode_rv res) => {
													errorNo = res.err_no;
													if (res.err_no != 800)
													{
														password = res.password;
													}
													}));
		bool isDispResult = true;
		yield return waitConfirmWindowClose();
		this.window = Instantiate(this.windowPrefab).GetComponent<ConfirmWindow>();
		Transform greco = this.window.transform.FindChild("TextEx10_greco");
		UILabel label = greco.GetComponent<UILabel>();
		label.color = new Color(1.0f,1.0f,1.0f);
		label.spacingY = 8;
		label.fontSize = 24;
		
		string strTitle = "コード発行エラー";
		string strMsg = "機種変更コードの発行がおこなえませんでした。\n\n再度時間をおいてお試し頂くか\nユーザーサポートまでご連絡下さい。";
		
		// Success depends only on a non-empty password, not on errorNo.
		if (!string.IsNullOrEmpty(password)) {
			strTitle = "機種変更コード発行";
			strMsg = "機種変更コード「" + password + "」\n\n[ff0000]かならずメモやスクリーンショット等で\n控えるようにしてください。";
			label.color = new Color(1.0f,1.0f,1.0f);
			label.spacingY = 4;
			label.fontSize = 32;
		}
		label.enabled = true;
		label.text = "[000000]" + strMsg;
		this.window.InitOK(string.Empty,new ConfirmWindow.CbFunc(() => {isDispResult = false;}),strTitle);
		this.window.transform.localScale = Vector3.one*2;
		while (isDispResult) {
			yield return null;
		}
		// Runs only after the result dialog is acknowledged, so tapping returns last.
		isProcessKishuhen = false;
	}

	/// <summary>
	/// [機種変更]機種変更コード入力
	/// </summary>
	public void kishuhenCodeNyuuryoku()
	{
		//ニュースかタイトル画面で実施
		if (!isProcessKishuhen) {
			// Opens a text-input dialog; its OK callback reads the entered code from the window's
			// input field.
			isProcessKishuhen = true;
			this.window = Instantiate(this.windowPrefab).GetComponent<ConfirmWindow>();
			Transform greco = this.window.transform.FindChild("TextEx10_greco");
			UILabel label = greco.GetComponent<UILabel>();
			label.enabled = true;
			label.text = "[000000]お手持ちの「機種変更コード」を使用して\nプレイデータの移行を行います。\n\n";
			label.color = new Color(1.0f,1.0f,1.0f);
			label.fontSize = 24;
			label.spacingY = 8;
			this.window.Init(0, 0, string.Empty,
			                 ConfirmWindow.Type.InputKishuhenCode,
			                 "機種変更コード入力", 
			                 0, true, 
			                 string.Empty,                 
			                 new Action(() => {
											string text = this.window.InputField.GetComponent<UIInput>().value;
											Debug.Log("password length =" + text.Length);
											// Empty input closes the dialog and releases the lock
											// without sending any request.
											if (!string.IsNullOrEmpty(text)){
												StartCoroutine(_inputKishuhenCode(text));
												this.window.MoveAndDestroy(0.0f);
											}
											else
											{
												this.window.MoveAndDestroy(0.0f);
												isProcessKishuhen = false;
											}
											}));
			// The cancel callback is attached after Init and also releases the lock.
			window.m_cbCancel = new ConfirmWindow.CbFunc(() => {
			                                             	this.window.MoveAndDestroy(0.0f);
			                                             	isProcessKishuhen = false;
			                                             });
			this.window.transform.localScale = Vector3.one*2;
		}
	}

	/// <summary>
	/// Registers a fresh player, looks up the old player's name by code, asks for confirmation,
	/// runs the transfer, and only on success saves the new identity and quits.
	/// </summary>
	IEnumerator _inputKishuhenCode(string password){
		bool isOK = false;
		bool isDispResult = false;
		string playerName = null;
		errorNo = 0;
		CorrespondenceManager cm = GetComponent<CorrespondenceManager>();
		
		// ユーザーの固有ID発行成功後に、
		// Playerの id と add の取得に行く
		playerUuid = string.Empty;
		// These are cleared so that any failure in the next steps leaves playerId at 0, which the
		// first check below reports as a registration failure.
		playerId = 0;
		playerAdd = 0;

		// 新規にユーザーIDを生成する
		bool isError = false;
		CorrespondenceManager.RegisterPlayer result_uuid = null;
		yield return StartCoroutine(cm.RegisterNewPlayer((CorrespondenceManager.RegisterPlayer res) => {
			result_uuid = res;}));
		CorrespondenceManager.UuidToId_rv result_newPlayer = null;
		// The ID request runs only if registration returned a result.
		if (result_uuid != null) {
			CorrespondenceManager.UuidToId uuidToId = new CorrespondenceManager.UuidToId(result_uuid.uuid);
			yield return StartCoroutine(cm.CreateIdFromUuid(uuidToId, (CorrespondenceManager.UuidToId_rv res) => {
				result_newPlayer = res; }, true));
		}
		// The name lookup needs the new non-zero ID and the entered code.
		if (result_newPlayer != null && result_newPlayer.id != 0) {
			playerUuid = result_uuid.uuid;
			playerId = result_newPlayer.id;
			playerAdd = result_newPlayer.add;
			CorrespondenceManager.KishuhenPlayername KishuhenPlayername
				= new CorrespondenceManager.KishuhenPlayername(playerId,osType,password);
			yield return StartCoroutine(cm.GetKishuhenPlayername(KishuhenPlayername,
			                                                     (CorrespondenceManager.KishuhenPlayername_rv res) => {
				errorNo = res.err_no;
				if (res.err_no != 800)
				{
					playerName = res.name;
				}
			}));
		}

		string strTitle, strMsg;
		// The order matters: a registration failure wins, then 981, then 902, then a missing name.
		// For example, error 800 leaves playerName null and falls into the name-error case.
		if (playerId == 0){
			isError = true;
			strTitle = "機種変更コードエラー";
			strMsg = "新プレイヤーを登録できません。\n[ff0000]※データの移行は行われておりません。";
		}
		else if (errorNo == 981){
			isError = true;
			strTitle = "機種変更コードエラー";
			strMsg = "Android と iOS の間では引き継ぎできません。\n[ff0000]※データの移行は行われておりません。";
		}
		else if (errorNo == 902){
			isError = true;
			strTitle = "機種変更コードエラー";
			strMsg = "この「機種変更コード」は\n使用することができません。\n機種変更コードが正しく入力されているか\nもう一度ご確認ください。\n[ff0000]※データの移行は行われておりません。";
		}
		else if (string.IsNullOrEmpty(playerName)){
			isError = true;
			strTitle = "機種変更コードエラー";
			strMsg = "プレイヤー名が取得できません。\n[ff0000]※データの移行は行われておりません。";
		} else {
			isError = false;
			strTitle = "機種変更最終確認";
			strMsg = "旧端末の「" + playerName + "」のプレイデータを\nこの端末に移行します。よろしいですか？\n\n"
				+"[ff0000]＊＊ご注意＊＊\n" ;
			strMsg += "移行が完了すると\n旧端末でのプレイは継続できなくなります。";
		}

		// On any error, a single OK dialog is shown and the flow stops with nothing saved.
		if (isError)
		{
			yield return waitConfirmWindowClose();

			this.window = Instantiate(this.windowPrefab).GetComponent<ConfirmWindow>();
			Transform greco = this.window.transform.FindChild("TextEx10_greco");
			UILabel label = greco.GetComponent<UILabel>();
			label.enabled = true;
			label.text = "[000000]" + strMsg;
			label.color = new Color(1.0f,1.0f,1.0f);
			label.fontSize = 24;
			label.spacingY = 8;
			this.window.InitOK(string.Empty, new ConfirmWindow.CbFunc(() => { isDispResult = false; this.window.MoveAndDestroy(0.0f); }), strTitle);
			this.window.transform.localScale = Vector3.one*2;
			isDispResult = true;
			while (isDispResult) {
				yield return null;
			}
			isProcessKishuhen = false;
			yield break;
		}
		yield return waitConfirmWindowClose();
		this.window = Instantiate(this.windowPrefab).GetComponent<ConfirmWindow>();
		{
			Transform greco = this.window.transform.FindChild("TextEx10_greco");
			UILabel label = greco.GetComponent<UILabel>();
			label.enabled = true;
			label.text = "[000000]" + strMsg;
			label.color = new Color(1.0f,1.0f,1.0f);
			label.fontSize = 24;
			label.spacingY = 8;
		}
		this.window.InitYesNo(string.Empty,
		                      new ConfirmWindow.CbFunc(() => {isOK = true; isDispResult = false; this.window.MoveAndDestroy(0.0f); }),
		                      new ConfirmWindow.CbFunc(() => {isDispResult = false; this.window.MoveAndDestroy(0.0f);}),
		                      strTitle,true,0,string.Empty,ConfirmWindow.Type.OK);
		this.window.transform.localScale = Vector3.one*2;
		
		// Both flags are reset before waiting, and the Yes and No callbacks decide the outcome.
		isOK = false;
		isDispResult = true;
		while (isDispResult) {
			yield return null;
		}
		
		// Declining leaves the new registration unsaved locally and releases the lock.
		if (!isOK) {
			isProcessKishuhen = false;
			yield break;
		}

        CorrespondenceManager.KishuhenJikkou kishuhenJikkou = new CorrespondenceManager.KishuhenJikkou(playerId, osType, password);

		yield return StartCoroutine(cm.GetKishuhenJikkou(kishuhenJikkou,
		                                                (CorrespondenceManager.KishuhenJikkou_rv res) => {
													errorNo = res.err_no;
													}));
		
		// isDone becomes true only when the transfer returns errorNo 0.
		bool isDone = false;
		if (errorNo == 981){
			strTitle = "機種変更コードエラー";
			strMsg = "Android と iOS の間では引き継ぎできません。\n[ff0000]※データの移行は行われておりません。";
		}
		else if (errorNo == 902){
			strTitle = "機種変更コードエラー";
			strMsg = "この「機種変更コード」は\n使用することができません。\n機種変更コードが正しく入力されているか\nもう一度ご確認ください。\n[ff0000]※データの移行は行われておりません。";
		}
		else if (errorNo != 0){
			strTitle = "機種変更コードエラー";
			strMsg = "プレイヤー名が取得できません。\n[ff0000]※データの移行は行われておりません。";
		}
		else{
			strTitle = "機種変更完了";
			strMsg = "「" + playerName + "」のプレイデータを\nこの端末に移行しました。再起動してください。\n\n" +
				"[ff0000]※旧端末でのプレイの継続はできなくなっております。\nご注意ください。";
			
			// Saves the new uuid, id and add, marks the player as existing, and sets the tutorial
			// flag, so Awake hides code entry on later launches.
			GetPlayerID.Instance.writePlayerUuidIdAdd(playerUuid, playerId, playerAdd);
			GetPlayerID.Instance.status = GetPlayerID.kStatus.ExistPlayer;
			
			FileController.Save<bool>("tutorialComplete0630___", true);

			isDone = true;
		}
		isDispResult = true;
		yield return waitConfirmWindowClose();
		this.window = Instantiate(this.windowPrefab).GetComponent<ConfirmWindow>();
		{
			Transform greco = this.window.transform.FindChild("TextEx10_greco");
			UILabel label = greco.GetComponent<UILabel>();
			label.enabled = true;
			label.text = "[000000]" + strMsg;
			label.color = new Color(1.0f,1.0f,1.0f);
			label.fontSize = 24;
			label.spacingY = 8;
		}
		this.window.InitOK(string.Empty,new ConfirmWindow.CbFunc(() => {isDispResult = false;}),strTitle);
		this.window.transform.localScale = Vector3.one*2;
		while (isDispResult) {
			yield return null;
		}
		// Quits after a successful transfer; the lock is released only when the app keeps running.
		if (isDone){
			Application.Quit();
		}
		isProcessKishuhen = false;
	}

	#endregion
	#region 機種変更共通処理

	//コルーチンの中でウィンドウの終了を待機させるメソッド
	IEnumerator waitConfirmWindowClose () {
		// Polls by clone name once per frame, so any open ConfirmWindow instance blocks the wait,
		// not only the one just dismissed.
		while (GameObject.Find("ConfirmWindow(Clone)") != null) {
			yield return null;
		}
	}

	#endregion
}

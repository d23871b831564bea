/*
 * Loads a character's standing picture from an asset bundle into the ImageBase child, places it
 * from a per-picture table, and renders it either as an NGUI texture or as a plain sprite.
 * SetImage starts the loading coroutine and stores the voice key, UI mode and depth that the
 * coroutine and later calls read. On success the coroutine sets _loaded, and from then on Update
 * fades the Button widget in while ImageBase moves and out after two idle seconds. When the
 * inherited fit animation ends, OnCompleteFit plays the stored voice line. With no picture name,
 * Press hands control back to the page that opened the viewer.
 */
using UnityEngine;
using Pritevo.Audio;

public class CharaImageViewer : TweeningObject
{
	/// <summary>
	/// Reports the last id given to the int overload of SetImage, which PlayVoice also uses to
	/// build the voice file name; the file-name overload leaves it unchanged.
	/// </summary>
	public int imageIdx { get { return _unit_id; } }

	private UILabel label = null;
	/// <summary>
	/// An empty key means PlayVoice skips playback.
	/// </summary>
	private string m_voiceSituationKey = string.Empty;
	private int _unit_id = 0;
	private GameObject imageBase = null;
	/// <summary>
	/// Base NGUI depth: the picture is drawn at it, the speech bubble background at one above and
	/// its text at two above.
	/// </summary>
	private int m_depth = 0;
	private GameObject saying = null;
	private UIWidget _butttonWidget;
	/// <summary>
	/// True renders through NGUI on ImageBase's layer; false uses a SpriteRenderer on the Default
	/// layer.
	/// </summary>
	private bool uiMode = true;

	private bool _loadError = false;
	/// <summary>
	/// Stays false until a picture has been placed, which keeps Update from touching the button
	/// alpha before then.
	/// </summary>
	private bool _loaded = false;

	protected override void Awake()
	{
		base.Awake();
		// Child 0 must carry a UILabel, and children named ImageBase, SayingFree and Button must
		// exist, or these lookups throw on a null reference.
		label = transform.GetChild(0).GetComponent<UILabel>();
		label.enabled = false;
		imageBase = transform.FindChild("ImageBase").gameObject;
		saying = transform.FindChild("SayingFree").gameObject;
		_butttonWidget = transform.FindChild("Button").gameObject.GetComponent<UIWidget>();
		_loaded = false;
	}

	public void SetImage(int unit_id, string text = "", string voiceSituationKey = "", bool uiMode = true, int depth = 0)
	{
		_unit_id = unit_id;

		// 画像を設定する
		StartCoroutine(_proc(unit_id));

		// ボイスセット
		m_voiceSituationKey = voiceSituationKey;

		// 深度設定
		this.uiMode = uiMode;
		// StartCoroutine runs _proc only up to its first yield, and _proc reads uiMode and m_depth
		// only after it waits on the load. These values, though assigned after the coroutine
		// starts, therefore apply to this picture.
		m_depth = depth;
	}

	public void SetImage(string filename, string voiceSituationKey = "", bool uiMode = true, int depth = 0)
	{
		Pritevo.Utility.NotEditor.Debug.Log("SetImage: " + filename);

		string s = filename;
		// Unit id 0 with a name makes _proc skip the general lookup; the same late assignment of
		// mode and depth applies as in the other overload.
		StartCoroutine(_proc(0, s));

		m_voiceSituationKey = voiceSituationKey;

		// 深度設定
		this.uiMode = uiMode;
		m_depth = depth;
	}

	/// <summary>
	/// Must be run with StartCoroutine. Empty text does nothing, and the bubble hides itself after
	/// duration seconds. It checks saying again after the wait because the viewer can be destroyed
	/// meanwhile.
	/// </summary>
	public System.Collections.IEnumerator SetSaying(string newText, float duration)
	{
		if (saying == null || string.IsNullOrEmpty(newText))
		{
			yield break;
		}

		saying.SetActive(true);
		UILabel label = saying.GetComponent<UILabel>();
		label.text = newText;
		// Keeps the bubble text above its background sprite, and both above the picture drawn at
		// m_depth.
		label.depth = m_depth + 2;
		UISprite bg = label.transform.GetChild(0).GetComponent<UISprite>();
		bg.depth = m_depth + 1;

		yield return new WaitForSeconds(duration);

		if (saying != null)
		{
			saying.SetActive(false);
		}
	}

	private string GetIllustName(int unit_id)
	{
		// Returns null when the player has no such general, which _proc treats like an empty name.
		General general = GameManager.m_player.GetGeneral(unit_id);
		return general != null ? general.illust_name_stand : null;
	}

	// キャラ画像を表示する
	// fileName: 画像のファイル名(拡張子不要)
	private System.Collections.IEnumerator _proc(int unit_id = 0, string fileName = null)
	{
		_loadError = false;

		// 子要素を削除
		Transform[] child = imageBase.GetComponentsInChildren<Transform>();
		// GetComponentsInChildren includes ImageBase's own transform, so it is skipped to remove
		// only the previous picture.
		foreach (Transform t in child)
		{
			if (t != imageBase.transform)
			{
				Destroy(t.gameObject);
			}
		}

		Texture2D texture2D = null;

		// An explicit file name wins; the unit id is looked up only when none was given.
		if (string.IsNullOrEmpty(fileName))
		{
			fileName = GetIllustName(unit_id);
		}

		if (string.IsNullOrEmpty(fileName))
		{
			// With nothing to show, the viewer is closed at once.
			Press();
			yield break;
		}

		// Raised for the wait and cleared again on every exit path below.
		CorrespondenceDisplay.isForceDispSpin = true;
		// Bundle and asset share the name; for example "chara_stand_004_6" is read from bundle
		// "viewer/chara_stand_004_6".
		AssetBundleLoadAssetOperation imageLoadRequest = AssetBundleManager.LoadAssetAsync("viewer/" + fileName, fileName, typeof(Texture2D), false);
		if (imageLoadRequest == null)
		{
			Pritevo.Utility.NotEditor.Debug.LogError(fileName + "(AssetBundleLoadAssetOperation) がロードできない");
			// _loaded stays false, so Update keeps the button untouched.
			_loadError = true;
			CorrespondenceDisplay.isForceDispSpin = false;
			yield break;
		}

		yield return StartCoroutine(imageLoadRequest);

		texture2D = imageLoadRequest.GetAsset<Texture2D>();

		if (texture2D == null)
		{
			Pritevo.Utility.NotEditor.Debug.LogError(fileName + "(sprite) がロードできない");
			_loadError = true;
			CorrespondenceDisplay.isForceDispSpin = false;
			AssetBundleManager.UnloadAssetBundle("viewer/" + fileName, false);
			yield break;
		}
		// The bundle is released once the texture has been taken, on both the failure and success
		// paths.
		AssetBundleManager.UnloadAssetBundle("viewer/" + fileName, false);
		CorrespondenceDisplay.isForceDispSpin = false;

		// 画像を表示する場所を確保する
		_imageObj = new GameObject();
		_imageObj.name = fileName;

		// レイヤーを設定
		string layerName = uiMode == true ? LayerMask.LayerToName(imageBase.layer) : "Default";
		_imageObj.layer = LayerMask.NameToLayer(layerName);

		_imageObj.transform.parent = imageBase.transform;
		_imageObj.transform.localPosition = Vector3.zero;

		// キャラごとの表示位置を設定
		if (char_center.ContainsKey(fileName))
		{
			// For example, "chara_stand_004_6" is placed at (-2.75, -275.75, 0).
			_imageObj.transform.localPosition = char_center[fileName];
		}
		else
		{
			// Pictures missing from the table sit at the default (0, -100, 0).
			_imageObj.transform.localPosition = new Vector3(0, -100, 0);
		}

		// 必要なスクリプトを設定する
		if (uiMode)
		{
			UITexture uiTexture = _imageObj.AddComponent<UITexture>();
			uiTexture.mainTexture = texture2D;
			uiTexture.width = texture2D.width;
			uiTexture.height = texture2D.height;
			// The widget is sized in native pixels and then halved, so a 1024×2048 texture shows
			// as 512×1024.
			_imageObj.transform.localScale = Vector3.one * 0.5f;
			uiTexture.depth = m_depth;

			// Lets a drag on the picture scroll the enclosing panel.
			UIDragScrollView dragscroll = _imageObj.AddComponent<UIDragScrollView>();

			BoxCollider box = _imageObj.AddComponent<BoxCollider>();
			// Sized in native pixels, so the transform's 0.5 scale makes the collider match the
			// displayed picture.
			box.size = new Vector3(texture2D.width, texture2D.height, 1);
			box.isTrigger = true;

			UIPanel panel = imageBase.GetComponent<UIPanel>();
			// Resets ImageBase's panel rect to 524 by 296 at the origin each time a picture loads.
			panel.SetRect(0, 0, 524, 296);
		}
		else
		{
			SpriteRenderer sr = _imageObj.AddComponent<SpriteRenderer>();
			// The pivot is the texture centre, so the table offsets move the sprite's centre.
			Sprite newSprite = Sprite.Create(texture2D, new Rect(0, 0, texture2D.width, texture2D.height), new Vector2(0.5f, 0.5f));
			sr.sprite = newSprite;

			_imageObj.transform.localScale = Vector3.one * 0.3f;
		}


		// Set only here, after every step has succeeded.
		_loaded = true;
	}

	/// <summary>
	/// Per-picture offsets keyed by file name without extension; every key must be unique, or the
	/// initializer throws when the component is created.
	/// </summary>
	private System.Collections.Generic.Dictionary<string, Vector3> char_center = new System.Collections.Generic.Dictionary<string, Vector3>() {
		{"chara_stand_001", new Vector3(-108, -365, 0) },
		{"chara_stand_001_2", new Vector3(0,-100,0) },
		{"chara_stand_001_4", new Vector3(50,-350,0) },
		{"chara_stand_001_6", new Vector3(15.5f, -190.75f, 0)},
		{"chara_stand_001_8", new Vector3(0,-30,0) },
		{"chara_stand_002",new Vector3(-50,-250,0) },
		{"chara_stand_002_2", new Vector3(0,-100,0) },
		{"chara_stand_002_3",new Vector3(0,-200,0) },
		{"chara_stand_002_6", new Vector3(0,-182,0) },
		{"chara_stand_003", new Vector3(-50,-365,0) },
		{"chara_stand_003_2", new Vector3(0,-200,0) },
		{"chara_stand_003_4", new Vector3(35,-360,0) },
		{"chara_stand_003_5", new Vector3(-40,-220,0) },
		{"chara_stand_003_6", new Vector3(-40,-220,0) },
		{"chara_stand_003_11", new Vector3(0, -200, 0) },
		{"chara_stand_004",new Vector3(0,-365,0) },
		{"chara_stand_004_2",new Vector3(0,-120,0) },
		{"chara_stand_004_4",new Vector3(-45,-320,0) },
		{"chara_stand_004_5",new Vector3(-45,-335,0) },
		{"chara_stand_004_6", new Vector3(-2.75f, -275.75f, 0)},
		{"chara_stand_004_8",new Vector3(0,-100,0) },
		{"chara_stand_004_9",new Vector3(-12.75f,-265,0) },
		{"chara_stand_004_12", new Vector3(0, -325, 0) },
		{"chara_stand_004_14", new Vector3(-12.75f, -225, 0) },
		{"chara_stand_005",new Vector3(0,-370,0) },
		{"chara_stand_005_2",new Vector3(0,-90,0) },
		{"chara_stand_005_3",new Vector3(0,-200,0) },
		{"chara_stand_005_6",new Vector3(0,-200,0) },
		{"chara_stand_005_8",new Vector3(20,-150,0) },
		{"chara_stand_006",new Vector3(0,-200,0) },
		{"chara_stand_006_2",new Vector3(0,-35,0) },
		{"chara_stand_006_4",new Vector3(-40,-350,0) },
		{"chara_stand_006_5",new Vector3(-40,-160,0) },
		{"chara_stand_006_6",new Vector3(-12,-144.25f,0) },
		{"chara_stand_006_8",new Vector3(0,-113,0) },
		{"chara_stand_006_11", new Vector3(-40, -350, 0) },
		{"chara_stand_007",new Vector3(60,-315,0) },
		{"chara_stand_007_2",new Vector3(0,-100,0) },
		{"chara_stand_007_4",new Vector3(70,-350,0) },
		{"chara_stand_007_6",new Vector3(70,-180,0) },
		{"chara_stand_007_11",new Vector3(70,-180,0) },
		{"chara_stand_007_13", new Vector3(30, -180, 0) },
		{"chara_stand_007_14", new Vector3(30, -180, 0) },
		{"chara_stand_008",new Vector3(0,-125,0) },
		{"chara_stand_008_2",new Vector3(0,-130,0) },
		{"chara_stand_008_3",new Vector3(0,-180,0) },
		{"chara_stand_008_6",new Vector3(25, -297.25f, 0)},
		{"chara_stand_009",new Vector3(0,-300,0) },
		{"chara_stand_009_2",new Vector3(0,-100,0) },
		{"chara_stand_009_3",new Vector3(50,-100,0) },
		{"chara_stand_009_5",new Vector3(-50,-220,0) },
		{"chara_stand_009_6",new Vector3(-19.75f,-201.75f,0) },
		{"chara_stand_009_8",new Vector3(0,-140,0) },
		{"chara_stand_009_9", new Vector3(-19.75f, -201.75f, 0)},
		{"chara_stand_009_11", new Vector3(-80.75f, -351.75f, 0) },
		{"chara_stand_009_13", new Vector3(-80.75f, -251.75f, 0) },
		{"chara_stand_009_14", new Vector3(-80.75f, -251.75f, 0) },
		{"chara_stand_010",new Vector3(0,-100,0) },
		{"chara_stand_010_2",new Vector3(20,-100,0) },
		{"chara_stand_010_3",new Vector3(20,-364,0) },
		{"chara_stand_010_6",new Vector3(-20,-364,0) },
		{"chara_stand_010_8",new Vector3(0,-70,0) },
		{"chara_stand_011",new Vector3(0,-364,0) },
		{"chara_stand_011_2",new Vector3(0, -135, 0) },
		{"chara_stand_011_3",new Vector3(0, -140, 0) },
		{"chara_stand_011_6", new Vector3(0, -130, 0) },
		{"chara_stand_011_8",new Vector3(0,-180,0) },
		{"chara_stand_012",new Vector3(-148,-122,0) },
		{"chara_stand_012_2",new Vector3(-25, -100, 0)},
		{"chara_stand_012_3",new Vector3(25,-365,0) },
		{"chara_stand_012_5",new Vector3(-20,-235,0) },
		{"chara_stand_012_6",new Vector3(-35,-202,0) },
		{"chara_stand_012_8",new Vector3(0,-120,0) },
		{"chara_stand_012_9",new Vector3(-35,-202,0) },
		{"chara_stand_012_13",new Vector3(25,-365,0) },
		{"chara_stand_012_11", new Vector3(0, -300, 0) },
		{"chara_stand_013", new Vector3(100, -364, 0) },
		{"chara_stand_013_3", new Vector3(-90, -200, 0) },
		{"chara_stand_014", new Vector3(0, -80, 0) },
		{"chara_stand_014_3", new Vector3(0, -260, 0) },
		{"chara_stand_015", new Vector3(50,-100,0) },
		{"chara_stand_015_3", new Vector3(30,-100,0) },
		{"chara_stand_016", new Vector3(50,-200,0) },
		{"chara_stand_016_6", new Vector3(-30, -100, 0) },
		{"chara_stand_016_10", new Vector3(80, 30, 0) },
		{"chara_stand_017", new Vector3(0,-200,0) },
		{"chara_stand_017_6", new Vector3(80, -190, 0)},
		{"chara_stand_017_8", new Vector3(80, -190, 0) },
		{"chara_stand_017_9", new Vector3(80, -190, 0) },
		{"chara_stand_017_10", new Vector3(200, -190, 0) },
		{"chara_stand_017_12", new Vector3(80, -250, 0) },
		{"chara_stand_017_14", new Vector3(80, -250, 0) },
		{"chara_stand_018", new Vector3(0,-365,0) },
		{"chara_stand_018_3", new Vector3(-10, -200, 0) },
		{"chara_stand_019", new Vector3(60,-300,0) },
		{"chara_stand_019_3", new Vector3(-20, -160, 0) },
		{"chara_stand_020",new Vector3(0,-100,0) },
		{"chara_stand_022",new Vector3(-40,-365,0) },
		{"chara_stand_022_3",new Vector3(0,-180,0) },
		{"chara_stand_022_6",new Vector3(0,-270,0) },
		{"chara_stand_022_12", new Vector3(0, -270, 0)},
		{"chara_stand_075", new Vector3(0, -340, 0) },
		{"chara_stand_077",new Vector3(0,-260,0) },
		{"chara_stand_077_2", new Vector3(0, -150, 0)},
		{"chara_stand_077_3", new Vector3(20, -200, 0) },
		{"chara_stand_077_6", new Vector3(33, -364, 0) },
		{"chara_stand_077_11", new Vector3(0,-250,0) },
		{"chara_stand_078", new Vector3(0, -365, 0) },
		{"chara_stand_078_2", new Vector3(-33, -200, 0) },
		{"chara_stand_078_3", new Vector3(0, -220, 0) },
		{"chara_stand_078_6", new Vector3(0, -264, 0) },
		{"chara_stand_078_12", new Vector3(0, -264, 0) },
		{"chara_stand_079", new Vector3(0, -315, 0) },
		{"chara_stand_079_2", new Vector3(0,-63,0) },
		{"chara_stand_079_3", new Vector3(0,-115,0) },
		{"chara_stand_079_6", new Vector3(0,-140,0) },
		{"chara_stand_079_8", new Vector3(0,-230,0) },
		{"chara_stand_168",new Vector3(203,-364,0) },
		{"chara_stand_168_8", new Vector3(0, -170, 0) },
		{"chara_stand_168_10", new Vector3(0,-170,0) },
		{"chara_stand_168_12", new Vector3(0, -370, 0) },
	};

	/// <summary>
	/// A zero offset, the default, keeps the previously stored offset. Otherwise customOffset
	/// replaces it, and the object moves from its current local position to that position plus the
	/// offset.
	/// </summary>
	public void MoveAndFit(float delay = 0, Vector3 customOffset = default(Vector3))
	{
		if (customOffset != default(Vector3))
		{
			offset = customOffset;
		}
		MoveAndFit(transform.localPosition, transform.localPosition + offset, delay);
	}

	/// <summary>
	/// Voice playback waits until the fit animation has finished.
	/// </summary>
	protected override void OnCompleteFit()
	{
		StartCoroutine(PlayVoice());
	}

	public System.Collections.IEnumerator PlayVoice(float wait = 0)
	{
		// Must be run with StartCoroutine; the wait applies only when a voice key is set.
		if (m_voiceSituationKey != string.Empty)	// ボイスがセットされてたら
		{
			yield return new WaitForSeconds(wait);

			bool voiceAvailable = true;
			if (voiceAvailable)
			{
				string fileName = FileName.GetVoiceFileStr(m_voiceSituationKey, _unit_id);
				Pritevo.Utility.NotEditor.Debug.Log(fileName + "を再生");
				Pritevo.Utility.SingletonMonoBehaviour<AudioManager>.Instance.playVoiceFile(fileName, -1, -1);
			}
		}
		// Cleared whether or not a voice played.
		MyPageMenu.voiceFlagAbsolute = false;
	}

	public override void MoveAndDestroy(float delay = 0)
	{
		// Moves by the same stored offset used by MoveAndFit.
		MoveAndDestroy(transform.localPosition + offset, delay);
	}

	/// <summary>
	/// Button-fade state used only by Update.
	/// </summary>
	private float targetAlpha;
	private float alphaTimer;
	private Vector3 oldBasePosition;
	private GameObject _imageObj;

	void Update()
	{
		if (!_loaded)
		{
			return;
		}

		// Moving at least one unit since the last frame counts as activity and restarts the
		// two-second timer.
		if ((oldBasePosition - imageBase.transform.localPosition).magnitude >= 1 || _loadError)
		{
			// 動いてる時
			targetAlpha = 1;
			alphaTimer = 2;
		}
		else if (alphaTimer <= 0)
		{
			// タイマーが切れた時
			targetAlpha = 0;
		}
		alphaTimer -= Time.deltaTime;

		// Alpha moves by at most 0.1 per frame, so a full fade from 1 to 0 takes ten frames once
		// the timer has run out.
		_butttonWidget.alpha = Mathf.MoveTowards(_butttonWidget.alpha, targetAlpha, 0.1f);

		// Stored for the next frame's movement check.
		oldBasePosition = imageBase.transform.localPosition;
	}

	// 戻る処理
	public void Press()
	{
		// MyPage
		if (GameManager.cur_page.Equals(GameManager.PAGE.MYPAGE) && GameManager.resulting != true)
		{
			// Only the MyPage and Deck pages are handled, and nothing happens while
			// GameManager.resulting is true. The menu is found by its GameObject name.
			GameObject.Find("MyPageMenu").GetComponent<MyPageMenu>().EndCharacterViewer();
		}
		// Deck
		else if (GameManager.cur_page.Equals(GameManager.PAGE.DECK) && GameManager.resulting != true)
		{
			GameObject.Find("DeckMenu").GetComponent<DeckMenu>().EndCharacterViewer();
		}
	}

	public void LongPress()
	{

	}
}

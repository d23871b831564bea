/*
 * Each MyUpdate call works out from GameManager state which part of the avatar home is showing,
 * then builds what that part needs and tears down the rest. The parts are the side button strip,
 * the large portrait of the deck leader with an optional voice line, the small in-game characters
 * of the current deck, the info and present view containers over a half-dark backdrop, and a
 * full-screen character viewer. The navigation methods never change the layout directly. They run
 * short coroutines that fade a dark screen in, switch state (a tab node action or curHomeSub), and
 * let the next MyUpdate rebuild the screen. The darkScreen and goingToDetail fields are shared
 * between these coroutines and MyUpdate so that an overlay is not faded away in the middle of a
 * transition.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using Pritevo.Audio;
using Pritevo.Utility;
using System.Linq;
using System.Xml.Serialization;
using Debug = Pritevo.Utility.NotEditor.Debug;

/// <summary>
/// アバターホーム(マイページ)ポップメニュー
/// </summary>
public class MyPageMenu : PageHundler
{
	[SerializeField]
	GameObject mapPrefab;
	Map map;
	[SerializeField]
	GameObject charaImagePrefab;
	CharaImageOutgame charaImage;
	/// <summary>
	/// First grandchild of this object, cached in Awake; it slides in from the left on the home
	/// main view and out again everywhere else.
	/// </summary>
	Transform myPageButtons;
	/// <summary>
	/// Guards HideTmpContents so that repeated MyUpdate calls during the one-second slide-out don't
	/// restart the tween.
	/// </summary>
	bool movingMyPageButtons;
	/// <summary>
	/// Distance the strip sits off-screen: it slides from x = -200 to myPageButtonOrigin.x.
	/// </summary>
	float myPageButtonOffset = 200f;
	[SerializeField]
	GameObject infoViewPrefab;
	InfoView infoView;
	[SerializeField]
	GameObject presentViewPrefab;
	PresentView presentView;
	[SerializeField]
	ConfirmWindow window;
	[SerializeField]
	GameObject viewContainerPrefab;
	ViewContainer viewContainerForInfo;
	ViewContainer viewContainerForPresent;
	[SerializeField]
	Transform darkScreenLayer;
	[SerializeField]
	Transform darkScreenLayer2;
	[SerializeField]
	DeckMenu deckMenu;
	[SerializeField]
	TabView tabView;
	[SerializeField]
	GameObject darkScreenPrefab;
	/// <summary>
	/// One field serves two roles: the half-alpha backdrop behind the info and present views, and
	/// the fade overlay used by the transition coroutines.
	/// </summary>
	DarkScreen darkScreen;
	[SerializeField]
	CharaImageViewer charaImageViewerPrefab;
	CharaImageViewer charaImageViewer;
	/// <summary>
	/// Null means no small characters are placed. DisplayIngameCharacters creates it and
	/// DeleteIngameCharacters sets it back to null, so MyUpdate uses null as its test for placing
	/// them again.
	/// </summary>
	List<General> generalsInDisplay;
	Sub curSub;
	enum Sub
	{
		Info, Present, Home, Quest, Detail, NotInMypage
	}
	/// <summary>
	/// Changed only by the viewer coroutines; chooses between the normal home layout and the full
	/// character viewer.
	/// </summary>
	HomeSub curHomeSub;
	enum HomeSub
	{
		main, viewer
	}

	/// <summary>
	/// Consumed on first use: after one guaranteed voice it is reset, and later visits fall back to
	/// the 50% roll.
	/// </summary>
	public static bool voiceFlagAbsolute = false;//タイトルからの遷移で必ずボイスを鳴らすフラグ

	Transform mapBase;//マップの下地
    [SerializeField]
    Transform bgLayer;//背景レイヤー

	/// <summary>
	/// Only x is set, per screen mode in Awake; other screen modes keep 0.
	/// </summary>
	Vector3 myPageButtonOrigin = Vector3.zero;

	protected override void Awake()
	{

		base.Awake();
		myPageButtons = transform.GetChild(0).GetChild(0);
		myPageButtons.gameObject.SetActive(false);
		mapBase = bgLayer.GetChild(2);

		//ピンチシックオフセット
		//画面解像度チェック
		switch (GameManager.screenMode)
		{
			case GameManager.ScreenMode.SCREEN_4_3://4:3
				myPageButtonOrigin.x = 40f;//ピンチしない時に20.34
				if (GameObject.Find("TabBackButton"))
				{
					UISprite tabBackButtonSprite = GameObject.Find("TabBackButton").GetComponent<UISprite>();
					Debug.LogFormat("Anchor: {0}, {1}, {2}, {3}, {4}, {5}", tabBackButtonSprite.leftAnchor.relative, tabBackButtonSprite.leftAnchor.absolute, tabBackButtonSprite.leftAnchor.rect, tabBackButtonSprite.rightAnchor.relative, tabBackButtonSprite.rightAnchor.absolute, tabBackButtonSprite.rightAnchor.rect);
					// Moving both anchors by the same 20 shifts the button right without changing
					// its width.
					tabBackButtonSprite.leftAnchor.absolute += 20;
					tabBackButtonSprite.rightAnchor.absolute += 20;
				}
				if (GameObject.Find("SS5_Unit"))//武将を4:3用にオフセットをかける
				{
					Transform groundTrans = GameObject.Find("SS5_Unit").transform;
					groundTrans.localPosition = new Vector3(25, 0, 0);
				}
				break;
			case GameManager.ScreenMode.SCREEN_16_10://16:10
				myPageButtonOrigin.x = 10f;
				break;
		}

		// Looked up by name; MyUpdate reads its OtoshidamaInfo to decide whether to show the
		// otoshidama image.
		shopMenu = GameObject.Find("ShopMenu").GetComponent<ShopMenu>();
	}
	GameObject otoshidamaButton;
	protected override void Start()
	{
		base.Start();

		Transform common = myPageButtons.Find("OtoshidamaButton");
		// The Image child is what MyUpdate switches on, not the button object itself.
		otoshidamaButton = common.Find("Image").gameObject;
	}

	private ShopMenu shopMenu;

	protected override bool CheckDisplayFlag()
	{
		if(GameManager.cur_page == GameManager.PAGE.MYPAGE)
		{
            return true;
		}
		return false;
	}
	protected override void ActivateContents(bool key)
	{

	}

	public override void MyUpdate()
	{
		base.MyUpdate();

		// While any of these global states is set, nothing is shown or hidden, so the current
		// layout stays frozen.
		if (GameManager.corresponding || GameManager.resulting || GameManager.inTutorial || GameManager.inOmikuji)
			return;

		// Waits for the small-character preload: while outgameUnitView is still processing, the
		// whole update is skipped. Once it finishes, isReady is set so this check passes from then
		// on.
		if (outgameScene.isReady == false)//先読みしてなければ実行しない
		{
			if (outgameUnitView.isProcess())
			{
				Debug.Log("ちびキャラ先読み完了まち。。。");
				return;
			}
			else
			{
				Debug.Log("■■■ ちびキャラ先読み完了！ ■■■");
				outgameScene.isReady = true;
			}
		}

        if (GameManager.inUserPolicyWindow)
        {
            return;
        }

        
		// Recomputed on every call, so any change to the page or directory name is picked up on
		// the next update.
		curSub = AnalyzeSubPage();

        switch (curSub)
        {
			case Sub.Home:
                switch (curHomeSub)
                {
					case HomeSub.main:
						#region 表示
						// Closing the other views first keeps returning from Info, Present or the
						// viewer from leaving them on screen.
						if (viewContainerForInfo != null)
							viewContainerForInfo.MoveAndDestroy(true);
						if (viewContainerForPresent != null)
							viewContainerForPresent.MoveAndDestroy(true);
						if(charaImageViewer != null)
						{
							charaImageViewer.MoveAndDestroy(0);
							charaImageViewer = null;
						}
						// Characters are placed once and stay until another sub-page removes them.
						if (generalsInDisplay == null)
						{
							DisplayIngameCharacters();
						}
						// The strip is only activated when inactive, so the slide-in from -200 to
						// the origin over one second runs once per return to home.
						if (myPageButtons.gameObject.activeInHierarchy == false)
						{
							myPageButtons.gameObject.SetActive(true);
							myPageButtons.localPosition = new Vector3(-myPageButtonOffset, 0f);
							myPageButtons.DOLocalMoveX(myPageButtonOrigin.x, 1f);
						}

						//おとしだま受取

						if(shopMenu.OtoshidamaInfo != null)
						{
							otoshidamaButton.gameObject.SetActive(true);
						}

						// The leader is the first general of the current deck; it stays null when
						// there are no decks or the deck is empty.
						General general_2 = null;
						if (GameManager.m_player.decks.Count > 0)
							general_2 = GameManager.m_player.decks[GameManager.m_player.curDeckIndex].generals.Count > 0 ? GameManager.m_player.decks[GameManager.m_player.curDeckIndex].generals[0] : null;
						
						// Created once and placed at (105, -4) relative to menuRoot.
						if (charaImage == null)
						{
							charaImage = Instantiate(charaImagePrefab).GetComponent<CharaImageOutgame>();
							GameManager.AdjustForUI(charaImage.transform, menuRoot.transform, new Vector3(105f, -4f));
							charaImage.MoveAndFit();
						}
						if (general_2 != null)
						{
							// Only when the leader's unit id differs from the image shown, so the
							// voice roll and image refresh happen once per leader change and not
							// on every update.
							if (charaImage.imageIdx != general_2.unit_data.unit_id)
							{
								#region ボイス演出

								bool img;
								string prefix = string.Empty;
								bool playVoice = false;

								if (voiceFlagAbsolute)
								{
									playVoice = true;
									voiceFlagAbsolute = false;
									Debug.Log("タイトルからの遷移で必ずボイス");
								}
								else
								{
									// Integer Random.Range excludes the upper bound, so this
									// yields 0 or 1, a 50% chance.
									playVoice = Random.Range(0, 2) == 0;
									Debug.Log("タイトル以外からの遷移で50%の確率でボイス：ボイス" + (playVoice ? "有り" : "無し"));
								}

								img = playVoice;
								if (img)
								{
									prefix = "home1";
									string str = string.Empty;
									//友好度：ボイス一覧
									//50Under	通常
									//50Over	複数＋友好度
									//75Over	複数＋友好度
									//90Over	複数＋友好度
									int randeomType = 0;
									// Below 50 friendliness the base voice is always used. At 50
									// or more, types 0, 1 and 2 each have a one-in-three chance,
									// and type 2 then picks a tier by friendliness. For example,
									// friendly 80 with type 2 fails the 90 test, passes the 75
									// test, and gets home_lv2 with the prefix homeLv2.
									if (general_2.unit_data.friendly >= 50)
									{
										randeomType = Random.Range(0, 3);
									}

									if (randeomType == 0)
									{
										Debug.Log("基本ボイス");
										str = general_2.GetSerifuString(General.SerifuType.home_nornal);
									}
									else if(randeomType == 1)
									{
										Debug.Log("ボイスバリエーション２");
										prefix = "home2";
										str = general_2.GetSerifuString(General.SerifuType.home_2);
									}
									else if (general_2.unit_data.friendly >= 90)
									{
										Debug.Log("ボイスLv3");
										str = general_2.GetSerifuString(General.SerifuType.home_lv3);
										prefix = "homeLv3";
									}
									else if (general_2.unit_data.friendly >= 75)
									{
										Debug.Log("ボイスLv2");
										str = general_2.GetSerifuString(General.SerifuType.home_lv2);
										prefix = "homeLv2";
									}
									else
									{
										Debug.Log("ボイスLv1");
										str = general_2.GetSerifuString(General.SerifuType.home_lv1);
										prefix = "homeLv1";
									}
									// The resolved file name only feeds the log below.
									var file_name = FileName.GetVoiceFileStr(prefix, general_2.unit_data.unit_id);
									Debug.LogFormat("セリフ表示: {0}, {1}, {2}", general_2.unit_data.unit_id, file_name, str);
									StartCoroutine(charaImage.SetSaying(str, 3));
								}
								#endregion

								// The prefix carries the chosen voice set into SetImage, or stays
								// empty when no voice was rolled.
								charaImage.SetImage(general_2.unit_data.unit_id, general_2.name, prefix, true, 1); // 拡大表示
								charaImage.SetLoveMeter();
							}
						}

						// While goingToDetail is set, a transition coroutine owns the overlay, so
						// it is not faded out here.
						if (darkScreen != null && goingToDetail == false)
						{
							darkScreen.FadeInAndDelete();
						}
						#endregion
						break;
					// Viewer mode builds the viewer once from the leader and clears every home
					// element, including the portrait and the small characters.
					case HomeSub.viewer:
						General general_3 = null;
						if (GameManager.m_player.decks.Count > 0)
							general_3 = GameManager.m_player.decks[GameManager.m_player.curDeckIndex].generals.Count > 0 ? GameManager.m_player.decks[GameManager.m_player.curDeckIndex].generals[0] : null;
						if (charaImageViewer == null)
						{
							charaImageViewer = Instantiate(charaImageViewerPrefab).GetComponent<CharaImageViewer>();
							GameManager.AdjustForUI(charaImageViewer.transform, menuRoot.transform, Vector3.zero);
							charaImageViewer.MoveAndFit();
							charaImageViewer.SetImage(general_3.unit_data.unit_id, general_3.name);
						}
						if (viewContainerForInfo != null)
							viewContainerForInfo.MoveAndDestroy(true);
						if (viewContainerForPresent != null)
							viewContainerForPresent.MoveAndDestroy(true);
						if (generalsInDisplay != null)
						{
							DeleteIngameCharacters();
						}
						if (charaImage != null)
						{
							charaImage.MoveAndDestroy(0f);
						}
						if (myPageButtons.gameObject.activeInHierarchy)
						{
							HideTmpContents();
						}
						break;
                }
				break;
			// The quest page hides everything and fades out any overlay without the goingToDetail
			// check.
			case Sub.Quest:
				#region メニューを非表示
				if (viewContainerForInfo != null)
					viewContainerForInfo.MoveAndDestroy(true);
				if (viewContainerForPresent != null)
					viewContainerForPresent.MoveAndDestroy(true);
				if (generalsInDisplay != null)
				{
					DeleteIngameCharacters();
				}
				if (charaImage != null)
				{
					charaImage.MoveAndDestroy(0f);
				}
				if (myPageButtons.gameObject.activeInHierarchy)
				{
					HideTmpContents();
				}
				if (darkScreen != null)
				{
					darkScreen.FadeInAndDelete();
				}
				#endregion
				break;
			// Present and Info mirror each other: close the other container, build this one once
			// 42 units up, then add a half-alpha backdrop at widget depth 42 on the second dark
			// layer.
			case Sub.Present:
				if (viewContainerForInfo != null)
					viewContainerForInfo.MoveAndDestroy(true);
				if (viewContainerForPresent == null)
				{
					viewContainerForPresent = Instantiate(viewContainerPrefab).GetComponent<ViewContainer>();
					GameManager.AdjustForUI(viewContainerForPresent.transform, transform, Vector3.up * 42f);
					viewContainerForPresent.MoveAndFit(0f);
					presentView = Instantiate(presentViewPrefab).GetComponent<PresentView>();
					GameManager.AdjustForUI(presentView.transform, viewContainerForPresent.transform);
					presentView.Init();
				}
                if(darkScreen == null)
                {
                    darkScreen = Instantiate(darkScreenPrefab).GetComponent<DarkScreen>();
                    darkScreen.transform.SetParent(darkScreenLayer2);
                    darkScreen.transform.localPosition = Vector2.zero;

                    darkScreen.m_alpha = 0.5f;
			
			        UIWidget widget = darkScreen.GetComponent<UIWidget>();
			        widget.depth = 42;
                }
				break;
			case Sub.Info:
				if (viewContainerForPresent != null)
					viewContainerForPresent.MoveAndDestroy(true);
				if (viewContainerForInfo == null)
				{
					viewContainerForInfo = Instantiate(viewContainerPrefab).GetComponent<ViewContainer>();
					GameManager.AdjustForUI(viewContainerForInfo.transform, transform, Vector3.up * 42f);
					viewContainerForInfo.MoveAndFit(0f);
					infoView = Instantiate(infoViewPrefab).GetComponent<InfoView>();
					GameManager.AdjustForUI(infoView.transform, viewContainerForInfo.transform);
					infoView.Init();
				}
                if (darkScreen == null)
                {
                    darkScreen = Instantiate(darkScreenPrefab).GetComponent<DarkScreen>();
                    darkScreen.transform.SetParent(darkScreenLayer2);
                    darkScreen.transform.localPosition = Vector2.zero;

                    darkScreen.m_alpha = 0.5f;

                    UIWidget widget = darkScreen.GetComponent<UIWidget>();
                    widget.depth = 42;
                }
				break;
			case Sub.Detail:
			case Sub.NotInMypage:
			default:
				if (viewContainerForInfo != null)
					viewContainerForInfo.MoveAndDestroy(true);
				if (viewContainerForPresent != null)
					viewContainerForPresent.MoveAndDestroy(true);
				if (charaImage != null)
				{
					charaImage.MoveAndDestroy(0f);
				}
				if (myPageButtons.gameObject.activeInHierarchy)
				{
					HideTmpContents();
				}
				if (generalsInDisplay != null)
				{
					DeleteIngameCharacters();
				}
				if (darkScreen != null && goingToDetail == false)
				{
					darkScreen.FadeInAndDelete();
				}
				break;
		}
	}

	/// <summary>
	/// Snapping to the origin first makes the slide always cover the full 200 units; the strip is
	/// deactivated and the guard cleared only when the tween completes.
	/// </summary>
	void HideTmpContents()
	{
		if (movingMyPageButtons)
			return;
		movingMyPageButtons = true;
		myPageButtons.localPosition = myPageButtonOrigin;
		var targetPosition = myPageButtons.localPosition + new Vector3(-myPageButtonOffset, 0f);
		myPageButtons.DOLocalMoveX(targetPosition.x, 1f)
			.OnComplete(() =>
				{
					myPageButtons.gameObject.SetActive(false);
					movingMyPageButtons = false;
				});
	}

	public void DeleteMap()
	{
		if(map != null)
		{
			// Slides the map out to x = -720.
			map.MoveAndDestroy(new Vector3(-720, 0), 0);
		}
	}

	/// <summary>
	/// Places the small characters in one or two rows. rowNum is how many go in the back row: none
	/// for 1 or 2 generals (single row), 1 for 3, and 2 for 4 or more.
	/// </summary>
	void DisplayIngameCharacters()
	{
		if (GameManager.m_player.decks.Count == 0)
			return;

		// add character image
		if (outgameUnitView == null)
		{
			outgameUnitView = GameObject.Find("UnitRoot").GetComponent<Pritevo.Outgame.OutgameUnitView>();
		}

		Deck curDeck = GameManager.m_player.decks[GameManager.m_player.curDeckIndex];
		int genCount = curDeck.generalCount;
		if (genCount <= 0)
			return;

		// 配置プランを決める
		generalsInDisplay = new List<General>();
		int rowNum = 0;
		if (genCount == 3)
		{
			rowNum = 1;
		}
		else if (genCount >= 4)
		{
			rowNum = 2;
		}

		Vector3 startPos = new Vector3(-3.5f, -2.1f);		// (1行目)最初のキャラを置く位置
		Vector3 distance = new Vector3(1.8f, 2.2f);			// キャラとキャラの間のXY方向それぞれの距離
		Vector3 centering = new Vector3(0, 0);				// 各行ごとにキャラを中央寄せしていく時の移動量

		switch (genCount)
		{
			case 1:
				break;
			case 2:
				// Two generals are shifted left by half a spacing; 3 to 5 are shifted left one
				// spacing and up half a row, so both rows centre around the original start.
				centering.x = -distance.x * 0.5f;
				break;
			case 3:
			case 4:
			case 5:
				centering.x = -distance.x;
				centering.y = distance.y * 0.5f;
				break;
		}
		startPos += centering;

		outgameUnitView.setDispPosition(false);

		// 表示
		int i = 0;
		foreach (var general in curDeck.generals)
		{
			if (general.isEmpty)
				continue;

			generalsInDisplay.Add(general);

			// 表示位置決め
			int weaponId = general.weapon != null ? general.weapon.mdItem.id : 0;
			int itemId = general.armor != null ? general.armor.item_data.item_id : 0;
			float x = startPos.x;
			float y = startPos.y;
			if (rowNum >= 1)
			{
				// Back-row slots are i = 0 for three generals and i = 0–1 for four or more. For 4
				// generals startPos becomes (-5.3, -1.0): slots 0 and 1 go to x -4.4 and -2.6 at y
				// -1.0, and slots 2 and 3 go to the same x values at y -3.2.
				if ((genCount == 3 && i == 0) || (genCount >= 4 && i <= 1))
				{
					if(genCount == 3)
					x = startPos.x + distance.x;
					else
						x = startPos.x + distance.x * i + distance.x * 0.5f;
				}
				else
				{
					if (genCount >= 5)
						x = startPos.x + distance.x * (i - rowNum);
					else
						x = startPos.x + distance.x * (i - rowNum) + distance.x * 0.5f;

					y = startPos.y - distance.y;
				}
			}
			else
			{
				x = startPos.x + distance.x * i;
			}

			// 表示
			outgameUnitView.addCharacter(general.unit_data.unit_id, x, y, true, weaponId, itemId);
			outgameUnitView.playAnime(general.unit_data.unit_id, "Idle");
			// i counts only non-empty generals, so empty slots don't leave gaps.
			i++;
		}
	}
	void DeleteIngameCharacters()
	{
		if (generalsInDisplay.Count <= 0)
			return;

		foreach (var general in generalsInDisplay)
		{
			// Characters are removed by unit id, matching how addCharacter registered them.
			outgameUnitView.delCharacter(general.unit_data.unit_id);
		}
		generalsInDisplay.Clear();
		generalsInDisplay = null;
	}

	public void GotoGeneralDetail()
	{
		General selectedGeneral = null;
		if (GameManager.m_player.decks.Count > 0)
			selectedGeneral = GameManager.m_player.decks[GameManager.m_player.curDeckIndex].generals.Count > 0 ? GameManager.m_player.decks[GameManager.m_player.curDeckIndex].generals[0] : null;
		if (selectedGeneral == null)
			return;
		// The detail screen needs the leader's position in the general box; IndexOf gives -1 when
		// the leader isn't there, which the range check below rejects.
		int selectedIndex = GameManager.m_player.general_box.IndexOf(selectedGeneral);
		Debug.LogFormat("GotoGeneralDetail: {0}, {1}, {2}", GameManager.m_player.decks[GameManager.m_player.curDeckIndex].generals.Count, selectedIndex, selectedGeneral);
		if (selectedIndex < 0 || selectedIndex >= GameManager.m_player.general_box.Count)
		{
			Debug.LogWarning("武将が見つかりません。: " + selectedIndex);
			return;
		}
		SingletonMonoBehaviour<AudioManager>.Instance.playSE(FileName.se["accept"]);
		StartCoroutine(DarkOutAndGotoGeneralDetail(selectedIndex));
	}
	/// <summary>
	/// goingToDetail is raised right after the fade starts so MyUpdate keeps the overlay through
	/// the page switch. The GeneralDetail node opens at the 0.25 s mark, deckMenu then darkens in
	/// with the box index, and the flag clears 0.25 s later.
	/// </summary>
	IEnumerator DarkOutAndGotoGeneralDetail(int boxIndex)
	{
		darkScreen = Instantiate(darkScreenPrefab).GetComponent<DarkScreen>();
		darkScreen.transform.SetParent(darkScreenLayer2);
		darkScreen.FadeOutAndSet(null, 0.25f);
		goingToDetail = true;
		yield return new WaitForSeconds(0.25f);
		tabView.ExecuteNodeAction("GeneralDetail", true, true);
		deckMenu.DarkInForShowGeneralDetail(boxIndex);
		yield return new WaitForSeconds(0.25f);
		goingToDetail = false;
	}


	public void GotoCharacterViewer()
	{
		General selectedGeneral = null;
		if (GameManager.m_player.decks.Count > 0)
			selectedGeneral = GameManager.m_player.decks[GameManager.m_player.curDeckIndex].generals.Count > 0 ? GameManager.m_player.decks[GameManager.m_player.curDeckIndex].generals[0] : null;
		if (selectedGeneral == null)
			return;
		// The index is only used to validate that the leader exists in the box; the viewer itself
		// reads the leader in MyUpdate.
		int selectedIndex = GameManager.m_player.general_box.IndexOf(selectedGeneral);
		Debug.LogFormat("GotoCharacterViewer: {0}, {1}, {2}", GameManager.m_player.decks[GameManager.m_player.curDeckIndex].generals.Count, selectedIndex, selectedGeneral);
		if (selectedIndex < 0 || selectedIndex >= GameManager.m_player.general_box.Count)
		{
			Debug.LogWarning("武将が見つかりません。: " + selectedIndex);
			return;
		}
		SingletonMonoBehaviour<AudioManager>.Instance.playSE(FileName.se["accept"]);
		StartCoroutine(DarkOutAndGotoCharacterViewer());
	}

	public void EndCharacterViewer()
	{
		SingletonMonoBehaviour<AudioManager>.Instance.playSE(FileName.se["accept"]);
		// Unlike the other coroutines this path leaves goingToDetail false, so once curHomeSub
		// returns to main, the home branch of MyUpdate fades the overlay away.
		StartCoroutine(DarkOutAndGotoHome());
	}

	//タブの黒背景
	void SetTabBG(bool visible)
	{
		//背景のタブ表示
		var parentTrans = transform.parent;
		// Looked up by name under the parent on every call; the name must exist there.
		GameObject tabBG = parentTrans.FindChild("TabBG").gameObject;
		tabBG.SetActive(visible);
	}

	//ステータス
	void SetStatus(bool visible)
	{
		var parentTrans = transform.parent;
		GameObject status = parentTrans.FindChild("StatusLayer").gameObject;
		status.SetActive(visible);
	}
	void SetStatusDepth(int depth)
	{
		var parentTrans = transform.parent;
		GameObject status = parentTrans.FindChild("StatusLayer").gameObject;
		UIPanel panel = status.GetComponent<UIPanel>();
		// Sets the status panel's UIPanel depth; the viewer coroutines switch it between 69 and
		// 70.
		panel.depth = depth;
	}

	/// <summary>
	/// The status depth is lowered to 69 before the fade. At the 0.25 s mark the tab background and
	/// status are hidden and curHomeSub switches, which MyUpdate turns into the viewer. After
	/// another 0.25 s the overlay fades and is released.
	/// </summary>
	IEnumerator DarkOutAndGotoCharacterViewer()
	{
		// dark out
		darkScreen = Instantiate(darkScreenPrefab).GetComponent<DarkScreen>();
		darkScreen.transform.SetParent(darkScreenLayer);
		darkScreen.FadeOutAndSet(null, 0.25f);
		goingToDetail = true;
		SetStatusDepth(69);
		yield return new WaitForSeconds(0.25f);
        SetTabBG(false);
		SetStatus(false);
		curHomeSub = HomeSub.viewer;

		yield return new WaitForSeconds(0.25f);

		darkScreen.FadeInAndDelete();
		darkScreen = null;
		goingToDetail = false;

	}
	IEnumerator DarkOutAndGotoHome()
	{
		// dark out
		darkScreen = Instantiate(darkScreenPrefab).GetComponent<DarkScreen>();
		darkScreen.transform.SetParent(darkScreenLayer);
		darkScreen.FadeOutAndSet(null, 0.25f);
		yield return new WaitForSeconds(0.25f);
        SetTabBG(true);
		SetStatus(true);
		curHomeSub = HomeSub.main;

		yield return new WaitForSeconds(0.25f);
		// The depth is restored only after the second wait, once the status layer is visible
		// again.
		SetStatusDepth(70);
	}

	Sub AnalyzeSubPage()
	{
		// The quest page wins over any directory name; otherwise the directory decides, and only
		// MYPAGE with an unmatched name counts as Home. For example, MYPAGE with "Info" gives
		// Info.
		if (GameManager.cur_page == GameManager.PAGE.QUEST)
			return Sub.Quest;

		switch (GameManager.curDirectoryName.ToString())
		{
			case "Present":
				return Sub.Present;
			case "Info":
				return Sub.Info;
			case "DetailFromMypage":
				return Sub.Detail;
			default:
				if (GameManager.cur_page == GameManager.PAGE.MYPAGE)
					return Sub.Home;
				return Sub.NotInMypage;
		}
	}

	//おとしだま受け取りボタン
	public void PressOtoshidamaButton()
	{
		// Opens the Otoshidama node through the tab view; the arguments differ from the detail
		// navigation call.
		tabView.ExecuteNodeAction("Otoshidama", false, true);
	}

#region NAVIGATION

    //アウトゲームシーン
    public Pritevo.Outgame.OutgameScene outgameScene;

    //ちび武将コンポーネント
	public Pritevo.Outgame.OutgameUnitView outgameUnitView;

    /// <summary>
    /// Raised by the detail and viewer coroutines so MyUpdate doesn't fade their overlay early.
    /// </summary>
    bool goingToDetail = false;

#endregion
}

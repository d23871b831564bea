/*
 * Runs the gacha menu page. It fetches the gacha list through GameManager and builds a scrolling
 * carousel of GachaImageBase entries inside a ViewContainer, with left and right arrows. It also
 * opens a GachaWindow that confirms a single draw, a ten-draw or a zeni draw for the centred
 * entry. Each MyUpdate call maps GameManager.curDirectoryName to a Sub state and keeps the tab
 * buttons, background fade and flash effect in step. The Show coroutines load effect prefabs from
 * an asset bundle, lay out mirror effects by rarity and pass them to a result display.
 * InGachaResult, InGachaExpression and the null state of each display object tell MyUpdate what to
 * restore afterwards.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static CorrespondenceManager;
using Pritevo.Audio;
using Pritevo.MasterDataManager;
using Pritevo.Utility;
using UnityEngine;

#endregion

public class GachaMenu : PageHundler
{
	/// <summary>
	/// The new modifier hides a Sub member inherited from PageHundler. MyUpdate sets curSub from
	/// strToSub and falls back to None for any directory name that is not mapped.
	/// </summary>
	private new enum Sub
	{
		RalmerexGacha,
		NewGeneralDetail,
		GachaExpression,
		None
	}

	private List<GameObject> effect_gachaResult = new List<GameObject>();

	/// <summary>
	/// The free tab and paid tab directories map to the same state, so switching between them keeps
	/// the carousel page up. NewGeneralDetail is the page that shows a newly obtained general.
	/// </summary>
	private readonly Dictionary<string, Sub> strToSub = new Dictionary<string, Sub>
	{
		{"Gacha", Sub.RalmerexGacha},
		{"PayGacha", Sub.RalmerexGacha},
		{"NewGeneralDetail", Sub.NewGeneralDetail}
	};

	/// <summary>
	/// Raw list from the server. Read it through the gachas property, which filters it while the
	/// tutorial is incomplete.
	/// </summary>
	private List<StGacha> m_gachas = new List<StGacha>();

	[SerializeField]
	private GameObject viewContainerPrefab;

	private ViewContainer viewContainer;

	private GameObject gachaView;

	[SerializeField]
	private GameObject arrowsPrefab;

	private GameObject arrows;

	private UIButton leftArrow;

	private UIButton rightArrow;

	[SerializeField]
	private GameObject gachaImageBasePrefab;

	private GachaImageBase gachaImageBase;

	private GameObject ralmerexFlash;

	[SerializeField]
	private GameObject gachaWindowPrefab;

	private GachaWindow gachaWindow;

	[SerializeField]
	private GameObject newGeneralExpressionPrefab;

	private NewGeneralExpression newGeneralExpression;

	[SerializeField]
	private GameObject newGeneralExpression10Prefab;

	private NewGeneralExpression10 newGeneralExpression10;

	[SerializeField]
	private GameObject newArmorExpressionPrefab;

	private NewArmorExpression newArmorExpression;

	[SerializeField]
	private GameObject newArmorExpression10Prefab;

	private NewArmorExpression10 newArmorExpression10;

	[SerializeField]
	private GameObject detailWindowPrefab;

	private GeneralDetailWindow detailWindow;

	[SerializeField]
	private GameObject darkScreenPrefab;

	private DarkScreen darkScreen;

	/// <summary>
	/// Set while a dark-screen fade is pending with DeleteDetailWindow as its callback. It stops
	/// MyUpdate from starting a second fade on each call while the detail window still exists.
	/// </summary>
	private bool deleteDetailIsProccessing;

	private GameObject effect_gachaOpen;

	[SerializeField]
	private GameObject windowPrefab;

	private ConfirmWindow window;

	[SerializeField]
	private GameObject gachaItemDisplayPrefab;

	private GachaItemDisplay gachaItemDisplay;

	[SerializeField]
	private GameObject gachaItemDisplay10Prefab;

	private GachaItemDisplay10 gachaItemDisplay10;

	private BoxCollider mask;

	/// <summary>
	/// True from the moment an effect prefab finishes loading until MyUpdate finds effect_gachaOpen
	/// gone; at that point the Mask collider is switched off again.
	/// </summary>
	private bool InGachaExpression;

	/// <summary>
	/// True while a result display is up. MyUpdate uses it to restore the tabs, status layer and
	/// carousel once every display object is gone.
	/// </summary>
	private bool InGachaResult;

	[SerializeField]
	private SpriteRenderer bg;

	/// <summary>
	/// Fade level of bg. Each MyUpdate call raises or lowers it by twice the frame time, so a full
	/// fade takes about half a second.
	/// </summary>
	private float alpha;

	[SerializeField]
	private Sprite gacha_bg;

	private GameObject statusLayer;

	private GameObject tabBG;

	[SerializeField]
	private Transform ss5View;

	[SerializeField]
	private Transform ss5View_unit;

	[SerializeField]
	private Transform announceLayer;

	[SerializeField]
	private Transform darkScreenLayer2;

	[SerializeField]
	private Transform darkScreenLayer3;

	/// <summary>
	/// Stops MyUpdate from starting LoadGachaFlash again while a load is running. If the asset
	/// request comes back null, the flag stays true and no further load is started.
	/// </summary>
	private bool isLoadingGachaFlash;

	private SpriteRenderer bg_gacha;

	[SerializeField]
	private Sprite bgGachaSprite_gold;

	[SerializeField]
	private Sprite bgGachaSprite_blue;

	private Sub curSub;

	/// <summary>
	/// Set by CheckTryGacha10 and CheckTryZeniGacha. TabViewUpdate reads the armor flag for
	/// carousel index 0 and the other flag for every other index.
	/// </summary>
	private bool gacha10RalmerexVisible;

	private bool gacha10ArmorVisible;

	private bool zenigachaRalmerexVisible;

	private bool zenigachaArmorVisible;

	/// <summary>
	/// Latches on entry to the gacha state so the list is fetched once per visit. MyUpdate clears
	/// it in every other state.
	/// </summary>
	private bool _IsGachaMenu;

	/// <summary>
	/// Last object reported by UICenterOnChild. OnCenter compares against it so the sound and arrow
	/// updates happen only when the centred entry changes.
	/// </summary>
	private GameObject lastCenter;
	/// <summary>
	/// gacha_type codes carried in StGacha. The arrays below turn a carousel index into a code.
	/// Index 0 is the armor variant and index 1 the other one in every array, and the ten-draw
	/// array adds paid codes at indices 2 and 3.
	/// </summary>
	public const int PAY_ARMOR_GACHA10 = 8;
	public const int PAY_RALMEREX_GACHA10 = 7;
	public const int ZENI_ARMOR_GACHA = 6;
	public const int ZENI_RALMEREX_GACHA = 5;
	public const int ARMOR_GACHA10 = 4;
	public const int RALMEREX_GACHA10 = 3;
	public const int ARMOR_GACHA = 2;
	public const int RALMEREX_GACHA = 1;
	private int[] gachaTypeIndex = { ARMOR_GACHA, RALMEREX_GACHA };
	private int[] gacha10TypeIndex = { ARMOR_GACHA10, RALMEREX_GACHA10, PAY_ARMOR_GACHA10, PAY_RALMEREX_GACHA10 };
	private int[] zenigachaTypeIndex = { ZENI_ARMOR_GACHA, ZENI_RALMEREX_GACHA };

	/// <summary>
	/// Effect prefabs by slot. The expression coroutines use slot 0 for the opening effect and slot
	/// 1 for the result mirror.
	/// </summary>
	private GameObject[] _prefabList = new GameObject[5];

	private Texture2D[] _textureList = new Texture2D[3];

	/// <summary>
	/// Results of the latest draw, set by the Show coroutines and read by the result displays. The
	/// single-draw log marks a draw as new when newGeneral is non-null.
	/// </summary>
	public General newGeneral { get; set; }
	public Item newItem { get; set; }
	public List<Item> newItems { get; set; }
	public List<int> isNewItems { get; set; }
	public List<General> newGenerals { get; set; }

	/// <summary>
	/// Looks up scene objects by name, so Mask, StatusLayer and BGImageGacha must exist when Start
	/// runs. The gacha list request is sent last.
	/// </summary>
	protected override void Start()
	{
		base.Start();
		mask = GameObject.Find("Mask").GetComponent<BoxCollider>();
		statusLayer = GameObject.Find("StatusLayer");

		bg_gacha = GameObject.Find("BGImageGacha").GetComponent<SpriteRenderer>();
		GetGachaList();
	}

	public void GetGachaList()
	{
		NotEditor.Debug.Log("GetGachaList: " + DateTime.Now);
		var gameManager = GameObject.Find("Main Camera").GetComponent<GameManager>();

		// The list arrives through the callback. Until then m_gachas keeps its previous contents,
		// which is an empty list on first load.
		gameManager.GetGachaList(res => UpdatGachaList(res));
	}

	/// <summary>
	/// Sets the ten-draw button visibility from whether the filtered list holds the free ten-draw
	/// codes 3 and 4. The paid codes 7 and 8 do not affect these flags.
	/// </summary>
	private void CheckTryGacha10()
	{
		var gacha10Ralmerex = gachas.Find(tmp => tmp.gacha_type == RALMEREX_GACHA10);
		if(gacha10Ralmerex == null)
		{
			// この値をfalseにすると、10連ガチャボタンの表示がされない。
			gacha10RalmerexVisible = false;
		}
		else
		{
			gacha10RalmerexVisible = true;
		}

		var gacha10Armor = gachas.Find(tmp => tmp.gacha_type == ARMOR_GACHA10);
		if(gacha10Armor == null)
		{
			// この値をfalseにすると、10連ガチャボタンの表示がされない。
			gacha10ArmorVisible = false;
		}
		else
		{
			gacha10ArmorVisible = true;
		}
	}

	/// <summary>
	/// Works like CheckTryGacha10 but looks for the zeni codes 5 and 6.
	/// </summary>
	private void CheckTryZeniGacha()
	{
		var gachaRalmerex = gachas.Find(tmp => tmp.gacha_type == ZENI_RALMEREX_GACHA);
		if(gachaRalmerex == null)
		{
			// この値をfalseにすると、銭ガチャボタンの表示がされない。
			zenigachaRalmerexVisible = false;
		}
		else
		{
			zenigachaRalmerexVisible = true;
		}

		var gachaArmor = gachas.Find(tmp => tmp.gacha_type == ZENI_ARMOR_GACHA);
		if(gachaArmor == null)
		{
			// この値をfalseにすると、銭ガチャボタンの表示がされない。
			zenigachaArmorVisible = false;
		}
		else
		{
			zenigachaArmorVisible = true;
		}
	}

	private void UpdatGachaList(GachaList res)
	{
		// On a non-zero error number, the previous list and visibility flags are kept unchanged.
		if(res.err_no != 0)
		{
			NotEditor.Debug.LogError("ガチャ情報を更新できません。: " + res);
			return;
		}

		gachas = res.gachas;

		// Visibility is recomputed after every successful refresh because a new list can change
		// which draw types are offered.
		CheckTryGacha10();
		CheckTryZeniGacha();
	}

	/// <summary>
	/// A null backing list yields a fresh empty list. Until the saved tutorial flag is true, only
	/// entries flagged isTutorial are exposed, so a position in gachas can differ from the same
	/// position in m_gachas.
	/// </summary>
	private List<StGacha> gachas
	{
		get
		{
			if(m_gachas == null)
			{
				NotEditor.Debug.LogError("ガチャが見つかりません。: m_gachas");
				return new List<StGacha>();
			}

			var isTutorialComplete = FileController.Load<bool>("tutorialComplete0630___");
			return isTutorialComplete ? m_gachas : m_gachas.FindAll(g => g.isTutorial);
		}
		set { m_gachas = value; }
	}

	/// <summary>
	/// The arrows are shown only when more than one entry is available; a count of 1 hides them.
	/// </summary>
	private bool manyGachas
	{
		get { return gachas.Count > 1; }
	}

	/// <summary>
	/// Each call resolves curSub, runs the base update and then handles the current state. After
	/// that it fades the background, releases the mask, restores views after a result and keeps the
	/// flash effect on the gacha image. The coroutines change the fields read here between calls,
	/// so each check sees the latest state.
	/// </summary>
	public override void MyUpdate()
	{
		// TabBG can appear after this page starts, so the lookup repeats until it succeeds.
		// TabViewUpdate and the result restore both dereference tabBG.
		if(tabBG == null)
		{
			GameObject go;
			// The assignment inside the condition relies on Unity's object-to-bool conversion, so
			// a missing object leaves tabBG null.
			if(go = GameObject.Find("TabBG"))
			{
				tabBG = go;
			}
		}

		curSub = strToSub.ContainsKey(GameManager.curDirectoryName.ToString())
			? strToSub[GameManager.curDirectoryName.ToString()]
			: Sub.None;
		base.MyUpdate();

		switch(curSub)
		{
			case Sub.RalmerexGacha:
				// Entry into the gacha state. The Check calls here use the list already held, and
				// the fetch callback repeats them once the new list arrives.
				if(!_IsGachaMenu)
				{
					GetGachaList();
					CheckTryGacha10();
					CheckTryZeniGacha();
					_IsGachaMenu = true;
				}

				TabViewUpdate();

				// A detail window that still exists in this state is removed behind a dark screen.
				// DeleteDetailWindow is passed as the fade's callback, and the processing flag
				// prevents a second fade.
				if(detailWindow != null)
				{
					if(deleteDetailIsProccessing)
					{
						break;
					}
					deleteDetailIsProccessing = true;
					darkScreen = Instantiate(darkScreenPrefab).GetComponent<DarkScreen>();
					darkScreen.transform.SetParent(announceLayer);
					darkScreen.transform.localPosition = Vector3.zero;
					darkScreen.transform.localScale = Vector3.one*3;
					darkScreen.FadeOutAndIn(DeleteDetailWindow, 0.25f, 0.25f, true);
				}
				break;

			// Leaving _IsGachaMenu false makes the list refetch when the page returns to the gacha
			// state.
			case Sub.NewGeneralDetail:
				_IsGachaMenu = false;
				break;

			// Every other state tears down the carousel, the confirm window and any detail window.
			case Sub.GachaExpression:
			case Sub.None:
			default:
				if(detailWindow != null)
				{
					detailWindow.Remove();
				}
				HideContent();
				_IsGachaMenu = false;
				break;
		}

		if(curSub != Sub.None)
		{
			// The gacha sprite is put back only when no expression or result display exists, so
			// the sprite is not reset while one is open.
			if(!bg.sprite.Equals(gacha_bg)
				&& gachaItemDisplay == null
				&& newGeneralExpression == null
				&& newArmorExpression == null
				&& newArmorExpression10 == null
				&& newGeneralExpression10 == null
				&& gachaItemDisplay10 == null)
			{
				bg.sprite = gacha_bg;
			}
			// Fades bg in while a gacha state is active and out otherwise. At 60 frames per second
			// alpha changes by about 0.033 per call and reaches 1 after about 30 calls.
			if(alpha < 1)
			{
				alpha += Time.deltaTime*2;
				var color = new Color(1, 1, 1, alpha);

				bg.color = color;
			}
		}
		else
		{
			if(alpha > 0)
			{
				alpha -= Time.deltaTime*2;
				var color2 = new Color(1, 1, 1, alpha);

				bg.color = color2;
			}
		}

		// Once effect_gachaOpen no longer exists, the Mask collider enabled by the Show coroutines
		// is disabled again.
		if(InGachaExpression && effect_gachaOpen == null)
		{
			InGachaExpression = false;
			mask.enabled = false;
		}

		// Restores the carousel page after a result. Every listed display object must be gone
		// (Unity null), and the arrows return only when more than one gacha is listed.
		if(InGachaResult
			&& gachaItemDisplay == null
			&& newGeneral == null
			&& newArmorExpression == null
			&& newArmorExpression10 == null
			&& newGeneralExpression10 == null
			&& gachaItemDisplay10 == null)
		{
			InGachaResult = false;
			tabBG.SetActive(true);
			statusLayer.SetActive(true);
			gachaImageBase.gameObject.SetActive(true);
			SetEnable();
			viewContainer.gameObject.SetActive(true);
			arrows.gameObject.SetActive(manyGachas);
		}

		// The flash effect follows gachaImageBase and is hidden while any detail, expression or
		// result object exists. It is destroyed when gachaImageBase is gone and loaded again once
		// a new one exists.
		if(ralmerexFlash != null)
		{
			if(gachaImageBase == null)
			{
				Destroy(ralmerexFlash.gameObject);
			}
			else
			{
				ralmerexFlash.transform.position = gachaImageBase.transform.position;
			}
			ralmerexFlash.gameObject.SetActive(!(detailWindow != null ||
				newGeneralExpression != null ||
				gachaItemDisplay != null ||
				newArmorExpression != null ||
				newArmorExpression10 != null ||
				newGeneralExpression10 != null ||
				gachaItemDisplay10 != null));
		}
		else if(gachaImageBase != null && !isLoadingGachaFlash)
		{
			StartCoroutine(LoadGachaFlash());
		}
	}

	/// <summary>
	/// Indices 2 and 3 count as paid entries. There the free-draw and zeni tabs are disabled and
	/// the directory is switched to PayGacha; any other index switches it back to Gacha.
	/// </summary>
	public void TabViewUpdate()
	{
		// Index 0 reads the armor flags and every other index reads the other variant.
		SetTabNodeAcitive(currentIndex == 0 ? gacha10ArmorVisible : gacha10RalmerexVisible, true, "TryGacha10");
		SetTabNodeAcitive(currentIndex == 0 ? zenigachaArmorVisible : zenigachaRalmerexVisible, true, "TryZeniGacha");

		//タブ出現条件：課金と無料が選んだpageにあるときタブを不活性化
		if(currentIndex == 2 || currentIndex == 3)
		{
			//無料をタブ非表示、有料を選択状態
			SetTabNodeAcitive(false, true, "TryGacha");
			SetTabNodeAcitive(false, true, "TryZeniGacha");
		}
		else
		{
			SetTabNodeAcitive(true, true, "TryGacha");
		}

		//課金purchase_tabに移動した場合はPayGachaのnodeeventを実行
		var tabView = tabBG.transform.Find("TabView").GetComponent<TabView>();

		// ExecuteNodeAction runs only when the directory differs from the target, so the node
		// action does not repeat on every call.
		if(currentIndex != 2 && currentIndex != 3)
		{
			if((tabView != null) && GameManager.curDirectoryName.ToString() != "Gacha")
			{
				tabView.ExecuteNodeAction("Gacha", false);
			}
		}
		else
		{
			if((tabView != null) && GameManager.curDirectoryName.ToString() != "PayGacha")
			{
				tabView.ExecuteNodeAction("PayGacha", false);
			}
		}
	}

	/// <summary>
	/// Loads the flash effect asynchronously from the outgame bundle and places it under
	/// ss5View_unit. MyUpdate then keeps it positioned on gachaImageBase.
	/// </summary>
	private IEnumerator LoadGachaFlash()
	{
		//ガチャフラッシュエフェクトの読み込み
		isLoadingGachaFlash = true;

		var loadPrefab = AssetBundleManager.LoadAssetAsync("outgame", "efs_ralmerex_Control", typeof (GameObject));
		if(loadPrefab != null)
		{
			yield return StartCoroutine(loadPrefab);
			var prefab = loadPrefab.GetAsset<GameObject>();
			ralmerexFlash = Instantiate(prefab);
			GameManager.AdjustForUI(ralmerexFlash.transform, ss5View_unit);

			isLoadingGachaFlash = false;
		}
		else
		{
			yield return null;
		}
	}

	/// <summary>
	/// Callback of the fade started in MyUpdate. Both branches clear the processing flag so a later
	/// detail window can be removed the same way. When a window existed, it also shows the carousel
	/// again with the blue background.
	/// </summary>
	private void DeleteDetailWindow()
	{
		if(detailWindow == null)
		{
			deleteDetailIsProccessing = false;
			return;
		}

		detailWindow.Remove();
		deleteDetailIsProccessing = false;

		gachaImageBase.gameObject.SetActive(true);
		SetEnable();
		viewContainer.gameObject.SetActive(true);
		arrows.gameObject.SetActive(manyGachas);
		SetBG(true);
	}

	/// <summary>
	/// The page shows only while GameManager's current page is the gacha page.
	/// </summary>
	protected override bool CheckDisplayFlag()
	{
		return GameManager.cur_page == GameManager.PAGE.GACHA;
	}

	/// <summary>
	/// On activation the carousel is built only while gachaImageBase is null, then the container
	/// slides into place. Deactivation hides the content.
	/// </summary>
	protected override void ActivateContents(bool key)
	{
		base.ActivateContents(key);
		if(key)
		{
			NotEditor.Debug.Log("ActivateContents: " + gachas.Count);

			if(gachaImageBase == null)
			{
				var offset = 0;
				// Only paid ten-draws and free single draws get an image, each placed 500 units to
				// the right of the previous one. For example, three qualifying entries sit at x =
				// 0, 500 and 1000.
				gachas.ForEach(gacha =>
				{
					if(gacha.gacha_type == PAY_ARMOR_GACHA10
						|| gacha.gacha_type == PAY_RALMEREX_GACHA10
						|| gacha.gacha_type == ARMOR_GACHA
						|| gacha.gacha_type == RALMEREX_GACHA)
					{
						var gachaImage = CreateGachaImage(gacha, offset);
						// gachaImageBase keeps the last image whose gacha is flagged isRalmerex.
						// If no entry is flagged it stays null, so this block runs again on the
						// next activation.
						if(gacha.isRalmerex)
						{
							gachaImageBase = gachaImage;
						}
						offset += 500;
					}
				});

				// The container is offset up by 300 and fitted over 0.25 seconds. HideContent uses
				// the opposite offset when removing it.
				viewContainer.SetOffset(Vector2.up*300);
				viewContainer.MoveAndFit(0.25f);

				// A new visit starts with no pending new-general result.
				newGeneral = null;
				if(newGenerals != null)
				{
					newGenerals.Clear();
				}
			}
		}
		else
		{
			HideContent();
		}
	}

	/// <summary>
	/// Moves the confirm window and container under this object before their timed destroy, removes
	/// the arrows and clears any pending new-general result.
	/// </summary>
	private void HideContent()
	{
		if(gachaWindow != null)
		{
			gachaWindow.transform.SetParent(transform);
			gachaWindow.MoveAndDestroy(0);
		}

		if(viewContainer != null)
		{
			viewContainer.transform.SetParent(transform);
			viewContainer.SetOffset(Vector2.down*300);
			viewContainer.MoveAndDestroy(0.1f);
		}

		if(arrows != null)
		{
			Destroy(arrows.gameObject);
		}

		newGeneral = null;
		if(newGenerals != null)
		{
			newGenerals.Clear();
		}
	}

	/// <summary>
	/// The first call builds the container, the scroll view with centring and the arrow buttons;
	/// later calls only add an image child. The child order under gachaView is the carousel index
	/// that currentIndex and SetCenter use.
	/// </summary>
	private GachaImageBase CreateGachaImage(StGacha gacha, int offset)
	{
		if(viewContainer == null)
		{
			viewContainer = menuRoot.AddChild(viewContainerPrefab).GetComponent<ViewContainer>();
			viewContainer.name = "ViewContainerForGacha";

			gachaView = new GameObject("GachaView") {layer = LayerMask.NameToLayer("UI")};
			GameManager.AdjustForUI(gachaView.transform, viewContainer.transform);
			gachaView.AddComponent<UIScrollView>();
			var centerOnChild = gachaView.AddComponent<UICenterOnChild>();
			// OnCenter is subscribed only once because this block runs only while viewContainer is
			// null.
			centerOnChild.onCenter += OnCenter;

			arrows = menuRoot.AddChild(arrowsPrefab);
			leftArrow = arrows.transform.FindChild("ArrowL").GetComponent<UIButton>();
			rightArrow = arrows.transform.FindChild("ArrowR").GetComponent<UIButton>();
			EventDelegate.Add(leftArrow.onClick, OnLeftArrow);
			EventDelegate.Add(rightArrow.onClick, OnRightArow);

			// Uses the list count at creation time. SetEnable and the result restore apply
			// manyGachas again later.
			arrows.gameObject.SetActive(manyGachas);
		}

		// Each image is named after its x offset, which keeps the names unique among siblings.
		var gachaImage = gachaView.gameObject.AddChild(gachaImageBasePrefab).GetComponent<GachaImageBase>();
		gachaImage.name = "GachaImageBase_" + offset;
		gachaImage.transform.localPosition = new Vector3(offset, 0, 0);
		gachaImage.gacha = gacha;

		//無効化すれば重複ボタンのバグが消える。本来は必要なし。
		var button = gachaImage.GetComponent<UIButton>();
		if(button != null)
		{
			DestroyImmediate(button);
		}

		return gachaImage;
	}

	private void OnCenter(GameObject centeredObject)
	{
		if(centeredObject != lastCenter)
		{
			NotEditor.Debug.Log("OnCenter: " + centeredObject);

			AudioManager.Instance.playSE(FileName.se["selectCountry"]);

			lastCenter = centeredObject;
			// The arrows disappear at the ends. With three images, index 0 hides the left arrow
			// and index 2 hides the right.
			leftArrow.gameObject.SetActive(!(currentIndex == 0));
			rightArrow.gameObject.SetActive(!(currentIndex == gachaView.transform.childCount - 1));
		}
	}

	private void OnLeftArrow()
	{
		NotEditor.Debug.Log("OnLeftArrow: " + currentIndex);
		SetCenter(currentIndex - 1);
	}

	private void OnRightArow()
	{
		NotEditor.Debug.Log("OnRightArow: " + currentIndex);
		SetCenter(currentIndex + 1);
	}

	/// <summary>
	/// Out-of-range indices are ignored, so an arrow press at either end does nothing.
	/// </summary>
	private void SetCenter(int index)
	{
		if(index < 0 || index >= gachaView.transform.childCount)
		{
			return;
		}
		var view = gachaView.GetComponent<UICenterOnChild>();
		var child = gachaView.transform.GetChild(index);
		view.CenterOn(child);
	}

	/// <summary>
	/// Searches gachaView's children in order for the centred object. If nothing is centred, the
	/// loop runs to the end and returns the child count, one past the last index.
	/// </summary>
	private int currentIndex
	{
		get
		{
			var view = gachaView.GetComponent<UICenterOnChild>();
			var centeredObject = view.centeredObject;
			var index = 0;
			foreach(Transform tr in gachaView.transform)
			{
				if(tr.gameObject == centeredObject)
				{
					break;
				}
				index++;
			}
			return index;
		}
	}

	//ガチャ実行のためのWindow表示
	public void AskForGacha()
	{
		// Only one confirm window can exist at a time; a call while one is open does nothing.
		if(gachaWindow != null)
		{
			return;
		}
		if(gachas == null)
		{
			NotEditor.Debug.LogError("ガチャが見つかりません。: gachas");
			return;
		}

		// The index is checked against the filtered list size. After the tutorial it is used as a
		// position in gachaTypeIndex, so index 0 selects code 2 and index 1 selects code 1.
		var index = currentIndex;
		if(index < 0 || index >= gachas.Count)
		{
			NotEditor.Debug.LogError("ガチャが見つかりません。: " + index);
			return;
		}
		var isTutorialComplete = FileController.Load<bool>("tutorialComplete0630___");
		StGacha gacha;
		// During the tutorial the first filtered entry is used whatever the index.
		if(isTutorialComplete)
		{
			gacha = gachas.Find(tmp => tmp.gacha_type == gachaTypeIndex[index]);
			if(gacha == null)
			{
				NotEditor.Debug.LogError("ガチャが見つかりません。: " + index);
				return;
			}
		}
		else
		{
			gacha = gachas[0];
		}

		NotEditor.Debug.LogWarningFormat("AskForGacha: {0}, {1}, {2}, {3}", index, gacha.name, gacha.id, gacha.use_tuto);


		var need_qty = gacha.need_qty;

		gachaWindow = Instantiate(gachaWindowPrefab).GetComponent<GachaWindow>();
		gachaWindow.transform.SetParent(announceLayer);
		gachaWindow.transform.localScale = Vector3.one;
		gachaWindow.transform.localPosition = Vector3.zero;

		// Integer division gives the number of whole draws the pieces pay for; for example, 250
		// pieces at a cost of 100 gives 2.
		var currentRalmerex = GameManager.m_player.ralmerexPiece/need_qty;

		var iTitle = gacha.gacha_tit;
		var iMessage = gacha.gacha_info;
		var info1 = "榛名のかけら必要数\n所持数";
		var info2 = need_qty + "個\n" + GameManager.m_player.ralmerexPiece + "個";
		var info3 = "あと" + currentRalmerex + "回ガチャが引けます";
		gachaWindow.Init(gacha, iTitle, iMessage, info1, info2, info3, this);
		gachaWindow.MoveAndFit(0);

		// Disabling the image colliders and arrows stops another selection while the window is
		// open. ReturnGachaWindow enables them again.
		SetDisable();
	}

	//ガチャ実行のためのWindow表示
	public void AskForGacha10()
	{
		if(gachaWindow != null)
		{
			return;
		}
		if(gachas == null)
		{
			NotEditor.Debug.LogError("ガチャが見つかりません。: gachas");
			return;
		}

		var index = currentIndex;

		// The ten-draw array maps indices 0 and 1 to the free ten-draws and indices 2 and 3 to the
		// paid ones.
		var gacha = gachas.Find(tmp => tmp.gacha_type == gacha10TypeIndex[index]);
		if(gacha == null)
		{
			NotEditor.Debug.LogError("ガチャが見つかりません。: " + index);
			return;
		}

		NotEditor.Debug.LogWarningFormat("AskForGacha: {0}, {1}, {2}, {3}", index, gacha.name, gacha.id, gacha.use_tuto);

		var need_qty = gacha.need_qty;

		gachaWindow = Instantiate(gachaWindowPrefab).GetComponent<GachaWindow>();
		gachaWindow.transform.SetParent(announceLayer);
		gachaWindow.transform.localScale = Vector3.one;
		gachaWindow.transform.localPosition = Vector3.zero;

		var acceptButton = gachaWindow.transform.Find("AcceptButton").gameObject;
		var button = acceptButton.GetComponent<UIButton>();

		// Changes the target of the first onClick delegate on the accept button to Press10, so
		// accepting runs the ten-draw handler.
		button.onClick[0].methodName = "Press10";

		// Paid ten-draw codes count only the paid balance; every other code counts the regular
		// balance.
		var havingRalmerex = (gacha.gacha_type == PAY_RALMEREX_GACHA10 || gacha.gacha_type == PAY_ARMOR_GACHA10)
			? GameManager.m_player.ralmerexPiecePaid
			: GameManager.m_player.ralmerexPiece;
		var currentRalmerex = havingRalmerex/need_qty;

		var iTitle = gacha.gacha_tit;
		var iMessage = gacha.gacha_info;
		var info1 = (gacha.gacha_type == PAY_RALMEREX_GACHA10 || gacha.gacha_type == PAY_ARMOR_GACHA10)
			? "[FF0000]有償榛名のかけら[000000]必要数\n所持数"
			: "榛名のかけら必要数\n所持数";
		var info2 = need_qty + "個\n" + havingRalmerex + "個";
		var info3 = "あと" + currentRalmerex + "回ガチャが引けます";
		gachaWindow.Init(gacha, iTitle, iMessage, info1, info2, info3, this);
		gachaWindow.MoveAndFit(0);

		SetDisable();
	}

	//ガチャ実行のためのWindow表示
	public void AskForZeniGacha()
	{
		if(gachaWindow != null)
		{
			return;
		}
		if(gachas == null)
		{
			NotEditor.Debug.LogError("ガチャが見つかりません。: gachas");
			return;
		}

		var index = currentIndex;
		if(index < 0 || index >= gachas.Count)
		{
			NotEditor.Debug.LogError("ガチャが見つかりません。: " + index);
			return;
		}
		var isTutorialComplete = FileController.Load<bool>("tutorialComplete0630___");
		StGacha gacha;
		if(isTutorialComplete)
		{
			gacha = gachas.Find(tmp => tmp.gacha_type == zenigachaTypeIndex[index]);
			if(gacha == null)
			{
				NotEditor.Debug.LogError("ガチャが見つかりません。: " + index);
				return;
			}
		}
		else
		{
			gacha = gachas[0];
		}

		NotEditor.Debug.LogWarningFormat("AskForGacha: {0}, {1}, {2}, {3}", index, gacha.name, gacha.id, gacha.use_tuto);

		var need_qty = gacha.need_zeni;
		// The zeni cost is used as a divisor below, so a zero or negative cost aborts before any
		// window opens.
		if(need_qty <= 0)
		{
			NotEditor.Debug.LogError("銭ガチャの必要銭が０以下です。");
			return;
		}

		// Whole draws affordable; for example, 1200 zeni at a cost of 500 gives 2.
		var currentZeni = GameManager.m_player.data.zeni/need_qty;

		gachaWindow = Instantiate(gachaWindowPrefab).GetComponent<GachaWindow>();
		gachaWindow.transform.SetParent(announceLayer);
		gachaWindow.transform.localScale = Vector3.one;
		gachaWindow.transform.localPosition = Vector3.zero;

		var acceptButton = gachaWindow.transform.Find("AcceptButton").gameObject;
		var button = acceptButton.GetComponent<UIButton>();
		// The accept button on this window runs PressZeni instead of the prefab's default handler.
		button.onClick[0].methodName = "PressZeni";

		var iTitle = gacha.gacha_tit;
		var iMessage = gacha.gacha_info;
		var info1 = "必要銭\n所持銭";
		var info2 = need_qty + "銭" + "\n" + GameManager.m_player.data.zeni + "銭";
		var info3 = "あと" + currentZeni + "回ガチャが引けます";
		gachaWindow.Init(gacha, iTitle, iMessage, info1, info2, info3, this);
		gachaWindow.MoveAndFit(0);

		SetDisable();
	}

	/// <summary>
	/// Expects every child of gachaView to carry a BoxCollider, as the images made from
	/// gachaImageBasePrefab do.
	/// </summary>
	private void SetDisable()
	{
		NotEditor.Debug.Log("SetDisable");
		arrows.gameObject.SetActive(false);
		foreach(Transform tr in gachaView.transform)
		{
			var boxCol = tr.GetComponent<BoxCollider>();
			boxCol.enabled = false;
		}
	}

	private void SetEnable()
	{
		NotEditor.Debug.Log("SetEnable");
		arrows.gameObject.SetActive(manyGachas);
		foreach(Transform tr in gachaView.transform)
		{
			var boxCol = tr.GetComponent<BoxCollider>();
			boxCol.enabled = true;
		}
	}

	/// <summary>
	/// Starts a single-draw presentation. It removes an open confirm window found by its clone
	/// name, shows a dark screen and waits one second. It then enables the Mask collider and starts
	/// the effect coroutine without waiting for it.
	/// </summary>
	public IEnumerator ShowGachaExpression(Item newItem, General newGeneral)
	{
		var obj = GameObject.Find("GachaWindow(Clone)");
		if(obj)
		{
			Destroy(obj);
		}

		this.newItem = newItem;

		darkScreen = Instantiate(darkScreenPrefab).GetComponent<DarkScreen>();
		GameManager.AdjustForUI(darkScreen.transform, darkScreenLayer3, default(Vector3), Vector3.one*100f);

		yield return new WaitForSeconds(1.0f);
		mask.enabled = true;

		StartCoroutine(_ShowGacheExpresson(newGeneral));
	}

	/// <summary>
	/// Same sequence as ShowGachaExpression for a ten-draw. It also stores every item and its new
	/// flags.
	/// </summary>
	public IEnumerator ShowGacha10Expression(List<Item> newItems, List<int> isNewItems, List<General> newGeneral)
	{
		//ポップアップが存在する場合は削除しておく
		var obj = GameObject.Find("GachaWindow(Clone)");
		if(obj)
		{
			Destroy(obj);
		}

		this.newItems = newItems;
		this.isNewItems = isNewItems;

		darkScreen = Instantiate(darkScreenPrefab).GetComponent<DarkScreen>();
		GameManager.AdjustForUI(darkScreen.transform, darkScreenLayer3, default(Vector3), Vector3.one*100f);

		yield return new WaitForSeconds(1.0f);
		mask.enabled = true;

		StartCoroutine(_ShowGache10Expresson(newGeneral));
	}

	/// <summary>
	/// Stores the loaded prefab in the given slot. When the request is null the slot is left as it
	/// was, so callers clear it first to detect a failed load.
	/// </summary>
	private IEnumerator _LoadMirror(string filename, int index)
	{
		var load = AssetBundleManager.LoadAssetAsync("outgame", filename, typeof (GameObject));
		if(load != null)
		{
			yield return StartCoroutine(load);
			InGachaExpression = true;

			_prefabList[index] = load.GetAsset<GameObject>();
		}
	}

	/// <summary>
	/// Finds the first SpriteStudio PartsRoot under obj, including inactive ones, plays the
	/// labelled animation from startframe and pauses it at once. If no PartsRoot exists nothing
	/// happens.
	/// </summary>
	private void SetMirrorAnim(string animeLabel, GameObject obj, int startframe = 0)
	{
		var script = obj.GetComponentInChildren<Script_SpriteStudio_PartsRoot>(true);
		if(null != script)
		{
			var index = script.AnimationGetIndexNo(animeLabel);
			script.AnimationPlay(
				index,
				1,
				-1,
				0,
				Script_SpriteStudio_PartsRoot.PlayStyle.NO_CHANGE,
				string.Empty,
				startframe,
				string.Empty,
				Int32.MaxValue);
			script.AnimationPause(true);
		}
	}

	private IEnumerator _ShowGacheExpresson(General newGeneral)
	{
		//ガチャ演出
		this.newGeneral = newGeneral;

		var mdChara = General.GetMdCharacter(newItem.mdItem.ralmerex_character_id);
		NotEditor.Debug.LogFormat(
			"ガチャ: {0} ({1}) => {2} {3}",
			newItem,
			newItem.item_category,
			mdChara,
			(newGeneral != null) ? "New!" : string.Empty);

		// Appending _Control gives the asset names gacha_open_b_Control and
		// gacha_result_00_Control.
		var prefabNameOpen = new StringBuilder("gacha_open_b");
		var prefabNameResult = new StringBuilder("gacha_result_00");

		// Clearing both slots lets the null check below tell a failed load apart from a prefab
		// left by an earlier draw.
		_prefabList[0] = null;
		_prefabList[1] = null;

		yield return StartCoroutine(_LoadMirror(prefabNameOpen + "_Control", 0));
		yield return StartCoroutine(_LoadMirror(prefabNameResult + "_Control", 1));

		// If either prefab is missing, the presentation stops: the dark screen fades away and the
		// mask is released.
		if(_prefabList[0] == null || _prefabList[1] == null)
		{
			darkScreen.FadeInAndDelete(0.25f, 0.25f, true);

			mask.enabled = false;
			yield break;
		}

		effect_gachaOpen = Instantiate(_prefabList[0]);

		// Five result copies: slot 0 is the flash, slot 2 the background, and slots 1, 3 and 4 the
		// three mirrors whose animations depend on rarity.
		effect_gachaResult.Clear();
		effect_gachaResult.Add(Instantiate(_prefabList[1]));
		effect_gachaResult.Add(Instantiate(_prefabList[1]));
		effect_gachaResult.Add(Instantiate(_prefabList[1]));
		effect_gachaResult.Add(Instantiate(_prefabList[1]));
		effect_gachaResult.Add(Instantiate(_prefabList[1]));

		GameManager.AdjustForUI(effect_gachaOpen.transform, ss5View, Vector3.zero, Vector3.one*0.5f);

		// For rarity 3 or lower, a random 0 or 1 decides which of mirrors 1 and 3 sits at x = 0
		// and which at x = -120; mirror 4 is always at x = 120.
		if(newItem.rarity <= 3)
		{
			GameManager.AdjustForUI(effect_gachaResult[2].transform, ss5View, new Vector3(0, 0, 1), Vector3.one*0.5f);
			GameManager.AdjustForUI(effect_gachaResult[0].transform, ss5View, new Vector3(0, 0, 0.1f), Vector3.one*0.1f);

			var which = UnityEngine.Random.Range(0, 2);
			GameManager.AdjustForUI(effect_gachaResult[1].transform, ss5View,
				new Vector3(which == 0 ? 0 : -120, 0, 0.4f), Vector3.one*0.5f);
			GameManager.AdjustForUI(effect_gachaResult[3].transform, ss5View,
				new Vector3(which == 1 ? 0 : -120, .5f, 0.5f),
				Vector3.one*0.5f);
			GameManager.AdjustForUI(effect_gachaResult[4].transform, ss5View, new Vector3(120, 0, 0.5f), Vector3.one*0.5f);

			// The animations are chosen one frame after the instances are created and placed.
			yield return null;
			SetMirrorAnim("gacha_mirror_flash", effect_gachaResult[0], 1);
			SetMirrorAnim("gacha_mirror_red", effect_gachaResult[1]);
			SetMirrorAnim("gacha_mirror_bg", effect_gachaResult[2]);
			SetMirrorAnim("gacha_mirror_red_1", effect_gachaResult[3]);
			SetMirrorAnim("gacha_mirror_gold_1", effect_gachaResult[4]);
		}
		else if(newItem.rarity == 4)
		{
			GameManager.AdjustForUI(effect_gachaResult[2].transform, ss5View, new Vector3(0, 0, 1), Vector3.one*0.5f);
			GameManager.AdjustForUI(effect_gachaResult[0].transform, ss5View, new Vector3(0, 0, 0.1f), Vector3.one*0.1f);

			yield return null;

			var which = UnityEngine.Random.Range(0, 2);

			if(which == 0)
			{
				SetMirrorAnim("gacha_mirror_flash", effect_gachaResult[0], 1);
				SetMirrorAnim("gacha_mirror_gold", effect_gachaResult[1]);
				SetMirrorAnim("gacha_mirror_bg", effect_gachaResult[2]);
				SetMirrorAnim("gacha_mirror_red_1", effect_gachaResult[3]);
				SetMirrorAnim("gacha_mirror_red_1", effect_gachaResult[4]);

				GameManager.AdjustForUI(effect_gachaResult[1].transform, ss5View, new Vector3(120, 0, 0.4f), Vector3.one*0.5f);
				GameManager.AdjustForUI(effect_gachaResult[3].transform, ss5View, new Vector3(0, 0, 0.5f), Vector3.one*0.5f);
				GameManager.AdjustForUI(effect_gachaResult[4].transform, ss5View, new Vector3(-120, 0, 0.5f), Vector3.one*0.5f);
			}
			else
			{
				SetMirrorAnim("gacha_mirror_flash", effect_gachaResult[0], 1);
				SetMirrorAnim("gacha_mirror_gold", effect_gachaResult[1]);
				SetMirrorAnim("gacha_mirror_bg", effect_gachaResult[2]);
				SetMirrorAnim("gacha_mirror_red_1", effect_gachaResult[3]);
				SetMirrorAnim("gacha_mirror_rainbow_1", effect_gachaResult[4]);

				GameManager.AdjustForUI(effect_gachaResult[1].transform, ss5View, new Vector3(0, 0, 0.4f), Vector3.one*0.5f);
				GameManager.AdjustForUI(effect_gachaResult[3].transform, ss5View, new Vector3(-120, .5f, 0.5f),
					Vector3.one*0.5f);
				GameManager.AdjustForUI(effect_gachaResult[4].transform, ss5View, new Vector3(120, 0, 0.5f), Vector3.one*0.5f);
			}
		}
		else
		{
			GameManager.AdjustForUI(effect_gachaResult[2].transform, ss5View, new Vector3(0, 0, 1), Vector3.one*0.5f);
			GameManager.AdjustForUI(effect_gachaResult[0].transform, ss5View, new Vector3(0, 0, 0.1f), Vector3.one*0.1f);

			yield return null;


			var which = UnityEngine.Random.Range(0, 2);

			if(which == 0)
			{
				SetMirrorAnim("gacha_mirror_flash", effect_gachaResult[0], 1);
				SetMirrorAnim("gacha_mirror_rainbow", effect_gachaResult[1]);
				SetMirrorAnim("gacha_mirror_bg", effect_gachaResult[2]);
				SetMirrorAnim("gacha_mirror_gold_1", effect_gachaResult[3]);
				SetMirrorAnim("gacha_mirror_gold_1", effect_gachaResult[4]);

				GameManager.AdjustForUI(effect_gachaResult[1].transform, ss5View, new Vector3(120, 0, 0.4f), Vector3.one*0.5f);
				GameManager.AdjustForUI(effect_gachaResult[3].transform, ss5View, new Vector3(0, 0, 0.5f), Vector3.one*0.5f);
				GameManager.AdjustForUI(effect_gachaResult[4].transform, ss5View, new Vector3(-120, 0, 0.5f), Vector3.one*0.5f);
			}
			else
			{
				SetMirrorAnim("gacha_mirror_flash", effect_gachaResult[0], 1);
				SetMirrorAnim("gacha_mirror_rainbow", effect_gachaResult[1]);
				SetMirrorAnim("gacha_mirror_bg", effect_gachaResult[2]);
				SetMirrorAnim("gacha_mirror_rainbow_1", effect_gachaResult[3]);
				SetMirrorAnim("gacha_mirror_rainbow_1", effect_gachaResult[4]);

				GameManager.AdjustForUI(effect_gachaResult[1].transform, ss5View, new Vector3(0, 0, 0.4f), Vector3.one*0.5f);
				GameManager.AdjustForUI(effect_gachaResult[3].transform, ss5View, new Vector3(-120, .5f, 0.5f),
					Vector3.one*0.5f);
				GameManager.AdjustForUI(effect_gachaResult[4].transform, ss5View, new Vector3(120, 0, 0.5f), Vector3.one*0.5f);
			}
		}

		if(darkScreen != null)
		{
			darkScreen.FadeInAndDelete(0.25f, 0.25f, true);
		}
		// The page UI stays hidden while the result shows. MyUpdate brings it back once
		// InGachaResult is set and the display objects are gone.
		tabBG.SetActive(false);
		statusLayer.SetActive(false);

		gachaImageBase.gameObject.SetActive(false);
		viewContainer.gameObject.SetActive(false);
		arrows.gameObject.SetActive(false);

		DisplayGachaResult();
	}

	private IEnumerator _ShowGache10Expresson(List<General> newGeneral)
	{
		//ガチャ演出
		newGenerals = newGeneral;

		foreach(var _item in newItems)
		{
			NotEditor.Debug.LogFormat(
				"ガチャ: {0} ({1}) => {2}",
				_item,
				_item.item_category,
				newGeneral != null ? "New!" : string.Empty);
		}

		// True if any item has rarity 5 or higher.
		var isOverFive = false;
		foreach(var _item in newItems)
		{
			if(_item.rarity > 4)
			{
				isOverFive = true;
				break;
			}
		}

		var prefabNameOpen = new StringBuilder("gacha_open_b");
		var prefabNameResult = new StringBuilder("gacha_result_00");

		_prefabList[0] = null;
		_prefabList[1] = null;

		// Same two prefabs and the same failure handling as the single-draw coroutine.
		yield return StartCoroutine(_LoadMirror(prefabNameOpen + "_Control", 0));
		yield return StartCoroutine(_LoadMirror(prefabNameResult + "_Control", 1));

		if(_prefabList[0] == null || _prefabList[1] == null)
		{
			darkScreen.FadeInAndDelete(0.25f, 0.25f, true);

			mask.enabled = false;
			yield break;
		}

		effect_gachaOpen = Instantiate(_prefabList[0]);
		GameManager.AdjustForUI(effect_gachaOpen.transform, ss5View, new Vector3(0, 0, -0.1f), Vector3.one*0.5f);

		// Thirteen result copies: slot 0 is the background, slot 1 a flash placed at x = 100000,
		// and slots 2 to 12 the eleven item mirrors.
		effect_gachaResult.Clear();
		effect_gachaResult.Add(Instantiate(_prefabList[1]));
		effect_gachaResult.Add(Instantiate(_prefabList[1]));
		effect_gachaResult.Add(Instantiate(_prefabList[1]));
		effect_gachaResult.Add(Instantiate(_prefabList[1]));
		effect_gachaResult.Add(Instantiate(_prefabList[1]));
		effect_gachaResult.Add(Instantiate(_prefabList[1]));
		effect_gachaResult.Add(Instantiate(_prefabList[1]));
		effect_gachaResult.Add(Instantiate(_prefabList[1]));
		effect_gachaResult.Add(Instantiate(_prefabList[1]));
		effect_gachaResult.Add(Instantiate(_prefabList[1]));
		effect_gachaResult.Add(Instantiate(_prefabList[1]));
		effect_gachaResult.Add(Instantiate(_prefabList[1]));
		effect_gachaResult.Add(Instantiate(_prefabList[1]));

		yield return null;

		GameManager.AdjustForUI(effect_gachaResult[0].transform, ss5View, new Vector3(0, 0, 1), Vector3.one*0.5f);
		GameManager.AdjustForUI(effect_gachaResult[1].transform, ss5View, new Vector3(100000, 0, 2), Vector3.one*0.1f);

		SetMirrorAnim("gacha_mirror_bg", effect_gachaResult[0]);
		SetMirrorAnim("gacha_mirror_flash", effect_gachaResult[1], 2);

		//DestroyでEffectOutgameがうまく処理できないので開始バックグラウンドアニメーションのEffectOutgameだけDestroyReckoningTimeを0にして強制的の終了する。
		var child0 = effect_gachaResult[0].transform.Find("gacha_result_00(Clone)").gameObject;
		{
			var e = child0.GetComponent<EffectOutgame>();
			e.SetTimeToDeleteAfterEndOfFrame(0);
		}

		//アイテムフラッシュのEffectOutgameは処理しない。(バグバグの原因)
		var child1 = effect_gachaResult[1].transform.Find("gacha_result_00(Clone)").gameObject;
		{
			var e = child1.GetComponent<EffectOutgame>();
			DestroyImmediate(e);
		}

		// Lays the eleven mirrors out in rows of 4, 3 and 4. The top row at y = 85 is at x = -192,
		// -64, 64 and 192; the middle row at y = 0 is at -128, 0 and 128; the bottom row at y =
		// -85 repeats the top row's x values. For example, i = 5 gives -128 + 1*128 = 0 in the
		// middle row.
		for(var i = 0; i < 11; ++i)
		{
			if(i < 4)
			{
				GameManager.AdjustForUI(effect_gachaResult[i + 2].transform, ss5View,
					new Vector3(-128 - 64 + i*128, 85, 0), Vector3.one*0.4f);
			}
			else if(i < 7)
			{
				GameManager.AdjustForUI(effect_gachaResult[i + 2].transform, ss5View,
					new Vector3(-128 + ((i - 4)*128), 0, 0), Vector3.one*0.4f);
			}
			else
			{
				GameManager.AdjustForUI(effect_gachaResult[i + 2].transform, ss5View,
					new Vector3(-128 - 64 + (i - 7)*128, -85, 0), Vector3.one*0.4f);
			}

			//全てのエフェクト演出をさせる
			var animName = "gacha_mirror_red";
			// Reads newItems[0] to newItems[10], so the list needs at least eleven items. Rarity 3
			// and any unlisted rarity stay red, rarity 4 is red with a 3 percent chance and gold
			// otherwise, and rarity 5 is rainbow.
			switch(newItems[i].rarity)
			{
				case 3:
					animName = "gacha_mirror_red";
					break;

				case 4:
					var rnd = UnityEngine.Random.Range(0.0f, 1.0f);
					if(rnd < 0.03f)
					{
						animName = "gacha_mirror_red";
					}
					else
					{
						animName = "gacha_mirror_gold";
					}
					break;

				case 5:
					animName = "gacha_mirror_rainbow";
					break;
			}

			// The first mirror starts at frame 1 and the others at frame 25.
			SetMirrorAnim(animName, effect_gachaResult[i + 2], (i == 0 ? 1 : 25));

			//DestroyでEffectOutgameがうまく処理できないので開始バックグラウンドアニメーションのEffectOutgameだけDestroyReckoningTimeを0にして強制的の終了する。
			var child = effect_gachaResult[i + 2].transform.Find("gacha_result_00(Clone)").gameObject;
			{
				var e = child.GetComponent<EffectOutgame>();
				e.SetTimeToDeleteAfterEndOfFrame(0);
			}
		}

		if(darkScreen != null)
		{
			darkScreen.FadeInAndDelete(0.25f, 0.25f, true);
		}
		tabBG.SetActive(false);
		statusLayer.SetActive(false);

		gachaImageBase.gameObject.SetActive(false);
		viewContainer.gameObject.SetActive(false);
		arrows.gameObject.SetActive(false);

		DisplayGacha10Result();
	}

	/// <summary>
	/// Does nothing while an expression already exists, so repeated calls show only one.
	/// </summary>
	public void ShowNewGeneralExpression()
	{
		if(newGeneralExpression != null)
		{
			return;
		}
		newGeneralExpression = Instantiate(newGeneralExpressionPrefab).GetComponent<NewGeneralExpression>();
		GameManager.AdjustForUI(newGeneralExpression.transform, transform);

		newGeneralExpression.Init(newGeneral);

		AudioManager.Instance.playSE(FileName.se["resonance"]);
	}

	public void ShowNewGeneralExpression10(int index, Action cb)
	{
		if(newGeneralExpression10 != null)
		{
			return;
		}
		newGeneralExpression10 = Instantiate(newGeneralExpression10Prefab).GetComponent<NewGeneralExpression10>();
		GameManager.AdjustForUI(newGeneralExpression10.transform, transform);

		// index selects from newGenerals, which _ShowGache10Expresson set; cb is passed on to the
		// expression.
		newGeneralExpression10.Init(newGenerals[index], cb);

		AudioManager.Instance.playSE(FileName.se["resonance"]);
	}

	/// <summary>
	/// Passes the item and both effect objects to the armor display.
	/// </summary>
	private void ShowArmorExpression()
	{
		newArmorExpression = gameObject.AddChild(newArmorExpressionPrefab).GetComponent<NewArmorExpression>();
		newArmorExpression.item = newItem;
		newArmorExpression.effect_gachaOpen = effect_gachaOpen;
		newArmorExpression.m_effect_gachaResult = effect_gachaResult;
	}

	private void ShowArmorExpression10()
	{
		newArmorExpression10 = gameObject.AddChild(newArmorExpression10Prefab).GetComponent<NewArmorExpression10>();
		// The armor display starts at the first of the ten items and receives the full list and
		// its new flags.
		newArmorExpression10.item = newItems[0];
		newArmorExpression10.items = newItems;
		newArmorExpression10.isItemsNew = isNewItems;
		newArmorExpression10.currentItemIndex = 0;
		newArmorExpression10.effect_gachaOpen = effect_gachaOpen;
		newArmorExpression10.m_effect_gachaResult = effect_gachaResult;
	}

	/// <summary>
	/// Picks a display by item type. For Ralmerex items the rarity maps to a display index: 5 or
	/// more gives 2, 4 gives 1 and anything lower gives 0. Any other type only logs an error.
	/// </summary>
	private void DisplayGachaResult()
	{
		//ガチャ演出終了後
		NotEditor.Debug.Log("DisplayGachaResult: " + newItem);
		InGachaResult = true;


		if(newItem.itemType == Item.ItemType.Ralmerex)
		{
			gachaItemDisplay = Instantiate(gachaItemDisplayPrefab).GetComponent<GachaItemDisplay>();
			GameManager.AdjustForUI(gachaItemDisplay.transform, menuRoot.transform);

			var index = (newItem.rarity >= 5) ? 2 : (newItem.rarity >= 4) ? 1 : 0;
			gachaItemDisplay.SetItem(newItem, index, newGeneral != null, effect_gachaOpen, effect_gachaResult);
		}
		else if(newItem.itemType == Item.ItemType.Armor)
		{
			ShowArmorExpression();
		}
		else
		{
			NotEditor.Debug.LogError("ガチャアイテムが不正です。: " + newItem.itemType);
			return;
		}
	}

	/// <summary>
	/// The display type and index come from the first item only, with the same rarity mapping as
	/// the single draw.
	/// </summary>
	private void DisplayGacha10Result()
	{
		//ガチャ演出終了後
		NotEditor.Debug.Log("DisplayGachaResult: " + newItems[0]);
		InGachaResult = true;
		AudioManager.Instance.playBGM(FileName.bgm["gacha10"]);

		if(newItems[0].itemType == Item.ItemType.Ralmerex)
		{
			gachaItemDisplay10 = Instantiate(gachaItemDisplay10Prefab).GetComponent<GachaItemDisplay10>();
			GameManager.AdjustForUI(gachaItemDisplay10.transform, menuRoot.transform);

			var index = (newItems[0].rarity >= 5) ? 2 : (newItems[0].rarity >= 4) ? 1 : 0;
			gachaItemDisplay10.isItemsNew = isNewItems;
			gachaItemDisplay10.SetItem(newItems, index, newGenerals, effect_gachaOpen, effect_gachaResult);
		}
		else if(newItems[0].itemType == Item.ItemType.Armor)
		{
			ShowArmorExpression10();
		}
		else
		{
			NotEditor.Debug.LogError("ガチャアイテムが不正です。: " + newItems[0].itemType);
			return;
		}
	}

	/// <summary>
	/// Shows the stored new general in a detail window and switches to the NewGeneralDetail
	/// directory. With no new general it returns early, unless a tutorial set object exists; in
	/// that case it still hides the carousel and navigates.
	/// </summary>
	public void DisplayNewGeneralDetail()
	{
		InGachaResult = false;

		if(newGeneral == null)
		{
			if(GameObject.Find("TutorialSet(Clone)"))
			{
				//チュートリアル介入で新キャラが出なかった場合の処理
				//ステータス画面への強引な遷移の誤差吸収
			}
			else
			{
				NotEditor.Debug.LogWarning("新武将情報無し");
				return;
			}
		}

		if(detailWindow == null && newGeneral != null)
		{
			detailWindow = Instantiate(detailWindowPrefab).GetComponent<GeneralDetailWindow>();
			GameManager.AdjustForUI(detailWindow.transform, darkScreenLayer2, default(Vector3), default(Vector3));

			var general = newGeneral;
			NotEditor.Debug.LogWarningFormat("新規武将: {0}, {1}, {2}", general, general.power_attack_lv, general.deathblow_lv);
			detailWindow.UpdateStatus(general, null);
			// Clearing newGeneral stops the same general from being shown twice. It also lets
			// MyUpdate's result check, which reads newGeneral, pass.
			newGeneral = null;
		}

		gachaImageBase.gameObject.SetActive(false);
		viewContainer.gameObject.SetActive(false);
		arrows.gameObject.SetActive(false);

		statusLayer.SetActive(true);
		tabBG.SetActive(true);
		// After this directory change the next MyUpdate picks Sub.NewGeneralDetail. On returning
		// to the list state, MyUpdate removes the detail window behind a fade.
		GameObject.Find("TabView").GetComponent<TabView>().ExecuteNodeAction("NewGeneralDetail", false);
	}

	public void SetBG(bool toBlue)
	{
		// true selects the blue background sprite and false the gold one.
		bg_gacha.sprite = toBlue ? bgGachaSprite_blue : bgGachaSprite_gold;
		NotEditor.Debug.LogFormat("SetBG: {0}, {1}", toBlue, bg_gacha.sprite);
	}

	/// <summary>
	/// Sets isEnabled on the named button under TabView. A missing TabView or node is skipped
	/// without error.
	/// </summary>
	private void SetTabNodeAcitive(bool flag, bool visible = true, string tabname = "tabname")
	{
		var tab = tabBG.transform.Find("TabView");
		if(tab != null)
		{
			var node = tab.Find(tabname);
			if(node != null)
			{
				var button = node.GetComponent<UIButton>();
				button.isEnabled = flag;
			}
		}
	}

	/// <summary>
	/// Undoes SetDisable from the AskFor methods, re-enabling the image colliders and the arrows
	/// when more than one gacha is listed.
	/// </summary>
	public void ReturnGachaWindow()
	{
		SetEnable();
	}
}

/*
 * Runs the deck page's sub-screens. Each frame MyUpdate maps the current directory name to a Sub
 * value through AnalyzeSubPage. It then removes at most one view that doesn't belong to that Sub,
 * or builds the views that do, each inside a ViewContainer under the first child. Sorting is
 * shared through static flags and indexes: SwitchToSort raises a flag, MyUpdate swaps the list for
 * a SortView, and BackFromGeneralSort stores the chosen index and lowers the flag so the list is
 * rebuilt and re-sorted. The static tempSelections list holds the items picked for selling,
 * converting or supply. The Exec methods confirm through ConfirmWindow, run a
 * CorrespondenceManager coroutine, and then drop those items from item_box.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using DG.Tweening;
using Pritevo.Audio;
using Debug = Pritevo.Utility.NotEditor.Debug;

/// <summary>
/// Page handler for the deck page. Most views are built from serialized prefabs, and a null
/// instance field means that view is currently absent, which is what MyUpdate's branches test.
/// </summary>
public class DeckMenu : PageHundler
{
	[SerializeField]
	GameObject		darkScreenPrefab;
	/// <summary>
	/// Dark screen used for the character viewer fades. ActivateContents reparents it under this
	/// object when the page's contents are deactivated.
	/// </summary>
	DarkScreen		darkScreen;
	/// <summary>
	/// A new one is created on every DarkOutAndSwitchGeneralDetailMode call. DisplayGeneralDetail
	/// passes it to the detail window.
	/// </summary>
	DarkScreen		darkScreenForDetail;

	[SerializeField]
	GameObject		deckViewPrefab;
	DeckView		deckView;

	[SerializeField]
	GameObject		tableViewPrefab;
	TableView		tableView;

	// ◆ラージビュー
	[SerializeField]
	GameObject		generalLargeViewPrefab;
	GeneralLargeView	generalLargeView;

	// ◆ビューの切り替え
	[NonSerialized]
	public	bool			isLargeView=false;

	[SerializeField]
	GameObject		generalDetailWindowPrefab;
	GeneralDetailWindow	generalDetailWindow;

	[SerializeField]
	GameObject		itemDetailWindowPrefab;
	ItemDetailWindow	itemDetailWindow;

	[SerializeField]
	GameObject		sortViewPrefab;
	SortView		sortView;

	[SerializeField]
	GameObject		ralmerexViewPrefab;
	RalmerexView		ralmerexView;

	[SerializeField]
	ConfirmWindow window;

	GameObject		charaUpRoot;

	[SerializeField]
	GameObject		ralmerexInstPrefab;
	GameObject		ralmerexInst;

	// ビューコンテナ ----------

	[SerializeField]
	GameObject		viewContainerPrefab;

	/// <summary>
	/// Each list, sort or detail view lives in one of these containers. Several MyUpdate branches
	/// return right after asking one container to MoveAndDestroy, so a screen change takes down one
	/// container per frame until the wanted state is reached.
	/// </summary>
	ViewContainer	viewContainerForDeck;
	ViewContainer	viewContainerForGeneral;
	ViewContainer	viewContainerForItem;
	ViewContainer	viewContainerForSortGeneral;
	ViewContainer	viewContainerForSortItem;
	ViewContainer	viewContainerForRalmerex;
	ViewContainer	viewContainerForRalmerexTable;

	[SerializeField]
	Transform		darkScreenLayer;

	[SerializeField]
	Transform		darkScreenLayer2;

	[SerializeField]
	Transform		darkScreenLayer3;

	[SerializeField]
	CharaImageViewer	charaImageViewerPrefab;
	CharaImageViewer	charaImageViewer;

	[SerializeField]
	GameObject		totalZeniPrefab;
	GameObject		totalZeni;

	[SerializeField]
	GameObject		totalTokuseiPrefab;
	GameObject		totalTokusei;

	[SerializeField]
	GameObject		profilePrefab;
	CharaProfile	profile;

	TabNode			generalDetailButton;
	TabNode			executeSellItemButton;
	TabNode			execSupplyItemButton;
	TabNode			ClearSupplyItemButton;
	TabNode			allClearButton;

	/// <summary>
	/// Each index in deckSortLables is the sort key index (0 to 16) that CheckValueDiff and
	/// GetSwapFlag switch on. The six entries of itemSortLables line up with the six comparisons in
	/// itemOrder.
	/// </summary>
	public	static string[] deckSortLables = new string[]{"入手順","総合値","属性","レアリティ","装備可能武器","レベル","コスト","hp","攻撃間隔","回復力","移動速度","ユニット状態", "親密度", "補正値", "攻撃力", "防御力", "射程"};
	public	static string[] itemSortLables = new string[]{"入手順","武器","防具","榛名","アイテム","戦利品"};
	public	static string[] ralmerexSortLables = new string[]{"武将順","入手順","闘気回復","全軍闘気回復","必殺技","範囲","威力up","回復","全軍回復","状態回復"};
	public	static string[] usageSortLables = new string[]{"カテゴリ","入手順"};

	/// <summary>
	/// Indexed by curItemSortIndex in SortItemBox. Its order must match itemSortLables, because the
	/// SortView is built from those labels.
	/// </summary>
	Comparison<Item>[] itemOrder = new Comparison<Item>[] { Item.CompareFresh, Item.CompareWeapon, Item.CompareArmor, Item.CompareRalmerex, Item.CompareItem, Item.CompareUnknown };

	/// <summary>
	/// These sort indexes are static, so the chosen order survives rebuilding the views and is
	/// shared with any other code that reads them.
	/// </summary>
	public	static	int			curDeckSortIndex   = 0;
	public	static	int			curItemSortIndex   = 0;
	public	static	int			curRalmerexSortIndex = 0;
	public	static	int			curUseItemSortIndex   = 0;
	public	static	int			curUseWeaponSortIndex = 0;
	public	static	int			curUseArmorSortIndex  = 0;

	/// <summary>
	/// Filled in EditRalmerex from curRalmerexSet. It keeps only the leading run of non-null
	/// Ralmerex items.
	/// </summary>
	public	static	List<Item>	tempRalmerexSet = new List<Item>();

	// ◆アイテム売却
	public	static	List<Item>	tempSelections = new List<Item>();

	/// <summary>
	/// Index into the player's general_box, not into sortedDeckBox. A value of -1 means no general
	/// is selected, and it then disables the GeneralDetail button.
	/// </summary>
	static int currentGeneralSelection = -1;
	static int currentItemSelection = -1;

	/// <summary>
	/// BackFromGeneralSort tests these flags in the order they are declared and handles only the
	/// first one that is true.
	/// </summary>
	public static	bool		sortingInGeneral	= false;
	public static	bool		sortingInItem		= false;
	public static	bool		sortingInRalmerexTable= false;
	public static	bool		sortingInUseItem	= false;
	public static	bool		sortingInUseWeapon	= false;
	public static	bool		sortingInUseArmor	= false;

	/// <summary>
	/// While either list is empty, MyUpdate assigns the player's box itself to it. Otherwise the
	/// list is rebuilt as a sorted copy.
	/// </summary>
	public	static	List<General>	sortedDeckBox = new List<General>();
	public	static	List<Item>		sortedItemBox = new List<Item>();

	public	static	bool		loadingCropRanking	= false;
	public	static	bool		inSellingItem		= false;
	public	static	bool		inConvertingItem	= false;

	/// <summary>
	/// Recomputed at the start of every MyUpdate. SwitchToSort and GotoCharacterViewer read the
	/// value from the last frame.
	/// </summary>
	private Sub curSub = Sub.None;

	enum Sub
	{
		EditDeck,				// ◆部下整備
		GeneralSelect,			// ◆配置部下
		GeneralDetail,			// ◆部下詳細
		GeneralList,			// ◆部下一覧選択
		UseItem,				// ◆補給アイテム使用
		UseWeapon,				// ◆装備武器変更
		UseArmor,				// ◆装備防具変更
		Item,					// ◆アイテム
		SellItem,				// ◆アイテム売却
		ConvItem,				// ◆アイテム精錬
		CvProfile,				// ◆CVプロフィール
		RalmerexHome,				// ◆榛名セットホーム
		EditRalmerex,				// ◆榛名セット編集
		Viewer,					// ◆キャラビュアー
		None,					// (表示無し）
	}

	private DetailSub curDetailSub = DetailSub.main;
	
	enum DetailSub
	{
		main,
		viewer,
	}

	// ◆メイン状態
	public override void MyUpdate()
	{
		// The Sub must be known before the switch below. Any directory name not listed in
		// AnalyzeSubPage yields Sub.None, which tears views down.
		curSub = AnalyzeSubPage();
		
		base.MyUpdate();

		switch(curSub)
		{
		// ◆部下整備
		case Sub.EditDeck:
			// ◆榛名を反映
			if(ralmerexView!=null)
			{
				// ◆榛名に関連するビューを消す
				viewContainerForRalmerex.MoveAndDestroy(true, null);
			}

			// ◆部下詳細が残っていたら削除予約
			if(viewContainerForGeneral!=null)
			{
				viewContainerForGeneral.MoveAndDestroy(true, null);
				// Returning here means the deck view is only built on a later frame, once every
				// general container compares null.
				return;
			}
			// ◆部下表示を消す
			else if(viewContainerForSortGeneral!=null)
			{
				sortingInGeneral = false;
				viewContainerForSortGeneral.MoveAndDestroy(true, null);
				return;
			}
			// ◆生成
			else if(viewContainerForDeck==null)
			{
				// ◆ビューホルダーを生成を予約
				viewContainerForDeck = (Instantiate(viewContainerPrefab) as GameObject).GetComponent<ViewContainer>();
				// The deck container sits 30 units lower, while the other containers use a 15-unit
				// offset.
				GameManager.AdjustForUI(viewContainerForDeck.transform, this.transform.GetChild(0), new Vector2(0, -30), default(Vector3));

				// ◆部下ビューを生成を予約
				deckView = (Instantiate(deckViewPrefab) as GameObject).GetComponent<DeckView>();
				GameManager.AdjustForUI(deckView.transform, viewContainerForDeck.transform, default(Vector3), default(Vector3));
				viewContainerForDeck.MoveAndFit(0.0f);
			}
			break;

		// ◆部下詳細
		case Sub.GeneralSelect:
		case Sub.GeneralDetail:
		case Sub.GeneralList:
			// main shows the general list or detail. viewer tears down every list view and then
			// shows the CharaImageViewer. The coroutines that fade to and from the viewer set
			// curDetailSub.
			switch(curDetailSub)
			{
			case DetailSub.main:
				// ◆キャラビュアーが存在していたら削除する
				if(charaImageViewer!=null)
				{
					// The viewer has to go before any item or deck view is touched, so coming back
					// from the viewer first removes it alone.
					charaImageViewer.MoveAndDestroy(0.0f);
					return;
				}
				// ◆アイテムが残っていたら削除予約
				else if(viewContainerForItem!=null)
				{
					viewContainerForItem.MoveAndDestroy(true, null);
					return;
				}
				// ◆アイテム表示（ソートタイプ）を消す
				else if(viewContainerForSortItem!=null)
				{
					sortingInItem = false;
					viewContainerForSortItem.MoveAndDestroy(true, null);
					return;
				}
				else if(viewContainerForDeck!=null)
				{
					// ◆強制移動開始（生成予定）
					viewContainerForDeck.MoveAndDestroy(true, null);
					return;
				}
				else
				{
					// On the first visit the sorted list is still empty, so it borrows the
					// player's list until DisplayGeneralView builds a sorted copy.
					if(sortedDeckBox.Count<=0)sortedDeckBox = GameManager.m_player.general_box;
					DisplayGeneralView(sortingInGeneral);
				}
				break;
			case DetailSub.viewer:
				// ◆アイテムが残っていたら削除予約
				if(viewContainerForItem!=null)
				{
					viewContainerForItem.MoveAndDestroy(true, null);
					return;
				}
				// ◆アイテム表示（ソートタイプ）を消す
				else if(viewContainerForSortItem!=null)
				{
					sortingInItem = false;
					viewContainerForSortItem.MoveAndDestroy(true, null);
					return;
				}
				// ◆部下詳細が残っていたら削除予約
				else if((viewContainerForGeneral!=null) && (viewContainerForGeneral.gameObject.activeInHierarchy))
				{
					viewContainerForGeneral.MoveAndDestroy(true, null);
					return;
				}
				// ◆部下詳細（ソートタイプ）が残っていたら削除予約（一時的に非表示）
				else if((viewContainerForGeneral!=null) && (viewContainerForGeneral.gameObject.activeInHierarchy) && (viewContainerForSortGeneral!=null))
				{
					sortingInGeneral = false;
					viewContainerForSortGeneral.MoveAndDestroy(true, null);
					return;
				}
				else if(viewContainerForDeck!=null)
				{
					// ◆部下ビューを消す
					viewContainerForDeck.MoveAndDestroy(true, null);
					return;
				}
				// ◆榛名ビューが残っていたら削除予約
				else if(viewContainerForRalmerexTable!=null)
				{
					viewContainerForRalmerexTable.MoveAndDestroy(true, null);
					return;
				}
				// ◆榛名表示を消す
				else if(viewContainerForSortItem!=null)
				{
					sortingInRalmerexTable = false;
					// ◆強制移動開始（生成予定）
					viewContainerForSortItem.MoveAndDestroy(true, null);
					return;
				}
				else
				{
					General targetGen = null;
					// The viewer shows the general at currentGeneralSelection in general_box,
					// which is the one whose detail was open.
					if(GameManager.m_player.general_box.Count>0)targetGen = GameManager.m_player.general_box[currentGeneralSelection];

					// ◆キャラビュアーを表示
					if(charaImageViewer==null)
					{
						charaImageViewer = (Instantiate(charaImageViewerPrefab) as CharaImageViewer).GetComponent<CharaImageViewer>();
						GameManager.AdjustForUI(charaImageViewer.transform, this.menuRoot.transform, Vector3.zero);
						charaImageViewer.MoveAndFit(0.5f);
						charaImageViewer.SetImage(targetGen.unit_data.unit_id, targetGen.name, string.Empty, true);
					}
				}
				break;
			}
			break;

		// ◆補給アイテム使用
		case Sub.UseItem:
			// Buttons are found by GameObject name the first time they are needed and then cached.
			// They stay enabled only while something is selected.
			if(execSupplyItemButton==null) execSupplyItemButton = GameObject.Find("SupplyItem").GetComponent<TabNode>();
			if(ClearSupplyItemButton==null) ClearSupplyItemButton = GameObject.Find("ClearItemSupply").GetComponent<TabNode>();
			execSupplyItemButton.enableButton = tempSelections.Count>0;
			ClearSupplyItemButton.enableButton = tempSelections.Count>0;
			break;

		// ◆アイテム
		case Sub.Item:
		case Sub.SellItem:
		case Sub.ConvItem:
			// These static flags let other code know whether item clicks are currently selecting
			// for sale or for conversion.
			inSellingItem = curSub == Sub.SellItem;
			inConvertingItem = curSub == Sub.ConvItem;

			// ◆売却中
			if(inSellingItem)
			{
				// ◆ボタン
				if(executeSellItemButton==null || executeSellItemButton.name!="ExecSellItem") executeSellItemButton = GameObject.Find("ExecSellItem").GetComponent<TabNode>();
				if(allClearButton==null) allClearButton = GameObject.Find("ClearAll").GetComponent<TabNode>();
				executeSellItemButton.enableButton = tempSelections.Count>0;
				allClearButton.enableButton = tempSelections.Count>0;

				// ◆金額表示パネル
				if(totalZeni==null)
				{
					totalZeni = Instantiate(totalZeniPrefab) as GameObject;
					GameManager.AdjustForUI(totalZeni.transform, GameObject.Find("DarkScreenLayer2").transform, new Vector2(-120, -80), Vector3.one * 0.5f);
				}
				// Items marked unknown count at a tenth of their price, rounded up. Example:
				// unknown price 25 gives CeilToInt(2.5) = 3, and a known price 40 adds 40, so the
				// label shows 43.
				int totalSelectedZeni = 0;
				foreach(var item in tempSelections)
				{
					if(item.unknown)
						totalSelectedZeni += Mathf.CeilToInt((float)item.price / 10);
					else
						totalSelectedZeni += item.price;
				}
				totalZeni.transform.FindChild("Text").GetComponent<UILabel>().text = totalSelectedZeni.ToString();
			}
			else
			{
				if(totalZeni!=null)
				{
					// The total panel exists only while selling. Leaving sell mode destroys it.
					Destroy(totalZeni);
				}
			}

			// ◆精錬中
			if(inConvertingItem)
			{
				// ◆ボタン
				if(executeSellItemButton==null || executeSellItemButton.name!="ExecConvItem") executeSellItemButton = GameObject.Find("ExecConvItem").GetComponent<TabNode>();
				if(allClearButton==null) allClearButton = GameObject.Find("ClearAll").GetComponent<TabNode>();
				executeSellItemButton.enableButton = tempSelections.Count>0;
				allClearButton.enableButton = tempSelections.Count>0;

				// ◆特性P表示パネル
				if(totalTokusei==null)
				{
					totalTokusei = Instantiate(totalTokuseiPrefab) as GameObject;
					GameManager.AdjustForUI(totalTokusei.transform, GameObject.Find("DarkScreenLayer2").transform, new Vector2(-120, -80), Vector3.one * 0.5f);
				}
				// The conversion total is the plain sum of tokusei_p over the selection. It is
				// shown in a panel placed the same way as the sale total.
				int totalSelectedTokusei = 0;
				foreach(var item in tempSelections)
				{
					totalSelectedTokusei += item.tokusei_p;
				}
				totalTokusei.transform.FindChild("Text").GetComponent<UILabel>().text = totalSelectedTokusei.ToString();
			}
			else
			{
				if(totalTokusei!=null)	Destroy(totalTokusei);
			}

			// Going back to the plain item list drops any pending selection, so picks made for
			// sale or conversion never carry over into it.
			if(tempSelections.Count>0 && !inSellingItem && !inConvertingItem)
			{
				Debug.Log("仮選択していたアイテムを解除した");
				tempSelections.Clear();
			}

			// ◆部下画面を消す
			if(viewContainerForGeneral!=null)
			{
				viewContainerForGeneral.MoveAndDestroy(true, null);
				return;
			}
			else if(viewContainerForSortGeneral!=null)
			{
				sortingInGeneral = false;
				viewContainerForSortGeneral.MoveAndDestroy(true, null);
				return;
			}
			else
			{
				if(sortedItemBox.Count<=0)sortedItemBox = GameManager.m_player.item_box;

				// In sort mode the item table is taken down first, and on a later frame a SortView
				// with itemSortLables replaces it.
				if(sortingInItem)
				{
					// ◆アイテム画面を消す
					if(viewContainerForItem!=null)
					{
						viewContainerForItem.MoveAndDestroy(true, null);
						return;
					}
					else
					{
						if(sortView==null)
						{
							// ◆ビューホルダーを生成を予約
							viewContainerForSortItem = (Instantiate(viewContainerPrefab) as GameObject).GetComponent<ViewContainer>();
							GameManager.AdjustForUI(viewContainerForSortItem.transform, this.transform.GetChild(0), new Vector2(0, -15), default(Vector3));
							viewContainerForSortItem.MoveAndFit(0.0f);

							sortView = (Instantiate(sortViewPrefab) as GameObject).GetComponent<SortView>();
							GameManager.AdjustForUI(sortView.transform, viewContainerForSortItem.transform, default(Vector3), default(Vector3));
							sortView.Init(itemSortLables);
						}
					}
				}
				else
				{
					// ◆部下ソートタイプが残っていたら削除予約（一時的に非表示）
					if(viewContainerForSortItem!=null)
					{
						viewContainerForSortItem.MoveAndDestroy(true, null);
						return;
					}
					else if(viewContainerForItem==null)
					{
						// Each time the item table is built, the box is copied and re-sorted with
						// the current curItemSortIndex, so a sort chosen in BackFromGeneralSort
						// shows up when the table reappears.
						Debug.Log("MyUpdate: " + curItemSortIndex);
						sortedItemBox = new List<Item>(GameManager.m_player.item_box);
						SortItemBox(sortedItemBox);

						// ◆ビューホルダーを生成を予約
						viewContainerForItem = (Instantiate(viewContainerPrefab) as GameObject).GetComponent<ViewContainer>();
						viewContainerForItem.transform.SetParent(this.transform.GetChild(0));
						viewContainerForItem.transform.localPosition = new Vector2(0, -15);
						viewContainerForItem.transform.localScale = Vector3.one;

						// ◆テーブルを生成
						tableView = (Instantiate(tableViewPrefab) as GameObject).GetComponent<TableView>();
						tableView.transform.SetParent(viewContainerForItem.transform);
						tableView.transform.localPosition = Vector3.zero;
						tableView.transform.localScale = Vector3.one;
						// Init receives Item_view, the table mode this branch uses for the item
						// list.
						tableView.Init(TableItem.Type.Item_view);

						viewContainerForItem.MoveAndFit(0.0f);
					}
				}
			}
			break;

		// The Ralmerex home screen first clears the deck view and any Ralmerex table or sort view,
		// one per frame, and only then builds the Ralmerex view.
		case Sub.RalmerexHome:
			// ◆ディレクトリ・ホームが現れたらとりあえず部下選択に戻る
			if(viewContainerForDeck!=null)
			{
				viewContainerForDeck.MoveAndDestroy(true, null);
				return;
			}
			// ◆榛名ビューが残っていたら削除予約
			else if(viewContainerForRalmerexTable!=null)
			{
				viewContainerForRalmerexTable.MoveAndDestroy(true, null);
				return;
			}
			// ◆榛名ビューが残っていたら削除予約
			else if(viewContainerForSortItem!=null)
			{
				sortingInRalmerexTable = false;
				viewContainerForSortItem.MoveAndDestroy(true, null);
				return;
			}
			// ◆榛名ビューを生成
			else if(ralmerexView==null)
			{
				// ◆ビューホルダーを生成を予約
				viewContainerForRalmerex = (Instantiate(viewContainerPrefab) as GameObject).GetComponent<ViewContainer>();
				viewContainerForRalmerex.transform.SetParent(this.transform.GetChild(0));
				viewContainerForRalmerex.transform.localPosition = new Vector2(0, -15);
				viewContainerForRalmerex.transform.localScale = Vector3.one;

				// ◆アイテムビューを生成を予約
				ralmerexView = (Instantiate(ralmerexViewPrefab) as GameObject).GetComponent<RalmerexView>();
				ralmerexView.transform.SetParent(viewContainerForRalmerex.transform);
				ralmerexView.transform.localPosition = Vector3.zero;
				ralmerexView.transform.localScale = Vector3.one;

				// ◆榛名用インスト
				ralmerexInst = Instantiate(ralmerexInstPrefab) as GameObject;
				// The instruction panel sits 50 units below the container's origin. Its Text and
				// Index labels are handed to the view, which writes to them.
				GameManager.AdjustForUI(ralmerexInst.transform, viewContainerForRalmerex.transform, new Vector3(0.0f, -50.0f));
				ralmerexView.ralmerexInst   = ralmerexInst.transform.FindChild("Text").GetComponent<UILabel>();
				ralmerexView.ralmerexIndex  = ralmerexInst.transform.FindChild("Index").GetComponent<UILabel>();

				viewContainerForRalmerex.MoveAndFit(0.0f);
			}
			break;

		// ◆榛名編成
		case Sub.EditRalmerex:
			// ◆アイテムビューを消す
			if(ralmerexView!=null)
			{
				// The home view is removed without returning, so the table or sort view below can
				// start in the same frame.
				viewContainerForRalmerex.MoveAndDestroy(true, null);
			}

			if(sortingInRalmerexTable)
			{
				// ◆榛名ビューが残っていたら削除予約
				if(viewContainerForRalmerexTable!=null)
				{
					viewContainerForRalmerexTable.MoveAndDestroy(true, null);
					return;
				}
				else
				{
					if(sortView==null)
					{
						// ◆ビューホルダーを生成を予約
						viewContainerForSortItem = (Instantiate(viewContainerPrefab) as GameObject).GetComponent<ViewContainer>();
						GameManager.AdjustForUI(viewContainerForSortItem.transform, this.transform.GetChild(0), new Vector2(0, -15), default(Vector3));
						viewContainerForSortItem.MoveAndFit(0.0f);

						sortView = (Instantiate(sortViewPrefab) as GameObject).GetComponent<SortView>();
						GameManager.AdjustForUI(sortView.transform, viewContainerForSortItem.transform, default(Vector3), default(Vector3));
						sortView.Init(ralmerexSortLables);
					}
				}
			}
			else
			{
				// ◆榛名表示（ソートタイプ）を削除予約
				if(viewContainerForSortItem!=null)
				{
					viewContainerForSortItem.MoveAndDestroy(true, null);
					return;
				}
				// ◆榛名ビューを生成を予約
				else if(viewContainerForRalmerexTable==null)
				{
					// TakeWhile stops at the first null or non-Ralmerex entry. Example: a set of
					// [Ralmerex, Ralmerex, null, Ralmerex] gives a list of 2.
					tempRalmerexSet = GameManager.m_player.curRalmerexSet.TakeWhile(item=>{return item!=null && item.itemType==Item.ItemType.Ralmerex;}).ToList();
					Debug.LogWarning("tempRalmerexSet: " + tempRalmerexSet.Count);

					// ◆ビューホルダーを生成を予約
					viewContainerForRalmerexTable = (Instantiate(viewContainerPrefab) as GameObject).GetComponent<ViewContainer>();
					viewContainerForRalmerexTable.transform.SetParent(this.transform.GetChild(0));
					viewContainerForRalmerexTable.transform.localPosition = new Vector2(0, -15);
					viewContainerForRalmerexTable.transform.localScale = Vector3.one;

					// ◆テーブルを生成
					Debug.LogWarning("TableItem.Type.Ralmerex_view: " + curRalmerexSortIndex);
					tableView = (Instantiate(tableViewPrefab) as GameObject).GetComponent<TableView>();
					tableView.transform.SetParent(viewContainerForRalmerexTable.transform);
					tableView.transform.localPosition = Vector3.zero;
					tableView.transform.localScale = Vector3.one;
					// The table receives curRalmerexSortIndex, so the order picked in the sort
					// view applies when the table is rebuilt.
					tableView.Init(TableItem.Type.Ralmerex_view, true, curRalmerexSortIndex);

					viewContainerForRalmerexTable.MoveAndFit(0.0f);
				}
			}
			break;

		case Sub.CvProfile:
			DisplayCvProfile();
			break;

		case Sub.None:
			// Removes one container per call. Because Sub.None runs it every frame, leftover views
			// are cleared over successive frames.
			RemoveViewContainer();
			break;
		}

		// ◆部下詳細を削除したら選択状態を解除
		if(viewContainerForGeneral==null && currentGeneralSelection!=-1)
		{
			currentGeneralSelection = -1;
			tempSelections.Clear();
		}

		// ◆部下詳細ボタン
		if(generalDetailButton==null)
		{
			GameObject obj;
			if(obj = GameObject.Find("GeneralDetail"))
			{
				generalDetailButton = obj.GetComponent<TabNode>();
			}
		}
		else
		{
			generalDetailButton.enableButton = currentGeneralSelection == -1 ? false : true;
		}

		// ◆RankingProfileを開いたままページを切り替えると例外が発生するのでとりあえず
		if(profile!=null)
		{
			// Any page other than CvProfile destroys the profile, so it never outlives its
			// sub-screen.
			if(curSub != Sub.CvProfile)
			{
				Debug.LogWarning("Destroy CvProfile: " + profile);
				NGUITools.Destroy(profile.gameObject);
			}
		}

	}

	/// <summary>
	/// Removes only the first container that exists, in the order below. Callers that need
	/// everything gone must call it again on later frames.
	/// </summary>
	public void RemoveViewContainer()
	{
		if(viewContainerForDeck!=null)
		{
			// ◆部下ビューを削除予約
			viewContainerForDeck.MoveAndDestroy(true, null);
		}
		else if(viewContainerForGeneral!=null)
		{
			// ◆部下詳細を削除予約
			viewContainerForGeneral.MoveAndDestroy(true, null);
		}
		else if(viewContainerForItem!=null)
		{
			// ◆アイテム一覧を削除予約
			viewContainerForItem.MoveAndDestroy(true, null);
		}
		else if(viewContainerForSortGeneral!=null)
		{
			sortingInGeneral = false;
			viewContainerForSortGeneral.MoveAndDestroy(true, null);
		}
		else if(viewContainerForSortItem!=null)
		{
			sortingInItem = false;
			viewContainerForSortItem.MoveAndDestroy(true, null);
		}
		else if(viewContainerForRalmerex!=null)
		{
			// ◆榛名ビューが残っていたら削除予約
			viewContainerForRalmerex.MoveAndDestroy(true, null);
		}
		else if(viewContainerForRalmerexTable!=null)
		{
			sortingInRalmerexTable = false;
			viewContainerForRalmerexTable.MoveAndDestroy(true, null);
		}
	}

	/// <summary>
	/// Does at most one step per call. In sort mode it removes the general list, or builds the
	/// SortView once the list is gone. Otherwise it removes the sort view, or builds the list once
	/// the sort view is gone. MyUpdate calls it every frame, so the swap finishes over a few
	/// frames.
	/// </summary>
	private void DisplayGeneralView(bool Sorting)
	{
		if(Sorting)
		{
			// ◆部下詳細を消す
			if(viewContainerForGeneral!=null) viewContainerForGeneral.MoveAndDestroy(true, null);
			else if(viewContainerForSortGeneral==null)
			{
				// The selection is cleared whenever the sort view is built, so items picked before
				// sorting are not kept.
				tempSelections.Clear();	// ◆とりあえず解除

				// ◆ビューホルダーを生成を予約
				viewContainerForSortGeneral = (Instantiate(viewContainerPrefab) as GameObject).GetComponent<ViewContainer>();
				GameManager.AdjustForUI(viewContainerForSortGeneral.transform, this.transform.GetChild(0), Vector3.down * 15);	// [NOTE]メッセージウィンドウ対策

				// ◆部下ソートタイプを生成
				sortView = (Instantiate(sortViewPrefab) as GameObject).GetComponent<SortView>();
				GameManager.AdjustForUI(sortView.transform, viewContainerForSortGeneral.transform, default(Vector3), default(Vector3));
				sortView.Init(deckSortLables);

				viewContainerForSortGeneral.MoveAndFit(0.0f);
			}
		}
		else
		{
			// ◆ソート中の部下一覧を削除
			if(viewContainerForSortGeneral!=null) viewContainerForSortGeneral.MoveAndDestroy(true, null);
			// 　◆部下詳細ビューが残っていたら削除予約
			else if(viewContainerForGeneral==null)
			{
				tempSelections.Clear();	// ◆とりあえず解除

				// The list works on a sorted copy, so sorting never reorders general_box, which
				// currentGeneralSelection indexes.
				sortedDeckBox = new List<General>(GameManager.m_player.general_box);
				SortDeckBox(sortedDeckBox);

				// ◆ビューホルダーを生成を予約
				viewContainerForGeneral = (Instantiate(viewContainerPrefab) as GameObject).GetComponent<ViewContainer>();
				GameManager.AdjustForUI(viewContainerForGeneral.transform, this.transform.GetChild(0), Vector3.down * 15);	// [NOTE]メッセージウィンドウ対策

				// On the GeneralSelect screen the table is built in General_selectDeck mode. Every
				// other screen gets General_view.
				TableItem.Type t = (curSub == Sub.GeneralSelect) ? TableItem.Type.General_selectDeck : TableItem.Type.General_view;

				if(isLargeView)
				{
					generalLargeView = (Instantiate(generalLargeViewPrefab) as GameObject).GetComponent<GeneralLargeView>();
					GameManager.AdjustForUI(generalLargeView.transform, viewContainerForGeneral.transform);
				}
				else
				{
					// ◆テーブルを生成を予約
					tableView = (Instantiate(tableViewPrefab) as GameObject).GetComponent<TableView>();
					GameManager.AdjustForUI(tableView.transform, viewContainerForGeneral.transform);
					tableView.Init(t);
				}

				viewContainerForGeneral.MoveAndFit(0.0f);
			}
		}
	}

	/// <summary>
	/// The contents are shown only while the game's current page is DECK.
	/// </summary>
	protected override bool CheckDisplayFlag()
	{
		// ◆直下に表示
		if(GameManager.cur_page == GameManager.PAGE.DECK)
		{
			return true;
		}

		return false;
	}

	// ◆ページのメニュー（コンテンツ部分）表示状態を反映
	protected override void ActivateContents(bool key)
	{
		if(key)
		{
			this.menuRoot.SetActive(key);

			// ◆ページ遷移時にリロード解除 [T.B.D.] これでいいのかは不明
			if(GameManager.countryRankingIsUpdated)
			{
				GameManager.countryRankingIsUpdated = false;
			}
		}
		else
		{
			// ◆稀に存在しない場合がある [T.B.D.]とりあえず警告を回避するための分岐
			if(darkScreen!=null) this.darkScreen.transform.parent = this.transform;
		}
	}

	/// <summary>
	/// Maps the directory name to a Sub. GeneralList and DeckHome share one screen, as do UseItem
	/// and SupplyItem. Unknown names return Sub.None.
	/// </summary>
	private Sub AnalyzeSubPage()
	{
		switch(GameManager.curDirectoryName.ToString())
		{
		case "Deck":
			return Sub.EditDeck;

		case "GeneralSelect":
			return Sub.GeneralSelect;

		case "GeneralDetail":
			return Sub.GeneralDetail;

		case "ItemList":
			return Sub.Item;

		case "SellItem":
			return Sub.SellItem;

		case "ConvItem":
			return Sub.ConvItem;

		case "Ralmerex":
			return Sub.RalmerexHome;

		case "RalmerexSelect":
			return Sub.EditRalmerex;

		case "GeneralList":
		case "DeckHome":
			return Sub.GeneralList;

		case "UseItem":
		case "SupplyItem":
			return Sub.UseItem;

		case "ChangeWeapon":
			return Sub.UseWeapon;

		case "ChangeArmor":
			return Sub.UseArmor;

		case "CvProfile":
			return Sub.CvProfile;

		default:
			return Sub.None;
		}
	}

	// ◆部下詳細暗転からのウィンドウ表示
	public void DarkInForShowGeneralDetail(int generalIndexInBox)
	{
		currentGeneralSelection = generalIndexInBox;
		this.DarkOutAndSwitchGeneralDetailMode(true);
	}

	// ◆榛名設定暗転からのウィンドウ表示
	public void ShowItemDetail(int itemIndexInBox)
	{
		currentItemSelection = itemIndexInBox;

		if(this.itemDetailWindow==null)
		{
			itemDetailWindow = (Instantiate(itemDetailWindowPrefab) as GameObject).GetComponent<ItemDetailWindow>();
			GameManager.AdjustForUI(itemDetailWindow.transform, darkScreenLayer3);

			// itemIndexInBox indexes the player's item_box directly, not sortedItemBox.
			Item item = GameManager.m_player.item_box[currentItemSelection];
			itemDetailWindow.UpdateStatus(item, "default");
		}
	}

	// ◆詳細切り替えへの暗転
	public void DarkOutAndSwitchGeneralDetailMode(bool toDetail)
	{
		Debug.Log("DarkOutAndSwitchGeneralDetailMode toDetail=" + toDetail);
		Transform trans = this.darkScreenLayer2;
		this.darkScreenForDetail = (Instantiate(darkScreenPrefab) as GameObject).GetComponent<DarkScreen>();
		Vector3 newLocalScale = new Vector3(100.0f, 100.0f, 100.0f);
		GameManager.AdjustForUI(darkScreenForDetail.transform, trans, default(Vector3), newLocalScale);

		darkScreenForDetail.GetComponent<UIWidget>().depth = 30;

		if(toDetail)
		{
			Pritevo.Outgame.OutgameUnitView outgameUnitView = GameObject.Find("UnitRoot").GetComponent<Pritevo.Outgame.OutgameUnitView>();

			this.darkScreenForDetail.FadeOutAndIn(()=>
			{
				DisplayGeneralDetail();
			}, 0.25f, 0.25f, true, outgameUnitView);
		}
		else
		{
			this.darkScreenForDetail.FadeOutAndIn(()=>
			{
				CloseGeneralDetail();
			}, 0.25f, 0.25f);
		}
	}

	// ◆詳細表示終了処理
	void CloseGeneralDetail()
	{
		Debug.Log("武将詳細画面を閉じます。");

		// ◆詳細表示削除
		if(generalDetailWindow!=null) this.generalDetailWindow.Remove();

		// ◆撤退ボタンを有効化
		if(generalDetailButton!=null) generalDetailButton.enableButton = true;

		// ◆編成ゲージが編成し直されたので一旦廃棄
		if(viewContainerForGeneral!=null) Destroy(viewContainerForGeneral.gameObject);
		DisplayGeneralView(false);
	}

	// ◆詳細表示
	void DisplayGeneralDetail()
	{
		Debug.LogFormat("武将詳細画面を表示します。: {0}, {1}", currentGeneralSelection, GameManager.m_player.general_box.Count);

		if(this.generalDetailWindow==null)
		{
			if(currentGeneralSelection<0 || currentGeneralSelection>=GameManager.m_player.general_box.Count)
			{
				Debug.LogWarning("武将が見つかりません。: " + currentGeneralSelection);
				return;
			}

			// ◆部下詳細ウィンドウ
			this.generalDetailWindow = (Instantiate(generalDetailWindowPrefab) as GameObject).GetComponent<GeneralDetailWindow>();
			generalDetailWindow.transform.SetParent(darkScreenLayer2);
			generalDetailWindow.transform.localPosition = Vector2.zero;

			General general = GameManager.m_player.general_box[currentGeneralSelection];
			generalDetailWindow.UpdateStatus(general, this.darkScreenForDetail);
		}
		viewContainerForGeneral.gameObject.SetActive(false);
	}

	//ランキング : CVプロフィール表示 
	void DisplayCvProfile()
	{
		if(this.profile == null)
		{
			if(currentGeneralSelection < 0 || currentGeneralSelection >= GameManager.m_player.general_box.Count)
			{
				Debug.LogWarning("武将が見つかりません。: " + currentGeneralSelection);
				return;
			}

			//プレハブからインスタンス取得
			this.profile = (Instantiate(profilePrefab) as GameObject).GetComponent<CharaProfile>();

			//親を設定
			profile.transform.SetParent(darkScreenLayer2);

			//座標を設定 初期設定
			profile.transform.localPosition = new Vector3(-80f, -20f, 0f);

			//大きさを設定
			profile.transform.localScale = new Vector3(0.5f,0.5f,1f);

			//プロフィールの表示設定
			General general = GameManager.m_player.general_box[currentGeneralSelection];
			profile.SetProfile(general.unit_data.unit_id);
		}

	}

	// ◆選択中の部下インデックスを返す
	// ※サーチで比較するため公開と利便上ここに入れた
	public int GetCurrentSelectionInSearchMenu()
	{
		return currentGeneralSelection;
	}

	// ◆選択中の部下インデックスを変更（メンバー変更用）
	// ※サーチで変更するため公開と利便上ここに入れた
	public void SetGeneralSelection(int generalIndex)
	{
		currentGeneralSelection = generalIndex;
	}

	public static int GetCurrentGeneralSelection()
	{
		return currentGeneralSelection;
	}

	// ◆武将詳細ウィンドウのモード変更
	void SwitchGeneralDetailWindow(GeneralDetailWindow.DispMode mode)
	{
		GameObject obj = GameObject.Find("GeneralDetailWindow(Clone)");
		if(obj!=null)
		{
			GeneralDetailWindow window = obj.GetComponent<GeneralDetailWindow>();
			window.SwitchDisplayMode(mode);
		}
		else
		{
			Debug.LogWarning("GeneralDetailWindow(Clone) が見つかりません。: " + mode);
		}
	}

	// ◆ソート状態へ
	public override void SwitchToSort()
	{
		Debug.LogWarning("SwitchToSort: " + curSub);
		switch(curSub)
		{
		case Sub.UseItem:
			sortingInUseItem = true;
			SwitchGeneralDetailWindow(GeneralDetailWindow.DispMode.Sort);
			break;

		case Sub.UseWeapon:
			sortingInUseWeapon = true;
			SwitchGeneralDetailWindow(GeneralDetailWindow.DispMode.Sort);
			break;

		case Sub.UseArmor:
			sortingInUseArmor = true;
			SwitchGeneralDetailWindow(GeneralDetailWindow.DispMode.Sort);
			break;

		default:
			if(viewContainerForGeneral!=null)
			{
				sortingInGeneral = true;
			}
			else if(viewContainerForItem!=null)
			{
				sortingInItem = true;
			}
			else if(viewContainerForRalmerexTable!=null)
			{
				sortingInRalmerexTable = true;
			}
			break;
		}
	}

	// ◆ソート画面から戻る
	public override void BackFromGeneralSort(int newSortIndex)
	{
		Debug.LogWarning("BackFromGeneralSort: " + newSortIndex);
		if(sortingInGeneral)
		{
			curDeckSortIndex = newSortIndex;
			sortingInGeneral = false;
		}
		else if(sortingInItem)
		{
			curItemSortIndex = newSortIndex;
			sortingInItem = false;
		}
		else if(sortingInRalmerexTable)
		{
			Debug.LogWarning("榛名をソート: " + newSortIndex);
			curRalmerexSortIndex = newSortIndex;
			sortingInRalmerexTable = false;
		}
		else if(sortingInUseItem)
		{
			curUseItemSortIndex = newSortIndex;
			sortingInUseItem = false;
			SwitchGeneralDetailWindow(GeneralDetailWindow.DispMode.Supplies);
		}
		else if(sortingInUseWeapon)
		{
			curUseWeaponSortIndex = newSortIndex;
			sortingInUseWeapon = false;
			SwitchGeneralDetailWindow(GeneralDetailWindow.DispMode.Weapons);
		}
		else if(sortingInUseArmor)
		{
			curUseArmorSortIndex = newSortIndex;
			sortingInUseArmor = false;
			SwitchGeneralDetailWindow(GeneralDetailWindow.DispMode.Armors);
		}
	}

	/// <summary>
	/// Sorts in place in three passes. The first is an exchange sort on the current key. The second
	/// groups equal keys and orders each group by element_index, except for keys 0 and 3. The third
	/// orders by unit_id within runs where both the current key and key 3 (rarity) are equal.
	/// </summary>
	public static void SortDeckBox(List<General> newBox)
	{
		Debug.LogWarningFormat("SortDeckBox: {0}, {1}", curDeckSortIndex, deckSortLables[curDeckSortIndex]);

		// ◆ソートキーごとに昇順・降順を決める
		for(int i=0; i<newBox.Count; i++)
		{
			// After the inner loop, position i holds the general that GetSwapFlag ranks first
			// among positions i and later, so each pass settles one position. Cost grows as n
			// squared.
			for(int j=i+1; j<newBox.Count; j++)
			{
				General generalA = newBox[i];
				General generalB = newBox[j];

				bool swapFlag = GetSwapFlag(generalA, generalB);

				// ◆入れ替え
				if(swapFlag)
				{
					General tempSwapGeneral = generalA;
					newBox[i] = newBox[j];
					newBox[j] = tempSwapGeneral;
				}
			}
		}

		// ◆同じ値のキャラを属性順に並び替える
		if(curDeckSortIndex!=0 && curDeckSortIndex!=3)
		{
			for(int k=0; k<newBox.Count-1; k++)
			{
				int range = 1;
				General generalI = newBox[k];
				General generalJ = newBox[k+range];

				// ◆ソートキーごとに処理方法を変更する
				if(DeckMenu.CheckValueDiff(generalI, generalJ) == 0)
				{
					// Finds a run of equal keys. Example: keys [5,5,5,7] at k=0 grow range to 3,
					// where 7 differs, and range-- leaves 2, so positions 0 to 2 are reordered and
					// k skips past them.
					while(DeckMenu.CheckValueDiff(generalI, generalJ) == 0)
					{
						range++;
						if(k+range>=newBox.Count) break;
						generalI = newBox[k];
						generalJ = newBox[k+range];
					}
					range--;

					for(int l=k; l<k+range; l++)
					{
						for(int m=l+1; m<=k+range; m++)
						{
							generalI = newBox[l];
							generalJ = newBox[m];

							bool swapFlag = generalI.element_index > generalJ.element_index;

							// ◆入れ替え
							if(swapFlag)
							{
								General tempSwapGeneral = generalI;
								newBox[l] = newBox[m];
								newBox[m] = tempSwapGeneral;
							}
						}
					}
					k += range;
				}
			}
		}

		// ◆名前順
		for(int n=0; n<newBox.Count-1; n++)
		{
			int range = 1;
			General generalI = newBox[n];
			General generalJ = newBox[n+range];

			// ◆ソートキーごとに処理方法を変更する
			if(CheckValueDiff(generalI, generalJ) == 0)
			{
				// The do-while always widens the run once before testing. It keeps going only
				// while both the current key and rarity match the run's first general, and it
				// stops at the end of the list.
				do
				{
					range++;
					if(n+range>=newBox.Count) break;
					generalI = newBox[n];
					generalJ = newBox[n+range];
				}
				while(CheckValueDiff(generalI, generalJ) == 0 && CheckValueDiff(generalI, generalJ, 3) == 0);
				range--;

				for(int l=n; l<n+range; l++)
				{
					for(int m=l+1; m<=n+range; m++)
					{
						generalI = newBox[l];
						generalJ = newBox[m];

						bool swapFlag = generalI.unit_data.unit_id > generalJ.unit_data.unit_id;

						// ◆入れ替え
						if(swapFlag)
						{
							General tempSwapGeneral = generalI;
							newBox[l] = newBox[m];
							newBox[m] = tempSwapGeneral;
						}
					}
				}
				n += range;
			}
		}
		
		Debug.Log(deckSortLables[curDeckSortIndex] + "でソート完了");
	}

	public void SortItemBox(List<Item> newBox)
	{
		Debug.LogWarningFormat("SortItemBox: {0}, {1}", curItemSortIndex, itemSortLables[curItemSortIndex]);
		if(curItemSortIndex < 0 || curItemSortIndex >= itemOrder.Length)
		{
			Debug.LogWarning("ソートタイプが不正です。: " + curItemSortIndex);
			return;
		}
		newBox.Sort(itemOrder[curItemSortIndex]);
		Item.DumpItems(newBox, 8);
	}

	/// <summary>
	/// 入れ替え判定
	/// </summary>
	/// <param name="a">比較するキャラクター</param>
	/// <param name="b">比較するキャラクター</param>
	private static bool GetSwapFlag(General a, General b, int sortKeyIndex = -1)
	{
		if(sortKeyIndex == -1) sortKeyIndex = curDeckSortIndex;

		int diff = CheckValueDiff(a, b, sortKeyIndex);
		bool isDescending = true;

		switch(sortKeyIndex)
		{
			case 0:
			case 1:
			case 3:
			case 5:
			case 7:
			case 9:
			case 10:
			case 12:
			case 13:
			case 14:
			case 15:
			case 16:
				isDescending = false;
				break;
		}

		if(isDescending)
		{
			return 0 < diff ? true : false;
		}
		return 0 > diff ? true : false;
	}

	/// <summary>
	/// 判定値を取得します
	/// </summary>
	private static int CheckValueDiff(General a, General b, int sortKeyIndex = -1)
	{
		if(sortKeyIndex == -1) sortKeyIndex = curDeckSortIndex;

		switch(sortKeyIndex)
		{
			case 0:
				return a.unit_data.id - b.unit_data.id;

			case 1:
				return a.totalVal - b.totalVal;

			case 2:
				return a.element_index - b.element_index;

			case 3:
				return a.rarity - b.rarity;

			case 4:
				return a.weapon_type - b.weapon_type;

			case 5:
				return a.lv - b.lv;

			case 6:
				return a.cost - b.cost;

			case 7:
				return a.hp - b.hp;

			case 8:
				// Attack interval is a float, so it is scaled by 100 and truncated before
				// subtracting. Example: 1.25 and 1.2 become 125 and 120, a difference of 5. Values
				// closer than 0.01 can come out equal.
				return ((int)(a.atk_interval * 100.0f) - (int)(b.atk_interval * 100.0f));

			case 9:
				return a.cure - b.cure;

			case 10:
				return a.mspd_index - b.mspd_index;

			case 11:
				return a.unit_data.status - b.unit_data.status;

			case 12:
				return a.unit_data.friendly - b.unit_data.friendly;

			case 13:
				return a.adjustedVal - b.adjustedVal;

			case 14:
				return a.atk - b.atk;

			case 15:
				return a.def - b.def;

			case 16:
				return a.range_index - b.range_index;

			default :
				return 0;
		}
	}

	/// <summary>
	/// Returns true when both items fall in the category for the current item sort index. Index 0
	/// compares item ids instead, and index 5 requires the same type with both items unknown.
	/// </summary>
	private static bool CompareItems(Item a, Item b)
	{
		switch(curItemSortIndex)
		{
		case 0:
			// ◆入手日の古い順
			return a.item_data.id == b.item_data.id;

		case 1:
			return a.itemType.Equals(Item.ItemType.Weapon) && b.itemType.Equals(Item.ItemType.Weapon);

		case 2:
			return a.itemType.Equals(Item.ItemType.Armor) && b.itemType.Equals(Item.ItemType.Armor);

		case 3:
			return a.itemType.Equals(Item.ItemType.Ralmerex) && b.itemType.Equals(Item.ItemType.Ralmerex);

		case 4:
			return a.itemType.Equals(Item.ItemType.Supply) && b.itemType.Equals(Item.ItemType.Supply);

		case 5:
			return a.itemType == b.itemType && a.unknown && b.unknown;

		default:
			return false;
		}
	}

	/// <summary>
	/// Returns the first general whose equipped weapon or armor has the same item_data.id as the
	/// item. For any other item type, or when no general matches, it returns null.
	/// </summary>
	public static General FindUser(Item item)
	{
		int id = item.item_data.id;
		Item.ItemType t = item.itemType;

		// 対象の武将を探す
		General target = null;
		foreach(var gen in GameManager.m_player.general_box)
		{
			if(t == Item.ItemType.Weapon)
			{
				if(gen.weapon == null) continue;

				if(gen.weapon.item_data.id == id)
				{
					target = gen;
					break;
				}
			}

			if(t == Item.ItemType.Armor)
			{
				if(gen.armor == null) continue;

				if(gen.armor.item_data.id == id)
				{
					target = gen;
					break;
				}
			}
		}
		return target;
	}

	/// <summary>
	/// Dropping the general container lets DisplayGeneralView rebuild it as a large view or as a
	/// table on the next frames.
	/// </summary>
	public void SwitchViewSize(bool toLarge)
	{
		isLargeView = toLarge;
		if(viewContainerForGeneral!=null) viewContainerForGeneral.MoveAndDestroy(true);	// 作り直す
	}

	// ◆売却実行
	public void ExecSellItem(bool containRare = false, bool doubleChecked = false)
	{
		Debug.Log("ExecSellItem");
		ConfirmWindow yn = (Instantiate(window) as ConfirmWindow).GetComponent<ConfirmWindow>();

		int totalSelectedZeni = 0;
		foreach(var item in tempSelections)
		{
			// Unknown items are counted at a tenth of their price, rounded down. Example: price 25
			// gives FloorToInt(2.5) = 2.
			if(item.unknown)
				totalSelectedZeni += Mathf.FloorToInt(item.price * 0.1f);
			else
				totalSelectedZeni += item.price;
		}

		yn.myText.color = Color.white;
		if(containRare && !doubleChecked)
		{
			yn.InitYesNo("[ff0000]レア３以上[000000]のアイテム\nが含まれています。\n\nよろしいですか？", ()=>
				{
					AudioManager.Instance.playSE(FileName.se["accept"]);
					this.ExecSellItem(true, true);	// また呼び出して次段へ行く
				},
				null, "レア売却確認");
		}
		else
		{
			yn.InitYesNo("[000000]選択したアイテムを\n[ff0000]" + totalSelectedZeni.ToString() + "銭\n[000000]で売却します\n\nよろしいですか？",  ()=>
				{
					StartCoroutine(ExecSellItemProcess());
				},
				null, "売却額確認");
		}
	}

	/// <summary>
	/// Sends the player id and the selected item ids, then adds the zeni from the result callback
	/// to the player's total. result_zeni starts at 0 and changes only if the callback assigns it.
	/// </summary>
	private IEnumerator ExecSellItemProcess()
	{
		CorrespondenceManager cm = GameObject.Find("Main Camera").GetComponent<CorrespondenceManager>();

		CorrespondenceManager.SellItem param = new CorrespondenceManager.SellItem();
        param.id = GameManager.m_player.data.id;
        foreach(Item i in tempSelections)
        {
	        param.own_item_ids.Add(i.item_data.id);
        }

		int result_zeni = 0;
        yield return StartCoroutine(cm.SellItemFunc(param,
        	// 処理結果
            (CorrespondenceManager.SellItem_rv obj) => {
            	result_zeni = obj.zeni;
			}
        ));

        GameManager.m_player.data.zeni += result_zeni;
        Debug.Log(result_zeni.ToString() + "銭を入手");

		// ◆item_boxから削除
		int idx = GameManager.m_player.item_box.Count - 1;
		// Walks item_box from the end, so RemoveAt only shifts entries that have already been
		// checked.
		while(idx >= 0)
		{
			Item myItem = GameManager.m_player.item_box[idx];
			foreach(Item i in tempSelections)
			{
				if(myItem.item_data.id == i.item_data.id)
				{
					GameManager.m_player.item_box.RemoveAt(idx);
				}
			}
			idx--;
		}
		tempSelections.Clear();
        // The item box is copied again and re-sorted with the current index, and the table is
        // reloaded, so the sold items disappear from view.
        sortedItemBox = new List<Item>(GameManager.m_player.item_box);
        SortItemBox(sortedItemBox);

		this.tableView.Reload();

		AudioManager.Instance.playSE(FileName.se["sellItem"]);
	}

	/// <summary>
	/// Asks twice. The first prompt shows the total tokusei_p, and yes calls back with
	/// doubleChecked true. The second prompt warns that the items are lost, and yes starts the
	/// conversion coroutine.
	/// </summary>
	public void ExecConvItem(bool doubleChecked = false)
	{
		ConfirmWindow yn = (Instantiate(window) as ConfirmWindow).GetComponent<ConfirmWindow>();

		int totalSelectedTokusei = 0;
		foreach(var item in tempSelections)
		{
			totalSelectedTokusei += item.tokusei_p;
		}

		yn.myText.color = Color.white;
		if(!doubleChecked)
		{
			yn.InitYesNo("[000000]選択したアイテムを\n[FF0000]特性P " + totalSelectedTokusei.ToString() + "ポイント\n[000000]に変換します。\n\nよろしいですか？", ()=>
				{
					this.ExecConvItem(true);
					AudioManager.Instance.playSE(FileName.se["accept"]);
				},
				null, "変換確認");
		}
		else
		{
			yn.InitYesNo("[FF0000]変換に使用した\n「アイテム」は失われてしまいます。\n\n[000000]本当によろしいですか？", ()=>
				{
					StartCoroutine(ExecConvItemProcess());
				},
				null, "変換最終確認");
		}
	}

	private IEnumerator ExecConvItemProcess()
	{
		CorrespondenceManager cm = GameObject.Find("Main Camera").GetComponent<CorrespondenceManager>();

		// ◆送信データ
		CorrespondenceManager.SellItem param = new CorrespondenceManager.SellItem();
        param.id = GameManager.m_player.data.id;
        foreach(Item i in tempSelections)
        {
	        param.own_item_ids.Add(i.item_data.id);
        }

		// The request reuses the SellItem parameter type with the same id lists. All local updates
		// happen in DisplayConvItemResult, called from the result callback.
		yield return StartCoroutine(cm.ConvItemFunc(param,
        	// ◆処理結果
            (CorrespondenceManager.ConvItem_rv res) => {
            	DisplayConvItemResult(res);
			}
        ));
	}

	// ◆変換結果の反映
	void DisplayConvItemResult(CorrespondenceManager.ConvItem_rv res)
	{
		Debug.LogWarningFormat("特性P: {1} (+{0})", res.add_tokusei_p, res.tokusei_point);

        GameManager.m_player.data.tokusei_point = res.tokusei_point;

		// ◆item_boxから削除
		int totalTokusei = 0;
		for(int i=GameManager.m_player.item_box.Count-1; i>=0; i--)
		{
			Item myItem = GameManager.m_player.item_box[i];
			foreach(Item selItem in tempSelections)
			{
				if(myItem.item_data.id == selItem.item_data.id)
				{
					totalTokusei += selItem.tokusei_p;	// [NOTE]アイテム破棄分を格納
					GameManager.m_player.item_box.RemoveAt(i);
				}
			}
		}
		tempSelections.Clear();

		if(res.add_tokusei_p<=0)
		{
			Debug.LogError("特性Pをロストしました。: " + totalTokusei);
		}

        sortedItemBox = new List<Item>(GameManager.m_player.item_box);
        SortItemBox(sortedItemBox);
		this.tableView.Reload();

		AudioManager.Instance.playSE(FileName.se["convItem"]);
	}

	/// <summary>
	/// Works only on the GeneralDetail screen and uses the first general of the current deck. It
	/// returns without sound or fade when there are no decks, the deck is empty, or that general is
	/// not in general_box.
	/// </summary>
	public void GotoCharacterViewer()
	{
		General gen = null;
		if(GameManager.m_player.decks.Count>0)
		{
			gen = GameManager.m_player.decks[GameManager.m_player.curDeckIndex].generals.Count<=0 ? null : GameManager.m_player.decks[GameManager.m_player.curDeckIndex].generals[0];
		}
		if(gen == null)
		{
			 return;
		}


		// ◆開いている場合のみ
		if(curSub != Sub.GeneralDetail)
		{
			return;
		}

		// ◆フォーカス可能な状態で演出なく切り替わるので別メソッドで参照
		int gen_index = GameManager.m_player.general_box.IndexOf(gen);

		Debug.LogFormat("GotoCharacterViewer: {0}, {1}, {2}", GameManager.m_player.decks[GameManager.m_player.curDeckIndex].generals.Count, gen_index, gen);
		if(gen_index<0 || gen_index>=GameManager.m_player.general_box.Count)
		{
			Debug.LogWarning("武将が見つかりません。: " + gen_index);
			return;
		}
		AudioManager.Instance.playSE(FileName.se["accept"]);
		StartCoroutine(DarkOutAndGotoCharacterViewer());
	}

	/// <summary>
	/// Fades out over 0.25 seconds and drops StatusLayer to depth 69. It then hides the tab
	/// background and status and sets curDetailSub to viewer, which makes MyUpdate clear the lists
	/// and build the CharaImageViewer. After a further 0.25 seconds it fades back in and releases
	/// the dark screen.
	/// </summary>
	IEnumerator DarkOutAndGotoCharacterViewer()
	{
		// ◆暗転
		this.darkScreen = (Instantiate(this.darkScreenPrefab) as GameObject).GetComponent<DarkScreen>();
		this.darkScreen.transform.SetParent(this.darkScreenLayer);
		this.darkScreen.FadeOutAndSet(null, 0.25f);

		SetStatusDepth(69);

		yield return new WaitForSeconds(0.25f);

		// ◆表示の切替
		SetTabBG(false);
		SetStatus(false);
		curDetailSub = DetailSub.viewer;

		yield return new WaitForSeconds(0.25f);

		// ◆HOMEへ
		darkScreen.FadeInAndDelete(0.25f, 0.25f, true);
		darkScreen = null;
	}

	// ◆キャラビュアー終了（HOMEに戻る）
	public void EndCharacterViewer()
	{
		AudioManager.Instance.playSE(FileName.se["accept"]);
		StartCoroutine(DarkOutAndGotoHome());
	}
	/// <summary>
	/// Mirrors the viewer entry. It fades out, returns curDetailSub to main, and shows the tab
	/// background and status, which rebuilds the detail window. It fades back in and finally
	/// restores StatusLayer to depth 70.
	/// </summary>
	IEnumerator DarkOutAndGotoHome()
	{
		// ◆暗転
		this.darkScreen = (Instantiate(this.darkScreenPrefab) as GameObject).GetComponent<DarkScreen>();
		this.darkScreen.transform.SetParent(this.darkScreenLayer);
		this.darkScreen.FadeOutAndSet(null, 0.25f);
		yield return new WaitForSeconds(0.25f);

		// ◆表示の切替
		curDetailSub = DetailSub.main;
		SetTabBG(true);
		SetStatus(true);

		yield return new WaitForSeconds(0.25f);

		// ◆HOMEへ
		darkScreen.FadeInAndDelete(0.25f, 0.25f, true);
		darkScreen = null;

		SetStatusDepth(70);
	}

	void SetTabBG(bool visible)
	{
		// TabBG is looked up as a sibling under this object's parent, so the page must stay
		// parented where that child exists.
		Transform parentTrans = this.transform.parent;
		GameObject objTabBG = parentTrans.FindChild("TabBG").gameObject;
		objTabBG.SetActive(visible);
	}

	void SetStatus(bool visible)
	{
		Transform parentTrans = this.transform.parent;
		GameObject objStatus = parentTrans.FindChild("StatusLayer").gameObject;
		objStatus.SetActive(visible);

		// GameObject.Find only finds active objects, so the root is cached while it is visible.
		// That keeps it available to be shown again after being hidden.
		if(charaUpRoot==null) charaUpRoot = GameObject.Find("CharaUpRoot");
		charaUpRoot.SetActive(visible);

		// Hiding removes the detail window. Showing recreates it through DisplayGeneralDetail,
		// which needs currentGeneralSelection to still be valid.
		if(!visible)
		{
			generalDetailWindow.Remove();
			generalDetailWindow = null;
		}
		else
		{
			DisplayGeneralDetail();
		}
	}

	void SetStatusDepth(int depth)
	{
		Transform parentTrans = this.transform.parent;
		GameObject objStatus = parentTrans.FindChild("StatusLayer").gameObject;
		// Sets the depth of the StatusLayer panel under the parent. The viewer coroutines pass 69
		// and 70.
		UIPanel p = objStatus.GetComponent<UIPanel>();
		p.depth = depth;
	}

	// ◆補給アイテムを1つでもクリックしたら補給アイテム詳細を表示
	public void DisplaySupplyItem()
	{
		// ◆アイテム選択再開
		GameObject.Find("GeneralDetailWindow(Clone)").GetComponent<GeneralDetailWindow>().DisplayItemDetail(GameManager.m_player.item_box.IndexOf(tempSelections[0]));
	}

	// ◆GeneralDetailWindowで仮選択した「GetMulitSelectSupplyIndex」の書き換え
	public List<int> GetMulitSelectItemIndex()
	{
		// Maps each selected item to its index in item_box. IndexOf gives -1 for an item no longer
		// in the box. The selection is cleared before the indexes are returned.
		List<int> results = new List<int>();
		foreach(var item in tempSelections)
		{
			// ◆RemoveAllしていないバージョン（別パッケージ等のロスト防止）
			results.Add(GameManager.m_player.item_box.IndexOf(item));
		}

		// ◆もう仮選択はいらない
		tempSelections.Clear();
		return results;
	}
}

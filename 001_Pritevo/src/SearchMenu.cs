/*
 * Drives the search page UI. Each frame, MyUpdate maps GameManager.curDirectoryName to a Sub state
 * and creates, swaps or tears down the home window, dim screen, general list and sort view to
 * match it. Teardown spans several frames: a branch that starts a MoveAndDestroy returns at once,
 * and a later frame builds the next view after the old reference reads null. Choosing a general
 * fades a second dim screen and swaps the detail window in or out at the fade's midpoint.
 * Confirming the modal starts GameManager.StartSearch, and inSearchStartProcess blocks repeat
 * confirmations until BackToSearchHome clears it.
 */
using UnityEngine;
using System.Collections;
using Pritevo.Audio;
using Pritevo.Utility;

public class SearchMenu : PageHundler
{
	[SerializeField]private GameObject darkScreenPrefab;
	/// <summary>
	/// Dim overlay shared by the SelectGeneral state and the search start and result effects. Home
	/// fades it out only after both effect_searchResult and searchResultManager are null.
	/// </summary>
	private DarkScreen darkScreen;

	/// <summary>
	/// A new overlay is made for each open or close of the detail window, and this field keeps only
	/// the latest one.
	/// </summary>
	private DarkScreen darkScreenForDetail;
	
	[SerializeField]private GameObject searchHomeWindowPrefab;
	private SearchHomeWindow searchHomewindow;
	
	[SerializeField]private GameObject tableViewPrefab;
	private TableView tableView;
	
	[SerializeField]private GameObject generalDetailWindowPrefab;
	private GeneralDetailWindow generalDetailWindow;
	
	[SerializeField]private GameObject viewContainerPrefab;
	/// <summary>
	/// viewContainerForGeneral parents tableView and viewContainerForSort parents sortView. Whether
	/// these are null decides which view MyUpdate and DisplaySortView build next.
	/// </summary>
	private ViewContainer viewContainerForGeneral;
	private ViewContainer viewContainerForSort;
	
	[SerializeField]private GameObject sortViewPrefab;
	private SortView sortView;
	
	/*
	 捜索チケットのセリフ有り。
	 変更があった場合は言葉を入力する。
	 */
	[SerializeField]private GameObject effect_searchStartPrefab;
	private GameObject effect_searchStart;
	
	//捜索リザルトのセリフ有り
	[SerializeField]private GameObject effect_searchResultPrefab;
	private GameObject effect_searchResult;
	
	[SerializeField]private Transform announceLayer;
	[SerializeField]private Transform darkScreenLayer2;
	[SerializeField]private Transform darkScreenLayer;
	[SerializeField]private GameObject window;
	
	/// <summary>
	/// Assigned two seconds after the result effect starts, so for that gap Home still sees no
	/// manager.
	/// </summary>
	[SerializeField]private GameObject searchResultManagerPrefab;private SearchResultManager searchResultManager;
	
	private UIButton searchStartButton;
	
	/// <summary>
	/// Set by StartSearch and cleared only by BackToSearchHome. While it is true,
	/// DisplayStartSearchWindow ignores further clicks.
	/// </summary>
	private bool inSearchStartProcess;
	
	/// <summary>
	/// Index into GameManager.m_player.general_box, or -1 when no general is chosen.
	/// </summary>
	private int  currentGeneralSelection = -1;
	
	public enum Sub{
		Home, // ディフォルトだが、アイコン押下時のアニメーションが行われる
		SelectGeneral,
		None, // タブをどっかに移動させる
	};
	
	/// <summary>
	/// Static, so other classes can read the current sub state without a reference to this menu.
	/// </summary>
	public static Sub curSub = Sub.Home;
	
	protected override void Start(){
		base.Start();
	}
	
	public override void MyUpdate() {
		// Refreshed every frame from the directory name before the base update runs.
		curSub = AnalyzeSubPage();
		
		base.MyUpdate();
		
		switch (curSub) {
		case Sub.Home:
			// Once the sort container is destroyed, Unity's == reports sortView as null, and later
			// frames fall through to the general-list branch and then the normal Home display.
			if (sortView != null){// このif文内はお約束
				DeckMenu.sortingInGeneral = false;// HOMEの処理を書く時も、ここは書く。　古い表示を削除してから基本表示を行う
				viewContainerForSort.MoveAndDestroy(true);
				return;
			} else if (viewContainerForGeneral != null) {
				// Reactivated first because ShowGeneralDetail deactivates this container while a
				// detail window is open.
				viewContainerForGeneral.gameObject.SetActive(true);
				viewContainerForGeneral.MoveAndDestroy(true);
				return;
			}
			
			if (darkScreen != null && effect_searchResult == null && searchResultManager == null){ // effectは演出のエフェクトが終わったかどうかをさしている。これがnullでない時にはまだ演出が終わっていない。
																	          // searchResultManagerはそのあとの結果表示のマネージャ。こっちは有っただけでも演出中
				darkScreen.FadeInAndDelete();
			}
			
			// Built only while absent, so Home creates one window and then leaves it alone on
			// later frames.
			if (searchHomewindow == null) {
				searchHomewindow = GameObject.Instantiate(searchHomeWindowPrefab).GetComponent<SearchHomeWindow>();
				searchHomewindow.transform.parent = menuRoot.transform;
				searchHomewindow.transform.localPosition = Vector2.zero;
				searchHomewindow.MoveAndFit (0f); //0秒で(アニメーションなしで)動き出す
			}
			
			// searchHomewindowの場合はMoveAndFitで始まる
			// もし隠す場合はMoveAndDestroyで隠してDestroyする
			break;
		
		case Sub.SelectGeneral:
			// The start button is found by name on a frame when it is still null, so its enabled
			// state is first set on the next frame. From then on it is enabled only while a detail
			// window exists.
			if (searchStartButton != null) {
				searchStartButton.isEnabled = generalDetailWindow != null;
			} else {
				GameObject obj = GameObject.Find("ApplyGeneral");
				
				if (obj) {
					searchStartButton = obj.GetComponent<UIButton>();
				}
			}
			
			if (darkScreen == null) {
				darkScreen = GameObject.Instantiate(darkScreenPrefab).GetComponent<DarkScreen>();
				darkScreen.m_alpha = 0.5f; // DarkScreenはm_alphaの値にして暗くなる。通常は１。2016/05/20
				
				GameManager.AdjustForUI (darkScreen.transform, menuRoot.transform, Vector3.zero, Vector3.one * 100f); 
			}
			
			// Runs every frame, but the null checks inside DisplaySortView mean the views are
			// built only once per transition.
			DisplaySortView(DeckMenu.sortingInGeneral);
			
			break;
		
		// Only the sort view and home window are removed here; the general list container is left
		// in place.
		case Sub.None: // SendPageトリガーを使った時にSearchMenuの情報が不要になったらNoneとしてupdateする
			if (sortView != null){// このif文内はお約束
				DeckMenu.sortingInGeneral = false;// HOMEの処理を書く時も、ここは書く。　古い表示を削除してから基本表示を行う
				viewContainerForSort.MoveAndDestroy(true);
				return;
			} 
			
			if (searchHomewindow != null) {
				searchHomewindow.MoveAndDestroy();
			}
			
			break;
		}
	}
	
	// sortで戻ってきたときの挙動を決める。player.general_boxを変更できるのはGameManagerだけ。
	public override void SwitchToSort(){
		// Acts only while the general list exists. The flag makes the next DisplaySortView(true)
		// destroy the list and then build the sort view, and the selection is cleared because the
		// list disappears first.
		if (viewContainerForGeneral != null) {
			DeckMenu.sortingInGeneral = true; // trueにするとToSortから通れない。falseになる瞬間だけ通れる
			
			currentGeneralSelection = -1;  // Generalを選択する画面だけ先に消すのでcurrentIndexで判断できない
		}
	}
	
	public override void BackFromGeneralSort(int newSortIndex){
		// Sorts a copy of general_box, so the player's own list order is unchanged. Clearing the
		// flag makes the next frame's DisplaySortView(false) remove the sort view and rebuild the
		// general list.
		if (DeckMenu.sortingInGeneral) {
			DeckMenu.curDeckSortIndex = newSortIndex;
			DeckMenu.sortedDeckBox = new System.Collections.Generic.List<General>(GameManager.m_player.general_box);
			DeckMenu.SortDeckBox(DeckMenu.sortedDeckBox);
			
			DeckMenu.sortingInGeneral = false;
			// 表示は次のフレームで。tableViewで行うように変更した
		}
	}
	
	protected override bool CheckDisplayFlag(){
		if (GameManager.cur_page == GameManager.PAGE.SEARCH) {
			return true;
		}
		
		return false;
	}
	
	public void ShowExpressionOfSearchStart(){
		// generalDetailWindow must exist here because it is dereferenced without a check.
		generalDetailWindow.MoveAndDestroy(0f);
		GameObject.Find("PlayerStatusWindow").GetComponent<PlayerStatusWindow>().MoveAndHide(0f);
		GameObject.Find("PageInfo").GetComponent<PageInfo>().MoveAndHide(0f);
		
		menuRoot.SetActive(true);
		
		// Any existing overlay is destroyed and replaced, so the new one always sits under
		// darkScreenLayer rather than menuRoot.
		if (darkScreen != null) {
			Destroy(darkScreen.gameObject);
		}
		
		darkScreen = GameObject.Instantiate(darkScreenPrefab).GetComponent<DarkScreen>();
		GameManager.AdjustForUI(darkScreen.transform, darkScreenLayer, Vector3.zero, Vector3.one * 100f); 
		darkScreen.m_alpha = 0.5f;
		
		effect_searchStart = GameObject.Instantiate(effect_searchStartPrefab);
		GameManager.AdjustForUI(effect_searchStart.transform, GameObject.Find("SS5_View").transform, Vector3.zero, (Vector3)Vector2.one * 0.5f);
		
		AudioManager.Instance.playSE (FileName.se ["startSearch"],1);
	}
	
	/// <summary>
	/// After wait seconds this fades the dim screen, re-runs the Search tab action and restores
	/// both status widgets. Clearing inSearchStartProcess lets a new search be confirmed.
	/// </summary>
	public IEnumerator BackToSearchHome(float wait)
	{
		yield return new WaitForSeconds(wait);
		
		if (darkScreen != null) {
			darkScreen.FadeInAndDelete();
		}
		
		GameObject.Find("TabView").GetComponent<TabView>().ExecuteNodeAction("Search");
		GameObject.Find("PlayerStatusWindow").GetComponent<PlayerStatusWindow>().SetAsDefault();
		GameObject.Find("PageInfo").GetComponent<PageInfo>().SetAsDefault();
		
		inSearchStartProcess = false;
	}
	
	// ShowExpressionOfSearchStartを終えた後に呼ばれるコールバックの第２弾
	public void ShowExpressionOfSearchResult(SearchResultManager.Info info)
	{
		// An existing overlay is reused, but either way it is reparented to darkScreenLayer before
		// fading.
		if (darkScreen == null) {
			darkScreen = GameObject.Instantiate(darkScreenPrefab).GetComponent<DarkScreen>();
			darkScreen.m_alpha = 0.5f;
		}
		
		GameManager.AdjustForUI(darkScreen.transform, darkScreenLayer, Vector3.zero, Vector3.one * 100f); 
		darkScreen.FadeOutAndSet();
		
		effect_searchResult = GameObject.Instantiate(effect_searchResultPrefab);
		GameManager.AdjustForUI(effect_searchResult.transform, GameObject.Find("SS5_View").transform, Vector3.zero, (Vector3)Vector2.one * 0.5f);
		
		AudioManager.Instance.playSE (FileName.se["resultSearch"], 1);

		// The results appear two seconds after the effect and sound start.
		StartCoroutine(AnnounceSearchResult(info, 2.0f));
	}

	private IEnumerator AnnounceSearchResult(SearchResultManager.Info info, float wait)
	{
		yield return new WaitForSeconds(wait);
		
		searchResultManager = GameObject.Instantiate(searchResultManagerPrefab).GetComponent<SearchResultManager>();
		GameManager.AdjustForUI(searchResultManager.transform, announceLayer, default(Vector3), default(Vector3));
		
		searchResultManager.Init(info);
	}
	
	/// <summary>
	/// "Search" maps to Home and "SelectGeneral" maps to SelectGeneral; any other name, such as one
	/// seen mid-transition or from a parent directory, gives None.
	/// </summary>
	private Sub AnalyzeSubPage()
	{
		// サブの名前から選択情報を割り出す
		if ((GameManager.curDirectoryName).ToString () == "Search") {
			return Sub.Home;
		} else if ((GameManager.curDirectoryName).ToString () == "SelectGeneral") {
			return Sub.SelectGeneral;
		}
		
		return Sub.None; // 切替えの中間時や、上位のディレクトリであることを示している。
	}

	public void DarkInForShowGeneralDetail(int generalIndexInBox)
	{
		currentGeneralSelection = generalIndexInBox; // -1の場合はGeneralを外す
		
		Transform parentForWindow = darkScreenLayer2;
		// The overlay sits at depth 30 under darkScreenLayer2, and ShowGeneralDetail runs inside
		// FadeOutAndIn with a 0.5 argument.
		darkScreenForDetail = Instantiate(darkScreenPrefab).GetComponent<DarkScreen>();
		darkScreenForDetail.transform.parent = parentForWindow;
		darkScreenForDetail.transform.localPosition = Vector2.zero;
		darkScreenForDetail.GetComponent<UIWidget>().depth = 30;
		
		darkScreenForDetail.FadeOutAndIn(()=>ShowGeneralDetail(), 0.5f);
	}

	private void ShowGeneralDetail ()
	{
		
		// With -1, any open window is removed, the list and menu are shown again, and the
		// ApplyGeneral tab node is disabled. Otherwise the menu and list are hidden and a window
		// for general_box[currentGeneralSelection] is built, so the index must be in range.
		if (currentGeneralSelection == -1) {
			if (generalDetailWindow != null) {
				generalDetailWindow.Remove();
				menuRoot.SetActive(true);
			}
			
			GameObject.Find("ApplyGeneral").GetComponent<TabNode>().enableButton = false;
			viewContainerForGeneral.gameObject.SetActive(true);
		} else {
			menuRoot.SetActive(false);
			
			Transform parentForWindow = darkScreenLayer2;
			generalDetailWindow = Instantiate(generalDetailWindowPrefab).GetComponent<GeneralDetailWindow>();
			generalDetailWindow.transform.parent = parentForWindow;
			generalDetailWindow.transform.localPosition = Vector2.zero; // 　UpdateStatusする前に、親を決定(アタッチ)するといい
			
			General g = GameManager.m_player.general_box[currentGeneralSelection];
			generalDetailWindow.UpdateStatus(g);
			
			viewContainerForGeneral.gameObject.SetActive(false);
		}
	}

	public void DarkInForCloseGeneralDetail()
	{
		// Same fade as DarkInForShowGeneralDetail, but with the selection forced to -1 so that
		// ShowGeneralDetail closes the window.
		currentGeneralSelection = -1;
		
		Transform parentForWindow = darkScreenLayer2;
		darkScreenForDetail = Instantiate(darkScreenPrefab).GetComponent<DarkScreen>();
		darkScreenForDetail.transform.parent = parentForWindow;
		darkScreenForDetail.transform.localPosition = Vector2.zero;
		darkScreenForDetail.GetComponent<UIWidget>().depth = 30;
		
		darkScreenForDetail.FadeOutAndIn(()=>ShowGeneralDetail(), 0.5f);
	}

	public int GetCurrentSelectionInSearchMenu()
	{
		return currentGeneralSelection;
	}
	
	// searchStartボタンから呼ばれている
	public void DisplayStartSearchWindow()
	{
		if (inSearchStartProcess) {
			return;
		}
		
		// The modal is instantiated on every call; only inSearchStartProcess prevents a second
		// one.
		GameObject wind = GameObject.Instantiate (window) as GameObject;
		
		int selectedGeneralIdx = currentGeneralSelection;
		
		int cost = 1;
		
		// 以下モーダルの設定
		string wind_title = "捜索開始確認";
		string wind_message = "「捜索チケット」を１枚消費して";
		string wind_message2 = "捜索を開始します。";
		string wind_message3 = "宜しいですか？";
		
		// The lambda captures the index and cost as locals, so a later change to
		// currentGeneralSelection does not alter a search that is already confirmed.
		wind.GetComponent<ConfirmWindow>().InitYesNo(wind_message, () => StartSearch (selectedGeneralIdx, cost), null, wind_title, true, 0, string.Empty, ConfirmWindow.Type.Search);
		
		// Children 2, 7 and 11 are reached by position, so these labels depend on the child order
		// in the window prefab.
		UILabel mLabel = wind.transform.GetChild(2).GetComponent<UILabel>();
		mLabel.transform.localPosition = new Vector3(0, 40);
		mLabel.fontSize = 26;
		mLabel.spacingX = -3;
		
		mLabel = wind.transform.GetChild(7).GetComponent<UILabel>();
		mLabel.transform.localPosition = new Vector3(0, 26);
		mLabel.enabled = true;
		mLabel.fontSize = 30;
		mLabel.spacingX = -2;
		mLabel.text = wind_message2;
		
		mLabel = wind.transform.GetChild(11).GetComponent<UILabel>();
		mLabel.enabled = true;
		mLabel.transform.localPosition = new Vector3(0, -7);
		mLabel.fontSize = 26;
		mLabel.spacingX = -3;
		mLabel.text = wind_message3;
	}
	
	private void StartSearch(int generalIdx, int cost)
	{
		// Set before the coroutine starts, so a second confirmation arriving in the meantime is
		// ignored.
		inSearchStartProcess = true;// ダブルクリックされると座標がよくわからなくなる
		
		GameManager gm = GameObject.Find("Main Camera").GetComponent<GameManager>();
		// The coroutine runs on this component, so Unity stops it if this GameObject is
		// deactivated or destroyed.
		StartCoroutine(gm.StartSearch(generalIdx, cost));
	}
	
	protected override void ActivateContents(bool key){
		// true shows menuRoot, while false only removes the home window and leaves menuRoot
		// active.
		if (key) {
			menuRoot.SetActive (key);
		} else if (searchHomewindow != null) {
			searchHomewindow.MoveAndDestroy();
		}
	}
	
	// SearchのHomeウィンドウから移動してきたときに発火（ソート開始時にも発火）
	// SearchHomeMenuから呼ばれている
	public void DisplayGeneralListForSelectSearch()
	{
		if (searchHomewindow != null) {
			searchHomewindow.MoveAndDestroy();
		}
		
		// The guard is tableView rather than the container, so the list is built once until its
		// container is destroyed.
		if (tableView == null) {
			viewContainerForGeneral = Instantiate(viewContainerPrefab).GetComponent<ViewContainer>();
			GameManager.AdjustForUI( viewContainerForGeneral.transform, transform.GetChild(0), new Vector3(0, -15), default(Vector3));
			
			tableView = Instantiate(tableViewPrefab).GetComponent<TableView>(); // tableviewは名前を変えない
			GameManager.AdjustForUI(tableView.transform, viewContainerForGeneral.transform, default(Vector3), default(Vector3));
			
			tableView.Init(TableItem.Type.General_selectSearch);
			
			viewContainerForGeneral.MoveAndFit();//　teleportToのアニメーションを行うtrueでも、ここではfalseと同じ扱い。フェードインのためのcbがnullであるかを確認しているため
		}
	}
	
	// SelectGeneralのウィンドウからDisplayしたときに発火。SelectGeneralで画面移動した時は発火しない（ていうか移動した時はDirectoryからトリガーが放たれてる）
	private void DisplaySortView(bool toSort)
	{
		if (searchHomewindow != null) {
			searchHomewindow.MoveAndDestroy();
		}
		
		// Example: with the flag set and the list present, frame one starts the list teardown and
		// returns. On a later frame the list reads null and the sort view is built.
		if (toSort) { // ソートするとき
			// GeneralListのViewを削除しとく
			if (viewContainerForGeneral != null) { // このページに来るときはまだgeneralListが残ってるはず。
				
				viewContainerForGeneral.MoveAndDestroy();
				
				return;
			}
			
			if (sortView == null) {
				viewContainerForSort = Instantiate(viewContainerPrefab).GetComponent<ViewContainer>();
				GameManager.AdjustForUI( viewContainerForSort.transform, transform.GetChild(0), Vector3.down * 15, default(Vector3));
				
				sortView = Instantiate(sortViewPrefab).GetComponent<SortView>();
				GameManager.AdjustForUI( sortView.transform, viewContainerForSort.transform, default(Vector3), default(Vector3));
				
				sortView.Init(DeckMenu.deckSortLables);
				viewContainerForSort.MoveAndFit();
			}
		} else { // ソートレイアウトからキャンセルするとき
			// ソートのウィンドウを消しておく
			if (viewContainerForSort != null) {
				viewContainerForSort.MoveAndDestroy();
				
				return;
			}
			
			if (viewContainerForGeneral == null) {
				// The sorted copy is refreshed from the current general_box before the list is
				// rebuilt.
				DeckMenu.sortedDeckBox = new System.Collections.Generic.List<General>(GameManager.m_player.general_box);
				DeckMenu.SortDeckBox(DeckMenu.sortedDeckBox);
				
				viewContainerForGeneral = Instantiate(viewContainerPrefab).GetComponent<ViewContainer>();
				GameManager.AdjustForUI( viewContainerForGeneral.transform, transform.GetChild(0), Vector3.down * 15, default(Vector3));
				
				tableView = Instantiate(tableViewPrefab).GetComponent<TableView>();
				GameManager.AdjustForUI(tableView.transform, viewContainerForGeneral.transform, default(Vector3), default(Vector3));
				
				tableView.Init(TableItem.Type.General_selectSearch);
				
				viewContainerForGeneral.MoveAndFit();//　teleportToのアニメーションを行うtrueでも、ここではfalseと同じ扱い。フェードインのためのcbがnullであるかを確認しているため
			}
		}
	}
}

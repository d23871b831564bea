/*
 * Runs the country page. On Start it hides its root and launches a coroutine that waits for any
 * running communication, fetches the crop ranking, rebuilds the static countries list ordered by
 * index, and clears loadingCountryData. Each MyUpdate maps the current directory name to a sub
 * page and creates or tears down ViewContainers: Achievement and WeeklyAchievement each host a
 * CountryView, while Crop hosts a CountryKokudakaView. A switch first destroys the other
 * containers; the new one is built only on an update where neither other container exists and
 * loading has finished. ActivateContents(true) shows the root and adds a single dark backdrop.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Pritevo.Audio;
using Pritevo.MasterDataManager;
using Pritevo.Utility;

public class CountryMenu : PageHundler
{
	[SerializeField]
	private GameObject
		darkScreenPrefab;
	// 黒い背景
	private DarkScreen
		darkScreen;

	[SerializeField]
	private GameObject
		countryViewPrefab;
	// 現状レベルしか表示してないが恐らく
	// 他の報酬情報が来ようが対応出来る。
	private CountryView
		countryView;

	private ConfirmWindow
		window;

	// Level付き
	[SerializeField]
	private GameObject
		viewContainerPrefab;
	private ViewContainer
		viewContainerForCrop;
	// UpcomingQuestMenu.menuRootに居座るViewContaier
	private ViewContainer
		viewContainerForAchievement;
	private ViewContainer
		viewContainerForWeekAchievement;

	// ランキングを101位まで持っているのでスクロールで表示する
	[SerializeField]
	private GameObject
		countryKokudakaViewPrefab;
	private CountryKokudakaView
		countryKokudakaView;
	private ViewContainer
		viewContainerForKokudaka;

	// ○○配下ボタン
	private TabNode
		generalDetailButton;

	private Sub curSub = Sub.None;

	public class RankingInfo
	{
		public CorrespondenceManager.StPlayer	playerData = new CorrespondenceManager.StPlayer ();
		public int rank = 1;
	}

	/// <summary>
	/// Static so other views read them directly. countries is refilled by GetCropRankingData and
	/// later re-sorted in place by CountryKokudakaView.Init.
	/// </summary>
	public static List <Country>	countries = new List<Country>();
	public static List <RankingInfo> ranking = new List<RankingInfo>();
	public static int my_rank = 0;

	/// <summary>
	/// Stays true after a failed or empty fetch, because only the end of GetCropRankingData clears
	/// it; in that case MyUpdate builds no views.
	/// </summary>
	public static bool loadingCountryData = false;

	protected override void Awake ()
	{
	}
	
	// Use this for initialization
	protected override void Start ()
	{
		base.Start ();

		// サブ画面やCountryMenuが非表示の状態で
		// データが取得できていない状態でMyUpdateの処理を行うと
		// クラッシュする恐れがあるのでここでtrueにする

		// 表示されるまでは非表示にすればいい
		menuRoot.SetActive (false);
		loadingCountryData = true;
		StartCoroutine (GetCropRankingData ());
	}

	public override void MyUpdate ()
	{
		// 表示しているサブページを判別
		curSub = AnalyzeSubPage ();
		base.MyUpdate ();

		switch (curSub) {
			case Sub.WeeklyAchievement:
				// The branches are exclusive, so tearing down another container and building this
				// one happen on separate MyUpdate calls.
				if (viewContainerForCrop != null) {
					viewContainerForCrop.MoveAndDestroy (true);
				} else if (viewContainerForAchievement != null) {
					viewContainerForAchievement.MoveAndDestroy (true);
				} else if (viewContainerForWeekAchievement == null && loadingCountryData == false) {
					viewContainerForWeekAchievement = (Instantiate (viewContainerPrefab) as GameObject).GetComponent <ViewContainer> ();
					// The container sits under this menu's first child, 15 units down. The
					// CountryView is parented into it and initialised with the sub page name
					// before MoveAndFit runs.
					GameManager.AdjustForUI (viewContainerForWeekAchievement.transform, transform.GetChild (0), new Vector3 (0.0f, -15.0f, 0.0f), Vector3.zero);
					countryView = (Instantiate (countryViewPrefab) as GameObject).GetComponent <CountryView> ();
					GameManager.AdjustForUI (countryView.transform, viewContainerForWeekAchievement.transform, Vector3.zero, Vector3.zero);
					countryView.Init ("WeeklyAchievement");
					viewContainerForWeekAchievement.MoveAndFit ();
				}
				break;
			case Sub.Achievement:
				if (viewContainerForCrop != null) {
					viewContainerForCrop.MoveAndDestroy (true);
				} else if (viewContainerForWeekAchievement != null) {
					viewContainerForWeekAchievement.MoveAndDestroy (true);
				} else if (viewContainerForAchievement == null && loadingCountryData == false) {
					viewContainerForAchievement = (Instantiate (viewContainerPrefab) as GameObject).GetComponent <ViewContainer> ();
					GameManager.AdjustForUI (viewContainerForAchievement.transform, transform.GetChild (0), new Vector3 (0.0f, -15.0f, 0.0f), Vector3.zero);
					countryView = (Instantiate (countryViewPrefab) as GameObject).GetComponent <CountryView> ();
					GameManager.AdjustForUI (countryView.transform, viewContainerForAchievement.transform, Vector3.zero, Vector3.zero);
					countryView.Init ("Achievement");
					viewContainerForAchievement.MoveAndFit ();
				}
				break;
			case Sub.Crop:
				if (viewContainerForAchievement != null) {
					viewContainerForAchievement.MoveAndDestroy (true);
				} else if (viewContainerForWeekAchievement != null) {
					viewContainerForWeekAchievement.MoveAndDestroy (true);
				} else if (viewContainerForCrop == null && loadingCountryData == false) {
					viewContainerForCrop = (Instantiate (viewContainerPrefab) as GameObject).GetComponent <ViewContainer> ();
					// The crop container is placed 20 units up, unlike the achievement containers'
					// 15 down.
					GameManager.AdjustForUI (viewContainerForCrop.transform, transform.GetChild (0), new Vector3 (0.0f, 20.0f, 0.0f), Vector3.zero);
					countryKokudakaView = (Instantiate (countryKokudakaViewPrefab) as GameObject).GetComponent <CountryKokudakaView> ();
					GameManager.AdjustForUI (countryKokudakaView.transform, viewContainerForCrop.transform, Vector3.zero, Vector3.zero);
					// Init(Mode.Crop) re-sorts the static countries list by cropRanking, so from
					// here on its order is by rank, not by index.
					countryKokudakaView.Init (CountryKokudakaView.Mode.Crop);
					viewContainerForCrop.MoveAndFit ();
				}
				break;
			case Sub.None:
				if (viewContainerForCrop != null) {
					// Unlike the sub page cases, each container is checked on its own, so all
					// existing ones are moved back under this object and torn down in the same
					// update.
					viewContainerForCrop.transform.SetParent (transform);
					viewContainerForCrop.MoveAndDestroy (true);
				}
				if (viewContainerForAchievement != null) {
					viewContainerForAchievement.transform.SetParent (transform);
					viewContainerForAchievement.MoveAndDestroy (true);
				}
				if (viewContainerForWeekAchievement != null) {
					viewContainerForWeekAchievement.transform.SetParent (transform);
					viewContainerForWeekAchievement.MoveAndDestroy (true);
				}
				break;
			default:
				break;
		}
	}

	protected void Init ()
	{
		Transform rootTransform = menuRoot.transform;
		
		// Creation is skipped if a DarkScreen clone already sits under the root or one is still
		// held, so repeated activations add only one backdrop.
		if (!rootTransform.transform.FindChild ("DarkScreen(Clone)") &&darkScreen == null) {
			darkScreen = (Instantiate (darkScreenPrefab) as GameObject).GetComponent <DarkScreen> ();
			Vector3 newScale = Vector3.one * 100.0f;	// 画面全体を覆うようにスケール変更
			GameManager.AdjustForUI (darkScreen.transform, rootTransform, Vector3.zero, newScale);
			darkScreen.m_alpha = 0.5f;
			darkScreen.GetComponent<DarkScreen> ().SetContentWith ("CountryHome");
		}
	}

	protected override bool CheckDisplayFlag ()
	{
		if (GameManager.cur_page == GameManager.PAGE.COUNTRY) {
			return true;
		}
		return false;
	}

	protected override void ActivateContents (bool key)
	{
		if (key == true) {
			menuRoot.SetActive (key);

			// あらかじめ、ページに表示すべきものはすべて作っておく。
			Init ();

			if (GameManager.countryRankingIsUpdated)
			{
				GameManager.countryRankingIsUpdated = false;
			}
		}else{
			if (darkScreen != null) {
				darkScreen.transform.SetParent (transform);
			}
			
			// 0ページ目に遷移して非表示にすると、
			// ViewContainer.csのリスナーが走ってしまうのでUpdate出来ない
			// Itemが0ページ目に遷移した時もItemViewContainerが生き残ってしまう
			menuRoot.SetActive (key);
		}
	}

	private Sub AnalyzeSubPage ()
	{
		// Mapping: WeeklyAchievement; Achievement or AchievementMain; Crop or Country. Any other
		// name gives None, which tears down every container.
		string pageName = GameManager.curDirectoryName.ToString ();

		switch (pageName) {
			case "WeeklyAchievement":
				return Sub.WeeklyAchievement;

			case "Achievement":
			case "AchievementMain":
				return Sub.Achievement;

			case "Crop":
			case "Country":
				return Sub.Crop;

			default:
				return Sub.None;
		}
	}
	
	// おそらく初回用の石高ランキング
	private IEnumerator GetCropRankingData ()
	{
		// Polls once per frame until no other request is in progress, so the ranking request is
		// not sent alongside it.
		while (GameManager.corresponding)
		{
			yield return null;
		}
			
		CorrespondenceManager cm = GameObject.Find ("Main Camera").GetComponent<CorrespondenceManager> ();
		CorrespondenceManager.CropRanking_rv	result = null;
		
		// GetCropRanking reports through the callback; result stays null if the callback never
		// runs.
		yield return StartCoroutine (cm.GetCropRanking (rv => {
			result = rv;
			return;
		}));
		
		// On failure, countries keeps its previous contents and loadingCountryData stays true.
		if ( result == null ) {
			// ランキングのデータが無い？
			Pritevo.Utility.NotEditor.Debug.Log ("石高ランキング情報取得失敗");
			yield break;
		}

		if ( result.ranking.Length < 1 ) {
			// ランキングのデータが無い？
			Pritevo.Utility.NotEditor.Debug.Log ("石高ランキング情報取得失敗");
			yield break;
		}
		
		// CorrespondenceManager.StRakingをCountryに変換する
		countries.Clear ();
		foreach ( var ranking in result.ranking ) {
			countries.Add (new Country (ranking));
		}

		// ソートする
		for(int i = 0; i < countries.Count; ++i){
			for(int j = i+1; j < countries.Count; ++j){
				if(countries[i].index > countries[j].index){
					Country tmp = countries[i];
					countries[i] = countries[j];
					countries[j] = tmp;
				}
			}
		}
		loadingCountryData = false;
	}

	private enum Sub
	{
		Achievement = 0,
		WeeklyAchievement,
		Crop,
		None
	}
}

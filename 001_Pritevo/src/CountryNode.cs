/*
 * Drives one row of the country list. Awake caches the row's sprites and labels by child position,
 * and UpdateDetail fills them from a Country, choosing the plate sprite and visible fields by
 * mode. The two-argument UpdateDetail maps a CountryView mode onto the row's own mode and
 * delegates. The one-argument form, which CountryKokudakaView uses, keeps the current mode, which
 * starts as CROP. Update hides the body in ACHIEVEMENT mode and otherwise hides it for a while
 * after a linked rankingView is dragged. CreateRankNumber turns a rank into digit sprites or a
 * text label.
 */
using UnityEngine;
using System;

using Pritevo.Audio;

public class CountryNode : MonoBehaviour
{
	// レイアウト
	private Transform	nodeBase;				// ノードの本体
	private GameObject	belongLabel;			// 所属しているならテキストも出す
	private UISprite	bg;						// 所属してたら光らせるように背景も変更
	private UISprite	countryIcon;
	private UILabel		countryName;
	private GameObject	defectionIcon;
	private UILabel		cropRanking;
	private Transform	rankParent;				// 石高ランキングの数字たち
	private UILabel		cropPoint;
	private UILabel		population;
	public  Country		country { get; set; }

	private MODE curMode = MODE.CROP;
	public RankingView rankingView { get; set; }			// UIScrollView
	private float	focusToRanking = 0.0f;					// 順位表欄がクリックされてからの経過時間
	private float	FocusDuration = 1.5f;					// 上記の何秒で破棄するか？
	public OutgameEventInfo	eventInfo {	get; set; }

	private enum MODE
	{
		ACHIEVEMENT = 0,
		WEEKLYACHIEVEMENT,
		CROP,
		DEFECTION

	}

	// Use this for initialization
	void Awake ()
	{
		rankingView = null;

		// Children are taken by position, so the prefab must keep this order under its first
		// child: plate, belong label, icon, name, defection icon, ranking, points, population,
		// plus a child named Rank. eventInfo must be the root's second child.
		nodeBase = transform.GetChild (0);
		bg = nodeBase.GetChild (0).GetComponent <UISprite> ();
		belongLabel = nodeBase.GetChild (1).gameObject;
		countryIcon = nodeBase.GetChild (2).GetComponent <UISprite> ();
		countryName = nodeBase.GetChild (3).GetComponent <UILabel> ();
		defectionIcon = nodeBase.GetChild (4).gameObject;
		cropRanking = nodeBase.GetChild (5).GetComponent <UILabel> ();
		cropPoint = nodeBase.GetChild (6).GetComponent <UILabel> ();
		population = nodeBase.GetChild (7).GetComponent <UILabel> ();
		rankParent = nodeBase.FindChild ("Rank").transform;
		
		eventInfo = transform.GetChild (1).GetComponent <OutgameEventInfo> ();
	}

	public void UpdateDetail (Country country, CountryView.MODE newMode)
	{
		// Only CROP and DEFECTION carry over; every other CountryView mode becomes ACHIEVEMENT.
		switch (newMode) {
			case CountryView.MODE.CROP:
				curMode = MODE.CROP;
				break;

			case CountryView.MODE.DEFECTION:
				curMode = MODE.DEFECTION;
				break;

			default:
				curMode = MODE.ACHIEVEMENT;
				break;
		}

		if (curMode == MODE.ACHIEVEMENT) {
			bg.spriteName = "020_51kouseki_plate";
		} else if (curMode == MODE.WEEKLYACHIEVEMENT) {
			bg.spriteName = "020_51kouseki_plate";
		} else {
			bg.spriteName = "020_61rihan_plate1";
		}

		UpdateDetail (country);
	}
	
	public void UpdateDetail (Country country)
	{
		this.country = country;
		
		belongLabel.SetActive (this.country.belonging && curMode != MODE.DEFECTION);

		countryName.text = this.country.countryName;

		// Uses the looked-up entry's id, so an unknown country id shows the first table entry's
		// icon.
		countryIcon.spriteName = "020_30home_syozoku_icon" + country.mdKuni.id.ToString ();
		defectionIcon.SetActive (this.country.belonging && curMode != MODE.DEFECTION);
		cropRanking.text = this.country.cropRanking.ToString () + "位";

		if ( curMode == MODE.CROP ) {
			rankParent.gameObject.SetActive (true);
			CreateRankNumber (this.country.cropRanking);
		} else {
			rankParent.gameObject.SetActive (false);
		}

		cropPoint.text = this.country.cropPoint.ToString () + "万石";
		population.text = this.country.population.ToString () + "人";

		// The text ranking shows only in modes other than ACHIEVEMENT and CROP; in CROP the rank
		// is drawn by CreateRankNumber instead. Points show only in CROP.
		cropRanking.gameObject.SetActive (curMode != MODE.ACHIEVEMENT && curMode != MODE.CROP);
		cropPoint.gameObject.SetActive (curMode == MODE.CROP);
		population.gameObject.SetActive (true);
	}

	// Update is called once per frame
	public void Update ()
	{
		if (curMode == MODE.ACHIEVEMENT) {
			nodeBase.gameObject.SetActive (false);
		} else if (rankingView != null) {
			// While the view is being dragged, the timer resets to 1.5 s each frame. After release
			// it counts down by frame time, and the body reappears about 1.5 s later.
			focusToRanking = rankingView.isDragging ? FocusDuration : focusToRanking;	// 押された瞬間にインターバル時間で初期化する
			if (focusToRanking > 0.0f) {
				focusToRanking -= Time.deltaTime;
			}
			nodeBase.gameObject.SetActive (!(focusToRanking > 0.0f));		// 順位表欄が押されてから一定以下なら表示する
		}
	}

	public void PressDefectionButton ()
	{
		AudioManager audio = AudioManager.Instance;
		audio.playSE (FileName.se ["accept"]);
		// The sound plays first, then GameManager is asked to open a Defection confirmation for
		// the Country page.
		GameObject.Find ("Main Camera").GetComponent<GameManager> ().AskWithWindow (ConfirmWindow.Type.Defection, "Country");
	}

	private void ShowWindowOfDefection ()
	{
		ConfirmWindow.Type type = ConfirmWindow.Type.Defection;	// 離反
		int level  = 1;											// 1口？現状バグが出ない限りは1
		GameObject window = Instantiate (Resources.Load ("Outgame/Prefab/ConfirmWindow")) as GameObject;

		string mess = tag + ",榛名のかけらを１枚消費して離反を行います。\nよろしいですか？";
		string title = "離反確認";

		window.GetComponent <ConfirmWindow> ().Init (level, 0, mess, type, title);
	}

	private int	nodeIndex = -1;
	public int NodeIndex {
		get {
			return nodeIndex;
		}
		set {
			nodeIndex = value;
		}
	}

	/// <summary>
	/// ランキングの順位欄の表示数字を決定する
	/// </summary>
	private void CreateRankNumber (int rank)
	{
		UISprite	sprite = null;
		UILabel		label = null;
		// Rank is expected to have five children: 0 is a sprite shown from rank 4 up, 1 is the
		// ones digit, 2 is the tens digit, 3 is the top-three badge, and 4 is a label for ranks
		// over 99. Index 4 must be a UILabel and every other index a UISprite.
		for ( int i = 0 ; i < rankParent.childCount ; i++ ) {
			if ( i == 4 ) {
				label = rankParent.GetChild (i).GetComponent <UILabel> ();
			} else {
				sprite = rankParent.GetChild (i).GetComponent <UISprite> ();
			}

			// Worked examples: rank 7 shows 0 and 1 (digit 7). Rank 42 shows 0, 1 (2) and 2 (4).
			// Rank 2 shows only 3 with the second-place sprite. Rank 150 shows 0 and the label
			// "150". A rank of 0 or below falls to the third-place badge.
			switch ( i ) {
				case 0:
					sprite.enabled = rank >= 4;
					break;

				case 1:
					// 一の位を表示
					sprite.enabled = rank >= 4 && rank < 100;
					sprite.spriteName = "020_442ranking_rank_" +  (rank % 10).ToString ();
					break;

				case 2:
					// 十の位を表示
					sprite.enabled = rank >= 10 && rank < 100;
					sprite.spriteName = "020_442ranking_rank_" +  (rank / 10).ToString ();
					break;

				case 3:
					// 上位3位の表示
					sprite.enabled = rank < 4;
					sprite.spriteName = rank == 1 ? "020_442ranking_rank1st" : rank == 2 ? "020_442ranking_rank2nd" : "020_442ranking_rank3rd";
					break;

				case 4:
					label.enabled = rank > 99;
					label.text = rank.ToString ();
					break;

				default:
					break;
			}
		}
	}
}

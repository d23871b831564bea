/*
 * Scrolling list of country ranking rows built on ScrollView. Init records the mode, takes the
 * shared CountryMenu.countries list, sorts it by cropRanking and calls CreateNodes; the base class
 * then calls AddCommand per row to fill a CountryNode from countries[index]. Start clones the
 * rankingIndicator prefab next to this view and wires its two buttons to ScrollRanking.
 * ScrollRanking springs the panel ten cells at a time between limits recorded in CreateNodes.
 * Remove destroys the cloned arrow panel together with the view.
 */
using UnityEngine;
using System.Collections.Generic;

public class CountryKokudakaView : ScrollView
{
	public List<Country>	countries = new List <Country> ();

	private const float borderHeight = 20.0f;

	// 計算の順番が重要なので、インスペクター上で指定する
	[SerializeField]
	private GameObject
		rankingIndicator;

	// ランキングスクロール用の矢印全体の入れ物。弱いタップはココで捕まえる。
	private GameObject
		arrowPanel;

	// ランキングのスクロールボタン
	private GameObject
		arrowTop;
	private GameObject
		arrowBottom;
	private UIButton
		arrowButtonTop;
	private UIButton
		arrowButtonBottom;

	private float
		originScrollPosY;
	private bool
		withBorder;

	private Mode	curMode;

	public enum Mode
	{
		Friend = 0,			// フレンドマップ
		Total,				// 国別
		Crop,				// 石高
		Challenge			// チャレンジ

	}
	
	// プログラムの実行順序上、Start関数を利用してノード作成処理を記述すると動作しない。
	protected override void Awake ()
	{
		base.Awake ();
		m_awake = true;
	}

	protected override void Start ()
	{
		arrowPanel = Object.Instantiate (rankingIndicator) as GameObject;
		arrowPanel.transform.SetParent (transform.parent.transform);
		arrowPanel.transform.localPosition = new Vector3 (180.0f, -20.0f, 0.0f);
		arrowPanel.transform.localScale = Vector3.one;
		arrowTop = arrowPanel.transform.GetChild (0).gameObject;
		arrowBottom = arrowPanel.transform.GetChild (1).gameObject;
		arrowButtonTop = arrowPanel.transform.FindChild ("ArrowButtonTop").GetComponent<UIButton> ();
		EventDelegate.Add (arrowButtonTop.onClick, PressArrowTop);
		arrowButtonBottom = arrowPanel.transform.FindChild ("ArrowButtonBottom").GetComponent<UIButton> ();
		EventDelegate.Add (arrowButtonBottom.onClick, PressArrowBottom);
	}

	public void Init (Mode mode)
	{
		curMode = mode;

		if (curMode == Mode.Friend) {
			numOfNode = QuestMenu.ranking_friend.Count;
		} else if (curMode == Mode.Crop) {
			numOfNode = CountryMenu.ranking.Count;
		} else if (curMode == Mode.Challenge) {
			numOfNode = OtherMenu.ranking.Count;
		} else {
			numOfNode = QuestMenu.ranking_all.Count + 1;	// +1は僕の順位用
		}


		// 全国表示用のデータを取得
		countries = CountryMenu.countries;
		// Sorts in place, so CountryMenu.countries itself ends up in rank order. The comparison is
		// ascending: ranks 3 and 1 give 2, placing rank 1 first.
		countries.Sort (
			( Country a, Country b ) => {
				return a.cropRanking - b.cropRanking;
			}
		);
		CreateNodes ();
	}

	protected override void Update ()
	{
		base.Update ();

		if (arrowPanel != null) {
			arrowTop.SetActive (GetArrowVisibility ());
			arrowBottom.SetActive (GetArrowVisibility ());
		}
	}

	protected override bool CheckDisplayFlag ()
	{
		return true;
	}

	protected override void AddCommand (GameObject target, int index)
	{
		CountryNode	node = target.GetComponent <CountryNode> ();

		// index comes from the base class and must stay below countries.Count; CreateNodes takes
		// numOfNode from the same list.
		Country	country = countries [index];
		node.UpdateDetail (country);

		UpdateEventInfo (node);
	}

	// 矢印ボタンの表示非表示を切り替える
	private bool GetArrowVisibility ()
	{
		return true;
	}

	public void Remove ()
	{
		if (arrowPanel != null) {
			Object.Destroy (arrowPanel);
		}
		Object.Destroy (gameObject);
	}

	protected override void CreateNodes ()
	{
		// This replaces the count chosen per mode in Init, so the number of rows always follows
		// CountryMenu.countries.
		numOfNode = CountryMenu.countries.Count;

		base.CreateNodes ();
		myUIScrollView.ResetPosition ();

		// The y read right after ResetPosition becomes the top limit used by ScrollRanking.
		originScrollPosY = transform.localPosition.y;
	}

	public void PressArrowTop ()
	{
		Pritevo.Utility.NotEditor.Debug.Log ("上の矢印を押した");
		ScrollRanking (false);
	}

	public void PressArrowBottom ()
	{
		Pritevo.Utility.NotEditor.Debug.Log ("下の矢印を押した");
		ScrollRanking (true);
	}

	/// <summary>
	/// ボタンを押した時に実行するスクロール
	/// </summary>
	private void ScrollRanking (bool toBottom)
	{
		float cellSize = GetComponent <UIGrid> ().cellHeight;
		int blockNum = 10;
		
		float scrollTransitionWidth = cellSize * blockNum;
		if (toBottom == false) {
			// The top arrow moves the panel toward smaller y, back toward the top limit.
			scrollTransitionWidth *= -1.0f;
		}
		
		float topScrollPosY = originScrollPosY;
		// Worked example: with cellHeight 100, origin 0 and 8 rows, the bottom limit is 600. A
		// downward press from y 550 targets 1550 and is clamped to 600. withBorder adds 20 more.
		float bottomScrollPosY = topScrollPosY + cellSize * (numOfNode - 2);
		if (withBorder) {
			bottomScrollPosY += borderHeight;	// 一番下のノードに余分なスペースを入れる
		}
		float nowScrollPosY = transform.localPosition.y;
		
		float finishPosY = nowScrollPosY + scrollTransitionWidth;
		finishPosY = Mathf.Clamp (finishPosY, topScrollPosY, bottomScrollPosY);
		// Animates the scroll view's panel toward the clamped y with spring strength 8 rather than
		// jumping there.
		SpringPanel.Begin (myUIScrollView.gameObject, new Vector3 (0.0f, finishPosY, 0.0f), 8.0f);
	}

	private void UpdateEventInfo (CountryNode targetNode)
	{
		// The info object is switched on before its status is filled from the row's tokuten list.
		targetNode.eventInfo.gameObject.SetActive (true);
		targetNode.eventInfo.UpdateStatus (targetNode.country.tokuten);
	}
}

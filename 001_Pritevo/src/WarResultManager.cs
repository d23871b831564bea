/*
 * Plays the war-battle result as eight phases stored in functions. Init stores the ResultInfo,
 * registers the phase methods and calls Advance to enter phase 0. On each Update, advanceTimer
 * counts down, the current phase method runs once, and the switch then decides how to move on. A
 * phase either advances at once, waits for a spawned effect or announce window to be destroyed, or
 * enables the next button, whose click also calls Advance. On a loss Advance stops at phase 3, and
 * on a win after the last phase. Either way it destroys the spawned objects, returns the tab view
 * to War and destroys this GameObject.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using Pritevo.Audio;
using Pritevo.Utility;
using Pritevo.Common;
using Pritevo.SceneParameter;
using Pritevo.MasterDataManager;

/// <summary>
/// 武将合戦終了後のシーン処理
/// </summary>
public class WarResultManager : MonoBehaviour
{
	/// <summary>
	/// Seconds left before the current phase method runs. Advance loads it from advanceWait, and
	/// Update only counts down while it is above 0.
	/// </summary>
	private float advanceTimer;

	private ResultInfo m_info;

	[SerializeField]
	private GameObject matchingWindowPrefab;
	private MatchingWindow matchingWindowForMe;
	private MatchingWindow matchingWindowForRival;

	[SerializeField]
	private GameObject battleIconPrefab;
	private GameObject battleIcon;

	[SerializeField]
	private GameObject popupTextPrefab_rankup;
	private GameObject popupText_rankup;
	private UILabel popupText_rankup_label;

	[SerializeField]
	private GameObject windowPrefab;
	private ConfirmWindow window;

	[SerializeField]
	private GameObject darkScreenPrefab;
	private DarkScreen darkScreen;

	[SerializeField]
	private GameObject effect_rankupPrefab;
	private GameObject effect_rankup;

	[SerializeField]
	private GameObject winImgPrefab;
	private GameObject winImg;

	[SerializeField]
	private GameObject loseImgPrefab;
	private GameObject loseImg;

	[SerializeField]
	private GameObject charaImagePrefab;
	private CharaImageOutgame charaImage;

	private UIButton nextButton;

	public delegate void iFunction();
	/// <summary>
	/// Phase table, indexed by phase number and filled in display order by Init.
	/// </summary>
	iArray[] functions = new iArray[8];
	/// <summary>
	/// Update advances past SetPlayers and DispWinner on the same frame they run, so this table
	/// sets the pause before each phase: 2 s before DispWinner and none before the others.
	/// </summary>
	float[] advanceWait = new float[8] { 0, 2, 0, 0, 0, 0, 0, 0 };

	public struct iArray
	{
		public iFunction iFun;
	}

	// 管理用
	List<GameObject> objects = new List<GameObject>();

	/// <summary>
	/// -1 until Init's call to Advance moves to phase 0.
	/// </summary>
	private int currentPhase = -1;
	/// <summary>
	/// Makes each phase method run once; Advance resets it when it enters the next phase.
	/// </summary>
	bool functionIsExecuted = false;

	/// <summary>
	/// 表示に必要な情報
	/// </summary>
	public class ResultInfo
	{
		/// <summary>
		/// isWin defaults to false, and a loss ends the sequence after ShowCharaExpression.
		/// </summary>
		public ResultInfo(int warPoint, int warPointBefore, int rankUpCnt, int kouseki, CorrespondenceManager.StPlayer rival, bool isWin = false)
		{
			this.warPoint = warPoint;
			this.warPointBefore = warPointBefore;
			this.RankUpCount = rankUpCnt;
			this.kouseki = kouseki;
			this.rival = rival;
			this.isWin = isWin;
		}

		public int warPointBefore
		{
			get;
			set;
		}

		public int warPoint
		{
			get;
			set;
		}

		/// <summary>
		/// A value of 1 or more enables the rank-up effect, the rank-up announcement and the title
		/// phases. It is also subtracted from the current rank to get the rank shown as before.
		/// </summary>
		public int RankUpCount
		{
			get;
			set;
		}

		public int kouseki
		{
			get;
			set;
		}

		public bool isWin
		{
			get;
			set;
		}

		public CorrespondenceManager.StPlayer rival
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Creates the half-dimmed DarkScreen, which Advance fades and deletes at the end, and starts
	/// the result BGM.
	/// </summary>
	void Start() {
		GameObject obj = Instantiate(darkScreenPrefab) as GameObject;
		darkScreen = obj.GetComponent<DarkScreen>();
		GameManager.AdjustForUI(darkScreen.transform, GameObject.Find("DarkScreenLayer2").transform, Vector3.zero, Vector3.one * 10.0f);
		darkScreen.m_alpha = 0.5f;

		AudioManager.Instance.playBGM(FileName.bgm["result"]);
	}

	/// <summary>
	/// Set by phases that spawn something the player must see or close; Update reads it and clears
	/// it once that object is gone.
	/// </summary>
	bool advanceFlag = false;
	GameObject backButton;
	GameObject tabBg;

	[SerializeField]
	private GameObject warHomeWindowPrefab;
	private WarHomeWindow warHomeWindow;

	/// <summary>
	/// tabBg needs a TabView child. The tab back button stays hidden until BackToWarHome shows it
	/// again.
	/// </summary>
	public void Init(ResultInfo info, GameObject tabBg)
	{
		m_info = info;
		this.functions[0].iFun = SetPlayers;
		this.functions[1].iFun = DispWinner;
		this.functions[2].iFun = ShowCharaExpression;
		this.functions[3].iFun = DispPlate;
		this.functions[4].iFun = GetWarPoint;
		this.functions[5].iFun = AnnounceRankUp;
		this.functions[6].iFun = AnnounceGetTitle;
		this.functions[7].iFun = AnnounceAchievePoint;
		this.tabBg = tabBg;
		tabBg.transform.FindChild("TabView").GetComponent<TabView>().ExecuteNodeAction("WarResult", forcefully: true);
		backButton = GameObject.Find("TabBackButton");
		backButton.SetActive(false);

		Advance();
	}

	/// <summary>
	/// Each object is created only if it is missing. A rival with leader_unit_id 0 is changed to 1
	/// in the stored info before display, and the ±100 offsets put me on the left and the rival on
	/// the right.
	/// </summary>
	public void SetPlayers()
	{
		float offset = 100.0f;
		if (matchingWindowForRival == null)
		{
			matchingWindowForRival = (Instantiate(matchingWindowPrefab) as GameObject).GetComponent<MatchingWindow>();
			matchingWindowForRival.transform.SetParent( GameObject.Find("DarkScreenLayer2").transform );
			matchingWindowForRival.transform.localPosition = new Vector2(offset, -10);
			// マスタデータ変更に伴いリーダー武将に未指定時の配置を追加
			if( m_info.rival.leader_unit_id == 0 ) {
				 m_info.rival.leader_unit_id = 1;
			}
			matchingWindowForRival.UpdateStatus(m_info.rival, m_info.rival.leader_unit_id);
		}
		if (matchingWindowForMe == null)
		{
			matchingWindowForMe = (Instantiate(matchingWindowPrefab) as GameObject).GetComponent<MatchingWindow>();
			matchingWindowForMe.transform.SetParent( GameObject.Find("DarkScreenLayer2").transform );
			matchingWindowForMe.transform.localPosition = new Vector2(-offset, -10);
			matchingWindowForMe.SetAsMe();
		}
		if (battleIcon == null)
		{
			battleIcon = Instantiate(battleIconPrefab);
			GameManager.AdjustForUI(battleIcon.transform, GameObject.Find("DarkScreenLayer2").transform);
			battleIcon.GetComponent<UISprite>().depth = 29;
		}

		advanceTimer = 2.0f;
	}

	/// <summary>
	/// Winnerエフェクトの表示
	/// </summary>
	public void DispWinner()
	{
		// The win image goes on the winner's window: mine on a win, the rival's on a loss. The
		// lose image goes on the other one.
		var obj1 = m_info.isWin ? (this.matchingWindowForMe.transform) : (this.matchingWindowForRival.transform);
		var obj2 = m_info.isWin ? (this.matchingWindowForRival.transform) : (this.matchingWindowForMe.transform);
		winImg = Instantiate(winImgPrefab) as GameObject;
		GameManager.AdjustForUI(winImg.transform, obj1);

		loseImg = Instantiate(loseImgPrefab) as GameObject;
		GameManager.AdjustForUI(loseImg.transform, obj2);

		SceneParameter_SaveLoadArg.clear();
		advanceTimer = 2.0f;
	}

	/// <summary>
	/// 武将表情の表示
	/// </summary>
	public void ShowCharaExpression()
	{
		// Takes the first general of the current deck. With an empty deck the image object is
		// still created but never filled, and no line is spoken.
		General g = null;
		if (GameManager.m_player.decks[GameManager.m_player.curDeckIndex].generals.Count > 0)
			g = GameManager.m_player.decks[GameManager.m_player.curDeckIndex].generals[0];

		charaImage = (Instantiate(charaImagePrefab) as GameObject).GetComponent<CharaImageOutgame>();
		GameManager.AdjustForUI(charaImage.transform, GameObject.Find("DarkScreenLayer2").transform, new Vector3(105, -4, 0));

		string expNo = m_info.isWin ? "clap" : "abuse";
		if (g != null)
		{
			charaImage.SetImage(g.unit_data.unit_id, g.name, expNo, uiMode: true, depth: 30);
			charaImage.MoveAndFit(0.5f);
			string str = m_info.isWin ? g.GetSerifuString(General.SerifuType.clap) : g.GetSerifuString(General.SerifuType.abuse);
			StartCoroutine(charaImage.SetSaying(str, 3.0f));
		}

		// Update enables the next button from this flag, so this phase waits for a click.
		advanceFlag = true;
	}

	/// <summary>
	/// リザルト表示
	/// </summary>
	public void DispPlate()
	{
		// Clears the matchup windows, battle icon and character before the plate appears. The
		// plate is kept in objects so the teardown destroys it.
		RemoveItems();
		warHomeWindow = Instantiate(warHomeWindowPrefab).GetComponent<WarHomeWindow>();
		GameManager.AdjustForUI(warHomeWindow.transform, transform.parent);

		warHomeWindow.MoveAndFit();

		objects.Add(warHomeWindow.gameObject);
	}

	private void RemoveItems()
	{
		matchingWindowForMe.MoveAndDestroy(false);
		matchingWindowForRival.MoveAndDestroy(false);

		Destroy(battleIcon.gameObject);

		// Slides the character 500 units right over 1 s, then destroys it.
		charaImage.transform.DOLocalMove(Vector3.right * 500.0f, 1.0f).OnComplete(() =>
			{
				Destroy(charaImage.gameObject);
			}
		);
	}

	/// <summary>
	/// 合戦ポイント表示
	/// </summary>
	public void GetWarPoint()
	{
		// On a rank-up the effect destroys itself after 3 s and Update then clears advanceFlag.
		// Without a rank-up the sequence moves straight on to AnnounceRankUp.
		if (m_info.RankUpCount >= 1)
		{//ランクアップ
			effect_rankup = Instantiate(effect_rankupPrefab) as GameObject;
			GameManager.AdjustForUI(effect_rankup.transform, GameObject.Find("SS5_View").transform, Vector3.zero, Vector2.one * 0.5f);
			Destroy(effect_rankup, 3);
			advanceFlag = true;
		}
		else
		{
			Advance();
		}
	}

	/// <summary>
	/// ランクアップだった場合、ランクアップ告知
	/// </summary>
	public void AnnounceRankUp()
	{
		// The plate is removed whether or not there was a rank-up.
		warHomeWindow.MoveAndDestroy(0.0f);

		if (m_info.RankUpCount >= 1)
		{//ランクアップ
			window = (Instantiate(windowPrefab) as GameObject).GetComponent<ConfirmWindow>();
			GameManager.AdjustForUI(window.transform, GameObject.Find("AnnounceLayer").transform);
			// Example: warRank 7 with RankUpCount 2 shows "5→7", with the new rank in red.
			int rankBefore = GameManager.m_player.warRank - m_info.RankUpCount;
			int detectedRank = GameManager.m_player.warRank;
			window.transform.GetChild(2).GetComponent<UILabel>().color = Color.white;
			string detailMessage = "[000000]合戦ランクが\n"
				+ rankBefore.ToString()
				+ "→[ff0000]" + detectedRank.ToString() + "[-]"
				+ "\nへアップしました。 \n合戦チケットが全回復しました。";

			string message = "合戦ランクアップ";

			window.Init(detailMessage, message, true);

			advanceFlag = true;
		}
		else
		{
			Advance();
		}

	}

	public void AnnounceGetTitle()
	{
		if (m_info.RankUpCount >= 1)
		{
			// Skips the title announcement when the new rank's shougou is null or empty.
			if (PlayerOutgame.GetmdKassenRank(GameManager.m_player.warRank).shougou == null)
			{
				Advance();
				return;
			}

			string title = PlayerOutgame.GetmdKassenRank(GameManager.m_player.warRank).shougou;
			if (title == string.Empty)
			{
				Advance();
				return;
			}

			window = (Instantiate(windowPrefab) as GameObject).GetComponent<ConfirmWindow>();
			GameManager.AdjustForUI(window.transform, GameObject.Find("AnnounceLayer").transform);
			string detailMessage = "称号が\n" + title + "\nになりました。";

			string message = "称号獲得！";

			window.Init(detailMessage, message, true);

			advanceFlag = true;
		}
		else
		{
			Advance();
		}
	}

	public void AnnounceAchievePoint()
	{
		window = (Instantiate(windowPrefab) as GameObject).GetComponent<ConfirmWindow>();
		GameManager.AdjustForUI(window.transform, GameObject.Find("AnnounceLayer").transform);
		window.transform.GetChild(2).GetComponent<UILabel>().color = Color.white;
		// Example: kouseki 150 shows "150ポイント" in red; [-] ends the red color tag.
		string detailMessage = "[000000]功績ポイントを\n[ff0000]" + m_info.kouseki.ToString()
			+ "ポイント[-]\n"
			+ "獲得しました";

		string message = "功績ポイント獲得";

		window.Init(detailMessage, message, true);

		advanceFlag = true;
	}

	string curMethod = string.Empty;
	/// <summary>
	/// Does nothing once currentPhase is past the table. While the timer runs, the next button
	/// stays disabled.
	/// </summary>
	public void Update()
	{
		if (currentPhase >= functions.Length)
		{
			return;
		}

		// Phases are identified by method name, so the case labels below must match the phase
		// method names exactly; any other name falls to default and leaves the button enabled.
		curMethod = functions[currentPhase].iFun.Method.Name;

		if (advanceTimer > 0.0f)
		{
			advanceTimer -= Time.deltaTime;
			nextButton.isEnabled = false;
			return;
		}
		else
		{
			if (!functionIsExecuted)
			{
				functionIsExecuted = true;
				functions[currentPhase].iFun();
			}
		}

		// 自動で進むフラグ
		bool isAutoAdvance = true;

		switch (curMethod)
		{
		// These two phases advance on the same frame they run and keep the button disabled.
		case "SetPlayers": // マッチ（右か左かにVSメンバーのウインドウ生成）
		case "DispWinner": // 勝者の表示
			isAutoAdvance = false;
			Advance();
			break;

		case "ShowCharaExpression": // 女武将の誉め言葉を表示
			isAutoAdvance = advanceFlag;
			break;

		case "DispPlate": // 合戦ランクプレート
			break;

		case "GetWarPoint": // 合戦ポイント演出
			// Unity's == treats the destroyed effect as null, so advanceFlag clears 3 s after a
			// rank-up. The button stays enabled throughout this phase.
			if (advanceFlag && effect_rankup == null)
			{
				advanceFlag = false;
			}
			break;

		case "AnnounceRankUp": // 合戦ランクアップ演出
		case "AnnounceGetTitle":
		case "AnnounceAchievePoint": // 功績ポイント獲得演出
			isAutoAdvance = false;
			// Once the announce window's GameObject is destroyed, the sequence advances by itself.
			// The button stays disabled while the window is open.
			if (advanceFlag && window == null)
			{
				advanceFlag = false;
				Advance();
			}
			break;

		default:
			break;
		}

		nextButton.isEnabled = isAutoAdvance;
	}

	public void Advance()
	{
		NotEditor.Debug.Log("AdvanceFrom : " + currentPhase.ToString() + " : " + curMethod);
		currentPhase++;

		// On a loss, phases 0 to 2 run, and reaching phase 3 ends the sequence. RemoveItems clears
		// the matchup that DispPlate would otherwise have removed.
		if (!m_info.isWin && currentPhase >= 3)
		{
			RemoveItems();
			foreach (GameObject v in objects)
			{
				Destroy(v);
			}

			if (darkScreen != null)
			{
				darkScreen.FadeInAndDelete(0.25f, 0.25f);
			}

			BackToWarHome();

			Destroy(this.gameObject);
			GameManager.resulting = false;
		}
		else if (currentPhase >= functions.Length)
		{
			// On a win, the sequence ends after AnnounceAchievePoint, the last of the eight
			// phases.
			foreach (GameObject v in objects)
			{
				Destroy(v);
			}

			if (darkScreen != null)
			{
				darkScreen.FadeInAndDelete(0.25f, 0.25f);
			}
			BackToWarHome();

			Destroy(this.gameObject);
			GameManager.resulting = false;
		}
		else
		{
			// Enters the next phase with its pause from advanceWait and marks its method as not
			// yet run.
			advanceTimer = advanceWait[currentPhase];
			functionIsExecuted = false;
		}
	}

	/// <summary>
	/// 武将合戦ホームに戻る
	/// </summary>
	private void BackToWarHome()
	{
		// Puts the tab view back on War, shows the back button again and restores the default BGM.
		tabBg.transform.FindChild("TabView").GetComponent<TabView>().ExecuteNodeAction("War", forcefully: true);

		backButton.SetActive(true);

		AudioManager.Instance.playBGM(FileName.bgm["default"]);
	}


	/// <summary>
	/// 経験値演出（未完成！）
	/// </summary>
	private void DisplayExpExpression(int rankupCnt, GameObject target, bool first = false)
	{
		float duration = 1;
		float to = rankupCnt == 0 ? (float)GameManager.m_player.expAtCurLv / GameManager.m_player.maxExpAtCurLv : 1;
		// With to = 1 the tween lasts the full duration. From a scale of 0 it lasts duration × to,
		// so to = 0.4 gives 0.4 s. Otherwise it lasts duration × current scale / to.
		float baseDuration = to == 1 ? duration : target.transform.localScale.x == 0 ? duration * to : duration * (target.transform.localScale.x / to);
		target.transform.DOScaleX(to, baseDuration)
			.SetDelay(first ? 0 : 0)
			.OnComplete(() =>
			{
				if (rankupCnt > 0)
				{
					rankupCnt--;
					target.transform.localScale = new Vector3(0, 1);
					DisplayExpExpression(rankupCnt, target);
				}
				else
				{
					if (m_info.RankUpCount > 0)
					{//ランクアップ
						DisplayRankUp();
					}
				}
			});
	}

	/// <summary>
	/// 経験値獲得、ランクアップ（未完成！）
	/// </summary>
	void DisplayRankUp()
	{
	}

	/// <summary>
	/// 参照オブジェクト取得
	/// </summary>
	/// <param name="caller">タブボタン</param>
	public void SetReference(TabNode caller)
	{
		// Disables the caller's UIButton and wires its click to Advance. This must happen before
		// Update runs, because Update sets the button's isEnabled every frame.
		nextButton = caller.GetComponent<UIButton>();
		nextButton.isEnabled = false;
		EventDelegate.Add(nextButton.onClick, Advance);
	}
}

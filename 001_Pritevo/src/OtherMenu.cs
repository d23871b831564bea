/*
 * Drives the challenge-mode pages of the OTHER menu from a switch on GameManager.curDirectoryName
 * that runs on every MyUpdate call. It opens panels by instantiating a ViewContainer plus a view
 * prefab, and closes them with MoveAndDestroy, one at a time. On the Challenge directory it builds
 * the character image once and fills its date, entry and hyourou labels from master data. That
 * step also stores the matching quest in m_quest, the reward rows in the static reward list and
 * the time-attack flag, and later steps read all three. AskForStartChallengeMode and
 * StartChallengeMode gate the start of a run on remaining challenge time and hyourou. The
 * ChallengeRanking page fetches ranking data once per visit through a coroutine and fills the
 * static ranking list before building the ranking panel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Pritevo.MasterDataManager;
using Pritevo.Audio;
using Pritevo.Utility;
using Debug = Pritevo.Utility.NotEditor.Debug;

public class OtherMenu : PageHundler {

	/// <summary>
	/// Rank threshold used in ShowChallengeRanking: when the player's rank is above it, a row for
	/// the player is appended after the server entries.
	/// </summary>
	public const int MAX_RANKING_COUNT = 100;	// ランキングデータの最大数

	[SerializeField]
	SpriteRenderer bg;

	/// <summary>
	/// Background fade level, raised by 2 per second on the Challenge page and lowered at the same
	/// rate elsewhere, so a full fade between 0 and 1 takes about half a second.
	/// </summary>
	float alpha;
	[SerializeField]
	private GameObject charaImagePrefab;
	private CharaImageOutgame charaImage;
	private UILabel nichiji;
	private UILabel entry;
	private UILabel hyourou;

	private SpriteRenderer darkScreen;

	// ランキングデータ
	public static List<CorrespondenceManager.GetChallengeRankingPlayer> ranking = new List<CorrespondenceManager.GetChallengeRankingPlayer>();
	// 自身のランキング順位データ
	public static int myRank = 0;
	// スコア報酬
	public static List<MdChallengeReward> reward = new List<MdChallengeReward>();

	public MdQuest m_quest;
	
	[SerializeField] GameObject window;

	[SerializeField]
	Sprite scoreAttack_bg;

	[SerializeField]
	private GameObject viewContainerPrefab;

	// 汎用sortパネルのviewcontainer
	private ViewContainer viewContainerForDeck;
	private ViewContainer viewContainerForGeneral;
	private ViewContainer viewContainerForSort;

	// 汎用sortパネル
	[SerializeField]
	private GameObject sortViewPrefab;
	private SortView sortView;

	// ランキングパネル
	[SerializeField]
	private GameObject rankingViewPrefab;
	private RankingView rankingView;

	// テーブルビュー
	[SerializeField]
	private GameObject tableViewPrefab;
	private TableView tableView;

	// パーティ選択
	[SerializeField]
	private GameObject deckViewPrefab;
	private DeckView deckView;

	//ランキングのviewcontroller
	private ViewContainer viewContainerForRanking;
	//ランキングのデータが取れたかどうか
	private bool rankingDataLoaded;

	//スコア報酬のViewContainer
	private ViewContainer viewContainerForReward;

	//スコア報酬表示のプレファブ
	[SerializeField]
	private GameObject rewardViewPrefab;

	// アイテム詳細ウィンドウのプレハブ
	[SerializeField]
	public GameObject itemDetailWindowPrefab;

	private CorrespondenceManager cm;

	/// <summary>
	/// Set when the Challenge page builds the image, from limit_btl_id 2 or 3. GetChallengeRanking
	/// sends it as 1 or 0, and ShowChallengeRanking uses it to pick time or score for the player's
	/// own row.
	/// </summary>
	private bool isTimeAttack { get; set; }

	// Use this for initialization
	protected override void Start ()
	{
		base.Start ();

		// Both lookups use fixed scene paths, so these objects must exist when Start runs;
		// darkScreen is toggled by the Challenge and default branches of MyUpdate.
		cm = GameObject.Find("Main Camera").GetComponent<CorrespondenceManager> ();

		darkScreen = GameObject.Find("OutgameScene/BG/DarkScreen").GetComponent<SpriteRenderer>();
	}
	
	/// <summary>
	/// Returns true only while GameManager.cur_page is OTHER.
	/// </summary>
	protected override bool CheckDisplayFlag()
	{
		if (GameManager.cur_page == GameManager.PAGE.OTHER) {
			return true;
		}
		
		return false;
	}

	public override void MyUpdate ()
	{
		base.MyUpdate ();

		// NONE is let through as well as OTHER, so the switch below still runs while no page is
		// selected.
		if (GameManager.cur_page != GameManager.PAGE.OTHER && GameManager.cur_page != GameManager.PAGE.NONE) {
			return;
		}

		// Each branch runs on every call, so creation is guarded by null checks and teardown moves
		// one step per call; a branch that closes a panel leaves the rest for later calls.
		switch (GameManager.curDirectoryName.ToString ()) {
		case "Challenge":
			// ダークスクリーン表示
			darkScreen.enabled = true;
			// Only one open panel is closed per call, in the order reward, deck, ranking. The
			// character image and background fade begin only on a call where none is left and
			// GameManager.resulting is false.
			if (viewContainerForReward != null) {
				viewContainerForReward.MoveAndDestroy (true);
			} else if (viewContainerForDeck != null) {
				viewContainerForDeck.MoveAndDestroy (true);
			} else if (viewContainerForRanking != null) {
				viewContainerForRanking.MoveAndDestroy (true);
				// 次回ランキング取得できるように、ランキングデータのロードフラグをクリアしておく
				rankingDataLoaded = false;
			} else if(!GameManager.resulting) {
				// Built only while charaImage is null; the other directories destroy it, so coming
				// back to Challenge builds it again.
				if (charaImage == null) {
					charaImage = Instantiate (charaImagePrefab).GetComponent<CharaImageOutgame> ();
					GameManager.AdjustForUI (charaImage.transform, menuRoot.transform);

					nichiji = charaImage.transform.FindChild("Nichiji").GetComponent<UILabel>();
					nichiji.transform.localScale = Vector3.one * 0.8f;

					entry = charaImage.transform.FindChild("Entry").GetComponent<UILabel>();
					entry.transform.localPosition = new Vector3(-52, -58, 0);
					entry.transform.localScale = Vector3.one * 0.8f;

					hyourou = charaImage.transform.FindChild("Hyourou").GetComponent<UILabel>();
					hyourou.transform.localScale = Vector3.one * 0.8f;

					if (GameManager.m_player.data.challenge != null) {
						var challenge = GameManager.m_player.data.challenge;
						Debug.LogWarning("チャレンジモード: " + challenge);

						// The player's current challenge id is looked up in the challenge master
						// table; on a miss it logs and returns, leaving the labels as the prefab
						// set them.
						var curChallenge = MasterData.quest_challenge.data.Find(q => q.id == challenge.id);
						if (curChallenge == null) {
							Debug.LogError("チャレンジモードが見つかりません。: " + challenge.id);
							return;
						}

						Debug.LogWarning("チャレンジモード: " + curChallenge);

						Debug.LogWarningFormat("開催期間: {0}～{1}", curChallenge.kaishi_nichiji.ToString("M月d日"), curChallenge.shuuryou_nichiji.ToString("M月d日"));
						Debug.LogWarningFormat("参加条件: {0}", curChallenge.entry_info);

						nichiji.text = string.Format("{0}～{1}", curChallenge.kaishi_nichiji.ToString("M月d日"), curChallenge.shuuryou_nichiji.ToString("M月d日"));
						entry.text = curChallenge.entry_info;

						// Rows whose group_id matches score_reward_id become the shared static
						// reward list. The log below treats the first and last rows as the score
						// range, so table order matters for that message.
						reward = MasterData.challenge_reward.data.FindAll(data => data.group_id == curChallenge.score_reward_id);
						// m_quest is kept for AskForStartChallengeMode and ShowChallengeRanking;
						// when the quest row is missing, the hyourou label shows a dash and
						// starting the challenge is refused later.
						m_quest = MasterData.quest.forQuestId(curChallenge.id);
						if (m_quest == null) {
							Debug.LogError("チャレンジモードが見つかりません。: " + curChallenge.id);
							hyourou.text = "-";
						} else {
							Debug.LogWarningFormat("必要兵糧: {0}", m_quest.hyourou);
							hyourou.text = m_quest.hyourou.ToString();
						}

						GameManager.m_player.takarabako_bairitsu = 0;

						if (reward.Count > 0) {
							Debug.LogWarningFormat("スコア報酬: {0}, {1}個, {2}, {3}～{4}", curChallenge.score_reward_id, reward.Count, reward[0].info, reward[0].score, reward[reward.Count - 1].score);
						} else {
							Debug.LogError("スコア報酬が見つかりません。: " + curChallenge.score_reward_id);
						}

						// タイムアタック判定
						isTimeAttack = ( curChallenge.limit_btl_id == 2 ||
							curChallenge.limit_btl_id == 3 );

						charaImage.SetImage(curChallenge.illust_name);
						charaImage.MoveAndFit(0.0f);

					}
				}

				// Swaps in the challenge background on the first step and raises alpha by 2 per
				// second; at 60 frames per second each step adds about 0.033, reaching 1 after
				// about 30 frames.
				if (alpha < 1f) {
					if (!bg.sprite.Equals(scoreAttack_bg)) {
						bg.sprite = scoreAttack_bg;
					}
					alpha += Time.deltaTime * 2f;
					Color color = new Color (1f, 1f, 1f, alpha);
					bg.color = color;
				}
			}
			break;
		// Entering deck selection removes the character image and any general or sort panel left
		// from an edit page, clearing the sort flag. It then builds the deck container once, 30
		// units below the origin of this object's first child.
		case "SelectDeckForChallenge":
			if (charaImage != null) {
				charaImage.transform.SetParent(this.transform);
				charaImage.MoveAndDestroy();
			}
			if (viewContainerForGeneral != null) {
				Destroy (viewContainerForGeneral.gameObject);
			}
			if (viewContainerForSort != null) {
				Destroy (viewContainerForSort.gameObject);
				DeckMenu.sortingInGeneral = false;
			}
			if (viewContainerForDeck == null) {
				// ビューコンテナー取り付け
				viewContainerForDeck = Instantiate (viewContainerPrefab).GetComponent<ViewContainer> ();
				viewContainerForDeck.name = "viewContainerForDeck";
				viewContainerForDeck.transform.SetParent (transform.GetChild (0));
				viewContainerForDeck.transform.localPosition = new Vector2 (0, -30);
				viewContainerForDeck.transform.localScale = Vector3.one;
				// 表示物
				deckView = Instantiate (deckViewPrefab).GetComponent<DeckView> ();
				deckView.transform.SetParent (viewContainerForDeck.transform);
				deckView.transform.localPosition = Vector3.zero;
				deckView.transform.localScale = Vector3.one;
				viewContainerForDeck.MoveAndFit();
			}
			break;
		// The deck container must be gone before the edit panels appear. The first call starts
		// closing it, and a later call, once it compares equal to null, shows the sort panel or
		// the general panel according to DeckMenu.sortingInGeneral.
		case "EditDeckForChallenge":
			if (viewContainerForDeck != null) {
				viewContainerForDeck.MoveAndDestroy (true);
			} else {
				DisplaySortView (DeckMenu.sortingInGeneral);
			}
			break;
		case "ChallengeRanking":
			if (charaImage != null) {
				charaImage.transform.SetParent(this.transform);
				charaImage.MoveAndDestroy();
			}
			//ランキングのデータをサーバーから取ってくる
			if (!rankingDataLoaded && !GameManager.corresponding) {
				StartCoroutine (GetChallengeRanking ());
			}
			break;
		case "ChallengeScoreReward":
			if (charaImage != null) {
				charaImage.transform.SetParent(this.transform);
				charaImage.MoveAndDestroy();
			}

			// reward is the static list filled on the Challenge page; an empty list still builds
			// the panel, and only null skips it.
			if (reward == null) {
				Debug.LogWarning("スコア報酬データなし");
				break;
			}

			if (viewContainerForReward == null) {
				// ビューコンテナー取り付け
				viewContainerForReward = Instantiate (viewContainerPrefab).GetComponent<ViewContainer> ();
				viewContainerForReward.name = "ViewContainerForReward";
				viewContainerForReward.transform.SetParent (transform.GetChild (0));
				viewContainerForReward.transform.localPosition = new Vector2 (0, 50);
				viewContainerForReward.transform.localScale = Vector3.one;
				//スコア報酬の表示

				RewardView rewardView = Instantiate (rewardViewPrefab).GetComponent<RewardView> ();
				// utiwake is 0, so the view sits at the container's origin.
				float utiwake = 0.0f;
				GameManager.AdjustForUI (rewardView.transform, viewContainerForReward.transform, new Vector3 (0, utiwake));
				viewContainerForReward.MoveAndFit();
			}
			break;
		default:
			// ダークスクリーン非表示
			darkScreen.enabled = false;
			// Leaving the challenge pages tears down in order: ranking, then reward, each with an
			// early return so one closes per call; then the image and the deck container; then the
			// edit panels. The background fades out only once the returning cases are done.
			if (viewContainerForRanking != null) {
				viewContainerForRanking.MoveAndDestroy (true);
				//次にランキングが呼ばれたら取得し直してもらえるように、フラグをクリアしておく。
				rankingDataLoaded = false;
				return;
			}
			if (viewContainerForReward != null) {
				viewContainerForReward.MoveAndDestroy (true);
				return;
			}
			if (charaImage != null) {
				charaImage.transform.SetParent(this.transform);
				charaImage.MoveAndDestroy();
			}
			if (viewContainerForDeck != null) {
				viewContainerForDeck.MoveAndDestroy (true);
				return;
			}
			if (viewContainerForGeneral != null) {
				Destroy (viewContainerForGeneral.gameObject);
			}
			if (viewContainerForSort != null) {
				Destroy (viewContainerForSort.gameObject);
				DeckMenu.sortingInGeneral = false;
			}

			// Lowers alpha by 2 per second, the reverse of the Challenge fade.
			if (alpha > 0f) {
				alpha -= Time.deltaTime * 2f;
				Color color = new Color (1f, 1f, 1f, alpha);
				bg.color = color;
			}
			break;
		}
	}

	/// <summary>
	/// Switches between the sort panel (toSort true) and the general table (false). When the other
	/// panel is still open it is only told to close, and the requested panel is built on a later
	/// call once the other compares equal to null. The general table shows a new list copied from
	/// general_box and ordered by DeckMenu.SortDeckBox.
	/// </summary>
	private void DisplaySortView(bool toSort) {
		if (toSort) {
			if (viewContainerForGeneral != null) {
				viewContainerForGeneral.MoveAndDestroy (true);
			} else if (sortView == null) {
				// ビューコンテナー取り付け
				viewContainerForSort = Instantiate (viewContainerPrefab).GetComponent<ViewContainer> ();
				viewContainerForSort.name = "viewContainerForSort";
				GameManager.AdjustForUI (viewContainerForSort.transform, transform.GetChild (0), Vector3.down * 15.0f);
				// 表示物
				sortView = Instantiate (sortViewPrefab).GetComponent<SortView> ();
				GameManager.AdjustForUI (sortView.transform, viewContainerForSort.transform);
				sortView.Init (DeckMenu.deckSortLables);
				viewContainerForSort.MoveAndFit ();
			}
		} else {
			if (viewContainerForSort != null) {
				viewContainerForSort.MoveAndDestroy (true);
			} else if (viewContainerForGeneral == null) {
				DeckMenu.sortedDeckBox = new List<General>(GameManager.m_player.general_box);
				DeckMenu.SortDeckBox (DeckMenu.sortedDeckBox);
				// ビューコンテナー取り付け
				viewContainerForGeneral = Instantiate (viewContainerPrefab).GetComponent<ViewContainer> ();
				viewContainerForGeneral.name = "viewContainerForGeneral";
				GameManager.AdjustForUI (viewContainerForGeneral.transform, transform.GetChild (0), Vector3.down * 15.0f);
				// 表示物
				tableView = Instantiate (tableViewPrefab).GetComponent<TableView> ();
				GameManager.AdjustForUI (tableView.transform, viewContainerForGeneral.transform);
				tableView.Init (TableItem.Type.General_selectDeck, true);
				viewContainerForGeneral.MoveAndFit ();
			}
		}
	}

	/// <summary>
	/// Only sets the flag, and only while the general table is open. The next EditDeckForChallenge
	/// call then has DisplaySortView close the table and open the sort panel.
	/// </summary>
	public override void SwitchToSort() {
		if (viewContainerForGeneral != null) {
			DeckMenu.sortingInGeneral = true;
		}
	}

	/// <summary>
	/// Applies the chosen index, rebuilds the sorted copy and clears the flag. The following
	/// EditDeckForChallenge call then closes the sort panel and rebuilds the general table in the
	/// new order.
	/// </summary>
	public override void BackFromGeneralSort(int newSortIndex) {
		if(DeckMenu.sortingInGeneral) {
			DeckMenu.curDeckSortIndex = newSortIndex;
			DeckMenu.sortedDeckBox = new List<General>(GameManager.m_player.general_box);
			DeckMenu.SortDeckBox (DeckMenu.sortedDeckBox);
			DeckMenu.sortingInGeneral = false;
		}
	}

	//スコアアタックのボタンを押すとポップアップウィンドウ確認が出てくる。ここはそれの設定。
	public void AskForStartChallengeMode() {
		var challenge = GameManager.m_player.data.challenge;
		Debug.LogWarning("チャレンジモード: " + challenge);

		var curChallenge = MasterData.quest_challenge.data.Find(q => q.id == challenge.id);
		// Depends on m_quest from the Challenge page; if it or the challenge row is missing, no
		// window opens.
		if (curChallenge == null || m_quest == null) {
			Debug.LogError("チャレンジモードが見つかりません。: " + challenge.id);
			return;
		}
		var cw = Instantiate(window).GetComponent<ConfirmWindow>();
		// Bracketed hex codes are label color tags: the question is shown in black and
		// entry_info2, when not empty, in red.
		string windowText = "[000000]チャレンジモードを開始します、\nよろしいですか？\n＜＜必要兵糧" + m_quest.hyourou.ToString() + "＞＞";

		if (curChallenge.entry_info2 != string.Empty) {
			windowText += "\n\n[FF0000]" + curChallenge.entry_info2;
		}

		// StartChallengeMode is passed as the coroutine run on yes; no handler is given for no.
		cw.InitYesNoWithCoroutine(windowText, StartChallengeMode, null, "NONE", true, 
			0, string.Empty, ConfirmWindow.Type.ChallengeOK);
	}

	//スコアアタック開始。
	private IEnumerator StartChallengeMode()
	{
		// Checks run in order: expired challenge time first, then hyourou against m_quest.hyourou.
		// Each refusal opens a window and plays the accept sound, and only when both checks pass
		// does the score attack coroutine start.
		if (GameManager.m_player.challenge_time <= 0) {
			var cw = Instantiate (window).GetComponent<ConfirmWindow> ();
			string text = "チャレンジモード期間が終了しています。";
			cw.Init (text, "NONE", true, 0, string.Empty);
			SingletonMonoBehaviour<AudioManager>.Instance.playSE (FileName.se ["accept"]);
			yield break;
		}

		if (GameManager.m_player.data.hyourou < m_quest.hyourou) {
			var cw = Instantiate (window).GetComponent<ConfirmWindow> ();
			string text2 = "兵糧が不足しています。\n榛名のかけらを消費して兵糧を回復させますか？\nバージョン1.2.38以降、榛名のかけらの販売は終了させて頂きました。\n榛名のかけらご使用にはご注意下さい。";
			cw.Init (1, 0, text2, ConfirmWindow.Type.Charge);
			SingletonMonoBehaviour<AudioManager>.Instance.playSE (FileName.se ["accept"]);
		} else {
			//challengeマップに飛ばす。
			var gm = GameObject.Find ("Main Camera").GetComponent<GameManager> ();
			StartCoroutine(gm.StartScoreAttack());
		}
		yield break;
	}

	//チャレンジモードのスコアランキングを設定する
	private IEnumerator GetChallengeRanking() {
		// The server call takes 1 for time attack and 0 otherwise, and ShowChallengeRanking
		// receives its result.
		var coroutine = cm.GetChallengeRankingFunc((rv) => ShowChallengeRanking(rv), isTimeAttack ? 1 : 0);
		yield return StartCoroutine(coroutine);
	}

	//チャレンジモードのランキング表示
	private void ShowChallengeRanking(CorrespondenceManager.GetChallengeRanking obj)
	{
		// Set before validation, so an empty or failed result still counts as loaded and is not
		// requested again until leaving the page clears the flag.
		rankingDataLoaded = true;

		if (obj == null || obj.rank == null || obj.rank.Length <= 0 ) {
			Debug.LogError("ランキングデータが空");
			return;
		}

		// ranking is static, so its old contents are cleared before the new entries are copied in.
		ranking.Clear();

		foreach (var data in obj.rank) {
			ranking.Add (data);
		}

		// 自分の順位が100位以下の場合は、自分の順位データを入れる
		if (obj.myrank > MAX_RANKING_COUNT) {
			var myData = new CorrespondenceManager.GetChallengeRankingPlayer ();
			myData.id = GameManager.m_player.data.id;
			myData.name = GameManager.m_player.data.name;
			// The leader shown is the first general of the first deck, so at least one deck
			// holding a general is needed here.
			myData.leader_unit_id = GameManager.m_player.decks [0].generals [0].unit_data.unit_id;
			myData.rank = obj.myrank;

			if( isTimeAttack ) {
				// For time attack the score field carries the player's challenge time, and a time
				// of -1 is replaced by 359999.
				if( GameManager.m_player.data.challenge.time != -1 ) {
					myData.score = GameManager.m_player.data.challenge.time;
				}
				else {
					myData.score = 359999;
				}
			}else {
				myData.score = GameManager.m_player.data.challenge.score;
			}
			ranking.Add (myData);
		}

		// A container left from an earlier response is destroyed at once, so only one ranking
		// container exists.
		if (viewContainerForRanking != null) {
			Destroy (viewContainerForRanking.gameObject);
		}

		viewContainerForRanking = Instantiate (viewContainerPrefab).GetComponent<ViewContainer> ();
		viewContainerForRanking.name = "viewContainerForRanking";
		viewContainerForRanking.transform.SetParent (transform.GetChild (0));

		viewContainerForRanking.transform.localPosition = new Vector2 (0, 50);
		viewContainerForRanking.transform.localScale = Vector3.one;

		RankingView rankingView = Instantiate (rankingViewPrefab).GetComponent<RankingView> ();

		float utiwake = 0.0f;

		GameManager.AdjustForUI (rankingView.transform, viewContainerForRanking.transform, new Vector3 (0, utiwake));

		// The display mode comes from m_quest's challenge row, using the same limit_btl_id test as
		// isTimeAttack; without m_quest the plain Challenge mode is used.
		var challengeQuestId = m_quest == null ? null : MasterData.quest_challenge.data.Find (tmp => tmp.id == m_quest.id );
		if (challengeQuestId != null && ((challengeQuestId.limit_btl_id == 2) ||
			(challengeQuestId.limit_btl_id == 3)) ) {
			rankingView.Init (RankingView.Mode.ChallengeTimeAttack);
		} else {
			rankingView.Init (RankingView.Mode.Challenge);
		}
		viewContainerForRanking.MoveAndFit ();
	}
}

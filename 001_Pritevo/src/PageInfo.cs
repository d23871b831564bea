/*
 * Keeps the page header current as the player moves between menu screens. When the current
 * directory name changes, it fills the title and help labels from a fixed table and may open that
 * screen's tutorial. A tutorial opens only if a saved completion flag is true and the screen's
 * tutorial index is not yet marked watched. Once the watched value equals TUTORIALS_ALL, the
 * tutorial prefab is released. SetLabelWithExpression lets other code set the labels directly, and
 * from then on Update leaves them alone.
 */
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Pritevo.Utility;
using Pritevo.Ingame;
using Pritevo.MasterDataManager;

public class PageInfo : TweeningObject {
	/// <summary>
	/// Title and help text for one screen, held as StringBuilders and turned into strings each time
	/// they are shown.
	/// </summary>
	public class InfoSet {
		public InfoSet(string title, string inst) {
			this.title = new StringBuilder(title);
			this.inst = new StringBuilder(inst);
		}
		public StringBuilder title { get; set; }
		public StringBuilder inst { get; set; }
	}
	/// <summary>
	/// Keys are values of GameManager.curDirectoryName; a name not listed here leaves the labels
	/// showing the previous screen's text.
	/// </summary>
	public Dictionary<string, InfoSet> strToInfoSet = new Dictionary<string, InfoSet>() {
		{ "TabView", new InfoSet("ホーム画面", "ゲームの基本となるホーム画面です。") },
		{ "Root", new InfoSet("ホーム画面", "ゲームの基本となるホーム画面です。") },
		{ "Quest", new InfoSet("出陣", "出陣先を選択してください。") },
		{ "Scenario", new InfoSet("シナリオ", "遊びたいシナリオを選択してください。") },
		{ "Conquer", new InfoSet("討伐戦", "遊びたい討伐戦を選択してください。") },
		{ "Explore", new InfoSet("秘境", "遊びたい秘境を選択してください。") },
		{ "War", new InfoSet("合戦", "他プレイヤーと合戦を行うことができます。") },
		{ "Ranking", new InfoSet("ランキング(フレンド)", "フレンド内での合戦ランキングが確認できます。") },
		{ "FriendRanking", new InfoSet("ランキング(フレンド)", "フレンド内での合戦ランキングが確認できます。") },
		{ "TotalRanking", new InfoSet("ランキング(全国)", "全プレイヤーでの合戦ランキングが確認できます。") },
		{ "Search", new InfoSet("捜索", "野にある財宝を捜索することができます。") },
		{ "Matching", new InfoSet("合戦相手選択", "合戦するプレイヤーを選択してください。") },
		{ "Crop", new InfoSet("石高ランキング", "全国の石高ランキングが確認できます。") },
		{ "Achievement", new InfoSet("通算功績ランキング", "各国で活躍しているプレイヤーを確認できます。") },
		{ "AchievementMain", new InfoSet("通算功績ランキング", "国別の功績ポイントの通算プレイヤーランキングです。") },
		{ "WeeklyAchievement", new InfoSet("週間功績ランキング", "国別の功績ポイントの週間プレイヤーランキングです。") },
		{ "Deck", new InfoSet("部隊編成", "部隊の編成を行うことができます。") },
		{ "DeckHome", new InfoSet("武将一覧", "所持している武将の一覧を確認できます。") },
		{ "GeneralDetail", new InfoSet("武将詳細", "武将の詳細なパラメータを確認できます。") },
		{ "NewGeneralDetail", new InfoSet("武将詳細", "武将の詳細なパラメータを確認できます。") },
		{ "ChangeWeapon", new InfoSet("武器装備", "装備したい武器を選択してください。") },
		{ "ChangeArmor", new InfoSet("防具装備", "装備したい防具を選択してください。") },
		{ "UseItem", new InfoSet("アイテム使用", "使用したいアイテムを選択してください。") },
		{ "ItemList", new InfoSet("アイテム一覧", "所持しているアイテムの一覧を確認できます。") },
		{ "SellItem", new InfoSet("売却", "売却するアイテムを選択してください。") },
		{ "ConvItem", new InfoSet("変換", "特性Pに変換するアイテムを選択してください。") },
		{ "Ralmerex", new InfoSet("榛名編成", "戦闘中に使用する榛名を30個まで指定できます。") },
		{ "RalmerexSelect", new InfoSet("榛名編成", "戦闘中に使用する榛名を30個まで指定できます。") },
		{ "Shop", new InfoSet("萬屋", "各種アイテムの購入が行えます。") },
		{ "Other", new InfoSet("その他", "メニューを選択してください。") },
		{ "SwitchCountry", new InfoSet("離反", "所属している国を変更することができます。") },
		{ "Defection", new InfoSet("離反", "所属している国を変更することができます。") },
		{ "BreakCurse", new InfoSet("呪い解除", "呪いを解除したい武将をタップしてください。") },
		{ "Estimate", new InfoSet("鑑定", "鑑定したい戦利品をタップしてください。") },
		{ "Gacha", new InfoSet("ガチャ", "回したいガチャを選択してください。") },
		{ "Friend", new InfoSet("仲間", "仲間の整理や、検索を行うことができます。。") },
		{ "Friend_2", new InfoSet("仲間", "仲間の整理や、検索を行うことができます。。") },
		{ "FriendRequest", new InfoSet("仲間申請", "届いている仲間申請の確認ができます。。") },
		{ "FriendSearch", new InfoSet("仲間検索", "IDから他プレイヤーを検索して仲間登録を行うことができます。") },
		{ "Present", new InfoSet("プレゼントボックス", "プレゼントは受け取らずに30日以上経過すると削除される可能性があります。") },
		{ "Info", new InfoSet("お知らせ", "運営チームからの各種お知らせを確認できます。") },
		{ "ChooseHelper", new InfoSet("助っ人選択", "助っ人を頼む仲間をタップして選択してください。") },
		{ "ChooseDeck", new InfoSet("出撃部隊選択", "出撃させる部隊を選択してください。") },
		{ "ChooseHelper_quest", new InfoSet("助っ人選択", "助っ人を頼む仲間をタップして選択してください。") },
		{ "ChooseDeck_quest", new InfoSet("出撃部隊選択", "出撃させる部隊を選択してください。") },
		{ "Authentication", new InfoSet("鑑定", "鑑定したい戦利品をタップしてください。") },
		{ "Challenge", new InfoSet("チャレンジモード", "決められたステージのスコアを競い合うモードです。") },
		{ "ChallengeRanking", new InfoSet("ランキング", "ランキングの上位者が確認できます。なお、ランキングは1分間隔での反映となります。") },
		{ "ChallengeScoreReward", new InfoSet("スコア報酬一覧", "今回のチャレンジモードスコア報酬一覧です。") },
		{ "Country", new InfoSet("石高ランキング", "各国の石高ランキングが確認できます。") },
		{ "Otoshidama", new InfoSet("交換所", "チケットを使用してアイテムと交換ができます。") },
		{ "Story", new InfoSet("ストーリーモード", "プレイするシナリオを選択してください。") },
		{ "StorySelect", new InfoSet("シンボル選択", "出撃するクエストを選択してください。") },
	};

	/// <summary>
	/// Recorded in Awake; SetAsDefault returns to it after MoveAndHide.
	/// </summary>
	protected Vector3 defaultPos;
	/// <summary>
	/// Last directory name handled; it starts empty, so the first non-empty name is processed.
	/// </summary>
	private StringBuilder oldStr = new StringBuilder(string.Empty);
	private UILabel titleLabel;
	private UILabel pageInst;
	/// <summary>
	/// Screen name to tutorial index; Root and TabView share index 1.
	/// </summary>
	private Dictionary<string, int> tutorials = new Dictionary<string, int>() {
		{ "Root", 1 }, { "TabView", 1 }, { "Quest", 2 }, { "DeckHome", 3 }, { "Deck", 4 }, { "Ralmerex", 5 },
	};
	private static int TUTORIALS_ALL = 62;
	public GameObject tutorialViewPrefab;

	/// <summary>
	/// While true, Update returns before anything else, including the base class update.
	/// </summary>
	public bool inResult { get; set; }

	protected override void Awake() {
		base.Awake();
		inResult = false;
		// Requires the title label as child 0 and the help label as the first child of child 1.
		titleLabel = transform.GetChild(0).GetComponent<UILabel>();
		pageInst = transform.GetChild(1).GetChild(0).GetComponent<UILabel>();
		// MoveAndHide slides the page by this offset, 400 units to the left.
		this.offset = new Vector3(-400f, 0f, 0f);
		this.defaultPos = this.transform.localPosition;
	}

	protected override void Update() {
		if (this.inResult) {
			return;
		}
		base.Update();
		// The table lookup and tutorial check run only on frames where the directory name differs
		// from the last one handled.
		if (GameManager.curDirectoryName.Equals(oldStr)) {
			return;
		}
		NotEditor.Debug.LogWarning("curDirectoryName: " + GameManager.curDirectoryName);
		if (strToInfoSet.ContainsKey(GameManager.curDirectoryName.ToString())) {
			titleLabel.text = strToInfoSet[GameManager.curDirectoryName.ToString()].title.ToString();
			pageInst.text = strToInfoSet[GameManager.curDirectoryName.ToString()].inst.ToString();
		}
		// Runs for every new directory name, even one missing from the table.
		this.CheckTutorial(GameManager.curDirectoryName.ToString());
		oldStr = GameManager.curDirectoryName;
	}

	private void CheckTutorial(string dirName) {
		// Nothing is shown until this saved flag is true.
		var isOver = FileController.Load<bool>("tutorialComplete0630___");
		NotEditor.Debug.LogWarningFormat("CheckTutorial: {0}, {1}, {2}", dirName, GameManager.inTutorial, isOver);
		if (isOver == false) return;

		// Once every tutorial is watched, the prefab is released here and in GameManager; the
		// prefab is then null, so the code below can no longer create one.
		if (OutgameTutorial.GetTutorialWatched() == PageInfo.TUTORIALS_ALL) {
			NotEditor.Debug.LogWarningFormat("すべてのチュートリアルを確認済み: 0x{0:X4}", PageInfo.TUTORIALS_ALL);
			UnloadTutorial();
			var gm = GameObject.Find("Main Camera").GetComponent<GameManager>();
			gm.UnloadTutorial();
		}

		var idx = -1;
		// Screens without an entry get no tutorial.
		if (tutorials.TryGetValue(dirName, out idx)) {
			var isTutorialWatched = OutgameTutorial.IsTutorialWatched(idx);
			NotEditor.Debug.LogWarningFormat("CheckTutorial: {0}, {1}, {2}", dirName, idx, isTutorialWatched);
			if (isTutorialWatched == false && tutorialViewPrefab != null) {
				var tutorial = Instantiate(tutorialViewPrefab).GetComponent<OutgameTutorial>();
				tutorial.SetTutorial(idx);
				tutorial.transform.SetParent(GameObject.Find("AnnounceLayer").transform);
				tutorial.transform.localPosition = Vector3.zero;
				// The tutorial is parented under AnnounceLayer, centred and at half scale.
				tutorial.transform.localScale = Vector3.one / 2;
			}
		}
	}

	[ContextMenu("Purge Tutorial Texture")]
	public void UnloadTutorial() {
		// Clearing the reference first lets UnloadUnusedAssets free the prefab's assets, since it
		// only frees assets nothing references; a second call returns early.
		if (this.tutorialViewPrefab == null) return;
		this.tutorialViewPrefab = null;

		Resources.UnloadUnusedAssets();
	}

	public void SetAsDefault() {
		transform.localPosition = defaultPos;
	}

	public override void MoveAndHide(float delay = 0) {
		// Moves relative to the current x, so repeated calls slide further left until SetAsDefault
		// resets the position. Example: x 0 goes to -400, then to -800.
		var posX = transform.localPosition.x + offset.x;
		transform.DOLocalMoveX(posX, moveDuration).SetDelay(delay).SetEase(myEase);
	}

	public void SetLabelWithExpression(string newLabel, string inst = "", bool withExpresssion = false) {
		// Stops Update from overwriting these labels; within this class only Awake sets the flag
		// back to false.
		this.inResult = true;
		titleLabel.text = newLabel;
		pageInst.text = inst;
		GameObject go = titleLabel.gameObject;
		if (withExpresssion) {
			// Example: scale 0.5 becomes 1.5, then shrinks back to 0.5 over 1.5 seconds.
			go.transform.DOKill(true);
			go.transform.localScale *= 3;
			go.transform.DOScale(Vector3.one * 0.5f, 1.5f);
		}
		else {
			// Kills any running scale tween before fixing the scale at 0.5, so an earlier
			// expression does not finish on top of it.
			go.transform.DOKill();
			go.transform.localScale = Vector3.one * 0.5f;
		}
	}
}

/*
 * Drives a horizontal tab bar of menu buttons. Each accepted call to ExecuteNodeAction turns a
 * caller name into a comma-separated list of "Name/label" entries, may update
 * GameManager.curDirectoryName (the shared record of the current menu level), and rebuilds the
 * child nodes. CreateNodeNameStringsAndMoveDirectory is the navigation table: forward names open a
 * submenu, while TabBackButton and the names that jump to it read the current directory to choose
 * the parent level and mark the move as backward. CreateNodes replaces the existing children with
 * at least five TabNode instances spaced nodeWidth apart, and Update shows or hides two Arrow
 * objects from the scroll position. A half-second timer and GameManager.corresponding block
 * non-forced calls, and the first build runs from Update once GameManager.m_player exists.
 */
using UnityEngine;
using System.Collections.Generic;
using Pritevo.Utility.NotEditor;

public class TabView : ScrollView
{
    /// <summary>
    /// Lockout in seconds copied into timer on every accepted ExecuteNodeAction call, so taps
    /// during the node animations are ignored unless the call is forced.
    /// </summary>
    private const float waitForNodesMove = .5f;

    /// <summary>
    /// Horizontal spacing between nodes in local units: node i is placed at x = nodeWidth * i, and
    /// the arrow and end-scroll thresholds are multiples of it.
    /// </summary>
    [SerializeField]
    private float nodeWidth = 60f;

    /// <summary>
    /// Count of named entries in the last built list, without the padding nodes; the right arrow
    /// threshold uses it.
    /// </summary>
    private int nodeNumInDisplay;
    /// <summary>
    /// Local position captured in Awake and used as the reference point for both arrow visibility
    /// tests.
    /// </summary>
    private Vector3 defaultScrollPos = Vector3.zero;
    /// <summary>
    /// True until the first CreateNodes run finishes; that first build skips the slide-in animation
    /// and ends with one ResetPosition call.
    /// </summary>
    private bool presetting = true;

    /// <summary>
    /// Per-node stagger in seconds for both the departing and arriving node animations.
    /// </summary>
    private float moveAnimInterval = 0.05f;
    /// <summary>
    /// Animation direction passed to TabNode; CreateNodeNameStringsAndMoveDirectory sets it to true
    /// on each call and to false on the back path, so it must run before CreateNodes reads it.
    /// </summary>
    private bool isForward;

    /// <summary>
    /// Remaining lockout time, counted down in Update and checked by ExecuteNodeAction.
    /// </summary>
    private float timer;
    private QuestMenu questMenu;

    /// <summary>
    /// Set by the first ExecuteNodeAction call that gets past the gate, which stops Update from
    /// building the root menu again.
    /// </summary>
    private bool initialized;

    /// <summary>
    /// Two scroll hint arrows filled in Awake; index 0 follows the left-side test and index 1 the
    /// right-side test in Update.
    /// </summary>
    private Arrow[] arrows = new Arrow[2];
    private ShopMenu shopMenu;

    /// <summary>
    /// True when the shared directory is "Root" (written on the back path) or "TabView" (written
    /// after a TabView caller), which are the two names the top menu can leave behind.
    /// </summary>
    public static bool InRootHierarchy
    {
        get
        {
            switch(GameManager.curDirectoryName.ToString())
            {
                case "Root":
                case "TabView":
                    return true;
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// Reads the flag straight from the ShopMenu found in Awake, so it throws a
    /// NullReferenceException if read before Awake has run.
    /// </summary>
    public bool IsOtoshidasma { get { return shopMenu.IsOtoshidama; } }

    #region MonoBehaviour
    /// <summary>
    /// Scene lookups by object name and by child index, so renaming QuestMenu or ShopMenu or
    /// reordering the parent's children breaks these references.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        this.questMenu = GameObject.Find("QuestMenu").GetComponent<QuestMenu>();
        this.shopMenu = GameObject.Find("ShopMenu").GetComponent<ShopMenu>();

        // Five visible slots: this matches the minimum of five nodes built in CreateNodes and the
        // thresholds in the arrow tests.
        numOfNode = 5;
        defaultScrollPos = transform.localPosition;
        // Both arrows come from the parent's third child; its first two children must carry Arrow
        // components in that order.
        arrows[0] = transform.parent.GetChild(2).GetChild(0).GetComponent<Arrow>();
        arrows[1] = transform.parent.GetChild(2).GetChild(1).GetComponent<Arrow>();
    }

    /// <summary>
    /// Left empty on purpose so the base Start does not run; the first build is deferred to Update.
    /// </summary>
    protected override void Start()
    {
    }

    /// <summary>
    /// Each frame: build the root menu once the player exists, refresh both arrows, and count down
    /// the lockout timer.
    /// </summary>
    protected override void Update()
    {
        // Forced and without animation, so the first build ignores the timer and simply places
        // nodes; the caller "TabView" produces the root menu.
        if (!initialized && GameManager.m_player != null)
            ExecuteNodeAction("TabView", true, false);

        // Left arrow shows only when there are more children than slots and the scroll view has
        // moved left past defaultScrollPos.x - nodeWidth + 25; with nodeWidth 60 that is 35 units
        // left of the start position.
        arrows[0].SetVisible(transform.childCount > numOfNode && myUIScrollView.transform.localPosition.x
                             < (defaultScrollPos.x - (nodeWidth) + 25f));
        // Right arrow shows while the view has not reached the far end: with 9 named entries, 5
        // slots and nodeWidth 60 the threshold is defaultScrollPos.x - 240 + 5, so it hides once x
        // drops to 235 units left of the start.
        arrows[1].SetVisible(transform.childCount > numOfNode && myUIScrollView.transform.localPosition.x
                             > (defaultScrollPos.x - (nodeWidth * (nodeNumInDisplay - numOfNode)) + 5f));

        // Counts down only while positive, so timer may end slightly below zero; the gate only
        // checks for a value above zero.
        if (timer > 0)
            timer -= Time.deltaTime;
    }

    /// <summary>
    /// Always displayed, whatever the base class would decide.
    /// </summary>
    protected override bool CheckDisplayFlag()
    {
        return true;
    }
    protected override void CreateNodes()
    {
        //原因不明だが、ここでやってはいけない
    }
    #endregion

    /// <summary>
    /// Forced with animation, so a home press rebuilds the root menu even during the lockout or
    /// while GameManager.corresponding is set.
    /// </summary>
    public void OnHome()
    {
        ExecuteNodeAction("TabView", true);
    }

    /// <summary>
    /// Order matters: gate, restart the timer, build the entry list (which also moves the directory
    /// and sets isForward), reset when back at the top level, then rebuild nodes that use that
    /// direction.
    /// </summary>
    public void ExecuteNodeAction(string callerName, bool forcefully = false,bool withAnime = true)
    {
        // Non-forced calls are dropped while the previous animation's lockout runs or while
        // GameManager.corresponding is true.
        if (!forcefully)
        {
            if (timer > 0 || GameManager.corresponding) return;
        }

        // The timer restarts even when the request ends up building no nodes.
        timer = waitForNodesMove;
        this.initialized = true;

        // Has side effects: may rewrite GameManager.curDirectoryName and GameManager.cur_page,
        // move the quest menu, and flip isForward.
        string[] nodeString = CreateNodeNameStringsAndMoveDirectory(callerName);

        // Checked after the directory has been updated, so it sees the level just entered, not the
        // one left.
        if (TabView.InRootHierarchy)
            GameManager.Reset();

        // An empty result string splits into a single empty element, so this covers callers that
        // append nothing; the old nodes then stay in place.
        if (nodeString[0] == string.Empty)
            Pritevo.Utility.NotEditor.Debug.Log("Requested no node");
        else
            CreateNodes(nodeString, withAnime);
    }

    /// <summary>
    /// Replaces every current child: old nodes slide out or are destroyed at once, then max(5,
    /// entry count) new nodes are created, the extras marked empty.
    /// </summary>
    private void CreateNodes(string[] newNodesName, bool withAnime = true)
    {
        // Snapshot of the current children taken before any new node is added, so the removal loop
        // touches only the old set.
        List<GameObject> nodes = new List<GameObject>();
        for (int i = 0; i < transform.childCount; i++)
            nodes.Add(transform.GetChild(i).gameObject);
        // Old count minus new count; used only to time the arrival animation.
        int diff = nodes.Count - newNodesName.Length;

        // The local x of this transform is read before and after the possible reset so the old
        // nodes can be told how far the reset moved them.
        float curNodePosX = transform.localPosition.x;
        // The rounded x is compared with -120, the same x that MoveToLeftEnd springs to;
        // ResetPosition is skipped when the view already sits there.
        if ((int)Mathf.Round(myUIScrollView.transform.localPosition.x) != -120)
            myUIScrollView.ResetPosition();
        // Zero when no reset happened or this transform did not move; otherwise the shift handed
        // to each departing node's animation.
        float moveAmountDiff = curNodePosX - transform.localPosition.x;

        // Walks from last child to first so the delay (Count - i) * 0.05 gives the last child 0.05
        // s and the first child Count * 0.05 s; with 9 nodes the first leaves at 0.45 s.
        for (int i = nodes.Count - 1; i > -1; i--)
        {
            GameObject node = nodes[i];

            if (withAnime)
                node.GetComponent<TabNode>().MoveAndDestroy((nodes.Count - i) * moveAnimInterval, isForward, moveAmountDiff);
            else
                Destroy(node);
        }
        // Set before the new nodes exist; the arrow tests read it from the next frame on.
        nodeNumInDisplay = newNodesName.Length;

        // Pads short lists to five nodes, for example 3 entries build 5 nodes with the last two
        // set empty.
        int loopLength = newNodesName.Length > 5 ? newNodesName.Length : 5;
        for (int i = 0; i < loopLength; i++)
        {
            // m_node is a Transform prefab; each copy is parented here and reset to unit scale so
            // the parent's scale does not distort it.
            Transform node = (Transform)Instantiate(m_node);
            node.SetParent(transform);
            node.transform.localScale = Vector3.one;
            // With nodeWidth 60, nodes 0 to 4 sit at x = 0, 60, 120, 180 and 240.
            node.transform.localPosition = new Vector3(nodeWidth * i, 0, 0);
            TabNode f = node.GetComponent<TabNode>();
            // Because newNodesName.Length + diff equals the old node count, the delay is (oldCount
            // - i) * 0.05; with 9 old nodes node 0 waits 0.45 s and node 4 waits 0.25 s. The first
            // build and non-animated calls skip this and just appear at their positions.
            if (!presetting && withAnime)
                f.MoveAndFit((newNodesName.Length + diff - i) * moveAnimInterval, isForward);

            // Each whole entry, name and label together, goes to the node; indexes beyond the list
            // are padding.
            if (i < newNodesName.Length)
                f.SetNameAndFunction(newNodesName[i]);
            else
                f.SetAsEmpty();
        }

        // Runs only once, after the first build, so later rebuilds keep the scroll position unless
        // the check above resets it.
        if (presetting)
        {
            myUIScrollView.ResetPosition();
            presetting = false;
        }
    }

    /// <summary>
    /// Returns the entries for the next tab bar, split on commas, and updates the shared directory
    /// as a side effect. Forward callers are matched directly, while every back route ends in the
    /// TabBackButton case, which switches on the current directory rather than on the caller.
    /// </summary>
    private string[] CreateNodeNameStringsAndMoveDirectory(string callerName)
    {
        System.Text.StringBuilder result = new System.Text.StringBuilder(string.Empty);
        // Forward by default; only the TabBackButton route sets it to false.
        isForward = true;

        // With a positive challenge_time, the root menu gets an extra leading Challenge entry,
        // giving 9 entries instead of 8.
        bool existTutorial = false;
        if (GameManager.m_player != null)
            existTutorial = GameManager.m_player.challenge_time > 0;
        // Story replaces War as the second root entry when master scenario data is non-null, has
        // entries, and its first id is not -1.
        bool existStory = false;
        if (
            Pritevo.MasterDataManager.MasterData.scenario != null 
            && Pritevo.MasterDataManager.MasterData.scenario.count > 0 
            && Pritevo.MasterDataManager.MasterData.scenario[0].id != -1
            )
            existStory = true;

        // Each entry is "Name/label" and entries are joined with commas; a case that appends
        // nothing leads to an empty result and no rebuild.
        switch (callerName)
        {
            case "TabView":
                if (existTutorial)
                    result.Append("Challenge/チャレンジ\nモード,"); //↓ append state below

                if (existStory)
                    result.Append("Quest/出陣,Story/物語,Search/捜索,DeckHome/武将,Gacha/ガチャ,Country/所属国,Shop/萬屋,Other/その他");
                else
                    result.Append("Quest/出陣,War/合戦,Search/捜索,DeckHome/武将,Gacha/ガチャ,Country/所属国,Shop/萬屋,Other/その他");

                // cur_page is set to MYPAGE here; the TabBackButton route to Root leaves cur_page
                // as it is.
                GameManager.cur_page = GameManager.PAGE.MYPAGE;
                break;
            #region Root
            case "Quest":
                result.Append("Scenario/遠征,Conquer/討伐戦,Temple/祠,Explore/秘境探索");
                break;
            case "Country":
                result.Append("AchievementMain/功績,Defection/所属国変更");
                break;
            case "DeckHome":
                result.Append("Deck/部隊編成,ItemList/アイテム\n一覧");
                break;
            // Both detail screens put a single back entry in the third slot, padded with empty
            // entries.
            case "DetailFromMypage":
                result.Append("Empty/ ,"
                              + "Empty/ ,"
                              + "BackFromMypageDetail/戻る");
                break;
            #region Friend
            // Every BackFrom name jumps to TabBackButton, and the final directory update skips
            // names containing "BackFrom", so the parent chosen by the inner switch stands.
            case "BackFromMypageDetail":
                goto case "TabBackButton";
            #endregion //BackFromMypageDetail
            case "Friend":
            case "Friend_2":
                result.Append("FriendSearch/仲間を\n検索");
                break;
            case "Gacha":
                result.Append("Empty/ ," +
                "TryGacha/ガチャ\nを引く," +
                "TryGacha10/10連ガチャ\nを引く," +
                "TryZeniGacha/銭ガチャ\nを引く"
                );
                break;
            case "PayGacha":
                result.Append("Empty/ ,"
                              + "Empty/ ,"
                              + "TryGacha10/10連ガチャ\nを引く"
                              );
                break;
            case "Shop":
                result.Append("Otoshidama/お年玉," +
                "Authentication/鑑定," +
                "BreakCurse/呪い解除," +
                "Charge/兵糧\n回復," +
                "Defection/所属国変更"
                );
                break;
            case "Other":
                result.Append("Friend/仲間,PurchaseHistory/購入情報,ChangeName/名前変更,UsePolicy/利用規約,Commercial/特定商取引法,SerialCode/シリアル\nコード,Help/ヘルプ,Inquiry/お問い合わせ");
                break;
            #endregion Root
            #region Challenge
            case "Challenge":
                result.Append("SelectDeckForChallenge/参加する,ChallengeRanking/ランキング,ChallengeScoreReward/スコア報酬");
                break;
            #region Next
            case "SelectDeckForChallenge":
                result.Append("Empty/ ,"
                              + "Empty/ ,"
                              + "StartChallenge/出陣する"
                              );
                break;
            #endregion //SelectDeckForChallenge
            #region Back
            case "EditDeckForChallenge":
                result.Append("Empty/ ,"
                              + "Empty/ ,"
                              + "BackFromEditDeckForChallenge/戻る");
                break;
            case "ChallengeRanking":
                result.Append("Empty/ ,"
                              + "Empty/ ,"
                              + "BackFromEditDeckForChallenge/戻る");
                break;
            case "ChallengeScoreReward":
                result.Append("Empty/ ,"
                              + "Empty/ ,"
                              + "BackFromEditDeckForChallenge/戻る");
                break;
            #endregion //Back
            #endregion Challenge
            #region DebugFunc
            case "DebugFunc":
                result.Append("DebTutorial/チュートリアル," +
                              "SetStageParam/クエスト\nパラメータ," +
                              "SetQuestClear/クエスト\nクリア," +
                              "DebAddFriend/フレンド\n追加," +
                              "DebItem/アイテム+1," +
                              "DebWeapon/武器+1," +
                              "DebArmor/防具+1," +
                              "DebGold/銭+\n100000," +
                              "DebRalmerexPiece/榛名のかけら+1000," +
                              "DebFiveGeneral/武将×５," +
                              "DebAllGeneral/全武将入手," +
                              "DebAllItem/全アイテム入手," +
                              "DelAllItem/全アイテム削除," +
                              "DebExp/プレイヤー\nLVUP," +
                              "DebExpGeneral/武将\nLVUP," +
                              "DebFriendly/武将\n親密度UP," +
                              "StaminaTimer/兵糧タイマー表示\nON," +
                              "DebRestart/最初から," +
                              "DispLocalData/ローカル\n保存データ");
                break;
            #endregion DebugFunc
            #region Search
            case "Search":
                result.Append("ChargePassBill/通行手形\n回復,SelectGeneral/捜索開始");
                break;
            #endregion Search
            #region Scenario
            // Only the quest menu area changes; with nothing appended the directory stays and the
            // tab bar keeps its current nodes.
            case "Scenario":
                questMenu.SelectCurrentArea(Quest.Type.Scenario);
                break;
            #endregion Scenario
            #region Temple
            case "Temple":
                questMenu.SelectCurrentArea(Quest.Type.Temple);
                break;
            #region Next
            case "ChooseHelper_quest":
                result.Append("Empty/ ,"
                              + "Empty/ ,"
                              + "BackFromChooseHelper_quest/戻る,"
                              + "Empty/ ,"
                              + "Empty/ "
                              );
                break;
            case "ChooseHelper_conquer":
                result.Append("Empty/ ,"
                              + "Empty/ ,"
                              + "BackFromChooseHelper_conquer/戻る,"
                              + "Empty/ ,"
                              + "Empty/ "
                              );
                break;
            case "ChooseHelper_unexplored":
                result.Append("Empty/ ,"
                              + "Empty/ ,"
                              + "BackFromChooseHelper_unexplored/戻る,"
                              + "Empty/ ,"
                              + "Empty/ "
                              );
                break;
            #endregion
            #region EditDeckBeforeQuests
            case "ChooseDeck_quest":
            case "ChooseDeck_unexplored":
                result.Append("Empty/ ,"
                              + "Empty/ ,"
                              + "StartQuest/出陣する,"
                              + "Empty/ ,"
                              + "Empty/ "
                              );
                break;
            case "ChooseDeck_conquer":
                result.Append("Empty/ ,"
                              + "Empty/ ,"
                              + "StartConquer/出陣する,"
                              + "Empty/ ,"
                              + "Empty/ "
                              );
                break;
            #endregion //EditDeckBeforeQuests
            #region Back
            case "EditDeckBeforeQuest":
                result.Append("Empty/ ,"
                              + "Empty/ ,"
                              + "BackFromEditDeckBeforeQuest/戻る,"
                              + "Empty/ ,"
                              + "Empty/ "
                              );
                break;
            case "EditDeckBeforeConquer":
                result.Append("Empty/ ,"
                              + "Empty/ ,"
                              + "BackFromEditDeckBeforeConquer/戻る,"
                              + "Empty/ ,"
                              + "Empty/ "
                              );
                break;
            case "EditDeckBeforeUnexplored":
                result.Append("Empty/ ,"
                              + "Empty/ ,"
                              + "BackFromEditDeckBeforeUnexplored/戻る,"
                              + "Empty/ ,"
                              + "Empty/ "
                              );
                break;
            #endregion
            #region BackFrom
            case "BackFromChooseHelper_quest":
                goto case "TabBackButton";
            case "BackFromChooseHelper_conquer":
                goto case "TabBackButton";
            case "BackFromChooseHelper_unexplored":
                goto case "TabBackButton";
            case "BackFromEditDeckBeforeQuest":
                goto case "TabBackButton";
            case "BackFromEditDeckBeforeConquer":
                goto case "TabBackButton";
            case "BackFromEditDeckBeforeUnexplored":
                goto case "TabBackButton";
            case "BackFromEditDeckForChallenge":
                goto case "TabBackButton";
            #endregion //BackFrom
            #endregion
            #region Conquer
            case "Conquer":
                questMenu.SelectCurrentArea(Quest.Type.Conquer);
                break;
            #endregion Conquer
            #region Story
            // Three placeholder entries, so the bar shows only padding at this level.
            case "Story":
                result.Append("Empty/ ,Empty/ ,Empty/");
                break;
            #endregion Story
            #region Explore
            case "Explore":
                //検索→さらに「検索する」あり→cur_page == QUEST→ふたたび「Explore」に飛ぶ→通常は「遠征」、「討伐戦」、「祠」、「秘境探索」が必要だが、既に表示されているため初期化する（GameManager.cur_page == Questにしか弾けない部分で役立つ）
                if (GameManager.cur_page != GameManager.PAGE.QUEST)
                    result.Append("Scenario/遠征,Conquer/討伐戦,Temple/祠,Explore/秘境探索");

                // Runs whether or not the list was appended; when cur_page is already QUEST the
                // result stays empty, so the directory and bar are left as they are.
                questMenu.SelectCurrentArea(Quest.Type.Unexplored);
                break;
            #endregion Explore
            #region Journal
            case "AchievementMain":
            case "Achievement":
            case "WeeklyAchievement":
                // Three names share one list; WeeklyAchievement is excluded from the final
                // directory update, so after it the directory keeps its previous value.
                result.Append("Achievement/功績,WeeklyAchievement/週間功績,Empty/");
                break;
            #endregion Journal
            #region Deck
            case "Deck":
                result.Append("ClearDeck/編成クリア,Ralmerex/榛名編成");
                break;
            #region Back
            case "GeneralSelect":
                result.Append("Empty/ ,"
                              + "Empty/ ,"
                              + "RemoveGeneral/部隊から\n外す,"
                              + "Empty/ ,"
                              + "Empty/ "
                              );
                break;
            case "BackFromAchievement":
                goto case "TabBackButton";
            case "BackFromGeneralSelect":
                goto case "TabBackButton";
            #endregion //Back
            #endregion Deck
            #region ItemList
            case "ItemList":
                result.Append("SellItem/売却,ConvItem/変換,Empty/ ,Empty/ ,Empty/ ");
                break;
            #region Back
            case "ItemDetail":
                result.Append("Empty/ ,"
                              + "Empty/ ,"
                              + "BackFromItemDetail/戻る,"
                              + "Empty/ ,"
                              + "Empty/ "
                              );
                break;
            #endregion //Back
            #region Next
            case "SellItem":
                result.Append("ExecSellItem/売却する,"
                              + "ClearAll/すべてクリア,"
                              + "Empty/ ,"
                              + "Empty/ ,"
                              + "Empty/ "
                              );
                break;
            case "ConvItem":
                result.Append("ExecConvItem/変換する,"
                              + "ClearAll/すべてクリア,"
                              + "Empty/ ,"
                              + "Empty/ ,"
                              + "Empty/ "
                              );
                break;
            #endregion
            #region BackFrom
            case "BackFromItemList":
                goto case "TabBackButton";
            case "BackFromItemDetail":
                goto case "TabBackButton";
            #endregion
            #endregion ItemList
            #region UseItem
            case "UseItem":
                result.Append("Empty/ ,"
                              + "SupplyItem/アイテムを\n使う,"
                              + "ClearItemSupply/チェックを\nクリア ,"
                              + "Empty/ "
                              );
                break;
            case "GeneralDetail":
            case "ChangeWeapon":
            case "ChangeArmor":
            case "CvProfile":
                result.Append("UseItem/アイテム\n使用,ChangeWeapon/武器変更,ChangeArmor/防具変更,CvProfile/キャラ\n紹介");
                break;
            #endregion UseItem
            #region Ralmerex
            case "Ralmerex":
                result.Append("Empty/ ,"
                              + "Empty/ ,"
                              + "RandomRalmerex/おまかせ,"
                              + "Empty/ ,"
                              + "Empty/ "
                              );
                break;
            #region Back
            case "SetRalmerex":
                goto case "TabBackButton";
            #endregion //Back
            #region Next
            case "RalmerexSelect":
                result.Append("Empty/ ,"
                              + "Empty/ ,"
                              + "SetRalmerex/設定する,"
                              + "Empty/ ,"
                              + "Empty/ "
                              );
                break;
            #endregion
            #endregion Ralmerex
            #region Ranking
            #region Ranking
            case "Ranking":
                result.Append("FriendRanking/フレンド,TotalRanking/全国\nランキング");
                break;
            #endregion Ranking
            #region Matching Root
            case "Matching":
                result.Append("StartWar/合戦開始,Rematching/再検索");
                break;
            #endregion Matching Root
            #endregion Ranking
            #region SelectGeneral
            case "SelectGeneral":
                result.Append("Empty/ ,"
                              + "Empty/ ,"
                              + "ApplyGeneral/この武将で\n捜索開始"
                              );
                break;
            #endregion SelectGeneral
            #region WarResult
            case "WarResult":
                result.Append("Empty/ ,"
                              + "Empty/ ,"
                              + "NextWarResult/次へ"
                              + ",Empty/ ,"
                              + "Empty/ "
                              );
                break;
            #endregion WarResult
            #region NewGeneralDetail
            case "NewGeneralDetail":
                result.Append("Empty/ ,"
                              + "Empty/ ,"
                              + "BackFromNewGeneralDetail/戻る,"
                              + "Empty/ ,"
                              + "Empty/ ");
                break;
            case "BackFromNewGeneralDetail":
                goto case "TabBackButton";
            #endregion NewGeneralDetail
            #region Friend
            case "FriendRequest":
                result.Append("Friend_2/仲間,FriendSearch/仲間を\n検索");
                break;
            case "FriendSearch":
                result.Append("Friend_2/仲間");
                break;
            #endregion Friend
            #region Defection
            case "Defection":
                result.Append("Empty/ ,"
                              + "Empty/ ,"
                              + "BackFromDefection/戻る");
                break;
            case "BackFromDefection":
                goto case "TabBackButton";
            #endregion Defection
            #region Shop
            case "Authentication":
                result.Append("AskForEstimate/鑑定見積もり,"
                              + "CheckAll/全てチェック,"
                              + "ClearAll/全てクリア"
                              );
                break;
            case "Estimate":
                result.Append("Empty/ ,"
                              + "Empty/ ,"
                              + "ExecuteEstimate/鑑定する"
                              );
                break;
            case "BreakCurse":
                result.Append("ExecuteBreakCurse/解呪する,"
                              + "CheckAll/全てチェック,"
                              + "ClearAll/全てクリア"
                              );
                break;
            case "Otoshidama":
                result.Append("Empty/ ,"
                              + "Empty/ ,"
                              + "Empty/ "
                              );
                break;
            #endregion Shop
            #region NotIncludeCaseRoot
            // The inner switch reads the current directory, appends the parent level's entries and
            // writes the parent directory itself, because TabBackButton is excluded from the final
            // update.
            case "TabBackButton":
                switch(GameManager.curDirectoryName.ToString())
                {
                    case "Challenge":
                    case "Quest": 
                    case "Scenario":
                    case "Conquer":
                    case "Temple":
                    case "Explore":
                    case "Search":
                    case "Story":
                    case "StorySelect":
                    case "Gacha":
                    case "PayGacha":
                    case "Shop":
                    case "Purchase":
                    case "Charge":
                    case "Country":
                    case "DeckHome":
                    case "Other":
                    case "DetailFromMypage":
                        // Same root list as the TabView case, but the directory becomes "Root",
                        // which InRootHierarchy also accepts, so GameManager.Reset runs
                        // afterwards.
                        if (existTutorial)
                            result.Append("Challenge/チャレンジ\nモード,"); //↓ append state below
                        if (existStory)
                            result.Append("Quest/出陣,Story/物語,Search/捜索,DeckHome/武将,Gacha/ガチャ,Country/所属国,Shop/萬屋,Other/その他");
                        else
                            result.Append("Quest/出陣,War/合戦,Search/捜索,DeckHome/武将,Gacha/ガチャ,Country/所属国,Shop/萬屋,Other/その他");
                        GameManager.curDirectoryName = new System.Text.StringBuilder("Root");
                        break;
                    #region Challenge
                    case "SelectDeckForChallenge":
                    case "ChallengeRanking":
                    case "ChallengeScoreReward":
                        result.Append("SelectDeckForChallenge/参加する,ChallengeRanking/ランキング,ChallengeScoreReward/スコア報酬");
                        GameManager.curDirectoryName = new System.Text.StringBuilder("Challenge");
                        break;
                    case "EditDeckForChallenge":
                        result.Append("Empty/ ,"
                                      + "Empty/ ,"
                                      + "StartChallenge/出陣する");
                        GameManager.curDirectoryName = new System.Text.StringBuilder("SelectDeckForChallenge");
                        break;
                    #endregion //Challenge
                    #region Quest
                    // Resets the quest area to its root first, then picks StorySelect with three
                    // placeholder entries or the four-entry Quest level from
                    // questMenu.IsStoryMode.
                    case "PreviousScenario":
                    case "CurrentScenario":
                    case "NextScenario":
                    case "PreviousConquer":
                    case "CurrentConquer":
                    case "NextConquer":
                    case "ChooseHelper_quest":
                        questMenu.SelectCurrentArea(Quest.Type.Root);
                        if (questMenu.IsStoryMode)
                        {
                            result.Append("Empty/ ,"
                                          + "Empty/ ,"
                                          + "Empty/");
                            GameManager.curDirectoryName = new System.Text.StringBuilder("StorySelect");
                        }
                        else
                        {
                            result.Append("Scenario/遠征,Conquer/討伐戦,Temple/祠,Explore/秘境探索");
                            GameManager.curDirectoryName = new System.Text.StringBuilder("Quest");
                        }
                        break;
                    // Only the quest area and directory change; nothing is appended, so the result
                    // is empty and the tab bar is not rebuilt.
                    case "region0":
                        questMenu.SelectCurrentArea(Quest.Type.Root);
                        if (questMenu.IsStoryMode)
                            GameManager.curDirectoryName = new System.Text.StringBuilder("StorySelect");
                        else
                            GameManager.curDirectoryName = new System.Text.StringBuilder("Quest");
                        break;
                    case "ChooseHelper_conquer":
                        result.Append("Empty/ ,PreviousConquer/一つ前,CurrentConquer/最新,NextConquer/一つ後");
                        GameManager.curDirectoryName = new System.Text.StringBuilder("Conquer");
                        break;
                    case "ChooseHelper_unexplored":
                        result.Append("Empty/ ,PreviousExplore/一つ前,CurrentExplore/最新,NextExplore/一つ後");
                        GameManager.curDirectoryName = new System.Text.StringBuilder("Explore");
                        break;
                    case "ChooseDeck_quest":
                        result.Append("Empty/ ,"
                                      + "Empty/ ,"
                                      + "BackFromChooseHelper_quest/戻る,"
                                      + "Empty/ ,"
                                      + "Empty/ "
                                      );
                        GameManager.curDirectoryName = new System.Text.StringBuilder("ChooseHelper_quest");
                        break;
                    case "ChooseDeck_conquer":
                        result.Append("Empty/ ,"
                                      + "Empty/ ,"
                                      + "BackFromChooseHelper_conquer/戻る,"
                                      + "Empty/ ,"
                                      + "Empty/ "
                                      );
                        GameManager.curDirectoryName = new System.Text.StringBuilder("ChooseHelper_conquer");
                        break;
                    case "ChooseDeck_unexplored":
                        result.Append("Empty/ ,"
                                      + "Empty/ ,"
                                      + "BackFromChooseHelper_unexplored/戻る,"
                                      + "Empty/ ,"
                                      + "Empty/ "
                                      );
                        GameManager.curDirectoryName = new System.Text.StringBuilder("ChooseHelper_unexplored");
                        break;
                    case "EditDeckBeforeQuest":
                        result.Append("Empty/ ,"
                                      + "Empty/ ,"
                                      + "StartQuest/出陣する,"
                                      + "Empty/ ,"
                                      + "Empty/ "
                                      );
                        GameManager.curDirectoryName = new System.Text.StringBuilder("ChooseDeck_quest");
                        break;
                    case "EditDeckBeforeConquer":
                        result.Append("Empty/ ,"
                                      + "Empty/ ,"
                                      + "StartConquer/出陣する,"
                                      + "Empty/ ,"
                                      + "Empty/ "
                                      );
                        GameManager.curDirectoryName = new System.Text.StringBuilder("ChooseDeck_conquer");
                        break;
                    case "EditDeckBeforeUnexplored":
                        result.Append("Empty/ ,"
                                      + "Empty/ ,"
                                      + "StartQuest/出陣する,"
                                      + "Empty/ ,"
                                      + "Empty/ "
                                      );
                        GameManager.curDirectoryName = new System.Text.StringBuilder("ChooseDeck_unexplored");
                        break;
                    #endregion //Quest
                    #region War
                    // Removes the battle icon, then shares the Ranking branch so both land on the
                    // War level.
                    case "Matching":
                        questMenu.RemoveBattleIcon();
                        goto case "Ranking";
                    case "Ranking":
                    case "FriendRanking":
                    case "TotalRanking":
                        result.Append("Matching/対戦相手を\n探す,Ranking/ランキング");
                        questMenu.SelectCurrentArea(Quest.Type.Root);
                        GameManager.curDirectoryName = new System.Text.StringBuilder("War");
                        break;
                    #endregion War
                    #region Search
                    // Returning here skips both isForward = false and the final directory update,
                    // so the directory stays "SelectGeneral" and the caller receives a single
                    // empty entry.
                    case "SelectGeneral":
                        if (GameObject.Find("GeneralDetailWindow(Clone)"))
                        {
                            GameObject.Find("SearchMenu").GetComponent<SearchMenu>().DarkInForCloseGeneralDetail();
                            // "Search" -> "SelectGeneral"へと変わる。"SelectGeneral" -> "SelectGeneral"だと持て余してしまうため
                            return new string[] { string.Empty };
                        }

                        result.Append("ChargePassBill/通行手形\n回復,SelectGeneral/捜索開始");
                        GameManager.curDirectoryName = new System.Text.StringBuilder("Search");
                        break;
                    #endregion Search
                    #region Journal
                    case "GeneralSelect":
                    case "Ralmerex":
                        result.Append("ClearDeck/編成クリア,Ralmerex/榛名編成");
                        GameManager.curDirectoryName = new System.Text.StringBuilder("Deck");
                        break;
                    case "AchievementMain":
                    case "Achievement":
                    case "WeeklyAchievement":
                    case "AchievementInfo":
                    case "Defection":
                        result.Append("AchievementMain/功績,Defection/所属国変更");
                        GameManager.curDirectoryName = new System.Text.StringBuilder("Country");
                        break;
                    #endregion Journal
                    #region UnitList
                    #region Ralmerex
                    case "UseItem":
                    case "GeneralDetail":
                    case "ChangeWeapon":
                    case "ChangeArmor":
                    case "CvProfile":
                        // Found by object name on each back press; turns general detail mode off
                        // before falling into the Deck branch that returns the bar to DeckHome.
                        DeckMenu deckMenu = GameObject.Find("DeckMenu").GetComponent<DeckMenu>();
                        deckMenu.DarkOutAndSwitchGeneralDetailMode(false);
                        goto case "Deck";
                    #endregion Ralmerex
                    case "Deck":
                    case "ItemList":
                        result.Append("Deck/部隊編成,ItemList/アイテム\n一覧");
                        GameManager.curDirectoryName = new System.Text.StringBuilder("DeckHome");
                        break;
                    case "SellItem":
                    case "ConvItem":
                        result.Append("SellItem/売却,ConvItem/変換,Empty/ ,Empty/ ,Empty/ ");
                        GameManager.curDirectoryName = new System.Text.StringBuilder("ItemList");
                        break;
                    case "ItemDetail":
                        result.Append("Empty/ ,"
                                      + "Empty/ ,"
                                      + "BackFromItemList/戻る,"
                                      + "Empty/ ,"
                                      + "Empty/ "
                                      );
                        GameManager.curDirectoryName = new System.Text.StringBuilder("ItemList");
                        break;
                        #endregion UnitList
                    #region Ralmerex
                    case "RalmerexSelect":
                        result.Append("Empty/ ,"
                                      + "Empty/ ,"
                                      + "RandomRalmerex/おまかせ,"
                                      + "Empty/ ,"
                                      + "Empty/ "
                                      );
                        // SetRalmerex also reaches this branch through TabBackButton;
                        // RevertRalmerexSet runs only for the other back routes.
                        if (callerName != "SetRalmerex") ResetRalmerexInuse();
                        GameManager.curDirectoryName = new System.Text.StringBuilder("Ralmerex");
                        break;
                    #endregion Ralmerex
                    #region Gacha
                    case "NewGeneralDetail":
                        result.Append("Empty/ ,"
                                      + "TryGacha/ガチャ\nを引く,"
                                      + "TryGacha10/10連ガチャ\nを引く,"
                                      + "TryZeniGacha/銭ガチャ\nを引く"
                                      );
                        GameManager.curDirectoryName = new System.Text.StringBuilder("Gacha");
                        break;
                    #endregion Gacha
                    #region Shop
                    case "ExpandUnitCapacity":
                    case "ExpandItemCapacity":
                    case "Authentication":
                    case "BreakCurse":
                    case "Otoshidama":
                        result.Append("Otoshidama/お年玉," +
                                      "Authentication/鑑定," +
                                      "BreakCurse/呪い解除," +
                                      "Charge/兵糧\n回復," +
                                      "Defection/所属国変更");
                        GameManager.curDirectoryName = new System.Text.StringBuilder("Shop");
                        break;
                    case "Estimate":
                        result.Append("AskForEstimate/鑑定見積もり,"
                                      + "CheckAll/全てチェック,"
                                      + "ClearAll/全てクリア"
                                      );
                        GameManager.curDirectoryName = new System.Text.StringBuilder("Authentication");
                        break;
                    #endregion Shop
                    #region Other
                    case "Friend":
                    case "Friend_2":
                    case "FriendSearch":
                    case "DebugFunc":
                        result.Append("Friend/仲間,PurchaseHistory/購入情報,ChangeName/名前変更,UsePolicy/利用規約,Commercial/特定商取引法,SerialCode/シリアル\nコード,Help/ヘルプ,Inquiry/お問い合わせ");
                        GameManager.curDirectoryName = new System.Text.StringBuilder("Other");
                        break;
                    #endregion Other
                    #region default
                    // Unknown directories append nothing and leave the directory alone; isForward
                    // is still set to false and no nodes are rebuilt.
                    default:
                        break;
                    #endregion default
                }
                // Set after the inner switch, so the early return in the SelectGeneral case keeps
                // isForward true.
                isForward = false;
                break;
            #endregion NotIncludeCase
            #region default
            // Unknown caller names leave the result empty, which ExecuteNodeAction logs as a
            // request for no node.
            default:
                break;
            #endregion
        }

        // Forward callers become the new directory only when they produced entries; back names and
        // the excluded achievement and Ralmerex names keep whatever the switch set or left.
        if (callerName != "AchievementInfo"
            && callerName != "WeeklyAchievement"
            && callerName != "TabBackButton"
            && callerName != "SetRalmerex"
            && !callerName.Contains("BackFrom")
            && result.ToString() != string.Empty)
            GameManager.curDirectoryName = new System.Text.StringBuilder(callerName);

        // For example "A/a,B/b" yields two entries, while an empty result yields one empty string,
        // which ExecuteNodeAction checks for.
        return result.ToString().Split(',');
    }

    /// <summary>
    /// Uses the same test as the right arrow, so the spring only starts while that arrow would be
    /// shown.
    /// </summary>
    public void MoveToRightEnd()
    {
        bool isOutOfDisplay = transform.childCount > numOfNode && myUIScrollView.transform.localPosition.x
                               > (defaultScrollPos.x - (nodeWidth * (nodeNumInDisplay - numOfNode)) + 5f);
        if (!isOutOfDisplay) return;

        // Target x grows more negative by nodeWidth for each child beyond five: with 9 children
        // and nodeWidth 60 it is -120 - 240 = -360.
        float moveTo = -120f - (nodeWidth * (transform.childCount - numOfNode));
        // Starts a spring toward the target with strength 8; only x is set, y and z go to 0.
        SpringPanel.Begin(myUIScrollView.gameObject, new Vector3(moveTo, 0, 0), 8);
    }
    /// <summary>
    /// Mirrors MoveToRightEnd using the left arrow's test, springing back to x = -120, the value
    /// CreateNodes checks before resetting.
    /// </summary>
    public void MoveToLeftEnd()
    {
        bool isOutOfDisplay = transform.childCount > numOfNode && myUIScrollView.transform.localPosition.x
                               < (defaultScrollPos.x - (nodeWidth) + 25f);
        if (!isOutOfDisplay) return;
        
        SpringPanel.Begin(myUIScrollView.gameObject, new Vector3(-120f, 0, 0), 8);
    }

    /// <summary>
    /// Looks up the GameManager on the object named "Main Camera" each call; used when backing out
    /// of RalmerexSelect by any route other than SetRalmerex.
    /// </summary>
    private void ResetRalmerexInuse()
    {
        GameObject.Find("Main Camera").GetComponent<GameManager>().RevertRalmerexSet();
    }
}

/*
 * Drives one icon cell in a grid of generals, items, treasure boxes or special search buttons. An
 * Init overload records the cell's index and mode, chooses the card image, and finds the window
 * that the mode reports to. Each frame, Update turns a long press into Hold after TIMEFORHOLD
 * seconds, refreshes labels and check marks from shared selection lists on GameManager.m_player,
 * DeckMenu and the found windows, and sets the button and the unable overlay from
 * CheckIsAvailable. Press and Hold pass the same availability test and then run ExecuteIconAction,
 * which branches on the mode. Awake must run before any Init, because Init writes to the child
 * widgets that Awake looks up.
 */
using UnityEngine;
using System.Collections.Generic;
using Pritevo.Audio;
using Pritevo.Utility;
using Debug = Pritevo.Utility.NotEditor.Debug;

public class TableItem : MonoBehaviour
{

    /// <summary>
    /// Seconds between countdown refreshes in General_searchHome mode.
    /// </summary>
    private const float UPDATE_INTERVAL_TIMER = 0.5f;

    /// <summary>
    /// Seconds between curse icon refreshes through SwitchStatusIcon.
    /// </summary>
    private const float UPDATE_INTERVAL_STATUS = 2f;

    /// <summary>
    /// Seconds a press must last before Update fires Hold.
    /// </summary>
    private const float TIMEFORHOLD = 0.5f;

    private UISprite selectFrame;
    private UILabel statusLabel;
    private UISprite statusIcon;
    private UILabel teamLabel;
    private UISprite favorite;
    private UISprite unable;
    private UILabel number;
    private UILabel timerLabel;
    private UISprite m_optionSprite;
    private UISprite m_check;
    private UILabel adjustVal;
    private UISprite newLabel;
    private UISprite select;
    private UIButton button;
    private General _general;
    public int index
    {
        get { return _index; }
    }
    public General general
    {
        get { return _general; }
    }
    public Item m_item { get; set; }
    /// <summary>
    /// Stays -1 until an Init overload runs, and is also -1 when IndexOf does not find the item or
    /// general in the list it searches.
    /// </summary>
    private int _index = -1;

    /// <summary>
    /// Set once Reveal has swapped the closed box for its contents, so later calls return at once.
    /// </summary>
    public bool m_revealed = false;
    /// <summary>
    /// Zero means no press is being timed; OnPress starts it at a small positive value so that the
    /// &gt; 0 test in Update begins counting.
    /// </summary>
    private float holdTimer = 0f;

    /// <summary>
    /// Starts at UPDATE_INTERVAL_TIMER, so the first Update in search-home mode refreshes at once.
    /// </summary>
    private float timer_searchTime = 0.5f;
    /// <summary>
    /// Starts at UPDATE_INTERVAL_STATUS, so the first Update in a status mode already calls
    /// SwitchStatusIcon.
    /// </summary>
    private float timer_status = 2f;

    [SerializeField]
    private ConfirmWindow window;

    [SerializeField]
    private CardImage cardImage;

    /// <summary>
    /// Display mode chosen at Init. It decides which labels show, which window the cell talks to,
    /// what a press does and when the cell is available. The last three members take the values 12,
    /// 13 and 14.
    /// </summary>
    public enum Type
    {
        General_selectSearch = 0,
        General_view = 1,
        General_selectDeck = 2,
        BreakCurse = 3,
        General_searchHome = 4,
        Weapon = 5,
        Armor = 6,
        Supply = 7,
        Item_view = 8,
        Ralmerex_view = 9,
        Treasure_result = 10,
        Treasure_estimate = 11,
        StartSearch,
        ExpandSearchSlot,
        Undefined,
    }

    /// <summary>
    /// Stays Undefined until Init. In that state Update touches no mode branch, CheckIsAvailable
    /// returns true, and ExecuteIconAction only plays the accept sound.
    /// </summary>
    private Type m_type = Type.Undefined;

    /// <summary>
    /// Init sets these three only for Treasure_result, BreakCurse and Treasure_estimate
    /// respectively, by finding a spawned clone by name; they stay null in other modes.
    /// </summary>
    ResultManager result;
    BreakCurseWindow breakCurse;
    AuthenticationWindow authentication;

    /// <summary>
    /// Finds each child widget by its fixed name and hides all of them except Number. A missing
    /// child makes FindChild return null, and the GetComponent call on it then throws.
    /// </summary>
    void Awake()
    {
        button = GetComponent<UIButton>();
        selectFrame = transform.FindChild("SelectFrame").GetComponent<UISprite>();
        selectFrame.enabled = false;
        statusLabel = transform.FindChild("StatusLabel").GetComponent<UILabel>();
        statusLabel.enabled = false;
        statusIcon = transform.FindChild("StatusIcon").GetComponent<UISprite>();
        statusIcon.enabled = false;
        teamLabel = transform.FindChild("TeamLabel").GetComponent<UILabel>();
        teamLabel.enabled = false;
        favorite = transform.FindChild("Favorite").GetComponent<UISprite>();
        favorite.enabled = false;
        unable = transform.FindChild("Unable").GetComponent<UISprite>();
        unable.enabled = false;
        number = transform.FindChild("Number").GetComponent<UILabel>();
        timerLabel = transform.FindChild("TimerLabel").GetComponent<UILabel>();
        timerLabel.enabled = false;
        m_optionSprite = transform.FindChild("OptionSprite").GetComponent<UISprite>();
        m_optionSprite.enabled = false;
        m_check = transform.FindChild("Check").GetComponent<UISprite>();
        m_check.enabled = false;
        adjustVal = transform.FindChild("AdjustVal").GetComponent<UILabel>();
        adjustVal.enabled = false;
        newLabel = transform.FindChild("NewLabel").GetComponent<UISprite>();
        newLabel.enabled = false;
        select = transform.FindChild("Select").GetComponent<UISprite>();
        select.enabled = false;

    }

    //武将に対する初期化処理
    public void Init(General general, Type type)
    {

        this._general = general;

        // Takes the index from the player's general_box, so a general that is not in that list
        // gets index -1.
        Init(GameManager.m_player.general_box.IndexOf(_general), _general.unit_data.unit_id, type);
    }

    //装備に対する初期化処理
    public void Init(Item item, Type type)
    {
        m_item = item;
        //+値
        adjustVal.enabled = ((item.itemType == Item.ItemType.Weapon
        || item.itemType == Item.ItemType.Armor) && !item.unknown);
        adjustVal.text = "+" + item.item_data.hosei;

        // The list the index refers to depends on the mode: treasure results index treasure_box,
        // estimates index AuthenticationWindow.treasures, and every other mode indexes item_box.
        // This same index is later handed to ResultManager, BreakCurseWindow and DeckMenu.
        if (type == Type.Treasure_result)
        {
            Init(GameManager.m_player.treasure_box.IndexOf(item), item.item_data.item_id, type);
        }
        else if (type == Type.Treasure_estimate)
        {
            Init(AuthenticationWindow.treasures.IndexOf(item), item.item_data.item_id, type);
        }
        else
        {
            Init(GameManager.m_player.item_box.IndexOf(item), item.item_data.item_id, type);
        }

    }

    //汎用初期化処理
    public void Init(int index, int item_id, Type type)
    {
        // The mode must be stored before SetIcon runs, because SetIcon branches on m_type.
        this._index = index;
        m_type = type;

        if (m_type == Type.General_searchHome)
        {
            timerLabel.enabled = true;
        }
        else if (m_type == Type.StartSearch)
        {
            statusLabel.enabled = false;
        }
        else if (m_type == Type.ExpandSearchSlot)
        {
        }
        else if (m_type == Type.General_view || m_type == Type.General_selectDeck || m_type == Type.General_selectSearch)
        {
            // Only the general list modes get a sort-dependent status label, and it is set once
            // here rather than refreshed every frame.
            SetStatusLabel();
        }
        SetIcon(item_id);

        // Item cells are rescaled: treasure results to 1.7 and equipment or supply cells to 0.85
        // of unit size.
        if ((m_type == Type.Weapon) || (m_type == Type.Armor) || (m_type == Type.Supply) || m_type == Type.Treasure_result)
        {
            if (m_type == Type.Treasure_result)
            {
                // Looks up the spawned ResultManager by its clone name; UpdateLabel and
                // ExecuteIconAction both read it later.
                result = GameObject.Find("ResultManager(Clone)").GetComponent<ResultManager>();
                transform.localScale = Vector3.one * 1.7f;
            }
            else
            {
                transform.localScale = Vector3.one * 0.85f;
            }
        }

        else if (m_type == Type.BreakCurse)
        {
            breakCurse = GameObject.Find("BreakCurseWindow(Clone)").GetComponent<BreakCurseWindow>();
        }

        else if (m_type == Type.Treasure_estimate)
        {
            authentication = GameObject.Find("AuthenticationWindow(Clone)").GetComponent<AuthenticationWindow>();
        }
    }

    /// <summary>
    /// Press begin starts the hold timer and release stops it, so a release before TIMEFORHOLD
    /// never reaches Hold.
    /// </summary>
    void OnPress(bool begin)
    {
        if (begin)
        {
            holdTimer = 0.01f;
        }
        else
        {
            holdTimer = 0f;
        }
    }

    /// <summary>
    /// Starting a drag cancels a pending hold, so scrolling the grid does not fire Hold.
    /// </summary>
    void OnDragStart()
    {
        holdTimer = 0f;
    }

    // Update is called once per frame
    void Update()
    {

        // Example at 60 fps: about 0.0167 is added per frame starting from 0.01, so the timer
        // passes 0.5 after roughly 30 frames. It then resets to 0 and calls Hold once; another
        // Hold needs a new press.
        if (holdTimer > 0f)
        {
            if (holdTimer > TIMEFORHOLD)
            {
                holdTimer = 0f;
                Hold();
            }
            else
            {
                holdTimer += Time.deltaTime;
            }
        }

        // Search-home cells refresh their countdown every UPDATE_INTERVAL_TIMER seconds, while the
        // modes listed below refresh every frame.
        if (m_type == Type.General_searchHome)
        {
            timer_searchTime += Time.deltaTime;
            if (timer_searchTime > UPDATE_INTERVAL_TIMER)
            {
                timer_searchTime = 0f;
                UpdateLabel();
            }

            // While the button is disabled, it is re-enabled once the general's remaining time
            // reaches zero, or when the general has no entry in searchInfoList (searchTime stays
            // -1). If several entries match, the last one wins.
            if (!button.enabled)
            {
                if (_general != null)
                {
                    int searchTime = -1;
                    foreach (PlayerOutgame.SearchInfo info in GameManager.m_player.searchInfoList)
                    {
                        if (info.general_id == this._general.unit_data.id)
                        {
                            searchTime = (int)info.timeToSearchEnd;
                        }
                    }
                    if (searchTime <= 0)
                    {
                        //捜索終了
                        button.enabled = true;
                    }

                }
            }
        }
        else if (m_type == Type.Supply || m_type == Type.Ralmerex_view || m_type == Type.Item_view || m_type == Type.Treasure_result
        || m_type == Type.BreakCurse || m_type == Type.Treasure_estimate || m_type == Type.General_selectDeck)
        {
            // These modes read selection state from shared lists, so their check marks follow
            // those lists every frame.
            UpdateLabel();
        }

        // SwitchStatusIcon has an effect only while the deck sort index is 11.
        if (m_type == Type.General_view || m_type == Type.Weapon || m_type == Type.Armor || m_type == Type.BreakCurse)
        {
            timer_status += Time.deltaTime;
            if (timer_status > UPDATE_INTERVAL_STATUS)
            {
                timer_status = 0f;
                SwitchStatusIcon();
            }
        }

        // Availability is recomputed last each frame and overrides the button state set in the
        // search-home branch above. The unable overlay is always its inverse.
        button.enabled = CheckIsAvailable();
        unable.enabled = !button.enabled;
    }

    /// <summary>
    /// Needs m_item set by the item Init overload; it re-runs SetIcon with that item's id.
    /// </summary>
    public void SetIcon()
    {
        int item_id = m_item.item_data.item_id;
        SetIcon(item_id);
    }

    public void SetIcon(int item_id)
    {
        // The default name survives only in the Treasure_result branch, which hides the card image
        // anyway.
        cardImage.cardName = "020_56haruna_card_misettei";
        string idText = string.Format("{0:D3}", (item_id % 20 + 1) % 1000);

        // The ids -1 and -2 pick fixed icons instead of a card.
        if (item_id == -1)
        {
            cardImage.cardName = "020_45sousaku_icon_ok";
        }
        else if (item_id == -2)
        {
            cardImage.cardName = "020_45sousaku_icon_add";
        }
        else if (general == null)
        {

            if (m_type == Type.Treasure_result)
            {
                // Maps a treasure box grade to the letter used in its sprite name. A grade outside
                // 801 to 804 makes the indexer throw KeyNotFoundException.
                Dictionary<int, char> grade2char = new Dictionary<int, char>(){
                {801, 'r'},{802,'s'},{803,'g'},{804,'n'},
                };
                // A closed box shows only the box sprite; Reveal later reactivates the card image
                // to show the contents.
                cardImage.gameObject.SetActive(false);
                m_optionSprite.enabled = true;
                m_optionSprite.spriteName = "box_" + grade2char[m_item.treasureBoxGrade];
            }
            else
            {
                if (m_item.itemType == Item.ItemType.Ralmerex
                || m_item.unknown)
                {
                    // Deactivating and reactivating the card object runs its OnDisable and
                    // OnEnable callbacks before the new name is set.
                    cardImage.gameObject.SetActive(false);
                    cardImage.gameObject.SetActive(true);
                    cardImage.cardName = m_item.imageName;
                }
                else
                {
                    cardImage.cardName = m_item.imageName;
                }
            }
        }
        else
        {
            //武将カードを適用
            cardImage.cardName = general.cardName;
        }
    }

    /// <summary>
    /// 情報欄の更新
    /// </summary>
    private void UpdateLabel()
    {
        // Exactly one branch runs, chosen first by mode and then by whether a general or a
        // Ralmerex item is shown. The general branch serves General_searchHome, the only general
        // mode that reaches it.
        if (m_type == Type.General_selectDeck)
        {
            //選択中であるかのチェック
            General applied = GameManager.m_player.GetGeneralInDeck(
                    GameManager.m_player.curDeckIndex,
                    GameManager.currentDeckSlotSelection
                );
            // Highlights this general when it is the one in the current deck's selected slot.
            select.enabled = this._general == applied;
        }
        else if (m_type == Type.BreakCurse)
        {
            if (breakCurse == null) return;
            // The check follows whether the BreakCurseWindow selection holds this cell's index.
            m_check.enabled = breakCurse.selection.Contains(index);
        }
        else if (m_type == Type.Treasure_estimate)
        {
            if (authentication == null) return;

            // In the execution menu, the check is hidden and New appears on items found in
            // treasures_complete by item_data.id. Otherwise the check follows itemSelection.
            if (authentication.inExecutionMenu)
            {
                //設定済みアイテムすべてに"New"
                m_check.enabled = false;
                newLabel.enabled = false;
                foreach (Item item in AuthenticationWindow.treasures_complete)
                {
                    if (item.item_data.id == m_item.item_data.id)
                    {
                        newLabel.enabled = true;
                        break;
                    }
                }
            }
            else
            {
                m_check.enabled = authentication.itemSelection.Contains(m_item.item_data.id);
            }
        }
        else if (m_type == Type.Item_view || m_type == Type.Supply)
        {
            // Supply cells always show the check from tempSelections; Item_view cells show it only
            // while selling or converting.
            if (DeckMenu.inSellingItem || DeckMenu.inConvertingItem || m_type == Type.Supply)
            {
                m_check.enabled = DeckMenu.tempSelections.Contains(m_item);
            }
            else
            {
                m_check.enabled = false;
            }
        }
        else if (this._general != null)
        {
            // Counts down this general's search. If several entries match, the last one wins; no
            // entry leaves timer at -1, which shows the end text in red.
            string timeText = "0:00";
            int timer = -1;
            foreach (PlayerOutgame.SearchInfo info in GameManager.m_player.searchInfoList)
            {
                if (info.general_id == this._general.unit_data.id)
                {
                    timer = (int)info.timeToSearchEnd;
                }
            }

            if (timer <= 0)
            {
                timerLabel.enabled = false;
                statusLabel.enabled = true;
                timeText = "捜索終了";
                statusLabel.color = new Color32((byte)255, (byte)0, (byte)0, (byte)255);
                if (statusLabel.text != timeText)
                {
                    statusLabel.text = timeText;
                }
            }
            else
            {
                // Splits the seconds into hours, minutes and seconds. Example: 3725 gives 1, 2 and
                // 5, shown as 01:02:05 under a leading line.
                int _timer = timer;
                int hh = _timer / 3600;
                _timer = _timer % 3600;
                int mm = _timer / 60;
                _timer = _timer % 60;
                int ss = _timer;
                timeText = "あと\n" + string.Format("{0:D2}", hh) + ":" + string.Format("{0:D2}", mm) + ":" + string.Format("{0:D2}", ss);
                if (timerLabel.text != timeText)
                {
                    timerLabel.text = timeText;
                }
            }
        }
        else if (m_type == Type.Treasure_result)
        {

            // The check follows the ResultManager selection. Once the item's box is opened, Reveal
            // swaps in its contents, and m_revealed makes that happen only once.
            if (result == null) return;

            m_check.enabled = this.result.selection.Contains(this.index);
            if(m_item.treasureBoxOpened) Reveal();
        }
        else if (this.m_item.itemType == Item.ItemType.Ralmerex)
        {
            // Shows a 1-based slot number for Ralmerex items placed in a slot; a negative
            // tempSlotIndex hides it. Example: max_ralmerexSet 3 and tempSlotIndex 4 give 4 % 3 +
            // 1 = 2.
            bool nonSlot = (m_item.tempSlotIndex < 0);
            number.gameObject.SetActive(!nonSlot);
            if (number.gameObject.activeInHierarchy)
            {
                int _slotNum = m_item.tempSlotIndex % GameManager.m_player.max_ralmerexSet + 1;
                string s = _slotNum.ToString();
                if (number.text != s)
                {
                    number.text = s;
                }
            }
        }
    }

    /// <summary>
    /// Runs for a tap; it does nothing when the mode's availability test fails.
    /// </summary>
    public void Press()
    {
        if (!CheckIsAvailable()) return;

        ExecuteIconAction(false);
    }

    /// <summary>
    /// Update calls this after a long press. It uses the same guard as Press but passes withHold,
    /// which changes the action in some modes.
    /// </summary>
    public void Hold()
    {
        if (!CheckIsAvailable()) return;

        ExecuteIconAction(true);
    }

    /// <summary>
    /// Modes that break out of the switch end with the accept sound. Ralmerex_view,
    /// Treasure_result, BreakCurse, Treasure_estimate and a rejected Supply pick return early and
    /// skip it.
    /// </summary>
    void ExecuteIconAction(bool withHold)
    {
        Debug.LogFormat("ExecuteIconAction: {0} ({1})", m_type, withHold);
        switch (m_type)
        {

            case Type.General_selectSearch:
                GameObject.Find("SearchMenu").GetComponent<SearchMenu>().DarkInForShowGeneralDetail(this.index);
                break;

            case Type.General_searchHome:
                StartCoroutine(GameObject.Find("Main Camera").GetComponent<GameManager>().ReceiveSearchResult(this.general));
                break;

            case Type.ExpandSearchSlot:
                AskForExtend();
                break;

            case Type.StartSearch:
                GameObject.Find("SelectGeneral").GetComponent<TabNode>().CheckPassBillAndAction();
                break;

            case Type.General_selectDeck:
                // Sums the costs of all non-empty slots, minus the general in the selected slot,
                // since placing this general replaces that one. Example: slots costing 5, 8 and 4
                // with the 8 selected give 9; adding a general costing 7 makes 16, which is
                // refused if deckCost_max is 15.
                int totalCost = 0;
                Deck applied = GameManager.m_player.decks[GameManager.m_player.curDeckIndex];
                for (int i = 0; i < applied.generals.Count; i++)
                {
                    General tempGeneral = applied.generals[i];
                    if (!tempGeneral.isEmpty)
                    {
                        totalCost += tempGeneral.cost;
                    }
                }
                General currentGeneral = applied.generals[GameManager.currentDeckSlotSelection];
                if (!currentGeneral.isEmpty)
                {
                    totalCost -= currentGeneral.cost;
                }
                if ((totalCost + this._general.cost) > GameManager.m_player.deckCost_max)
                {
                    ConfirmWindow dialog = Instantiate(window).GetComponent<ConfirmWindow>();
                    dialog.Init("部隊コストが足りないので、この武将を配置することができません。", "コストが足りません。", true, 0, string.Empty);
                }
                else
                {
                    GameObject.Find("Main Camera").GetComponent<GameManager>().SetGeneralToDeck(this.index, true);
                }
                break;

            case Type.General_view:
                // A hold on a General_view cell does nothing here but still plays the accept
                // sound.
                if (!withHold)
                {
                    GameObject.Find("DeckMenu").GetComponent<DeckMenu>().DarkInForShowGeneralDetail(this.index);
                    GameObject.Find("TabView").GetComponent<TabView>().ExecuteNodeAction("GeneralDetail", false, true);
                }
                break;

            case Type.Item_view:
                // In sell or convert mode, a tap toggles the item in DeckMenu.tempSelections and a
                // hold opens its detail. Outside those modes, both open the detail.
                if (DeckMenu.inSellingItem || DeckMenu.inConvertingItem)
                { //売却モードあるいは変換モードのスイッチが押されているか
                    if (!withHold)
                    {
                        if (!DeckMenu.tempSelections.Contains(m_item))
                        {
                            DeckMenu.tempSelections.Add(m_item);
                            Debug.Log(m_item.name + "を選択中リストに追加 -> 選択数" + DeckMenu.tempSelections.Count);
                        }
                        else
                        {
                            DeckMenu.tempSelections.Remove(m_item);
                            Debug.Log(m_item.name + "を選択中リストから削除 -> 選択数" + DeckMenu.tempSelections.Count);
                        }
                    }
                    else
                    {
                        ShowItemDetail();
                    }
                }
                else
                {
                    ShowItemDetail();

                }
                break;

            case Type.Supply:
                // A tap toggles the item in tempSelections. Adding requires an empty list or the
                // same sub_category as the first entry, matching the test in CheckIsAvailable.
                if (!withHold)
                {
                    if (!DeckMenu.tempSelections.Contains(m_item))
                    {
                        if (DeckMenu.tempSelections.Count == 0 || DeckMenu.tempSelections[0].sub_category == m_item.sub_category)
                        {
                            //使用可能　or　選択対象が同じアイテムタイプ→選択
                            DeckMenu.tempSelections.Add(m_item);
                            Debug.Log(m_item.name + "を選択中リストに追加 -> 選択数" + DeckMenu.tempSelections.Count);
                        }
                        else
                        {
                            //タイプが違う
                            Debug.Log(m_item.name + "とアイテムタイプが違う" + DeckMenu.tempSelections.Count);
                            SingletonMonoBehaviour<AudioManager>.Instance.playSE(FileName.se["beep"]);
                            return;
                        }

                    }
                    else
                    {
                        DeckMenu.tempSelections.Remove(m_item);
                        Debug.Log(m_item.name + "を選択中リストから削除 -> 選択数" + DeckMenu.tempSelections.Count);
                    }
                }
                break;
            case Type.Weapon:
            case Type.Armor:
                // Reached only when CheckIsAvailable has passed, that is, the item has no user and
                // suits the general selected in DeckMenu.
                GameObject.Find("GeneralDetailWindow(Clone)").GetComponent<GeneralDetailWindow>().DisplayItemDetail(GameManager.m_player.item_box.IndexOf(m_item));
                break;
            case Type.Ralmerex_view:
                // A tempSlotIndex of -1 means the item is unplaced. It is added only while
                // tempRalmerexSet is below max_ralmerexSet, though the sound plays either way; any
                // other value removes it.
                if (m_item.tempSlotIndex == -1)
                {
                    //未設定であれば設定する
                    SingletonMonoBehaviour<AudioManager>.Instance.playSE(FileName.se["setRalmerex"]);
                    if (DeckMenu.tempRalmerexSet.Count < GameManager.m_player.max_ralmerexSet)
                    {
                        DeckMenu.tempRalmerexSet.Add(m_item);
                    }
                }
                else
                {
                    //解除する
                    SingletonMonoBehaviour<AudioManager>.Instance.playSE(FileName.se["setRalmerex"]);
                    DeckMenu.tempRalmerexSet.Remove(m_item);
                }

                return;
            case Type.Treasure_result:
                if (result == null) return;
                // Only boxes that Reveal has switched to an open sprite can be selected.
                if (m_optionSprite.spriteName.Contains("open") == false) return;
                result.GetIndexAndSelect(this.index);
                return;

            case Type.BreakCurse:
                breakCurse.GetIndexAndSelect(this.index);
                return;

            case Type.Treasure_estimate:
                // In the execution menu, a press opens the item's detail; otherwise the item's id
                // goes into the window's selection.
                if (authentication.inExecutionMenu)
                {
                    authentication.DisplayItemDetail(m_item);
                }
                else
                {
                    authentication.AddToSelection(m_item.item_data.id);
                }
                return;

            default:
                break;

        }
        SingletonMonoBehaviour<AudioManager>.Instance.playSE(FileName.se["accept"]);
    }

    /// <summary>
    /// Decides whether the cell accepts input. Update also calls it every frame to enable the
    /// button and toggle the unable overlay.
    /// </summary>
    bool CheckIsAvailable()
    {
        switch (m_type)
        {
            case Type.General_selectSearch:
                // A general that already has a SearchInfo entry cannot be picked for another
                // search.
                PlayerOutgame.SearchInfo info = GameManager.m_player.GetSearchInfo(this._general);
                return info == null;
            case Type.General_searchHome:
                PlayerOutgame.SearchInfo summary = GameManager.m_player.GetSearchInfo(this._general);
                // Becomes usable when the general has no entry or its remaining time has reached
                // zero.
                return (summary == null) || ((int)summary.timeToSearchEnd <= 0);
            case Type.General_selectDeck:
                // A general counts as free for the current deck when its butai_no character at
                // curDeckIndex is '0', or when the string is null or empty.
                if (this._general.unit_data.butai_no == null || this._general.unit_data.butai_no == string.Empty)
                {
                    return true;
                }
                return this._general.unit_data.butai_no[GameManager.m_player.curDeckIndex] == '0';
            case Type.Weapon:
            case Type.Armor:
                // Equipment already used by a general is unavailable. Otherwise it must suit the
                // general selected in DeckMenu; a selection outside general_box logs a warning and
                // returns false.
                if (DeckMenu.FindUser(this.m_item) != null)
                {
                    return false;
                }
                int generalIndex = DeckMenu.GetCurrentGeneralSelection();
                if ((generalIndex >= 0) && (generalIndex < GameManager.m_player.general_box.Count))
                {
                    General curGeneral = GameManager.m_player.general_box[generalIndex];
                    return curGeneral.isUseful(this.m_item);
                }
                else
                {
                    Debug.LogWarningFormat("武将が見つかりません: {0}/{1}", generalIndex, GameManager.m_player.general_box.Count);
                }
                return false;
            case Type.Item_view:
                // Selling needs a positive price, a non-convertible item and one the player is not
                // busy with. Converting needs a positive tokusei_p, a convertible item and the
                // same busy test. Outside both modes every item is available.
                if (DeckMenu.inSellingItem)
                {
                    if (m_item.price <= 0)
                    {
                        return false;
                    }
                    if (m_item.IsConvertible)
                    {
                        return false;
                    }
                    if (GameManager.m_player.IsBusy(m_item))
                    {
                        return false;
                    }
                }
                if (DeckMenu.inConvertingItem)
                {
                    if (m_item.tokusei_p <= 0)
                    {
                        return false;
                    }
                    if (!m_item.IsConvertible)
                    {
                        return false;
                    }
                    if (GameManager.m_player.IsBusy(m_item))
                    {
                        return false;
                    }
                }
                return true;
            case Type.Supply:
                bool isTypeMismatched = false;
                // A supply item must match the sub_category of the first selected item; is_onedari
                // and convertible items are never available.
                if (DeckMenu.tempSelections.Count > 0 && DeckMenu.tempSelections[0].sub_category != m_item.sub_category)
                {
                    isTypeMismatched = true;
                }
                return (!m_item.is_onedari && !m_item.IsConvertible && !isTypeMismatched);
            case Type.Treasure_estimate:
                if (authentication == null) return false;
                // In the execution menu, only selected items or items in treasures_complete can be
                // pressed; outside it, all can.
                if (authentication.inExecutionMenu)
                {
                    if (authentication.itemSelection.Contains(m_item.item_data.id))
                    {
                        return true;
                    }
                    else
                    {
                        foreach (Item item in AuthenticationWindow.treasures_complete)
                        {
                            if (item.item_data.id == m_item.item_data.id)
                            {
                                return true;
                            }
                        }
                        return false;
                    }
                }
                else
                {
                    return true;
                }
            default:
                return true;
        }
    }

    /// <summary>
    /// Opens the DeckMenu detail for this cell's index, which the item Init overload took from
    /// item_box.
    /// </summary>
    private void ShowItemDetail()
    {
        GameObject.Find("DeckMenu").GetComponent<DeckMenu>().ShowItemDetail(this.index);

    }

    private void AskForExtend()
    {

        // This cost goes both into the message and into the dialog, which is given the
        // ExtendSearchSlot type.
        int cost = 5;
        ConfirmWindow obj = Instantiate(window);
        string header = "捜索枠の拡大が可能です";
        string text = string.Format("「榛名のかけら」を{0}個消費して\n同時に捜索できる武将の数を増やせます。\n\n捜索枠の拡大を行いますか？", cost);

        obj.Init(cost, 0, text, ConfirmWindow.Type.ExtendSearchSlot, header, 0, true);

    }

    //選択状態を適用
    public void SetSelection(bool key)
    {
        this.selectFrame.enabled = key;
    }

    //武将の場合のステータス設定
    void SetStatusLabel()
    {
        // The label content follows DeckMenu.curDeckSortIndex, so each cell shows the value the
        // list is sorted by. Indices 0 and 2 hide the label, while 4 and 11 show the icon instead.
        if (_general == null)
        {
            Debug.Log("No general data has been applied.");
            return;
        }

        statusLabel.enabled = true;
        statusIcon.enabled = false;

        switch (DeckMenu.curDeckSortIndex)
        {
            case 0:         //NONE
                statusLabel.enabled = false;
                break;

            case 1:         //WR
                statusLabel.text = _general.totalVal.ToString();
                break;

            case 2:         //SPーKILL
                statusLabel.enabled = false;
                break;

            case 3:         //レア度
                statusLabel.text = "★ " + _general.rarity;
                break;

            case 4:         //得意武器
                statusLabel.enabled = false;
                statusIcon.enabled = true;
                statusIcon.spriteName = "weapon0_" + general.weaponTypeMiniIcon;
                // Places the weapon icon 21 units below centre at 0.7 scale.
                statusIcon.transform.localPosition = Vector3.up * -21f;
                statusIcon.transform.localScale = new Vector3(0.7f, 0.7f, 1);
                break;

            case 5:         //レベル
                statusLabel.text = _general.is_max_lv ? "MAX" : "Lv" + _general.lv;
                statusLabel.color = _general.is_max_lv ? Color.yellow : Color.white;
                break;

            case 6:         //コスト
                statusLabel.text = _general.cost.ToString();
                break;

            case 7:         //体力
                statusLabel.text = _general.hp.ToString();
                statusLabel.color = Color.green;
                break;

            case 8:         //攻撃間隔
                statusLabel.text = _general.atk_interval.ToString("0.0") + "sec";
                break;

            case 9:         //治療速度
                statusLabel.text = _general.cure.ToString();
                statusLabel.color = Color.green;
                break;

            case 10:         //移動速度
                statusLabel.text = _general.move_speed;
                break;

            case 11:        //呪い
                statusLabel.enabled = false;
                statusIcon.enabled = general.is_curse;
                statusIcon.transform.localScale = new Vector3(0.4f, 0.4f, 1);
                break;

            case 12:        //親密度
                statusLabel.text = _general.unit_data.friendly.ToString();
                statusLabel.color = Color.magenta;
                break;

            case 13:         //補正値
                statusLabel.text = "+" + _general.adjustedVal;
                statusLabel.color = Color.yellow;
                break;

            case 14:        //攻撃力
                statusLabel.text = _general.atk.ToString();
                statusLabel.color = Color.green;
                break;

            case 15:        //防御力
                statusLabel.text = _general.def.ToString();
                statusLabel.color = Color.green;
                break;

            case 16:        //射程
                statusLabel.text = _general.range;
                statusLabel.color = Color.green;
                break;

            default:
                break;
        }

        return;
    }

    //武将ステータスウィンドウ着用時のステータス切り替え
    void SwitchStatusIcon()
    {
        // Only sort index 11 uses the icon for the curse flag, so this refresh applies only then.
        if (general != null)
        {
            if (DeckMenu.curDeckSortIndex == 11)
            {
                statusIcon.enabled = general.is_curse;
            }
        }
    }

    /// <summary>
    /// Swaps the box sprite for its open version and shows a small card named from the item's
    /// weapon type and its grade plus one (grade 2 gives suffix 3). The card is drawn at half size
    /// just above centre.
    /// </summary>
    void Reveal()
    {
        if (m_revealed != false) return;
        m_revealed = true;

        Dictionary<int, char> grade2char = new Dictionary<int, char>(){
                {801, 'r'},{802,'s'},{803,'g'},{804,'n'},
        };
        Debug.LogFormat("Reveal: {0}, {1}", m_item.grade, m_item.weaponType_miniIcon);
        m_optionSprite.spriteName = "box_" + grade2char[m_item.treasureBoxGrade] + "_open";
        cardImage.gameObject.SetActive(true);
        cardImage.cardName = "senriIcon_" + m_item.weaponType_miniIcon + "_" + (m_item.grade + 1);
        cardImage.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
        cardImage.transform.localPosition = new Vector2(-3, 10);
    }

}

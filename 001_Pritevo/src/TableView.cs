/*
 * Shows the player's items, treasures or generals as a scrolling grid of rows, reusing a small
 * pool of cells as the view scrolls. Init sets the row width and spacing for the table type and
 * then calls CreateNodes. CreateNodes picks the data source, filters and sorts item lists into the
 * shared static filteredItemBox, builds one TableNode per row, and creates the pool of TableItems
 * once. Each frame Update turns the scroll offset into a row number and, when it changes,
 * UpdateItem binds pooled cells to the visible rows through SetTableItemContent. Reload destroys
 * the pool and rebuilds everything while keeping the scroll position, and is rate-limited by
 * reloadWait.
 */
using DG.Tweening;
using Pritevo.MasterDataManager;
using Pritevo.Utility.NotEditor;
using System;
using System.Collections.Generic;
using UnityEngine;
using Debug = Pritevo.Utility.NotEditor.Debug;

/// <summary>
/// Grid list built on ScrollView; one TableNode per row, with a fixed pool of TableItem cells moved
/// between the rows in view.
/// </summary>
public class TableView : ScrollView
{
    /// <summary>
    /// Index into itemOrder, ralmerexOrder or treasuresSort, depending on the table type;
    /// out-of-range values leave the list unsorted.
    /// </summary>
    private int m_sortType;

    [SerializeField]
    private TableItem tableItemPrefab;

    [SerializeField]
    private GameObject tableViewIndicatorPrefab;

    private GameObject tableViewIndicator;

    [SerializeField]
    private UIScrollBar scrollBar;

    /// <summary>
    /// Table types in this map take the filtered-item path in CreateNodes, GetItemCount,
    /// GetItemInterval and SetTableItemContent, so adding a key changes all four.
    /// </summary>
    private Dictionary<TableItem.Type, Item.ItemType> tableTypeToItemType =
        new Dictionary<TableItem.Type, Item.ItemType>()
        {
            {TableItem.Type.Weapon, Item.ItemType.Weapon},
            {TableItem.Type.Armor, Item.ItemType.Armor},
            {TableItem.Type.Supply, Item.ItemType.Supply},
            {TableItem.Type.Ralmerex_view, Item.ItemType.Ralmerex}
        };

    private TableItem.Type m_tableItemType = TableItem.Type.Undefined;

    /// <summary>
    /// Cells per row; Init lowers it to 4 for Weapon, Armor and Supply and to 5 for
    /// Treasure_result, and all row and index maths use it.
    /// </summary>
    private int m_maxItemInLine = 7;

    /// <summary>
    /// Vertical distance between row nodes, used both to place nodes and to turn the scroll offset
    /// into a row number.
    /// </summary>
    private float nodeInterval = 60.0f;

    private Vector2 scrollBarOffset = new Vector2(190.0f, 0.0f);

    private List<TableItem> m_tableItems = new List<TableItem>();

    private List<TableNode> m_tableNodes = new List<TableNode>();

    /// <summary>
    /// Number of rows filled at once, and with m_maxItemInLine the upper limit on the size of the
    /// cell pool.
    /// </summary>
    private int maxLineAtOnce = 4;

    /// <summary>
    /// Row index last derived from the scroll offset; Update calls UpdateItem only when it changes.
    /// </summary>
    private int curScrollUnitPosition;

    /// <summary>
    /// Comparers selected by m_sortType for filtered item tables other than Ralmerex_view.
    /// </summary>
    private Comparison<Item>[] itemOrder = new Comparison<Item>[]
    {
        Item.CompareCategory,
        Item.CompareFresh,
         Item.CompareKouka,
         Item.CompareKouka2,
         Item.CompareKouka3,
         Item.CompareKouka4,
         Item.CompareKouka5,
         Item.CompareKouka6,
         Item.CompareKouka7,
         Item.CompareKouka8,
    };

    /// <summary>
    /// Same as itemOrder but starts with a character comparison; used only for Ralmerex_view.
    /// </summary>
    private Comparison<Item>[] ralmerexOrder = new Comparison<Item>[]
    {
        Item.CompareCharacter,
        Item.CompareFresh,
         Item.CompareKouka,
         Item.CompareKouka2,
         Item.CompareKouka3,
         Item.CompareKouka4,
         Item.CompareKouka5,
         Item.CompareKouka6,
         Item.CompareKouka7,
         Item.CompareKouka8,
    };

    /// <summary>
    /// Comparers for Treasure_estimate, applied in place to AuthenticationWindow.treasures.
    /// </summary>
    private Comparison<Item>[] treasuresSort = new Comparison<Item>[]
    {
        Item.CompareFresh,
        Item.CompareGrade,
        Item.CompareWeapon,
        Item.CompareArmor,
        Item.CompareOther,
        Item.ComparePrice,
    };

    /// <summary>
    /// Static, so every TableView shares and overwrites this one list each time it filters.
    /// </summary>
    public static List<Item> filteredItemBox = new List<Item>();

    public TableView() { }

    protected override void Start()
    {
        base.Start();
        // Cleared after the base Start so the base class does not treat this view as already set
        // up.
        m_awake = false;
    }

    public void Init(TableItem.Type itemType, bool withScrollBar = false, int sortType = 0)
    {
        // Type and sort type must be set before CreateNodes, which reads both.
        m_tableItemType = itemType;
        m_sortType = sortType;

        // Layout values are changed before CreateNodes runs, because numOfNode, the pool size and
        // node positions are computed from them.
        if (m_tableItemType == TableItem.Type.Weapon || m_tableItemType == TableItem.Type.Armor || m_tableItemType == TableItem.Type.Supply)
        {
            m_maxItemInLine = 4;
            nodeInterval = 56.0f;
            scrollBarOffset.x = 105.0f;
        }
        else
        {
            if (m_tableItemType == TableItem.Type.Treasure_result)
            {
                m_maxItemInLine = 5;
            }
        }
        if (withScrollBar)
        {
            // The scroll bar is a new instance from the serialized prefab, placed next to the view
            // under the same parent and at the same panel depth, offset by scrollBarOffset.
            var scrollBarInstance = Instantiate<UIScrollBar>((scrollBar));
            scrollBarInstance.transform.SetParent(transform.parent);

            var panelDepth = (gameObject.GetComponent<UIPanel>().depth);
            scrollBarInstance.GetComponent<UIPanel>().depth = panelDepth;

            scrollBarInstance.transform.localPosition = scrollBarOffset;
            scrollBarInstance.transform.localScale = new Vector3(1.5f, 1.5f, 1.0f);

            // Hooking the instance up as the vertical bar lets the NGUI scroll view drive it.
            myUIScrollView.verticalScrollBar = scrollBarInstance;
        }
        CreateNodes();
    }

    protected override void Update()
    {
 
        // A global box change takes priority over reloadFlag; the flag stays set until reloadWait
        // has reached zero, so a change made during the wait is still applied later.
        if (GameManager.boxIsUpdated)
        {
            if (reloadWait <= 0.0f)
            {
                Reload();
                GameManager.boxIsUpdated = false;
            }
        }
        else if (reloadFlag)
        {
            Reload();
            reloadFlag = false;
        }

    
        // Converts the content offset into a row index one row behind; for example y = 130 with
        // nodeInterval 56 gives floor(2.32) - 1 = 1.
        var position = Mathf.FloorToInt((myUIScrollView.transform.localPosition.y / nodeInterval)) - 1;
        if (curScrollUnitPosition != position)
        {
            curScrollUnitPosition = position;
            // Cells are rebound only when the row changes, not every frame.
            UpdateItem();
        }
    }


    public override void Reload(bool forceful = false)
    {
        Pritevo.Utility.NotEditor.Debug.Log(gameObject.name + " : Reload()");

        // Reloads within reloadWait of the last one are dropped unless forceful is set.
        if (reloadWait > 0.0f && !forceful)
        {
            return;
        }
        // Clip offset and content position are saved because CreateNodes calls ResetPosition,
        // which would jump the list back to the top.
        var clipOffset = GetComponent<UIPanel>().clipOffset;
        var localPos = myUIScrollView.transform.localPosition;

        // Destroying and clearing the pool makes CreateNodes build a new one, since it creates
        // cells only when m_tableItems is empty.
        m_tableItems.ForEach((item) =>
        {
            NGUITools.Destroy(item.gameObject);
        });
        m_tableItems.Clear();

        CreateNodes();

        GetComponent<UIPanel>().clipOffset = clipOffset;
        myUIScrollView.transform.localPosition = localPos;
        // Starts the wait that blocks non-forceful reloads and delays the boxIsUpdated reload in
        // Update.
        reloadWait = 1.0f;
    }

    protected override bool CheckDisplayFlag()
    {
        return true;
    }

    protected override string SetMessage()
    {
        return " 武将がいません。";
    }

    private void CreateTableViewIndicator(Vector3 offset = default(Vector3))
    {
        // The indicator is created only once per view; later calls do nothing, so the first offset
        // passed is the one that stays.
        if (tableViewIndicator == null)
        {
            tableViewIndicator = Instantiate(tableViewIndicatorPrefab);
            var bg = GameObject.Find("QuestMenu");
            if (bg != null)
            {
                var quest = bg.GetComponent<QuestMenu>();
                if (quest != null)
                {
                    // In story mode the indicator panel is drawn one depth above this view's
                    // panel.
                    if (quest.IsStoryMode)
                    {
                        var indicatorPanel = tableViewIndicator.GetComponent<UIPanel>();
                        indicatorPanel.depth = GetComponent<UIPanel>().depth + 1;
                    }
                }
            }

            GameManager.AdjustForUI(tableViewIndicator.transform, transform.parent, offset);
        }
    }

    protected override void CreateNodes()
    {
        Debug.LogWarning("CreateNodes: " + m_tableItemType);
        
        // Old row nodes are destroyed on every rebuild; pooled cells are kept unless Reload
        // cleared them.
        if (m_tableNodes.Count > 0)
        {
            for (var i = m_tableNodes.Count - 1; i >= 0; i--)
            {
                Destroy(m_tableNodes[i].gameObject);
            }
            m_tableNodes.Clear();
        }

        var itemCount = 0;

        // Item tables get their list filtered for the selected general and then sorted before
        // counting.
        if (tableTypeToItemType.ContainsKey(m_tableItemType))
        {
            var filter = tableTypeToItemType[m_tableItemType];
            FilterItemBox(filter, true);
            SortItemBox(m_sortType);

            Pritevo.Utility.NotEditor.Debug.LogFormat("アイテム一覧: {0}, {1}, {2}", m_tableItemType, filteredItemBox.Count, filter);

            itemCount = filteredItemBox.Count;
            if(m_tableItemType == TableItem.Type.Ralmerex_view)
            {
                CreateTableViewIndicator();
            }else
            {
                CreateTableViewIndicator(new Vector3(-70.0f, 0.0f, 0.0f));
            }
        }
        else if (m_tableItemType == TableItem.Type.Item_view)
        {
            // Rows for Item_view are counted from the whole item_box, while the pool size comes
            // from GetItemCount, which reads DeckMenu.sortedItemBox.
            itemCount = GameManager.m_player.item_box.Count;
            CreateTableViewIndicator();
        }
        else if (m_tableItemType == TableItem.Type.Ralmerex_view)
        {
            itemCount = 30;
        }
        else if (m_tableItemType == TableItem.Type.Treasure_result)
        {
            itemCount = GameManager.m_player.treasure_box.Count;
        }
        else if ( m_tableItemType == TableItem.Type.Treasure_estimate)
        {
            // Treasures are sorted in place before counting so UpdateItem reads them in sorted
            // order.
            SortTreasures();
            itemCount = AuthenticationWindow.treasures.Count;
            CreateTableViewIndicator();
        }
        else if (m_tableItemType == TableItem.Type.BreakCurse)
        {
            itemCount = BreakCurseWindow.cursedGenerals.Count;
        }
        else
        {
            itemCount = GameManager.m_player.general_box.Count;
            CreateTableViewIndicator();
        }

        // With no data the old nodes are already gone and no new ones are made, so the list shows
        // empty.
        if (itemCount <= 0)
        {
            return;
        }

        // Ceiling division gives the row count; for example 10 items with 4 per row give (10 + 3)
        // / 4 = 3 rows.
        numOfNode = (itemCount + m_maxItemInLine - 1) / m_maxItemInLine;

        if(m_tableItems.Count < 1)
        {
            var num = 0;
            var itemCount2 = this.GetItemCount();
            if (itemCount2 > 0)
            {
                // Pool size is the item count rounded up to full rows, capped at maxLineAtOnce
                // rows; for example 10 items at 4 per row give 12, while 30 items give 32, capped
                // to 16.
                num = this.m_maxItemInLine * ((itemCount2 + this.m_maxItemInLine - 1) / this.m_maxItemInLine);
                var num2 = this.m_maxItemInLine * this.maxLineAtOnce;
                if (num > num2)
                {
                    num = num2;
                }
            }
            Pritevo.Utility.NotEditor.Debug.Log("初回生成：" + num.ToString() + "個のTableItemを作成");
            for (var i = 0; i < num; i++)
            {
                var component = Instantiate<TableItem>(tableItemPrefab).GetComponent<TableItem>();
                component.name = "TableItem" + i;
                component.transform.SetParent(base.transform);
                component.transform.localScale = Vector3.one;
                // Each cell gets a UIDragScrollView so a drag that starts on a cell scrolls the
                // list.
                var uidragScrollView = component.gameObject.AddComponent<UIDragScrollView>();
                uidragScrollView.scrollView = myUIScrollView;
                m_tableItems.Add(component);
            }
        }

        for (var j = 0; j < numOfNode; j++)
        {
            var component2 = Instantiate<Transform>(m_node).GetComponent<TableNode>();
            component2.name = "TableNode" + j;
            component2.transform.SetParent(base.transform);
            component2.transform.localScale = Vector3.one;
            // Rows stack downwards from the origin, nodeInterval apart.
            component2.transform.localPosition = Vector3.up * (-this.nodeInterval * (float)j);
            this.m_tableNodes.Add(component2);
        }

        // Cells are bound before ResetPosition so the scroll view measures its filled content.
        UpdateItem();
        myUIScrollView.ResetPosition();

    }

    private void UpdateItem()
    {
        // Negative row indices clamp to 0, so the window starts at the first row while scrolled
        // above the top.
        var min = Mathf.Clamp(curScrollUnitPosition, 0, curScrollUnitPosition);
        var max = Mathf.Clamp(min + maxLineAtOnce, 0, m_tableNodes.Count);

        var startPosition = 0;
        // Near the end the window is moved back so that maxLineAtOnce rows are still filled; for
        // example 10 nodes with row 8 give min 8, max 10, so startPosition is 6 and rows 6 to 9
        // are shown.
        if (max - min < maxLineAtOnce)
        {
            if(max < maxLineAtOnce)
            {
                startPosition = 0;
            }else
            {
                startPosition = max - maxLineAtOnce;
            }
        }else
        {
            startPosition = min;
        }


        var list = new List<TableItem>();

        // Pool slots are used in order from 0 on each call, so each filled row takes the next
        // m_maxItemInLine cells, whatever its index.
        var num = 0;
        for (var i = startPosition; i < max; i++)
        {
            var node = m_tableNodes[i];
            // Data indices for row i run from m_maxItemInLine * i to the end of that row; with 4
            // per row, row 2 covers items 8 to 11.
            var num2 = m_maxItemInLine * i;
            var num3 = m_maxItemInLine * i + (m_maxItemInLine - 1);
            list.Clear();
            for (var j = num2; j <= num3; j++)
            {
                var tableItem = m_tableItems[num];
                // Cells whose index is past the end of the data are hidden, which is how a short
                // last row is shown.
                tableItem.gameObject.SetActive(SetTableItemContent(tableItem, j));

                list.Add(m_tableItems[num]);
                num++;
            }
            var interval = GetItemInterval();
            node.Init(list, interval, m_maxItemInLine);
        }
    }

    /// <summary>
    /// Count used to size the pool; it falls back to DeckMenu.sortedDeckBox for the general tables.
    /// </summary>
    private int GetItemCount()
    {
        if (tableTypeToItemType.ContainsKey(m_tableItemType))
        {
            return filteredItemBox.Count;
        }
        if (m_tableItemType == TableItem.Type.Item_view)
        {
            return DeckMenu.sortedItemBox.Count;
        }
        if (m_tableItemType == TableItem.Type.Treasure_result)
        {
            return GameManager.m_player.treasure_box.Count;
        }
        if (m_tableItemType == TableItem.Type.Treasure_estimate)
        {
            return AuthenticationWindow.treasures.Count;
        }
        if (m_tableItemType == TableItem.Type.BreakCurse)
        {
            return BreakCurseWindow.cursedGenerals.Count;
        }
        return DeckMenu.sortedDeckBox.Count;
    }


    private float GetItemInterval()
    {
        // Ralmerex_view is tested first because it is also in tableTypeToItemType and would
        // otherwise get 42.
        if(m_tableItemType == TableItem.Type.Ralmerex_view)
        {
            return 50;
        }
        if (tableTypeToItemType.ContainsKey(m_tableItemType))
        {
            return 42;
        }
        if (m_tableItemType == TableItem.Type.Treasure_result)
        {
            return 70;
        }
        return 50;
    }

    /// <summary>
    /// Binds one cell to data index idx and returns false when the index has no data, so the caller
    /// can hide the cell.
    /// </summary>
    private bool SetTableItemContent(TableItem target, int idx)
    {
        Item item = null;
        General general = null;
        var isItem = false;

        if (tableTypeToItemType.ContainsKey(m_tableItemType))
        {
            isItem = true;
            if(idx >= filteredItemBox.Count)
            {
                return false;
            }
            item = filteredItemBox[idx];
        }
        else if(m_tableItemType == TableItem.Type.Item_view)
        {
            isItem = true;
            if(idx >= DeckMenu.sortedItemBox.Count)
            {
                return false;
            }

            item = DeckMenu.sortedItemBox[idx];
        }else if(m_tableItemType == TableItem.Type.Treasure_result)
        {
            isItem = true;
            if(idx >= GameManager.m_player.treasure_box.Count)
            {
                return false;
            }

            item = GameManager.m_player.treasure_box[idx];
            // Treasure result cells are reset to unrevealed each time they are bound.
            target.m_revealed = false;
        }else if(m_tableItemType == TableItem.Type.Treasure_estimate)
        {
            isItem = true;
            if(idx >= AuthenticationWindow.treasures.Count)
            {
                return false;
            }

            item = AuthenticationWindow.treasures[idx];
        }

        if (isItem)
        {
            target.gameObject.SetActive(true);
            target.Init(item, m_tableItemType);
            return true;
        }

        // Every type not handled above shows generals, from BreakCurseWindow for BreakCurse and
        // from DeckMenu.sortedDeckBox otherwise.
        if (m_tableItemType == TableItem.Type.BreakCurse)
        {
            if (idx >= BreakCurseWindow.cursedGenerals.Count)
            {
                return false;
            }
            general = BreakCurseWindow.cursedGenerals[idx];
        }
        else
        {
            if (idx >= DeckMenu.sortedDeckBox.Count)
            {
                return false;
            }
            general = DeckMenu.sortedDeckBox[idx];
        }


        target.gameObject.SetActive(true);
        target.Init(general, m_tableItemType);
        return true;
    }


    /// <summary>
    /// Rebuilds the shared filteredItemBox from item_box, keeping items of the given type that are
    /// not unknown.
    /// </summary>
    private static void FilterItemBox(Item.ItemType filter, bool bgeneral = false)
    {
        Debug.LogWarningFormat("FilterItemBox: {0}", filter);
        filteredItemBox.Clear();
        for (var i = 0; i < GameManager.m_player.item_box.Count; i++)
        {
            var item = GameManager.m_player.item_box[i];

            if (item.itemType == filter && !item.unknown)
            {
                if (bgeneral)
                {
                    // With bgeneral, armor is kept when its sub_category equals the selected
                    // general's unit_id, and weapons when their weapon type matches the general's.
                    if(filter == Item.ItemType.Armor)
                    {
                        var subCategory = GameManager.m_player.general_box[DeckMenu.GetCurrentGeneralSelection()].unit_data.unit_id;
                        if (item.sub_category == subCategory)
                        {
                            filteredItemBox.Add(GameManager.m_player.item_box[i]);
                        }
                    }
                    else if(filter == Item.ItemType.Weapon)
                    {
                        var weaponType = GameManager.m_player.general_box[DeckMenu.GetCurrentGeneralSelection()].unit_data.data.weapon_type;
                        if (item.weaponType == weaponType)
                        {
                            filteredItemBox.Add(GameManager.m_player.item_box[i]);
                        }
                    }
                    else if (CheckIsAvailable(GameManager.m_player.item_box[i]))
                    {
                        filteredItemBox.Add(GameManager.m_player.item_box[i]);
                    }
                }
                else
                {
                    filteredItemBox.Add(GameManager.m_player.item_box[i]);
                }
            }
        }
    }

    /// <summary>
    /// 絞り込んだアイテムを指定の順序でソートする.
    /// </summary>
    /// <param name="sortType">Sort type.</param>
    private void SortItemBox(int sortType)
    {
        Debug.LogWarningFormat("SortItemBox: {0} ({1})", sortType, m_tableItemType);

        if (m_tableItemType == TableItem.Type.Ralmerex_view)
        {
            // An invalid sort type only logs, and the list stays in the order it was filtered in.
            if (sortType < 0 || sortType >= ralmerexOrder.Length)
            {
                Debug.LogWarning("ソートタイプが不正です。: " + sortType);
                return;
            }
            filteredItemBox.Sort(ralmerexOrder[sortType]);
        }
        else
        {
            if (sortType < 0 || sortType >= itemOrder.Length)
            {
                Debug.LogWarning("ソートタイプが不正です。: " + sortType);
                return;
            }
            filteredItemBox.Sort(itemOrder[sortType]);
        }

        Item.DumpItems(filteredItemBox, 8);
    }

    private void SortTreasures()
    {
        Debug.Log("鑑定品ソート: " + m_sortType);
        // Same range check as SortItemBox, against treasuresSort and the stored m_sortType.
        if(m_sortType < 0 || m_sortType >= treasuresSort.Length)
        {
            Debug.LogWarning("ソートタイプが不正です。: " + m_sortType);
            return;
        }
        AuthenticationWindow.treasures.Sort(treasuresSort[m_sortType]);
        Item.DumpItems(AuthenticationWindow.treasures, 8);
    }

    /// <summary>
    /// Copies every item in item_box into filteredItemBox without any type or unknown check.
    /// </summary>
    private static void FilterItemBox()
    {
        filteredItemBox.Clear();

        for (var i = 0; i < GameManager.m_player.item_box.Count; i++)
        {
            filteredItemBox.Add(GameManager.m_player.item_box[i]);
        }
    }

    /// <summary>
    /// Returns a new list of the items of one type from any list, leaving filteredItemBox alone;
    /// unlike the private overload it keeps unknown items.
    /// </summary>
    public static List<Item> FilterItemBox(List<Item> items, Item.ItemType filter)
    {
        List<Item> filteredItems = new List<Item>();
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i].itemType == filter)
            {
                filteredItems.Add(items[i]);
            }
        }
        return filteredItems;
    }

    /// <summary>
    /// Collects the TableItem component of every grandchild of this view, that is the children of
    /// each child transform.
    /// </summary>
    public List<TableItem> GetTableItem()
    {
        Debug.LogWarningFormat("GetTableItem: {0}, {1}", gameObject, transform.childCount);
        List<TableItem> tableItems = new List<TableItem>();
        for(int i = 0; i < transform.childCount; i++)
        {
            Transform tableViewItem = transform.GetChild(i);
            for (int j = 0; j < tableViewItem.transform.childCount; j++)
            {
                Transform tableItemTransform = tableViewItem.transform.GetChild(j);
                TableItem tableItemComponent = tableItemTransform.GetComponent<TableItem>();
                tableItems.Add(tableItemComponent);
            }
        }
        return tableItems;
    }

    /// <summary>
    /// Decides whether an item may be offered; weapon and armor are refused when someone already
    /// wears them or when no valid general is selected.
    /// </summary>
    private static bool CheckIsAvailable(Item _item)
    {
        switch (_item.itemType)
        {
            case Item.ItemType.Weapon:
            case Item.ItemType.Armor:
                // 装備している人がいたらfalse.
                if (DeckMenu.FindUser(_item) != null)
                {
                    return false;
                }

                // 武将がいたらチェック.

                var index = DeckMenu.GetCurrentGeneralSelection();
                if (index < 0 || index >= GameManager.m_player.general_box.Count)
                {
                    Debug.LogWarningFormat("武将が見つかりません: {0}/{1}", index, GameManager.m_player.general_box.Count);
                    return false;
                }

                var general = GameManager.m_player.general_box[index];
                // With a valid selection the general's own isUseful check decides.
                return general.isUseful(_item);

            case Item.ItemType.Supply:
                // おねだり、変換可能、種類が合わないならfalse.

                var result = false;
                // A sub_category outside 1 to 5 refuses the supply item; for example 3, not
                // onedari and not convertible, gives true.
                if (_item.sub_category < 1 || _item.sub_category > 5)
                {
                    result = true;
                }
                return (!_item.is_onedari && !_item.IsConvertible && !result);

            case Item.ItemType.Ralmerex:
            // Ralmerex and any other type are always available.
            default:
                return true;
        }
    }

}

/*
 * Shows the player's generals in a horizontally scrolling list and rebuilds it whenever the
 * general box changes. Each general gets an empty node, placed nodeInterval apart, and at most
 * maxItemsAtOnce TableItems are made once and moved between the nodes in view. Update turns the
 * scroll offset into a node index. When that index changes, UpdateItem fills the pooled items from
 * DeckMenu.sortedDeckBox and parents them to the visible nodes. Reload destroys all items and
 * nodes, makes them again from the current box count, and puts back the saved scroll position.
 */
using UnityEngine;
using System.Collections.Generic;
using Pritevo.Audio;
using Pritevo.Utility;
using Debug = Pritevo.Utility.NotEditor.Debug;

public class GeneralLargeView : ScrollView
{
    private float nodeInterval = 140f;
    private TableItem.Type m_tableItemType = TableItem.Type.Undefined;
    /// <summary>
    /// Where the external scroll bar is placed, relative to this view's parent, when Init is called
    /// with withScrollBar.
    /// </summary>
    private Vector2 scrollBarOffset = new Vector2(0f, -200f);

    private List<TableItem> m_tableItems = new List<TableItem>();
    private List<Transform> m_nodes = new List<Transform>();

    [SerializeField]
    private TableItem tableItemPrefab;
    [SerializeField]
    private GameObject tableViewIndicatorPrefab;
    private GameObject tableViewIndicator;

    [SerializeField]
    private UIScrollBar scrollBar;
    /// <summary>
    /// Index of the node at the left of the pooled window, as computed in Update; it can be
    /// negative near the start of the list.
    /// </summary>
    private int curScrollUnitPosition = 0;

    private int maxItemsAtOnce = 6;

    [SerializeField]
    private GameObject arrowsPrefab;
    private GameObject arrows;


    protected override void Start()
    {
        base.Start();

        m_awake = false;

        TableItem.Type type = TableItem.Type.General_view;
        // Reached from the GeneralSelect directory, the items use the deck-selection type;
        // otherwise they use the plain view type.
        if (GameManager.curDirectoryName.ToString() == "GeneralSelect")
        {
            type = TableItem.Type.General_selectDeck;
        }

        Init(type);
    }

    /// <summary>
    /// Generalview情報を読み込み
    /// </summary>
    public void Init(TableItem.Type type, bool withScrollBar = false)
    {
        m_tableItemType = type;

        if (withScrollBar)
        {
            //接続先セット
            UIScrollBar sb = Instantiate(scrollBar);
            sb.transform.SetParent(transform.parent);
            // The copied bar takes this panel's depth so it draws on the same layer as the list.
            sb.GetComponent<UIPanel>().depth = GetComponent<UIPanel>().depth;
            sb.transform.localPosition = scrollBarOffset;
            sb.transform.localScale = new Vector3(1.5f, 1.5f, 1f);
            myUIScrollView.verticalScrollBar = sb;
        }

        numOfNode = GameManager.m_player.general_box.Count;

        // The indicator is created only once, while arrows are instantiated again on every Init
        // call.
        if (tableViewIndicator == null)
        {
            tableViewIndicator = Instantiate(tableViewIndicatorPrefab);
            GameManager.AdjustForUI(tableViewIndicator.transform, transform.parent.transform);
        }

        arrows = Instantiate(arrowsPrefab);
        GameManager.AdjustForUI(arrows.transform, transform.parent, Vector3.up * 15f);
        // One step above the list's depth keeps the arrows drawn on top of the items.
        arrows.GetComponent<UIPanel>().depth = GetComponent<UIPanel>().depth + 1;
        arrows.transform.GetChild(0).transform.localPosition = Vector3.left * 220f;
        arrows.transform.GetChild(1).transform.localPosition = Vector3.right * 220f;

        CreateNodes();
    }

    protected override void Update()
    {
        if (GameManager.boxIsUpdated)
        {
            // The box-updated flag is cleared only after a reload really runs, so a change that
            // arrives while reloadWait is positive stays pending until a later frame.
            if (reloadWait <= 0)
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

        // Shifting the view left makes localPosition.x negative, so negating it gives the scrolled
        // distance. For example, x = -700 gives floor(700 / 140) - 2 = 3, and the minus two starts
        // the window two nodes before the current one.
        int newScrollUnitPosition = (Mathf.FloorToInt(-myUIScrollView.transform.localPosition.x / nodeInterval)) - 2;

        if (curScrollUnitPosition != newScrollUnitPosition)
        {
            curScrollUnitPosition = newScrollUnitPosition;

            UpdateItem();
        }
    }

    /// <summary>
    /// リセット
    /// </summary>
    public override void Reload(bool forceful = false)
    {
        Debug.Log(gameObject.name + " : Reload()");

        // Reloads that are not forced are skipped while reloadWait is above zero, and each
        // completed reload sets it to 1.
        if (reloadWait > 0 && !forceful) return;

        // The clip offset and position are saved here because CreateNodes calls ResetPosition;
        // restoring them afterwards keeps the list where the user left it.
        Vector2 scrollViewOffset = GetComponent<UIPanel>().clipOffset;
        var prevPos = myUIScrollView.transform.localPosition;

        for (int i = m_tableItems.Count - 1; i >= 0; i--)
        {
            TableItem tableItem = m_tableItems[i];
            Destroy(tableItem.gameObject);
        }

        m_tableItems.Clear();

        for (int i = m_nodes.Count - 1; i >= 0; i--)
        {
            Destroy(m_nodes[i].gameObject);
        }
        m_nodes.Clear();

        // The node count is read again from the player's box so the rebuilt list matches its
        // current size.
        numOfNode = GameManager.m_player.general_box.Count;
        CreateNodes();

        GetComponent<UIPanel>().clipOffset = scrollViewOffset;
        myUIScrollView.transform.localPosition = prevPos;

        reloadWait = 1f;
    }

    protected override bool CheckDisplayFlag()
    {
        return true;
    }

    protected override string SetMessage()
    {
        // Supplies the text that the base view shows for this list.
        return " 武将がいません。";
    }

    /// <summary>
    /// ノードを作成
    /// </summary>
    protected override void CreateNodes()
    {
        //初回のみインデックスがそんざいしないので、、
        if (m_tableItems.Count < 1)
        {
            int count = GameManager.m_player.general_box.Count;

            // With the value also as the lower bound, this works out to min(count,
            // maxItemsAtOnce): 10 generals give 6 items, 3 generals give 3.
            count = Mathf.Clamp(count, count, maxItemsAtOnce);
            Debug.Log("初回生成：" + count + "個のTableItemを作成");

            for (int i = 0; i < count; i++)
            {
                TableItem tableItem = Instantiate<TableItem>(tableItemPrefab).GetComponent<TableItem>();
                //TableItemをTableViewの子にする
                tableItem.transform.SetParent(transform);
                tableItem.transform.localScale = Vector3.one * 2.75f;

                // Items and nodes both get a drag forwarder, so dragging on any part of the list
                // scrolls the view.
                UIDragScrollView dragScrol = tableItem.gameObject.AddComponent<UIDragScrollView>();
                dragScrol.scrollView = this.myUIScrollView;

                m_tableItems.Add(tableItem);
            }
        }


        for (int i = 0; i < numOfNode; i++)
        {
            Transform node = Instantiate(m_node).GetComponent<Transform>();

            //Nodeの親をTableViewにする
            node.transform.SetParent(transform);

            node.transform.localScale = Vector3.one;
            // Node i sits at x = nodeInterval * i; node 3 is at 420.
            node.transform.localPosition = Vector3.right * (nodeInterval * i);
            UIDragScrollView dragScrol = node.gameObject.AddComponent<UIDragScrollView>();
            dragScrol.scrollView = this.myUIScrollView;

            m_nodes.Add(node);
        }

        UpdateItem();

        myUIScrollView.ResetPosition();
    }

    private void UpdateItem()
    {
        Debug.Log("UpdateItem() TableView表示更新");

        // Because the upper bound is the value itself, this only raises negative positions to 0;
        // -2 becomes 0, so the first six nodes are filled.
        int currentIndex = Mathf.Clamp(curScrollUnitPosition, 0, curScrollUnitPosition);
        int startIndex = currentIndex;
        int endIndex = currentIndex + maxItemsAtOnce - 1;
        int tableViewItemsIndex = 0;

        for (int i = 0; i < m_nodes.Count; i++)
        {
            if (i >= startIndex && i <= endIndex)
            {
                Transform node = m_nodes[i];
                General general = DeckMenu.sortedDeckBox[i];

                // Pooled items are handed out in order, one for each node inside [startIndex,
                // endIndex].
                TableItem tableItem = m_tableItems[tableViewItemsIndex++];
                tableItem.Init(general, m_tableItemType);
                // Parenting the item to the node and zeroing its local position centers it on that
                // node.
                tableItem.transform.SetParent(node.transform);
                tableItem.transform.localPosition = Vector3.zero;
            }
        }
    }

    public static List<Item> filteredItemBox = new List<Item>();

    /// <summary>
    /// Only the arrows are destroyed here; the scroll bar and indicator were parented outside this
    /// view.
    /// </summary>
    public void OnDestroy()
    {
        if (arrows != null)
        {
            Destroy(arrows.gameObject);
        }
    }

}

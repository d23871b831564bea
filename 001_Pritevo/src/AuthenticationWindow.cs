/*
 * Runs the treasure appraisal screen. Unknown items in the player's item box become the treasures
 * list, and the player toggles item ids in and out of itemSelection. Each frame, the selection's
 * total price is shown and the tab buttons are enabled to match. Confirming checks the total
 * against the player's money, switches the tab view to the Estimate node and gathers the matching
 * table rows. Each run of ExecuteEstiamte appraises one selected item through the server and puts
 * the result into treasures, the item box and the item's table row. When no items are left, the
 * execute button turns into EndEstimate, which removes the finished items and returns to the
 * Authentication node.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;
using Pritevo.Utility;
using Pritevo.Audio;

public class AuthenticationWindow : MonoBehaviour
{
    /* ----------------------------------------
     * 定数
     * ----------------------------------------
     */
    const int ID_BREAKSCURSE = 2003;
    /// <summary>
    /// Six sort labels for the sort view. The chosen index reaches the table through SetSortType
    /// and CreateTableView.
    /// </summary>
    static string[] kanteiSortLables = { "入手順", "グレード", "武器", "防具", "その他", "鑑定料" };

    /* ----------------------------------------
    * フィールド
    * ----------------------------------------
    */
    // テーブルビュー
    [SerializeField]
    GameObject viewContainerPrefab;
    ViewContainer viewContainer = null;
    [SerializeField]
    GameObject tableViewPrefab;
    TableView tableView = null;

    UILabel zeniLabel;

    // 鑑定開始
    TabNode   estimateButton;
    TabNode   checkAllButton;
    TabNode   clearAllButton;
    TabNode	 executeEstiamteButton;

    // 鑑定料確認（PP消費確認と兼用）
    [SerializeField]
    GameObject windowPrefab;
    /// <summary>
    /// Shared by the not-enough-money notice and the cost confirmation. AskForEstimate opens
    /// nothing while this still refers to a live window.
    /// </summary>
    ConfirmWindow window;

    // アイテム詳細
    [SerializeField]
    GameObject itemDetailWindowPrefab = null;
    ItemDetailWindow itemDetailWindow = null;

    // New ラベル
    [SerializeField]
    GameObject newLabel;

    // エフェクト
    [SerializeField]
    GameObject effect;

    [SerializeField]
    GameObject sortViewPrefab;
    SortView sortView = null;
    int m_kanteiSortType;


    int totalCost;

    /// <summary>
    /// True while GameManager's current directory is Estimate. It is recomputed every frame and
    /// decides which buttons Update looks after.
    /// </summary>
    public bool inExecutionMenu;
    List<GameObject> labels = new List<GameObject>();
    /// <summary>
    /// Item ids chosen for appraisal, kept in the order they were added. ExecuteEstiamte takes the
    /// entry at curEstimateIdx and removes it when appraisal succeeds.
    /// </summary>
    public List<int> itemSelection = new List<int>();

    public List<TableItem> selectedTableItem = new List<TableItem>();
    /// <summary>
    /// Stays 0 during a run, because removing the appraised id moves the next id into this slot.
    /// </summary>
    int curEstimateIdx = 0;
    
    /* ----------------------------------------
    * メソッド
    * ----------------------------------------
    */
    public static List<Item> treasures = new List<Item>();
    /// <summary>
    /// Both lists are static, so every instance shares them and they outlive this window.
    /// treasures_complete collects appraised items until EndEstimate removes them from treasures.
    /// </summary>
    public static List<Item> treasures_complete = new List<Item>();
    void Start()
    {
		// お宝リストを作る
        treasures.Clear();

        // Only items flagged unknown are listed. The list is cleared first so reopening the window
        // does not add duplicate entries.
        foreach (Item item in GameManager.m_player.item_box)
        {
            if (item.unknown)
            {
                treasures.Add(item);
            }
        }

        // Money表示
        zeniLabel = transform.GetChild(0).GetChild(0).GetComponent<UILabel>();
    }

    public void SetSortType(int sortType)
    {
        m_kanteiSortType = sortType;
    }

    public void CreateTableView()
    {
        // Creates a new container on each call and overwrites viewContainer, so MoveAndDestroy
        // only acts on the latest container.
        viewContainer = ((GameObject)Instantiate(viewContainerPrefab)).GetComponent<ViewContainer>();
        viewContainer.transform.SetParent(transform);
        viewContainer.transform.localPosition = new Vector3(0, -15f);
        viewContainer.transform.localScale = Vector3.one;
        viewContainer.MoveAndFit(0.0f);

        tableView = ((GameObject)Instantiate(tableViewPrefab)).GetComponent<TableView>();
        tableView.transform.SetParent(viewContainer.transform);
        tableView.transform.localPosition = new Vector3(0, 15f);
        tableView.transform.localScale = Vector3.one;
        // Clips the table to a 450 by 130 panel.
        tableView.GetComponent<UIPanel>().SetRect(0, 0, 450, 130);

        // The sort type is read only here, so SetSortType must be called before this.
        tableView.Init(TableItem.Type.Treasure_estimate, true, m_kanteiSortType);
    }

    public void CreateSortView()
    {        
        viewContainer = ((GameObject)Instantiate(viewContainerPrefab)).GetComponent<ViewContainer>();
        viewContainer.transform.SetParent(transform);
        viewContainer.transform.localPosition = new Vector3(0, -15f);
        viewContainer.transform.localScale = Vector3.one;
        viewContainer.MoveAndFit(0.0f);
        
        sortView = ((GameObject)Instantiate(sortViewPrefab)).GetComponent<SortView>();
        GameManager.AdjustForUI(sortView.transform, viewContainer.transform, Vector3.zero, Vector3.zero);
        sortView.Init(kanteiSortLables);
    }

    public bool TableViewExists()
    {
        return tableView != null;
    }

	public bool SortViewExists()
	{
		return sortView != null;
	}

    public void MoveAndDestroy()
    {
        if (viewContainer != null)
        {
            NotEditor.Debug.Log("viewContainer.MoveAndDestroy...");
			viewContainer.MoveAndDestroy(true, null);
        }
    }

    // Update is called once per frame
    void Update()
    {
        inExecutionMenu = GameManager.curDirectoryName.ToString() == "Estimate";

        if (!inExecutionMenu)
        {
            if (estimateButton == null)
            {
                GameObject obj;
                // Buttons are found by GameObject name and cached. Until they exist in the scene,
                // the lookup repeats every frame.
                if ((obj = UnityEngine.GameObject.Find("AskForEstimate")))
                    estimateButton = obj.GetComponent<TabNode>();
            }
            else
            {
                // Estimate and ClearAll need at least one selected id. CheckAll stays active while
                // fewer ids are selected than there are treasures.
                estimateButton.enableButton = ((itemSelection.Count >= 1) ? true : false);
            }

            if (checkAllButton == null)
            {
                GameObject obj;
                if ((obj = UnityEngine.GameObject.Find("CheckAll")))
                    checkAllButton = obj.GetComponent<TabNode>();
            }
            else
            {
                checkAllButton.enableButton = ((itemSelection.Count < treasures.Count) ? true : false);
            }

            if (clearAllButton == null)
            {
                GameObject obj;
                if ((obj = UnityEngine.GameObject.Find("ClearAll")))
                    clearAllButton = obj.GetComponent<TabNode>();
            }
            else
            {
                clearAllButton.enableButton = ((itemSelection.Count >= 1) ? true : false);
            }
        }else
        {
            if (executeEstiamteButton == null)
            {
                GameObject obj;
                if ((obj = UnityEngine.GameObject.Find("ExecuteEstimate")))
                    executeEstiamteButton = obj.GetComponent<TabNode>();
            }
        }


        // The total is rebuilt every frame from the treasures whose id is selected. For example,
        // selected items priced 100 and 250 give 350.
        int price = 0;
        foreach (Item item in treasures)
        {
            if (itemSelection.Contains(item.item_data.id))
            {
                price += item.price;
            }
        }

        totalCost = price;
        zeniLabel.text = totalCost.ToString();
    }

    public void AddToSelection(int id)
    {
        // Toggles the id: an id already selected is removed, otherwise it is added. The sound
        // plays only when adding.
        if (!itemSelection.Contains(id))
        {
            AudioManager.Instance.playSE(FileName.se["setRalmerex"], 1.0f, 0.0f);
            itemSelection.Add(id);
            NotEditor.Debug.Log(id + "を追加");
        }
        else
        {
            itemSelection.Remove(id);
            NotEditor.Debug.Log(id + "を除外");
        }
    }

    public void ConfirmEstimate()
    {
        // Having exactly the cost is enough: a total of 350 with 350 money goes ahead.
        if (totalCost <= GameManager.m_player.data.zeni)
        {
            MoveToEstimatePhase();
        }
        else
        {
            window = ((GameObject)Instantiate(windowPrefab)).GetComponent<ConfirmWindow>();
            window.transform.SetParent(GameObject.Find("AnnounceLayer").transform);
            window.transform.localPosition = Vector3.zero;
            window.transform.localScale = Vector3.one;

            string textBody = "鑑定に必要な銭が足りません。";
            string textHeadline = "鑑定料不足";
            window.Init(textBody, textHeadline, true, 0, string.Empty);
        }
    }

    public void AskForEstimate()
    {
        if(window == null)
        {
            window = ((GameObject)Instantiate(windowPrefab)).GetComponent<ConfirmWindow>();
            GameManager.AdjustForUI(window.transform, GameObject.Find("AnnounceLayer").transform, Vector3.zero, Vector3.zero);
            Transform tr = window.transform.FindChild("Text");
            UILabel label = tr.GetComponent<UILabel>();
            label.color = Color.white;
            label.fontSize = 30;
            
            // NGUI colour tags print the text in black and the cost line in red; [-] returns to
            // the previous colour.
            string textBody = "[000000]鑑定には全部で" + "\n" + "[ff0000]" + totalCost.ToString() + "銭[-]" + "\n" + "必要です。" +"\n\n" + "よろしいですか？";
            string textHeadline = "鑑定料の確認";
            window.Init(/*win*/0, 0, textBody, 
                        ConfirmWindow.Type.Estimate,
                        textHeadline, 
                        /*money*/0, true, string.Empty, null, null, null);
        }
    }

    void MoveToEstimatePhase()
    {
        // Needs tableView to exist already from CreateTableView, because the selected rows are
        // read from it.
        GameObject.Find("TabView").GetComponent<TabView>().ExecuteNodeAction("Estimate", false, true);


        selectedTableItem.Clear();
        List<TableItem> tableItems = tableView.GetTableItem();
        StringBuilder str = new StringBuilder("TableItem( ");
        foreach (TableItem t in tableItems)
        {
            // Rows with no item are skipped.
            if (t.m_item == null)
                continue;

            if(itemSelection.Contains(t.m_item.item_data.id))
            {
                selectedTableItem.Add(t);
                str.Append(" " + t.m_item.item_data.id);
            }
        }
        str.Append(" を鑑定対象に追加");
        NotEditor.Debug.Log(str);


        curEstimateIdx = 0;
    }

    public void CheckAll()
    {
        // Rebuilds the selection from scratch, so no id appears twice.
        itemSelection.Clear();
        for(int i = 0; i < treasures.Count; i++)
        {
            itemSelection.Add(treasures[i].item_data.id);
        }
    }

    public void ClearAll()
    {
        itemSelection.Clear();
    }

    /// <summary>
    /// Appraises only one item per call, the id at curEstimateIdx; the caller starts it again for
    /// each further item. It first repeats MoveToEstimatePhase's row collection, so
    /// selectedTableItem matches the current selection.
    /// </summary>
    public IEnumerator ExecuteEstiamte()
    {
        selectedTableItem.Clear();
        {
            List<TableItem> tableItems = tableView.GetTableItem();
            StringBuilder str = new StringBuilder("TableItem( ");
            foreach (TableItem t in tableItems)
            {
                if (t.m_item == null)
                    continue;

                if (itemSelection.Contains(t.m_item.item_data.id))
                {
                    selectedTableItem.Add(t);
                    str.Append(" " + t.m_item.item_data.id);
                }
            }
            str.Append(" を鑑定対象に追加");
            NotEditor.Debug.Log(str);
        }

        CorrespondenceManager correspondence = GameObject.Find("Main Camera").GetComponent<CorrespondenceManager>();
        
        // With nothing left to appraise, the coroutine ends without contacting the server.
        if (curEstimateIdx >= itemSelection.Count)
            yield break;

        int id = itemSelection[curEstimateIdx];
        NotEditor.Debug.Log(id + "を鑑定します");

        //identified one
        Item targetItem = null;
        // Finds the first treasure with the chosen id. That id must exist in treasures, because
        // targetItem is used directly afterwards.
        foreach (Item i in treasures)
        {
            if (i.item_data.id == id)
            {
                targetItem = i;
                break;
            }
        }

        //corresponing 
        TableItem targetTableItem = null;
        foreach(var t in selectedTableItem)
        {
            Item item = t.m_item;
            if (item.item_data.id == targetItem.item_data.id) {          
                targetTableItem = t;
                break;
            }
        }

        //marshal for WebAPI
        CorrespondenceManager.EstimateItem param = new CorrespondenceManager.EstimateItem();
        // The request carries the single item id, its current price and the player id.
        param.own_item_ids.Add(targetItem.item_data.id);
        NotEditor.Debug.LogWarningFormat("鑑定対象アイテム: {0}, {1}", param.own_item_ids.Count, targetItem);
        param.price = targetItem.price;
        param.id = GameManager.m_player.data.id;

        //light one
        Item estimatedItem = null;

        //communicating with server
        yield return StartCoroutine(correspondence.EstimateItemFunc(param, (CorrespondenceManager.EstimateItem_rv obj) =>
        {
            // Error 903 (already appraised) and 904 (not enough money) leave estimatedItem null.
            // Any other result takes the first returned item.
            if(obj.err_no == 903)    //Known item...
            {
                NotEditor.Debug.LogWarning("すでに鑑定されたアイテム");
            }else
            if (obj.err_no == 904)
            {
                NotEditor.Debug.LogWarning("所持金が足りない");
            }
            else
            {
                estimatedItem = new Item(obj.items[0]);
                NotEditor.Debug.LogWarningFormat("鑑定済みアイテム: {0}, {1}", obj.items.Length, estimatedItem);
            }
        }));
        
        // On failure the selection, the lists and the money stay unchanged, so the same id is
        // tried again on the next call.
        if (estimatedItem == null)
            yield break;
        
        // Money is taken off locally, using the price on the returned item.
        GameManager.m_player.data.zeni -= estimatedItem.price;

        NotEditor.Debug.Log("処理が完了したので、鑑定対象アイテムリストから " + itemSelection[curEstimateIdx] + "を除外します。");
        // Removing the id at curEstimateIdx makes the next selected id the new target.
        itemSelection.RemoveAt(curEstimateIdx);
        //カレントリストから削除

        NotEditor.Debug.Log("処理が完了したので、全ての鑑定済みアイテムリストに " + estimatedItem.name + "を追加します。");
        treasures_complete.Add(estimatedItem);

        //assign estiamted value
        int index = treasures.FindIndex(delegate(Item item) { return item.item_data.id == estimatedItem.item_data.id; });
        // Replaces the unknown entry in treasures, and the first matching slot in the player's
        // item box, with the appraised item. This lets EndEstimate find it in treasures later.
        if (index >= 0)
        {
            treasures[index] = estimatedItem;
        }

        for (int i = 0; i < GameManager.m_player.item_box.Count; ++i)
        {
            Item item = GameManager.m_player.item_box[i];
            if (item.item_data.id == estimatedItem.item_data.id)
            {
                GameManager.m_player.item_box[i] = estimatedItem;
                break;
            }
        }
        //player ref.

        //TableViewのアイコンを入れ替える。
        if(targetTableItem != null)
        {
            // Points the row at the appraised item, refreshes its icon and plays the effect over
            // it at depth 24.
            targetTableItem.m_item = estimatedItem;
            targetTableItem.SetIcon();
            
            //Effect
            GameObject effectObj = Instantiate(effect) as GameObject;
            GameManager.AdjustForUI(effectObj.transform, targetTableItem.transform, Vector3.zero, Vector3.zero);
            var widget = effectObj.GetComponent<UIWidget>();
            widget.depth = 24;
        }

        AudioManager.Instance.playSE(FileName.se["estimate"], 1.0f, 0.0f);

        // Once the selection is empty, the execute button is renamed after 0.1 s. This needs
        // Update to have found executeEstiamteButton while in the Estimate directory.
        if (curEstimateIdx >= itemSelection.Count)
        {
            NotEditor.Debug.Log("鑑定対象リストの全てのアイテムを鑑定しました。");
            StartCoroutine(ModifyNode(0.1f));
        }else
        { 
            NotEditor.Debug.Log("鑑定ターゲットを" + itemSelection[curEstimateIdx] + "にしました。");
        }
    }

    public IEnumerator ModifyNode(float wait)
    {
        yield return new WaitForSeconds(wait);
        executeEstiamteButton.SetNameAndFunction("EndEstimate/鑑定終了");
    }

    public void EndEstimate()
    {
        // The remaining ids, which were not appraised, are copied out and put back so they survive
        // the clearing below.
        List<int> estimatedIds = new List<int>();
        foreach (int id in itemSelection)
        {
            estimatedIds.Add(id);
        }

        // Appraised items are taken out of treasures, so only still-unknown items remain before
        // the table reloads.
        foreach (Item item in treasures_complete)
        {
            if (treasures.Contains(item))
            {
                treasures.Remove(item);
            }
        }
        treasures_complete.Clear();
        itemSelection.Clear();

        foreach (int id in estimatedIds)
        {
            itemSelection.Add(id);
        }

        tableView.Reload(true);

        // Sends the tab view back to the Authentication node.
        UnityEngine.GameObject.Find("TabView").GetComponent<TabView>().ExecuteNodeAction("Authentication", false, true);

        foreach (GameObject label in labels)
        {
            Destroy(label);
        }
        labels.Clear();
    }

    public void DisplayItemDetail(Item item)
    {
        // Only one detail window is open at a time, and null items are ignored.
        if (itemDetailWindow != null)
            return;

        if (item == null)
            return;

        itemDetailWindow = ((GameObject)Instantiate(itemDetailWindowPrefab)).GetComponent<ItemDetailWindow>();
        GameManager.AdjustForUI(itemDetailWindow.transform, GameObject.Find("DarkScreenLayer3").transform, Vector3.zero, Vector3.zero);

        itemDetailWindow.UpdateStatus(item, "default");
    }
}

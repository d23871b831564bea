/*
 * Lists the player's cursed generals in a table, tracks which table indexes are ticked, and lifts
 * their curses through a server call that spends one break-curse scroll per selected general.
 * Start rebuilds the static cursedGenerals list and builds the view container and table. Update
 * refreshes the button states and the scroll-count label every frame. The confirmation path runs
 * AskForExecuteBreakCurse, then ConfirmBreakCurse without re_confirm, then ConfirmBreakCurse with
 * re_confirm, which runs ExecuteBreakCurse. On success the returned units replace local unit data,
 * and the spent scrolls and cured generals are dropped from the local lists.
 */
using Pritevo.Utility;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BreakCurseWindow : MonoBehaviour {

    /// <summary>
    /// Master item id that marks a break-curse scroll; GetBreakCurseScrolls matches
    /// item_data.item_id against it.
    /// </summary>
    private const int ID_BREAKSCURSE = 701;

    [SerializeField] private GameObject viewContainerPrefab;
    private ViewContainer viewContainer;

    [SerializeField] private GameObject tableViewPrefab;
    private TableView tableView;

    private UILabel scrollLabel;

    private TabNode executeButton;
    private TabNode checkAllButton;
    private TabNode clearAllButton;

    [SerializeField] private GameObject windowPrefab;
    private ConfirmWindow window;

    /// <summary>
    /// ExecuteBreakCurse sets this to false when it starts and to true only after the server
    /// returns units; ConfirmBreakCurse reads it to decide whether to show the success notice.
    /// </summary>
    private bool breakCurseSucceeded;

    /// <summary>
    /// Holds table item indexes, not general ids; ExecuteBreakCurse maps them back to generals
    /// through the table's current items, so they must match tableView.GetTableItem.
    /// </summary>
    public List<int> selection = new List<int>();

    /// <summary>
    /// Static, so it outlives this window; Start clears and refills it, and ExecuteBreakCurse
    /// removes generals whose curse was lifted.
    /// </summary>
    public static List<General> cursedGenerals = new List<General>();

    void Start() {
        // Clearing first stops a reopened window from doubling entries left by an earlier
        // instance.
        cursedGenerals.Clear();
        foreach (General general in GameManager.m_player.general_box) {
            if (general.is_curse) cursedGenerals.Add(general);
        }

        viewContainer = Instantiate(viewContainerPrefab).GetComponent<ViewContainer>();
        viewContainer.transform.SetParent(transform);
        viewContainer.transform.localPosition = new Vector3(0f, 6f);
        viewContainer.transform.localScale = Vector3.one;

        tableView = Instantiate(tableViewPrefab).GetComponent<TableView>();
        tableView.transform.SetParent(viewContainer.transform);
        tableView.transform.localPosition = Vector3.zero;
        tableView.transform.localScale = Vector3.one;
        tableView.GetComponent<UIPanel>().SetRect(0f, 0f, 450f, 130f);

        tableView.Init(TableItem.Type.BreakCurse, true);

        // Expects the first child of this window's first child to carry the label that shows the
        // scroll count.
        scrollLabel = transform.GetChild(0).GetChild(0).GetComponent<UILabel>();
    }

    void Update() {
        // Each button is looked up by name every frame until it is found, since it may appear
        // after Start; once cached, only its enabled state is refreshed.
        if (executeButton == null) {
            GameObject ex = GameObject.Find("ExecuteBreakCurse");
            if (ex) executeButton = ex.GetComponent<TabNode>();
        }
        else {
            executeButton.enableButton = selection.Count >= 1;
        }

        if (checkAllButton == null) {
            GameObject ch = GameObject.Find("CheckAll");
            if (ch) checkAllButton = ch.GetComponent<TabNode>();
        }
        else {
            // Example: with 3 cursed generals and 2 selected, check-all stays enabled; at 3
            // selected it turns off.
            checkAllButton.enableButton = selection.Count < cursedGenerals.Count;
        }

        if (clearAllButton == null) {
            GameObject cl = GameObject.Find("ClearAll");
            if (cl) clearAllButton = cl.GetComponent<TabNode>();
        }
        else {
            clearAllButton.enableButton = selection.Count >= 1;
        }

       // Rescans the whole item box every frame to count scrolls.
       scrollLabel.text = GetBreakCurseScrolls().Count.ToString();
    }

    /// <summary>
    /// Toggles the index: the first call adds it and plays a sound, and a second call removes it
    /// silently.
    /// </summary>
    public void GetIndexAndSelect(int index) {
        if (!selection.Contains(index)) {
            Pritevo.Audio.AudioManager.Instance.playSE(FileName.se["setRalmerex"]);
            selection.Add(index);
        }
        else {
            selection.Remove(index);
        }
    }

    private List<Item> GetBreakCurseScrolls() {
        List<Item> scrolls = new List<Item>();

        foreach (Item item in GameManager.m_player.item_box) {
            if (item.item_data.item_id == ID_BREAKSCURSE) {
                scrolls.Add(item);
            }
        }

        return scrolls;
    }

    public IEnumerator ConfirmBreakCurse(bool re_confirm = false) {
        if (!re_confirm) {
            // Needs one scroll per selected general: 3 selected with 2 scrolls shows the shortage
            // notice. Otherwise a BreakCurse_re window asks the player to confirm that equipment
            // will come off.
            if (selection.Count > GetBreakCurseScrolls().Count) {
                window = Instantiate(windowPrefab).GetComponent<ConfirmWindow>();
                window.transform.SetParent(GameObject.Find("AnnounceLayer").transform);
                window.transform.localPosition = Vector3.zero;
                window.transform.localScale = Vector3.one;

                string message = "解呪に必要な「解呪の巻物」が足りません。";
                string title = "アイテム不足";

                window.Init(message, title, true);
            }
            else {
                window = Instantiate(windowPrefab).GetComponent<ConfirmWindow>();
                window.transform.SetParent(GameObject.Find("AnnounceLayer").transform);
                window.transform.localPosition = Vector3.zero;
                window.transform.localScale = Vector3.one;

                string message = "解呪を行うと、装備していた武器・防具が外れます。よろしいですか？";
                string title = "装備解除確認";

                window.Init(0, 0, message, ConfirmWindow.Type.BreakCurse_re, title, 0, true);
            }
        }
        else {
            // Waits for the server round trip; breakCurseSucceeded is set only inside
            // ExecuteBreakCurse, so that coroutine must finish before the check below.
            yield return StartCoroutine(ExecuteBreakCurse());

            if (!breakCurseSucceeded) yield break;

            window = Instantiate(windowPrefab).GetComponent<ConfirmWindow>();
            window.transform.SetParent(GameObject.Find("AnnounceLayer").transform);
            window.transform.localPosition = Vector3.zero;
            window.transform.localScale = Vector3.one;

            string message = "武将の「呪い」が解除されました。";
            string title = "解呪成功";

            window.Init(message, title, true);
        }
    }

    public void AskForExecuteBreakCurse() {
        // Opens a dialog only when window is null; the message states how many scrolls the current
        // selection needs.
        if (window == null) {
            window = Instantiate(windowPrefab).GetComponent<ConfirmWindow>();
            window.transform.SetParent(GameObject.Find("AnnounceLayer").transform);
            window.transform.localPosition = Vector3.zero;
            window.transform.localScale = Vector3.one;

            string message = "解呪には「解呪の巻物」が\n" + selection.Count.ToString() + "つ必要です。\nよろしいですか？";
            string title = "「解呪の巻物」確認";

            window.Init(0, 0, message, ConfirmWindow.Type.BreakCurse, title);
        }
   }

    public void CheckAll() {
        List<TableItem> appearingItems = tableView.GetTableItem();
        // Rebuilds the selection from the table's current items, so it replaces earlier picks
        // rather than adding to them.
        selection.Clear();

        foreach (TableItem item in appearingItems) {
            selection.Add(item.index);
        }
    }

    public void ClearAll() {
        selection.Clear();
    }

    private IEnumerator ExecuteBreakCurse() {
        breakCurseSucceeded = false;

        List<TableItem> tableItems = tableView.GetTableItem();

        List<General> targetGenerals = new List<General>();

        // Only table items whose index is selected become targets; a selected index with no
        // matching table item is ignored.
        foreach (TableItem tableItem in tableItems) {
            if (selection.Contains(tableItem.index)) {
                targetGenerals.Add(tableItem.general);
            }
        }

        CorrespondenceManager cm = GameObject.Find("Main Camera").GetComponent<CorrespondenceManager>();

        CorrespondenceManager.BreakCurse param = new CorrespondenceManager.BreakCurse();

        param.id = GameManager.m_player.data.id;

        foreach (General general in targetGenerals) {
            param.own_unit_ids.Add(general.unit_data.id);
        }

        List<Item> scrolls = GetBreakCurseScrolls();
        int cnt = 0;

        // Takes the first selection.Count scrolls in item-box order: with 2 selected and 5
        // scrolls, the ids of the first 2 scrolls are sent.
        foreach (Item scroll in scrolls) {
            if (cnt >= selection.Count) break;

            param.own_item_ids.Add(scroll.item_data.id);

            cnt++;
        }

        CorrespondenceManager.StUnit[] units = null;

        // With error 915, units stays null and the coroutine stops below without success; any
        // other response supplies bushous as the updated units.
        yield return StartCoroutine(cm.BreakCurseFunc(param, res => {
            if (res.err_no == 915) {
                NotEditor.Debug.Log("呪われた武器または防具を装備していない");
            }
            else {
                units = res.bushous;
            }
        }));

        if (units == null) yield break;

        breakCurseSucceeded = true;

        // Replaces each local general's unit data with the server's copy when the ids match.
        foreach (General general in GameManager.m_player.general_box) {
            foreach (CorrespondenceManager.StUnit unit in units) {
                if (general.unit_data.id == unit.id) {
                    general.unit_data = unit;
                }
            }
        }

        foreach (CorrespondenceManager.StUnit unit in units) {
            // Iterates backwards so a removal does not skip the next element.
            for (int i = cursedGenerals.Count - 1; i >= 0; i--) {
                General general = cursedGenerals[i];

                if (general.unit_data.id == unit.id) {
                    cursedGenerals.Remove(general);
                }
            }
        }

        // Walks the item box backwards and drops the items whose ids were sent as spent scrolls.
        for (int i = GameManager.m_player.item_box.Count - 1; i >= 0; i--) {
            Item item = GameManager.m_player.item_box[i];

            foreach (int id in param.own_item_ids) {
                if (item.item_data.id == id) {
                    GameManager.m_player.item_box.RemoveAt(i);
                }
            }
        }

        // Clears the selection and reloads the table after the local lists have changed.
        selection.Clear();
        tableView.Reload(true);
    }
}

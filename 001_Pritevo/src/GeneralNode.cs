/*
 * Shows one general's portrait and stats in a slot, or an empty placeholder when no general is
 * set. Awake finds its widgets by fixed child indices, so the prefab's child order must match.
 * Three Init overloads fill the slot from raw values, from a General, or as empty, and the General
 * overload falls back to the empty one. Press plays a sound and asks the GameManager to move to
 * general selection for this node's index.
 */
using Pritevo.Audio;
using Pritevo.Utility;
using UnityEngine;

public class GeneralNode : MonoBehaviour
{
    public int nodeIndex { get; set; }

    protected CardImage generalIcon;
    protected UISprite bossIcon;
    protected UISprite range;
    protected UILabel lv;
    protected UILabel hp;
    protected UILabel atk;
    protected UILabel def;
    protected UILabel cond;
    protected GameObject bg;
    protected GameObject emptyIcon;

    protected void Awake()
    {
        // Child 0 is the background, child 1 groups the portrait and stat widgets in order, and
        // child 2 is the empty-slot icon.
        bg = transform.GetChild(0).gameObject;
        generalIcon = transform.GetChild(1).GetChild(0).GetComponent<CardImage>();
        bossIcon = transform.GetChild(1).GetChild(1).GetComponent<UISprite>();
        range = transform.GetChild(1).GetChild(2).GetComponent<UISprite>();
        lv = transform.GetChild(1).GetChild(3).GetComponent<UILabel>();
        hp = transform.GetChild(1).GetChild(4).GetComponent<UILabel>();
        atk = transform.GetChild(1).GetChild(5).GetComponent<UILabel>();
        def = transform.GetChild(1).GetChild(6).GetComponent<UILabel>();
        cond = transform.GetChild(1).GetChild(7).GetComponent<UILabel>();

        emptyIcon = transform.GetChild(2).gameObject;
    }

    /// <summary>
    /// 初期化-全情報
    /// </summary>
    /// <param name="nodeIndex">ノード番号(デッキ表においてのみ要素が入る)</param>
    /// <param name="generalIndex">国定武将番号</param>
    public void Init(int nodeIndex, int generalIndex, bool isBoss = false, int range = 1, int lv = 0, int hp = 0, int atk = 0, int def = 0, string cond = "")
    {
        this.nodeIndex = nodeIndex;

        // Only the last three digits are kept, padded with zeros: 1045 becomes "045", giving
        // "busho_045".
        string cardNumber = string.Format("{0:D3}", generalIndex % 1000);
        generalIcon.cardName = "busho_" + cardNumber;
        // The boss icon follows the node index alone; it shows only in slot 0.
        bossIcon.enabled = (nodeIndex == 0) ? true : false;

        // The range value is appended to the sprite name, so a range of 2 selects the sprite
        // ending in "maai2".
        this.range.spriteName = "020_51butai_icon_maai" + range;
        this.lv.text = lv.ToString();
        this.hp.text = hp.ToString();
        this.atk.text = atk.ToString();
        this.def.text = def.ToString();
        this.cond.text = cond;
        // These three lines undo what the empty overload sets, so a slot that was empty before
        // shows its stats again.
        transform.GetChild(1).gameObject.SetActive(true);
        emptyIcon.SetActive(false);
        bg.SetActive(true);
    }

    /// <summary>
    /// 初期化-Generalからインスタンス化
    /// </summary>
    /// <param name="nodeIndex">ノード番号</param>
    public void Init(int nodeIndex, General general, bool isBoss = false)
    {
        this.nodeIndex = nodeIndex;

        if (general.isEmpty)
        {
            Init(nodeIndex);
            return;
        }

        generalIcon.cardName = general.cardName;
        bossIcon.enabled = (nodeIndex == 0) ? true : false;
        range.spriteName = "020_51butai_icon_maai" + general.range_index;
        lv.text = general.lv.ToString();
        hp.text = general.hp.ToString();
        atk.text = general.atk.ToString();
        def.text = general.def.ToString();
        cond.text = general.condition;
        transform.GetChild(1).gameObject.SetActive(true);
        emptyIcon.SetActive(false);
        bg.SetActive(true);
    }

    /// <summary>
    /// 初期化-武将が設定されていない時
    /// </summary>
    /// <param name="nodeIndex">ノード番号</param>
    public void Init(int nodeIndex)
    {
        this.nodeIndex = nodeIndex;
        // Hides the whole stats group and the background and leaves only the empty icon showing.
        transform.GetChild(1).gameObject.SetActive(false);
        emptyIcon.SetActive(true);
        bg.SetActive(false);
    }

    /// <summary>
    /// ボタンにアタッチ
    /// </summary>
    public void Press()
    {
        AudioManager.Instance.playSE(FileName.se["accept"], 1f, 0f);
        // The camera is looked up by name on each press, and its GameManager receives this slot's
        // index.
        GameObject.Find("Main Camera").GetComponent<GameManager>().MoveToGeneralSelectForDeck(nodeIndex);
    }
}

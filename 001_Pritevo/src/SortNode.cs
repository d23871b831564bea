/*
 * One choice in the sort list. SortView creates it and calls Init with the label's position in its
 * array and a sprite name. A press hands that position back to the current page's menu through
 * BackFromGeneralSort. The menu is resolved in Awake from the current page, the same way
 * SortButton does it.
 */
using UnityEngine;
using Pritevo.Utility;
using Pritevo.Audio;

public class SortNode : MonoBehaviour {

    UISprite sprite;

    PageHundler pageHandler;

    public int index
    {
        set;
        get;
    }

    public void Awake()
    {
        // -1 marks a node that Init never numbered, which SortView leaves that way for labels it
        // has no sprite for.
        index = -1;
        // The first child must carry a UISprite, because the spriteName property reads and writes
        // it directly.
        sprite = transform.GetChild(0).GetComponent<UISprite>();
        if (GameManager.cur_page == GameManager.PAGE.DECK) {
            pageHandler = GameObject.Find("DeckMenu").GetComponent<DeckMenu>();
        }
        else if (GameManager.cur_page == GameManager.PAGE.SEARCH) {
            pageHandler = GameObject.Find("SearchMenu").GetComponent<SearchMenu>();
        }
        else if (GameManager.cur_page == GameManager.PAGE.QUEST) {
            pageHandler = GameObject.Find("QuestMenu").GetComponent<QuestMenu>();
        }
        else if (GameManager.cur_page == GameManager.PAGE.SHOP) {
            pageHandler = GameObject.Find("ShopMenu").GetComponent<ShopMenu>();
        }
        else if (GameManager.cur_page == GameManager.PAGE.OTHER) {
            pageHandler = GameObject.Find("OtherMenu").GetComponent<OtherMenu>();
        }
        else
        {
            NotEditor.Debug.LogWarning("並び替えボタンが使用されていません。: " + GameManager.cur_page);
        }
    }

    public void Press()
    {
        if (pageHandler != null)
        {
            AudioManager.Instance.playSE(FileName.se["accept"]);
            pageHandler.BackFromGeneralSort(index);
        }
    }

    /// <summary>
    /// The index given here is what the menu receives on Press, so it must match the order of the
    /// labels the menu passed to SortView.
    /// </summary>
    public void Init(int index, string spriteName="")
    {
        this.index = index;
        this.spriteName = spriteName;
    }

    public string spriteName
    {
        set
        {
            sprite.spriteName = value;
        }
        get
        {
            return sprite.spriteName;
        }
    }

}

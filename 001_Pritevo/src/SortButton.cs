/*
 * Passes a press of the sort button to the menu for the current page, playing the accept sound
 * first. The menu is looked up once in Start by its scene object name, so a later page change is
 * not picked up. On any other page the handler stays null and presses do nothing.
 */
using UnityEngine;
using Pritevo.Utility;
using Pritevo.Audio;

public class SortButton : MonoBehaviour {

    /// <summary>
    /// Set once in Start from GameManager.cur_page; it stays null when no page branch matches.
    /// </summary>
    PageHundler pageHandler;

    void Start()
    {
        NotEditor.Debug.LogWarning("SortButton: " + GameManager.cur_page);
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
        // A null handler means Start found no matching page, so the press is ignored without a
        // sound.
        if(pageHandler != null)
        {
            AudioManager.Instance.playSE(FileName.se["accept"]);
            NotEditor.Debug.Log("SwitchToSort: " + pageHandler);
            pageHandler.SwitchToSort();
        }
        
    }

}

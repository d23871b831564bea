/*
 * View-size toggle button for the deck page. Each time it is enabled, it switches its own object
 * off again and sets all three button sprites to one image chosen by isLargeMode. Pressing it
 * plays the accept sound and, on the deck page, asks the deck menu for the opposite of the current
 * size.
 */
using UnityEngine;
using Pritevo.Utility;
using Pritevo.Audio;

public class SwitchSizeButton : MonoBehaviour {

    DeckMenu deckMenu;

    bool isLargeMode = true;

    bool isGeneralList()
    {
        if (GameManager.cur_page == GameManager.PAGE.DECK)
        {
            // True only on the deck page while the directory name is DeckHome or GeneralSelect.
            return (GameManager.curDirectoryName.ToString() == "DeckHome" || GameManager.curDirectoryName.ToString() == "GeneralSelect");
        }
        return false;
    }
    
    //-----------------------------------------.
    //左の画面が更新されるたび表示非表示設定.
    //-----------------------------------------.
    void OnEnable()
    {

        NotEditor.Debug.LogWarningFormat("SwitchSizeButton: {0}/{1}", GameManager.cur_page, GameManager.curDirectoryName);
        // 画面が重ね合わせになっているのでON、OFFのタイミングがおかしくなる.
        gameObject.SetActive(false);

        UIButton thisButton = GetComponent<UIButton>();
        // Hover, normal and pressed share one sprite, so the button looks the same in every state.
        thisButton.hoverSprite = isLargeMode ? "020_521_btnsmall" : "020_521_btnbig";
        thisButton.normalSprite = isLargeMode ? "020_521_btnsmall" : "020_521_btnbig";
        thisButton.pressedSprite = isLargeMode ? "020_521_btnsmall" : "020_521_btnbig";
    }

    public void Press()
    {
        AudioManager.Instance.playSE(FileName.se["accept"]);
        if (GameManager.cur_page == GameManager.PAGE.DECK)
        {
            if (deckMenu == null) deckMenu = FindObjectOfType<DeckMenu>();
            isLargeMode = !isLargeMode;
            deckMenu.SwitchViewSize(isLargeMode);
        }
        else if (GameManager.cur_page == GameManager.PAGE.SEARCH)
        {

        }
    }

}

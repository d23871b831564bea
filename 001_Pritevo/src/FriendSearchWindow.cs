/*
 * Shows the local player's fake_id and the ID typed into the input label. StartSearch checks the
 * typed ID and hands a valid one to FriendMenu.StartFriendSearch.
 */
using Pritevo;
using Pritevo.Audio;
using Pritevo.Utility;
using UnityEngine;

public class FriendSearchWindow : TweeningObject
{
    private UILabel idForSearch;

    private UILabel myId;

    protected override void Awake()
    {
        base.Awake();
        this.myId = base.transform.GetChild(1).GetComponent<UILabel>();
        this.myId.text = GameManager.fake_id.ToString();
        this.idForSearch = base.transform.GetChild(2).GetChild(0).GetComponent<UILabel>();
        // Starts as "00", which parses to 0, so searching without typing in an ID only plays the
        // cancel sound.
        this.idForSearch.text = "00";
    }

    public void StartSearch()
    {
        if (this.idForSearch.text == string.Empty)
        {
            SingletonMonoBehaviour<AudioManager>.Instance.playSE(FileName.se["cancel"], 1f, 0f);
        }
        else
        {
            int id = int.Parse(this.idForSearch.text);
            if (id == 0)
            {
                SingletonMonoBehaviour<AudioManager>.Instance.playSE(FileName.se["cancel"], 1f, 0f);
            }
            else
            {
                SingletonMonoBehaviour<AudioManager>.Instance.playSE(FileName.se["accept"], 1f, 0f);
                base.StartCoroutine(GameObject.Find("FriendMenu").GetComponent<FriendMenu>().StartFriendSearch(id));
            }
        }
    }
}

/*
 * One player row, used in the friend list, the request list, the helper list and a search result.
 * Awake caches child widgets. Init passes the friend's data to UpdateInfo, which fills the labels
 * and icons and shows buttons by mode. The button handlers accept, deny, send or remove a request
 * through GameManager or CorrespondenceManager. A sent request or a removal ends in
 * MoveAndDestroy, and OnCompleteDestroy then drops the friend from friendCurrent_box and re-spaces
 * the remaining rows.
 */
using System;
using System.Collections;
using Pritevo;
using Pritevo.Audio;
using Pritevo.MasterDataManager;
using Pritevo.Utility;
using UnityEngine;
using Debug = Pritevo.Utility.NotEditor.Debug;

public class FriendNode : TweeningObject
{
    private int index;

    private CardImage generalIcon;

    private UISprite countryIcon;
    
    private UILabel level;

    private UILabel playerName;

    [SerializeField]
    private GameObject windowPrefab;

    private ConfirmWindow window;

    private bool deleteFlag;

    private GameObject yesButton;

    private GameObject noButton;

    private GameObject friendIcon;

    private GameObject releaseButton;

    private FriendView.Mode m_mode;

    private General myGeneral;

    private CorrespondenceManager.StFriend m_friend;

    private bool m_isFriend = true;

    /// <summary>
    /// Children are looked up by fixed index 1 to 7, plus "Release" by name, so the prefab's child
    /// order must match this.
    /// </summary>
    protected override void Awake()
    {
        this.generalIcon = base.transform.GetChild(1).GetComponent<CardImage>();
        this.countryIcon = base.transform.GetChild(2).GetComponent<UISprite>();
        this.level = base.transform.GetChild(3).GetComponent<UILabel>();
        this.playerName = base.transform.GetChild(4).GetComponent<UILabel>();
        this.yesButton = base.transform.GetChild(5).gameObject;
        this.noButton = base.transform.GetChild(6).gameObject;
        this.friendIcon = base.transform.GetChild(7).gameObject;
        this.friendIcon.SetActive(false);
        this.releaseButton = base.transform.FindChild("Release").gameObject;
    }

    /// <summary>
    /// Once ExecuteSendRequest has set deleteFlag and no window is referenced, the row removes
    /// itself.
    /// </summary>
    protected override void Update()
    {
        if (this.deleteFlag && (this.window == null))
        {
            this.MoveAndDestroy(0f);
        }
    }

    /// <summary>
    /// Only Helper rows react. They hand the friend to QuestMenu.SetHelper, together with whether
    /// that player is already a friend.
    /// </summary>
    public void Press()
    {
        switch (m_mode)
        {
            case FriendView.Mode.Helper:
                SingletonMonoBehaviour<AudioManager>.Instance.playSE(FileName.se["accept"], 1f, 0f);
                GameObject.Find("QuestMenu").GetComponent<QuestMenu>().SetHelper(m_friend,m_isFriend);
                break;
            case FriendView.Mode.CurrentFriend:
                break;
            case FriendView.Mode.FriendRequest:
                break;
            default:
                break;
        }
    }

    public void Init(CorrespondenceManager.StFriend friend, int index = 0, FriendView.Mode mode = FriendView.Mode.CurrentFriend, bool isNotFriend = false)
    {
        m_friend = friend;
        int level = friend.leader_lv;
        MdKigae kigae =  friend.kigae;
        // A null kigae gives a null card_name, so UpdateInfo falls back to the leader-based card
        // name.
        string card_name = kigae?.card_name;
        
        this.UpdateInfo(friend.name, friend.player_id, friend.shozoku_koku, level, index, friend.leader_unit_id, mode, isNotFriend, card_name);
    }
    
    private void UpdateInfo(string name, int playerId, int countryIndex, int level, int nodeIndex, int leader_id, FriendView.Mode mode, bool isNotFriend, string card_name)
    {
        m_mode = mode;
        m_isFriend = !isNotFriend;
        this.index = nodeIndex;

        this.playerName.text = name;
        // A leader ID of 0 counts as 1, and only the last three digits are used, zero-padded. For
        // example, 12345 gives "busho_345" and 0 gives "busho_001".
        leader_id = leader_id == 0 ? 1 : leader_id;
        var cardName = String.Format("{0:D3}",leader_id % 1000);

        this.generalIcon.cardName = card_name != null ? card_name : "busho_" + cardName;
        this.countryIcon.spriteName = "020_30home_syozoku_icon" + countryIndex;
        
        int num = level;
        this.level.text = num.ToString();

        // Yes/no buttons appear only for requests, the friend icon only for helpers who are
        // already friends, and the release button only in the current-friend list.
        this.yesButton.SetActive((mode == FriendView.Mode.FriendRequest) );
        this.noButton.SetActive((mode == FriendView.Mode.FriendRequest));
        this.friendIcon.SetActive((this.m_isFriend && (mode == FriendView.Mode.Helper)) );
        this.releaseButton.SetActive((mode == FriendView.Mode.CurrentFriend));
    }

    public void AcceptRequest()
    {
        SingletonMonoBehaviour<AudioManager>.Instance.playSE(FileName.se["accept"], 1f, 0f);
        GameObject.Find("Main Camera").GetComponent<GameManager>().ManageFriendRequest(this.m_friend,true);
    }

    public void DenyRequest()
    {
        SingletonMonoBehaviour<AudioManager>.Instance.playSE(FileName.se["cancel"], 1f, 0f);
        GameObject.Find("Main Camera").GetComponent<GameManager>().ManageFriendRequest(this.m_friend,false);
    }

    public void SendRequest()
    {
        base.StartCoroutine(this.ExecuteSendRequest());
    }

    /// <summary>
    /// Does nothing while a window is referenced. Otherwise it waits for
    /// GameManager.SendFriendRequest to finish before setting deleteFlag, which Update acts on.
    /// </summary>
    private IEnumerator ExecuteSendRequest()
    {
        if ((this.window != null))
        {
            yield break;
        }

        SingletonMonoBehaviour<AudioManager>.Instance.playSE(FileName.se["accept"], 1f, 0f);
        yield return base.StartCoroutine(GameObject.Find("Main Camera").GetComponent<GameManager>().SendFriendRequest(this.m_friend.player_id));
        this.deleteFlag = true;
    }

    public void Cancel()
    {
        SingletonMonoBehaviour<AudioManager>.Instance.playSE(FileName.se["cancel"], 1f, 0f);
        this.MoveAndDestroy(0f);
        GameObject obj2;
        // The bool cast uses Unity's object conversion, which is false when Find returned nothing.
        if ((bool) (obj2 = GameObject.Find("ResultManager(Clone)")))
        {
            obj2.GetComponent<ResultManager>().afterFriendRequest = true;
        }
    }
    
    public void RemoveRequest()
    {
        Debug.Log("仲間解除: " + this.m_friend);
        SingletonMonoBehaviour<AudioManager>.Instance.playSE(FileName.se["cancel"], 1f, 0f);
        
        CorrespondenceManager.FriendRequest_send param = new CorrespondenceManager.FriendRequest_send();
        param.id = GameManager.m_player.data.id;
        param.player_id = this.m_friend.player_id;
        CorrespondenceManager cm = GameObject.Find("Main Camera").GetComponent<CorrespondenceManager>();
        // The callback's ErrorInfo is not inspected, so the row is removed whatever the result.
        base.StartCoroutine(cm.RemoveFriendRequest(param, (CorrespondenceManager.ErrorInfo res) =>
        {
            DisplayRemoveFriend();
        }));
    }
    
    private void DisplayRemoveFriend()
    {
        this.MoveAndDestroy(0f);
    }

    /// <summary>
    /// Remove changes nothing for rows not in friendCurrent_box, such as request or helper rows.
    /// The parent is captured before this object is destroyed.
    /// </summary>
    protected override void OnCompleteDestroy()
    {
        int num2 = GameManager.m_player.friendCurrent_box.Count;
        GameManager.m_player.friendCurrent_box.Remove(this.m_friend);
        int num3 = GameManager.m_player.friendCurrent_box.Count;
        Transform parent = base.transform.parent;
		NGUITools.Destroy(base.gameObject);
        Debug.LogFormat("OnCompleteDestroy: {0} -> {1}({2})", num2,num3,parent.childCount);
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform child = parent.GetChild(i);
            // Rows are re-spaced 80 units apart, matching FriendView's offset. Child i goes to y =
            // -80 * i, so child 2 lands at -160.
            child.localPosition = new Vector3(0f, (float)(-80 * i), 0f);
        }
        // With two or fewer children left, the scroll position is reset.
        if (parent.childCount <= 2)
        {
            UIScrollView scroll = parent.GetComponent<UIScrollView>();
            scroll.ResetPosition();
        }
    }
    

}

/*
 * Scroll list of FriendNode rows. Init picks the mode and the row prefab. CreateNodes then builds
 * one row per entry of the friend, request or helper list, and AddCommand fills each row from the
 * same list by index. An empty list gets a mode-specific empty-state sprite.
 */
using System;
using Pritevo;
using UnityEngine;

public class FriendView : ScrollView
{
    public enum Mode
    {
        CurrentFriend,
        FriendRequest,
        Helper,
        SearchFriend
    }

    [SerializeField]
    private GameObject textForEmpty;

    [SerializeField]
    private FriendNode friendNodePrefab;

    [SerializeField]
    private FriendNode requestNodePrefab;

    private FriendView.Mode curMode;

    private bool initialized;

    /// <summary>
    /// This is the vertical gap between rows. FriendNode.OnCompleteDestroy re-spaces the rows with
    /// the same 80.
    /// </summary>
    private float offset = 80f;

    protected override void Awake()
    {
        base.Awake();
        this.m_awake = false;
        // This is only a starting value. CreateNodes recounts numOfNode from the list that matches
        // the mode.
        this.numOfNode = GameManager.m_player.friendCurrent_box.Count;
    }

    public void Init(FriendView.Mode mode)
    {
        this.curMode = mode;
        // Only FriendRequest uses the request prefab. Every other mode, helper and search
        // included, uses the friend prefab.
        this.m_node = ((this.curMode == FriendView.Mode.CurrentFriend) ? this.friendNodePrefab.transform : ((this.curMode == FriendView.Mode.FriendRequest) ? this.requestNodePrefab.transform : this.friendNodePrefab.transform));
        this.initialized = true;
    }

    protected override bool CheckDisplayFlag()
    {
        return true;
    }

    protected override string SetMessage()
    {
        return " フレンドがいません。";
    }

    protected override void CreateNodes()
    {
        // Nothing is built before Init has set the mode and prefab.
        if (!this.initialized)
        {
            return;
        }
        QuestMenu component = GameObject.Find("QuestMenu").GetComponent<QuestMenu>();
        if (component.IsStoryMode)
        {
            UIPanel lstComponent = base.GetComponent<UIPanel>();
            int depth = 81;
            lstComponent.depth = depth;
        }
        if (this.curMode == FriendView.Mode.CurrentFriend)
        {
            this.numOfNode = GameManager.m_player.friendCurrent_box.Count;
            
        }
        else if (this.curMode == FriendView.Mode.FriendRequest)
        {
            this.numOfNode = GameManager.m_player.friendRequest_box.Count;

        }
        else
        {
            this.numOfNode = QuestMenu.helper_box.Count;
        }

        for (int i = 0; i < this.numOfNode; i++)
        {
            Transform transform = UnityEngine.Object.Instantiate<Transform>(this.m_node);
            transform.SetParent(base.transform);
            // Row i sits at y = -80 * i, so row 3 is at -240.
            transform.transform.localPosition = new Vector2(0f, -(this.offset * (float)i));
            transform.transform.localScale = Vector3.one;
            this.AddCommand(transform.gameObject, i);
        }
        this.myUIScrollView.ResetPosition();
    }

    protected override void AddCommand(GameObject target, int index)
    {
        CorrespondenceManager.StFriend friend = null;
        bool isNotFirend = false;
        if (this.curMode == FriendView.Mode.CurrentFriend)
        {
            friend = GameManager.m_player.friendCurrent_box[index];
        }
        else if (this.curMode == FriendView.Mode.FriendRequest)
        {
            friend = GameManager.m_player.friendRequest_box[index];
        }
        else
        {
            // A helper is marked as not a friend when no entry in friendCurrent_box has the same
            // player_id. This check is a linear scan.
            friend = QuestMenu.helper_box[index];
            bool isFriend = false;

            foreach (CorrespondenceManager.StFriend friendIf in GameManager.m_player.friendCurrent_box)
            {
                if (friendIf.player_id == friend.player_id)
                {
                    isFriend = true;
                    break;
                }
            }

            isNotFirend = !isFriend;
        }
        target.GetComponent<FriendNode>().Init(friend, index, this.curMode, isNotFirend);
    }

    protected override void ActionForEmpty()
    {
        GameObject obj2 = UnityEngine.Object.Instantiate<GameObject>(this.textForEmpty);
        GameManager.AdjustForUI(obj2.transform, base.transform, default(Vector3), default(Vector3));
        UISprite component = obj2.transform.GetChild(0).GetComponent<UISprite>();
        // Request mode shows its own empty-state sprite, and every other mode shows the other one.
        component.spriteName = ((this.curMode == FriendView.Mode.FriendRequest) ? "020_91shinsei_moji_nothing" : "020_90nakama_moji_nothing");
    }
}

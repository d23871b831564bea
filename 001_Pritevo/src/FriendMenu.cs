/*
 * Drives the friend page. Each frame, MyUpdate maps GameManager.curDirectoryName to a sub-page and
 * brings the screen in line with it. It tears down panels that belong to other sub-pages and
 * builds the one that is needed: a FriendView list, a FriendView request list, or a
 * FriendSearchWindow. On entering the list or request sub-page, it first starts a friend-info
 * fetch on CorrespondenceManager. curSub and prevFrameSub are static, so all instances share them.
 * FriendSearchWindow calls StartFriendSearch, and the server result comes back through ShowFriend
 * as a confirm window.
 */
using System;
using System.Collections;
using Pritevo;
using Pritevo.Audio;
using Pritevo.Utility;
using UnityEngine;
using Debug = Pritevo.Utility.NotEditor.Debug;

public class FriendMenu : PageHundler
{
    /// <summary>
    /// AnalyzeSubPage picks one of these from the directory name. None means no friend sub-page,
    /// and MyUpdate then tears everything down.
    /// </summary>
    private enum Sub
    {
        List,
        Request,
        Search,
        None
    }

    [SerializeField]
    private FriendView friendViewPrefab;

    /// <summary>
    /// The list and request branches both assign this field, so it points to the FriendView built
    /// most recently.
    /// </summary>
    private FriendView friendView;

    [SerializeField]
    private GameObject viewContainerPrefab;

    /// <summary>
    /// The list and request containers share one prefab and one position. Each branch builds its
    /// own container only after the other's reference compares null.
    /// </summary>
    private ViewContainer viewContainerForList;

    private ViewContainer viewContainerForRequest;

    [SerializeField]
    private GameObject friendSearchWindowPrefab;

    private FriendSearchWindow friendSearchWindow;

    [SerializeField]
    private FriendNode friendNodePrefab;

    [SerializeField]
    private GameObject darkScreenPrefab;

    private DarkScreen darkScreen;

    [SerializeField]
    private ConfirmWindow windowPrefab;

    /// <summary>
    /// Being static, these values outlive any one instance. Awake resets curSub but leaves
    /// prevFrameSub as it was.
    /// </summary>
    private static Sub curSub = Sub.None;

    private static Sub prevFrameSub = Sub.None;

    /// <summary>
    /// Setting this forces one more friend-info fetch on the list or request sub-page. MyUpdate
    /// clears it as soon as the fetch starts.
    /// </summary>
    public bool needUpdateFriendInfo
    {
        get;
        set;
    }

    protected override void Awake()
    {
        base.Awake();
        curSub = Sub.None;
    }

    /// <summary>
    /// Called when the page is shown. It puts a dark screen at 0.5 alpha under the first child and
    /// starts tearing down any container left from an earlier visit, so MyUpdate builds fresh ones.
    /// </summary>
    protected void Init()
    {
        this.darkScreen = UnityEngine.Object.Instantiate<GameObject>(this.darkScreenPrefab).GetComponent<DarkScreen>();
        this.darkScreen.transform.SetParent(base.transform.GetChild(0).transform);
        this.darkScreen.transform.localPosition = Vector2.zero;
        this.darkScreen.m_alpha = 0.5f;

        if (this.viewContainerForRequest != null)
        {
            this.viewContainerForRequest.MoveAndDestroy(true, null);
        }
        if (this.viewContainerForList != null)
        {
            this.viewContainerForList.MoveAndDestroy(true, null);
        }
    }


    /// <summary>
    /// In the List, Search and Request branches, each step that starts a fetch or a teardown
    /// returns at once, so the new panel is built on a later frame. Example, going from Search to
    /// Request: frame 1 starts the fetch, frame 2 starts the search window's teardown, and a later
    /// frame builds the request container once the window compares null.
    /// </summary>
    public override void MyUpdate()
    {
        if (GameManager.corresponding)
        {
            return;
        }
        base.MyUpdate();
        FriendMenu.curSub = this.AnalyzeSubPage();
        // Checked again after base.MyUpdate and the analysis, so panel work is skipped if the flag
        // became set in between. curSub is still updated.
        if (GameManager.corresponding)
        {
            return;
        }
        switch (FriendMenu.curSub)
        {
            case Sub.List:
                // The fetch ends the frame, so prevFrameSub is set here, because the return skips
                // the assignment at the end.
                if ((FriendMenu.prevFrameSub != Sub.List) || this.needUpdateFriendInfo)
                {
                    base.StartCoroutine(GameObject.Find("Main Camera").GetComponent<CorrespondenceManager>().GetFriendInfo("default"));
                    this.needUpdateFriendInfo = false;
                    FriendMenu.prevFrameSub = FriendMenu.curSub;
                    return;
                }
                if (this.viewContainerForRequest != null)
                {
                    this.viewContainerForRequest.MoveAndDestroy(true, null);
                    return;
                }
                if (this.friendSearchWindow != null)
                {
                    this.friendSearchWindow.MoveAndDestroy(0f);
                    return;
                }
                if ((this.viewContainerForList == null))
                {
                    this.viewContainerForList = UnityEngine.Object.Instantiate<GameObject>(this.viewContainerPrefab).GetComponent<ViewContainer>();
                    this.viewContainerForList.transform.SetParent(base.transform.GetChild(0));
                    this.viewContainerForList.transform.localPosition = new Vector2(0f, 50f);
                    this.viewContainerForList.transform.localScale = Vector3.one;
                    this.friendView = UnityEngine.Object.Instantiate<FriendView>(this.friendViewPrefab).GetComponent<FriendView>();
                    this.friendView.transform.SetParent(this.viewContainerForList.transform);
                    this.friendView.transform.localPosition = Vector3.zero;
                    this.friendView.transform.localScale = Vector3.one;
                    // FriendView builds no rows until Init has run, so Init follows placement at
                    // once.
                    this.friendView.Init(FriendView.Mode.CurrentFriend);
                    this.viewContainerForList.MoveAndFit(0f);
                }
                break;
            case Sub.Search:
                if (this.viewContainerForList != null)
                {
                    this.viewContainerForList.MoveAndDestroy(true, null);
                    return;
                }
                if (this.viewContainerForRequest != null)
                {
                    this.viewContainerForRequest.MoveAndDestroy(true, null);
                    return;
                }
                if ((this.friendSearchWindow == null))
                {
                    this.friendSearchWindow = UnityEngine.Object.Instantiate<GameObject>(this.friendSearchWindowPrefab).GetComponent<FriendSearchWindow>();
                    // Unlike the containers, the search window hangs under menuRoot rather than
                    // the first child.
                    this.friendSearchWindow.transform.SetParent(base.menuRoot.transform);
                    this.friendSearchWindow.transform.localPosition = Vector2.zero;
                    this.friendSearchWindow.transform.localScale = Vector3.one;
                    this.friendSearchWindow.MoveAndFit(0f);
                }
                break;
            case Sub.Request:
                if ((FriendMenu.prevFrameSub != Sub.Request) || this.needUpdateFriendInfo)
                {
                    base.StartCoroutine(GameObject.Find("Main Camera").GetComponent<CorrespondenceManager>().GetFriendInfo("default"));
                    this.needUpdateFriendInfo = false;
                    FriendMenu.prevFrameSub = FriendMenu.curSub;
                    return;
                }
                if (this.friendSearchWindow != null)
                {
                    this.friendSearchWindow.MoveAndDestroy(0f);
                    return;
                }
                if (this.viewContainerForList != null)
                {
                    this.viewContainerForList.MoveAndDestroy(true, null);
                    return;
                }
                if ((this.viewContainerForRequest == null))
                {
                    this.viewContainerForRequest = UnityEngine.Object.Instantiate<GameObject>(this.viewContainerPrefab).GetComponent<ViewContainer>();
                    this.viewContainerForRequest.transform.SetParent(base.transform.GetChild(0));
                    this.viewContainerForRequest.transform.localPosition = new Vector2(0f, 50f);
                    this.viewContainerForRequest.transform.localScale = Vector3.one;
                    this.friendView = UnityEngine.Object.Instantiate<FriendView>(this.friendViewPrefab).GetComponent<FriendView>();
                    this.friendView.transform.SetParent(this.viewContainerForRequest.transform);
                    this.friendView.transform.localPosition = Vector3.zero;
                    this.friendView.transform.localScale = Vector3.one;
                    this.friendView.Init(FriendView.Mode.FriendRequest);
                    this.viewContainerForRequest.MoveAndFit(0f);
                }
                break;
            // Here the list teardown, the request teardown and the dark-screen fade do not return,
            // so they can all start in one frame. Only a live search window ends the frame early.
            case Sub.None:
                if (this.viewContainerForList != null)
                {
                    this.viewContainerForList.MoveAndDestroy(true, null);
                }
                if (this.viewContainerForRequest != null)
                {
                    this.viewContainerForRequest.MoveAndDestroy(true, null);
                }
                if (this.darkScreen != null)
                {
                    this.darkScreen.FadeInAndDelete(0.25f, 0.25f, true);
                }
                if (this.friendSearchWindow != null)
                {
                    this.friendSearchWindow.MoveAndDestroy(0f);
                    return;
                }
                break;
        }
        FriendMenu.prevFrameSub = FriendMenu.curSub;
    }

    protected override bool CheckDisplayFlag()
    {
        return (GameManager.cur_page == GameManager.PAGE.FRIEND);
    }

    /// <summary>
    /// When showing, this activates menuRoot and runs Init. When hiding, it moves the dark screen
    /// directly under this handler. The next MyUpdate that runs recomputes curSub from the
    /// directory name.
    /// </summary>
    protected override void ActivateContents(bool key)
    {
        if (key)
        {
            base.menuRoot.SetActive(key);
            FriendMenu.curSub = Sub.List;
            this.Init();
        }
        else
        {
            if (this.darkScreen != null)
            {
                this.darkScreen.transform.SetParent(base.transform);
            }
            FriendMenu.curSub = Sub.None;
        }
    }

    /// <summary>
    /// A confirm window is created in both cases. A null player or a player_id of 0 means not found
    /// and gets a plain message. Otherwise the window shows the player as a FriendNode and is set
    /// up as a SendFriendRequest dialog for that player_id.
    /// </summary>
    private void ShowFriend(CorrespondenceManager.StFriendPlayer_rv res)
    {

        var frend = res.player;
        ConfirmWindow confirmWindow = UnityEngine.Object.Instantiate<ConfirmWindow>(this.windowPrefab);
        if (frend != null && frend.player_id != 0)
        {
            Debug.LogFormat("仲間発見: {0} => {1}", frend.player_id, frend);

            confirmWindow.transform.GetChild(0).GetComponent<UISprite>().spriteName = "020_92nkensaku_window2_bg";

            // This relies on the ConfirmWindow prefab's child order: children 3 and 4 are placed
            // at x = -54 and x = +54, both at y = -60.
            confirmWindow.transform.GetChild(3).transform.localPosition = new Vector3(-54f, -60f);
            confirmWindow.transform.GetChild(4).transform.localPosition = new Vector3(54f, -60f);

            FriendNode component = UnityEngine.Object.Instantiate<FriendNode>(this.friendNodePrefab).GetComponent<FriendNode>();
            component.transform.SetParent(confirmWindow.transform.FindChild("ItemVisualPanel"));
            component.transform.localPosition = new Vector2(-28f, 16f);
            component.transform.localScale = new Vector3(0.9f, 0.9f, 1f);
            // In SearchFriend mode, FriendNode.UpdateInfo hides the yes, no and release buttons
            // and the friend icon.
            component.Init(frend, 0, FriendView.Mode.SearchFriend);
            confirmWindow.Init(0,frend.player_id,string.Empty,ConfirmWindow.Type.SendFriendRequest, "検索結果", 0, true, string.Empty, null, null, null);
        }
        else
        {
            Debug.Log("仲間が見つかりません。: " + res);
            confirmWindow.Init("該当するユーザーが見つかりませんでした。", "検索結果", true, 0, string.Empty);
        }
    }

    public IEnumerator StartFriendSearch(int searchID)
    {
        Debug.Log("StartFriendSearch: " + searchID);

        CorrespondenceManager.FriendRequest_send param = new CorrespondenceManager.FriendRequest_send();
        param.id = GameManager.m_player.data.id;
        param.player_id = searchID;
        // The inner coroutine runs on this menu, not on the calling search window, so it continues
        // if that window is destroyed.
        yield return base.StartCoroutine(
            GameObject.Find("Main Camera").GetComponent<CorrespondenceManager>().SearchPlayer(param,
                (CorrespondenceManager.StFriendPlayer_rv res) =>
                {
                    ShowFriend(res);
                }
            )
        );
    }

    /// <summary>
    /// "Friend" and "Friend_2" both give List. Any name not matched here gives None.
    /// </summary>
    private FriendMenu.Sub AnalyzeSubPage()
    {
        if ((GameManager.curDirectoryName.ToString() == "Friend") || (GameManager.curDirectoryName.ToString() == "Friend_2"))
        {
            return Sub.List;
        }
        if (GameManager.curDirectoryName.ToString() == "FriendSearch")
        {
            return Sub.Search;
        }
        if (GameManager.curDirectoryName.ToString() == "FriendRequest")
        {
            return Sub.Request;
        }
        return Sub.None;
    }
}

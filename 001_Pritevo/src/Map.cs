/*
 * Builds and drives the quest map: it places area icons and connecting lines from master data,
 * fades the map in and out, and in story mode keeps the leader's small unit character on the
 * current area every frame. Awake looks up scene objects by name, SetAreaIconForQuestMenu rebuilds
 * the icons, LateUpdate repositions the character, and Release hands the layer and draw queue back
 * to their defaults. Master-data positions are scaled by 0.4 into map space throughout.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Pritevo;
using DG.Tweening;

using Library_SpriteStudio;

public class Map : TweeningObject
{
    public bool moving = false;
    public bool appearing = false;
    public bool deleting = false;

    bool isMypage = false;

    // Render Order（隊長のチビキャラ）
    private AlwaysDefaultLayer _alwaysDefaultLayer;

    private Pritevo.Outgame.OutgameUnitView _unitView;
    private Script_SpriteStudio_DrawManagerView _drawManager;

    // StoryMap
    private bool isStoryMode = false;
    private QuestMenu _questMenu;

    public int charSymbol { get; set; }
    private UITexture tex;

    /// <summary>
    /// Last leader seen by StoryChara, kept so that the previous leader's character can be hidden
    /// when the deck leader changes.
    /// </summary>
    private General _oldGeneral;

    /// <summary>隊長のチビキャラがダメージを受けた時の演習キャラではマップ下になる可能性があるので手動で調整."</summary>
    public int RenderOffset = 6;

    /// <summary>隊長のチビキャラ演習キャラ選択時ではマップ下になる可能性があるので手動で調整.HD"</summary>
    public int RenderOffsetSelectHD = 6;

    [SerializeField]
    private AreaIcon areaIconPrefab;

    [SerializeField]
    private UITexture areaLinePrefab;

    private UIDragObject drag;

    private List<AreaIcon> _areaIcons = new List<AreaIcon> ();

    public List<AreaIcon> areaIcons
    {
        get { return this._areaIcons; }
    }

    private List<UITexture> _listLine = new List<UITexture> ();

    /// <summary>
    /// Converts a map symbol id to map-local space by scaling its master-data position by 0.4. An
    /// unknown id gives the origin.
    /// </summary>
    public static Vector3 GetAreaPos (int key)
    {
        Pritevo.MasterDataManager.MdMapsymbol mdMapsymbol = MasterDataManager.MasterData.mapsymbol.forSymbolId (key);

        if (mdMapsymbol == null)
            return Vector3.zero;

        return mdMapsymbol.pos * 0.4f;
    }

    private UITexture _land;
    /// <summary>
    /// Width of the land texture after its own horizontal scale; MapView uses it to clamp
    /// scrolling.
    /// </summary>
    public float GetMapSize ()
    {
        return _land.width * _land.transform.localScale.x;
    }

    protected override void Awake ()
    {
        moving = false;

        moveDuration = 1.0f;
        myEase = DG.Tweening.Ease.OutExpo;
        myEase2 = DG.Tweening.Ease.InBack;

        offset = new Vector3 (720, 0);
        tex = GetComponent<UITexture> ();
        drag = GetComponent<UIDragObject> ();
        // Each of these lookups needs the named object to exist in the scene when the map wakes.
        _questMenu = GameObject.Find ("QuestMenu").GetComponent<QuestMenu> ();
        isStoryMode = _questMenu._StoryMode;

        _land = transform.Find("land").gameObject.GetComponent<UITexture>();

        _alwaysDefaultLayer = GameObject.Find ("SS5_Unit").GetComponent<AlwaysDefaultLayer> ();
        _unitView = GameObject.Find ("UnitRoot").GetComponent<Pritevo.Outgame.OutgameUnitView> ();
        _drawManager = _unitView.transform.parent.gameObject.GetComponent<Script_SpriteStudio_DrawManagerView>();
    }

	protected override void Start ()
	{
		base.Start ();
		// Lets a drag on the map scroll the parent scroll view.
		UIDragScrollView v = this.GetComponent<UIDragScrollView> ();
		v.scrollView = this.transform.parent.GetComponent<UIScrollView> ();
	}

	public void SetAreaIconForQuestMenu(List<QuestMenu.RegionInfo> regions)
	{
		// Earlier icons and lines are destroyed first, so repeated calls rebuild the map instead
		// of adding to it.
		if (_areaIcons.Count > 0) {
			foreach (AreaIcon icon in _areaIcons) {
				Destroy (icon.gameObject);
			}
			_areaIcons.Clear ();
		}

		foreach (UITexture line in _listLine) {
			Destroy (line.gameObject);
		}
		_listLine.Clear ();

	    Pritevo.Utility.NotEditor.Debug.LogFormat("mapsymbol: {0}", MasterDataManager.MasterData.mapsymbol.count);
	    Pritevo.Utility.NotEditor.Debug.LogFormat("RegionInfo.Count: {0}", regions.Count);

	    for (var i=0; i < regions.Count; i++) {
		        // Each region is read through its first quest, so its quest list must not be
		        // empty. Regions without a map symbol are skipped.
		        QuestMenu.RegionInfo info = regions [i];

	            Pritevo.Utility.NotEditor.Debug.LogFormat("RegionInfo[{0}]: {1} ({2}), {3}", i, info.quests.Count, 
	  		      info.mdMapsymbol, info.quests[0].type);

		        Pritevo.MasterDataManager.MdMapsymbol symbol = info.mdMapsymbol;
		
		        if (symbol == null)
		                continue;

		        // A region counts as story if its first quest has a story entry, and that colors
		        // its connecting line.
		        AreaIcon icon = this.AddMapSymbol (symbol, info.quests[0].mdStory != null);
		        icon.progress = info.GetQuestProgress();
		        icon.ralmerex = info.GetRalmerexPiece();
		        icon.isNew = info.isNew();
		        icon.fukidashiEnabled = info.isNew();
		        // The countdown is shown only for time-limited regions, and timeLimit is truncated
		        // to a whole number.
		        if (info.withTimeLimit) {
		            icon.timeLimit = (int)info.timeLimit;
		            icon.timeEnabled = true;
		        }

		        _areaIcons.Add (icon);
	    }
	}

	private AreaIcon AddMapSymbol(Pritevo.MasterDataManager.MdMapsymbol symbol,  bool story = false)
	{
		AreaIcon icon = Instantiate(areaIconPrefab).GetComponent<AreaIcon>();
		GameManager.AdjustForUI(icon.transform, transform, Vector3.zero, Vector3.one * 0.5f);
	    icon.transform.localPosition = symbol.pos * 0.4f;
		icon.symbol_id = symbol.id;
		icon.symbol_type = symbol.symbol_type;
		icon.gameObject.name = "AreaIcon" + icon.symbol_id;
		UIDragScrollView drag = icon.gameObject.AddComponent<UIDragScrollView> ();
		drag.scrollView = this.transform.parent.GetComponent<UIScrollView> ();

		Pritevo.MasterDataManager.MdMapsymbol nextSymbol = symbol.prev_symbol;
		if (nextSymbol != null) {
			// The line anchors on the previous symbol's icon from _areaIcons, so the previous
			// region has to appear earlier in the regions list.
			AreaIcon nextIcon = _areaIcons.Find (delegate(AreaIcon tmp) {
				return tmp.symbol_id == symbol.prev_symbol.id;
			});

			float nextIconBottom = nextIcon.Bottom * 0.4f;
			float iconBottom = icon.Bottom * 0.4f;

			UITexture line = Instantiate (areaLinePrefab);
			line.gameObject.name = string.Format ("AreaLine{0}-{1}", symbol.id, nextSymbol.id);
			GameManager.AdjustForUI (line.transform, transform, Vector3.zero);

			Vector2 p = symbol.pos * 0.4f;
			p.y += iconBottom;
			Vector2 q = nextSymbol.pos * 0.4f;
			q.y += nextIconBottom;

			Vector2 vec = q - p;
			float angle = Mathf.Atan2 (vec.y, vec.x) * Mathf.Rad2Deg;

			float lineHeight = 7f;

			line.transform.localRotation = Quaternion.Euler (0f, 0f, angle);
			line.SetRect (p.x, p.y, vec.magnitude, lineHeight);
			if (story) {
				line.color = new Color (0f, 190f / 255f, 1f);
			}

			_listLine.Add (line);
		}

		return icon;
	}

    /// <summary>
    /// True if any quest is selectable; an empty list gives false.
    /// </summary>
    private bool AnyUnexplored(List<Quest> quest)
    {
        foreach (Quest q in quest)
        {
            if (q.isSelectable)
                return true;
        }

        return false;
    }

    /// <summary>
    /// True only when every quest is cleared; an empty list gives true.
    /// </summary>
    private bool ConquerAppered(List<Quest> quests)
    {
        foreach (Quest q in quests)
        {
            if (!q.isQuestCleared)
                return false;
        }

        return true;
    }

    /// <summary>
    /// True when an uncleared quest comes after at least one cleared quest. For example, [cleared,
    /// uncleared] gives true, while [uncleared, cleared] and an empty list give false.
    /// </summary>
    private bool QuestInTheIconIsCurrent(List<Quest> quests)
    {
        bool prevCleared = false;
        foreach (Quest q in quests)
        {
            if (!q.isQuestCleared)
            {
                if (prevCleared)
                    return true;
            }
            else
                prevCleared = true;
        }
        return false;
    }

    void LateUpdate()
    {
        StoryChara();
    }

	protected override void Update ()
	{
	    base.Update ();
	}

	public void FadeOutAndDestroy(float delay = 0)
	{
		// Blocks a second fade-out while one is running; the flag is cleared only in the
		// completion callbacks.
		if (deleting)
			return;

		deleting = true;
		Pritevo.Utility.NotEditor.Debug.Log("FadeOutAndDestroy");

        // In story mode this hides the leader character and turns story mode off so StoryChara
        // stops moving it. The quest menu's dark-screen fade then finishes the teardown.
        if (isStoryMode)
        {
            Deck deck = GameManager.m_player.curDeck;
            General general = deck.GetGeneral(0);
            HideChibiChara(general);

            isStoryMode = false;
		    QuestMenu menu = GameObject.Find("QuestMenu").GetComponent<QuestMenu>();

            Release();

		    menu.StartDarkScreenFadeOutAndDelete(() => {
                if (_unitView != null
                 && general != null
                 && _unitView.unitViewOne.Count > 0
                 && general.unit_data.unit_id != 0
                 && _unitView.unitViewOne.ContainsKey(general.unit_data.unit_id)) {
                    Pritevo.Ingame.OutgameUnitViewOne unitOne = _unitView.unitViewOne[general.unit_data.unit_id];
                    if ( unitOne.unitOne != null) {
                        // 画面外を指定
                        unitOne.unitOne.transform.localPosition = new Vector3(-4.4f, -100f, 0.4f);
                    }
                }
                
			    deleting = false;

			    // A MapView parent is destroyed too, which also removes this map as its child.
			    if (transform.parent.name.Contains("MapView"))
				    Destroy(transform.parent.gameObject);

			    Destroy(gameObject);
            }, _unitView);
        }
        else
        {
            Release();

		    // Outside story mode, the texture alpha fades to zero over half a second after the
		    // given delay.
		    DOTween.To(() => tex.alpha, (x) => tex.alpha = x, 0f, 0.5f)
			    .SetDelay(delay)
			    .OnComplete(() => {
                    UpdateOffsetDrawQue(3000);

				    deleting = false;

				    if (transform.parent.name.Contains("MapView"))
					    Destroy(transform.parent.gameObject);

				    Destroy(gameObject);
			    });
        }
	}

	public void FadeInAndFit(float delay = 0)
	{
		if (appearing)
			return;

        // Moves the unit layer to UI while the map is shown; Release puts it back to Default.
        _alwaysDefaultLayer.SetLayer("UI");
        appearing = true;
        Pritevo.Utility.NotEditor.Debug.Log("FadeInAndFit");

		tex.alpha = 0f;
		DOTween.To(() => tex.alpha, (x) => tex.alpha = x, 1f, 0.5f)
			.SetDelay(delay)
			.OnComplete(() => {
			Pritevo.Utility.NotEditor.Debug.Log("マップ表示完了");
			appearing = false;
		});
	}

	protected override void OnCompleteFit()
	{
		moving = false;
	}

    /// <summary>
    /// Runs only in story mode. It places the current deck leader at the charSymbol area, dividing
    /// map space by 30 to get unit space and lifting the character by half the icon bottom. For
    /// example, area (300,150), parent (-300,0) and an icon bottom of 40 give (0, 5.67).
    /// </summary>
    private void StoryChara()
    {
        if (!isStoryMode)
            return;

        Deck deck = GameManager.m_player.curDeck;

        if (_unitView != null)
        {
            var icon = _areaIcons.Find(delegate(AreaIcon tmp) {
                return tmp.symbol_id == charSymbol;
            });
            Vector3 pos = (GetAreaPos(charSymbol) + transform.parent.localPosition) * 1.0f / 30.0f;
            if (icon != null) {
                pos.y += icon.Bottom * 0.5f * 1f / 30;
            }

            var general = deck.GetGeneral(0);

            // Compared as object references, so any equality operator on General is bypassed. The
            // old leader's character is hidden before the switch.
            if ((object)_oldGeneral != (object)general) {
                if (_oldGeneral != null) {
                    HideChibiChara(_oldGeneral);
                }
                _oldGeneral = general;
            }

            if (general != null && general.unit_data.unit_id != 0)
            {
                _unitView.setPosition(general.unit_data.unit_id, Vector3.zero, pos);

                // Restarts Idle only when another animation is playing, so Idle is not restarted
                // every frame.
                if (_unitView.unitViewOne.ContainsKey(general.unit_data.unit_id)
                    && _unitView.unitViewOne.Count > 0
                    && _unitView.unitViewOne[general.unit_data.unit_id].unitOne.animeNow != "Idle") {
                    _unitView.playAnime(general.unit_data.unit_id, "Idle");
                }
            }

            // During cut scenes the draw queue offset drops to zero and the leader is hidden.
            // Otherwise one of the two public offsets applies, with a separate value while a
            // helper or deck is being chosen.
            if (_questMenu.IsCutScene)
            {
                UpdateOffsetDrawQue(0);
                HideChibiChara(general);    //隊長がカットシーンに入る時にチビキャラを隠す対応
            }
            else
            {
                int renderOffset;
                if (_questMenu.IsChooseHelperOrDeck()) renderOffset = RenderOffsetSelectHD;
                else renderOffset = RenderOffset;

                UpdateOffsetDrawQue(renderOffset);
            }
        }
    }

    /// <summary>
    /// Stores the offset on the draw manager and reapplies the render queue from its base kind plus
    /// that offset.
    /// </summary>
    private void UpdateOffsetDrawQue(int offset)
    {
        _drawManager.OffsetDrawQueue = offset;
        var drawManager = _drawManager.ArrayListMeshDraw;
        drawManager.RenderQueueSet(_drawManager.KindRenderQueueBase, _drawManager.OffsetDrawQueue);
    }

    private void HideChibiChara(General general)
    {
        if (_unitView != null
            && general != null
            && general.unit_data.unit_id != 0
            && _unitView.unitViewOne.Count > 0
            && _unitView.unitViewOne.ContainsKey(general.unit_data.unit_id)) {
            Pritevo.Ingame.OutgameUnitViewOne unitOne = _unitView.unitViewOne[general.unit_data.unit_id];
            unitOne.hide();
        }
    }

    /// <summary>
    /// Restores the Default layer and a draw-queue offset of 3000. MapView also calls this before
    /// it slides away.
    /// </summary>
    public void Release()
    {
        _alwaysDefaultLayer.SetLayer("Default");
        UpdateOffsetDrawQue(3000);
    }

    public void SetStoryMapBG (int id)
	{
		StartCoroutine (load(id));
	}

	/// <summary>
	/// Runs the loader as a nested coroutine, then reads its last yielded value. After a failed
	/// load that value is not a Texture2D, so the land texture is set to null.
	/// </summary>
	private IEnumerator load(int id) {
		Pritevo.MasterDataManager.MdScenario scenario = MasterDataManager.MasterData.scenario.forScenarioId(id);
		System.Collections.IEnumerator loadTex = loadStoryMapBG (scenario.map_asset_name);
		yield return StartCoroutine (loadTex);

		Texture2D tex = loadTex.Current as Texture2D;
		_land.mainTexture = tex;
	}

    void OnDestroy()
    {
        _land.mainTexture = null;
    }

	private IEnumerator loadStoryMapBG (string fileName) {
		Texture2D storyBG = null;	// ストーリー画像

		// The forced spinner flag is set during the load and cleared on every exit path.
		CorrespondenceDisplay.isForceDispSpin = true;
		var imageLoadRequest = AssetBundleManager.LoadAssetAsync("outgamestory", fileName, typeof(Texture2D), false);
		if (imageLoadRequest == null) {
			Pritevo.Utility.NotEditor.Debug.LogError(fileName + "(AssetBundleLoadAssetOperation) がロードできない");
			CorrespondenceDisplay.isForceDispSpin = false;
			yield break;
		}
		yield return StartCoroutine(imageLoadRequest);
		storyBG = imageLoadRequest.GetAsset<Texture2D>();
		if (storyBG == null) {
			Pritevo.Utility.NotEditor.Debug.LogError(fileName + "(sprite) がロードできない");
			CorrespondenceDisplay.isForceDispSpin = false;
			AssetBundleManager.UnloadAssetBundle("outgamestory", false);
			yield break;
		}
		CorrespondenceDisplay.isForceDispSpin = false;
		AssetBundleManager.UnloadAssetBundle("outgamestory", false);
		// The texture is yielded last so the caller can read it from Current.
		yield return storyBG;
	}
}

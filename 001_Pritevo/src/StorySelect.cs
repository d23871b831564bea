/*
 * Story picker screen. Once the parent container has finished moving, it builds one thumbnail per
 * listed story, loads each thumbnail's picture from the outgamestory bundle, adds left and right
 * arrows and fades the panel in. Centering a thumbnail updates the arrows and plays a sound.
 * Pressing one calls Press, which passes the index it receives to QuestMenu and fades out; after
 * that IsStorySelectEnd becomes true. The arrows step through _sublist in the order the thumbnails
 * were created.
 */
using System;
using UnityEngine;
using System.Collections;
using Pritevo.MasterDataManager;
using System.Collections.Generic;
using Pritevo.Audio;
using Pritevo.Utility;

public class StorySelect : MonoBehaviour {

    const float _XOFFSET = 127f;

    UITexture _BGTexture;
    UIPanel _Panel;
    QuestMenu _QuestMenu;
    bool _loadError;

    //矢印の左右パラメタ.
    [SerializeField]
    private GameObject _arrowsPrefab;
    private GameObject _arrows;
    private UIButton _leftArrow, _rightArrow;

    private GameObject _lastCenter;

    private ViewContainer _preantContainer;
    private ViewContainer _selectContainer;

    private GameObject _selectSubPrefab;
    private UIScrollView _scrollView;   //ClampContentを使いたかった。.

    /// <summary>
    /// Starts false and is set only when fadeOut reaches zero alpha.
    /// </summary>
    public bool IsStorySelectEnd { get; private set; }

    /// <summary>
    /// Thumbnails in creation order; positions in this list are what currentIndex returns and
    /// SetCenter takes.
    /// </summary>
    private List<StorySelectSub> _sublist = new List<StorySelectSub>();


    //-----------------------------------------.
    //準備
    //-----------------------------------------.
    private void Awake () 
	{
        _Panel = GetComponent<UIPanel>();
        // Starts invisible; fadeIn raises the alpha once setup has built the list.
        _Panel.alpha = 0.0f;
        Transform BG = transform.Find("BG");
        _BGTexture = BG.GetComponent<UITexture>();
    }

    void Start() 
	{
        // The parent must have a ViewContainer, because setup waits on its NowMoving before
        // building anything.
        _preantContainer = transform.parent.GetComponent<ViewContainer>();
        _selectContainer = transform.Find("ViewContainer").GetComponent<ViewContainer>();
        // setup runs up to its first yield here, before the lines below execute.
        StartCoroutine(setup());
        transform.localScale = Vector3.one;
        _scrollView = GetComponentInChildren<UIScrollView>();
        GameObject QuestMenu = GameObject.Find("QuestMenu");
        if (QuestMenu != null)
        {
            _QuestMenu = QuestMenu.GetComponent<QuestMenu>();
        }
    }


    /// <summary>
    /// index is the first entry of a pair in the full scenario table, and index+1 is the entry
    /// whose id CheckActiveStory tests. Example: setup's ScenIndex 2 gives entries 5 and 6.
    /// </summary>
    IEnumerator loadasset(int index, StorySelectSub sub)
    {
        MdScenario scenario = MasterData.scenario[index];
        MdScenario scenarioH = MasterData.scenario[index + 1];
        // A null second entry ends the coroutine before the thumbnail is initialized.
        if(scenarioH == null)
        {
            Debug.Log("ストーリーのハード設定がありません。");
            yield break;
        }
        IEnumerator loadTex = LoadStoryTexture(scenario.geki_asset_name);
        yield return StartCoroutine(loadTex);
        // Current holds the last value LoadStoryTexture yielded, which is the loaded texture on
        // success.
        Texture2D tex = loadTex.Current as Texture2D;
        bool ok = _QuestMenu.CheckActiveStory(scenarioH.id);
        sub.Init(tex, scenario.id, ok, Press);
        sub.transform.localScale = Vector3.one * 0.4f;
    }

    //----------------------------------.
    //ストーリー選択のサムネイル設置
    //----------------------------------.
    IEnumerator loadStoryPrefab(string fileName)
    {
        // Polls every frame until the load finishes; a missing prefab leaves _selectSubPrefab
        // null.
        ResourceRequest req = Resources.LoadAsync("Prefab/OutgameStory/" + fileName);
        while(!req.isDone) {
            yield return null;
        }
        // Shared with setup, which reads it right after this coroutine ends; each call replaces
        // the previous prefab.
        _selectSubPrefab = req.asset as GameObject;
    }

    IEnumerator setup()
    {
        yield return StartCoroutine(_preantContainer.NowMoving());

        // Counts the scenarios that pass the first filter, whether they are shown or not, so it
        // keeps each story's position in the full table.
        int ScenIndex = 0;

        foreach (MdScenario scenario in MasterData.scenario) 
		{
            // Only scenario_type 0 is listed. An access condition whose ToInt is -1 excludes the
            // scenario without advancing ScenIndex.
            if (scenario.scenario_type != 0 ||
                (string.IsNullOrEmpty(scenario.sAccessCondition) == false && scenario.sAccessCondition.ToInt() == -1))
            {
                continue;
            }

            List<CorrespondenceManager.StoryEnable> list = GameManager.m_player.m_CorrespondenceManager.StoryEnableList;
            CorrespondenceManager.StoryEnable tmp = list.Find(t => t.story_id == scenario.story_id);
            // Stories without a StoryEnable entry are skipped but still advance ScenIndex.
            if (tmp == null)
            {   // 表示するコンテンツがない
                ++ScenIndex;
                continue;
            }
            
            IEnumerator loadPrefab = loadStoryPrefab(scenario.thum_asset_name);
            // Prefabs load one at a time, because each instantiation reads the shared
            // _selectSubPrefab.
            yield return StartCoroutine(loadPrefab);

            StorySelectSub sub = this.InstantiatePrefab(_selectSubPrefab, _selectContainer.transform).GetComponent<StorySelectSub>();
            // The texture load is not awaited, so thumbnails can be initialized after the arrows
            // appear and the fade starts.
            StartCoroutine(loadasset(ScenIndex * 2 + 1, sub));
            _sublist.Add(sub);
            ++ScenIndex;
        }

        _arrows = (GameObject)Instantiate(_arrowsPrefab);
        _arrows.transform.SetParent(_selectContainer.transform);
        _arrows.transform.localScale = Vector3.one;
        // The arrow prefab must have children named LeftButton and RightButton.
        _leftArrow = _arrows.transform.Find("LeftButton").GetComponent<UIButton>();
        _rightArrow = _arrows.transform.Find("RightButton").GetComponent<UIButton>();

        StartCoroutine(fadeIn());
        AssetBundleManager.UnloadAssetBundle("outgamestory", false);

    }

    IEnumerator fadeIn()
    {
        // Adds 0.1 per frame, so the fade takes about ten frames whatever the frame rate.
        while(_Panel.alpha < 1.0f)
        {
            yield return null;
            _Panel.alpha += 0.1f;
        }
    }

    IEnumerator fadeOut()
    {
        while(_Panel.alpha > 0.0f)
        {
            yield return null;
            _Panel.alpha -= 0.1f;
        }
        IsStorySelectEnd = true;
    }

    private int currentIndex
    {
        get
        {
            // Linear search for the centered object. With three thumbnails and the second centered
            // it returns 1. If nothing matches it returns _sublist.Count.
            UICenterOnChild center = _selectContainer.GetComponent<UICenterOnChild>();
            GameObject centeredObject = center.centeredObject;
            int i = 0;
            foreach(StorySelectSub sub in _sublist)
            {
                if(sub.gameObject == centeredObject)
                {
                    break;
                }
                i++;
            }
            return i;
        }
    }

    /// <param name="index">ストーリーのindex</param>
    private void Press(int index)
    {
        AudioManager.Instance.playSE(FileName.se["accept"], 0.2f);
        _QuestMenu.SelectedStory(index);
        StartCoroutine(fadeOut());
    }

    private void SetCenter(int index)
    {
        // Out-of-range requests, such as stepping left from the first thumbnail, are dropped.
        if(index < 0 || index >= _sublist.Count)
        {
            return;
        }
        UICenterOnChild center = _selectContainer.GetComponent<UICenterOnChild>();
        StorySelectSub sub = _sublist[index];
        center.CenterOn(sub.gameObject.transform);
    }
    private void OnCenter(GameObject centeredObject)
    {
        // Reacts only when the centered object changes, so a repeated notice for the same
        // thumbnail plays no sound. The left arrow hides on the first thumbnail and the right one
        // on the last, so with a single thumbnail both hide.
        if(centeredObject != _lastCenter)
        {
            Debug.Log("OnCenter: " + centeredObject);
            AudioManager.Instance.playSE(FileName.se["selectCountry"]);
            _lastCenter = centeredObject;
            _leftArrow.gameObject.SetActive(currentIndex != 0);
            _rightArrow.gameObject.SetActive(currentIndex != _sublist.Count - 1);
        }
    }

    private void OnLeftArrow()
    {
        Debug.Log("OnLeftArrow");
        SetCenter(currentIndex - 1);
    }

    private void OnRightArrow()
    {
        Debug.Log("OnRightArrow");
        SetCenter(currentIndex + 1);
    }

    /// <summary>
    /// Loads one texture from the outgamestory bundle and keeps
    /// CorrespondenceDisplay.isForceDispSpin true while it does; every exit path sets it back to
    /// false. On failure it sets _loadError and yields no texture.
    /// </summary>
    IEnumerator LoadStoryTexture(string fileName)
    {
        Texture2D loadSprite = null;
        CorrespondenceDisplay.isForceDispSpin = true;
        AssetBundleLoadAssetOperation imageLoadRequest = AssetBundleManager.LoadAssetAsync("outgamestory", fileName, typeof(Texture2D), false);

        if (imageLoadRequest == null)
        {
            Debug.LogError(fileName + "(AssetBundleLoadAssetOperation) がロードできない");
            _loadError = true;
            CorrespondenceDisplay.isForceDispSpin = false;
            yield break;
        }
        yield return StartCoroutine(imageLoadRequest);
        
        loadSprite = imageLoadRequest.GetAsset < Texture2D>();
        
        if (loadSprite == null)
        {
            Debug.LogError(fileName + "(sprite) がロードできない");
            _loadError = true;
            CorrespondenceDisplay.isForceDispSpin = false;

            AssetBundleManager.UnloadAssetBundle("outgamestory", false);
            
            yield break;
        }
        
        CorrespondenceDisplay.isForceDispSpin = false;
        AssetBundleManager.UnloadAssetBundle("outgamestory", false);
        yield return loadSprite;
    }

    void OnDestroy()
    {
        // Destroy is given the StorySelectSub component, so that component is what gets removed
        // from each thumbnail.
        foreach(StorySelectSub sub in _sublist)
        {
            Destroy(sub);
        }
        _sublist.Clear();
        _selectSubPrefab = null;
        _BGTexture.mainTexture = null;
        _BGTexture = null;
        transform.SetParent(null);
    }
}

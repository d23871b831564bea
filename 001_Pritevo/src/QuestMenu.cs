using DG.Tweening;
using Pritevo;
using Pritevo.Audio;
using Pritevo.MasterDataManager;
using Pritevo.Outgame;
using Pritevo.Utility;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using System;

public class QuestMenu : PageHundler
{
	private const float MAP_SCALE = 1.0f;
	private const float INDICATOR_SCALE = 0.7f;
	[SerializeField]
	GameObject mapPrefab;
	[SerializeField]
	GameObject mapStoryPrefab;

	private Map map;

	[SerializeField]
	GameObject mapViewPrefab;

	private MapView mapView;
	
	private UIScrollView mapScroll;

	[SerializeField]
	private GameObject arrowPrefab;

	Vector3 offsetArrow = new Vector3(-3f, 25f, 0f);
	GameObject arrowPosLocal;

	[SerializeField]
	private GameObject darkScreenPrefab;

	DarkScreen darkScreen;
	DarkScreen darkScreenForDetail;

	[SerializeField]
	private GameObject detailPrefab;
	
	DetailWindow detail;

	[SerializeField]
	private GameObject friendViewPrefab;

	FriendView friendView;

	[SerializeField]
	private GameObject deckViewPrefab;

	DeckView deckView;

	[SerializeField]
	private GameObject battleIconPrefab;

	BattleIcon battleIcon;

	[SerializeField]
	private GameObject rankingViewPrefab;

	RankingView rankingView;


	[SerializeField]
	private GameObject tableViewPrefab;

	TableView tableView;

	//汎用テーブルビュー用
	[SerializeField]
	private GameObject generalDetailWindowPrefab;

	GeneralDetailWindow generalDetailWindow;

	int currentGeneralSelection = -1;

	[SerializeField]
	private GameObject viewContainerPrefab;

	ViewContainer viewContainerForRanking;
	ViewContainer viewContainerForDeck;
	ViewContainer viewContainerForHelper;
	ViewContainer viewContainerForGeneral;
	ViewContainer viewContainerForSort;
    ViewContainer viewContainerForStory;
	[SerializeField]
	private GameObject sortViewPrefab;
	SortView sortView;

	[SerializeField]
	private GameObject charaImagePrefab;

	private CharaImageOutgame charaImage;

	[SerializeField]
	GameObject window;

	bool helperDataIsLoaded;

	Quest m_quest;

	[SerializeField]
	private TabView tabView;

	[SerializeField]
	private GameObject tabBG;

	[SerializeField]
	private GameObject tabindicator;

	[SerializeField]
	private GameManager gameManager;

	[SerializeField]
	private CorrespondenceManager correspondenceManager;

	[SerializeField]
	private Transform announceLayer;

	[SerializeField]
	private Transform darkScreenLayer2;

	[SerializeField]
	private Transform darkScreenLayer3;

	List<RegionInfo> regions = new List<RegionInfo>();

	public static List<CorrespondenceManager.StFriend> helper_box = new List<CorrespondenceManager.StFriend>();
	public static List<CorrespondenceManager.StPlayer> ranking_all = new List<CorrespondenceManager.StPlayer>();
	public static List<CorrespondenceManager.StPlayer> ranking_friend = new List<CorrespondenceManager.StPlayer>();
	public static int myrank = 0;

	public static Sub curSub = Sub.Root;

	public  enum Sub
	{
		Scenario_regionSelect,
		Scenario_questSelect,
		Conquer,
		Ranking,
		Explore,
		SelectGeneral,
		Root,
		ChooseHelper_quest,
		ChooseHelper_conquer,
		ChooseHelper_unexplored,
		ChooseDeck_quest,
		ChooseDeck_conquer,
		ChooseDeck_unexplored,
		Deck,
        Story,//ストーリー遠征
        StorySelect,
        None,

    }

	bool startingWar = false;
	bool scenarioStatusLoaded = false;

    TabNode conquerButton;
	TabNode exploreButton;
	TabNode templeButton;

	List<Quest> quest_enable = new List<Quest>();
    List<Quest> story_enable = new List<Quest>();
    List<Quest> conquers = new List<Quest>();
	List<Quest> unexplored = new List<Quest>();
    List<Quest> temple = new List<Quest>();

    public class RegionInfo
	{
		public List<Quest> quests { get; set; }
		public List<Quest> conquers { get; set; }
		public List<Quest> unexplored { get; set; }

		public RegionInfo()
		{
			quests = new List<Quest>();
			conquers = new List<Quest>();
			unexplored = new List<Quest>();
		}

		public int symbol_id { get; set; }
		public MdMapsymbol mdMapsymbol;

		public bool withTimeLimit = false;
		public ExpireTime timeLimit = default(ExpireTime);

		public int GetQuestProgress()
		{
            int questnum = 0;
            if(quests[0].mdQuest != null)
            {
                questnum = MasterData.quest.forSymbolId(symbol_id).Count;
            }
            else
            {
                questnum = MasterData.story.forSymbolId(symbol_id).Count;
            }

            var numerator = quests.FindAll(q=>q.isQuestCleared).Count;
			var progress = 100f *  numerator / questnum;
			NotEditor.Debug.LogFormat("GetQuestProgress: {0}/{1}, {2}, {3}%", numerator, questnum, quests.Count, progress);
			return (int)Mathf.Floor(progress);
		}

        //ハルナのかけらの獲得可能数
        public int GetRalmerexPiece()
        {
            var questclear = quests.FindAll(q => q.isQuestCleared);
            var missionclear1 = quests.FindAll(q => q.isMission1Cleared);
            var missionclear2 = quests.FindAll(q => q.isMission2Cleared);
            var missionclear3 = quests.FindAll(q => q.isMission3Cleared);
            int clearQuestRalmerex = 0;
            int clearMissionRalmerex = 0;

            if (quests != null && quests[0].mdStory != null)
            {
                questclear.ForEach(q => clearQuestRalmerex += q.mdStory.ralmerex);
                missionclear1.ForEach(q => clearMissionRalmerex += q.mdStory.mdMission1.reward == 1 ? q.mdStory.mdMission1.reward_param : 0);
                missionclear2.ForEach(q => clearMissionRalmerex += q.mdStory.mdMission2.reward == 1 ? q.mdStory.mdMission2.reward_param : 0);
                missionclear3.ForEach(q => clearMissionRalmerex += q.mdStory.mdMission3.reward == 1 ? q.mdStory.mdMission3.reward_param : 0);


                int questRalmerex = 0;
                var q_enable = quests[0].type == Quest.Type.Scenario ?
                    MasterData.story.forSymbolId(symbol_id) :
                    quests.ConvertAll(q => q.mdStory);

                q_enable.ForEach(q => questRalmerex += q.ralmerex);

                var m_enable1 = q_enable.ConvertAll(q => q.mdMission1).FindAll(m => m != null && m.reward == 1);
                var m_enable2 = q_enable.ConvertAll(q => q.mdMission2).FindAll(m => m != null && m.reward == 1);
                var m_enable3 = q_enable.ConvertAll(q => q.mdMission3).FindAll(m => m != null && m.reward == 1);
                int missionRalmerex = 0;
                m_enable1.ForEach(m => missionRalmerex += m.reward_param);
                m_enable2.ForEach(m => missionRalmerex += m.reward_param);
                m_enable3.ForEach(m => missionRalmerex += m.reward_param);

                NotEditor.Debug.LogFormat("GetRalmerexPiece[{0}]: {1} => {2}/{3}, {4}/{5}/{6} => {7}/{8}",
            symbol_id, q_enable.Count, clearQuestRalmerex, questRalmerex, m_enable1.Count, m_enable2.Count, m_enable3.Count, clearMissionRalmerex, missionRalmerex);
                return -clearQuestRalmerex + questRalmerex + -clearMissionRalmerex + missionRalmerex;
            }
            else
            {
                questclear.ForEach(q => clearQuestRalmerex += q.mdQuest.ralmerex);
                missionclear1.ForEach(q => clearMissionRalmerex += q.mdQuest.mdMission1.reward == 1 ? q.mdQuest.mdMission1.reward_param : 0);
                missionclear2.ForEach(q => clearMissionRalmerex += q.mdQuest.mdMission2.reward == 1 ? q.mdQuest.mdMission2.reward_param : 0);
                missionclear3.ForEach(q => clearMissionRalmerex += q.mdQuest.mdMission3.reward == 1 ? q.mdQuest.mdMission3.reward_param : 0);

                int questRalmerex = 0;
                var q_enable = quests[0].type == Quest.Type.Scenario ?
                    MasterData.quest.forSymbolId(symbol_id) :
                    quests.ConvertAll(q => q.mdQuest);

                q_enable.ForEach(q => questRalmerex += q.ralmerex);

                var m_enable1 = q_enable.ConvertAll(q => q.mdMission1).FindAll(m => m != null && m.reward == 1);
                var m_enable2 = q_enable.ConvertAll(q => q.mdMission2).FindAll(m => m != null && m.reward == 1);
                var m_enable3 = q_enable.ConvertAll(q => q.mdMission3).FindAll(m => m != null && m.reward == 1);
                int missionRalmerex = 0;
                m_enable1.ForEach(m => missionRalmerex += m.reward_param);
                m_enable2.ForEach(m => missionRalmerex += m.reward_param);
                m_enable3.ForEach(m => missionRalmerex += m.reward_param);

                NotEditor.Debug.LogFormat("GetRalmerexPiece[{0}]: {1} => {2}/{3}, {4}/{5}/{6} => {7}/{8}",
                    symbol_id, q_enable.Count, clearQuestRalmerex, questRalmerex, m_enable1.Count, m_enable2.Count, m_enable3.Count, clearMissionRalmerex, missionRalmerex);
                return -clearQuestRalmerex + questRalmerex +  -clearMissionRalmerex + missionRalmerex;
            }
        }

        public bool isNew()
        {
            var tmp = quests.Find(q => q.isNew);
            if (tmp != null)
                return true;
            else
                return false;
        }

		public int lastQuestIndex
		{
			get
			{
				return quests.Count - 1;
			}
		}

		public Quest lastQuest
		{
			get
			{
				if(quests.Count > 0)
					return quests[lastQuestIndex];

				NotEditor.Debug.LogWarning("最新のクエストが見つかりません。: " +  symbol_id);
				
				return null;
			}
		}
	}

	private class MapPosAndLimit
	{
		public int symbol_id { get; set; }
		public int limit { get; set; }
	}

	QuestSelection curQuestSelection = new QuestSelection();

	public struct QuestSelection
	{
		public int region;
		public int quest;

		public int conquer;
		public int unexplored;

		public override string ToString()
		{
			return string.Format("QuestSelection[region={0}, quest={1}, conquer={2}, unexplored={3}]",
				region, quest, conquer, unexplored);
		}
	}

	bool WithConquer
	{
		get
		{
			return conquers.Count > 0;
		}
	}

	bool WithExplore
	{
		get
		{
			return unexplored.Count > 0;
		}
	}

	bool WithTemple
	{
		get
		{
			return temple.Count > 0;
		}
	}


    bool WithLimitTime
	{
		get
		{
			return (WithConquer || WithExplore);
		}
	}
    public bool IsStoryMode
    {
        get
        {
            return _StoryMode;
        }
    }
    public bool IsCutScene { get; set; }

    protected override void Start()
	{
		base.Start();
		menuRoot.SetActive(false);

		curRankingMode = RankingViewMode.Friend;
		helperDataIsLoaded = false;

        tabBackBase = GameObject.Find("TabBackBase");
    }

	public bool IsQuestDetailWindow()
	{
		return detail != null;
	}

	public DetailWindow GetDetailWindow()
	{
		return detail;
	}

	void SetCampaignEnable()
	{		
		bool b1 = GameManager.m_player.takarabako_bairitsu != 0;
		bool b2 = GameManager.curDirectoryName.ToString() == "Quest" && detail == null;
		campaignPlate.SetActive(b1 && b2);
	}

	[SerializeField]
	GameObject campaignPlate;

    [SerializeField]
    public GameObject itemDetailWindowPrefab;

    void SetStoryEnable()
    {
        bool b2 = GameManager.curDirectoryName.ToString() == "StorySelect";
        StoryPlate.SetActive(IsStoryMode && b2);
    }

    [SerializeField]
    GameObject StoryPlate;

    GameObject StorySelectPrefab;
    StorySelect StorySelect;

    Coroutine loadPrefab;

    public void SelectedStory()
    {
        _StoryMode = true;
    }

    public override void MyUpdate()
	{
		SetCampaignEnable();

        SetStoryEnable();

        if (mapScroll != null && detail != null)
		{
			if (mapScroll.isDragging || forceScroll)
			{
				NotEditor.Debug.LogFormat("detail.MoveAndDestroy: {0}, {1}", mapScroll.isDragging, forceScroll);

				detail.MoveAndDestroy(true);
                if (IsStoryMode)
                {
                    GameManager.curDirectoryName = new StringBuilder("StorySelect");
                }
                else
                {
                    GameManager.curDirectoryName = new StringBuilder("Quest");
                }
                forceScroll = false;
				return;
			}
		}

		curSub = AnalyzeSubPage();
		base.MyUpdate();

		switch (curSub)
		{
			case Sub.Scenario_regionSelect:
				if (detail != null)
				{
					detail.MoveAndDestroy(true);
					return;
				}

				if (darkScreen != null)
				{
					darkScreen.FadeInAndDelete();
				}

				break;

			case Sub.Scenario_questSelect:
			case Sub.Conquer:

				if (viewContainerForHelper != null)
				{
					viewContainerForHelper.MoveAndDestroy(true);
					helperDataIsLoaded = false;
					GameManager.selectedHelper = null;
					return;
				}

				if (darkScreen != null)
				{
					darkScreen.FadeInAndDelete();
				}

				if (mapView != null && !mapView.gameObject.activeInHierarchy)
				{
					mapView.gameObject.SetActive(true);
				}
			
				
				var quest = curQuestSelection.region != -1 && curQuestSelection.quest >= 0 ?
					regions[curQuestSelection.region].quests[curQuestSelection.quest] : m_quest;
				if (quest == null)
				{
					break;
				}

				if (detail == null && curQuestSelection.region != -1)
				{
					detail = Instantiate(detailPrefab).GetComponent<DetailWindow>();
					GameManager.AdjustForUI(detail.transform, darkScreenLayer3);

					detail.MoveAndFit(true);
					detail.UpdateStatus(quest);
				}

				if (quest.IsConquer)
				{
					if (quest.quest_toubatsu == null)
					{
						NotEditor.Debug.LogWarning("討伐戦のマスターデータが見つかりません。: " + quest.mdQuest.id);
					}
					else if (charaImage == null)
					{
						charaImage = Instantiate(charaImagePrefab).GetComponent<CharaImageOutgame>();
						GameManager.AdjustForUI(charaImage.transform, darkScreenLayer2, new Vector3(0f, -20f));
						charaImage.SetImage(quest.quest_toubatsu.illust_name, string.Empty, true);
						charaImage.SetOffset(new Vector3(-350f, 0f));
						charaImage.MoveAndFit();
					}
				}
				else
				{
					if (charaImage != null)
					{
						charaImage.MoveAndDestroy();
					}
				}

				if (WithLimitTime)
				{
					UpdateLimitTime();
				}

				break;

			case Sub.Explore:
		
				if (!scenarioStatusLoaded)
				{
					return;
				}

				if (darkScreen != null)
				{
					darkScreen.FadeInAndDelete();
				}

				if (viewContainerForHelper != null)
				{
					viewContainerForHelper.MoveAndDestroy(true);
					helperDataIsLoaded = false;
					GameManager.selectedHelper = null;
					return;
				}

				if (!unexplored[curQuestSelection.unexplored].isSelectable)
				{
					for(int i = 0; i < unexplored.Count; i++)
					{
						var unexplored_quest = unexplored[i];
						if (unexplored_quest.isSelectable)
						{
							curQuestSelection.unexplored = i;
							break;
						}
					}
				}

				if (mapView != null && !mapView.gameObject.activeInHierarchy)
				{
					mapView.gameObject.SetActive(true);
				}

				if (WithLimitTime)
				{
					UpdateLimitTime();
				}

				break;

			case Sub.ChooseHelper_quest:
			case Sub.ChooseHelper_conquer:
			case Sub.ChooseHelper_unexplored:

                if (charaImage != null)
                {
                    charaImage.MoveAndDestroy();
                }

                if (darkScreen == null)
				{
					darkScreen = Instantiate(darkScreenPrefab).GetComponent<DarkScreen>();
					GameManager.AdjustForUI(darkScreen.transform, menuRoot.transform, Vector3.zero, Vector3.one * 100f);

					darkScreen.m_alpha = 0.5f;
					darkScreen.GetComponent<UITexture>().depth = 15;
				}

				if (viewContainerForDeck != null)
				{
					viewContainerForDeck.MoveAndDestroy(true);
					return;
				}

				if (detail != null)
				{
					detail.MoveAndDestroy(true);
					return;
				}


				if (!helperDataIsLoaded && ! GameManager.corresponding)
				{
					StartCoroutine(correspondenceManager.GetFriendInfo("helper"));
				}

				break;

			case Sub.ChooseDeck_quest:
			case Sub.ChooseDeck_conquer:
			case Sub.ChooseDeck_unexplored:

				if (viewContainerForHelper != null)
				{
					viewContainerForHelper.MoveAndDestroy(true);
					helperDataIsLoaded = false;
					return;
				}

				if (viewContainerForGeneral != null)
				{
					viewContainerForGeneral.MoveAndDestroy(true);
					return;
				}
			
				if (sortView != null)
				{
					DeckMenu.sortingInGeneral = false;
					viewContainerForSort.MoveAndDestroy(true);
					return;
				}
                if (viewContainerForDeck == null)
				{
					viewContainerForDeck = Instantiate(viewContainerPrefab).GetComponent<ViewContainer>();
					viewContainerForDeck.name = "viewContainerForDeck";

					viewContainerForDeck.transform.SetParent(transform.GetChild(0));
					viewContainerForDeck.transform.localPosition = new Vector2(0f, -30f);
					viewContainerForDeck.transform.localScale = Vector3.one;

					deckView = Instantiate(deckViewPrefab).GetComponent<DeckView>();
					deckView.transform.SetParent(viewContainerForDeck.transform);
					deckView.transform.localPosition = Vector3.zero;
					deckView.transform.localScale = Vector3.one;

					viewContainerForDeck.MoveAndFit();
				}
				break;

			case Sub.Deck:

				if (viewContainerForDeck != null)
				{
					viewContainerForDeck.MoveAndDestroy(true);
					return;
				}			

				if (darkScreen == null)
				{
					darkScreen = Instantiate(darkScreenPrefab).GetComponent<DarkScreen>();
					GameManager.AdjustForUI(darkScreen.transform, menuRoot.transform, Vector3.zero, Vector3.one * 100f);

					darkScreen.m_alpha = 0.5f;
					darkScreen.GetComponent<UITexture>().depth = 15;
				}

				DisplaySortView(DeckMenu.sortingInGeneral);
				break;

			case Sub.Ranking:

				if (rankingView == null && !GameManager.corresponding)
				{
					GetRankingInfo(curRankingMode);
				}
				
				if (mapView != null && mapView.gameObject.activeInHierarchy)
				{
					mapView.gameObject.SetActive(false);
				}
				break;

			case Sub.Root:

				if (mapView != null && !mapView.gameObject.activeInHierarchy)
				{
					mapView.gameObject.SetActive(true);
				}

				if (detail != null)
				{
					detail.MoveAndDestroy(true);
				}

				if (viewContainerForHelper != null)
				{
					viewContainerForHelper.MoveAndDestroy(true);
					helperDataIsLoaded = false;
					GameManager.selectedHelper = null;
				}
				if (charaImage != null)
				{
					charaImage.MoveAndDestroy();
				}

				if (conquerButton == null)
				{
					var go = GameObject.Find("Conquer");
					if (go != null)
					{
						conquerButton = go.GetComponent<TabNode>();
					}
				}
				if (conquerButton != null)
				{
					conquerButton.enableButton = WithConquer;
				}
				if (exploreButton == null)
				{
					var go = GameObject.Find("Explore");
					if (go != null)
					{
						exploreButton = go.GetComponent<TabNode>();
					}
				}
				if (exploreButton != null)
				{
					exploreButton.enableButton = WithExplore;
				}
				if (templeButton == null)
				{
					var go = GameObject.Find("Temple");
					if (go != null)
					{
						templeButton = go.GetComponent<TabNode>();
					}
				}
				if (templeButton != null)
				{
					templeButton.enableButton = WithTemple;
				}
				
				if (WithLimitTime)
				{
					UpdateLimitTime();
				}

				break;
            case Sub.Story:
                if (mapView != null && mapView.isActiveAndEnabled)
                {
                    map.FadeOutAndDestroy();
                    mapView = null;
                    map = null;
                }
                if (detail != null)
                {
                    detail.MoveAndDestroy(true);
                }

                if (viewContainerForHelper != null)
                {
                    viewContainerForHelper.MoveAndDestroy(true);
                    helperDataIsLoaded = false;
                    GameManager.selectedHelper = null;
                }
                if (charaImage != null)
                {
                    charaImage.MoveAndDestroy();
                }

                if(StorySelect == null)
                {
                    if (StorySelectPrefab == null && loadPrefab == null)
                    {
                        if (StorySelectPrefab == null)
                        {
                            loadPrefab = StartCoroutine(loadStoryPrefab("StorySelect"));
                        }
                    }
                    else if (StorySelectPrefab != null)
                    {
                        if(viewContainerForStory == null) {
                            viewContainerForStory = Instantiate(viewContainerPrefab).GetComponent<ViewContainer>();
                            viewContainerForStory.name = "viewContainerForHelper";
                            viewContainerForStory.transform.SetParent(transform.GetChild(0));
                            viewContainerForStory.transform.localPosition = new Vector2(0f, 00f);
                            viewContainerForStory.transform.localScale = Vector3.one;
                            StorySelect = Instantiate(StorySelectPrefab).GetComponent<StorySelect>();
                            StorySelect.transform.SetParent(viewContainerForStory.transform);
                            StorySelect.transform.localScale = Vector3.one;
                            StorySelectPrefab = null;
                            loadPrefab = null;
                        }
                    }
                }
                break;
            case Sub.StorySelect:
                if(tabBG.transform.localPosition.y >= 0)
                {
                    tabBG.transform.DOLocalMoveY(-100, 1);
                }
                if(tabindicator.transform.localPosition.y >= 0)
                {
                    tabindicator.transform.DOLocalMoveY(-100, 1);
                }
                if (mapView != null && !mapView.gameObject.activeInHierarchy)
                {
                    mapView.gameObject.SetActive(true);
                }
                if (viewContainerForDeck != null)
                {
                    viewContainerForDeck.MoveAndDestroy(true);
                    return;
                }
                if (viewContainerForHelper != null)
                {
                    viewContainerForHelper.MoveAndDestroy(true);
                    helperDataIsLoaded = false;
                    GameManager.selectedHelper = null;
                }
                if (viewContainerForStory != null)
                {
                    if (StorySelect.IsStorySelectEnd)
                    {
                        viewContainerForStory.MoveAndDestroy(true);
                        viewContainerForStory = null;
                        StorySelect = null;
                    }
                }
                break;

            case Sub.None:

				if (viewContainerForRanking != null)
				{
					Destroy(viewContainerForRanking.gameObject);
					viewContainerForRanking = null;
				}

				if (viewContainerForDeck != null)
				{
					Destroy(viewContainerForDeck.gameObject);
					viewContainerForDeck = null;
				}

				if (viewContainerForHelper != null)
				{
					Destroy(viewContainerForHelper.gameObject);
					helperDataIsLoaded = false;
					GameManager.selectedHelper = null;
				}

				if (viewContainerForGeneral != null)
				{
					Destroy(viewContainerForGeneral.gameObject);
					viewContainerForGeneral = null;
				}
				if (viewContainerForSort != null)
				{
					Destroy(viewContainerForSort.gameObject);
					DeckMenu.sortingInGeneral = false;
					viewContainerForSort = null;
				}
				if (viewContainerForStory != null)
				{
					Destroy(viewContainerForStory.gameObject);
					viewContainerForStory = null;
				}

				_StoryMode = false;

				if (darkScreen != null)
				{
					darkScreen.FadeInAndDelete();
					darkScreen = null;
				}

				if (detail != null)
				{
					detail.MoveAndDestroy(true);
				}

				if (charaImage != null)
				{
					charaImage.MoveAndDestroy();
				}

				if (mapView != null)
				{
					map.FadeOutAndDestroy();
					mapView = null;
				}

				lastRegion.Clear();

                if (tabBG.transform.localPosition.y < 0)
                {
                    tabBG.transform.DOLocalMoveY(0, 0.8f);
                }
                if (tabindicator.transform.localPosition.y < 0)
                {
                    tabindicator.transform.DOLocalMoveY(0, 0.5f);
                }
                break;
		}
	}
    //Prefab読み込み
    private IEnumerator loadStoryPrefab(string fileName)
    {
        var req = Resources.LoadAsync("Prefab/OutgameStory/" + fileName);
        while (!req.isDone)
        {
            yield return null;
        }
        StorySelectPrefab = req.asset as GameObject;
    }

    public void SelectedStory(int index)
    {
        _StoryIndex = index;
        StartCoroutine(
            correspondenceManager.GetScenarioStatus(
                (CorrespondenceManager.ScenarioStatus res) =>
            {
                SetStoryMap(res);
            }));
        GameManager.curDirectoryName = new StringBuilder("StorySelect");
    }

    int _StoryIndex = 0;
    [HideInInspector]
    public bool _StoryMode = false;
    GameObject tabBackBase;

    

    public List<CorrespondenceManager.StoryEnable> costory_enable;

    public enum RankingViewMode
	{
		Friend = 0,
		Total = 1,
	}
	RankingViewMode curRankingMode = RankingViewMode.Friend;

    protected void Init()
	{
		var root = menuRoot.transform;
		if (mapView == null)
        {
			mapView = Instantiate(mapViewPrefab).GetComponent<MapView>();
			GameManager.AdjustForUI(mapView.transform, root);

            if (IsStoryMode)
            {
                map = Instantiate(mapStoryPrefab).GetComponent<Map>();

                map.SetStoryMapBG(_StoryIndex);
                var sc = mapView.GetComponent<UIScrollView>();
                if (sc != null)
                {
                    sc.movement = UIScrollView.Movement.Horizontal;
                }
            }
            else
            {
                map = Instantiate(mapPrefab).GetComponent<Map>();
            }
			map.transform.SetParent(mapView.transform);
			map.transform.localPosition = Vector3.zero;
			map.transform.localScale = Vector3.one;

			mapScroll = mapView.GetComponent<UIScrollView>();
		}

		map.FadeInAndFit();

		map.SetAreaIconForQuestMenu(regions);
	}

	protected override bool CheckDisplayFlag()
	{
		if (GameManager.cur_page == GameManager.PAGE.QUEST)
		{
			return true;
		}
		return false;
	}

	public void AskToStartQuest(int symbol_id)
	{
		if (curSub != Sub.StorySelect && curSub != Sub.Story && curSub != Sub.Conquer && curSub != Sub.Explore && curSub != Sub.Scenario_questSelect && curSub != Sub.Scenario_regionSelect && curSub != Sub.Root)
		{
			return;
		}

		curQuestSelection.region = IndexOfRegion(symbol_id);

		var quest = regions[curQuestSelection.region].lastQuest;
		curQuestSelection.quest = regions[curQuestSelection.region].lastQuestIndex;


		m_quest = quest;

        if (IsStoryMode)
        {
            NotEditor.Debug.LogFormat("AskToStartQuest: {0}, {1}, {2}, {3}, {4}", symbol_id, quest.mdStory, quest.mdStory.mdMapsymbol, curQuestSelection, curSub);
        }
        else
        {
            NotEditor.Debug.LogFormat("AskToStartQuest: {0}, {1}, {2}, {3}, {4}", symbol_id, quest.mdQuest, quest.mdQuest.mdMapsymbol, curQuestSelection, curSub);
        }
       

        GameManager.curDirectoryName = new StringBuilder("region0");
		SelectAreaIcon(IndexOfRegion(symbol_id));
    }

	public void ViewHelperList()
	{
		GameManager.selectedHelper = null;
		helperDataIsLoaded = true;

		var friendNum = GameManager.m_player.friendCurrent_box.Count;
		var futureFriendNum = GameManager.m_player.friendFuture_box.Count;

		if (friendNum <= 0)
		{
			NotEditor.Debug.LogWarning("フレンドが見つかりません。: friendNum");
		}
		if (futureFriendNum <= 0)
		{
			NotEditor.Debug.LogWarning("助っ人が見つかりません。: futureFriendNum");
		}

		var totalNum = Mathf.Min((friendNum + futureFriendNum), 30);
		var fNum = Mathf.Min(friendNum, 15);
		var fnum = Mathf.Min(totalNum - fNum, futureFriendNum);

		if (totalNum < 30)
		{
			NotEditor.Debug.LogWarning("助っ人が規定人数に足りません。: " + totalNum);
		}

		helper_box.Clear();
		var ary = new List<int>();

		while(ary.Count < fNum)
		{
			var index = UnityEngine.Random.Range(0, friendNum);
			if (!ary.Contains(index))
			{
				ary.Add(index);
			}
		}

		foreach (var stFriend in GameManager.m_player.friendCurrent_box)
		{
			var index = GameManager.m_player.friendCurrent_box.IndexOf(stFriend);
			if (ary.Contains(index))
			{
				helper_box.Add(stFriend);
			}

			if (helper_box.Count >= fNum)
			{
				break;
			}
		}

		ary.Clear();

		while (ary.Count < fnum)
		{
			var index = UnityEngine.Random.Range(0, futureFriendNum);
			if (!ary.Contains(index))
			{
				ary.Add(index);
			}
		}

		foreach (var stFriend in GameManager.m_player.friendFuture_box)
		{
			var index = GameManager.m_player.friendFuture_box.IndexOf(stFriend);
			if (ary.Contains(index))
			{
				helper_box.Add(stFriend);
			}

			if (helper_box.Count >= totalNum)
			{
				break;
			}
		}

		if (viewContainerForHelper == null)
		{
			viewContainerForHelper = Instantiate(viewContainerPrefab).GetComponent<ViewContainer>();
			viewContainerForHelper.name = "viewContainerForHelper";

			viewContainerForHelper.transform.SetParent(transform.GetChild(0));
			viewContainerForHelper.transform.localPosition = new Vector2(0f, 50f);
			viewContainerForHelper.transform.localScale = Vector3.one;

            friendView = Instantiate(friendViewPrefab).GetComponent<FriendView>();
			friendView.transform.SetParent(viewContainerForHelper.transform);
			friendView.transform.localPosition = Vector3.zero;
			friendView.transform.localScale = Vector3.one;
			friendView.Init(FriendView.Mode.Helper);

			viewContainerForHelper.MoveAndFit();
		}
	}

	public void SetHelper(CorrespondenceManager.StFriend friend, bool isFriend)
	{
		NotEditor.Debug.LogWarningFormat("SetHelper: {0}, {1}", friend, isFriend);

		GameManager.selectedHelper = friend;
		GameManager.helperIsFriend = isFriend;

		if (curSub == Sub.ChooseHelper_conquer)
		{
			tabView.ExecuteNodeAction("ChooseDeck_conquer");
		}
		else if (curSub == Sub.ChooseHelper_unexplored)
		{
			tabView.ExecuteNodeAction("ChooseDeck_unexplored");
		}
		else
		{
			tabView.ExecuteNodeAction("ChooseDeck_quest");
		}
	}

	public bool HasPrevQuest()
	{
		return curQuestSelection.quest > 0;
	}

	public bool HasNextQuest()
	{
		return curQuestSelection.quest < regions[curQuestSelection.region].quests.Count - 1;
	}

	public void SwitchSelectionByTab(bool forward)
	{
		if (mapView == null)
		{
			return;
		}

		NotEditor.Debug.LogFormat("SwitchSelectionByTab: {0}, {1}, {2}/{3}", curSub, forward, curQuestSelection.quest, regions[curQuestSelection.region].quests.Count);

		if((forward && curQuestSelection.quest >= regions[curQuestSelection.region].quests.Count - 1
			|| !forward && curQuestSelection.quest <= 0))
		{
			return;
		}

		SingletonMonoBehaviour<AudioManager>.Instance.playSE(FileName.se["selectQuest"]);

		var questList = regions[curQuestSelection.region].quests;
		curQuestSelection.quest = Mathf.Clamp(curQuestSelection.quest + (forward ? 1 : -1), 0, questList.Count - 1);
		var quest = questList[curQuestSelection.quest];
		curFocusPos = quest.regionPos;
        if(quest.mdQuest != null)
        {
            StartCoroutine(mapView.SwitchFocusRegion(quest.mdQuest.symbol_id));
        }
        else
        {
            StartCoroutine(mapView.SwitchFocusRegion(quest.mdStory.symbol_id));
        }
		NotEditor.Debug.LogWarningFormat("regions.quests: {0}, {2}/{1}", curQuestSelection.region, questList.Count, questList.IndexOf(quest) + 1);
		
		UpdateDetail(quest, forward);
	}

	public void SelectCurrentArea(Quest.Type searchType = Quest.Type.Scenario, bool forceful = false, bool withDialog = false)
	{
		if (detail != null)
		{
			forceScroll = true;
		}
		StartCoroutine(ExecuteSelectCurrentArea(searchType, forceful, withDialog));
	}

	Dictionary<Quest.Type, int> lastRegion = new Dictionary<Quest.Type, int>();

	Vector3 curFocusPos = Vector3.zero;

	RegionInfo FindLastRegion(Quest.Type searchType, bool story = false)
	{
		var foundRegions = regions.FindAll(r => r.quests[0].type == searchType);
		if (foundRegions.Count == 0)
		{
			return null;
		}

		var totalNum = foundRegions.Count;

		int last;
		if (lastRegion.ContainsKey(searchType) == false || IsStoryMode)
		{
            if (IsStoryMode && (_StoryIndex & 1) == 1)
            {
                MdScenario mdscenario = MasterData.scenario.forScenarioId((_StoryIndex + 1));
				
				if(mdscenario.story_id <= totalNum)
				{
                    last = foundRegions.FindIndex(tmp => tmp.quests[0].mdStory.id == (mdscenario.story_id - 1));
                    if (last < 0)
                    {
                        last = totalNum - 1;
                    }
                }
                else
                {
                    last = totalNum - 1;
                }
            }
            else
            {
                last = totalNum - 1;
            }
		}
		else
		{
			last = lastRegion[searchType] - 1;
            if (last < 0)
            {
                last = totalNum - 1;
            }
		}

       
		var result = foundRegions[last];

		lastRegion[searchType] = last;
		NotEditor.Debug.LogWarningFormat("FindLastRegion: {0}, {1}, {2}, {3}/{4}", searchType, result, result != null ? result.symbol_id : -1, last, totalNum);
		return result;
	}

    int reservedFocusQuestId = 0;
	private IEnumerator ExecuteSelectCurrentArea(Quest.Type searchType = Quest.Type.Scenario, bool forceful = false, bool withDialog = false)
	{
		NotEditor.Debug.LogWarningFormat("ExecuteSelectCurrentArea: {0}, {1}", searchType, reservedFocusQuestId);

		var waitCnt = 0;

		while (mapView == null)
        {
			if(waitCnt > 9000)
            {
				NotEditor.Debug.Log("５秒経過したのでマップ生成待機を諦めます。　 ");
            }
			NotEditor.Debug.Log("MapViewが未生成 生成まで待ちます");
			waitCnt++;
			yield return null;
        }

		SingletonMonoBehaviour<AudioManager>.Instance.playSE(FileName.se["selectQuest"]);

		var currentQuestId = 0;
		var lastRegion = FindLastRegion(searchType, IsStoryMode);
		if (lastRegion == null)
		{
			NotEditor.Debug.LogWarning("指定されたタイプのクエストが見つかりません。: " + searchType);
			yield break;
		}

		var quests = lastRegion.quests;

        foreach(var quest in quests)
        {
            //前回までに行ったクエストの次のクエストをセレクトする
            if(quest.isNew && quest.isSelectable)
            {
                currentQuestId = quests.IndexOf(quest);
                break;
            }

            
            if(searchType == Quest.Type.Unexplored)
            {
                
                if(reservedFocusQuestId != 0)
                {
                    if (quest.mdQuest.id == reservedFocusQuestId)
                    {
                        NotEditor.Debug.Log("フォーカス予約あり quest_id(" + quest.mdQuest.id + ")の " + quest.mdQuest.name + "にフォーカスします");
                        currentQuestId = quests.IndexOf(quest);
                        reservedFocusQuestId = 0;
                        break;
                    }
                }
                else
                {
                    if (quest.isSelectable)
                    {
                        NotEditor.Debug.Log("フォーカス予約なし クエストidが一番小さいクエストにフォーカスします。");
                        currentQuestId = quests.IndexOf(quest);
                        break;
                    }
                }
            }
        }

        Quest quest_selected = null;
		var fromRight = true;
		var updateDetailIsNeeded = true;

		if(searchType == Quest.Type.Unexplored)
		{
			if(currentQuestId == curQuestSelection.unexplored)
			{
				updateDetailIsNeeded = false;
			}

			fromRight = currentQuestId > curQuestSelection.unexplored ? true : false;
		    curQuestSelection.unexplored = currentQuestId;


			quest_selected = quests[curQuestSelection.unexplored];
			curQuestSelection.quest = -1;
		}
		else if(searchType == Quest.Type.Conquer)
		{
			if(currentQuestId == curQuestSelection.conquer)
			{
				updateDetailIsNeeded = false;
			}

			fromRight = currentQuestId > curQuestSelection.conquer ? true : false;
			curQuestSelection.conquer = currentQuestId;


			quest_selected = quests[curQuestSelection.conquer];
			curQuestSelection.quest = -1;
        }
		else
		{
			if (currentQuestId == curQuestSelection.quest)
			{
				updateDetailIsNeeded = false;
			}

			fromRight = currentQuestId > curQuestSelection.quest ? true : false;
			curQuestSelection.quest = currentQuestId;
			quest_selected = quests[curQuestSelection.quest];
		}

		if (updateDetailIsNeeded)
        {
			UpdateDetail(quest_selected, fromRight);
		}

		curFocusPos = quest_selected.regionPos;
        if (IsStoryMode && quest_selected.mdStory != null)
        {
            var hit = quests.FindIndex(tmp => tmp.mdStory.id == quest_selected.mdStory.id);

            var symbol_id = quest_selected.mdStory.symbol_id;
            map.charSymbol = symbol_id;
            StartCoroutine(mapView.SwitchFocusRegion(symbol_id));
        }
        else if (quest_selected.mdQuest != null)
        {
            StartCoroutine(mapView.SwitchFocusRegion(quest_selected.mdQuest.symbol_id));
        }
        if (withDialog)
		{
			m_quest = quest_selected;
			ShowDialogueForQuest();
		}
     
    }
	private void FocusToQuest(Quest quest)
    {
        NotEditor.Debug.LogWarning("FocusToQuest: " + quest);

        if (quest == null)
		{
			NotEditor.Debug.LogError("クエストが見つかりません。: quest");
			return;
		}
        var symbol = quest.mdQuest != null ? quest.mdQuest.symbol_id : quest.mdStory.symbol_id;
        curFocusPos = quest.regionPos;

        if (mapView != null)
        {
            StartCoroutine(mapView.SwitchFocusRegion(symbol));
        }
        else
        {
            StartCoroutine(_waitMapView(symbol)); 
        }
    }

    private IEnumerator _waitMapView(int symbol_id)
    {
        while(mapView == null)
        {
            yield return null;
        }

        StartCoroutine(mapView.SwitchFocusRegion(symbol_id));
    }

	private void _SelectJustArea(Quest quest)
	{
		NotEditor.Debug.Log("SelectJustArea: " + quest);

		SingletonMonoBehaviour<AudioManager>.Instance.playSE(FileName.se["accept"]);

		if (quest == null)
		{
			NotEditor.Debug.LogError("クエストが見つかりません。: " + quest);
			return;
		}

		if (quest.type == Quest.Type.Unexplored && quest.timeLimit <= 0)
		{
			NotEditor.Debug.LogWarningFormat("秘境: {0}, {1} ({2}), {3}", quest.type, quest.mdQuest.id, quest.mdQuest.symbol_id, quest.timeLimit);
			var confirm = Instantiate(window);
			confirm.GetComponent<ConfirmWindow>().Init("この秘境はすでに終了しています。");
		}
		else if (quest.type == Quest.Type.Conquer && quest.timeLimit <= 0)
		{
			NotEditor.Debug.LogWarningFormat("討伐戦: {0}, {1} ({2}), {3}", quest.type, quest.mdQuest.id, quest.mdQuest.symbol_id, quest.timeLimit);
			var confirm = Instantiate(window);
			confirm.GetComponent<ConfirmWindow>().Init("この討伐戦はすでに終了しています。");
		}
		else
		{
			NotEditor.Debug.LogFormat("遠征: {0}, {1} ({2})", quest.type, quest.mdQuest.id, quest.mdQuest.symbol_id);
			ShowDialogueForQuest();
		}
    }
    //ストーリーならストーリー本番、ほかは通常のクエスト本番
    private void _SelectJustAreaStory(Quest quest)
    {
        NotEditor.Debug.Log("SelectJustArea: " + quest);

        SingletonMonoBehaviour<AudioManager>.Instance.playSE(FileName.se["accept"]);

        if (quest == null)
        {
            NotEditor.Debug.LogError("クエストが見つかりません。: " + quest);
            return;
        }
        if(quest.mdStory.stage_id <= 0)
        {
            //ストーリーリージョンですね
            if (detail != null)
            {
                forceScroll = true;
            }

            IsCutScene = true;
            tabBackBase.SetActive(false);
            gameManager.StartCoroutine(_story());
            return;
        }

        if (quest.type == Quest.Type.Unexplored && quest.timeLimit <= 0)
        {
            NotEditor.Debug.LogWarningFormat("秘境: {0}, {1} ({2}), {3}", quest.type, quest.mdStory.id, quest.mdStory.symbol_id, quest.timeLimit);
            var confirm = Instantiate(window);
            confirm.GetComponent<ConfirmWindow>().Init("この秘境はすでに終了しています。");
        }
        else if (quest.type == Quest.Type.Conquer && quest.timeLimit <= 0)
        {
            NotEditor.Debug.LogWarningFormat("討伐戦: {0}, {1} ({2}), {3}", quest.type, quest.mdStory.id, quest.mdStory.symbol_id, quest.timeLimit);
            var confirm = Instantiate(window);
            confirm.GetComponent<ConfirmWindow>().Init("この討伐戦はすでに終了しています。");
        }
        else
        {
            NotEditor.Debug.LogFormat("遠征: {0}, {1} ({2})", quest.type, quest.mdStory.id, quest.mdStory.symbol_id);
            ShowDialogueForQuest();
        }
    }

    bool forceScroll = false;

	public void SelectJustArea()
	{
        if(m_quest.mdQuest != null)
        {
            _SelectJustArea(m_quest);
        }
        else
        {
            _SelectJustAreaStory(m_quest);
        }
    }

	public void SelectAreaIcon(int regionIndex, Quest.Type type = Quest.Type.Scenario, bool first = false)
	{
		if (mapView == null)
		{
			return;
		}
		SingletonMonoBehaviour<AudioManager>.Instance.playSE(FileName.se["selectQuest"]);

		var fromRight = regionIndex > curQuestSelection.region ? true : false;

		NotEditor.Debug.LogFormat("SelectAreaIcon: {0}, {1}", regionIndex, fromRight);
		
		curQuestSelection.region = regionIndex;
        var question = regions[curQuestSelection.region].lastQuest;
		m_quest = question;
		curQuestSelection.quest = regions[curQuestSelection.region].lastQuestIndex;
		var timer = first ? 0.5f : 0f;
		curFocusPos = question.regionPos;
        var symbol = question.mdQuest != null ? question.mdQuest.symbol_id : question.mdStory.symbol_id;
        StartCoroutine(mapView.SwitchFocusRegion(symbol, timer));
        if (curSub == Sub.StorySelect || curSub == Sub.Scenario_questSelect || curSub == Sub.Conquer || curSub == Sub.Explore)
        {
            UpdateDetail(question, fromRight);
        }
    }

	void ShowDialogueForQuest()
	{
		var confirm = Instantiate(window);

		System.Text.StringBuilder starBuilder = new System.Text.StringBuilder(string.Empty);
		int starNum = 0;
        if(m_quest.mdQuest != null) { starNum = m_quest.mdQuest.difficulty; }
        else
        {
            starNum = m_quest.mdStory.difficulty;
        }
        //難易度のお話

        for (int i = 0; i < starNum; i++)
        {
            starBuilder.Append("★");
        }

        var contentTypeLabel = "以下のクエストに挑戦します。";
        var questNameLabel = "「" + (m_quest.mdQuest != null ? m_quest.mdQuest.title : m_quest.mdStory.title) + "」";
        var situationLabel = "兵糧：\n難易度：" + (IsStoryMode ? "\n条件：" : "\n天気：");
        var contentsLabel = m_quest.hyourou.ToString() + "\n" + starBuilder.ToString() + "\n" + m_quest.weather;
		var confirmLabel = "よろしいですか？";

		confirm.GetComponent<ConfirmWindow>().InitYesNo(confirmLabel, CheckStaminaAndMoveToChooseHelper, null);
		confirm.transform.GetChild(2).transform.localPosition = new Vector3(0f, -19f, 0f);

		UILabel lab = confirm.transform.GetChild(6).GetComponent<UILabel>();
		lab.enabled = true;
		lab.text = contentTypeLabel;

		lab = confirm.transform.GetChild(7).GetComponent<UILabel>();
		lab.transform.localPosition = Vector3.up * 55f;
		lab.enabled = true;
		lab.text = questNameLabel;

		lab = confirm.transform.GetChild(8).GetComponent<UILabel>();
		lab.enabled = true;
		lab.text = situationLabel;

		lab = confirm.transform.GetChild(9).GetComponent<UILabel>();
		lab.enabled = true;
		lab.text = contentsLabel;
	}

	void UpdateDetail(Quest quest, bool fromRight)
	{
		if (detail == null)
		{
			return;
		}

		var newDetail = Instantiate(detailPrefab).GetComponent<DetailWindow>();
		newDetail.transform.SetParent(darkScreenLayer3);
		newDetail.transform.localPosition = detail.transform.localPosition;
		newDetail.transform.localScale = Vector3.one;
		newDetail.UpdateStatus(detail.quest);
		newDetail.SetCurrentTab(detail.GetTabIndex());
		newDetail.DontMoveArrow();
		newDetail.MoveAndDestroy(!fromRight);

		detail.MoveAndFit(fromRight);

		if (quest != null)
		{
			detail.UpdateStatus(quest);
			detail.SetCurrentTab(detail.GetTabIndex());
			m_quest = quest;
		}
	}

	public void UpdateLimitTime()
	{
		if (mapView == null)
        {
			return;
		}

		foreach (var area in map.areaIcons)
        {
			var region = regions.Find(r => r.symbol_id == area.symbol_id);

			if (region.withTimeLimit)
			{
				area.timeLimit = (int)region.timeLimit;
				area.timeEnabled = true;
			}
		}
	}

	int GetOldestAreaKey(Quest.Type type)
	{
		var questsArray = regions[curQuestSelection.region].quests;
		for (int i = 0; i < questsArray.Count; i++)
		{
			var quest = questsArray[i];
			if (quest.type == type)
			{
				if (type == Quest.Type.Unexplored)
				{
					if (quest.isSelectable)
					{
						return i;
					}
				}
				else
				{
					return i;
				}
			}
		}

		NotEditor.Debug.Log("No quest match in this type found.");

		return -1;
	}

	public void SetBattleIcon()
	{
		if (battleIcon != null)
		{
			return;
		}

		battleIcon = Instantiate(battleIconPrefab).GetComponent<BattleIcon>();
		battleIcon.transform.SetParent(transform.GetChild(0));
		battleIcon.transform.localPosition = Vector2.zero;
		battleIcon.transform.localScale = Vector3.one;
		battleIcon.PunchScale();
	}

	public void RemoveBattleIcon()
	{
		if (battleIcon == null)
		{
			return;
		}

		Destroy(battleIcon.gameObject);
	}

	public IEnumerator GotoIngameWar(float wait)
	{
		yield return new WaitForSeconds(wait);

		GotoIngameWar();
	}

	public void GotoIngameWar()
	{
		StartCoroutine(gameManager.GotoIngameWar());
	}


	public void CheckStaminaAndMoveToChooseHelper()
    {
		if (GameManager.m_player.data.hyourou_max < m_quest.hyourou)
		{
			var confirm = Instantiate(window).GetComponent<ConfirmWindow>();
			var confirmLabel = "兵糧上限が足りないので\nこのクエストには挑戦できません";
			confirm.Init(confirmLabel);
		}
		else if (GameManager.m_player.data.hyourou < m_quest.hyourou)
		{
			var confirm = Instantiate(window).GetComponent<ConfirmWindow>();
			var confirmLabel = "兵糧が不足しています。\n榛名のかけらを消費して兵糧を回復させますか？\nバージョン1.2.38以降、榛名のかけらの販売は終了させて頂きました。\n榛名のかけらご使用にはご注意下さい。";
			confirm.Init(1, 0, confirmLabel, ConfirmWindow.Type.Charge);
		}
		else
		{
			SingletonMonoBehaviour<AudioManager>.Instance.playSE(FileName.se["acceptQuest"]);
			if (curSub == Sub.Conquer)
			{
				tabView.ExecuteNodeAction("ChooseHelper_conquer");
			}
			else if (curSub == Sub.Explore)
			{
				tabView.ExecuteNodeAction("ChooseHelper_unexplored");
			}
			else
			{
				tabView.ExecuteNodeAction("ChooseHelper_quest");
			}
		}
	}

	public void GotoIngameQuest()
	{
        if (!IsStoryMode)
        {
            StartCoroutine(gameManager.StartQuest(m_quest.mdQuest.id, m_quest.hyourou));
        }
        else
        {
            IsCutScene = true;

            StartCoroutine(gameManager.StartStory(m_quest.mdStory.id, m_quest.hyourou));
        }
	}

	QuestMenu.Sub AnalyzeSubPage()
	{
		if (GameManager.curDirectoryName.ToString() == "Scenario")
		{
			return Sub.Scenario_regionSelect;
		}

		if (GameManager.curDirectoryName.ToString().Contains("region"))
		{
			return Sub.Scenario_questSelect;
		}

		if (GameManager.curDirectoryName.ToString() == "Conquer")
		{
			return Sub.Conquer;
		}

		if (GameManager.curDirectoryName.ToString() == "Ranking" || GameManager.curDirectoryName.ToString() == "FriendRanking" || GameManager.curDirectoryName.ToString() == "TotalRanking")
		{
			curRankingMode = GameManager.curDirectoryName.ToString() == "TotalRanking" ? RankingViewMode.Total : RankingViewMode.Friend;
			return Sub.Ranking;
		}

		if (GameManager.curDirectoryName.ToString() == "Explore")
		{
			return Sub.Explore;
		}

		if (GameManager.curDirectoryName.ToString() == "Quest")
		{
			return Sub.Root;
		}

		if (GameManager.curDirectoryName.ToString() == "ChooseHelper_quest")
		{
			return Sub.ChooseHelper_quest;
		}

		if (GameManager.curDirectoryName.ToString() == "ChooseHelper_conquer")
		{
			return Sub.ChooseHelper_conquer;
		}

		if (GameManager.curDirectoryName.ToString() == "ChooseHelper_unexplored")
		{
			return Sub.ChooseHelper_unexplored;
		}

		if (GameManager.curDirectoryName.ToString() == "ChooseDeck_quest")
		{
			return Sub.ChooseDeck_quest;
		}

		if (GameManager.curDirectoryName.ToString() == "ChooseDeck_conquer")
		{
			return Sub.ChooseDeck_conquer;
		}

		if (GameManager.curDirectoryName.ToString() == "ChooseDeck_unexplored")
		{
			return Sub.ChooseDeck_unexplored;
		}

		if (GameManager.curDirectoryName.ToString() == "EditDeckBeforeQuest"
			||  GameManager.curDirectoryName.ToString() == "EditDeckBeforeConquer"
			|| GameManager.curDirectoryName.ToString() == "EditDeckBeforeUnexplored")
		{
			return Sub.Deck;
		}

        if(GameManager.curDirectoryName.ToString() == "Story")
        {
            return Sub.Story;
        }

        if(GameManager.curDirectoryName.ToString() == "StorySelect")
        {
            return Sub.StorySelect;
        }

        return Sub.None;
	}

	void GetRankingInfo(RankingViewMode newMode)
	{
		if(curRankingMode == RankingViewMode.Total)
		{   
			StartCoroutine(correspondenceManager.GetWarRanking(this));
		}
		else
		{
			StartCoroutine(correspondenceManager.GetFriendInfo("ranking"));
		}
	}

	public void ReceiveResult_GetWarRanking(CorrespondenceManager.WarRanking_rv result)
	{
		ranking_all.Clear();
		myrank = result.myrank;
		foreach (var warRanking in result.rank)
		{
			ranking_all.Add(warRanking);
			if (warRanking.id == GameManager.m_player.data.id)
			{
				GameManager.m_player.data.rank_zenkoku = warRanking.rank_zenkoku;
			}
		}

		CreateRankingView();
	}

	

	public void SetFriendRanking()
	{
		ranking_friend.Clear();

		foreach (var friend in GameManager.m_player.friendCurrent_box)
		{
			var player = new CorrespondenceManager.StPlayer();
			player.name = friend.name;
			player.shozoku_koku = friend.shozoku_koku;
			player.rank_zenkoku = friend.rank_zenkoku;
			player.kassen_point = friend.kassen_point;
			player.leader_unit_id = friend.leader_unit_id;
			ranking_friend.Add(player);
		}

		ranking_friend.Add(GameManager.m_player.data);

		for (int i = 0; i < ranking_friend.Count; i++)
		{
			for (int j = i + 1; j < ranking_friend.Count; j++)
			{
				if (ranking_friend[i].kassen_point < ranking_friend[j].kassen_point)
				{
					var temp = ranking_friend[i];
					ranking_friend[i] = ranking_friend[j];
					ranking_friend[j] = temp;
				}
			}
		}

		CreateRankingView();
	}

	void CreateRankingView()
	{
		viewContainerForRanking = Instantiate(viewContainerPrefab).GetComponent<ViewContainer>();
		viewContainerForRanking.name = "viewContainerForRanking";

		viewContainerForRanking.transform.SetParent(transform.GetChild(0));
		viewContainerForRanking.transform.localPosition = new Vector2(0f, -15f);
		viewContainerForRanking.transform.localScale = Vector3.one;

		rankingView = Instantiate(rankingViewPrefab).GetComponent<RankingView>();
		rankingView.transform.SetParent(viewContainerForRanking.transform);

		var baseHeight = 64f;
#if UNITY_ANDROID
		baseHeight = 64f;
#elif UNITY_IOS
		baseHeight = 160f;
#endif
		rankingView.transform.localPosition = new Vector2(0f, baseHeight);
		rankingView.transform.localScale = Vector3.one;
		rankingView.Init((RankingView.Mode)curRankingMode);

		viewContainerForRanking.MoveAndFit();
	}

	public void DeleteRankingView(string newModeStr)
	{
		DeleteRankingView(newModeStr == "Friend" ? RankingViewMode.Friend : RankingViewMode.Total);
	}

	public void DeleteRankingView(RankingViewMode newMode)
	{
		if (curRankingMode == newMode)
		{
			return;
		}

		curRankingMode = newMode;
		var directoryName = new StringBuilder(curRankingMode == RankingViewMode.Friend ? "FriendRanking" : "TotalRanking");
		GameManager.curDirectoryName = directoryName;
		if (rankingView != null)
		{
			viewContainerForRanking.MoveAndDestroy(true);
		}
	}


	void ShowGeneralDetail()
	{
		if (currentGeneralSelection == -1)
		{
			if (generalDetailWindow != null)
			{
				generalDetailWindow.Remove();
				menuRoot.SetActive(true);
			}

			var applyButton = GameObject.Find("ApplyGeneral").GetComponent<TabNode>();
			applyButton.enableButton = false;
		}
		else
		{
			menuRoot.SetActive(false);

			var tmp = darkScreenLayer2;

			generalDetailWindow = Instantiate(generalDetailWindowPrefab).GetComponent<GeneralDetailWindow>();
			generalDetailWindow.transform.SetParent(tmp);
			generalDetailWindow.transform.localPosition = Vector2.zero;

			var general = GameManager.m_player.general_box[currentGeneralSelection];
			generalDetailWindow.UpdateStatus(general, null);
		}
	}

	protected override void ActivateContents(bool key)
	{
		if (key)
		{	
            if (IsStoryMode)
            {
                StartCoroutine(correspondenceManager.GetScenarioStatus(
             (CorrespondenceManager.ScenarioStatus res) =>
             {
                 SetStoryMap(res);
             }));

            }
            else {
                StartCoroutine(correspondenceManager.GetScenarioStatus(
                     (CorrespondenceManager.ScenarioStatus res) =>
                     {
                         ReceiveResult_GetScenarioStatus(res);
                     }));

            }
        }
		else
		{
			if (scenarioStatusLoaded)
			{
				scenarioStatusLoaded = false;

				if (mapView != null)
				{
					mapView.transform.SetParent(transform);
					map.FadeOutAndDestroy(0.1f);
					mapView = null;
					map = null;
				}

				if (darkScreen != null)
				{
					darkScreen.transform.SetParent(transform);
				}
			}

			menuRoot.SetActive(key);
			curQuestSelection.quest = 0;
		}
	}

	private RegionInfo GetRegionForSymbol(int symbol_id)
	{
		var result = regions.Find(r => r.symbol_id == symbol_id);

		return result;
	}

	private int IndexOfRegion(int symbol_id)
	{
		return regions.FindIndex(r => r.symbol_id == symbol_id);
	}

	public void ReceiveResult_GetScenarioStatus(CorrespondenceManager.ScenarioStatus res, string situation = "default")
	{
        NotEditor.Debug.Log("ReceiveResult_GetScenarioStatus: " + situation);
        if (res.toubatsu != null)
        {
            NotEditor.Debug.LogWarning("討伐戦: " + res.toubatsu.Count);

            var num = int.MaxValue;
            res.toubatsu.ForEach(t =>
            {
                NotEditor.Debug.LogWarning("討伐戦: " + t);

                num = Mathf.Min(num, t.toubatsu_expire_limit);
            });

            GameManager.m_player.toubatsu_expire_limit = (ExpireTime)num;
        }
        GameManager.m_player.toubatsu = res.toubatsu;

        NotEditor.Debug.Log("宝箱ドロップ倍率: " + res.takarabako_bairitsu);
        GameManager.m_player.takarabako_bairitsu = res.takarabako_bairitsu;

        scenarioStatusLoaded = true;
        menuRoot.SetActive(true);

        regions.Clear();
        quest_enable.Clear();
        conquers.Clear();
        unexplored.Clear();
        temple.Clear();
        res.quest_enable.Sort((a, b) => a.quest_id - b.quest_id);

        for (int i = 0; i < res.quest_enable.Count; i++)
        {
            var information = res.quest_enable[i];
            var quest_id = information.quest_id;
            var mdQuest = MasterData.quest.forQuestId(quest_id);
            if (mdQuest == null)
            {
                NotEditor.Debug.LogWarning("クエストが見つかりません。: " + quest_id);
                continue;
            }

            NotEditor.Debug.LogFormat("クエスト[{0}]: {1}, {2}, ({3}) -> {4}, {5}",
                i, mdQuest.id, mdQuest.type, information.clear, information.isNew, mdQuest.symbol_id);

            var region = GetRegionForSymbol(mdQuest.symbol_id);
            if (region == null)
            {
                region = new RegionInfo();
                region.symbol_id = mdQuest.symbol_id;
                region.mdMapsymbol = mdQuest.mdMapsymbol;
                regions.Add(region);
            }

            var quest = new Quest();
            quest.type = (Quest.Type)mdQuest.type;
            quest.isNew = information.isNew;
            quest.isHalf = res.half_hyourou;
            quest.isQuestCleared = information.isQuestCleared;
            quest.isMission1Cleared = information.isMission1Cleared;
            quest.isMission2Cleared = information.isMission2Cleared;
            quest.isMission3Cleared = information.isMission3Cleared;
            quest.reward2nd = information.reward2nd;
            quest.isSelectable = true;

            quest.mdQuest = mdQuest;
            quest.regionPos = Map.GetAreaPos(quest.mdQuest.symbol_id);

            region.quests.Add(quest);
            quest_enable.Add(quest);

            if (quest.type == Quest.Type.Conquer)
            {
                var toubatsu = GameManager.m_player.GetToubatsu(quest_id);
                if (toubatsu == null)
                {
                    NotEditor.Debug.LogError("討伐戦が見つかりません。: " + quest_id);
                }
                else
                {
                    quest.timeLimit = toubatsu.toubatsu_expire_limit;

                    conquers.Add(quest);

                    region.timeLimit = (ExpireTime)Mathf.Max((int)region.timeLimit, quest.timeLimit);
                    region.withTimeLimit = true;
                    NotEditor.Debug.LogFormat("出現時間: {0} -> {1}", toubatsu.toubatsu_expire_limit, region.timeLimit);
                }
            }
            else if (quest.type == Quest.Type.Unexplored)
            {
                unexplored.Add(quest);

                var unexploredLimit = GameManager.m_player.unexploredLimits.Find(t => t.quest_id == quest_id);
                if (unexploredLimit != null)
                {
                    quest.timeLimit = unexploredLimit.limit_second;
                    region.timeLimit = (ExpireTime)Mathf.Max((int)region.timeLimit, quest.timeLimit);
                    region.withTimeLimit = true;
                    NotEditor.Debug.LogFormat("出現時間: {0} -> {1}", unexploredLimit.limit_second, region.timeLimit);
                }
                else
                {
                    NotEditor.Debug.LogError("秘境の出現時間が見つかりません。: " + quest_id);
                }
            }
            else if (quest.type == Quest.Type.Temple)
            {
                temple.Add(quest);
            }
        }

        foreach (var region in regions)
        {
            NotEditor.Debug.LogFormat("リージョン: {0}, {1}", region.symbol_id, region.quests.Count);
        }

        Init();

        if (reservedFocusQuestId == 0)
        {
            SelectCurrentArea();
        }
        else
        {
            m_quest = quest_enable.Find(q => q.mdQuest.id == reservedFocusQuestId);
            FocusToQuest(m_quest);
            reservedFocusQuestId = 0;
        }
    }

    public bool CheckActiveStory(int _scenarioIndex)
    {
        var mdscenario = MasterData.scenario.forScenarioId(_scenarioIndex);

        var target = costory_enable.Find(tmp => tmp.story_id == mdscenario.story_id);
        if(target == null)
        {
            return false;
        }
        return true;
    }

    public void SetStoryMap(CorrespondenceManager.ScenarioStatus res,string situation = "default")
    {
        NotEditor.Debug.Log("SetStoryMap");
        NotEditor.Debug.Log("宝箱ドロップ倍率: " + res.takarabako_bairitsu);
        GameManager.m_player.takarabako_bairitsu = res.takarabako_bairitsu;

        scenarioStatusLoaded = true;
        menuRoot.SetActive(true);

        regions.Clear();
        quest_enable.Clear();
        conquers.Clear();
        unexplored.Clear();
        temple.Clear();

        var scenario = MasterData.scenario.forScenarioId(_StoryIndex);
        var nextSenario = MasterData.scenario.forScenarioId(_StoryIndex + 1);
        res.story_enable.Sort((a, b) => a.story_id - b.story_id);
        costory_enable = res.story_enable;
        var t_num = -1;
        for (int i = 0; i < res.story_enable.Count; i++)
        {
            var information = res.story_enable[i];
            var quest_id = information.story_id;
            if(scenario != null)
            {
                if(scenario.story_id > quest_id || nextSenario != null && nextSenario.story_id <= quest_id)
                {
                    continue;//該当シナリオ以外のストーリーは候補から省く。
                }
            }
            var mdStory = MasterData.story.forStoryId(quest_id);
            if (mdStory == null)
            {
                NotEditor.Debug.LogWarning("クエストが見つかりません。: " + quest_id);
                continue;
            }

            NotEditor.Debug.LogFormat("クエスト[{0}]: {1}, {2}, ({3}) -> {4}, {5}",
                i, mdStory.id, mdStory.type, information.clear, information.isNew, mdStory.symbol_id);

            RegionInfo region = GetRegionForSymbol(mdStory.symbol_id);
            if (region == null)
            {
                region = new RegionInfo();
                region.symbol_id = mdStory.symbol_id;
                region.mdMapsymbol = mdStory.mdMapsymbol;
                regions.Add(region);
            }
            t_num = mdStory.symbol_id;

            var quest = new Quest();
            quest.type = (Quest.Type)mdStory.type;
            quest.isNew = information.isNew;
            quest.isHalf = res.half_hyourou;
            quest.isQuestCleared = information.isQuestCleared;
            quest.isMission1Cleared = information.isMission1Cleared;
            quest.isMission2Cleared = information.isMission2Cleared;
            quest.isMission3Cleared = information.isMission3Cleared;
            quest.reward2nd = information.reward2nd;
            quest.isSelectable = true;

            quest.mdStory = mdStory;
            quest.regionPos = Map.GetAreaPos(quest.mdStory.symbol_id);

            region.quests.Add(quest);
            quest_enable.Add(quest);

            if (quest.type == Quest.Type.Conquer)
            {
                var toubatsu = GameManager.m_player.GetToubatsu(quest_id);
                if (toubatsu == null)
                {
                    NotEditor.Debug.LogError("討伐戦が見つかりません。: " + quest_id);
                }
                else
                {
                    quest.timeLimit = toubatsu.toubatsu_expire_limit;

                    conquers.Add(quest);

                    region.timeLimit = (ExpireTime)Mathf.Max((int)region.timeLimit, quest.timeLimit);
                    region.withTimeLimit = true;
                    NotEditor.Debug.LogFormat("出現時間: {0} -> {1}", toubatsu.toubatsu_expire_limit, region.timeLimit);
                }
            }
            else if (quest.type == Quest.Type.Unexplored)
            {
                unexplored.Add(quest);

                var unexploredLimit = GameManager.m_player.unexploredLimits.Find(t => t.quest_id == quest_id);
                if (unexploredLimit != null)
                {
                    quest.timeLimit = unexploredLimit.limit_second;
                    region.timeLimit = (ExpireTime)Mathf.Max((int)region.timeLimit, quest.timeLimit);
                    region.withTimeLimit = true;
                    NotEditor.Debug.LogFormat("出現時間: {0} -> {1}", unexploredLimit.limit_second, region.timeLimit);
                }
                else
                {
                    NotEditor.Debug.LogError("秘境の出現時間が見つかりません。: " + quest_id);
                }
            }
            else if (quest.type == Quest.Type.Temple)
            {
                temple.Add(quest);
            }
        }

        foreach (var region in regions)
        {
            NotEditor.Debug.LogFormat("リージョン: {0}, {1}", region.symbol_id, region.quests.Count);
        }

        if(curSub == Sub.StorySelect)
        {
            Init();
        }
       
        if (reservedFocusQuestId == 0)
        {
            if (curSub == Sub.StorySelect)
            {
                SelectCurrentArea();
            }
        }
        else
        {
            if(curSub != Sub.StorySelect)
            {
                m_quest = quest_enable.Find(q => q.mdStory.id == reservedFocusQuestId);
                FocusToQuest(m_quest);
                
            }
            else
            {
                SelectCurrentArea();
            }
            reservedFocusQuestId = 0;
        }
    }


	void DisplaySortView(bool toSort)
	{
		if (toSort)
		{
			if (viewContainerForGeneral != null)
			{
				viewContainerForGeneral.MoveAndDestroy(true);
				return;
			}

			if (sortView == null)
			{
				viewContainerForSort = Instantiate(viewContainerPrefab).GetComponent<ViewContainer>();
				viewContainerForSort.name = "viewContainerForSort";

				GameManager.AdjustForUI(viewContainerForSort.transform, transform.GetChild(0), Vector3.down * 15f);

				sortView = Instantiate(sortViewPrefab).GetComponent<SortView>();
				GameManager.AdjustForUI(sortView.transform, viewContainerForSort.transform);
				sortView.Init(DeckMenu.deckSortLables);

				viewContainerForSort.MoveAndFit();
			}
		}
		else
		{
			if (viewContainerForSort != null)
			{
				viewContainerForSort.MoveAndDestroy(true);
				return;
			}

			if (viewContainerForGeneral == null)
			{
				DeckMenu.sortedDeckBox = new List<General>(GameManager.m_player.general_box);
				DeckMenu.SortDeckBox(DeckMenu.sortedDeckBox);

				viewContainerForGeneral = Instantiate(viewContainerPrefab).GetComponent<ViewContainer>();
				viewContainerForGeneral.name = "viewContainerForGeneral";
				GameManager.AdjustForUI(viewContainerForGeneral.transform, transform.GetChild(0), Vector3.down * 15f);

				tableView = Instantiate(tableViewPrefab).GetComponent<TableView>();
                if (IsStoryMode)
                {
                    tableView.GetComponent<UIPanel>().depth = 81;
                }
				GameManager.AdjustForUI(tableView.transform, viewContainerForGeneral.transform);
				tableView.Init(TableItem.Type.General_selectDeck, true);

				viewContainerForGeneral.MoveAndFit();
			}
		}
	}

	public override void SwitchToSort()
	{
		if (viewContainerForGeneral != null)
		{
			DeckMenu.sortingInGeneral = true;
			currentGeneralSelection = -1;
		}
	}

	public override void BackFromGeneralSort(int newSortIndex)
	{
		if (DeckMenu.sortingInGeneral)
		{
			DeckMenu.curDeckSortIndex = newSortIndex;
			DeckMenu.sortedDeckBox = new List<General>(GameManager.m_player.general_box);
			DeckMenu.SortDeckBox(DeckMenu.sortedDeckBox);
			DeckMenu.sortingInGeneral = false;
		}
	}



    public void ReservedFocusQuest(int quest_id)//選択したクエストにフォーカス
    {
		NotEditor.Debug.LogWarning("ReservedFocusQuest: " + quest_id);
        reservedFocusQuestId = quest_id;
		_StoryMode = GameManager.mStoryMode;
        if (IsStoryMode)
        {
        
            if(darkScreen == null)
            {
                darkScreen = Instantiate(darkScreenPrefab).GetComponent<DarkScreen>();
                GameManager.AdjustForUI(darkScreen.transform, darkScreenLayer3.transform, Vector3.zero, Vector3.one * 100f);
            }
            darkScreen.FadeOutAndIn(()=> { return; }, 0.1f, 0.5f, true, null);
            GameManager.curDirectoryName = new StringBuilder("StorySelect");
        }
        if (IsStoryMode)//予約してるストーリーが判明してるので、ストーリー中にそのシナリオタブに遷移する。
        {
            if (reservedFocusQuestId != 0)
            {
                for (int i = 0; i < (MasterData.scenario.data.Count - 1); i++)
                {
                    var mdscenario = MasterData.scenario.data[i];
                    var nextScenario = MasterData.scenario.data[(i + 1)];
                    if (mdscenario.story_id <= reservedFocusQuestId && nextScenario.story_id > reservedFocusQuestId)
                    {
                        _StoryIndex = mdscenario.id;
                        break;
                    }
                    else
                    {
                        _StoryIndex = nextScenario.id;
                    }
                }
            }
        }
        GameManager.mStoryMode = false;
    }

    IEnumerator _story()
    {
        GameManager.curQuestId = m_quest.mdStory.id;
        yield return gameManager.StartCoroutine(gameManager.StartStoryCutIn(m_quest.mdStory));

        StartCoroutine(correspondenceManager.GetScenarioStatus(
            (CorrespondenceManager.ScenarioStatus res) =>
            {
                SetStoryMap(res);
            }));

        tabBackBase.SetActive(true);
        IsCutScene = false;
        NotEditor.Debug.Log("Story:Cut Scene End");
    }

    /// <summary>
    /// DarkScreenをFadeInAndDeleteで消すより前に呼び出してください
    /// </summary>
    /// <param name="cb"></param>
    public void StartDarkScreenFadeOutAndDelete(Action cb,OutgameUnitView _unitView)
    {
        DarkScreen darkScreen_tmp  = Instantiate(darkScreenPrefab).GetComponent<DarkScreen>();
        GameManager.AdjustForUI(darkScreen_tmp.transform, darkScreenLayer3.transform, Vector3.zero, Vector3.one * 100f);
        darkScreen_tmp.FadeOutAndIn(()=> {
            cb(); 
        },0.25f,0.65f,true, _unitView );
    }

    public bool IsChooseHelperOrDeck()
    {
        switch (curSub)
        {
            case Sub.ChooseHelper_quest:
            case Sub.ChooseHelper_conquer:
            case Sub.ChooseHelper_unexplored:
                return true;

            case Sub.ChooseDeck_quest:
            case Sub.ChooseDeck_conquer:
            case Sub.ChooseDeck_unexplored:
                return true;
        }

        return false;
    }
}

/*
 * Runs one battle scene from loading to result. The Start coroutine waits for master data and the
 * UnitManager and PrefabManager singletons. It then builds the enemy rows from stage data or rival
 * characters, pads and trims the ralmerex slots, preloads prefabs, creates one UnitButton per own
 * character and finally sets isInit. Once isInit is true, Update drives each frame: it checks for
 * clear and loss, refreshes UnitManager, spawns the next wave, scrolls the camera and background,
 * and updates gauges and missions. The pause and continue menus are coroutines that pause units
 * and poll selection fields set by button callbacks. The battle ends through gotoOutgameTime,
 * which clearCheck turns into gotoOutgame to pass results to the next scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Pritevo.Common;
using Pritevo.Audio;
using Pritevo.MasterDataManager;
using Pritevo.Utility;
using Pritevo.Utility.NotEditor;
using DG.Tweening;
using Pritevo.SceneParameter;
using Pritevo.Configurate;

namespace Pritevo.Ingame
{
	public class IngameScene : SceneRoot
	{
        #region TweenUtil
        /// <summary>
        /// Public ease and duration values, editable in the Unity inspector; they sit with the
        /// RalmerexEaseSetting presets under the same region.
        /// </summary>
        public Ease ralmerexMoveEase1 = Ease.InOutSine;
        public float ralmerexMoveTime1 = 0.5f;
        public float ralmerexMoveTimeW = 0.20f;
        public Ease ralmerexMoveEase2 = Ease.InOutSine;
        public float ralmerexMoveTime2 = 0.7f;
        public Ease ralmerexMoveEaseAlpha = Ease.InQuint;
        public Ease ralmerexMoveEaseScale = Ease.InQuint;
        #endregion
        #region TOP
        /// <summary>
        /// Multiplied into Time.timeScale by updateGameSpeed. With a slider value of 0.25 the scale
        /// is 0.25 * 1 * 4 = 1.0 at normal speed and 0.25 * 4 * 4 = 4.0 in hayaokuri.
        /// </summary>
        const float gameSpeedMul = 4f;
        /// <summary>
        /// Seconds of real time that hitStopProc freezes Time.timeScale at 0, and also the duration
        /// of the menu slide-in tween in menuScrollIn.
        /// </summary>
        const float stopSecond = 0.2f;

		/// <summary>
		/// Static reference exposed through Instance; Awake sets it and OnDestroy sets it back to
		/// null.
		/// </summary>
		static IngameScene _instance = null;
        static int kassenCou = 0;

		
		/// <summary>
		/// Starts at 1 and is overwritten in Start, in this order: scene parameter stage_id, config
		/// stage_num, festa preset, tutorial (forced to 1), kassen (9999).
		/// </summary>
		public int stageNo = 1;
        /// <summary>
        /// Set by a win, by loseProc and by cantPlayIngame; while true, putOwnUnit, respawn and
        /// checkLose do nothing.
        /// </summary>
        public bool isClear = false;
        public bool isWin = false;
        public bool isLose = false;
        public bool isQuit = false;

		/// <summary>
		/// Wave number of the last spawned wave; respawn increments it and matches it against
		/// MdStage.wave_id.
		/// </summary>
		int respawnCou = 0;
        /// <summary>
        /// Start sets this to Time.time + 6.5; until that time passes, isAbleRespawn is false, so
        /// no waves spawn, the pause menu stays closed and the hayaokuri button is not enabled.
        /// </summary>
        float respawnStartTime = 0f;
        /// <summary>
        /// Start copies this into scrollPos, and trap rows with a start_condition are placed at
        /// this value plus their start_condition.
        /// </summary>
        float scrollPosInit = -1f;
        float lastGameSpeedSlider = 0f;
        bool isHayaokuri = false;
        public bool isTimeCount = false;
        /// <summary>
        /// Becomes true once at frame 10 of Update, which also starts the battle clock.
        /// </summary>
        bool isDispShutsujin = false;  // 出陣表示をして、カウントダウンか BGM が来た状態になった
        /// <summary>
        /// Enemy rows for this battle. A row with a non-zero wave_id opens a wave group, and
        /// respawn treats the rows with wave_id 0 that follow it as members of that group.
        /// </summary>
        List<MasterDataManager.MdStage> stageData;
        List<UnitButton> unitButtonList;
        List<Sprite> unitCardList;
        public int continueRemainTimes = 0;
        int unitInitCou = 0;
		
		/// <summary>
		/// Camera X in world units. Update moves it toward the frontmost own unit, and spawnPosOwn
		/// and spawnPosEne are measured from it.
		/// </summary>
		public float scrollPos = 0f;
		float scrollPosMax = 100000000;
		public float scrollPosBak = 0;
		/// <summary>
		/// Until this is true, the camera only scrolls forward; the first scroll step or
		/// putFriendUnit putting the helper sets it.
		/// </summary>
		public bool scrollDone = false;
		
		GameObject View_SS5_Pos = null;
        UISprite gageSpriteBlue;
        UISprite gageSpriteRed;
        GameObject gageSliderOfs;

        public GameObject menuButton;
        public GameObject bossTelopSkip;
        public GameObject bossTelopSki2;

        public GameObject flashRalmerex;
        public GameObject flashButton;

        public RalmerexMove ralmerexMove;

        /// <summary>
        /// Counts Update frames after isInit. Frame 3 sets isReady, and frame 10 starts the clock
        /// and the opening telop.
        /// </summary>
        public int ingameFrameCou = 0;
        
        public int kaifukuRequest = 0;
        /// <summary>
        /// Character id of the requester; gaugeAllProc fills powChargeLvl of every other own unit
        /// on the map and then resets this to 0.
        /// </summary>
        public int gaugeAllRequest = 0;
        
        string bgmStart = string.Empty;
        string bgmName = string.Empty;
        /// <summary>
        /// Count of own non-helper buttons made by putUnitButtons; putFriendUnit compares live own
        /// units against it.
        /// </summary>
        public int unitMax = 0;
        /// <summary>
        /// 0 when there is no helper, 2 after putUnitButtons creates a helper button, and 1 after
        /// putFriendUnit puts the helper; checkLose only acts while it is 0. The Bak copy restores
        /// it after a continue.
        /// </summary>
        public int isExistHelperStat = 0;
        public int isExistHelperStatBak = 0;
        public UnitButton helperUnitButton = null;

        public Dictionary<int, string> ralmerexColor = new Dictionary<int, string>()
        {
            {1, "y"},{2, "y"},{3, "n"},{4, "r"},{5, "r"},
            {6, "g"},{7, "g"},{8, "g"}
        };
        
        /// <summary>
        /// Passed once to UnitManager.setEffecPos near the end of Start.
        /// </summary>
        public string effectPos = string.Empty;  // エフェクトを UI に出すか、シーンに出すか
        
        /// <summary>
        /// gotoOutgame copies both lists pairwise using the treasure list's count as the index
        /// bound, so the two must stay the same length.
        /// </summary>
        public List<int> item_takarabako_id = new List<int>();
        public List<int> item_senrihin_id = new List<int>();
        
        /// <summary>
        /// Three preset tween configurations of RalmerexEaseSetting, each with a zero timew.
        /// </summary>
        public List<RalmerexEaseSetting> ralmerexEaseSetting = new List<RalmerexEaseSetting>()
        {
            new RalmerexEaseSetting()
            {
                ease1 = Ease.InBack, time1 = 1.0f, timew = 0.0f,
                ease2 = Ease.InOutBack,  time2 = 0.5f
            },
            new RalmerexEaseSetting()
            {
                ease1 = Ease.InOutCubic, time1 = 1.0f, timew = 0.0f,
                ease2 = Ease.OutBack,    time2 = 0.5f
            },
            new RalmerexEaseSetting()
            {
                ease1 = Ease.OutBack,    time1 = 1.0f, timew = 0.0f,
                ease2 = Ease.OutCirc,  time2 = 0.5f
            },
        };
		
        /// <summary>
        /// Counts the putOwnUnit calls that pass the isClear check.
        /// </summary>
        int putOwnUnitCou = 0;

        /// <summary>
        /// Number of power attacks; mission type 1 completes once it reaches the mission's
        /// type_param.
        /// </summary>
        public int powerAttackCou = 0;
        public Dictionary<int, int> powerAttack = new Dictionary<int, int>();

		/// <summary>
        /// ミッション対策
        /// </summary>
        public int teamUnitCou = 0;
        /// <summary>
        /// Flags read by checkMission types 4 and 5; they count only when isWin is also true.
        /// </summary>
        public bool isDeadAnyUnit = false;
        public bool isDamagedOwn = false;
        /// <summary>
        /// teamUnitCou is counted in Start from own characters that are neither helper nor rival,
        /// and mission type 3 compares it with type_param.
        /// </summary>
        public int chainCou = 0;
        public int partyCou = 0;
        public List<int> ownCharacterID = null;

        /// <summary>
        /// Scaled seconds accumulated while isTimeCount; isAbleGameGoing requires at least 2.5.
        /// </summary>
        public float clearSecond = 0f;
        /// <summary>
        /// Becomes scorePoint in gotoOutgame, except for a quit challenge, which scores 0.
        /// </summary>
        public int totalDamage = 0;
        /// <summary>
        /// Real seconds added only while the game is actually running, multiplied by 4 in
        /// hayaokuri, so a 1/60 s frame adds 4/60.
        /// </summary>
        public float timeaattackTime = 0f;

        /// <summary>
        /// Start adds exactly three entries, one each for mission_id1 to mission_id3; gotoOutgame
        /// reads indexes 0 to 2, and an id of -1 is skipped by checkMission.
        /// </summary>
        public List<int> missionId = new List<int>();
        public List<bool> isMissionComplete = new List<bool>();

        public bool isTutorial = false;
        public bool isKassen = false;

        /// <summary>
        /// Selection protocol shared with the button callbacks: -1 means no menu is open, 0 means
        /// waiting for input, 1 means Yes and 2 means No.
        /// </summary>
        public int pauseMenuSelection = -1;
        public int continueMenuSelection = -1;

		SceneParameterArg_OutgameToIngame_Character otasukeChara = null;

        /// <summary>
        /// respawn spawns no wave while this is true.
        /// </summary>
        public bool isDisableRespawn = true;
        /// <summary>
        /// Highest treasure value among the weapons and armour of own non-helper characters,
        /// computed in Start.
        /// </summary>
        public float treagure_drop_up = 0.0f;
        
        public UISprite hayaokuriSpr;
        public TweenScale hayaokuriTweenScale;

        /// <summary>
        /// 0 means no exit is scheduled; otherwise clearCheck leaves the scene once Time.time
        /// reaches it.
        /// </summary>
        public float gotoOutgameTime = 0f;
		
		/// <summary>
		/// Set as the last step of Start; Update, isAbleRespawn, checkLose and gaugeAllProc all
		/// wait for it.
		/// </summary>
		bool isInit = false;
        GameObject menuRootObj;
        GameObject pauseMenuObj;
        GameObject continueMenuObj;
        UILabel continueRemainTimesUILabel;
        GameObject tsuushinErrorMenuObj;
        /// <summary>
        /// Panels under menuRootObj; menuScrollIn activates only the requested one and deactivates
        /// the rest.
        /// </summary>
        List<GameObject> menuObjList;

        GameObject _button5SprObj = null;
        UISprite _button5SprSpr = null;

        int pauseShortTimeCou = 0;
        /// <summary>
        /// Turns true once respawnStartTime has passed, and the hayaokuri TweenScale is enabled at
        /// that moment.
        /// </summary>
        bool isAbleHayaokuri = false;
        /// <summary>
        /// Pending slide-out tween. A new slide-in kills it first, and because DOTween's Kill does
        /// not complete the tween by default, its OnComplete cannot hide the menu that just opened.
        /// </summary>
        Tweener menuTween = null;
        /// <summary>
        /// The two flags exclude each other: pauseMenu refuses while isMenuContinue is set, and
        /// continueMenu refuses while isMenuPause is set.
        /// </summary>
        bool isMenuPause = false;
        bool isMenuContinue = false;
        /// <summary>
        /// Outcome of the continue menu, polled every frame by _continueCheck; None means
        /// undecided.
        /// </summary>
        public enum kContinueStatus
        {
            None,
            OK,
            NO,
            Error
        }

        public kContinueStatus continueStatus = kContinueStatus.None;
        /// <summary>
        /// Added as a component for one DoContinue call in _continueMenu and destroyed right after
        /// it.
        /// </summary>
        CorrespondenceManager cm;

		/// <summary>
		/// Registers this object as the static instance; the log shows which instance is being
		/// replaced.
		/// </summary>
		void Awake()
		{
            NotEditor.Debug.Log("■■■ IngameScene.Awake()。_instance (" + _instance + ") を " + this + " を代入します。");
			_instance = this;
		}
        
		void OnDestroy()
		{
            NotEditor.Debug.Log("■■■ IngameScene.OnDestroy()。_instance (" + _instance + ") に null を代入します。");
			_instance = null;
		}
		/// <summary>
		/// Runs only when the garbage collector finalizes the managed object and does nothing but
		/// log.
		/// </summary>
		~IngameScene()
		{
			NotEditor.Debug.Log("■■■ ~IngameScene().");
		}
		public static IngameScene Instance
		{ 
			get {return _instance;} 
			set { _instance = value;}
		}

		/// <summary>
		/// Unity runs Start as a coroutine. Each step that yields a nested coroutine finishes
		/// before the next step runs, and everything after the wait loops reads MasterData,
		/// UnitManager and PrefabManager, so those waits must come first.
		/// </summary>
		IEnumerator Start()
		{
            // Initializes DOTween in safe mode with verbose logging and raises its tween and
            // sequence capacities.
            DOTween.Init(recycleAllByDefault:false, useSafeMode:true, logBehaviour:LogBehaviour.Verbose).SetCapacity (200,100);
            DOTween.SetTweensCapacity(300,200);
            // Defaults before any scene parameter or config is read: stage 1 and ten continues.
            this.stageNo = 1;
            this.continueRemainTimes = 10;


            // メニュー関連
            this.pauseMenuObj = GameObject.Find("PauseMenu");
            // Each panel is looked up while still active, because GameObject.Find skips inactive
            // objects, and only then hidden.
            this.pauseMenuObj.SetActive(false);
            this.continueMenuObj = GameObject.Find("ContinueMenu");
            this.continueRemainTimesUILabel = GameObject.Find("ContinueRemainTimes").GetComponent<UILabel>();
            this.continueMenuObj.SetActive(false);
            this.tsuushinErrorMenuObj = GameObject.Find("TsuushinErrorMenu");
            this.tsuushinErrorMenuObj.SetActive(false);
            this.menuRootObj = GameObject.Find("MenuRoot");
            this.menuRootObj.SetActive(false);
            this.menuObjList = new List<GameObject>(){
               this.pauseMenuObj, this.continueMenuObj, this.tsuushinErrorMenuObj
            };

            
            // The parameter is null when the scene starts without the outgame scene; putTestTeam
            // creates it later in that case.
            if (SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame != null) {
			   this.stageNo = SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame.stage_id;
            }

            IngameUtil.correctScreenSize();

            // テストモードで UnitButton を出している場合も有るので先に消す
            GameObject unitButtonEditor = GameObject.Find("UnitButton");
            if (unitButtonEditor) {
                DestroyImmediate(unitButtonEditor);
            }

            // LoadData is awaited and isLoadComplete is still polled, then the loops wait until
            // both manager singletons report isInitEnd.
            yield return StartCoroutine(MasterData.Instance.LoadData());
            while (MasterData.Instance.isLoadComplete() == false) {
                yield return null;
            }
            while (UnitManager.Instance.isInitEnd == false) {
                yield return null;
            }
            while (PrefabManager.Instance.isInitEnd == false) {
                yield return null;
            }

			// Turns off vsync so that the 60 fps target set next governs the frame rate.
			QualitySettings.vSyncCount = 0;
			Application.targetFrameRate = 60;

			this.isClear = false;
            this.respawnCou = 0;
            // Uses scaled Time.time, so in hayaokuri the 6.5 s delay passes faster in real time.
            this.respawnStartTime = Time.time + 6.5f;

            // Reads the GameSpeed slider before Start destroys that object further down; the value
            // stays in lastGameSpeedSlider for every later updateGameSpeed.
            this.lastGameSpeedSlider = GameObject.Find("GameSpeed").GetComponent<UISlider>().value;
            // Loop mode begins in hayaokuri; updateGameSpeed then applies the resulting
            // Time.timeScale.
            if (Configurate.Config.Instance.configObject.is_ingame_loop) {
                this.isHayaokuri = true;
            }else {
                this.isHayaokuri = false;
            }
            this.updateGameSpeed();

            
            gageSpriteBlue = GameObject.Find("Gage_Blue").GetComponent<UISprite>();
            gageSpriteRed = GameObject.Find("Gage_Red").GetComponent<UISprite>();
            gageSliderOfs = GameObject.Find("SliderOfs");

            
            GameObject gage = GameObject.Find("GageOfsY");
            // The gauge is placed at y 150, and the sequence first "moves" it to that same point
            // for 3 s, which acts as a delay, then slides it to 0 over 1 s.
            gage.transform.localPosition = new Vector3(0f,150f,0f);

            var _myseq = DOTween.Sequence();
				_myseq
                .Append(gage.transform.DOLocalMove(new Vector3(0f,150f,0f), 3f))
                .Append(gage.transform.DOLocalMove(new Vector3(0f,0f,0f), 1f))
				.Play();

            float width = (float)Screen.width;
            float height = (float)Screen.height;
            // When the screen is narrower than the 1.775 base ratio, three UI roots are scaled
            // uniformly; for example 4:3 gives 1.333 / 1.775 ≈ 0.751. Wider screens keep scale 1.
            float nowRatio = width / height;
            
            
            float baseRatio = 1.775f;
            if (nowRatio < baseRatio) {
                float ofsRatio = nowRatio / baseRatio;
            
                GameObject UI_Lower = GameObject.Find("UI_Lower");
                if (UI_Lower) {
                    UI_Lower.transform.localScale = new Vector3(ofsRatio, ofsRatio, ofsRatio);
                }

                // 下の体力ゲージは Lower があるかないかでシーン全体とは別で動かす必要がある
                GameObject UI_hp_gage_Anchor = GameObject.Find("UI_hp_gage_Anchor");
                if (UI_hp_gage_Anchor) {
                    UI_hp_gage_Anchor.transform.localScale = new Vector3(ofsRatio, ofsRatio, ofsRatio);
                }

                GameObject FlashRalmerexRoot = GameObject.Find("FlashRalmerexRoot");
                if (FlashRalmerexRoot) {
                    FlashRalmerexRoot.transform.localScale = new Vector3(ofsRatio, ofsRatio, ofsRatio);
                }
            }


            stageData = new List<MasterDataManager.MdStage>();
			// Fallback background used when no stage row supplies bg_name, which is always the
			// case on the kassen path.
			string bgName = "BG_005";
            bgmStart = string.Empty;

            // Config list of ralmerex ids; a festa preset below may replace it.
            string ralmerex_list = Configurate.Config.Instance.configObject.ralmerex_list;
            
            // A non-empty stage_num overrides the stage; int.Parse throws on non-numeric text.
            if (Configurate.Config.Instance.configObject.stage_num != string.Empty) {
              stageNo = int.Parse(Configurate.Config.Instance.configObject.stage_num);
            }

            {
                // festa_mode 1 and 2 pick the first two presets, and any other non-zero value
                // picks the third.
                if (SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame != null &&  
                    SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame.festa_mode != 0)  {
                    int sensyou_stage = SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame.festa_mode;
                    
                    // ステージフェスタの小旗本陣
                    string qc = sensyou_stage == 1 ? "10000|100|411,435,459,460,463,460" :
                                // ステージフェスタの先陣
                                sensyou_stage == 2 ? "10001|103|471,473,404,406,490,474,436,403,435,475,491,466" :
                                    // ステージフェスタの中陣
                                    "10002|102|403,427,443,491,407,431,447,469,495,444,426,471,441,402";

                    // Each preset is split on '|' into three parts: the stage number, the test
                    // team number given to putTestTeam, and a comma list that replaces
                    // ralmerex_list.
                    string[] re = qc == null ? null : qc.Split(new char[]{'|'});
                    if (re != null && re.Length == 3) {
                        this.stageNo = int.Parse(re[0]);
                        putTestTeam (int.Parse(re[1]));

                        ralmerex_list = string.Copy(re[2]);
                    }
                }
            }
            
           totalDamage = 0;
            // The battle becomes kassen if any incoming character is marked is_rival.
            if(SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame != null) {
                foreach (SceneParameterArg_OutgameToIngame_Character c in SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame.character) {
                    if (c.is_rival) {
                        isKassen = true;
                        break;
                    }
                }
            }
            
            // Quest 602 forces the tutorial flag, stage 1 and test team 602, replacing any
            // incoming team.
            if (SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame != null && SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame.quest_id == 602) {
              isTutorial = true;
              this.stageNo = 1;
              putTestTeam (602);
            }
            // With no parameter or an empty character list, the config test team is used;
            // putTestTeam creates the parameter object if needed.
            if (SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame == null || SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame.character.Count == 0) {
              NotEditor.Debug.Log ("Outgame のチーム指定が無いので、テストチームを出します。チームNo = " + Configurate.Config.Instance.configObject.test_team_num);
              putTestTeam (IngameUtil.StringToInt(Configurate.Config.Instance.configObject.test_team_num));
            } 

            // Kassen builds synthetic stage rows, one per rival character. Only the first row gets
            // wave_id 1, stage 9999 and the start BGM, so respawn treats the rivals as one group
            // opened by that row.
            if (isKassen) {
                foreach (SceneParameterArg_OutgameToIngame_Character c in SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame.character) {
                    if (c.is_rival) {
                        MdStage s = new MasterDataManager.MdStage ();
                        if (this.stageData.Count == 0) {
                            NotEditor.Debug.Log ("合戦です。ステージデータ 9999 を作ります。");
                            isKassen = true;
                            this.bgmStart = "BGM_0002";
                            this.stageNo = 9999;
                            s.wave_id = 1;
                        }
                        s.character_id = c.character_id;
                        s.level = c.level;
                        this.stageData.Add (s);
                    }
                }
            }
            // The master stage table is read as blocks: a row with a non-zero stage_id opens a
            // block, and rows with stage_id 0 continue it. The local stage_id holds stageNo only
            // inside the first matching block; another non-zero id, including a repeat of stageNo,
            // resets it to 0. For stageNo 3 with rows (3, char 10), (0, char 11), (4, char 12),
            // stageData gets 10 and 11.
            if (!isKassen) {
                int stage_id = 0;
                int enemyCharaIndex = 0;
                bool isFoundStage = false;  // stageId が被って出てきた時に 2 つ目をスルーするためのフラグ

                foreach (MasterDataManager.MdStage s in MasterDataManager.MasterData.stage.data) {
                    if (s.stage_id != 0) {
                        if (s.stage_id == this.stageNo && !isFoundStage) {
                            if (stage_id == 0) {
                                isFoundStage = true;
                                bgName = s.bg_name;
                                stage_id = s.stage_id;
                            }
                        }else{
                            stage_id = 0;
                        }
                    }

                    if (stage_id == stageNo && s.character_id != 0) {
                        // 敵の情報がある
                        if (Configurate.Config.Instance.configObject.enemy_character_id != null &&
                            Configurate.Config.Instance.configObject.enemy_character_id.Length > 0) {
                            // A config enemy list overrides each enemy row in place. Because
                            // foreach could not assign to a struct's fields, MdStage is a class,
                            // so these edits change the shared MasterData row. Entries cycle by
                            // enemy index after spaces and '=' are removed; "105_lv20,33" gives
                            // 105 at level 20, then 33 at level 1, then 105 again.
                            s.level = 1;
                            s.character_id = 1;
                            string[] characterList = Configurate.Config.Instance.configObject.enemy_character_id.Replace(" ",string.Empty).Replace("=",string.Empty).Split(new char[]{','});
                            if (characterList.Length > 0) {
                                string[] paramList = characterList[ enemyCharaIndex % characterList.Length ].Split(new char[]{'_','|'});
                                foreach (string param in paramList) {
                                    if (param.StartsWith("lv")) {
                                        s.level = int.Parse(param.Substring(2));
                                    }else{
                                        s.character_id = int.Parse(paramList[0]);
                                    }
                                }
                            }
                        }
                        
                        // The start BGM is the bgm_name of the first enemy row that has one.
                        if (bgmStart == string.Empty) {
                            if (s.bgm_name != string.Empty) {
                                bgmStart = s.bgm_name;
                            }
                        }
                        this.stageData.Add (s);
                        enemyCharaIndex ++;
                    }
                }
                if (bgName == null) {
                    NotEditor.Debug.LogWarning("bg_name が 該当の MasterData.stage から見つからない");
                }
            }

            // A non-empty debug_bg_name replaces the background chosen from stage data.
            if (Configurate.Config.Instance.configObject.debug_bg_name != string.Empty) {
                bgName = Configurate.Config.Instance.configObject.debug_bg_name;
            }
            NotEditor.Debug.Log("Ingame : ステージNo = " + stageNo + ", 行数 = " + this.stageData.Count); 
	

			// Each comma token is parsed, with TryParse leaving 0 on bad text, and kept only when
			// its item_category is 3, up to kRalmerexMochikomiMax entries. The incoming
			// ralmerex_id list is replaced only if at least one entry is kept.
			if (ralmerex_list != null) {
				List<int> ralmerexIdList = new List<int>();
				string[] tok = ralmerex_list.Split(new char[]{','});
				foreach(string str in tok) {
					int ralmerexId;
					int.TryParse(str, out ralmerexId);
					if (MasterData.item[ralmerexId].item_category == 3) {
						ralmerexIdList.Add(ralmerexId);
                        if (ralmerexIdList.Count >= SceneParameterArg_OutgameToIngame.kRalmerexMochikomiMax) {
                            break;
                        }
					}
				}
				if (ralmerexIdList.Count > 0) {
					SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame.ralmerex_id = ralmerexIdList;
				}
			}
			// ハルナはデッキ所持数
			int cou = SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame.ralmerex_id.Count; 
			// ハルナはエディット所持数
			int max = SceneParameterArg_OutgameToIngame.kRalmerexMochikomiMax;
			
			List<int> ralmerex_id = SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame.ralmerex_id;
			// Pads the list up to max by cycling from a random start. For example [A,B,C] with max
			// 6 and start 1 becomes [A,B,C,B,C,A]. An empty list is padded with zeros instead.
			if (cou > 0) {
                int randomIndex = IngameUtil.randomRange(0, cou-1);
				for (int i = cou; i < max; i ++) {
                    ralmerex_id.Add(ralmerex_id[randomIndex]);
					randomIndex = (randomIndex + 1) % cou;
				}
			}else{
				for (int i = cou; i < max; i ++) {
					ralmerex_id.Add(0);
				}
			}
			
			// Ids of own characters that are neither rival nor helper; a slot whose item belongs
			// to any other character is cleared to 0.
			List<int> _charaList = new List<int>();
			foreach (SceneParameterArg_OutgameToIngame_Character c in SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame.character) {
				if (c.is_rival == false && c.is_helper == false) {
					_charaList.Add(c.character_id);
				}
			}

			for (int i = 0; i < ralmerex_id.Count; i ++) {
				if (ralmerex_id[i] != 0 && _charaList.Contains(MasterData.item[ralmerex_id[i]].ralmerex_character_id) == false) {
					NotEditor.Debug.Log("チームの武将に " + MasterData.item[ralmerex_id[i]].ralmerex_character_id + " がいないので、" + ralmerex_id[i] + " を消します。");
					ralmerex_id[i] = 0;
				}
			}

			// blankCou uses the count from before padding. If max were 10 and cou 7, blankCou 3
			// gives ratio 0.4 and sukaCou (int)(10 * 0.4) = 4 slots to clear.
			int blankCou = max - cou;
			float sukaRatio = blankCou >= 5 ? 0.6f :
								blankCou >= 4 ? 0.5f :
									blankCou >= 3 ? 0.4f :
										blankCou >= 2 ? 0.3f : 0.2f;
			int sukaCou = (int)( (float)max * sukaRatio );
			for (int i = 0; i < sukaCou; i ++) {
                // Each pass starts at a random index and probes forward circularly for a non-zero
                // slot to clear; once every slot is already 0, a pass clears nothing.
                int index = IngameUtil.randomRange(0, max-1);
				for (int j = 0; j < max; j ++) {
					if (ralmerex_id[index] != 0) {
		              ralmerex_id[index] = 0;
		              break;
		            }
		            index = (index+1)%max;
				}
			}

			// 武器防具が 0 化しているところにデフォルトを入れてやる
			foreach(SceneParameterArg_OutgameToIngame_Character c in SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame.character) {
					if (c.buki_id <= 0) {
						c.buki_id = Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.defaultBukiId(c.character_id);
					}
					if (c.bougu_id <= 0) {
						c.bougu_id = Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.defaultBouguId(c.character_id);
					}
			}
			
			// 戦局ゲージ
			foreach (SceneParameterArg_OutgameToIngame_Character c in SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame.character) {
				if (!c.is_helper && !c.is_rival) {
					this.senkyokuPowerAll[c.is_rival ? 1 : 0] += MasterData.character[c.character_id].cost;
				}
			}
			// Enemy power is the summed cost of stage rows whose boss_warning is not 2 and whose
			// character UnitManager does not report as isNoTgt.
			foreach (MasterDataManager.MdStage s in stageData) {
				if (s.boss_warning != 2) {
                    if (!Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.isNoTgt(s.character_id)) {
                        this.senkyokuPowerAll[1] += MasterData.character[s.character_id].cost;
                    }
				}
			}
			// Now is the live value and Org is kept so that a continue can restore the own side;
			// All is the denominator in setHpGage.
			for (int i=0; i<2; i++) {
				this.senkyokuPowerNow[i] = this.senkyokuPowerOrg[i] = this.senkyokuPowerAll[i];
			}
			// 戦局ゲージ
			
			
			ownCharacterID = new List<int>();
            // Loads a prefab for every non-rival character and records its id; helpers are loaded
            // but not counted in teamUnitCou.
            foreach(SceneParameterArg_OutgameToIngame_Character c in SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame.character) {
                if (c.is_rival) {
                    continue;
                }
                if (!c.is_helper && !c.is_rival) {
                    teamUnitCou++;
                }

                Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.loadPrefab(c.character_id);
				ownCharacterID.Add(c.character_id);
            }
            foreach(MasterDataManager.MdStage s in stageData) {
                Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.loadPrefab(s.character_id);
            }


			// Effect prefabs are registered from each character's master default weapon, not from
			// the equipped buki_id; atk_effect may hold several names separated by '|'.
			foreach(SceneParameterArg_OutgameToIngame_Character c in SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame.character) {
                if (c.is_rival) {
                    continue;
                }
				int buki_id = MasterData.character[c.character_id].default_buki_id;
                Utility.SingletonMonoBehaviour_OneScene<PrefabManager>.Instance.addArray( MasterData.item[buki_id].atk_effect.Split(new char[]{'|'}) );
                Utility.SingletonMonoBehaviour_OneScene<PrefabManager>.Instance.add( MasterData.item[buki_id].hit_effect );
			}
			foreach(MasterDataManager.MdStage s in stageData) {
				int buki_id = MasterData.character[s.character_id].default_buki_id;
                Utility.SingletonMonoBehaviour_OneScene<PrefabManager>.Instance.addArray( MasterData.item[buki_id].atk_effect.Split(new char[]{'|'}) );
                Utility.SingletonMonoBehaviour_OneScene<PrefabManager>.Instance.add( MasterData.item[buki_id].hit_effect );
			}

			string[] prefabList = new string[]{
				"UnitKage",
				"ef_death",
                "DamageNum",
				"StatusIcon",
				"Ralmerex",
				"UnitButton",
				"TreasureBox0",
				"TreasureBox1",
                "TreasureBox2",
				"hpBar",
                "efs_Skillstart_Control",

                "efs_telop01_Control",  // 最初の「戦闘開始」と「勝利」「敗北」

            };
			// All names registered so far, including the effects above, are loaded together by the
			// awaited PrefabManager.load.
			foreach(string prefab in prefabList) {
				Utility.SingletonMonoBehaviour_OneScene<PrefabManager>.Instance.add(prefab);
			}
			yield return StartCoroutine(Utility.SingletonMonoBehaviour_OneScene<PrefabManager>.Instance.load());
			
			// 宝箱
			this.treagure_drop_up = 0.0f;
			// Checks both the weapon and the armour of each own non-helper character through
			// ItemBuki.bukiSpec and keeps the largest non-zero treasure value.
			foreach(SceneParameterArg_OutgameToIngame_Character c in SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame.character) {
                if (c.is_rival || c.is_helper) {
                    continue;
                }
                for (int i = 0; i < 2; i ++) {
	                int item_id = (i == 0) ? c.buki_id : c.bougu_id;
	                ItemBuki itemBuki = ItemBuki.bukiSpec(item_id);
	                if (itemBuki.treasure != 0f) {
	                    NotEditor.Debug.Log(MasterData.character[c.character_id].name + " の" + ((i == 0) ? "武器" : "防具") + ":" + MasterData.item[item_id] + "の treasure で倍率アップ = " + itemBuki.treasure);
	                    if (itemBuki.treasure > this.treagure_drop_up) {
	                      this.treagure_drop_up = itemBuki.treasure;
	                    }
	                }
	            }
			}
            if (this.treagure_drop_up != 0f) {
                NotEditor.Debug.Log("宝箱の倍率アップ = " + this.treagure_drop_up);
            }

			// Creates the unit buttons and puts the first unit, then loads the skip button used by
			// boss telops.
			yield return putUnitButtons();
            
            yield return makeSkipButton();
			
			scrollPos = scrollPosInit;
			
			View_SS5_Pos = GameObject.Find("View_SS5");

			// The sprite list is reset before _loadBg fills it for the new background.
			Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.bgColorSprite = new List<SpriteRenderer>();
			yield return Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance._loadBg (bgName);

            Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.setEffecPos(this.effectPos);

			Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.chainNum = GetComponent<ChainNum>();
			
            // The tutorial object is removed outside the tutorial, and the pause menu button is
            // removed inside it; the debug controls are removed in both cases.
            if (!isTutorial) {
                UnityEngine.Object.Destroy(GameObject.Find("Tutorial"));
            }else{
                UnityEngine.Object.Destroy(GameObject.Find("MenuButton"));
            }
			UnityEngine.Object.Destroy(GameObject.Find("ChainAbleTime"));
			UnityEngine.Object.Destroy(GameObject.Find("GameSpeed"));
			UnityEngine.Object.Destroy(GameObject.Find("GotoIngame"));
			
			// The hit-stop loop is started here and runs for the rest of the scene.
			this.hitStopCou = 0;
			StartCoroutine(hitStopProc());
            
            // Update switches BGM only after voiceEndCou reaches 1, so it starts from 0 here.
            AudioManager.Instance.voiceEndCou = 0;

            // Rows with a start_condition are placed now as traps at that offset from the start
            // scroll position; respawn skips these rows.
            foreach (MasterDataManager.MdStage s in stageData) {
                if (s.start_condition != 0) {
                    this.putTrapUnit(s.character_id, scrollPosInit + s.start_condition);
                }
            }

            this.missionId.Add(SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame.mission_id1);
            this.isMissionComplete.Add(false);
            this.missionId.Add(SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame.mission_id2);
            this.isMissionComplete.Add(false);
            this.missionId.Add(SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame.mission_id3);
            this.isMissionComplete.Add(false);

            // From this point Update runs its per-frame logic.
            this.isInit = true;


            yield return null;
        }

        /// <summary>
        /// Builds a test team from MasterData.test_team. It replaces the character and ralmerex
        /// lists of the scene parameter and creates the parameter object first if needed. A row
        /// with a non-zero team_id opens a block, and only rows in a block matching team_no with a
        /// character are used.
        /// </summary>
        void putTestTeam(int team_no) {
            if (SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame == null) {
                SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame = new SceneParameterArg_OutgameToIngame();
            }
            SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame.character = new List<SceneParameterArg_OutgameToIngame_Character>();
            SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame.ralmerex_id = new List<int>();

            int us = 0, chara_index = 0;
            foreach (MasterDataManager.MdTestTeam s in MasterDataManager.MasterData.test_team.data) {
                if(s.team_id != 0) {
                    us = s.team_id;
                }
                if (us == team_no && s.character_id != 0) {
                    SceneParameterArg_OutgameToIngame_Character c = new SceneParameterArg_OutgameToIngame_Character();
                    c.character_id = s.character_id;
                    c.level = s.level;
                    c.buki_id = s.buki_id;
                    c.bougu_id = s.bougu_id;
                    // テストチームの config.cs での書き換え
                    if (Configurate.Config.Instance.configObject.own_character_id != null &&
                        Configurate.Config.Instance.configObject.own_character_id.Length > 0) {
                        // Config override format: comma entries, each split on '_' or '|'.
                        // Prefixes are lv, pa, sp, suketto, bukihosei, buki, bouguhosei and bougu,
                        // and any other token makes the first token the character id. "bukihosei"
                        // is tested before "buki" because it also starts with "buki"; the same
                        // holds for bougu. Example: "12_lv30_pa3_buki501".
                        string[] characterList = Configurate.Config.Instance.configObject.own_character_id.Replace(" ",string.Empty).Replace("=",string.Empty).Split(new char[]{','});
                        if (characterList.Length > 0) {
                            string[] paramList = characterList[ chara_index % characterList.Length ].Split(new char[]{'_','|'});
                            foreach (string param in paramList) {
                                if (param.StartsWith("lv")) {
                                    c.level = int.Parse(param.Substring(2));
                                }else if (param.StartsWith("pa")) {
                                    c.power_attack_lv = int.Parse(param.Substring(2));
                                }else if (param.StartsWith("sp")) {
                                    c.deathblow_lv = int.Parse(param.Substring(2));
                                }else if (param == "suketto") {
                                    c.is_helper = true;
                                }else if (param.StartsWith("bukihosei")) {
                                    c.buki_hosei = int.Parse(param.Substring(9));
                                }else if (param.StartsWith("buki")) {
                                    c.buki_id = int.Parse(param.Substring(4));
                                }else if (param.StartsWith("bouguhosei")) {
                                    c.bougu_hosei = int.Parse(param.Substring(10));
                                }else if (param.StartsWith("bougu")) {
                                    c.bougu_id = int.Parse(param.Substring(5));
                                }else{
                                    c.character_id = int.Parse(paramList[0]);
                                }
                            }
                        }
                    }
                    
                    NotEditor.Debug.Log ("テストチーム武将： 名前:" + MasterData.character[c.character_id].name + ", lv:" + c.level + ", paLv:" + c.power_attack_lv + ", spLv:" + c.deathblow_lv);

					// テストチームにはデフォルト武器防具が String で '0' にして入っているため、ここでデフォルトを入れ込む
					if (c.buki_id <= 0) {
						c.buki_id = Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.defaultBukiId(c.character_id);
					}
					if (c.bougu_id <= 0) {
						c.bougu_id = Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.defaultBouguId(c.character_id);
					}

                    c.is_leader = (chara_index == 0) ? true : false;
                    // OR keeps an is_helper already set by the "suketto" token.
                    c.is_helper |= (s.is_helper != 0);
                    c.is_rival = (s.is_rival != 0);

                    SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame.character.Add(c);

                    // Each non-helper adds up to three random ralmerex ids until
                    // kRalmerexMochikomiMax is reached. The id is the "RALMEREX" tag id plus
                    // (character_id - 1) * 8 plus the random kouka minus 1; for character 5 and
                    // kouka 3 that is base + 32 + 2.
                    if (!c.is_helper) {
                        for (int kk = 0; kk < 3; kk ++) {
                            if (SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame.ralmerex_id.Count < SceneParameterArg_OutgameToIngame.kRalmerexMochikomiMax) {
                                int numOfRalmerex = MasterData.item.tagDic["RALMEREX"].id;
                                int ran = IngameUtil.randomRange(RalmerexKoukaID.kRalmerexKouka_Min, RalmerexKoukaID.kRalmerexKouka_Max) - 1;
                                int ranRalmerex = numOfRalmerex + (c.character_id-1)*8 + ran;
                                SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame.ralmerex_id.Add(ranRalmerex);
                            }
                        }
                    }
                }
                chara_index++;
            }
        }
        
        /// <summary>
        /// PrefabManager.searchByName is run as a coroutine, and the prefab is read from its last
        /// yielded value in Current. Without a prefab, no buttons are made and no unit is put.
        /// </summary>
        IEnumerator putUnitButtons() {
			IEnumerator coroutine;
			coroutine = Utility.SingletonMonoBehaviour_OneScene<PrefabManager>.Instance.searchByName("UnitButton", false, "ingame");
			yield return StartCoroutine(coroutine);
			GameObject prefab = (GameObject)coroutine.Current;
			if (!prefab) {
				yield break;
			}

			GameObject unitButtonRoot = GameObject.Find("UnitButtonRoot");
			GameObject ingameScene = GameObject.Find("IngameScene");
			float xp = -544f;
			this.unitMax = 0;

			this.unitButtonList = new List<UnitButton>();
			
			this.unitCardList = new List<Sprite>();
            // Each non-rival character gets a button 160 units to the right of the previous one,
            // starting at x -544; helpers sit at y -300 but still use up a column.
            foreach(SceneParameterArg_OutgameToIngame_Character c in SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame.character) {
                if (c.is_rival) {
                    continue;
                }
                
                Sprite spr = null;
				// The card texture is loaded from the "ingame_card" asset bundle and wrapped in a
				// centred Sprite; if loading fails, the sprite stays null.
				AssetBundleLoadAssetOperation loadPrefab = AssetBundleManager.LoadAssetAsync ("ingame_card",
                    Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.getBushoCardFileName(c.character_id, c.bougu_id), typeof(Texture2D));
				if(loadPrefab != null){
					yield return StartCoroutine(loadPrefab);
					
					Texture2D _tex = (Texture2D)loadPrefab.GetAsset<Texture2D>();
					if(_tex != null){
                        spr = Sprite.Create(_tex, new Rect(0,0,_tex.width,_tex.height), new Vector2(0.5f, 0.5f));
					}
				}

				GameObject unitButtonObj = (GameObject)Instantiate (prefab);
				if (unitButtonObj != null) {
					unitButtonObj.name = "UnitButton_" + c.character_id.ToString("000");
					unitButtonObj.transform.parent = unitButtonRoot.transform;
					unitButtonObj.transform.localPosition = new Vector3(xp, (c.is_helper) ? -300 : 0, 0f);
					unitButtonObj.transform.localScale = new Vector3(1f, 1f, 1f);
					UnitButton unitButton = unitButtonObj.GetComponent<UnitButton>();
					if (unitButton != null) {
						unitButtonList.Add (unitButton);
						unitButton.unitPutInfo = c;
                        unitButton.charaCardNormal_Unity2DSprite.sprite2D = spr;
                        unitButton.flashButton = Instantiate(this.flashButton);
                        // Maps the button's UI x to the flash clone's local x: -544 maps to -2.87,
                        // and each 640 units adds 11.24. A button at x -384 gives (160 / 640) *
                        // 11.24 - 2.87 ≈ -0.06.
                        float bx = unitButton.transform.localPosition.x;
                        bx -= -544.0f;
                        bx /= 640f;
                        bx = (-2.87f) + bx * 11.24f;
                        unitButton.flashButton.transform.parent = this.flashButton.transform.parent;
                        unitButton.flashButton.transform.localPosition = new Vector3(bx, 2.18f, 0f);
                        unitButton.flashButton.transform.localScale = new Vector3(1f, 1f, 1f);
                        
                        if (c.is_helper) {
                            this.helperUnitButton = unitButton;
                        }
					}
				}

                if (c.is_helper) {
                    this.isExistHelperStat = 2;
                }else{
                    this.unitMax ++;
                }
                this.isExistHelperStatBak = this.isExistHelperStat;
				xp += 160f;
			}

            // RalmerexMove is added at run time and given the number of non-helper buttons.
            this.ralmerexMove = this.gameObject.AddComponent<RalmerexMove>();
            this.ralmerexMove.kMax = unitMax;

            // 1フレーム目でゲージを溜めて、出陣させる
            this.chargeAndPutOne();
			
			yield return null;
		}
        
        /// <summary>
        /// In loop mode every button is fully charged and put. Otherwise each pass adds
        /// shutsujin_gauge_rate * 10 to the buttons in order, and the first to reach 1 is put; a
        /// rate of 0.03 adds 0.3 per pass and is put on the fourth. After 100 passes the first
        /// button visited is put regardless. With no buttons, the battle ends through
        /// cantPlayIngame.
        /// </summary>
        void chargeAndPutOne() {
            int kurikaeshi = 0;
            while (true) {
                if (Configurate.Config.Instance.configObject.is_ingame_loop) {
                    foreach (UnitButton u in this.unitButtonList) {
                        MdCharacter c = MasterData.character[u.unitPutInfo.character_id];
                        u.shutsugekiChargeLvl = 1f;
                        u.putUnit();
                    }
                    break;
                }else{
                    if (this.unitButtonList.Count == 0) {
                        this.cantPlayIngame();
                        break;
                    }
                    foreach (UnitButton u in this.unitButtonList) {
                        MdCharacter c = MasterData.character[u.unitPutInfo.character_id];
                        u.shutsugekiChargeLvl += c.shutsujin_gauge_rate * 10f;
                        if (u.shutsugekiChargeLvl >= 1f) {
                            u.putUnit();
                            return;
                        }else{
                            if (kurikaeshi >= 100) {
                                u.putUnit();
                                return;
                            }
                        }
                    }
                }
                
                kurikaeshi ++;
            }
        }

        /// <summary>
        /// Acts only while fewer own units are alive than unitMax. A pending helper (state 2) is
        /// put first and also unlocks backward scrolling. Otherwise a one-unit team with nobody
        /// alive and own power left puts its non-helper unit once it is fully charged.
        /// </summary>
        public void putFriendUnit() {
            int ownLiveCou = UnitManager.Instance.countOwnLiveUnit();
			NotEditor.Debug.Log("ownLiveCou = " + ownLiveCou + ", unitMax = " + this.unitMax);
            if (ownLiveCou < this.unitMax) {
                if (this.isExistHelperStat == 2) {
                    this.isExistHelperStat = 1;
                    if (helperUnitButton != null) {
                        helperUnitButton.putUnit();
                    }
                    if (Instance != null && Instance.scrollDone == false) {
                        Instance.scrollDone = true;
                    }
                }else if (this.unitMax == 1 && ownLiveCou == 0 && this.senkyokuPowerNow[0] > 0f) {
                    foreach (UnitButton u in this.unitButtonList) {
		            	// 集結ゲージ100%のものを探す
		            	NotEditor.Debug.Log("unitButton.isHelper = " + u.unitPutInfo.is_helper + ", unitButton.izaShutsujin.enabled = " + u.izaShutsujin.enabled);
		            	if (u.unitPutInfo.is_helper == false) {
    		                if (u.shutsugekiChargeLvl >= 1f) {
    		                    u.putUnit();
                                break;
    		                }
		                }
		            }
                }
            }
		}

        public void dbRalmerexShift()
        {
                // Calls ralmerexShift(0), then playVoice with arguments (n, 3) for n from 1 to 5
                // in order.
                UnitManager.Instance.ralmerexShift(0);
                UnitManager.Instance.playVoice(1,3);
                UnitManager.Instance.playVoice(2,3);
                UnitManager.Instance.playVoice(3,3);
                UnitManager.Instance.playVoice(4,3);
                UnitManager.Instance.playVoice(5,3);
        }

        // スクロール in/out Tween と、終了時の処理
        void menuScrollIn(GameObject obj, bool isOut=false) {
            // Slide-in kills any pending slide-out and shows only the requested panel, then moves
            // the root from y 10 to 0 over stopSecond. SetUpdate(true) makes DOTween ignore
            // Time.timeScale, so the tween runs while units are paused. Slide-out moves back up
            // over 0.5 s and hides the root when it completes.
            if (!isOut) {
                if (this.menuTween != null) {
                    this.menuTween.Kill();
                }
                this.menuRootObj.SetActive(true);

                foreach (GameObject g in this.menuObjList) {
                    g.SetActive(g == obj);
                }

                this.menuRootObj.transform.localPosition = new Vector3(0f, 10f, 0f);
                this.menuRootObj.transform.DOLocalMove(new Vector3(0f, 0f, 0f), stopSecond).SetUpdate(true);
            }else{
                this.menuTween = this.menuRootObj.transform.
                            DOLocalMove(new Vector3(0f, 10f, 0f), 0.5f).SetUpdate(true).
                            OnComplete(() => {
                                this._hideMenu();
                            });
            }
        }
        void _hideMenu() {
            this.menuRootObj.SetActive(false);
            this.menuTween = null;
        }

        /// <summary>
        /// True while either the pause menu or the continue menu is open.
        /// </summary>
        public bool isMenuNow
        {
            get {
                return isMenuPause || isMenuContinue;
            }
        }
        // ゲーム起動中
        public void pauseMenu() {
            // Opens only after init and respawnStartTime, with no continue menu open and no result
            // yet. A second call while the menu is open sets selection 2, which closes it like No.
            // Each opening also starts _testAdjust.
            if (!this.isMenuContinue && isAbleRespawn() && !this.isWin && !this.isLose && !this.isClear) {
                if (this.pauseMenuSelection != -1) {
                    this.pauseMenuSelection = 2; 
                }else{
                    isMenuPause = true;
                    StartCoroutine(_pauseMenu());

                    StartCoroutine(_testAdjust());
                }
            }
        }
        /// <summary>
        /// Runs synchronously until its first yield, so pauseMenuSelection is already 0 when
        /// pauseMenu returns. On Yes, it flags a quit and schedules the exit 0.5 scaled seconds
        /// later; either answer resumes units, slides the panel out and resets the state.
        /// </summary>
        IEnumerator _pauseMenu()
        {
            UnitManager.Instance.pauseOrResumeAl2 (true);
            this.menuScrollIn(this.pauseMenuObj);
            
            this.pauseMenuSelection = 0;
            while (this.pauseMenuSelection == 0) {
                yield return null;
            }
            
            if (this.pauseMenuSelection == 1) {
                this.isQuit = true;
                this.gotoOutgameTime = Time.time + 0.5f;  // 0.5 秒後にアウトゲームへ戻る
            }
            UnitManager.Instance.pauseOrResumeAl2 (false);
            this.menuScrollIn(this.pauseMenuObj, true);
            this.pauseMenuSelection = -1;
            this.isMenuPause = false;
        }
        public void pauseMenuYes() {
            this.pauseMenuSelection = 1;
        }
        public void pauseMenuNo() {
            this.pauseMenuSelection = 2;
        }
        /// <summary>
        /// Builds an Adjust SDK event with revenue 1.0 and a fixed transaction id and sends it
        /// through Adjust.trackEvent.
        /// </summary>
        IEnumerator _testAdjust()
        {
            com.adjust.sdk.AdjustEvent adjustEvent = new com.adjust.sdk.AdjustEvent("ADJUST_EVENT_TOKEN");
            adjustEvent.setRevenue(1d, "JPN");
            adjustEvent.setTransactionId("fromIngamePauseMenu");
            com.adjust.sdk.Adjust.trackEvent(adjustEvent);

            yield return null;
        }

        public void continueMenuYes() {
            this.continueMenuSelection = 1;
        }
        public void continueMenuNo() {
            this.continueMenuSelection = 2;
        }
        // コンティニュー選択画面
        public bool continueMenu() {
            this.continueStatus = kContinueStatus.None;
            if (!this.isMenuPause && this.continueRemainTimes >= 1 && 
                MasterData.ingame_settei.tagDic["isDisableContinue"].v0 == 0 &&
                SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame.is_challenge == false && SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame.is_timeattack == false && SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame.is_story == false &&
                !this.isTutorial && SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame.ralmerex_num > 0) {
                this.isMenuContinue = true;
                
                StartCoroutine(_continueMenu());
                return true;
            }
            return false;
        }
        IEnumerator _continueMenu()
        {
            if (this.continueRemainTimes <= 0) {
                this.continueStatus = kContinueStatus.NO;
                yield break;
            }

            // Single-digit counts are shifted 2 units right: 9 is drawn at x 2, and 10 at x 0.
            this.continueRemainTimesUILabel.text = this.continueRemainTimes.ToString();
            this.continueRemainTimesUILabel.transform.localPosition =
                new Vector3 ((this.continueRemainTimes < 10) ? 2 : 0, this.continueRemainTimesUILabel.transform.localPosition.y, 0f);
            
            UnitManager.Instance.pauseOrResumeAl2(true);
            // Real-time waits are used because units are paused at this point.
            yield return new WaitForSecondsRealtime (0.25f);

            // Loops until a decision: No sets status NO. Yes calls DoContinue on a temporary
            // CorrespondenceManager; a null result shows the error panel, waits for any non-zero
            // selection and shows the continue menu again.
            while (true) {
                this.continueMenuSelection = 0;
                this.menuScrollIn(this.continueMenuObj);
                while (this.continueMenuSelection == 0) {
                    yield return null;
                }
                
                if (this.continueMenuSelection == 2) {
                    this.continueStatus = kContinueStatus.NO;
                    break;
                }

                CorrespondenceManager.Continue_rv result;
                result = null;
                this.cm = gameObject.AddComponent<CorrespondenceManager>();
                CorrespondenceManager.Continue param = new CorrespondenceManager.Continue();
                yield return StartCoroutine(cm.DoContinue(param, (CorrespondenceManager.Continue_rv res) => {
                    result = res;
                }));
                Destroy(this.cm);
                this.cm = null;

                if (result == null) {
                    this.continueMenuSelection = 0;
                    this.menuScrollIn(this.tsuushinErrorMenuObj);
                    while (this.continueMenuSelection == 0) {
                        yield return null;
                    }
                    continue;
                }
                
                // A successful continue uses one ralmerex_num. It restores own power to its start
                // value and both ratios to 1, re-enables the blue gauge, resets every button, puts
                // the first one and restores the helper state.
                if (SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame.ralmerex_num > 0) {
                    SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame.ralmerex_num --;
                }
                
                this.continueStatus = kContinueStatus.OK;
                this.senkyokuPowerNow[0] = this.senkyokuPowerOrg[0];
                this.senkyokuRatioNow[0] = this.senkyokuRatioTgt[0] = 1.0f;
                this.gageSpriteBlue.enabled = true;
                for (int i = 0; i < this.unitButtonList.Count; i ++) {
                    UnitButton unitButton = this.unitButtonList[i];
                    unitButton.Reset();
                    if (i == 0) {
                        unitButton.putUnit();
                    }
                }
                this.isExistHelperStat = this.isExistHelperStatBak;

				Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.specialAttackList.Clear();
            
                // 過去のコンティニューで使われたアセットのキャッシュを解放
                Resources.UnloadUnusedAssets();
                break;
            }

            // Slides the panel out and waits 0.7 real seconds before resuming units, so the
            // slide-out finishes first.
            this.menuScrollIn(this.continueMenuObj, true);
            yield return new WaitForSecondsRealtime (0.7f);
            UnitManager.Instance.pauseOrResumeAl2(false);
            this.isMenuContinue = false;
        }


        /// <summary>
        /// A button flashes when its character matches the one RalmerexMove reports on the slot and
        /// its unit is on the field, not a helper and fully charged. flashRalmerex shows if any
        /// button flashes. With no slot character (id 0 or less), buttons keep their state and
        /// flashRalmerex is turned off. SetActive is called only on a change.
        /// </summary>
        void updateUnitButtonFlash() {
            if (this.ralmerexMove == null || this.unitButtonList == null || this.flashRalmerex == null || this.flashButton == null) {
                return;
            }
            
            bool isWithinTrue = false;
            int characterId = this.ralmerexMove.ralmerexNowOnSlotCharacterID();
            if (characterId > 0) {
                foreach (UnitButton bugu in this.unitButtonList) {
                    bool isWithin = (bugu.unitPutInfo.character_id == characterId &&
                        bugu.unitOne != null && 
                        !bugu.unitOne.isHelper &&
                        bugu.unitOne.powChargeLvl >= 1.0f);
                    isWithinTrue |= isWithin;
                    if(bugu.flashButton.activeSelf != isWithin) {
                        bugu.flashButton.SetActive(isWithin);
                    }
                }
            }
            if (isWithinTrue != this.flashRalmerex.activeSelf) {
                this.flashRalmerex.SetActive(isWithinTrue);
            }
        }

		/// <summary>
		/// Ignored once a result is decided. Own units spawn at spawnPosOwn, and
		/// UnitManager.unitYPos fills y, z and spawnYsRatio for that x.
		/// </summary>
		public void putOwnUnit(SceneParameterArg_OutgameToIngame_Character unitPutInfo) {
            if(isClear) {
                return;
            }
			putOwnUnitCou ++;
			float posx = spawnPosOwn();
			float posy = 0f, posz = 0f, spawnYsRatio = 0f;
			Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.unitYPos(posx, ref posy, ref posz, ref spawnYsRatio, unitPutInfo.character_id, 0);
			UnitManager.PutUnitArg arg = new UnitManager.PutUnitArg ();
			arg.character_id = unitPutInfo.character_id;
			arg.level = unitPutInfo.level;
			arg.powerAttackLevel = unitPutInfo.power_attack_lv;
			arg.hissatuAttackLevel = unitPutInfo.deathblow_lv;
			arg.buki_id = unitPutInfo.buki_id;
            arg.buki_hosei = unitPutInfo.buki_hosei;
			arg.bougu_id = unitPutInfo.bougu_id;
            arg.bougu_hosei = unitPutInfo.bougu_hosei;
			arg.posx = posx;
			arg.posy = posy;
			arg.posz = posz;
			arg.spawnYsRatio = spawnYsRatio;
			arg.stage = null;
			arg.isLeader = unitPutInfo.is_leader;
			arg.isEne = false;
			arg.isDontThink = false;
			arg.isHideShadow = false;
            arg.isNoAttack = false;
            arg.isHelper = unitPutInfo.is_helper;

			Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.putUnit (arg);
		}
        /// <summary>
        /// Places the trap chosen by the character's effect_name and returns the unit id, or 0 for
        /// a non-trap character; respawn uses that 0 to spawn a normal enemy instead. Babousaku and
        /// Dokunuma place one unit at ratio 0.5 with the trap z offset.
        /// </summary>
        public int putTrapUnit(int character_id, float posx) {
            if (MasterData.character[character_id].effect_name == "Babousaku") {
                float spawnYsRatio = 0.5f;
                float posX = posx;
                float posY = 0f, posZ = 0f;
                Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.posyYsRatioToPosY(ref posY, ref posZ, spawnYsRatio, character_id);
                UnitManager.PutUnitArg arg = new UnitManager.PutUnitArg ();
                arg.character_id = character_id;
                arg.level = 1;
                arg.powerAttackLevel = 1;
                arg.hissatuAttackLevel = 1;
                arg.buki_id = Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.defaultBukiId(character_id);
                arg.buki_hosei = 0;
                arg.bougu_id = Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.defaultBouguId(character_id);
                arg.bougu_hosei = 0;
                arg.posx = posX;
                arg.posy = posY;
                arg.posz = posZ + Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.posY2PriorityOfsTrap();
                arg.spawnYsRatio = spawnYsRatio;
                arg.stage = null;
                arg.isLeader = false;
                arg.isEne = true;
                arg.isDontThink = false;
                arg.isHideShadow = false;

                return Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.putUnit (arg);
            } else if (MasterData.character[character_id].effect_name == "Dokunuma") {
                float spawnYsRatio = 0.5f;
                float posX = posx;
                float posY = 0f, posZ = 0f;
                Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.posyYsRatioToPosY(ref posY, ref posZ, spawnYsRatio, character_id);
                UnitManager.PutUnitArg arg = new UnitManager.PutUnitArg ();
                arg.character_id = character_id;
                arg.level = 1;
                arg.powerAttackLevel = 1;
                arg.hissatuAttackLevel = 1;
                arg.buki_id = Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.defaultBukiId(character_id);
                arg.buki_hosei = 0;
                arg.bougu_id = Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.defaultBouguId(character_id);
                arg.bougu_hosei = 0;
                arg.posx = posX;
                arg.posy = posY;
                arg.posz = posZ + Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.posY2PriorityOfsTrap();
                arg.spawnYsRatio = spawnYsRatio;
                arg.stage = null;
                arg.isLeader = false;
                arg.isEne = true;
                arg.isDontThink = false;
                arg.isHideShadow = false;

                return Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.putUnit (arg);
            } else if (MasterData.character[character_id].effect_name == "Honoonuma") {
                // Places three units for j = -2, 0, 2: the ratio is 0.5 + 0.34j (-0.18, 0.5, 1.18)
                // and x shifts by ±0.68. Only the centre unit can attack, and its id is returned.
                int updateArg = 0;
                for (int j = -2; j <= 2; j += 2) {
                    float spawnYsRatio = 0.5f + 0.34f * j;
                    float posX = posx + 0.34f * j;
                    float posY = 0f, posZ = 0f;
                    Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.posyYsRatioToPosY(ref posY, ref posZ, spawnYsRatio, character_id);
                    UnitManager.PutUnitArg arg = new UnitManager.PutUnitArg ();
                    arg.character_id = character_id;
                    arg.level = 1;
                    arg.powerAttackLevel = 1;
                    arg.hissatuAttackLevel = 1;
                    arg.buki_id = Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.defaultBukiId(character_id);
                    arg.buki_hosei = 0;
                    arg.bougu_id = Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.defaultBouguId(character_id);
                    arg.bougu_hosei = 0;
                    arg.posx = posX;
                    arg.posy = posY;
                    arg.posz = posZ;
                    arg.spawnYsRatio = spawnYsRatio;
                    arg.stage = null;
                    arg.isLeader = false;
                    arg.isEne = true;
                    arg.isDontThink = false;
                    arg.isHideShadow = false;
                    arg.isNoAttack = ( j != 0 );
                    int up = Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.putUnit (arg);
                    if (j == 0) {
                        updateArg = up;
                    }
                }
                return updateArg;
            } else if (MasterData.character[character_id].effect_name == "Ibara") {
                // Same layout with a 0.26 step: ratios -0.02, 0.5, 1.02 and x shifts of ±0.52;
                // only the centre attacks and is returned.
                int updateArg = 0;
                for (int j = -2; j <= 2; j += 2) {
                    float spawnYsRatio = 0.5f + 0.26f * j;
                    float posX = posx + 0.26f * j;
                    float posY = 0f, posZ = 0f;
                    Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.posyYsRatioToPosY(ref posY, ref posZ, spawnYsRatio, character_id);
                    UnitManager.PutUnitArg arg = new UnitManager.PutUnitArg ();
                    arg.character_id = character_id;
                    arg.level = 1;
                    arg.powerAttackLevel = 1;
                    arg.hissatuAttackLevel = 1;
                    arg.buki_id = Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.defaultBukiId(character_id);
                    arg.buki_hosei = 0;
                    arg.bougu_id = Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.defaultBouguId(character_id);
                    arg.bougu_hosei = 0;
                    arg.posx = posX;
                    arg.posy = posY;
                    arg.posz = posZ;
                    arg.spawnYsRatio = spawnYsRatio;
                    arg.stage = null;
                    arg.isLeader = false;
                    arg.isEne = true;
                    arg.isDontThink = false;
                    arg.isHideShadow = false;
                    arg.isNoAttack = ( j != 0 );
                    int up = Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.putUnit (arg);
                    if (j == 0) {
                        updateArg = up;
                    }
                }
                return updateArg;
            }
            return 0;
        }

        public bool isAbleRespawn() {
            // Requires init and respawnStartTime to have passed in scaled time.
            return isInit && Time.time >= respawnStartTime;
        }
        public bool isAbleGameGoing() {
            return (clearSecond >= 2.5f);
        }
		/// <summary>
		/// Own units appear 11 units left of the camera and enemies 12.5 right; at scrollPos -1
		/// these are -12 and 11.5.
		/// </summary>
		public float spawnPosOwn() {
			return scrollPos - 8.5f - 2.5f;
		}
		public float spawnPosEne() {
			return scrollPos + 12.5f;
		}
		/// <summary>
		/// Spawns the next wave when no unit is on the side passed as false, no wave is pending and
		/// no unit is being put. The wave number is respawnCou plus 1, or the config is_fix_wave
		/// when non-zero. The first pass counts the wave's non-trap rows; that count is passed to
		/// getSpawnPos.
		/// </summary>
		void respawn() {
            if ( this.isDisableRespawn == false && 
                    !isClear &&
                    isAbleRespawn() &&
                    Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.IsPause() == false && 
                    Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.unitInitAll) {
                if (!Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.isExistUnitSide(false)) {
                    if (UnitManager.Instance.isRespawn == false &&
                            Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.putUnitCou == 0) { 
                        this.respawnCou ++;
                        if (Configurate.Config.Instance.configObject.is_fix_wave != 0) {
                            this.respawnCou = Configurate.Config.Instance.configObject.is_fix_wave;
                        }
                        int theRespawnCou = this.respawnCou;
                        Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.isRespawn = true;

                        int j = 0;
                        bool b = false;
                        foreach(MasterDataManager.MdStage s in this.stageData) {
                            if (s.wave_id != 0) {
                                b = (s.wave_id == theRespawnCou);
                            }

                            if (s.start_condition != 0) {
                                continue;
                            }

                            if (b) {
                                j ++;
                            }
                        }
                        
                        // Enemies start at spawnPosEne and each normal enemy advances the next x
                        // by 2; traps use a separate x that also starts there. At scrollPos 0,
                        // three enemies land at 12.5, 14.5 and 16.5.
                        float spawnPosYOfs = -2f;
                        float spawnYsRatioBase = 1f;
                        float onePos = 2f;
                        float charaOfs = spawnYsRatioBase * spawnPosEne();
                        float sppx = charaOfs;

						// Each wave resets the requested BGM to this name unless one of its rows
						// names another.
						this.bgmName = "BGM_0005";
                        
                        List<int> trapList = new List<int>();

                        List<int> unitList = new List<int>();

						int updateArg = 0;
						bool isFound = false;
                        string telopName = string.Empty;
						int parentUnitID = 0;
                        int enemyPutCou = 0;
                        foreach(MasterDataManager.MdStage s in this.stageData) {
                            if (s.wave_id != 0) {
                                b = (s.wave_id == theRespawnCou);
                                parentUnitID = 0;
                            }
                            if (s.start_condition != 0) {
                                continue;
                            }
                            if (b) {
								int buki_id = 0, buki_hosei = 0, bougu_id = 0, bougu_hosei = 0;
								if (s.character_id != 0) {
									buki_id = Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.defaultBukiId(s.character_id);
									bougu_id = Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.defaultBouguId(s.character_id);
								}
								// bgm_name also carries per-enemy equipment tokens separated by
								// '|'. BGM is tested on the raw token, and the others after
								// removing underscores. "BGM_0003|buki_id_120" sets bgmName to
								// BGM_0003 and buki_id to 120 through "bukiid120".
								if (s.bgm_name != string.Empty) {
									string[] configString = s.bgm_name.Split(new char[]{'|'});
									foreach(string t in configString) {
										string u = t.Replace("_", string.Empty);
										if (t.StartsWith("BGM")) {
                                            this.bgmName = t;
										}else if (u.StartsWith("bukiid")) {
											int.TryParse(u.Substring(6), out buki_id);
											NotEditor.Debug.Log("s.bgm_name : buki_id = " + buki_id);
										}else if (u.StartsWith("bukihosei")) {
											int.TryParse(u.Substring(9), out buki_hosei);
											NotEditor.Debug.Log("s.bgm_name : buki_hosei = " + buki_hosei);
										}else if (u.StartsWith("bouguid")) {
											int.TryParse(u.Substring(7), out bougu_id);
											NotEditor.Debug.Log("s.bgm_name : bougu_id = " + bougu_id);
										}else if (u.StartsWith("bouguhosei")) {
											int.TryParse(u.Substring(10), out bougu_hosei);
											NotEditor.Debug.Log("s.bgm_name : bougu_hosei = " + bougu_hosei);
										}
									}
								}
			                    // A boss_telop names the telop to show; a non-zero boss_warning
			                    // only flags one, so dispBossTelop uses its default name.
			                    if (s.boss_telop != string.Empty) {
			                        isFound = true;
			                        telopName = s.boss_telop;
			                    }else if(s.boss_warning != 0) {
			                        isFound = true;
			                    }


			                    if (s.character_id != 0) {
                                    // These ids and effect names override the spawn ratio given by
                                    // getSpawnPos.
                                    float spawnYsRatio = Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.getSpawnPos(j, enemyPutCou);

                                    string ename = MasterData.character[s.character_id].effect_name;
                                    if (s.character_id == 179 || ename== "Bazuulu" || ename == "Zenki" || ename == "Kouki") {
                                        spawnYsRatio = 0.0f;
                                    }
                                    if (s.character_id == 93) {
                                        spawnYsRatio = 0.3f; // 小早川秀秋は上を走る
                                    }
                                    
                                    // In kassen each enemy gets an extra 2 units, so enemies at
                                    // scrollPos 0 land at 14.5, 18.5 and 22.5.
                                    if (this.isKassen) {
                                        charaOfs += onePos;  // 合戦はバラバラの位置から始める
                                    }

									if ((updateArg = putTrapUnit(s.character_id, sppx)) != 0) {
                                        trapList.Add (updateArg);
                                        sppx += onePos;
									}else{
                                        // The ratio sets both depth z and height y, with y offset
                                        // by -2; a ratio of 0.5 gives y -1.5 and z 0.5.
                                        float p = spawnYsRatioBase * spawnYsRatio;
                                        float py = p + spawnPosYOfs;
                                        float pz = p;

                                        UnitManager.PutUnitArg arg = new UnitManager.PutUnitArg ();
                                        arg.character_id = s.character_id;
                                        arg.level = s.level;
                                        arg.powerAttackLevel = 1;
                                        arg.hissatuAttackLevel = 1;
                                        arg.buki_id = buki_id;
                                        arg.buki_hosei = buki_hosei;
                                        arg.bougu_id = bougu_id;
                                        arg.bougu_hosei = bougu_hosei;
                                        arg.posx = charaOfs;
                                        arg.posy = py;
                                        arg.posz = pz;
                                        arg.spawnYsRatio = spawnYsRatio;
                                        arg.stage = s;
                                        arg.isLeader = false;
                                        arg.isEne = true;
                                        arg.isDontThink = false;
                                        arg.isHideShadow = false;
										// Every row's unit is linked to the unit put by the last
										// wave_id row of the group; parentUnitID returns to 0 at
										// each such row and stays 0 when that row is a trap.
										arg.waveLeaderUnitId = parentUnitID;
                                        
										updateArg = UnitManager.Instance.putUnit (arg);
                                        if (s.wave_id != 0) {
                                            parentUnitID = updateArg;
                                        }
                                        
                                        unitList.Add(updateArg);

                                        charaOfs += onePos;
                                    }
                                    enemyPutCou ++;
			                    }
			                }
			            }
                    
                        // For each trap, stores a list of the trap id followed by every enemy id
                        // of this wave in UnitManager.noTrapTbl.
                        foreach(int crId in trapList){
                            List<int> str = new List<int>();
                            str.Add(crId);
                            foreach(int ut in unitList){
                                str.Add(ut);
                            }
                            UnitManager.Instance.noTrapTbl.Add (str);
                        }
					
    					// A debug_telop forces a telop on every wave unless it begins with "//".
    					if (Configurate.Config.Instance.configObject.debug_telop != string.Empty && Configurate.Config.Instance.configObject.debug_telop.StartsWith("//") == false) {
    						telopName = Configurate.Config.Instance.configObject.debug_telop;
    						isFound = true;
    					}

                        // 全滅さした
                        if (enemyPutCou == 0) {
                            if (this.isClear == false) {
                                this.isClear = true;
                                this.isWin = true;
                                this.isTimeCount = false;
                                setHayaokuri(false);
                                this.gotoOutgameTime = Time.time + 5.0f;  // 5.0 秒後にアウトゲームへ戻る
                                Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.dispEffectTelop("efs_telop01|efs_win");
                                AudioManager.Instance.bgmStop();
                                AudioManager.Instance.playJingle("SE_0001");
                            }
                        }else if (isFound) {
    						StartCoroutine(dispBossTelop(telopName));
    					}
                    }
				}
			}
		}
		/// <summary>
		/// Fires the scheduled exit once and resets gotoOutgameTime so that it cannot fire again;
		/// Update skips the rest of that frame when it returns true.
		/// </summary>
		bool clearCheck() {
            if (this.gotoOutgameTime != 0f && Time.time >= this.gotoOutgameTime) {
                this.gotoOutgameTime = 0f;
                this.gotoOutgame();
                AudioManager.Instance.fadeoutBGM(2f);
                return true;
            }
            return false;
		}
		/// <summary>
		/// Loss is evaluated only when nothing is paused or being put, there is no helper state,
		/// and no own unit is alive. If a continue menu opens, _continueCheck waits for the answer;
		/// otherwise the loss happens immediately.
		/// </summary>
		void checkLose() {
            if (Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.IsPause() == false &&
                    isInit &&
                    isClear == false &&
                    isExistHelperStat == 0 &&
                    Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.unitInitAll &&
                    Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.putUnitCou == 0 &&
                    Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.countOwnLiveUnit() == 0) {
                if (this.continueMenu()) {
                    StartCoroutine(_continueCheck());
                }else{
                    this.loseProc();
                }
            }
		}
        /// <summary>
        /// Skips frames while UnitManager is paused. It then spends one continue on OK or takes the
        /// loss on NO.
        /// </summary>
        IEnumerator _continueCheck() {
            while (true) {
                if (Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.IsPause()) {
                    yield return null;
                    continue;
                }

                if (this.continueStatus == kContinueStatus.OK) {
                    if (this.continueRemainTimes > 0) {
                        this.continueRemainTimes --;
                    }
                    break;
                }else if (this.continueStatus == kContinueStatus.NO) {
                    this.loseProc();
                    break;
                }
                yield return null;
            }
        }
        /// <summary>
        /// The same ending as a win, but with the loss telop and jingle; the exit happens 5 s later
        /// through clearCheck.
        /// </summary>
        void loseProc() {
            this.isClear = true;
            this.isLose = true;
            this.isTimeCount = false;
            this.gotoOutgameTime = Time.time + 5.0f;  // 5.0 秒後にアウトゲームへ戻る
            setHayaokuri(false);
            Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.dispEffectTelop("efs_telop01|efs_loss");
            AudioManager.Instance.bgmStop();
            AudioManager.Instance.playJingle("SE_0002");
        }
        /// <summary>
        /// Ends the battle as a loss with no telop, sound or speed change.
        /// </summary>
        void cantPlayIngame() {
            this.isClear = true;
            this.isLose = true;
            this.isTimeCount = false;
            this.gotoOutgameTime = Time.time + 5.0f;  // 5.0 秒後にアウトゲームへ戻る
        }

		/// <summary>
		/// Runs only after init with UnitManager ready, and clears the request after one pass.
		/// </summary>
		void gaugeAllProc() {
			if (isInit && Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance != null &&
				Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.unitInitAll &&
				gaugeAllRequest != 0) {
				foreach (UnitOne u in Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.EnumBySide(true, null)) {
                    if(u == null) {
                        continue;
                    }
					if (u.character_id != this.gaugeAllRequest && u.unitButton != null && u.unitButton.isOnMap) {
						u.powChargeLvl = 1f;
					}
				}
				gaugeAllRequest = 0;
			}
		}
		
		public override void didAppear()
		{
		}

		/// <summary>
		/// Marks a win and leaves at once, without the exit delay.
		/// </summary>
		public void dbGotoOutgameWithWin() {
			this.isWin = true;
			this.gotoOutgame();
		}
		/// <summary>
		/// Packs the results for the next scene and requests a save unless this is the tutorial or
		/// a quit. It picks the win or lose tips of the quest, then reloads IngameScene in loop
		/// mode or loads OutgameScene.
		/// </summary>
		public void gotoOutgame() {
            Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.isSceneEnd = true;
			SceneParameterArg_IngameToOutgame arg = new SceneParameterArg_IngameToOutgame();
			arg.item_takarabako_id = new List<int>();
            arg.item_senrihin_id = new List<int>();

			arg.is_clear = this.isWin;
            arg.is_quit = this.isQuit;
            for (int i = 0; i < this.item_takarabako_id.Count; i ++) {
			    arg.item_takarabako_id.Add(this.item_takarabako_id[i]);
                arg.item_senrihin_id.Add(this.item_senrihin_id[i]);
            }
			arg.stage_id = SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame.stage_id;
			arg.quest_id = SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame.quest_id;
			arg.help_character_id = 0;

            arg.is_mission_complete1 = this.isMissionComplete[0];
            arg.is_mission_complete2 = this.isMissionComplete[1];
            arg.is_mission_complete3 = this.isMissionComplete[2];
            
			if (SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame.is_challenge && this.isQuit) {
				// チャレンジイベントで負けを選んで Outgame に戻った
				arg.scorePoint = 0;
			}else{
				arg.scorePoint = totalDamage;
			}
			arg.timeattackTime = this.timeaattackTime;

			SceneParameter_IngameToOutgame.sceneParameter_ingameToOutgame = arg;
            
            if (!this.isTutorial && !this.isQuit) {
                SceneParameter_SaveLoadArg.isReqSaveArg = true;
            }
            NotEditor.Debug.Log("勝利したか？ arg.is_clear = " + arg.is_clear);
					
			// 戻ったら、次に表示するロードティップスのテキスト
	        if (SingletonMonoBehaviour<SceneManager>.Instance != null) {
	            MdQuest q = MasterData.quest.forQuestId(arg.quest_id);
	                SingletonMonoBehaviour<SceneManager>.Instance.nextTips = arg.is_clear ? q.tips_out_win : q.tips_out_lose;
			}

            if (SingletonMonoBehaviour<SceneManager>.Instance) {
                if (Configurate.Config.Instance.configObject.is_ingame_loop) {
                    SingletonMonoBehaviour<SceneManager>.Instance.loadScene("IngameScene");
                }else{
                    SingletonMonoBehaviour<SceneManager>.Instance.loadScene("OutgameScene");
                }
            }
		}
        /// <summary>
        /// Reads the slider from NGUI's UIProgressBar.current, which is only set while a slider's
        /// change callback runs.
        /// </summary>
        public void setGameSpeed() {
            this.lastGameSpeedSlider = UIProgressBar.current.value;
            updateGameSpeed();
        }
        public void toggleHayaokuri() {
            isHayaokuri = !isHayaokuri;
            updateGameSpeed();
        }
        public void setHayaokuri(bool _isHayaokuri) {
            isHayaokuri = _isHayaokuri;
            updateGameSpeed();
        }
        void updateGameSpeed() {
            // Writes both gameSpeed and Time.timeScale; hitStopProc restores the scale from
            // gameSpeed after each freeze.
            this.gameSpeed = Time.timeScale = this.lastGameSpeedSlider * (this.gameSpeed2 = this.isHayaokuri ? 4 : 1) * gameSpeedMul;
        }
		/// <summary>
		/// Pending hit stops; hitStopReq adds one and hitStopProc handles them one at a time.
		/// </summary>
		int hitStopCou = 0;
		public float gameSpeed = 1f;
		public float gameSpeed2 = 1f;
		public void hitStopReq()
		{
			hitStopCou ++;
		}
		/// <summary>
		/// Set when the skip button is pressed and cleared when a "toubatu" telop starts.
		/// </summary>
		public bool isBossTelopQuit = false;
        public void bossTelopQuit() {
            this.isBossTelopQuit = true;
            this.dispSkipButton(false);
        }
        /// <summary>
        /// Shows or hides both skip buttons together: the one assigned in the inspector and the one
        /// made by makeSkipButton.
        /// </summary>
        public void dispSkipButton(bool isDisp) {
            this.bossTelopSkip.SetActive(isDisp);
            this.bossTelopSki2.SetActive(isDisp);
        }
        /// <summary>
        /// Instantiates skip_button_Control under BossTelopSkipOfs at scale 0.0176, hidden, and
        /// moves that parent to the IngameScreenEffect sorting layer.
        /// </summary>
        IEnumerator makeSkipButton() {
            IEnumerator coroutine = Utility.SingletonMonoBehaviour_OneScene<PrefabManager>.Instance.searchByName("skip_button_Control", false, "ingame");
            yield return StartCoroutine (coroutine);
            GameObject prefab = (GameObject)coroutine.Current;
            if (!prefab) {
                NotEditor.Debug.LogWarning ("_dispScreenEffect(). no prefab.");
                yield break;
            }
            this.bossTelopSki2 = (GameObject)Instantiate (prefab);
            if (!this.bossTelopSki2) {
                NotEditor.Debug.LogWarning ("_dispScreenEffect(). no prefab(2).");
                yield break;
            }

            GameObject viewCutin = GameObject.Find ("BossTelopSkipOfs");
            this.bossTelopSki2.transform.parent = viewCutin.transform;
            this.bossTelopSki2.transform.localPosition = new Vector3(0f,0f,0f);
            this.bossTelopSki2.transform.localScale = new Vector3(0.0176f,0.0176f,0.0176f);
            this.bossTelopSki2.SetActive(false);
            IngameUtil.setSortingLayer (viewCutin, "IngameScreenEffect");
            
            yield return null;
        }
		/// <summary>
		/// A telop named with "toubatu" pauses all units and shows the skip buttons. It waits until
		/// UnitManager.effectTelopEndCou differs from the value read before the telop started, then
		/// resumes. Any other telop pauses, plays a jingle and waits 2 * timeScale scaled seconds,
		/// which is about 2 real seconds; at scale 4 that is 8 scaled seconds.
		/// </summary>
		IEnumerator dispBossTelop(string telopName) {
            if (telopName.IndexOf("toubatu") != -1) {
                // 対戦です
                Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.isBossSerifu = true;
                UnitManager.Instance.pauseOrResumeAll(true, null);
                yield return new WaitForSeconds(0.25f);
                int endCou = UnitManager.Instance.effectTelopEndCou;
                Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.dispEffectTelop(telopName);
                this.isBossTelopQuit = false;
                this.dispSkipButton(true);
                
                while (endCou == UnitManager.Instance.effectTelopEndCou){
                    yield return null;
                }
                this.dispSkipButton(false);
                Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.pauseOrResumeAll(false, null);
                Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.isBossSerifu = false;
            }else{
                yield return new WaitForSeconds(0.25f);
                Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.isBossSerifu = true;
                UnitManager.Instance.pauseOrResumeAll(true, null);
                if (telopName == string.Empty) {
                    telopName = "efs_telop01|efs_boss";
                }
                Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.dispEffectTelop(telopName);
                AudioManager.Instance.playJingle("SE_0073");
                
                yield return new WaitForSeconds(2f * Time.timeScale);
                UnitManager.Instance.pauseOrResumeAll(false, null);
                Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.isBossSerifu = false;
            }
		}
		/// <summary>
		/// For each request it waits 4/60 scaled seconds, sets timeScale to 0 and polls
		/// realtimeSinceStartup, because scaled time stops. After stopSecond of real time it
		/// restores gameSpeed.
		/// </summary>
		IEnumerator hitStopProc() {
			while(true) {
				if (hitStopCou > 0) {
					hitStopCou --;
                    
                    yield return new WaitForSeconds(4f/60f);
					float start = Time.realtimeSinceStartup;
					Time.timeScale = 0f;
					while(Time.realtimeSinceStartup < start + Ingame.IngameScene.stopSecond) {
						yield return null;
					}
					Time.timeScale = this.gameSpeed;
				}
				yield return null;
			}
		}

        /// <summary>
        /// Runs every frame. A completed mission stays completed because nothing here resets the
        /// flag. Mission type 2 compares chainMax + 1 with type_param.
        /// </summary>
        void checkMission() {
            if (this.missionId != null && this.isMissionComplete != null) {
                for (int i = 0; i < this.missionId.Count; i ++) {
                    if ( this.missionId[i] != -1) {
                        MdMission mis = MasterData.mission.data[ this.missionId[i] ];
                        if (mis != null) {
                            if (mis.type == 1) {
                                // 必殺技の発動回数
                                if (this.powerAttackCou >= mis.type_param) {
                                    this.isMissionComplete[i] = true;
                                }
                            }else if (mis.type == 2) {
                                // 連打の回数
                                if (Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.chainMax + 1 >= mis.type_param) {
                                    this.isMissionComplete[i] = true;
                                }
                            }else if (mis.type == 3) {
                                // 少人数でのクリア
                                if (isWin && this.teamUnitCou <= mis.type_param) {
                                    this.isMissionComplete[i] = true;
                                }
                            }else if (mis.type == 4) {
                                // 全キャラ生存クリア
                                if (isWin && this.isDeadAnyUnit == false) {
                                    this.isMissionComplete[i] = true;
                                }
                            }else if (mis.type == 5) {
                                // 自キャラのダメージゼロクリア
                                if (isWin && this.isDamagedOwn == false) {
                                    this.isMissionComplete[i] = true;
                                }
                            }
                        }
                    }
                }
            }
        }

        // フレーム先頭
        float realtimeSinceStartupBak = 0f;
		/// <summary>
		/// The real-time stamp is taken before the isInit check, so the first frame after init
		/// already has the previous frame's time for timeaattackTime.
		/// </summary>
		void Update () {
            float realtimeSinceStartupOld = this.realtimeSinceStartupBak;
            this.realtimeSinceStartupBak = Time.realtimeSinceStartup;

		  	if(isInit == false) {
                return;
            }

            ingameFrameCou ++;

            // Frame 3 sets isReady.
            if (ingameFrameCou == 3) {
                this.isReady = true;
            }
            
            if (isTimeCount) {
        		clearSecond += Time.deltaTime;
                if(isAbleGameGoing() && 
                        isClear == false &&
                        Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.isCutinNow == false && 
                        Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.isBossSerifu == false &&
                        this.isMenuPause == false && this.isMenuContinue == false) {
                    // Time-attack time advances only when 2.5 s have passed and no result, cutin,
                    // boss line or menu is active.
                    this.timeaattackTime += (Time.realtimeSinceStartup - realtimeSinceStartupOld) * ((this.isHayaokuri) ? 4 : 1);
                }
            }

            // If the first stage row has a boss telop, the opening telop is skipped and bgmName
            // plays directly; otherwise the start telop runs with the start BGM. Either way
            // bgmStart is cleared and the jingle plays.
            if (ingameFrameCou >= 10 && !isDispShutsujin) {
                isDispShutsujin = true;
                isTimeCount = true;
                
                // 一番最初のキャラのステージマスタに、ボス予告がある
                if (stageData != null && stageData.Count >= 1 && 
                        stageData[0].boss_telop != string.Empty) {
                    AudioManager.Instance.playBGM(bgmName);
                    this.bgmStart = string.Empty;

			    }else{
                    Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.dispEffectTelop("efs_telop01|efs_start", bgmStart);
                    this.bgmStart = string.Empty;
                }
                AudioManager.Instance.playJingle ("SE_0070");
			}

            // A requested BGM change waits until at least one voice has ended and only plays when
            // it differs from the current one.
            if (bgmName != string.Empty && bgmName != AudioManager.Instance.bgmName && AudioManager.Instance.voiceEndCou >= 1) {
                AudioManager.Instance.playBGM(bgmName);
                bgmName = string.Empty;
            }

			// The scene is being left, so the rest of the frame is skipped.
			if (clearCheck()) {
				return;
			}
			
			checkLose();
			
			// ハルナボタン処理
			gaugeAllProc();
		
		
			// Updates the blue and red gauge sprites from the senkyoku arrays.
			setHpGage (0.5f + (float)Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.killCou * 0.055555556f);
			
			// Refreshes all units with the scaled frame time before the next wave check.
			Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.refresh(Time.deltaTime);
			
			respawn();
			
			// カメラ演出
			scrollPosBak = scrollPos;
			if (Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.isInitEnd && 
					Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.IsPause() == false && 
					this.isLose == false
			) {
			    // The camera step is capped at 1/16 * gameSpeed2 * 4 per frame: 0.25 normally and
			    // 1.0 in hayaokuri. It aims at the frontmost own unit, so a gap of 0.1 scrolls
			    // 0.1. While character 93 is present, the camera only creeps 0.02 when that unit's
			    // screen x exceeds 0.58.
			    float s = (1 / 16f) * this.gameSpeed2 * 4;  // Speed
			    float b = 0f;
			    UnitOne hasagawaHide = Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.searchByCharacterID(93, 0);
                if (hasagawaHide != null) {
                    if (hasagawaHide.screenPosition.x > 0.58f) {
                        b = 0.02f;
                    }
                }else{
    				b = Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.getOwnRightMax() - scrollPos;
                }
			    if (b > s) {
			        b = s;
			    }
			    if (b < -s) {
			        b = -s;
			    }
			    if (b != 0f) {
			        // Backward steps are allowed only after the first scroll. Two background
			        // layers scroll, the second at half speed, wrapped modulo 20.48; adding 20480
			        // first keeps the value positive.
			        if (scrollDone || b > 0f) {
								scrollPos += b;
								View_SS5_Pos.transform.Translate(Vector3.left * b);
			            for (int i = 0; i < 2; i ++) {
			                float t = b / Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.bgScale;
			                t /= Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.stageBG.bgScale;
			                float nowPos = -Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.bgPos[i].transform.localPosition.x;
			                float ttt = (nowPos + 20480f + ((i == 0) ? t : t / 2f)) % 20.48f;
			                Utility.SingletonMonoBehaviour_OneScene<UnitManager>.Instance.bgPos[i].transform.localPosition = 
			                    new Vector3(-ttt, 0f, 0f);
			            }
			            scrollDone = true;
			        }
			    }
			}


            updateUnitButtonFlash();

            // ミッションのチェック
            checkMission();

            // The hayaokuri button activates once, when respawnStartTime passes.
            if (this.isAbleHayaokuri == false && Time.time >= this.respawnStartTime) {
                this.isAbleHayaokuri = true;
                if (this.hayaokuriTweenScale != null) {
                    this.hayaokuriTweenScale.enabled = true;
                }
            }
            // The sprite name switches between "play" in fast-forward and "skip" otherwise.
            this.hayaokuriSpr.spriteName = "010_43hud_btn_" + (this.isHayaokuri ? "play" : "skip");
            this.hayaokuriSpr.MakePixelPerfect();
         }
         
         
		// 戦局ゲージ
		public float[] senkyokuPowerAll = new float[2];
		/// <summary>
		/// Index 0 is the own side and index 1 the enemy side, as Start fills them. Now is the live
		/// value and Org the start value that a continue restores.
		/// </summary>
		public float[] senkyokuPowerNow = new float[2];
		public float[] senkyokuPowerOrg = new float[2];
        float[] senkyokuRatioTgt;
        float[] senkyokuRatioNow;
        Color gageRedColor;
        UISprite Gage_Base_Red_Sprite;
        bool isGageInit = false;
        /// <summary>
        /// On the first call, the ratios are set to 1 and a looping yoyo alpha tween is started on
        /// gageRedColor. The red base then blinks while own power is below 33% of its total.
        /// </summary>
        void setHpGage(float ratio) {
            if (this.gageSpriteBlue != null) {
                if (!isGageInit) {
                    isGageInit = true;
                    this.senkyokuRatioTgt = new float[2];
				    this.senkyokuRatioNow = new float[2];
                    for (int i = 0; i < 2; i ++) {
				        this.senkyokuRatioTgt[i] = this.senkyokuRatioNow[i] = 1f;
                    }

			        Gage_Base_Red_Sprite = GameObject.Find("Gage_Base_Red").GetComponent<UISprite>();

			        TweenParams tp = new TweenParams().SetLoops(10000, LoopType.Yoyo).SetAutoKill(false);
			        DOTween.ToAlpha(() => this.gageRedColor, x => this.gageRedColor = x, 0f, 0.5f).SetAs(tp);
                }
                
				for (int i = 0; i < 2; i ++) {
				    this.senkyokuRatioTgt[i] = this.senkyokuPowerNow[i] / this.senkyokuPowerAll[i];
			        if (i == 0) {
			            float ggg = (this.senkyokuRatioTgt[i] < 0.33f) ? 1f : 0f;
			            if (this.gageRedColor.a == 0) {
			                this.gageRedColor.a = 1f;
			            }
			            this.Gage_Base_Red_Sprite.color = new Color(1f, 1f, 1f, gageRedColor.a * ggg);
			        }
	            
                    // Each frame the shown ratio moves toward the target by at most 0.0024 *
                    // timeScale, so a drop from 1 to 0 takes about 417 frames at scale 1.
                    float sn = this.senkyokuRatioTgt[i] - this.senkyokuRatioNow[i];
                    float rr = 0.0008f * Time.timeScale * 3f;
                    if (sn > rr) {
                        sn = rr;
                    }
                    if (sn < -rr) {
                        sn = -rr;
                    }
                    this.senkyokuRatioNow[i] += sn;
    				// Width is (int)(418 * ratio) + 2, clamped to 0 through 418; a ratio of 0.5
    				// gives 211. A ratio at or below 0 hides the sprite, and a successful continue
    				// shows the blue one again.
    				int g = (int)((float)418 * this.senkyokuRatioNow[i]);
                    int j = g + 2;
                    if (j < 0) {
                        j = 0;
                    }
                    if (j > 418) {
                        j = 418;
                    }
                    if (i == 0) {
						this.gageSpriteBlue.width = j;
    				}else{
						this.gageSpriteRed.width = j;
    				}
	                
	                if (this.senkyokuRatioNow[i] <= 0f) {
				        if (i == 0) {
				            this.gageSpriteBlue.enabled = false;
				        }else{
				            this.gageSpriteRed.enabled = false;
				        }
	                }
			    }
            }
        }
		
		/// <summary>
		/// Plain holder of two ease and duration pairs plus a timew value, used by the three
		/// presets in ralmerexEaseSetting.
		/// </summary>
		public class RalmerexEaseSetting {
			public Ease ease1;
			public float time1;
			public float timew;
			public Ease ease2;
			public float time2;
		}
        #endregion
    }
}

/*
 * Builds, tracks and stages the battle units of one scene, after waiting for the prefab manager
 * and master data to finish loading, registering shared prefabs and reading part rectangles from
 * an XML resource. putUnit hands back an id at once and assembles the unit in a coroutine as
 * nested GameObjects with shadows, level-scaled stats and an optional texture swap, then adds its
 * UnitOne to one shared list. Every Enum*, Count* and search* member filters that list by the
 * isInit, isDead, isNoTgt and isOwn flags, so targeting, skill ranges and counts all see the same
 * view. A coroutine started in Awake takes queued unit ids one at a time and runs each special
 * attack: it pauses every unit, plays a start effect, optionally shows a cut-in while dimming the
 * background, then resumes only the caster for its animation. The class also keeps the combo
 * timer, the time that excludes pauses, effect offsets parsed from text, telop and weather
 * effects, camera shake and background loading.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Pritevo;
using Pritevo.Audio;
using Pritevo.Utility;
using Pritevo.MasterDataManager;
using DG.Tweening;
using System.IO;
using System.Xml;
using System;

namespace Pritevo.Ingame
{
	/// <summary>
	/// One instance per scene, reached through
	/// SingletonMonoBehaviour_OneScene&lt;UnitManager&gt;.Instance, which this class also uses on
	/// itself in unitYPos and _loadBg. Most members assume init has finished and set isInitEnd,
	/// because unitOne, kisekaePos and effectOnGround are only assigned there.
	/// </summary>
	public class UnitManager : SingletonMonoBehaviour_OneScene<UnitManager>
	{
		[HideInInspector] public int[] rangeTbl = new int[]{ 1, 2, 3, };
		/// <summary>
		/// Status ids used as keys of UnitOne.statusList. Of these, only kStatus_Ashidome is read
		/// here: pauseOrResumeAll keeps a unit holding it stopped even after the global pause ends.
		/// kStatus_Max is one past the last id, 27.
		/// </summary>
		public const int kStatus_KaifukuryokuUp = 1;
		public const int kStatus_KinsetukougekiryokuUp = 2;
		public const int kStatus_ChuusetsukougekiryokuUp = 3;
		public const int kStatus_EnkyorikougekiryokuUp = 4;
		public const int kStatus_MeichuuritsuUp = 5;
		public const int kStatus_BougyoryokuUp = 6;
		public const int kStatus_ACUp = 7;
		public const int kStatus_CostSakugen = 8;
		public const int kStatus_Noroi = 9;
		public const int kStatus_kega = 10;
		public const int kStatus_Mahi = 11;
		public const int kStatus_Doku = 12;
		public const int kStatus_CriticalUp = 13;
		public const int kStatus_Donyori = 14;
		public const int kStatus_Ashidome = 15;
		public const int kStatus_Funki = 16;
		public const int kStatus_MeichuuritsuDown = 17;
		public const int kStatus_Heist = 18;
		public const int kStatus_KougekiryokuDown = 19;
		public const int kStatus_BougyoryokuDown = 20;
		public const int kStatus_GouFuyo = 21;
		public const int kStatus_ChiFuyo = 22;
		public const int kStatus_JinFuyo = 23;
		public const int kStatus_KiFuyo = 24;
		public const int kStatus_ChaindamageUp = 25;
		public const int kStatus_Chainbuff = 26;
		public const int kStatus_Max = 27;
		/// <summary>
		/// Shadow scales are multiplied by defaultScale / 0.01714f, which is exactly 1.0 at this
		/// value, so the authored sizes apply unchanged; changing it rescales every shadow by the
		/// same ratio.
		/// </summary>
		private float defaultScale = 0.01714f;
		/// <summary>
		/// Both counters are rebuilt from scratch on every refresh; they count only non-null units
		/// that are not dead.
		/// </summary>
		private int unitCou = 0;
		private int unitInitCou = 0;
		/// <summary>
		/// Set once every living unit reports isInit; only delUnitAll clears it again.
		/// </summary>
		[HideInInspector] public bool unitInitAll = false;
		[HideInInspector] public bool isRespawn = false;
		[HideInInspector] public int killCou = 0;
		[HideInInspector] public bool isInitEnd = false;
		[HideInInspector] public bool isPause = false;
		/// <summary>
		/// Second, harder pause set by pauseOrResumeAl2, which also sets Time.timeScale to zero;
		/// IsPause reports true while either flag is set.
		/// </summary>
		[HideInInspector] public bool isPaus2 = false;
		/// <summary>
		/// Number of _putUnit coroutines still running: putUnit raises it and the end of _putUnit
		/// lowers it, including the path where the prefab is missing.
		/// </summary>
		[HideInInspector] public int putUnitCou = 0;
		[HideInInspector] public int texChangeCou = 0;
		public bool isOutgame = false;
		public bool isViewerMode = false;
		public GameObject unitRoot;
		/// <summary>
		/// Every spawned unit is appended and none is removed here, so destroyed components (which
		/// compare equal to null in Unity) and dead units stay in the list and each iterator skips
		/// them.
		/// </summary>
		private List<UnitOne> unitOne;
		public float[] maaiTbl = new float[]{ 0.0f, 2.7f, 6.5f, 9.0f, };
		public List<SpriteRenderer> bgColorSprite;
		/// <summary>
		/// Seconds left to continue the current combo; zero means no combo is open, and refresh
		/// counts it down.
		/// </summary>
		public float chainEnableTime;
		public int chainCou;
		public int chainMax;
		/// <summary>
		/// Filled by init with the XML cells ordered so that longer names are added before shorter
		/// ones.
		/// </summary>
		public Dictionary<string, KisekaePos> kisekaePos;
		public string[] effectOnGround;
		public Camera camera;
		public bool isSpecialNow = false;
		public bool isDisableAnimeEvent = false;
		public bool isCutinNow = false;
		public StageBG stageBG;
		public float timeWithPause;
		public bool isStayHere = false;
		public float isStayTargetPos = 0.0f;
		public bool isEnableCutinQuit = false;
		public bool isSceneEnd;

		/// <summary>
		/// Pre-incremented in putUnit, so the first automatically assigned id is 2. A
		/// caller-supplied nonzero id is used as given and does not advance this counter.
		/// </summary>
		private int unitIdCou = 1;

		/// <summary>
		/// Rectangle of one named cell from the sotaiDefine XML: xs and ys come from the "pos"
		/// text, xw and yw from the "size" text.
		/// </summary>
		public class KisekaePos
		{
			public int xs;
			public int ys;
			public int xw;
			public int yw;
		}

		/// <summary>
		/// Spawn request. putUnit replaces buki_id or bougu_id values at or below zero with the
		/// character defaults, and _putUnit clamps level in place and keeps this same object on the
		/// unit as putUnitArg.
		/// </summary>
		public class PutUnitArg
		{
			public int character_id;
			public int level;
			public int powerAttackLevel;
			public int hissatuAttackLevel;
			public int buki_id;
			public int buki_hosei;
			public int bougu_id;
			public int bougu_hosei;
			public float posx;
			public float posy;
			public float posz;
			public float spawnYsRatio;
			public MdStage stage;
			public bool isLeader;
			public bool isEne;
			public bool isDontThink;
			public bool isHideShadow;
			public bool isNoAttack;
			public bool isHelper;
			public int waveLeaderUnitId;
		}

		/// <summary>
		/// One entry parsed by setEffecPos: pos holds fields 1 to 3, and otherInfo joins field 4
		/// and every later field with commas.
		/// </summary>
		private struct EffectInfo
		{
			public Vector3 pos;
			public string otherInfo;
		}

		/// <summary>
		/// Created lazily by setEffecPos and null until then; getEffectPos and
		/// isBushouSpecialEffect_isAtk check for null before using it.
		/// </summary>
		private Dictionary<string, EffectInfo> effectInfo;

		public string[] kakimojiEffectNameZ = new string[]
		{
			"fight",
			"longsword",
			"sword",
			"twinsword",
			"hammer",
			"spear",
			"claw",
			"kunai",
			"bow",
			"wand",
			"tentacle",
		};

		/// <summary>
		/// Rows of horizontal spawn fractions. getSpawnPos picks the row whose index equals the
		/// unit count, clamped to the last row, and wraps the slot number over that row's length.
		/// </summary>
		public float[][] spawnPos = new float[][]
		{
			new float[]{ 0.0f },				//  1
			new float[]{ 0.5f },				//  2
			new float[]{ 0.0f, 1.0f },			//  3
			new float[]{ 0.0f, 0.5f, 1.0f },	//  4
			new float[]{ 0.0f, 0.25f, 0.5f, 1.0f },	//  5
			new float[]{ 0.0f, 0.25f, 0.5f, 0.75f, 1.0f },	//  6
			new float[]{ 0.0f, 0.25f, 0.5f, 0.75f, 1.0f, 1.0f },	//  7
		};

		public Vector3 effectPos_ef_Yuusai_a = new Vector3( 2.0f, 1.60f, 0.1f );
		/// <summary>
		/// The index in this array is the attack type. Index 0 and indexes 10 to 12 are empty
		/// strings, so effectNameToType("") returns 0, the first match.
		/// </summary>
		private string[] effectNameToAttackType = new string[]{ "", "Tachi", "Katana", "Souken", "Hammer", "Yari", "Tume", "Kunai", "Yumi", "Syakujou", "", "", "", };

		/// <summary>
		/// Unit ids waiting for their special attack; the specialAttack coroutine removes one at a
		/// time and finishes it before taking the next.
		/// </summary>
		public Queue<int> specialAttackList = new Queue<int>();
		public bool isBossSerifu = false;
		/// <summary>
		/// Time.timeScale saved when the hard pause begins and restored when it ends.
		/// </summary>
		private float timeScaleBak;
		public int effectId = 0;
		/// <summary>
		/// delEffect copies effectId into this after clearing the attack and hit effects.
		/// </summary>
		public int delEffectId = 0;
		/// <summary>
		/// Raised each time a telop request ends without showing anything: scene already ending, no
		/// loader, no prefab after the timeout, failed instantiation or failed component.
		/// </summary>
		public int effectTelopEndCou = 0;

		/// <summary>
		/// Hand-off slot: _dispEffectTelopLoadPrefab writes the loaded prefab here and
		/// _dispEffectTelop polls it, then sets it back to null after instantiating.
		/// </summary>
		private GameObject dispEffectTelopPrefab;

		public GameObject[] bgPos = new GameObject[3];
		public ChainNum chainNum;
		private bool specialAttack_isPause = false;
		/// <summary>
		/// dispCutin2 takes a copy of this value and waits until it changes or four real seconds
		/// pass.
		/// </summary>
		public int cutinAnimeCou;
		/// <summary>
		/// loadPrefab stores its result in loadPrefabObj and then increments loadPrefabCou;
		/// dispCutin2 watches for that increment to know the load finished.
		/// </summary>
		private int loadPrefabCou;
		private GameObject loadPrefabObj;
		public float bgScale;

		public List<List<int>> noTrapTbl = new List<List<int>>();



		/// <summary>
		/// True for either the soft pause of pauseOrResumeAll or the hard pause of
		/// pauseOrResumeAl2.
		/// </summary>
		public bool IsPause()
		{
			return this.isPause || this.isPaus2;
		}

		public int defaultBukiId( int character_id )
		{
			return Pritevo.MasterDataManager.MasterData.character[ character_id ].default_buki_id;
		}

		public int defaultBouguId( int character_id )
		{
			return Pritevo.MasterDataManager.MasterData.character[ character_id ].default_bougu_id;
		}

		/// <summary>
		/// A seigen_buki_id of 0 in master data means no override, so the character's default
		/// weapon id is returned instead.
		/// </summary>
		public int seigenBukiId( int character_id )
		{
			return Pritevo.MasterDataManager.MasterData.character[ character_id ].seigen_buki_id != 0 ? Pritevo.MasterDataManager.MasterData.character[ character_id ].seigen_buki_id : this.defaultBukiId( character_id );
		}

		/// <summary>
		/// Same rule for armour: a seigen_bougu_id of 0 falls back to defaultBouguId.
		/// </summary>
		public int seigenBouguId( int character_id )
		{
			return Pritevo.MasterDataManager.MasterData.character[ character_id ].seigen_bougu_id != 0 ? Pritevo.MasterDataManager.MasterData.character[ character_id ].seigen_bougu_id : this.defaultBouguId( character_id );
		}

		void OnDestroy()
		{
			this._onDestroy();
		}
		
		/// <summary>
		/// base.Awake runs first. init and specialAttack then run side by side; the special-attack
		/// loop does not wait for init, but the queue stays empty until units exist.
		/// </summary>
		public override void Awake()
		{
			base.Awake();
			
			this.StartCoroutine( this.init() );
			this.StartCoroutine( this.specialAttack() );
		}
		
		/// <summary>
		/// Polls once per frame until PrefabManager.isInitEnd and MasterData.isLoadComplete are
		/// both true, so nothing below runs before those managers are ready.
		/// </summary>
		IEnumerator init()
		{
			while( ! SingletonMonoBehaviour_OneScene<PrefabManager>.Instance.isInitEnd )
			{
				yield return null;
			}
			while( ! SingletonMonoBehaviour<MasterData>.Instance.isLoadComplete() )
			{
				yield return null;
			}

			// In outgame mode no prefabs are registered here. Otherwise the four names are added
			// first and a single PrefabManager.load call loads them together.
			if( ! this.isOutgame )
			{
				// プレハブ登録
				string[] prefabList = new string[]{
					"UnitKage",
					"ef_death",
					"DamageNum",
					"StatusIcon",
				};
				foreach( string s in prefabList )
				{
					SingletonMonoBehaviour_OneScene<PrefabManager>.Instance.add( s, false );
				}
				yield return this.StartCoroutine( SingletonMonoBehaviour_OneScene<PrefabManager>.Instance.load() );
			}

			// Text value of the "effectOnGround" ingame setting, split on '|' into one name per
			// entry.
			this.effectOnGround = MasterData.ingame_settei.tagDic[ "effectOnGround" ].s0.Split(new char[]{ '|' });

			
			// ＵｎｉｔＲｏｏｔ
			this.unitRoot = GameObject.Find( "UnitRoot" );
			// A missing UnitRoot only logs a warning, but putUnit and delUnitAll later use
			// unitRoot.transform, so both need that object in the scene.
			if( ! this.unitRoot )
			{
				NotEditor.Debug.LogWarning( "UnitManager : UnitRoot オブジェクトが見つからない" );
			}
			
			// Assigned here only; EnumAllUnit checks for null, while the other iterators expect
			// init to have reached this point.
			this.unitOne = new List<UnitOne>();
			
			XmlDocument doc = new XmlDocument();
			// The XML must contain cells/cell entries, each with name, pos "x y" and size "w h"
			// children. For example pos "10 20" and size "30 40" give xs 10, ys 20, xw 30 and yw
			// 40. A repeated name makes Dictionary.Add throw.
			TextAsset textAsset = Resources.Load( "Ingame/sotaiDefine" ) as TextAsset;
			doc.Load( new StringReader( textAsset.text ) );
			XmlNode root = doc.DocumentElement;
			XmlNodeList nodeList = root.SelectNodes( "cells/cell" );
			Dictionary<string, KisekaePos> tmp = new Dictionary<string, KisekaePos>();
			Dictionary<string, KisekaePos> dst = new Dictionary<string, KisekaePos>();
			int nameLenMax = 0;
			foreach (XmlNode nd in nodeList )
			{
				string _name = nd.SelectSingleNode( "name" ).InnerText;
				string[] pos = nd.SelectSingleNode( "pos" ).InnerText.Split( new char[]{ ' ' } );
				string[] size = nd.SelectSingleNode( "size" ).InnerText.Split( new char[]{ ' ' } );
				int _xs = int.Parse( pos [ 0 ] );
				int _ys = int.Parse( pos [ 1 ] );
				int _xw = int.Parse( size [ 0 ] );
				int _yw = int.Parse( size [ 1 ] );
				if( _name.Length > nameLenMax )
				{
					nameLenMax = _name.Length;
				}
				tmp.Add( _name, new KisekaePos{ xs = _xs, ys = _ys, xw = _xw, yw = _yw, } );
			}
			// Copies entries into dst grouped by name length, longest first: names of lengths 5, 3
			// and 5 are added as both length-5 names, then the length-3 name.
			for( int i = nameLenMax; i >= 1 ; i-- )
			{
				foreach( KeyValuePair<string, KisekaePos> k in tmp )
				{
					if( k.Key.Length == i )
					{
						dst.Add( k.Key, k.Value );
					}
				}
			}
			this.kisekaePos = dst;

			// Combo timer starts closed; reqChain opens it on the first hit.
			this.chainEnableTime = 0.0f;

			
			// 初期化完了にする
			this.isInitEnd = true;
			
			yield return null;
		}
		
		/// <summary>
		/// Called from outside each frame with that frame's delta. Until init has finished, the
		/// only work is the StageBG lookup.
		/// </summary>
		public void refresh( float deltaTime )
		{
			//=============================================================
			// リフレッシュ
			//=============================================================
			if( this.isInitEnd )
			{
				// 初期化中のｯﾕﾆｯﾄの数
				this.unitCou = 0;
				this.unitInitCou = 0;
				// Counts living units and, among them, units that report isInit.
				foreach( UnitOne u in this.unitOne )
				{
					if( u != null && ! u.isDead )
					{
						this.unitCou++;
						if( u.isInit )
						{
							this.unitInitCou++;
						}
					}
				}

				//ｯﾕﾆｯﾄ全員が初期化完了したら、
				if( this.unitCou > 0 && this.unitCou == this.unitInitCou )
				{
					// 初めて初期化完了した
					if( ! this.unitInitAll )
					{
						this.unitInitAll = true;
					}
					// リスポーン処理が終わった場合も
					if( this.isRespawn )
					{
						this.isRespawn = false;
					}
				}

				// ｺﾝﾎﾞ受付時間更新
				if( this.chainEnableTime != 0.0f && ! this.IsPause() )
				{
					this.chainEnableTime -= Time.deltaTime;
					if( this.chainEnableTime < 0.0f )
					{
						this.chainEnableTime = 0.0f;
						this.chainCou = 0;
					}
				}

				// ポーズ中は進まない時間
				if( ! this.IsPause() )
				{
					this.timeWithPause += deltaTime;
				}
			}
			// Keeps looking StageBG up on every refresh until it is found; a scene without an
			// object named "StageBG" leaves nothing to call GetComponent on.
			if( this.stageBG == null )
			{
				this.stageBG = GameObject.Find( "StageBG" ).GetComponent<StageBG>();
			}
		}

		public string prefabName( int character_id )
		{
			// Builds the prefab name from master data: a sotaiName of "abc" gives
			// "sotai_abc_Control".
			return "sotai_" + Pritevo.MasterDataManager.MasterData.character[ character_id ].sotaiName + "_Control";
		}

		/// <summary>
		/// Only registers the name. In init, names registered the same way are loaded by a
		/// PrefabManager.load call that follows the add calls.
		/// </summary>
		public void loadPrefab( int character_id )
		{
			// プレハブ登録
			SingletonMonoBehaviour_OneScene<PrefabManager>.Instance.add( this.prefabName( character_id ), false );
		}

		/// <summary>
		/// Example: unitMax 10 is clamped to 6, giving row {0, 0.25, 0.5, 0.75, 1, 1}; n = 8 gives
		/// 8 % 6 = 2, so 0.5 is returned. unitMax 3 uses row {0, 0.5, 1}.
		/// </summary>
		public float getSpawnPos( int unitMax, int n )
		{
			if( unitMax >= this.spawnPos.Length )
			{
				unitMax = this.spawnPos.Length - 1;
			}
			return this.spawnPos[ unitMax][ n % this.spawnPos[ unitMax].Length ];
		}
		
		// 召喚する武将のy軸配置を算出
		public void unitYPos( float xp, ref float outY, ref float outZ, ref float spawnYsRatio, int character_id, int unitMax = 0 )
		{
			// Zero means "count the party": every scene-parameter character that is neither rival
			// nor helper adds one.
			if( unitMax == 0 )
			{
				// 配置数を算出
				foreach( Pritevo.SceneParameter.SceneParameterArg_OutgameToIngame_Character i in Pritevo.SceneParameter.SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame.character )
				{
					if( ! i.is_rival && ! i.is_helper )
					{
						unitMax++;
					}
				}
			}
			float weightTotal = 0;
			float unitYTotal = 0;
			// Weighted average of the y ratios of the living own-side units; units whose range
			// equals the new character's range weigh 10 and all others weigh 1.
			foreach( UnitOne u in SingletonMonoBehaviour_OneScene<UnitManager>.Instance.EnumBySide( true ) )
			{
				float rangeWeight = MasterData.character.data[ character_id ].range == u.character.range ? 10.0f : 1.0f;
				float weight = rangeWeight;
				weightTotal += weight;
				unitYTotal += u.unitPosYControl.posy_ratio * weight;
			}

			// A zero total happens when no own-side unit is alive, or when every unit sits at
			// ratio 0; either way the new unit goes to the middle, 0.5.
			if( unitYTotal == 0.0f )
			{
				spawnYsRatio = 0.5f;
			}
			else
			{
				float posy_ratio = unitYTotal / weightTotal;
				NotEditor.Debug.Log( "unitYTotal = " + unitYTotal + ", weightTotal = " + weightTotal + ", average = " + posy_ratio );
				// Places the new unit on the side away from the crowd: an average of 0.3 gives 1 -
				// 0.15 = 0.85, and an average of 0.8 gives (1 - 0.8) / 2 = 0.1. The clamps keep
				// the result within 0 to 1.
				if( posy_ratio < 0.5f )
				{
					spawnYsRatio = 1.0f - posy_ratio / 2.0f;
				}
				else
				{
					spawnYsRatio = (1.0f - posy_ratio) / 2.0f;
				}
				if( spawnYsRatio < 0.0f )
				{
					spawnYsRatio = 0.0f;
				}
				if( spawnYsRatio > 1.0f )
				{
					spawnYsRatio = 1.0f;
				}
			}

			this.posyYsRatioToPosY( ref outY, ref outZ, spawnYsRatio, character_id );
		}



		// ｙ軸配置から ｙ弛緩を算出
		public void unitYPos2( ref float outY, ref float outZ, float spawnYsRatio, int character_id, int unitMax = 0 )
		{
			if( unitMax == 0 )
			{
				// 配置数を算出
				foreach( Pritevo.SceneParameter.SceneParameterArg_OutgameToIngame_Character i in Pritevo.SceneParameter.SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame.character )
				{
					if( ! i.is_rival && ! i.is_helper )
					{
						unitMax++;
					}
				}
			}
			
			this.posyYsRatioToPosY( ref outY, ref outZ, spawnYsRatio, character_id );
		}



		// ｙ軸弛緩から 実際の yを算出
		public void posyYsRatioToPosY( ref float outY, ref float outZ, float spawnYsRatio, int character_id )
		{
			if( this.stageBG != null )
			{
				float unitWidY = this.stageBG.unitWidY;
				float wideWidUnitPos = this.stageBG.wideWidUnitPos;
				float wideWidUnitOfs = this.stageBG.wideWidUnitOfs;
				float wideRatio = this.stageBG.wideRatio;
				float unitOfsY = this.stageBG.unitOfsY;
				float wideWidUnitOfs2 = 0.0f;
				outZ = spawnYsRatio;
				// These two cases ignore the requested ratio: they force ratio 1, a wide term of
				// 1, an extra -2 on y, and a fixed z of 0 or -1 respectively.
				if( MasterData.character[ character_id ].effect_name == "Babousaku" )
				{
					spawnYsRatio = 1.0f;
					wideWidUnitPos = 1.0f;
					wideWidUnitOfs = 0.0f;
					wideWidUnitOfs2 = -2.0f;
					outZ = 0.0f;
				}
				else
				if( character_id == 93 )
				{
					spawnYsRatio = 1.0f;
					wideWidUnitPos = 1.0f;
					wideWidUnitOfs = 0.0f;
					wideWidUnitOfs2 = -2.0f;
					outZ = -1.0f;
				}
				outY = spawnYsRatio * unitWidY + spawnYsRatio * wideWidUnitPos * wideRatio + spawnYsRatio * wideWidUnitOfs * wideRatio + unitOfsY + wideWidUnitOfs2;
			}
			return;
		}

		public float posY2PriorityOfsTrap()
		{
			return 2.0f;
		}


		// ｯﾕﾆｯﾄ配置
		public int putUnit( PutUnitArg _arg, int unitId = 0 )
		{

			// Paired with the decrement at the end of _putUnit so that callers can wait for
			// putUnitCou to return to zero.
			this.putUnitCou++;
			
			if( _arg.buki_id <= 0 )
			{
				_arg.buki_id = this.defaultBukiId( _arg.character_id );
			}
			if( _arg.bougu_id <= 0 )
			{
				_arg.bougu_id = this.defaultBouguId( _arg.character_id );
			}

			if( unitId == 0 )
			{
				unitId = ++this.unitIdCou;
			}
			this.StartCoroutine( this._putUnit( _arg, unitId ) );
			return unitId;
		}

		/// <summary>
		/// Assembly order matters: the prefab is found, the object hierarchy and shadows are built,
		/// then the UnitOne is attached and filled in, layers are set, shadows are adjusted, and
		/// last comes the optional texture swap, which can finish after the unit is already in the
		/// list.
		/// </summary>
		private IEnumerator _putUnit( PutUnitArg _arg, int unitId )
		{
			// 武将プレハブ
			IEnumerator coroutine = SingletonMonoBehaviour_OneScene<PrefabManager>.Instance.searchByName( this.prefabName( _arg.character_id ) );
			yield return this.StartCoroutine( coroutine );
			GameObject prefab = (GameObject)coroutine.Current;
			// A missing prefab logs a warning and creates nothing; the returned id then never
			// resolves, but putUnitCou is still lowered.
			if( ! prefab )
			{
				NotEditor.Debug.LogWarning( "putUnit(). character_id = " + _arg.character_id + "の Prefab が見つからない" );
			}
			else
			{
				bool isRight = ! _arg.isEne;
				float slantWid = 0;
				// Four effect names count as traps. isNoTgt covers only the first three, so a
				// Babousaku unit is a trap that the filtering iterators still return.
				bool isTrap = ( MasterData.character[ _arg.character_id ].effect_name == "Dokunuma" || MasterData.character[ _arg.character_id ].effect_name == "Honoonuma" || MasterData.character[ _arg.character_id ].effect_name == "Ibara" || MasterData.character[ _arg.character_id ].effect_name == "Babousaku" );
				bool _isNoTgt = this.isNoTgt( _arg.character_id );
				// Traps never show a shadow, whatever the request says.
				_arg.isHideShadow |= isTrap;

				// Hierarchy: handleObj (under unitRoot, holding position, facing and UnitOne) >
				// slantObj > mojiObj, effectObj, ss5HdlObj and the shadow; the instantiated
				// animation prefab then sits under ss5HdlObj.
				GameObject handleObj = new GameObject();
				GameObject slantObj = new GameObject();
				GameObject mojiObj = new GameObject();
				GameObject effectObj = new GameObject();
				GameObject ss5HdlObj = new GameObject();
				GameObject ss5Obj = GameObject.Instantiate( prefab ) as GameObject;
				// isExistUnitSide searches for these names, so trap handles, named
				// "handleObj_Trap", never count for either side.
				handleObj.name = "handleObj_" + ( isTrap ? "Trap" : _arg.isEne ? "Ene" : "Own" );
				handleObj.transform.parent = this.unitRoot.transform;
				handleObj.transform.localPosition = new Vector3( _arg.posx, _arg.posy, _arg.posz );
				// Enemy units are mirrored through a negative x scale; traps always keep a
				// positive scale.
				handleObj.transform.localScale = new Vector3( ( isRight || isTrap ? 1.0f : -1.0f ), 1.0f, 1.0f );
				if( ! this.isOutgame )
				{
					// Ingame only: records the spawn ratio on a UnitPosYControl next to the unit.
					UnitPosYControl unitPosYControl = handleObj.AddComponent<UnitPosYControl>();
					unitPosYControl.character_id = _arg.character_id;
					unitPosYControl.posy_ratio = _arg.spawnYsRatio;
				}

				slantObj.name = "slantObj";
				slantObj.transform.parent = handleObj.transform;
				slantObj.transform.localPosition = new Vector3( slantWid, 0.0f, 0.0f );
				slantObj.transform.localScale = new Vector3( 1.0f, 1.0f, 1.0f );

				mojiObj.name = "mojiObj_" + unitId;
				mojiObj.transform.parent = slantObj.transform;
				mojiObj.transform.localPosition = new Vector3( 0.0f, 0.0f, 0.0f );
				mojiObj.transform.localScale = new Vector3( 1.0f, 1.0f, 1.0f );
				
				effectObj.name = "effectObj_" + unitId;
				effectObj.transform.parent = slantObj.transform;
				effectObj.transform.localPosition = new Vector3( 0.0f, 0.0f, 0.0f );
				effectObj.transform.localScale = new Vector3( 1.0f, 1.0f, 1.0f );
				
				ss5HdlObj.name = "ss5HdlObj_" + _arg.character_id.ToString( "000" );
				ss5HdlObj.transform.parent = slantObj.transform;
				ss5HdlObj.transform.localPosition = new Vector3( 0.0f, 0.0f, 0.0f );
				ss5HdlObj.transform.localScale = new Vector3( 1.0f, 1.0f, 1.0f );
				string character_effectName = MasterData.character[ _arg.character_id ].effect_name;
				int chara_type = MasterData.character[ _arg.character_id ].chara_type;
				// Per-character offset and scale for the animation handle. The first matching
				// branch wins, so effect names are tested before the id 179 check and before
				// chara_type. Example: effect "Bazuulu" with id 148 uses scale 0.88; any other id
				// uses 0.66.
				if( character_effectName == "Bazuulu" )
				{
					ss5HdlObj.transform.localPosition = new Vector3( -4.0f, 0.2f, 0.0f );
					float scale = ( _arg.character_id >= 147 && _arg.character_id <= 151 ? 0.88f : 0.66f );
					ss5HdlObj.transform.localScale = new Vector3( scale, scale, 1.0f );
				}
				else
				if( character_effectName == "Zenki" )
				{
					ss5HdlObj.transform.localPosition = new Vector3( -3.0f, -0.4f, 0.0f );
					float scale = 0.75f;
					ss5HdlObj.transform.localScale = new Vector3( scale, scale, scale );
				}
				else
				if( _arg.character_id == 179 ) // ﾛﾌﾟﾄﾆｯｸﾏｽﾀｰ
				{
					ss5HdlObj.transform.localPosition = new Vector3( 0.0f, 0.0f, 0.0f );
					float scale = 0.375f;
					ss5HdlObj.transform.localScale = new Vector3( scale, scale, scale );
				}
				else
				if( character_effectName == "Kouki" )
				{
					ss5HdlObj.transform.localPosition = new Vector3( -3.0f, -0.4f, 0.0f );
					float scale = 0.375f * 1.8f;
					ss5HdlObj.transform.localScale = new Vector3( scale, scale, scale );
				}
				else
				if( chara_type == 50 )
				{
					ss5HdlObj.transform.localPosition = new Vector3( -1.5f, -0.2f, 0.0f );
					float scale = 0.66f;
					ss5HdlObj.transform.localScale = new Vector3( scale, scale, 1.0f );
				}
				else
				if( chara_type == 86 )
				{
					ss5HdlObj.transform.localPosition = new Vector3( -0.90f, -0.12f, 0.0f );
					float scale = 0.66f * 0.6f;
					ss5HdlObj.transform.localScale = new Vector3( scale, scale, 1.0f );
				}
				else
				if( chara_type == 93 )
				{
					ss5HdlObj.transform.localPosition = new Vector3( -4.6f, -1.0f, 0.0f );
					float scale = 1.05f;
					ss5HdlObj.transform.localScale = new Vector3( scale, scale, scale );
				}

				ss5Obj.transform.parent = ss5HdlObj.transform;
				ss5Obj.transform.localPosition = new Vector3( 0.0f, 0.0f, 0.0f );
				// Fixed, slightly non-uniform base scale for every animation prefab; the
				// per-character scaling above acts on its parent.
				ss5Obj.transform.localScale = new Vector3( 0.0174f, 0.01714f, 0.0174f );
				
				// 影
				coroutine = SingletonMonoBehaviour_OneScene<PrefabManager>.Instance.searchByName( "UnitKage", false );
				yield return this.StartCoroutine( coroutine );
				GameObject unitKage = null;
				unitKage = GameObject.Instantiate( (GameObject)coroutine.Current ) as GameObject;
				unitKage.transform.parent = slantObj.transform;
				unitKage.transform.localPosition = new Vector3( 0.0f, 0.0f, 0.0f );
				// 1.044 times the defaultScale ratio, which is 1.044 at the default scale.
				unitKage.transform.localScale = new Vector3( 1.044f * this.defaultScale / 0.01714f, 1.044f * this.defaultScale / 0.01714f, 1.044f * this.defaultScale / 0.01714f );
				// The shadow's UnitKageMove receives the animation handle as ss5Body.
				unitKage.GetComponents<UnitKageMove>()[ 0 ].ss5Body = ss5HdlObj;
				unitKage.SetActive( ! _arg.isHideShadow );
				
				// 影（ＳＳ５）
				coroutine = SingletonMonoBehaviour_OneScene<PrefabManager>.Instance.searchByName( "UnitKage_Control", false );
				yield return this.StartCoroutine( coroutine );
				GameObject unitKag2 = null;
				unitKag2 = GameObject.Instantiate( (GameObject)coroutine.Current ) as GameObject;
				unitKag2.transform.parent = unitKage.transform;
				unitKag2.transform.localPosition = new Vector3( 0.0f, 0.0f, 0.01f );
				unitKag2.transform.localScale = new Vector3( 0.0174f, 0.01714f, 0.0174f );
				
				// The UnitOne is listed here at once, but every iterator skips it until it sets
				// isInit itself.
				UnitOne u = handleObj.AddComponent<UnitOne>();
				this.unitOne.Add( u );
				u.handleObj = handleObj;
				u.slantObj = slantObj;
				u.mojiObj = mojiObj;
				u.effectObj = effectObj;
				u.ss5HdlObj = ss5HdlObj;
				u.ss5Obj = ss5Obj;
				u.kageObj = unitKage;
				u.character = MasterData.character[_arg.character_id];
				u.character_id = _arg.character_id;
				u.buki_id = _arg.buki_id;
				u.buki_hosei = _arg.buki_hosei;
				u.buki = MasterData.item[_arg.buki_id];
				u.bougu_id = _arg.bougu_id;
				u.bougu_hosei = _arg.bougu_hosei;
				u.bougu = MasterData.item[_arg.bougu_id];
				u.unitId = unitId;
				u.isDontThink = _arg.isDontThink;
				u.isUse = true;
				u.isRight = isRight;
				u.isLeader = _arg.isLeader;
				u.isTrap = isTrap;
				u.isNoTgt = _isNoTgt;
				u.isNoAttack = _arg.isNoAttack;
				u.isHelper = _arg.isHelper;
				u.putUnitArg = _arg;
				u.waveLeaderUnitId = _arg.waveLeaderUnitId;
				// Skill rows are consecutive by level: skill_id 300 at level 3 reads data[302].
				// Levels below 1 count as level 1.
				if( u.character.skill_id != 0 )
				{
					int _p = _arg.powerAttackLevel;
					if( _p < 1 )
					{
						_p = 1;
					}
					u.skill_powerAttack = MasterData.skill.data[ u.character.skill_id + ( _p - 1 ) ];
				}
				if( u.character.sp_skill_id != 0 )
				{
					int _p = _arg.hissatuAttackLevel;
					if( _p < 1 )
					{
						_p = 1;
					}
					u.skill_hissatsu = MasterData.skill.data[ u.character.sp_skill_id + ( _p - 1 ) ];
				}

				// Levels above the maximum are clamped. lvRatio runs linearly from 0 at level 1 to
				// 1 at lvMax: with lvMax 50 and level 25 it is 24 / 49 ≈ 0.49, so atk from 100 to
				// 200 becomes (int)148.98 = 148.
				int lvMax = General.GetLvMax(u.character_id);
				if (_arg.level > lvMax)
				{
					_arg.level = lvMax;
				}
				u.level = _arg.level;
				u.lvRatio = ( _arg.level - 1 ) / (float)( lvMax - 1 );
				u.atk = (int)( ( u.character.max_atk - u.character.init_atk ) * u.lvRatio + u.character.init_atk );
				u.def = (int)( ( u.character.max_def - u.character.init_def ) * u.lvRatio + u.character.init_def );
				u.hp = (int)( ( u.character.max_hp - u.character.init_hp ) * u.lvRatio + u.character.init_hp );
				// The armour's hp_add is added after the level scaling, and hpMax starts equal to
				// the resulting hp.
				u.hp += u.bougu.hp_add;
				u.hpMax = u.hp;
				string box = u.isRight ? "■" : "□";
				if( ! this.isOutgame )
				{
					NotEditor.Debug.Log(
						box + box + "武将配置" + box + box + "：" 
						+ u.character.name + ", ■lv = "
						+ u.level
						+ "(～" + lvMax + "),  lvRatio = " + u.lvRatio
						+ ",  ■atk(" + u.character.init_atk + "～" + u.character.max_atk + ") = " + u.atk
						+ ",  ■def(" + u.character.init_def + "～" + u.character.max_def + ") = " + u.def
						+ ",  ■hp (" + u.character.init_hp + "～" + u.character.max_hp + ") = " + u.hp
						+ ", posx = " + _arg.posx
						+ ", posy = " + _arg.posy
						+ ", spawnYsRatio = " + _arg.spawnYsRatio
						+ ", slantWid = " + slantWid
					);
				}
				
				// DamageNum
				GameObject damageNumRoot = GameObject.Find( "DamageNumRoot" );
				if( damageNumRoot )
				{
					u.damageNumObj = new GameObject();
					u.damageNumObj.name = "damageNum_" + u.character_id;
					u.damageNumObj.transform.parent = damageNumRoot.transform;
					u.damageNumObj.transform.localScale = new Vector3( 1.0f, 1.0f, 1.0f );
					// Draw order for damage numbers follows the spawn ratio: 0.8 gives -(0.3) * 10
					// + 10 = 7 and 0.2 gives 13. Status icons below use the same formula without
					// the +10.
					u.damageNumDepth = (int)( -(_arg.spawnYsRatio - 0.5f ) * 10.0f + 10 );
				}
				
				// StatusIcon
				GameObject statusIconRoot = GameObject.Find( "StatusIconRoot" );
				if( statusIconRoot )
				{
					u.statusIconObj = new GameObject();
					u.statusIconObj.name = "statusIcon_" + u.character_id;
					u.statusIconObj.transform.parent = statusIconRoot.transform;
					u.statusIconObj.transform.localScale = new Vector3( 1.0f, 1.0f, 1.0f );
					u.statusIconDepth = (int)( -(_arg.spawnYsRatio - 0.5f ) * 10.0f );
				}

				u.spcAttackHpPct = new List<int>();
				u.spcAttackTimes = new List<int>();
				// special_attack_logic holds '_'-separated pairs of HP percent and count:
				// "50_2_20_3" gives (50, 2) and (20, 3). An odd last token is ignored, and a pair
				// with a non-integer token is skipped. A null value leaves both lists empty.
				if( u.character.special_attack_logic != null )
				{
					string[] token = u.character.special_attack_logic.Split( new char[]{ '_' } );
					for( int i = 0; i + 2 <= token.Length; i += 2 )
					{
						int tmp;
						int tmp2;
						if( int.TryParse( token[ i + 0 ], out tmp ) && int.TryParse( token[ i + 1 ], out tmp2 ) )
						{
							u.spcAttackHpPct.Add( tmp );
							u.spcAttackTimes.Add( tmp2 );
						}
					}
				}

				u.stage = _arg.stage;

				// ﾚｲﾔｰを変える
				Transform[] children = u.GetComponentsInChildren<Transform>();
				foreach( Transform t in children )
				{
					t.gameObject.layer = LayerMask.NameToLayer( "IngameSpriteStudio5" );
				}

				// 影調整
				if( unitKage != null )
				{
					if( character_effectName == "Bazuulu" )
					{
						unitKage.transform.localPosition = new Vector3( 0.0f, 0.0f, 0.0f );
						unitKage.transform.localScale = new Vector3( 6.0f * this.defaultScale / 0.01714f, 4.0f * this.defaultScale / 0.01714f, 1.0f );
					}
					else
					if( character_effectName == "Zenki" )
					{
						unitKage.transform.localPosition = new Vector3( -3.0f, 0.0f, 0.0f );
						unitKage.transform.localScale = new Vector3( 6.0f * this.defaultScale / 0.01714f, 4.0f * this.defaultScale / 0.01714f, 1.0f );
					}
					else
					if( _arg.character_id == 179 ) // ﾛﾌﾟﾄﾆｯｸﾏｽﾀｰ
					{
						unitKage.transform.localPosition = new Vector3( 0.0f, 0.0f, 0.0f );
						unitKage.transform.localScale = new Vector3( 2.25f * this.defaultScale / 0.01714f, 1.5f * this.defaultScale / 0.01714f, 1.0f );
					}
					else
					if( character_effectName == "Kouki" )
					{
						unitKage.transform.localPosition = new Vector3( -3.0f, -0.12f, 0.0f );
						unitKage.transform.localScale = new Vector3( 4.5f * this.defaultScale / 0.01714f, 3.0f * this.defaultScale / 0.01714f, 1.0f );
					}
					else
					if( chara_type == 50 )
					{
						unitKage.transform.localPosition = new Vector3( -2.2f, 0.0f, 0.0f );
						unitKage.transform.localScale = new Vector3( 3.5f * this.defaultScale / 0.01714f, 3.0f * this.defaultScale / 0.01714f, 1.0f );
					}
					else
					if( chara_type == 86 )
					{
						unitKage.transform.localPosition = new Vector3( -1.32f, 0.0f, 0.0f );
						unitKage.transform.localScale = new Vector3( 2.1f * this.defaultScale / 0.01714f, 1.8f * this.defaultScale / 0.01714f, 1.0f );
					}
					else
					if( chara_type == 93 )
					{
						unitKage.transform.localPosition = new Vector3( 0.0f, 0.0f, 0.0f );
						unitKage.transform.localScale = new Vector3( 0.0f * this.defaultScale / 0.01714f, 0.0f * this.defaultScale / 0.01714f, 0.0f );
					}
				}

				// 差分切替　コスト
				string texChangeName = u.character.texChangeName;
				// An empty texChangeName means no swap. Otherwise "txchg_" plus the name is loaded
				// from the "ingame" bundle and replaces texture slot 0 on the first parts root
				// found under the animation object.
				if( texChangeName != string.Empty )
				{
					AssetBundleLoadAssetOperation loadPrefab = AssetBundleManager.LoadAssetAsync( "ingame", "txchg_" + texChangeName, typeof( Texture2D ), true);
					if( loadPrefab != null )
					{
						yield return this.StartCoroutine( loadPrefab );
						
						Texture2D texChange = loadPrefab.GetAsset< Texture2D >();
						if( texChange )
						{
							Script_SpriteStudio_PartsRoot root = ss5Obj.GetComponentInChildren<Script_SpriteStudio_PartsRoot>();
							root.TextureChange( 0, texChange );
						}
					}
				}
			}
			this.putUnitCou--;
		}


		/// <summary>
		/// Units with these three effect names are skipped by EnumAllUnit, EnumBySide, CountBySide
		/// and the other filtering iterators. EnumAllUnitWithTrap and searchByUnitID still return
		/// them.
		/// </summary>
		public bool isNoTgt( int character_id )
		{
			return MasterData.character[character_id].effect_name == "Dokunuma" || MasterData.character[character_id].effect_name == "Honoonuma" || MasterData.character[character_id].effect_name == "Ibara";
		}

		// ｯﾕﾆｯﾄ全部削除
		public void delUnitAll()
		{
			this.unitCou = 0;
			this.unitInitCou = 0;
			this.unitInitAll = false;
			this.isRespawn = false;

			List<Transform> delRootTbl = new List<Transform>();
			delRootTbl.Add( this.unitRoot.transform );
			GameObject damageNumRoot = GameObject.Find( "DamageNumRoot" );
			if( damageNumRoot )
			{
				delRootTbl.Add( damageNumRoot.transform );
			}
			GameObject statusIconRoot = GameObject.Find( "StatusIconRoot" );
			if( statusIconRoot )
			{
				delRootTbl.Add( statusIconRoot.transform );
			}
			
			foreach( Transform del in delRootTbl )
			{
				if( del != null )
				{
					Transform[] children = del.GetComponentsInChildren<Transform>();
					foreach (Transform child in children)
					{
						if( child != del.transform )
						{
							Destroy( child.gameObject );
						}
					}
				}
			}
		}



		// SE/ボイス再生
		public void playVoice( int character_id, int voice_id )
		{
			// Plays a voice only for characters whose is_voice is nonzero; the clip is chosen by
			// chara_type and voice_id.
			if( Pritevo.MasterDataManager.MasterData.character[character_id].is_voice != 0 )
			{
				// ﾎﾞｲｽ再生
				SingletonMonoBehaviour<AudioManager>.Instance.playVoice( MasterData.character[character_id].chara_type, voice_id );
			}
		}
		
		/// <summary>
		/// Same check, but waits until playback ends; a character without voice costs exactly one
		/// frame.
		/// </summary>
		IEnumerator playVoiceCoroutine( int character_id, int voice_id )
		{
			if( Pritevo.MasterDataManager.MasterData.character[character_id].is_voice != 0 )
			{
				// ﾎﾞｲｽ再生
				yield return this.StartCoroutine( SingletonMonoBehaviour<AudioManager>.Instance.playVoiceCoroutine( MasterData.character[character_id].chara_type, voice_id ) );
			}
			else
			{
				yield return null;
			}
		}





		// 自分チーム側の右端にある味方のｘ座標
		public float getOwnRightMax()
		{
			// -10000 is returned when there is no own unit or init has not finished, so a caller
			// should treat that value as "none".
			float ownRightMax = -10000.0f;
			if( this.isInitEnd )
			{
				foreach( UnitOne u in this.EnumAllUnit( ) )
				{
					if( u.isOwn )
					{
						if( u.handleObj != null )
						{
							float xd = u.posx;
							if( xd > ownRightMax )
							{
								ownRightMax = xd;
							}
						}
					}
				}
			}
			return ownRightMax;
		}
		// 敵チーム側の左端にある敵のｘ座標
		public float getEneLeftMax()
		{
			// 10000 means no enemy. A Babousaku enemy counts as one unit further right than its
			// posx.
			float eneLeftMax = 10000.0f;
			if( this.isInitEnd )
			{
				foreach( UnitOne u in this.EnumAllUnit( ) )
				{
					if( u.isOwn == false )
					{
						if( u.handleObj != null )
						{
							float xd = u.posx;
							if( u.character.effect_name == "Babousaku" )
							{
								xd++;
							}
							if( xd < eneLeftMax )
							{
								eneLeftMax = xd;
							}
						}
					}
				}
			}
			return eneLeftMax;
		}

		// ｷｬﾗIDで検索
		public UnitOne searchByCharacterID( int character_id, int findCount = 0 )
		{
			int cou = 0;
			foreach( UnitOne u in this.EnumAllUnit() )
			{
				if( u.character.id == character_id )
				{
					if( cou == findCount )
					{
						return u;
					}
					cou++;
				}
			}
			foreach( UnitOne u in this.EnumAllUnit() )
			{
				if( u.character.id == character_id )
				{
					return u;
				}
			}
			return null;
		}

		// ﾕﾆｯﾄIDで検索
		public UnitOne searchByUnitID( int unit_id )
		{
			// Unlike the side iterators, this also finds isNoTgt units, so any initialized living
			// unit can be looked up by id.
			foreach( UnitOne u in this.EnumAllUnitWithTrap() )
			{
				if( u.unitId == unit_id )
				{
					return u;
				}
			}
			return null;
		}

		// ﾊﾟｰﾃｨｰ情報ばら撒きから、目的のﾕﾆｯﾄにある情報を取ってくる
		public UnitOne searchByUnitPutInfo( Pritevo.SceneParameter.SceneParameterArg_OutgameToIngame_Character unitPutInfo )
		{
			// Matches only own-side units with the same character id and the same helper flag, so
			// a helper and a regular unit of one character are told apart.
			foreach( UnitOne u in this.EnumAllUnit() )
			{
				if( u.isOwn && u.character.id == unitPutInfo.character_id && u.isHelper == unitPutInfo.is_helper )
				{
					return u;
				}
			}
			return null;
		}

		// ﾕﾆｯﾄの存在確認
		public bool isExistUnitSide( bool isOwn )
		{
			// Looks for a child named handleObj_Own or handleObj_Ene under unitRoot, so the answer
			// depends on the objects in the scene rather than on the unit flags.
			GameObject u = IngameUtil.getChildGameObject( this.unitRoot, "handleObj_" + ( isOwn ? "Own" : "Ene" ) );
			if( u != null )
			{
				return true;
			}
			return false;
		}

		// iterator
		public IEnumerable EnumAllUnit()
		{
			// Yields nothing before init has created the list.
			if( this.unitOne == null )
			{
				yield break;
			}
			else
			{
				foreach( UnitOne u in this.unitOne )
				{
					if( u != null && u.isInit && ! u.isDead && ! u.isNoTgt )
					{
						yield return u;
					}
				}
			}
		}
		// iterator
		public IEnumerable EnumAllUnitWithTrap()
		{
			foreach( UnitOne u in this.unitOne )
			{
				if( u != null && u.isInit && ! u.isDead )
				{
					yield return u;
				}
			}
		}

		// 攻撃する最も近い敵を取得
		//	isOwn：自分チームから見て近い敵を選択する
		public UnitOne getNearestEnemy( bool isOwn, float distRandom = 0.5f )
		{
			float distMin = 100000.0f;
			UnitOne nearestUnit = null;
			foreach( UnitOne u in this.EnumBySide( isOwn ) )
			{
				float xd = u.transform.localPosition.x - this.transform.localPosition.x;
				if( xd < 0 )
				{
					xd = -xd;
				}
				xd += IngameUtil.randomRangeFloat( 0.0f, distRandom );
				if( xd < distMin )
				{
					nearestUnit = u;
					distMin = xd;
				}
			}
			return nearestUnit;
		}

		// 集団目標決定の為、近い敵をﾘｽﾄで返す
		public SortedDictionary<float, UnitOne> getNearestEnemyArray( UnitOne own, float distRandom = 0.2f )
		{
			SortedDictionary<float, UnitOne> list = new SortedDictionary<float, UnitOne>();
			foreach( UnitOne u in this.EnumBySide( ! own.isOwn ) )
			{
				// A unit with character id 93 is left out while its screenPosition.x is at least
				// 0.9.
				if( u.character_id == 93 && u.screenPosition.x >= 0.9f )
				{
					continue;
				}
				float xd = u.transform.localPosition.x - own.transform.localPosition.x;
				if( xd < 0 )
				{
					xd = -xd;
				}
				xd += IngameUtil.randomRangeFloat( 0.0f, distRandom );
				// Keys must be unique in a SortedDictionary, so a repeated distance is raised in
				// 0.01 steps: two units at 3.0 become 3.0 and 3.01. Enumerating the result gives
				// the nearest unit first.
				while( list.ContainsKey( xd ) )
				{
					xd += 0.01f;
				}
				list.Add( xd, u );
			}
			return list;
		}

		// 陣営ごとのﾕﾆｯﾄ数
		public int CountBySide( bool isOwn )
		{
			int count = 0;
			foreach( UnitOne u in this.unitOne )
			{
				if( u != null && u.isInit && ! u.isDead && ! u.isNoTgt )
				{
					if( u.isOwn == isOwn )
					{
						count++;
					}
				}
			}
			return count;
		}
		
		// iterator
		public IEnumerable EnumBySide( bool isOwn, UnitOne withoutUnit = null )
		{
			foreach( UnitOne u in this.unitOne )
			{
				if( u != null && u.isInit && ! u.isDead && ! u.isNoTgt && u != withoutUnit )
				{
					if( u.isOwn == isOwn )
					{
						yield return u;
					}
				}
			}
		}
		
		// iterator
		public IEnumerable EnumBySideDeadOK( bool isOwn, UnitOne withoutUnit = null )
		{
			foreach( UnitOne u in this.unitOne )
			{
				if( u != null && u.isInit && u != withoutUnit && ! u.isNoTgt )
				{
					if( u.isOwn == isOwn )
					{
						yield return u;
					}
				}
			}
		}
		
		// iterator
		public IEnumerable EnumBySideDeadOKWithoutHelper( bool isOwn, UnitOne withoutUnit = null )
		{
			// Same as EnumBySideDeadOK, but helper units are skipped.
			foreach( UnitOne u in this.unitOne )
			{
				if( u != null && u.isInit && u != withoutUnit && ! u.isNoTgt )
				{
					if( u.isOwn == isOwn )
					{
						if( ! u.isHelper )
						{
							yield return u;
						}
					}
				}
			}
		}
		
		// 現在、味方ﾁｰﾑの代表者である武将を探す
		public UnitOne getLeaderUnit()
		{
			// Returns the first living own-side unit flagged as leader, or null.
			foreach( UnitOne u in this.EnumBySide( true ) )
			{
				if( u.isLeader )
				{
					return u;
				}
			}
			return null;
		}

		// 剛智迅気無
		public string getZokuseiStr( int zokusei )
		{
			// Returns the single character at index zokusei; indexes 0 to 4 are valid and any
			// other value makes Substring throw ArgumentOutOfRangeException.
			return "剛智迅気無".Substring( zokusei, 1 );
		}
		
		// iterator
		public IEnumerable EnumAllLiveUnit()
		{
			foreach( UnitOne u in this.unitOne )
			{
				if( u != null && u.isInit && ! u.isDead && ! u.isNoTgt )
				{
					yield return u;
				}
			}
		}

		// ﾊﾟｲﾛ攻撃時に自分の近くにいるﾕﾆｯﾄ
		// dist 距離
		public IEnumerable EnumDistInUnit( UnitOne own, float dist )
		{
			// Any side, excluding own; the check is inclusive, so a unit exactly dist away is
			// returned.
			foreach( UnitOne u in this.EnumAllLiveUnit() )
			{
				if( u != own )
				{
					float xd = own.posx - u.posx;
					if( xd < 0 )
					{
						xd = -xd;
					}
					if( xd <= dist )
					{
						yield return u;
					}
				}
			}
		}
		
		// ﾊﾟｲﾛ攻撃時に自分の近くにいるﾕﾆｯﾄ
		public IEnumerable EnumTrapTgt( UnitOne own, float dist )
		{
			// Returns only own-side non-trap units within dist whose unitId is not listed in
			// own.noTrapTbl.
			foreach( UnitOne u in this.EnumAllLiveUnit() )
			{
				if( u != own )
				{
					if( ! u.isTrap )
					{
						if( u.isOwn && ! own.noTrapTbl.Contains( u.unitId ) )
						{
							float xd = own.posx - u.posx;
							if( xd < 0 )
							{
								xd = -xd;
							}
							if( xd <= dist )
							{
								yield return u;
							}
						}
					}
				}
			}
		}

		// ﾊﾞﾌﾞｻｸの上に立っているなら　ﾊﾞﾌﾞｻｸのx座標　立っていないなら 0.0f
		public float isTouchBabousaku( UnitOne u )
		{
			// A Babousaku's zone runs from 1 left to 3 right of its x. A unit inside gets the
			// nearer edge: with effX 10 the zone is 9 to 13, posx 10 returns 9 and posx 12 returns
			// 13; exact ties return the right edge. Traps and units outside every zone get 0.
			if( u.isTrap )
			{
				return 0.0f;
			}
			float range_1 = 1.0f;
			float range_3 = 3.0f;
			float targetPosx = u.posx;
			foreach( UnitOne ub in this.EnumAllLiveUnit() )
			{
				if( MasterData.character[ ub.character_id ].effect_name == "Babousaku" )
				{
					float effX = ub.posx;
					float rangeMin = effX - range_1;
					float rangeMax = effX + range_3;
					if( targetPosx >= rangeMin && targetPosx <= rangeMax )
					{
						float distMin = targetPosx - rangeMin;
						float distMax = rangeMax - targetPosx;
						return distMin < distMax ? rangeMin : rangeMax;
					}
				}
			}
			return 0.0f;
		}

		// iterator
		// 自分以外のﾕﾆｯﾄをﾗﾝﾀﾞﾑに並び替える
		public IEnumerable EnumEnemyRandom( UnitOne own = null )
		{
			List<UnitOne> tbl = new List<UnitOne>();
			foreach( UnitOne u in this.unitOne )
			{
				// Collects living targetable units of the side opposite own; with own null nothing
				// is collected.
				if( u != null && u.isInit && ! u.isDead && ! u.isNoTgt && u != own && own != null && u.isOwn != own.isOwn )
				{
					tbl.Add( u );
				}
			}
			int isChecked = 0;
			int len = tbl.Count;
			// Each round draws a random start index and walks forward, wrapping at len, to the
			// first index whose bit in isChecked is clear, then yields that unit. Example: len 3,
			// draws 1 then 1 again yield index 1, then index 2.
			for( int n = 0; n < len; n++ )
			{
				int i = UnityEngine.Random.Range( 0, len );
				for( int j = 0; j < len; j++ )
				{
					if( i == len )
					{
						i = 0;
					}
					if( ( isChecked & ( 1 << i ) ) == 0 )
					{
						isChecked |= 1 << ( i & 0x1f );
						yield return tbl[ i ];
						break;
					}
					i++;
				}
			}
		}

		// 敵がいるかどうかの判定
		public bool isExistEnemy( UnitOne own )
		{
			// True as soon as the random walk yields any opponent.
			foreach( UnitOne u in this.EnumEnemyRandom( own ) )
			{
				return true;
			}
			return false;
		}
		
		// 見方の存命ﾕﾆｯﾄ数
		public int countOwnLiveUnit()
		{
			int count = 0;
			foreach( UnitOne u in this.unitOne )
			{
				if( u != null && u.isInit && ! u.isDead && ! u.isNoTgt )
				{
					if( u.isOwn )
					{
						count++;
					}
				}
			}
			return count;
		}

		// スキル効果範囲をﾘｽﾄで返す
		public IEnumerable EnumSkillTgt( int tgt, UnitOne own, List<UnitOne> hitUnit, int hanniMax = 999999 )
		{
			// tgt codes: 0 yields nothing, 1 yields own, 4 yields the first hit unit, 6 the
			// opposite side, 7 own side with the same range (own included), 8 own side without own
			// whose sotai_name is "012" or "008". Any other code sorts units by distance from own,
			// nearest first.
			int cou = 0;
			if( tgt == 0 )
			{
				// 自分　以外
			}
			else
			if( tgt == 1 )
			{
				// 自分
				yield return own;
			}
			else
			if( tgt == 4 )
			{
				// 単体
				if( hitUnit.Count >= 1 )
				{
					yield return hitUnit[ 0 ];
				}
			}
			else
			if( tgt == 6 )
			{
				// 敵全体
				foreach( UnitOne u in this.EnumBySide( ! own.isOwn ) )
				{
					yield return u;
				}
			}
			else
			if( tgt == 7 )
			{
				// 味方全体（同射程）
				foreach( UnitOne u in this.EnumBySide( own.isOwn ) )
				{
					if( u.character.range == own.character.range )
					{
						yield return u;
					}
				}
			}
			else
			if( tgt == 8 )
			{
				// 味方　見方（織田・長槍・馬場・前田）
				foreach( UnitOne u in this.EnumBySide( own.isOwn, own ) )
				{
					if( u.character.sotai_name == "012"
					    || u.character.sotai_name == "008"
					)
					{
						yield return u;
					}
				}
			}

			// 範囲攻撃
			else
			{
				SortedList<float,UnitOne> unitList = new SortedList<float, UnitOne>();
				// Code 5 sorts the given hitUnit list. Every other unlisted code sorts the
				// attacker's own side, which includes own itself at distance 0.
				if( tgt == 5 )
				{
					// 敵（対象対象）前方“2”マス内
					foreach( UnitOne u in hitUnit )
					{
						float dist = own.transform.localPosition.x - u.transform.localPosition.x;	// nearestと同じ、自分の最短から近い
						if( dist < 0 )
						{
							dist = -dist;
						}
						int cou3 = 0;
						// Equal distances are pushed apart by 0.001 steps, at most 100 times, so
						// that each SortedList key is unique.
						while( cou3 < 100 && unitList.ContainsKey( dist ) )
						{							
							dist += 0.001f;
							cou3++;
						}
						unitList.Add( dist, u );
					}
				}
				else
				{
					foreach( UnitOne u in this.EnumBySide( own.isOwn ) )
					{
						// 自分から前方“ｎ”マス内
						float dist = own.transform.localPosition.x - u.transform.localPosition.x;	// nearestと同じ、自分の最短から近い
						if( dist < 0 )
						{
							dist = -dist;
						}
						int cou3 = 0;
						while( cou3 < 100 && unitList.ContainsKey( dist ) )
						{							
							dist += 0.001f;
							cou3++;
						}
						unitList.Add( dist, u );
					}
				}
				// 見つけた順が攻撃者に近い順に並び替えられてenumeraterされる
				foreach( KeyValuePair<float,UnitOne> pair in unitList )
				{
					UnitOne u = pair.Value;
					if( cou < hanniMax )
					{
						yield return u;
						cou++;
					}
				}
			}
		}
		
		
		

		public void setEffecPos( string posData )
		{
			NotEditor.Debug.Log( "setEffectPos(). posData = " + posData );
			if( this.effectInfo == null )
			{
				this.effectInfo = new Dictionary<string, EffectInfo>();
			}

			// Converting '\r' to '|' lets records be separated either by line breaks or by '|';
			// the leftover '\n' and spaces are stripped from each record below.
			posData = posData.Replace( "\r", "|" );
			string[] tbl = posData.Split( new char[]{ '|' } );
			foreach( string s1 in tbl )
			{
				string[] token = s1.Replace( "\r", string.Empty ).Replace( "\n", string.Empty ).Replace( " ", string.Empty ).Split( new char[]{ ',' } );
				// A record needs at least five comma fields: name, x, y, z and a key field.
				// Example: "efs_A_Control,1,2,3,[X],isAtk" stores key "efs_A:[X]" with pos (1, 2,
				// 3) and otherInfo "[X],isAtk". A later record with the same key replaces the
				// earlier one.
				if( token.Length >= 5 )
				{
					EffectInfo e;
					e.pos = new Vector3( float.Parse( token[ 1 ] ), float.Parse( token[ 2 ] ), float.Parse( token[ 3 ] ) );
					e.otherInfo = string.Empty;
					string comma = string.Empty;
					for( int i = 4; i < token.Length; i++ )
					{
						e.otherInfo += comma + token[ i ];
						comma = ",";
					}
					this.effectInfo[ ( token[ 0 ] + ":" + token[ 4 ] ).Replace( "_Control", string.Empty ) ] = e;
				}
			}
		}

		// s5ﾌｧｲﾙ名から "コントロール"を削ったやつ と [キャラのエフェクト名] をキーにして　エフェクトの座標を取得する
		public Vector3 getEffectPos( string effectName, int character_id )
		{
			// This one name returns the fixed effectPos_ef_Yuusai_a vector and never consults the
			// table.
			if( effectName == "ef_Yuusai_a" )
			{
				return this.effectPos_ef_Yuusai_a;
			}
			// The key matches the format setEffecPos stores, with "_Control" dropped and the
			// character's effect name in brackets.
			string key = effectName.Replace( "_Control", string.Empty ) + ":[" + MasterData.character[ character_id ].effect_name + "]";
			if( this.effectInfo != null && this.effectInfo.ContainsKey( key ) )
			{
				EffectInfo info = this.effectInfo[ key ];
				Vector3 pos = info.pos;
				float offsetX = -2.5f;
				float offsetY = -0.5f;
				float scaleX = 5.0f;
				float scaleY = 3.0f;

				if( effectName.IndexOf( "efs_" ) != -1 )
				{
					scaleX = 6.025f;
					offsetX = -0.20f;
					offsetY = -0.14f;
				}

				float mul = 1.0f;
				if( MasterData.character[ character_id ].chara_type == 86 )
				{
					mul = 0.6f;
				}
				// Result: x = (px + offsetX) * scaleX * 2 * mul, y = (py + offsetY) * scaleX *
				// mul, z = pz * scaleY. Note that y also uses scaleX. Example with defaults: pos
				// (3, 1, 0.5) gives (5, 2.5, 1.5). An "efs_" name switches to scaleX 6.025 and
				// offsets -0.2 and -0.14.
				return new Vector3( ( pos.x + offsetX ) * scaleX * 2 * mul, ( pos.y + offsetY ) * scaleX * 1 * mul, pos.z * scaleY );
			}
			// A missing entry, or a table not loaded yet, places the effect at the origin.
			return new Vector3( 0.0f, 0.0f );
		}
		
		// 武将の専用ｴﾌｪｸﾄに攻撃耐久区分
		public bool isBushouSpecialEffect_isAtk( int character_id )
		{
			string effectName = MasterData.character[ character_id ].effect_name;
			// For effect name E the key is "efs_E_s:[E]"; the unit counts as an attacking special
			// when that entry's extra fields contain "isAtk".
			string key = "efs_" + effectName + "_s:[" + effectName + "]";
			if( this.effectInfo != null && this.effectInfo.ContainsKey( key ) )
			{
				EffectInfo info = this.effectInfo[ key ];
				return info.otherInfo.IndexOf( "isAtk" ) == -1 ? false : true;
			}
			return false;
		}



		// 攻撃ｴﾌｪｸﾄ名をﾀｲﾌﾟに変換
		public int effectNameToType( string effectName )
		{
			// Returns the first index whose name matches exactly, or -1 when none does.
			int type = 0;
			foreach( string i in this.effectNameToAttackType )
			{
				if( effectName == i )
				{
					return type;
				}
				type++;
			}
			return -1;
		}
		// 攻撃ﾀｲﾌﾟから攻撃ｴﾌｪｸﾄ名をを取得する
		public string getAttackEffectNameFromAttackType( int type )
		{
			// Reverse lookup: indexes outside the array return null.
			if( type >= 0 && type < this.effectNameToAttackType.Length )
			{
				return this.effectNameToAttackType[ type ];
			}
			return null;
		}



		// 全ｯﾕﾆｯﾄにﾎﾟｰｽﾞ命令,ﾎﾟｰｽﾞ解除命令
		public void pauseOrResumeAll( bool _isPause, UnitOne withoutUnit = null )
		{
			NotEditor.Debug.LogFormat( "■■■ ポーズ{0} : spcAtkCou = {1}", _isPause ? "開始" : "終了", this.specialAttackList.Count );

			this.isPause = _isPause;
			// Each unit except withoutUnit should be stopped while any pause is active or while it
			// holds kStatus_Ashidome; pauseOrResume is called only when the unit's state differs
			// from that.
			foreach( UnitOne u in this.EnumAllUnitWithTrap() )
			{
				if( u != withoutUnit )
				{
					bool stop = this.IsPause() || u.statusList.ContainsKey( kStatus_Ashidome );
					if( u.isPause != stop )
					{
						u.pauseOrResume( stop );
					}
				}
			}
		}

		// 全ｯﾕﾆｯﾄにﾎﾟｰｽﾞ命令,ﾎﾟｰｽﾞ解除命令
		public void pauseOrResumeAl2( bool _isPaus2 )
		{
			// Time.timeScale is saved only when the hard pause turns on and restored only when it
			// turns off, so repeated calls with the same value keep the saved scale.
			if( _isPaus2 && ! this.isPaus2 )
			{
				this.timeScaleBak = Time.timeScale;
				Time.timeScale = 0.0f;
			}
			else
			if( ! _isPaus2 && this.isPaus2 )
			{
				Time.timeScale = this.timeScaleBak;
			}
			this.isPaus2 = _isPaus2;
			foreach( UnitOne u in this.EnumAllUnitWithTrap() )
			{
				if( u.isPaus2 != this.isPaus2 )
				{
					u.pauseOrResum2( this.isPaus2 );
				}
			}
			// Animations under these three objects also pause, because they are not units and are
			// not reached by the loop above.
			string[] ListAll2 = new string[]{ "View_Cutin", "ScreenEffect", "Ryuusei" };
			foreach( string n in ListAll2 )
			{
				GameObject obj = GameObject.Find( n );
				if( obj )
				{
					Script_SpriteStudio_PartsRoot[] root = obj.GetComponentsInChildren<Script_SpriteStudio_PartsRoot>();
					foreach( Script_SpriteStudio_PartsRoot r in root )
					{
						r.AnimationPause( this.isPaus2 );
					}
				}
			}
		}
		
		public void delEffect()
		{
			// Destroys every attack or hit effect under View_SS5 at once. nowObjId then advances
			// by 100 and delObjId takes the new value, and delEffectId catches up with effectId.
			ThisIsAttackOrHitEffect[] effectRootObj = GameObject.Find( "View_SS5" ).GetComponentsInChildren<ThisIsAttackOrHitEffect>();
			foreach( ThisIsAttackOrHitEffect e in effectRootObj )
			{
				NotEditor.Debug.Log( "delEffect. objName = " + e.gameObject.name );
				GameObject.DestroyImmediate( e.gameObject );
			}
			ThisIsAttackOrHitEffect.nowObjId += 100;
			ThisIsAttackOrHitEffect.delObjId = ThisIsAttackOrHitEffect.nowObjId;
			this.delEffectId = this.effectId;
		}

		public void dispEffectWheather( string effectName )
		{
			effectName = effectName.Replace( "\r", string.Empty ).Replace( "\n", string.Empty );
			NotEditor.Debug.Log( "dispEffectTelop(). effectName = " + effectName );
			this.StartCoroutine (this._dispEffectWheather( effectName ) );
		}

		IEnumerator _dispEffectWheather( string effectName )
		{
			GameObject root = GameObject.Find( "WhetherRoot" );
			if( !root )
			{
				yield break;
			}
			IngameUtil.deleteAllChildren( root );
			if( effectName == "<none>" )
			{
				yield break;
			}
			IEnumerator coroutine = SingletonMonoBehaviour_OneScene<PrefabManager>.Instance.searchByName( effectName, false );
			yield return this.StartCoroutine( coroutine );
			GameObject prefab = (GameObject)coroutine.Current;
			if( ! prefab )
			{
				NotEditor.Debug.LogWarning( "_dispEffectWheather(). no prefab = " + effectName );
				yield break;
			}
			GameObject effect = GameObject.Instantiate( prefab ) as GameObject;
			if( ! effect )
			{
				NotEditor.Debug.LogWarning( "_dispEffectWheather(). no prefab = " + effectName );
				yield break;
			}
			effect.transform.parent = root.transform;
			IngameUtil.setSortingLayer( root, "IngameScreenEffect" );
		}

		public void dispEffectTelop( string effectName, string bgmName = "" )
		{
			// Once the scene is ending, the request counts as finished without showing anything.
			if( this.isSceneEnd )
			{
				this.effectTelopEndCou++;
				return;
			}
			this.isEnableCutinQuit = false;
			if( IngameScene.Instance )
			{
				IngameScene.Instance.isBossTelopQuit = false;
			}
			effectName = effectName.Replace( "\r", string.Empty ).Replace( "\n", string.Empty );
			this.StartCoroutine (this._dispEffectTelop( effectName, bgmName ) );
		}

		IEnumerator _dispEffectTelopLoadPrefab( IEnumerator coroutine )
		{
			yield return this.StartCoroutine( coroutine );
			this.dispEffectTelopPrefab = (GameObject) coroutine.Current;
		}

		IEnumerator _dispEffectTelop( string effectName, string bgmName )
		{
			// The request must be "prefab|label": token[1] is read without a length check, and
			// "_Control" is appended to the prefab part.
			string[] token = effectName.Split( new char[]{ '|' } );
			effectName = token[ 0 ] + "_Control";
			string effectLabel = token[ 1 ];
			IEnumerator coroutine = SingletonMonoBehaviour_OneScene<PrefabManager>.Instance.searchByName( effectName, false );
			if( coroutine == null )
			{
				NotEditor.Debug.LogWarning( "_dispScreenEffect(). no coroutine = " + effectName );
				this.effectTelopEndCou++;
				yield break;
			}
			// Waits for the prefab in real time, so the wait works even at timeScale 0. After five
			// seconds without a prefab the telop is dropped while the loader coroutine keeps
			// running.
			float _loadPrefabTime = Time.realtimeSinceStartup;
			this.dispEffectTelopPrefab = null;
			this.StartCoroutine( this._dispEffectTelopLoadPrefab( coroutine ) );
			while( ! this.dispEffectTelopPrefab && Time.realtimeSinceStartup < _loadPrefabTime + 5.0f )
			{
				yield return null;
			}
			if( ! this.dispEffectTelopPrefab )
			{
				NotEditor.Debug.LogWarning( "_dispScreenEffect(). no prefab = " + effectName );
				this.effectTelopEndCou++;
				yield break;
			}
			GameObject effect = GameObject.Instantiate( this.dispEffectTelopPrefab ) as GameObject;
			this.dispEffectTelopPrefab = null;
			if( ! effect )
			{
				NotEditor.Debug.LogWarning( "_dispScreenEffect(). no prefab(2) = " + effectName );
				this.effectTelopEndCou++;
				yield break;
			}

			// The telop gets its end check, the play label and a Cutin carrying the BGM name;
			// isEnableCutinQuit becomes true only after all of this is set up.
			effect.AddComponent<Pritevo.Ingame.BossTelopEndCheck>();

			setSS5PlayTime ss5pa = effect.AddComponent<setSS5PlayTime>();
			if( ! ss5pa )
			{
				NotEditor.Debug.LogWarning( "AddComponent<setSS5PlayTime>() 失敗" );
				this.effectTelopEndCou++;
				yield break;
			}
			ss5pa.animeLabel = effectLabel;

			GameObject viewCutin = GameObject.Find( "View_Cutin" );
			effect.transform.parent = viewCutin.transform;
			effect.transform.localPosition = new Vector3( 0.0f, 0.0f, 0.0f );
			float scale = 0.0176f;
			effect.transform.localScale = new Vector3( scale, scale, scale );
			IngameUtil.setSortingLayer( viewCutin, "IngameScreenEffect" );
			
			Cutin cutin = effect.AddComponent< Cutin >();
			cutin.bgmName = bgmName;

			this.isEnableCutinQuit = true;
		}





		public void dispScreenEffect( string effectName, Transform parent = null, float ofsY = 0.0f )
		{
			// ef_Yuusai_a is never instantiated here; getEffectPos returns a fixed position for
			// that name instead.
			if( effectName == "ef_Yuusai_a" )
			{
				// ef_Yuusai_a アンド efs_... 勇斎の口上
				return;
			}
			effectName = effectName.Replace( "\r", string.Empty ).Replace( "\n", string.Empty );
			this.StartCoroutine (this._dispScreenEffect( effectName, parent, ofsY ) );
		}

		IEnumerator _dispScreenEffect( string effectName, Transform parent, float ofsY )
		{
			IEnumerator coroutine = SingletonMonoBehaviour_OneScene<PrefabManager>.Instance.searchByName( effectName, false );
			yield return this.StartCoroutine( coroutine );
			GameObject prefab = (GameObject)coroutine.Current;
			if( ! prefab )
			{
				NotEditor.Debug.LogWarning( "_dispScreenEffect(). no prefab = " + effectName );
				yield break;
			}
			GameObject effect = GameObject.Instantiate( prefab ) as GameObject;
			if( ! effect )
			{
				NotEditor.Debug.LogWarning( "_dispScreenEffect(). no prefab = " + effectName );
				yield break;
			}
			GameObject screenEffectRoot = GameObject.Find( "ScreenEffect" );
			// Without a parent the effect goes under the object named "ScreenEffect"; ofsY is its
			// local vertical offset.
			effect.transform.parent = parent != null ? parent : screenEffectRoot.transform;
			effect.transform.localPosition = new Vector3( 0.0f, ofsY, 0.0f );
		}
		
		
		public RalmerexOne ralmerexShift( int button_character_id )
		{
			// Viewer mode always returns null; otherwise the call is handed to the RalmerexMove on
			// the IngameScene.
			if( this.isViewerMode )
			{
				return null;
			}
			RalmerexMove ralmerexMove = IngameScene.Instance.GetComponent<RalmerexMove>();
			RalmerexOne ralmerexData = ralmerexMove.ralmerexShift( button_character_id );
			return ralmerexData;
		}




		public void bgFadeToBlack()
		{
			this._fade( 1.0f, 0.2f );
		}
		
		public void bgFadeToNormal()
		{
			this._fade( 1.0f, 1.0f );
		}
		
		/// <summary>
		/// Tweens at most the first five bgColorSprite entries, in parallel over tim2 seconds, to
		/// the grey level bright. SetUpdate(true) makes the tween ignore Time.timeScale, so dimming
		/// still runs during the hard pause.
		/// </summary>
		private void _fade( float tim2, float bright )
		{
			Sequence seq = DOTween.Sequence();
			if( this.bgColorSprite.Count > 0 )
			{
				seq.Append( DOTween.To( () => this.bgColorSprite[ 0 ].color, x => this.bgColorSprite[ 0 ].color = x, new Color( bright, bright, bright ), tim2 ) );
			}
			if( this.bgColorSprite.Count > 1 )
			{
				seq.Join( DOTween.To( () => this.bgColorSprite[ 1 ].color, x => this.bgColorSprite[ 1 ].color = x, new Color( bright, bright, bright), tim2 ) );
			}
			if( this.bgColorSprite.Count > 2 )
			{
				seq.Join( DOTween.To( () => this.bgColorSprite[ 2 ].color, x => this.bgColorSprite[ 2 ].color = x, new Color( bright, bright, bright), tim2 ) );
			}
			if( this.bgColorSprite.Count > 3 )
			{
				seq.Join( DOTween.To( () => this.bgColorSprite[ 3 ].color, x => this.bgColorSprite[ 3 ].color = x, new Color( bright, bright, bright), tim2 ) );
			}
			if( this.bgColorSprite.Count > 4 )
			{
				seq.Join( DOTween.To( () => this.bgColorSprite[ 4 ].color, x => this.bgColorSprite[ 4 ].color = x, new Color( bright, bright, bright), tim2 ) );
			}
			seq.SetUpdate( true );
			seq.Play();
		}


		public string getBushoCardFileName( int character_id, int bougu_id )
		{
			// A kigae entry with the armour id supplies its own card name; otherwise the name is
			// built from the character id, 7 giving "busho_007".
			Pritevo.MasterDataManager.MdKigae f = Pritevo.MasterDataManager.MasterData.kigae.data.Find( x => x.id == bougu_id );
			if( f != null )
			{
				return f.card_name;
			}
			return "busho_" + character_id.ToString("000");
		}

		public void shakeCamera( int type )
		{
			// Rows of three values: x strength, y strength, duration. Type 0 has zero strength and
			// only resets the position; type 1 shakes by (0.3, 0.75) for 0.6 seconds. Types above
			// 2 read past the table.
			float[] tbl = IngameUtil.getFloatArrayFromString( "0.0,0.0,0.0, 0.3,0.75,0.6, 0.8,1.3,1.2" );
			int pos = type * 3;
			GameObject shakeControl = GameObject.Find( "ShakeControl" );
			
			// Stops any running shake and recentres first, so a new shake never adds on top of an
			// old one.
			shakeControl.transform.DOKill();
			shakeControl.transform.localPosition = new Vector3( 0.0f, 0.0f, 0.0f );
			if( tbl[ pos + 0 ] != 0 || tbl[ pos + 1 ] != 0 )
			{
				shakeControl.transform.DOShakePosition( tbl[ pos + 2 ], new Vector3( tbl[ pos + 0 ], tbl[ pos + 1 ], 0 ), 0x0a, 90 );
			}
		}

		public void dispChain( int num )
		{
			if( this.chainNum != null )
			{
				this.chainNum.dispChainNum( num );
			}
		}


		# region コンボ取得
		public void reqChain( int chain_bonus = 0 )
		{
			int chainCountMax = MasterData.chain.data.Count;
			// A configured multiplier of 0 is treated as 1.
			int mul = Pritevo.Configurate.Config.Instance.configObject.chain_time_mul;
			if( mul == 0 )
			{
				mul = 1;
			}
			// The first hit only opens the acceptance window with row 0's time. Later hits while
			// the window is open advance chainCou; a count that was 0 starts from chain_bonus, so
			// a bonus of 2 gives chainCou 3 and dispChain(4). At chainCountMax - 1 hits neither
			// the count nor the window changes.
			if( this.chainEnableTime > 0.0f )
			{
				// ｺﾝﾎﾞ継続
				if( this.chainCou < chainCountMax - 1 )
				{
					if( this.chainCou == 0 )
					{
						this.chainCou = chain_bonus;
					}
					this.chainCou++;
					if( this.chainCou > this.chainMax )
					{
						this.chainMax = this.chainCou;
					}
					this.chainEnableTime = MasterData.chain[this.chainCou].accept_second * mul;
					this.dispChain( this.chainCou + 1 );
				}
			}
			else
			{
				// ｺﾝﾎﾞが初めて始まった
				this.chainEnableTime = MasterData.chain[0].accept_second * mul;
			}
		}
		# endregion

		public bool isClear()
		{
			if( this.isViewerMode )
			{
				return false;
			}
			return IngameScene.Instance.isClear;
		}
		
		#region 必殺技
		/// <summary>
		/// Runs for the manager's whole lifetime and checks once per frame. The pause set by
		/// _specialAttack is kept across consecutive queued specials and lifted 0.5 seconds after
		/// the queue runs empty. WaitForSeconds uses scaled time, so this delay stops while
		/// timeScale is 0.
		/// </summary>
		IEnumerator specialAttack()
		{
			RalmerexMove ralmerexMove = null;
			while( true )
			{
				yield return null;
				
				if( ralmerexMove == null && IngameScene.Instance != null )
				{
					ralmerexMove = IngameScene.Instance.GetComponent<RalmerexMove>();
				}

				// While isBossSerifu is set, queued ids stay waiting.
				if( this.isBossSerifu )
				{
					// ﾎﾞｽｾﾘﾌ中は待機
				}
				else
				if( this.specialAttackList.Count == 0 )
				{
					// 登録された通常必殺技が無い場合は、
					if( this.isPause )
					{
						yield return new WaitForSeconds( 0.5f );
						this.pauseOrResumeAll( false );
					}
					this.isSpecialNow = false;
				}
				else
				{
					// Ids whose unit is gone or dying are dropped. Own units also wait while
					// RalmerexMove reports isReload, and the check is repeated afterwards because
					// the unit can die during that wait.
					UnitOne u = this.searchByUnitID( this.specialAttackList.Dequeue() );
					if( u != null && ! u.isDead && ! u.isDeadMove )
					{
						while( ! u.isDeadMove && ! u.isDead && u.isOwn && ralmerexMove != null && ralmerexMove.isReload )
						{
							yield return null;
						}
						if( ! u.isDeadMove && ! u.isDead )
						{
							this.isSpecialNow = true;
							// Waits for the whole special, so only one special runs at a time.
							yield return this.specialAttackOne( u );
						}
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// Resets the per-special flags before and after the attack. Own units decide their
		/// isSpecial through ralmerexCheck; enemies copy _isSpecial. A cut-in is used only when
		/// isSpecial is 2 and the character's is_cutin is nonzero.
		/// </summary>
		private IEnumerator specialAttackOne( UnitOne u )
		{
			u.isSpecial = 1;
			u.ralmerexKoukaID = 0;
			u.ralmerexCharacterID = 0;
			u.isCutin = false;
			u.isGacchiRalmerex = false;
			u.isFirstHitOfAttack = true;
			u.isHitSpecial = false;
			u.isIryokuUp = false;
			u.hitEneBuffedList = new List<KeyValuePair<int, UnitOne>>();
			if( u.isOwn )
			{
				u.ralmerexCheck();
			}
			else
			{
				u.isSpecial = u._isSpecial;
			}
			if( u.isSpecial == 2 && u.character.is_cutin != 0 )
			{
				u.isCutin = true;
			}
			yield return this.StartCoroutine( this._specialAttack( u ) );
			// Cleanup runs even when _specialAttack ended early because the unit died.
			u.playAnime( "Idle", false );
			if( u.isOwn )
			{
				u.isWalkSlow = true;
			}
			if( u.isOwn )
			{
				u.ralmerexEffect();
			}
			u.isSpecial = 0;
			u.ralmerexKoukaID = 0;
			u.ralmerexCharacterID = 0;
			u.isCutin = false;
			u.isGacchiRalmerex = false;
			u.isFirstHitOfAttack = true;
			u.isHitSpecial = false;
			u.isIryokuUp = false;
			u.hitEneBuffedList = null;
			this.isDisableAnimeEvent = false;
		}

		/// <summary>
		/// Sequence: pause every unit with anime events disabled, wait one frame, clear old
		/// effects, show the start effect, wait 0.468 s, then stop if the caster died. Otherwise an
		/// optional cut-in with background dimming follows, the caster alone is resumed and its
		/// special is played, and finally the dimming is undone.
		/// </summary>
		private IEnumerator _specialAttack( UnitOne u, bool _isPause = true )
		{
			if( _isPause )
			{
				if( ! this.isPause )
				{
					this.isDisableAnimeEvent = true;		// ﾎﾟｰｽﾞ時に反応しないように
					this.pauseOrResumeAll( true );
				}
				yield return null;
				
				// 全必殺技ID消す
				this.delEffect();
				u.dispEffect( "efs_Skillstart_Control" );
				yield return new WaitForSeconds( 0.468f );
				isDisableAnimeEvent = false;
				
				// ﾎﾟｰｽﾞ開始からｴﾌｪｸﾄ終了までにヤラレた状態になっていたら　終了
				if( u.isDead )
				{
					yield break;
				}

				bool _isCutin = u.isCutin;
				if( IngameScene.Instance )
				{
					IngameScene.Instance.isBossTelopQuit = false;
				}
				// Once the scene is ending, the cut-in is skipped and the special plays without
				// it.
				if( this.isSceneEnd )
				{
					_isCutin = false;
				}
				if( _isCutin )
				{
					// 画面の減光
					this.isCutinNow = true;
					this.bgFadeToBlack();

					// 先にｶｯﾄｲﾝをﾛｰﾄﾞしておく
					yield return this.StartCoroutine( this.dispCutin2( u ) );

					this.loadPrefabObj = null;	// 上記で利用しているので、nullしておく
					NotEditor.Debug.Log( "chk:702" );
					// Called by name through Invoke, so renaming isCutNow_clear would silently
					// stop this delayed clear.
					this.Invoke( "isCutNow_clear", 1.0f );	// カットインが終わってからも必殺が終わる感じを演出するため　1.0f秒後に処理を流す
				}

				NotEditor.Debug.Log( "chk:801" );
				if( ! u.isDead )
				{
					NotEditor.Debug.Log( "chk:802" );
					// Only the caster is resumed; all other units stay paused while it plays the
					// special animation.
					u.pauseOrResume( false );
					NotEditor.Debug.Log( "chk:803" );
					yield return this._dispSpecialAnimeAndWait( u );
					NotEditor.Debug.Log( "chk:804" );
				}
				NotEditor.Debug.Log( "chk:901" );
				if( _isCutin )
				{
					NotEditor.Debug.Log( "chk:902" );
					
					// 画面の減光を戻す
					SS5ColorSet[] cs = GameObject.Find( "Ryuusei" ).GetComponentsInChildren<SS5ColorSet>();
					foreach( SS5ColorSet s in cs )
					{
						NotEditor.Debug.Log( "chk:903" );
						// If the boss telop was quit, the dimming fades back in 0.5 s without the
						// extra 0.7 s wait; otherwise it takes 1.5 s after that wait.
						s.opacityFadeTime =  IngameScene.Instance != null && IngameScene.Instance.isBossTelopQuit ? 0.5f : 1.5f;
					}
					NotEditor.Debug.Log( "chk:904" );
					if( IngameScene.Instance != null && IngameScene.Instance.isBossTelopQuit )
					{
						NotEditor.Debug.Log( "chk:905" );
					}
					else
					{
						NotEditor.Debug.Log( "chk:906" );
						yield return new WaitForSeconds( 0.7f );
					}
					NotEditor.Debug.Log( "chk:907" );
					this.bgFadeToNormal();
					NotEditor.Debug.Log( "chk:908" );
				}
				NotEditor.Debug.Log( "chk:909" );
				this.isCutinNow = false;
			}
			else
			{
				// 全必殺技ID消す
				NotEditor.Debug.Log( "chk:990" );
				u.dispEffect( "efs_Skillstart_Control" );
				NotEditor.Debug.Log( "chk:991" );
				yield return this._dispSpecialAnimeAndWait( u );
			}
			NotEditor.Debug.Log( "chk:999" );
		}

		/// <summary>
		/// After a 0.7 s delay (none in viewer mode) two cut-ins are loaded in turn: the background
		/// effect under "Ryuusei", then the unit's own cut-in under "View_Cutin". Any missing
		/// object or failed load ends the coroutine at once, so neither the voice nor the skip
		/// button happens.
		/// </summary>
		IEnumerator dispCutin2( UnitOne u )
		{
			NotEditor.Debug.Log( "chk:001. u = " + u.character.name );
			this.isEnableCutinQuit = false;

			// ウェイト。攻撃を行った直後のカットイン開始
			yield return new WaitForSeconds( this.isViewerMode ? 0.0f : 0.7f );
			int _cutinAnimeCou = this.cutinAnimeCou;
			
			for( int i = 0; i < 2; i++ )
			{
				NotEditor.Debug.Log( "chk:002" );
				GameObject parent = GameObject.Find( i == 0 ? "Ryuusei" : "View_Cutin" );
				if( parent == null )
				{
					yield break;
				}
				NotEditor.Debug.Log( "chk:003" );
				IEnumerator coroutine = SingletonMonoBehaviour_OneScene<PrefabManager>.Instance.searchByName( i == 0 ? "efs_ryuuhai_Control" : u.cutinName(), false  );
				NotEditor.Debug.Log( "chk:004" );
				if( coroutine == null )
				{
					yield break;
				}
				NotEditor.Debug.Log( "chk:005" );
				int _loadPrefabCou = this.loadPrefabCou;
				float _loadPrefabTime = Time.realtimeSinceStartup;
				
				this.StartCoroutine( this.loadPrefab( coroutine, i != 0 ) );
				
				NotEditor.Debug.Log( "chk:006" );
				// Waits until loadPrefab raises loadPrefabCou, or five real seconds pass; after a
				// timeout loadPrefabObj is normally still null and the coroutine exits.
				while( _loadPrefabCou == this.loadPrefabCou && Time.realtimeSinceStartup < _loadPrefabTime + 5.0f )
				{
					yield return null;
				}
				NotEditor.Debug.Log( "chk:007" );
				if( ! this.loadPrefabObj )
				{
					yield break;
				}
				NotEditor.Debug.Log( "chk:008" );
				
				GameObject cutin = GameObject.Instantiate( this.loadPrefabObj ) as GameObject;
				this.loadPrefabObj = null;
				if( cutin == null )
				{
					yield break;
				}
				NotEditor.Debug.Log( "chk:009" );

				cutin.transform.parent = parent.transform;
				cutin.transform.localPosition = new Vector3( 0.0f, 0.0f, 0.0f );
				float scale = 0.0195f;
				cutin.transform.localScale = new Vector3( scale, scale, scale );
				NotEditor.Debug.Log( "chk:010" );
				
				Cutin c = cutin.AddComponent<Cutin>();
				NotEditor.Debug.Log( "chk:011" );
				
				if( c == null )
				{
					yield break;
				}
				NotEditor.Debug.Log( "chk:012" );

				#region ボタンは武将のカットインにだけつける
				// Only the unit's cut-in pauses and can be skipped by button; the background one
				// cannot.
				c.isPause = i == 1;
				c.isButtonSkipEnabled = i == 1;
				NotEditor.Debug.Log( "chk:013" );
				#endregion

				cutin.AddComponent<SS5ColorSet>();

				NotEditor.Debug.Log( "chk:014" );
			}

			NotEditor.Debug.Log( "chk:101" );

			//==================================================
			// ﾎﾞｲｽ
			//==================================================
			this.StartCoroutine( this.playVoiceCoroutine( u.character_id, 6 ) );
			
			NotEditor.Debug.Log( "chk:102" );
			
			// ﾎﾞﾀﾝ活性
			if( IngameScene.Instance != null )
			{
				this.isEnableCutinQuit = true;
				NotEditor.Debug.Log( "chk:103" );
				IngameScene.Instance.dispSkipButton( true );
				NotEditor.Debug.Log( "chk:104" );
			}

			NotEditor.Debug.Log( "chk:カットイン待ち開始" );
			float time = Time.realtimeSinceStartup;
			// Waits in real time until something raises cutinAnimeCou, or at most 4 seconds, and
			// only then hides the skip button.
			while( _cutinAnimeCou == this.cutinAnimeCou && Time.realtimeSinceStartup < time + 4.0f )
			{
				yield return null;				// ｶｯﾄｲﾝが終わるのを1Fずつ待つ
			}
			NotEditor.Debug.Log( "chk:カットイン待ち終了" );

			// ﾎﾞﾀﾝ不活性
			if( IngameScene.Instance != null )
			{
				this.isEnableCutinQuit = false;
				NotEditor.Debug.Log( "chk:105" );
				IngameScene.Instance.dispSkipButton( false );
				NotEditor.Debug.Log( "chk:106" );
			}
			
			NotEditor.Debug.Log( "chk:107" );

			yield return null;
		}

		IEnumerator loadPrefab( IEnumerator coroutine, bool isBushouCutin )
		{
			yield return this.StartCoroutine( coroutine );
			// The result is stored before the counter is raised, so a caller that sees the counter
			// change can read loadPrefabObj.
			this.loadPrefabObj = (GameObject)coroutine.Current;
			this.loadPrefabCou++;
			yield return null;
		}


		// 必殺発動者がキャラクターが反則行為してリスポーンし、Id逆引きで失敗する
		public UnitOne searchByUnitIdAndNotDeadAndNotDeatMove( int unitId )
		{
			// Returns null both when the id is not found and when the unit is dead or in its death
			// motion.
			UnitOne u = this.searchByUnitID( unitId );
			if( u == null )
			{
				return null;
			}
			
			if( u.isDead || u.isDeadMove )
			{
				return null;
			}
			
			return u;
		}

		// 必殺待機３（カットイン終了後の後処理）
		void isCutNow_clear()
		{
			this.isCutinNow = false;
		}

		// 武将の必殺技
		IEnumerator _dispSpecialAnimeAndWait( UnitOne u )
		{
			// A unit whose effect entry is marked isAtk shows its own "efs_<effect>_s" effect.
			// Otherwise the second '|' field of the weapon's atk_effect is shown: "a|b" gives "b",
			// and a value without '|' shows nothing.
			if( this.isBushouSpecialEffect_isAtk( u.character_id ) )
			{
				u.dispEffect( "efs_" + u.character.effect_name + "_s", true );
			}
			else
			{
				string[] effectName = u.buki.atk_effect.Split( new char[]{ '|' } );
				if( effectName.Length >= 2 )
				{
					u.dispEffect( effectName[ 1 ], true );
				}
			}
			yield return u.playAnimeAndWaitEnd( "Special" );
		}

		public bool isNoStatusIcon( UnitOne u )
		{
			// Status icons are left out for the three non-target effect names, and for every unit
			// in outgame mode.
			bool ret = u.character.effect_name == "Dokunuma" || u.character.effect_name == "Honoonuma" || u.character.effect_name == "Ibara";
			ret |= this.isOutgame;
			return ret;
		}

		public void loadBg( string bgName )
		{
			this.StartCoroutine( this._loadBg( bgName ) );
		}

		/// <summary>
		/// Input is "name|key=value|...". Three names map to built-in backgrounds (for example
		/// Machi to BG_005), then per-background defaults apply and any scale3, bgScale or bgPosY
		/// token overrides them: "BG_003|scale3=10" keeps bgScale 1.2 and sets scale3 to 10.
		/// </summary>
		public IEnumerator _loadBg( string bgName, List<string> bgSetting = null )
		{
			bgName = bgName.Replace( "\r", string.Empty ).Replace( "\n", string.Empty );
			string[] token = bgName.Split( new char[]{ '|' } );
			if( token.Length >= 2 )
			{
				bgName = token[0];
			}
			bgName = bgName == "Machi" ? "BG_005" : bgName == "Doukutsu" ? "BG_001" : bgName == "Hikyou" ? "BG_002" : bgName;

			this.bgScale = 1.0f;
			float scale3 = 0.0f;
			float bgPosY = 0.0f;
			if( bgSetting != null )
			{
				foreach( string line in bgSetting )
				{
					string[] to = line.Replace( "\r", string.Empty ).Replace( "\n", string.Empty ).Split( new char[]{ '|' } );
				}
			}
			else
			{
				if( bgName == "BG_001" ) scale3 = 22.64f;
				if( bgName == "BG_002" ) scale3 = 22.64f;		
				if( bgName == "BG_003" )
				{
					this.bgScale = 1.2f;
					scale3 = 22.64f;
				}
				if( bgName == "BG_004" ) scale3 = 22.64f;
				if( bgName == "BG_005" ) { }
				if( bgName == "BG_008" )
				{
				}

				// 黒沢
				if( bgName == "BG_006" )
				{
					this.bgScale = 1.2f;
					bgPosY = 0.44f;
				}
				// 摩天閣
				if( bgName == "BG_012" )
				{
					this.bgScale = 1.2f;
					bgPosY = 0.44f;
				}
				if( bgName == "BG_011" )
				{
					this.bgScale = 1.1f;
					bgPosY = 2.24f;
				}
				if( bgName == "BG_017" )
				{
					this.bgScale = 1.1f;
					bgPosY = 2.24f;
				}
				
				for( int i = 1; i < token.Length; i++ )
				{
					if( token[ i ].StartsWith( "scale3" ) )
					{
						scale3 = float.Parse( token[ i ].Split( new char[]{ '=' } )[ 1 ] );
					}
					else
					if( token[ i ].StartsWith( "bgScale" ) )
					{
						this.bgScale = float.Parse( token[ i ].Split( new char[]{ '=' } )[ 1 ] );
					}
					else
					if( token[ i ].StartsWith( "bgPosY" ) )
					{
						bgPosY = float.Parse( token[ i ].Split( new char[]{ '=' } )[ 1 ] );
					}
				}
			}
			
			// 倍率調整
			GameObject stageBG = GameObject.Find( "StageBG" );
			if( stageBG != null )
			{
				Transform t = stageBG.transform;
				// The scale and position are written only when they differ from 1 and 0, so a
				// default background keeps the StageBG transform it already has.
				if( this.bgScale != 1.0f )
				{
					t.localScale = new Vector3( this.bgScale, this.bgScale, 1.0f );
				}

				if( bgPosY != 0.0f )
				{
					t.localPosition = new Vector3( t.localPosition.x, bgPosY, t.localPosition.z );
				}

				// setBG receives the name from before the existence check below, so the BG_005
				// fallback changes only the textures that get loaded.
				stageBG.GetComponent< StageBG >().setBG( bgName, bgPosY );
			}
			
			// ファイル存在チェック
			for ( int j = 0; j < 3; j++ )
			{
				AssetBundleLoadAssetOperation loadPrefab = AssetBundleManager.LoadAssetAsync( "ingame", bgName + "_" + j, typeof ( Texture2D ), false );
				if ( loadPrefab == null )
				{
					NotEditor.Debug.LogWarning("ＢＧ " + bgName + " がないので、BG_005 を使います。" );
					bgName = "BG_005";
					break;
				}
			}
			
			if( bgName == "BG_008" ) scale3 = 0.001f;	// 細すぎ

			// ここから先　レイヤ順に処理するため　３回ループしての処理しかできない
			for ( int j = 0; j < 3; j++ )
			{
				this.bgPos [ j ] = GameObject.Find ( "bg" + j );
				AssetBundleLoadAssetOperation loadPrefab = AssetBundleManager.LoadAssetAsync( "ingame", bgName + "_" + j, typeof ( Texture2D ), false );
				if ( loadPrefab != null )
				{
					yield return this.StartCoroutine( loadPrefab );

					Texture2D _tex = loadPrefab.GetAsset< Texture2D >();
					if( _tex != null )
					{
						for ( int k = 0; k < 2; ++k )
						{
							GameObject _bgObj = GameObject.Find ( "bg" + j + ( k == 0 ? string.Empty : "1" ) );
							if( _bgObj != null )
							{
								if ( j == 2 && k == 0 && scale3 != 0 )
								{
									_bgObj.transform.localScale = new Vector3 ( _bgObj.transform.localScale.x, scale3, _bgObj.transform.localScale.z );
								}
								SpriteRenderer sr = _bgObj.GetComponent< SpriteRenderer > ();
								if ( sr != null )
								{
									// bgColorSprite is never cleared here, so each load appends
									// more entries, while _fade tweens only the first five.
									SingletonMonoBehaviour_OneScene<UnitManager>.Instance.bgColorSprite.Add( _bgObj.GetComponentInChildren< SpriteRenderer >() );
									sr.sprite = Sprite.Create ( _tex, new Rect ( 0, 0, _tex.width, _tex.height ), new Vector2 ( 0.5f, 0.5f ) );
								}
							}
						}
					}
				}
			}

			yield return null;
		}
	}
}

/*
 * Runs one battle unit from its SpriteStudio animation and master data. Start waits a few frames
 * for the animation root, hooks its end and user-data callbacks, plays Idle and sets isInit. After
 * that, Update ticks status timers and poison, fills the special gauge, and either walks to and
 * attacks the nearest enemy or, for traps, hurts units in range. Normal attacks, specials and
 * traps all deal damage through calcDamage and damage. A unit whose hp reaches zero goes through
 * deathUnit, the deathMove coroutine and deathProc, which destroys its objects. Specials are
 * queued on UnitManager.specialAttackList and played through playAnimeAndWaitEnd, which calls
 * specialHit.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Pritevo.Ingame;
using Pritevo.MasterDataManager;
using Pritevo.Utility;

/// <summary>
/// 戦闘のユニット一体（アウトゲームのちび武将も）。UnitManager.putUnit で handleObj に付けられる。
/// ユニットの状態とＳＳ５のアニメを持ち、UnitManager の検索や効果範囲を使って歩き、攻撃し、倒れる
/// </summary>
public class UnitOne : MonoBehaviour
{
	// オブジェクト（UnitManager が設定）
	public GameObject handleObj;
	/// <summary>
	/// When it exists, parent for effects placed on the ground; otherwise those effects go under
	/// effectObj.
	/// </summary>
	public GameObject slantObj;
	public GameObject mojiObj;
	public GameObject effectObj;
	public GameObject ss5HdlObj;
	/// <summary>
	/// Searched for the Script_SpriteStudio_PartsRoot, both in Start and lazily in playAnime.
	/// </summary>
	public GameObject ss5Obj;
	public GameObject kageObj;
	/// <summary>
	/// Handed to DamageNum for the popups and destroyed in deathProc.
	/// </summary>
	public GameObject damageNumObj;
	public GameObject statusIconObj;
	public GameObject hpBarObj;

	// マスター
	public MdCharacter character;
	public MdItem buki;
	public MdItem bougu;
	public MdSkill skill_powerAttack;
	public MdSkill skill_hissatsu;
	public MdStage stage;
	public UnitManager.PutUnitArg putUnitArg;

	public int character_id;
	public int buki_id;
	public int bougu_id;
	public int buki_hosei;
	public int bougu_hosei;
	public int unitId;
	/// <summary>
	/// Enemies look this unit up with searchByUnitID and don't walk past it while it lives.
	/// </summary>
	public int waveLeaderUnitId;
	public int level;
	public int atk;
	public int def;
	/// <summary>
	/// Float, so poison can take off a fraction of a point every frame.
	/// </summary>
	public float hp;
	public float hpMax;
	/// <summary>
	/// Blends a skill's atk toward atk_max in specialHit: 0 gives atk, 1 gives atk_max.
	/// </summary>
	public float lvRatio;
	public int damageNumDepth;
	public int statusIconDepth;

	// 必殺（0:なし 1:必殺 2:カットイン必殺）。_isSpecial は敵や確認用に予約された種類
	public int isSpecial;
	/// <summary>
	/// Copied into isSpecial by ralmerexCheck only in viewer mode; enemies set it to 1 or 2 in
	/// updateGauge.
	/// </summary>
	public int _isSpecial = 1;
	public int ralmerexKoukaID;
	public int ralmerexCharacterID;

	public bool isUse;
	/// <summary>
	/// Start copies this into isOwn, which every side check uses.
	/// </summary>
	public bool isRight;
	public bool isLeader;
	/// <summary>
	/// Update runs thinkTrap instead of think for these units.
	/// </summary>
	public bool isTrap;
	public bool isNoTgt;
	public bool isNoAttack;
	public bool isHelper;
	public bool isDontThink;
	public bool isDontMove;
	/// <summary>
	/// isDeadMove is true while the death animation plays; deathProc then sets isDead and clears
	/// isDeadMove.
	/// </summary>
	public bool isDead;
	public bool isDeadMove;
	public bool isInit;
	public bool isOwn;
	/// <summary>
	/// isPause and isPaus2 are set separately; the animation is paused while either one is set.
	/// </summary>
	public bool isPause;
	public bool isPaus2;
	public bool isCutin;
	public bool isFirstHitOfAttack = true;
	public bool isGacchiRalmerex;
	public bool isHitSpecial;
	/// <summary>
	/// Set by a matching ralmerex and multiplies attack power by 1.5 in calcDamage.
	/// </summary>
	public bool isIryokuUp;
	public bool isWalkSlow;
	public bool isDispSougouryoku;

	public float powChargeLvl;		// 必殺ゲージ 0～1（味方）
	public float spcChargeLvl;		// 必殺ゲージ 0～1（敵）
	/// <summary>
	/// Updated every frame; other units read it as this unit's front line, and specialHit sorts by
	/// it.
	/// </summary>
	public float posx;
	/// <summary>
	/// Viewport coordinates from WorldToViewportPoint, so 0..1 across the screen.
	/// </summary>
	public Vector3 screenPosition;
	public string animeNow = string.Empty;

	/// <summary> 付いている状態（UnitManager.kStatus_*）と残り秒数 </summary>
	public Dictionary<int, float> statusList = new Dictionary<int, float>();
	/// <summary> 罠が当たらないユニットのID </summary>
	public List<int> noTrapTbl = new List<int>();
	/// <summary> 敵の必殺：ＨＰ％がこれ以下になったら spcAttackTimes 回撃つ </summary>
	public List<int> spcAttackHpPct;
	/// <summary>
	/// Runs parallel to spcAttackHpPct; updateGauge takes one off the matching entry per special.
	/// </summary>
	public List<int> spcAttackTimes;
	/// <summary> 今回の必殺で状態を付けた敵（状態ID、ユニット） </summary>
	public List<KeyValuePair<int, UnitOne>> hitEneBuffedList;

	public UnitPosYControl unitPosYControl;
	public UnitButton unitButton;
	public StatusIcon statusIcon;

	const float kAnimeWaitMax = 5.0f;		// アニメ終了待ちの上限（秒）
	const float kStatusTimeDefault = 5.0f;	// 時間の決まっていない状態の秒数
	const float kWalkSpeed = 1.2f;			// move_speed 1 の歩く速さ（1秒の距離）
	const float kTrapRange = 1.5f;			// 罠の当たる距離

	private Script_SpriteStudio_PartsRoot partsRoot;
	private bool isAnimeEnd;
	private bool isAttacking;
	/// <summary>
	/// Counts down every think or thinkTrap step; an attack or trap hit is allowed at zero or
	/// below.
	/// </summary>
	private float atkWait;
	/// <summary>
	/// The last status added; getStatusNow prefers it while it is still active.
	/// </summary>
	private int statusNow;
	/// <summary>
	/// While above zero, updateGauge doubles the gauge gain.
	/// </summary>
	private float gaugeKasokuTime;
	/// <summary>
	/// Cleared by each playAnime, so it only holds events of the current animation.
	/// </summary>
	private List<string> animeEvents = new List<string>();
	private List<string> deletePos = new List<string>();
	/// <summary>
	/// Maps a texture-name prefix to the texture number that texturePart gives it.
	/// </summary>
	private Dictionary<string, int> textureIndex = new Dictionary<string, int>();

	/// <summary>
	/// Reads the shared UnitManager on each use rather than keeping it in a field.
	/// </summary>
	private UnitManager um { get { return UnitManager.Instance; } }

	#region 初期化
	IEnumerator Start()
	{
		this.isOwn = this.isRight;
		this.unitPosYControl = this.GetComponent<UnitPosYControl>();
		// Each row lists a unit id first and then ids; for this unit's row, say {5, 8, 9} when
		// unitId is 5, ids 8 and 9 are added.
		foreach( List<int> row in this.um.noTrapTbl )
		{
			if( row.Count > 0 && row[ 0 ] == this.unitId )
			{
				this.noTrapTbl.AddRange( row.GetRange( 1, row.Count - 1 ) );
			}
		}

		// ＳＳ５のルート（Instantiate 直後は無いことがあるので待つ）
		for( int i = 0; i < 3 && this.partsRoot == null; i++ )
		{
			// Up to three tries one frame apart; if all fail, playAnime looks again on each call.
			this.partsRoot = this.ss5Obj != null ? this.ss5Obj.GetComponentInChildren<Script_SpriteStudio_PartsRoot>() : null;
			if( this.partsRoot == null )
			{
				yield return null;
			}
		}
		if( this.partsRoot != null )
		{
			// The play-end callback sets isAnimeEnd, which waitAnimeEnd polls; without it every
			// wait runs until kAnimeWaitMax.
			this.partsRoot.FunctionPlayEnd = this.callbackAnimeEnd;
			this.partsRoot.FunctionUserData = this.callbackUserData;
		}

		this.posx = this.transform.localPosition.x;
		// Starting at the full interval means the first attack comes no sooner than atk_interval.
		this.atkWait = this.character.atk_interval;
		this.playAnime( "Idle" );
		// Until this is set, Update does nothing and reqSpecial refuses.
		this.isInit = true;

		// Only units that UnitManager doesn't exclude get an icon, and only when a StatusIcon
		// exists.
		if( ! this.um.isNoStatusIcon( this ) && StatusIcon.Instance != null )
		{
			StatusIcon.Instance.makeStatusIcon( this );
		}
	}
	#endregion

	#region 毎フレーム
	void Update()
	{
		if( ! this.isInit || this.isDead )
		{
			return;
		}
		// posx and screenPosition are kept up to date even in outgame and viewer mode, before the
		// early return below.
		this.posx = this.transform.localPosition.x;
		// Uses UnitManager's camera when set, else the main camera; with neither, screenPosition
		// keeps its old value.
		Camera cam = this.um.camera != null ? this.um.camera : Camera.main;
		if( cam != null )
		{
			this.screenPosition = cam.WorldToViewportPoint( this.transform.position );
		}
		// Dying units, outgame and viewer mode only track position.
		if( this.isDeadMove || this.um.isOutgame || this.um.isViewerMode )
		{
			return;
		}
		float dt = Time.deltaTime;
		// 足止めで止まっている間も状態の時間は進む
		if( ! this.um.IsPause() && ! this.isPaus2 )
		{
			// Status timers don't advance during a global pause or isPaus2.
			this.updateStatus( dt );
		}
		// A unit playing a special (isSpecial not 0) neither charges nor thinks until that flag is
		// cleared.
		if( this.isPause || this.isPaus2 || this.isDead || this.isDeadMove || this.isDontThink || this.isSpecial != 0 )
		{
			return;
		}
		this.updateGauge( dt );
		if( this.isTrap )
		{
			this.thinkTrap( dt );
		}
		else
		{
			this.think( dt );
		}
	}

	// 状態の残り時間と毒
	void updateStatus( float dt )
	{
		// The gauge boost runs out on the same clock as the statuses.
		if( this.gaugeKasokuTime > 0.0f )
		{
			this.gaugeKasokuTime -= dt;
		}
		if( this.statusList.Count == 0 )
		{
			return;
		}
		// Loops over a copy of the keys, because expired entries are removed from the dictionary
		// inside the loop.
		foreach( int key in new List<int>( this.statusList.Keys ) )
		{
			this.statusList[ key ] -= dt;
			if( this.statusList[ key ] <= 0.0f )
			{
				this.statusList.Remove( key );
				// Ending a stop resumes the unit unless the whole battle is paused.
				if( key == UnitManager.kStatus_Ashidome )
				{
					this.pauseOrResume( this.um.IsPause() );
				}
			}
		}
		if( this.statusList.ContainsKey( UnitManager.kStatus_Doku ) )
		{
			// Takes 1% of hpMax per second: with hpMax 1000 and dt 0.5 that is 5 hp. This loss
			// shows no damage number.
			this.hp -= this.hpMax * 0.01f * dt;
			if( this.hp <= 0.0f )
			{
				this.hp = 1.0f;		// 毒では倒れない
			}
		}
	}

	// 必殺ゲージ
	void updateGauge( float dt )
	{
		// Paralysis freezes the gauge entirely.
		if( this.statusList.ContainsKey( UnitManager.kStatus_Mahi ) )
		{
			return;
		}
		// Gain per second is skill_gauge_rate / 60 times the status charge speed: rate 6 and
		// charge_spd 1 give 0.1, so the gauge fills in 10 seconds, or 5 with the boost below.
		float add = this.character.skill_gauge_rate / 60.0f * dt * this.getStatusNow().charge_spd;
		if( this.gaugeKasokuTime > 0.0f )
		{
			add *= 2.0f;
		}
		// Own units only fill powChargeLvl, and only if they have a power-attack skill; this
		// method never fires their special.
		if( this.isOwn )
		{
			if( this.skill_powerAttack != null )
			{
				this.powChargeLvl = Mathf.Min( 1.0f, this.powChargeLvl + add );
			}
			return;
		}
		// 敵：ＨＰが決められた％以下なら、ゲージが溜まるたびに決められた回数まで必殺
		int idx = this.spcAttackIndex();
		// With no eligible threshold the enemy gauge stays where it is.
		if( idx < 0 )
		{
			return;
		}
		this.spcChargeLvl = Mathf.Min( 1.0f, this.spcChargeLvl + add );
		// The Contains check keeps a unit from being queued twice; the gauge stays full until the
		// queue is free of it.
		if( this.spcChargeLvl >= 1.0f && ! this.um.specialAttackList.Contains( this.unitId ) )
		{
			this.spcChargeLvl = 0.0f;
			this.spcAttackTimes[ idx ]--;
			// A cut-in special needs both a hissatsu skill and is_cutin set; otherwise it is
			// plain.
			this._isSpecial = this.skill_hissatsu != null && this.character.is_cutin != 0 ? 2 : 1;
			this.um.specialAttackList.Enqueue( this.unitId );
		}
	}

	/// <summary>
	/// Returns the first threshold at or above the current hp percent that has uses left. With hp
	/// 300 of 1000 (30%), thresholds {50, 20} and times {1, 2}, it returns 0; once that use is
	/// spent, 30 is above 20, so it returns -1. spcAttackTimes must have an entry for each
	/// threshold.
	/// </summary>
	int spcAttackIndex()
	{
		if( this.spcAttackHpPct == null || this.hpMax <= 0.0f )
		{
			return -1;
		}
		float pct = this.hp * 100.0f / this.hpMax;
		for( int i = 0; i < this.spcAttackHpPct.Count; i++ )
		{
			if( pct <= this.spcAttackHpPct[ i ] && this.spcAttackTimes[ i ] > 0 )
			{
				return i;
			}
		}
		return -1;
	}

	// 歩いて、間合いに入った敵を攻撃する
	void think( float dt )
	{
		// While an attack coroutine runs, the unit neither walks nor starts another attack.
		if( this.isAttacking )
		{
			return;
		}
		// The cooldown runs while walking, so an attack can be ready the moment a target comes in
		// range.
		this.atkWait -= dt;
		UnitOne tgt = null;
		float dist = 0.0f;
		// Only the first pair is used; its key is the distance and its value the target.
		foreach( KeyValuePair<float, UnitOne> pair in this.um.getNearestEnemyArray( this, 0.0f ) )
		{
			tgt = pair.Value;
			dist = pair.Key;
			break;
		}
		if( tgt != null && dist <= this.maai() )
		{
			// In range but unable to attack, the unit stands idle rather than walking into the
			// target.
			if( ! this.isNoAttack && this.atkWait <= 0.0f && ! this.statusList.ContainsKey( UnitManager.kStatus_Mahi ) )
			{
				this.atkWait = this.character.atk_interval;
				this.StartCoroutine( this.attack( tgt ) );
			}
			else
			if( this.animeNow == "Walk" )
			{
				this.playAnime( "Idle" );
			}
			return;
		}
		// The unit stops when held in place, under a stop status, or when no enemy remains.
		if( this.isDontMove || this.statusList.ContainsKey( UnitManager.kStatus_Ashidome ) || ! this.um.isExistEnemy( this ) )
		{
			if( this.animeNow == "Walk" )
			{
				this.playAnime( "Idle" );
			}
			return;
		}
		// Own units walk toward +x, enemies toward -x.
		float dir = this.isOwn ? 1.0f : -1.0f;
		Vector3 p = this.handleObj.transform.localPosition;
		float x = p.x + dir * this.walkSpeed() * dt;
		// With isStayHere, own units don't cross isStayTargetPos, and a unit already past it
		// doesn't move.
		if( this.isOwn && this.um.isStayHere && x > this.um.isStayTargetPos )
		{
			x = Mathf.Max( p.x, this.um.isStayTargetPos );
		}
		// 相手の先頭と、自分の大将（敵は波の先頭）より前には出ない
		float front = this.isOwn ? this.um.getEneLeftMax() : this.um.getOwnRightMax();
		UnitOne leader = this.isOwn ? this.um.getLeaderUnit() : this.um.searchByUnitID( this.waveLeaderUnitId );
		if( leader != null && leader != this && ! leader.isDeadMove )
		{
			front = this.isOwn ? Mathf.Min( front, leader.posx ) : Mathf.Max( front, leader.posx );
		}
		// Clamps the step between the current x and the front, so the unit never moves backward.
		// Own at 2.0 stepping to 2.1 with front 2.05 ends at 2.05; with front 1.9 it stays at 2.0.
		x = this.isOwn ? Mathf.Max( p.x, Mathf.Min( x, front ) ) : Mathf.Min( p.x, Mathf.Max( x, front ) );
		this.posx = x;
		// 馬防柵に触れたら、その端で止まる
		float babousaku = this.um.isTouchBabousaku( this );
		if( babousaku != 0.0f )
		{
			x = this.posx = babousaku;
		}
		this.handleObj.transform.localPosition = new Vector3( x, p.y, p.z );
		// Plays Walk only if x actually changed; with isSkipSame this doesn't restart a running
		// loop.
		this.playAnime( x != p.x ? "Walk" : "Idle" );
	}

	float walkSpeed()
	{
		// move_speed 1 gives 1.2 units per second; Donyori or isWalkSlow halve it (0.6), and Heist
		// on top of that gives 0.9.
		float speed = this.character.move_speed * kWalkSpeed;
		if( this.isWalkSlow || this.statusList.ContainsKey( UnitManager.kStatus_Donyori ) )
		{
			speed *= 0.5f;
		}
		if( this.statusList.ContainsKey( UnitManager.kStatus_Heist ) )
		{
			speed *= 1.5f;
		}
		return speed;
	}

	float maai()
	{
		// Clamps range into the table, so range 7 with a 4-entry table uses index 3.
		int range = Mathf.Clamp( this.character.range, 0, this.um.maaiTbl.Length - 1 );
		return this.um.maaiTbl[ range ];
	}

	// 罠：近くの味方に一定間隔でダメージ（馬防柵は攻撃せず、触れたユニットを止める）
	void thinkTrap( float dt )
	{
		// Traps only act when isNoTgt is set and isNoAttack is not.
		if( ! this.isNoTgt || this.isNoAttack )
		{
			return;
		}
		this.atkWait -= dt;
		if( this.atkWait > 0.0f )
		{
			return;
		}
		// The interval is at least 0.5 seconds, even when atk_interval is smaller.
		this.atkWait = Mathf.Max( this.character.atk_interval, 0.5f );
		// Targets are copied into a list before any damage is dealt; each hit is a full 100%
		// calcDamage and can miss.
		foreach( UnitOne u in new List<UnitOne>( this.enumUnits( this.um.EnumTrapTgt( this, kTrapRange ) ) ) )
		{
			u.damage( this, this.calcDamage( u, 100 ), 0 );
		}
	}

	/// <summary>
	/// Skips entries that aren't UnitOne, so UnitManager's untyped enumerations can be looped over
	/// typed.
	/// </summary>
	IEnumerable<UnitOne> enumUnits( IEnumerable e )
	{
		foreach( object o in e )
		{
			UnitOne u = o as UnitOne;
			if( u != null )
			{
				yield return u;
			}
		}
	}
	#endregion

	#region 攻撃
	IEnumerator attack( UnitOne tgt )
	{
		this.isAttacking = true;
		// Passing false restarts Attack even if the previous swing is still on screen.
		this.playAnime( "Attack", false );
		// Only the first '|' entry is used; a bare "_Control" or an empty name shows nothing, and
		// other names get "_Control" added if missing.
		string[] effectName = this.buki.atk_effect.Split( new char[]{ '|' } );
		if( effectName[ 0 ] != "_Control" && effectName[ 0 ] != string.Empty )
		{
			this.dispEffect( effectName[ 0 ].EndsWith( "_Control" ) ? effectName[ 0 ] : effectName[ 0 ] + "_Control", true );
		}
		// ヒットのフレームまで（30fps）
		yield return new WaitForSeconds( Mathf.Max( this.buki.hit_frame, 3 ) / 30.0f );
		// The hit is held back while this unit is paused.
		while( this.isPause || this.isPaus2 )
		{
			yield return null;
		}
		// If either side died during the wind-up, no damage is dealt, but the animation is still
		// waited out.
		if( ! this.isDead && ! this.isDeadMove && tgt != null && ! tgt.isDead && ! tgt.isDeadMove )
		{
			// Integer Random.Range excludes its upper bound, hence the +1; at least one hit is
			// always made.
			int times = Mathf.Max( 1, Random.Range( this.buki.atk_times_min, this.buki.atk_times_max + 1 ) );
			// Stops adding hits once the target starts dying.
			for( int i = 0; i < times && ! tgt.isDeadMove; i++ )
			{
				int criticalOrMiss;
				int dmg = this.calcDamage( tgt, 100, out criticalOrMiss );
				tgt.damage( this, dmg, criticalOrMiss );
			}
			if( this.isOwn )
			{
				this.um.reqChain();
			}
		}
		// isAttacking stays set until the swing animation ends or waitAnimeEnd gives up.
		yield return this.waitAnimeEnd();
		if( ! this.isDead && ! this.isDeadMove && this.isSpecial == 0 )
		{
			this.playAnime( "Idle" );
		}
		this.isAttacking = false;
	}

	int calcDamage( UnitOne tgt, int pct )
	{
		int criticalOrMiss;
		return this.calcDamage( tgt, pct, out criticalOrMiss );
	}

	// ダメージ計算。criticalOrMiss は 1:会心 2:ミス
	int calcDamage( UnitOne tgt, int pct, out int criticalOrMiss )
	{
		criticalOrMiss = 0;
		// A hit_ratio of 0 or less counts as 100%.
		float hitRatio = this.buki.hit_ratio > 0 ? this.buki.hit_ratio : 100;
		if( this.statusList.ContainsKey( UnitManager.kStatus_MeichuuritsuUp ) ) hitRatio += 20;
		if( this.statusList.ContainsKey( UnitManager.kStatus_MeichuuritsuDown ) ) hitRatio -= 20;
		// Specials never miss. Random.Range(0, 100) gives 0..99, so hitRatio 90 misses on 90..99,
		// 10% of the time.
		if( this.isSpecial == 0 && Random.Range( 0, 100 ) >= hitRatio )
		{
			criticalOrMiss = 2;
			return 0;
		}
		// With atk 50, weapon atk 30, bonus 0 and pct 100, power is 80.
		float power = ( this.atk + this.buki.atk + this.buki_hosei ) * pct / 100.0f;
		// The range-matched attack-up status and Funki give one 1.2 together, not 1.44.
		if( this.statusList.ContainsKey( this.attackUpStatus() ) || this.statusList.ContainsKey( UnitManager.kStatus_Funki ) ) power *= 1.2f;
		if( this.statusList.ContainsKey( UnitManager.kStatus_KougekiryokuDown ) ) power *= 0.8f;
		if( this.isIryokuUp ) power *= 1.5f;
		float guard = tgt.def + tgt.bougu.def + tgt.bougu_hosei;
		if( tgt.statusList.ContainsKey( UnitManager.kStatus_BougyoryokuUp ) ) guard *= 1.2f;
		if( tgt.statusList.ContainsKey( UnitManager.kStatus_BougyoryokuDown ) ) guard *= 0.8f;
		// Defense counts half. Guard 30 against power 80 leaves 65, randomised to 58.5..71.5.
		float dmg = ( power - guard / 2.0f ) * Random.Range( 0.9f, 1.1f );
		// luck is a percent chance, plus 20 under CriticalUp; a critical multiplies by 1.5.
		int critical = this.character.luck + ( this.statusList.ContainsKey( UnitManager.kStatus_CriticalUp ) ? 20 : 0 );
		if( Random.Range( 0, 100 ) < critical )
		{
			criticalOrMiss = 1;
			dmg *= 1.5f;
		}
		if( this.isOwn && this.um.chainCou > 0 && this.statusList.ContainsKey( UnitManager.kStatus_ChaindamageUp ) )
		{
			// Each chain step adds 5%: chainCou 4 gives 1.2.
			dmg *= 1.0f + this.um.chainCou * 0.05f;
		}
		// Any hit that doesn't miss does at least 1, even when guard outweighs power; only misses
		// return 0.
		return Mathf.Max( 1, Mathf.RoundToInt( dmg ) );
	}

	/// <summary>
	/// range 0 or 1 picks near, 2 middle, and anything larger far attack-up.
	/// </summary>
	int attackUpStatus()
	{
		int range = this.character.range;
		return range <= 1 ? UnitManager.kStatus_KinsetukougekiryokuUp : range == 2 ? UnitManager.kStatus_ChuusetsukougekiryokuUp : UnitManager.kStatus_EnkyorikougekiryokuUp;
	}

	// ダメージを受ける
	void damage( UnitOne from, int dmg, int criticalOrMiss )
	{
		// Hits on dead or dying units are dropped, so extra hits in a loop do nothing.
		if( this.isDead || this.isDeadMove )
		{
			return;
		}
		this.hp -= dmg;
		this.dispDamage( dmg, criticalOrMiss, false );
		// Scene totals count only damage from own units and mark own units hit for more than 0.
		if( IngameScene.Instance != null )
		{
			if( from.isOwn )
			{
				IngameScene.Instance.totalDamage += dmg;
			}
			if( this.isOwn && dmg > 0 )
			{
				IngameScene.Instance.isDamagedOwn = true;
			}
		}
		// hp is floored at 0 before the death sequence starts.
		if( this.hp <= 0.0f )
		{
			this.hp = 0.0f;
			this.deathUnit();
			return;
		}
		// No knockback while attacking, during a special, for traps or on a miss, so those
		// animations aren't cut off.
		if( dmg > 0 && ! this.isAttacking && this.isSpecial == 0 && ! this.isTrap )
		{
			this.playAnime( "Knockback", false );
		}
		// 敵は攻撃を受けるとゲージが溜まる
		if( ! this.isOwn && this.spcAttackIndex() >= 0 )
		{
			// Each hit adds 5% while a threshold is active: 20 hits fill the gauge.
			this.spcChargeLvl = Mathf.Min( 1.0f, this.spcChargeLvl + 0.05f );
		}
	}

	void heal( int value )
	{
		// Dead or dying units and non-positive values are ignored.
		if( this.isDead || this.isDeadMove || value <= 0 )
		{
			return;
		}
		// Capped at hpMax; the popup shows the requested value, not the amount actually gained.
		this.hp = Mathf.Min( this.hpMax, this.hp + value );
		this.dispDamage( value, 0, true );
	}

	void dispDamage( int num, int criticalOrMiss, bool isHeal )
	{
		// Popups are skipped until DamageNum has finished its setup.
		if( this.damageNumObj != null && DamageNum.Instance != null && DamageNum.Instance.isInitEnd )
		{
			DamageNum.Instance.dispDamageNum( this.damageNumObj, this.handleObj, this.unitId, num, 40, this.damageNumDepth, 0.0f, 120.0f, criticalOrMiss, isHeal );
		}
	}

	/// <summary> 状態を付ける（秒数） </summary>
	void addStatus( int status, float second )
	{
		// Reapplying a status replaces the remaining time rather than adding to it; 0 or less
		// gives 5 seconds.
		this.statusList[ status ] = second > 0.0f ? second : kStatusTimeDefault;
		this.statusNow = status;
		// A stop pauses the unit; updateStatus resumes it when the stop expires.
		if( status == UnitManager.kStatus_Ashidome && ! this.isPause )
		{
			this.pauseOrResume( true );
		}
	}
	#endregion

	#region 必殺
	/// <summary> 必殺ボタン。受け付けたら必殺の順番に並ぶ </summary>
	public bool reqSpecial()
	{
		// Refused before Start has finished, while dying or in a special, or while already queued.
		if( ! this.isInit || this.isDead || this.isDeadMove || this.isSpecial != 0 || this.um.specialAttackList.Contains( this.unitId ) )
		{
			return false;
		}
		this.um.specialAttackList.Enqueue( this.unitId );
		return true;
	}

	/// <summary> 必殺のアニメを確認する（1:必殺 2:カットイン必殺） </summary>
	public void reqSpecialAnime( int type )
	{
		// Sets the type that ralmerexCheck copies in viewer mode, then queues the unit once.
		this._isSpecial = type;
		if( ! this.um.specialAttackList.Contains( this.unitId ) )
		{
			this.um.specialAttackList.Enqueue( this.unitId );
		}
	}

	/// <summary> 必殺の開始：榛名がこの武将のスロットにあればカットイン必殺にする </summary>
	public void ralmerexCheck()
	{
		// Outside viewer mode a special starts as plain (1) and only a matching ralmerex turns it
		// into a cut-in.
		this.isSpecial = this.um.isViewerMode ? this._isSpecial : 1;
		if( this.um.isViewerMode || IngameScene.Instance == null || IngameScene.Instance.ralmerexMove == null )
		{
			return;
		}
		// Counts each special begun in battle with a ralmerex move present.
		IngameScene.Instance.powerAttackCou++;
		RalmerexOne r = IngameScene.Instance.ralmerexMove.ralmerexInSlot;
		// The card must belong to this character and carry a nonzero effect.
		if( r != null && r.character_id == this.character_id && r.kouka_id != 0 )
		{
			this.ralmerexKoukaID = r.kouka_id;
			this.ralmerexCharacterID = r.character_id;
			this.isGacchiRalmerex = true;
			this.isSpecial = 2;
			this.isIryokuUp = r.kouka_id == RalmerexKoukaID.kRalmerexKouka_Iryoku;
		}
		// 必殺のたびに榛名は一枚進む（合わない札はその場で消える）
		this.um.ralmerexShift( this.character_id );
	}

	/// <summary> 必殺の後：使った榛名の効果 </summary>
	public void ralmerexEffect()
	{
		if( ! this.isGacchiRalmerex || IngameScene.Instance == null )
		{
			return;
		}
		// Only one effect is applied per special, chosen by the effect id stored in ralmerexCheck.
		if( this.ralmerexKoukaID == RalmerexKoukaID.kRalmerexKouka_GaugeAll )
		{
			IngameScene.Instance.gaugeAllRequest = this.character_id;
		}
		else
		if( this.ralmerexKoukaID == RalmerexKoukaID.kRalmerexKouka_GaugeKasoku )
		{
			// Every own unit gets the gauge boost for 10 seconds (twice kStatusTimeDefault).
			foreach( UnitOne u in this.enumUnits( this.um.EnumBySide( true ) ) )
			{
				u.gaugeKasokuTime = kStatusTimeDefault * 2.0f;
			}
		}
		else
		if( this.ralmerexKoukaID == RalmerexKoukaID.kRalmerexKouka_Hissatsu )
		{
			// Refills this unit's own gauge at once.
			this.powChargeLvl = 1.0f;
		}
	}

	// 必殺のヒット：スキルの威力、範囲、状態異常、バフ、回復
	void specialHit()
	{
		// Cut-ins use the hissatsu skill if there is one; otherwise the power-attack skill, and
		// without either nothing happens.
		MdSkill skill = this.isSpecial == 2 && this.skill_hissatsu != null ? this.skill_hissatsu : this.skill_powerAttack;
		if( skill == null )
		{
			return;
		}
		this.isHitSpecial = true;
		List<UnitOne> hitUnit = new List<UnitOne>();
		// Candidates are opposite-side units within one unit beyond the attack range.
		foreach( UnitOne u in this.enumUnits( this.um.EnumDistInUnit( this, this.maai() + 1.0f ) ) )
		{
			if( u.isOwn != this.isOwn )
			{
				hitUnit.Add( u );
			}
		}
		// Sorted nearest first by posx.
		hitUnit.Sort( ( a, b ) => Mathf.Abs( a.posx - this.posx ).CompareTo( Mathf.Abs( b.posx - this.posx ) ) );
		if( IngameScene.Instance != null )
		{
			this.um.shakeCamera( this.isSpecial == 2 ? 2 : 1 );
		}
		// At least one target, two more with the Hanni ralmerex effect.
		int hanni = Mathf.Max( 1, skill.atk_max_hanni ) + ( this.ralmerexKoukaID == RalmerexKoukaID.kRalmerexKouka_Hanni ? 2 : 0 );
		int tgt = skill.atk_max_hanni >= 99 ? 6 : 5;
		int zokusei = 0;
		// A non-numeric skil_zokusei leaves 0, so no statuses are added.
		int.TryParse( skill.skil_zokusei, out zokusei );
		// Iterates a copy, since hits can kill units during the loop.
		foreach( UnitOne u in new List<UnitOne>( this.enumUnits( this.um.EnumSkillTgt( tgt, this, hitUnit, hanni ) ) ) )
		{
			for( int i = 0; i < Mathf.Max( 1, skill.pa_hit_times ) && ! u.isDeadMove; i++ )
			{
				// Percent of normal power blends by level: atk 150, atk_max 250 and lvRatio 0.5
				// give 200.
				int pct = Mathf.RoundToInt( skill.atk + ( skill.atk_max - skill.atk ) * this.lvRatio );
				u.damage( this, this.calcDamage( u, pct ), 0 );
			}
			// Statuses are tried even when the hits killed the unit; addSkillStatus skips units
			// that are dying.
			this.addSkillStatus( u, zokusei, skill.je_koukajikan );
		}
		if( skill.ba_tgt != 0 )
		{
			foreach( UnitOne u in this.enumUnits( this.um.EnumSkillTgt( skill.ba_tgt, this, hitUnit ) ) )
			{
				// Each buffed unit gets the attack-up matching its own range, not the caster's.
				u.addStatus( u.attackUpStatus(), skill.ba_jizokujikan );
			}
		}
		if( skill.bd_tgt != 0 )
		{
			foreach( UnitOne u in this.enumUnits( this.um.EnumSkillTgt( skill.bd_tgt, this, hitUnit ) ) )
			{
				u.addStatus( UnitManager.kStatus_BougyoryokuUp, skill.bd_jizokujikan );
			}
		}
		if( skill.bh_tgt != 0 )
		{
			foreach( UnitOne u in this.enumUnits( this.um.EnumSkillTgt( skill.bh_tgt, this, hitUnit ) ) )
			{
				// bh_kaifuku_pct is a percent of the target's hpMax: 25 on hpMax 800 heals 200.
				u.heal( Mathf.RoundToInt( u.hpMax * skill.bh_kaifuku_pct / 100.0f ) );
			}
		}
		if( this.isOwn )
		{
			// Only own units add to the chain, with the skill's extra amount.
			this.um.reqChain( skill.chain_kasan_buff );
		}
	}

	// スキルの属性ビットの状態異常を付ける（同じ敵に同じ状態は一度だけ）
	void addSkillStatus( UnitOne u, int zokusei, int second )
	{
		// Each row pairs a bit position in skil_zokusei with the status it adds.
		int[,] bitToStatus = new int[,]{
			{ MdSkill.kZokuseiBitMahi, UnitManager.kStatus_Mahi },
			{ MdSkill.kZokuseiBitDoku, UnitManager.kStatus_Doku },
			{ MdSkill.kZokuseiBitDonyori, UnitManager.kStatus_Donyori },
			{ MdSkill.kZokuseiBitMeichuuritsuDown, UnitManager.kStatus_MeichuuritsuDown },
		};
		for( int i = 0; i < bitToStatus.GetLength( 0 ); i++ )
		{
			int status = bitToStatus[ i, 1 ];
			// A row applies when its bit is set: a row with bit position 2 matches zokusei 5
			// (binary 101). Units that are dying get nothing.
			if( ( zokusei & ( 1 << bitToStatus[ i, 0 ] ) ) == 0 || u.isDeadMove )
			{
				continue;
			}
			// The list remembers (status, unit) pairs across one special, so several hits add each
			// status to a unit only once.
			if( this.hitEneBuffedList != null )
			{
				if( this.hitEneBuffedList.Exists( p => p.Key == status && p.Value == u ) )
				{
					continue;
				}
				this.hitEneBuffedList.Add( new KeyValuePair<int, UnitOne>( status, u ) );
			}
			u.addStatus( status, second );
		}
	}

	/// <summary> カットインのプレハブ名 </summary>
	public string cutinName()
	{
		// Without spc_effect_name the name is built from effect_name; either way it ends with
		// "_Control".
		string name = string.IsNullOrEmpty( this.character.spc_effect_name ) ? "efs_cutin_" + this.character.effect_name : this.character.spc_effect_name;
		return name.EndsWith( "_Control" ) ? name : name + "_Control";
	}
	#endregion

	#region アニメ
	/// <summary>
	/// ＳＳ５のアニメを再生する。その名前のアニメが無ければ false。
	/// isSkipSame なら再生中のアニメは最初からにしない
	/// </summary>
	public bool playAnime( string animeName, bool isSkipSame = true )
	{
		// Finds the parts root lazily if Start's tries came too early.
		if( this.partsRoot == null && this.ss5Obj != null )
		{
			this.partsRoot = this.ss5Obj.GetComponentInChildren<Script_SpriteStudio_PartsRoot>();
			if( this.partsRoot != null )
			{
				this.partsRoot.FunctionPlayEnd = this.callbackAnimeEnd;
				this.partsRoot.FunctionUserData = this.callbackUserData;
			}
		}
		if( this.partsRoot == null )
		{
			return false;
		}
		// An unknown animation name returns false and leaves animeNow unchanged.
		int no = this.partsRoot.AnimationGetIndexNo( animeName );
		if( no < 0 )
		{
			return false;
		}
		// A running animation of the same name is left alone unless it has already ended.
		if( isSkipSame && this.animeNow == animeName && ! this.isAnimeEnd )
		{
			return true;
		}
		// The current status's anime_spd sets the play rate; 0 or less plays at normal speed.
		float speed = this.getStatusNow().anime_spd;
		this.isAnimeEnd = false;
		this.animeNow = animeName;
		this.animeEvents.Clear();
		// isLoopAnime decides the second argument: 0 for looping animations, 1 for the rest.
		this.partsRoot.AnimationPlay( no, this.isLoopAnime( animeName ) ? 0 : 1, -1, speed > 0.0f ? speed : 1.0f, Script_SpriteStudio_PartsRoot.PlayStyle.NORMAL, string.Empty, int.MinValue, string.Empty, int.MaxValue );
		// A newly started animation keeps the unit's pause state.
		this.partsRoot.AnimationPause( this.isPause || this.isPaus2 );
		return true;
	}

	bool isLoopAnime( string animeName )
	{
		// The master config decides first, with a case-insensitive name match; without an entry
		// only Idle and Walk loop.
		if( MasterData.anime_config != null && MasterData.anime_config.data != null )
		{
			MdAnimeConfig md = MasterData.anime_config.data.Find( a => string.Compare( a.anime_name, animeName, true ) == 0 );
			if( md != null )
			{
				return md.is_loop != 0;
			}
		}
		return animeName == "Idle" || animeName == "Walk";
	}

	/// <summary> アニメを再生して終わるまで待つ。必殺はヒットもここで行う </summary>
	public IEnumerator playAnimeAndWaitEnd( string animeName )
	{
		bool isPlay = this.playAnime( animeName, false );
		// The special's hit comes 0.3 seconds after it starts, whether or not the animation
		// exists.
		if( animeName == "Special" && this.isSpecial != 0 )
		{
			yield return new WaitForSeconds( 0.3f );
			if( ! this.isDead && ! this.isDeadMove )
			{
				this.specialHit();
			}
		}
		// Only waits if an animation actually started.
		if( isPlay )
		{
			yield return this.waitAnimeEnd();
		}
	}

	IEnumerator waitAnimeEnd()
	{
		// Only unpaused time counts, so the 5-second limit doesn't run out during a pause; the
		// wait also ends when the unit dies or has no parts root.
		float time = 0.0f;
		while( ! this.isAnimeEnd && ! this.isDead && time < kAnimeWaitMax && this.partsRoot != null )
		{
			if( ! this.isPause && ! this.isPaus2 )
			{
				time += Time.deltaTime;
			}
			yield return null;
		}
	}

	bool callbackAnimeEnd( GameObject obj )
	{
		this.isAnimeEnd = true;
		return true;		// ユニットは消さない
	}

	void callbackUserData( GameObject ObjectControl, string PartsName, Library_SpriteStudio.AnimationData AnimationDataParts, int AnimationNo, int FrameNoDecode, int FrameNoKeyData, Library_SpriteStudio.KeyFrame.ValueUser.Data Data, bool FlagWayBack )
	{
		// Only text user data is kept, and none while UnitManager disables animation events.
		if( this.um.isDisableAnimeEvent || Data == null || ! Data.IsText )
		{
			return;
		}
		this.animeEvents.Add( Data.Text );
	}

	/// <summary> 今のアニメで来たイベント（ＳＳ５のユーザーデータ）の一覧 </summary>
	public string getAnimeEventFlags()
	{
		// Gives, for example, "Attack : hit,se", or just the animation name when no events came.
		return this.animeNow + ( this.animeEvents.Count > 0 ? " : " + string.Join( ",", this.animeEvents.ToArray() ) : string.Empty );
	}

	public void pauseOrResume( bool _isPause )
	{
		// The animation stays paused while either pause flag is set.
		this.isPause = _isPause;
		if( this.partsRoot != null )
		{
			this.partsRoot.AnimationPause( this.isPause || this.isPaus2 );
		}
	}

	public void pauseOrResum2( bool _isPaus2 )
	{
		this.isPaus2 = _isPaus2;
		if( this.partsRoot != null )
		{
			this.partsRoot.AnimationPause( this.isPause || this.isPaus2 );
		}
	}
	#endregion

	#region エフェクト
	/// <summary>
	/// エフェクトを出す（PrefabManager から）。isAttackEffect は必殺のたびに消す攻撃エフェクト、onGround は地面に置く。
	/// 出来たら cb に渡す
	/// </summary>
	public void dispEffect( string effectName, bool isAttackEffect = false, bool onGround = false, System.Action<GameObject> cb = null )
	{
		if( string.IsNullOrEmpty( effectName ) || effectName == "<none>" || PrefabManager.Instance == null )
		{
			return;
		}
		// Line breaks are stripped from the name before the lookup.
		effectName = effectName.Replace( "\r", string.Empty ).Replace( "\n", string.Empty );
		this.StartCoroutine( this._dispEffect( effectName, isAttackEffect, onGround, cb ) );
	}

	IEnumerator _dispEffect( string effectName, bool isAttackEffect, bool onGround, System.Action<GameObject> cb )
	{
		// The prefab is read from the coroutine's Current after it has run to the end.
		IEnumerator coroutine = PrefabManager.Instance.searchByName( effectName, false );
		yield return this.StartCoroutine( coroutine );
		GameObject prefab = coroutine.Current as GameObject;
		if( prefab == null || this.effectObj == null )
		{
			NotEditor.Debug.LogWarning( "dispEffect(). no prefab = " + effectName );
			yield break;
		}
		GameObject effect = GameObject.Instantiate( prefab ) as GameObject;
		// An effect goes on the ground when asked to or when its name without "_Control" is listed
		// in effectOnGround.
		bool isGround = onGround || System.Array.IndexOf( this.um.effectOnGround ?? new string[ 0 ], effectName.Replace( "_Control", string.Empty ) ) != -1;
		// Ground effects go under slantObj if there is one, else under effectObj like the rest.
		effect.transform.parent = isGround && this.slantObj != null ? this.slantObj.transform : this.effectObj.transform;
		effect.transform.localPosition = this.um.getEffectPos( effectName, this.character_id );
		effect.transform.localScale = new Vector3( 0.0174f, 0.01714f, 0.0174f );
		effect.AddComponent<setSS5PlayTime>();
		if( isAttackEffect )
		{
			ThisIsAttackOrHitEffect e = effect.AddComponent<ThisIsAttackOrHitEffect>();
			e.unitId = this.unitId;
			// effectId is only raised for attack effects.
			this.um.effectId++;
		}
		if( cb != null )
		{
			cb( effect );
		}
	}
	#endregion

	#region きせかえ
	/// <summary>
	/// テクスチャの差し替え（"weapon1_xxx" などの名前でアセットバンドルから読む）と、消すパーツ
	/// </summary>
	public void textureChange( List<string> tex, List<string> deletePos )
	{
		// Both lists are copied, so later changes by the caller don't affect the load.
		this.deletePos = new List<string>( deletePos );
		this.StartCoroutine( this._textureChange( new List<string>( tex ) ) );
	}

	IEnumerator _textureChange( List<string> tex )
	{
		// texChangeCou counts texture-change coroutines in progress and is lowered once all of
		// this list has loaded.
		this.um.texChangeCou++;
		foreach( string name in tex )
		{
			// Textures load one after another.
			yield return this._loadTexture( name, this.texturePart( name ) );
		}
		this.um.texChangeCou--;
	}

	// テクスチャ名 → ＳＳ５のテクスチャ番号（部位ごとに番号を振る。0 は本体）
	int texturePart( string name )
	{
		// The part is the text before the first '_': "weapon1_abc" gives "weapon1". Without '_',
		// or with '_' first, the whole name is used.
		int sep = name.IndexOf( '_' );
		string part = sep > 0 ? name.Substring( 0, sep ) : name;
		if( ! this.textureIndex.ContainsKey( part ) )
		{
			// New parts get the next number starting at 1: a first part gets 1, a second 2.
			this.textureIndex[ part ] = this.textureIndex.Count + 1;
		}
		return this.textureIndex[ part ];
	}

	IEnumerator _loadTexture( string name, int index )
	{
		// With no load operation the texture is skipped.
		AssetBundleLoadAssetOperation op = AssetBundleManager.LoadAssetAsync( "ingame", name, typeof( Texture2D ), true );
		if( op == null )
		{
			yield break;
		}
		yield return this.StartCoroutine( op );
		Texture2D t = op.GetAsset<Texture2D>();
		// Applied only if both the texture and the parts root exist.
		if( t != null && this.partsRoot != null )
		{
			this.partsRoot.TextureChange( index, t );
		}
	}

	/// <summary> ビューアで部位（mant / body / buki）のテクスチャを一つ試す。value は "id:ファイル名:名前" か名前 </summary>
	public void kisekaeTest( string value, string part )
	{
		if( string.IsNullOrEmpty( value ) )
		{
			return;
		}
		// "12:file:name" loads "file"; a value without ':' is used whole.
		string[] token = value.Split( new char[]{ ':' } );
		string name = token.Length >= 2 ? token[ 1 ] : token[ 0 ];
		// The texture number comes from the part name alone, so "body" maps to the same slot each
		// time.
		this.StartCoroutine( this._kisekaeTest( part + "_" + name, this.texturePart( part ) ) );
	}

	IEnumerator _kisekaeTest( string name, int index )
	{
		this.um.texChangeCou++;
		yield return this._loadTexture( name, index );
		this.um.texChangeCou--;
	}
	#endregion

	#region 状態
	/// <summary> 今表示する状態（最後に付いたもの。無ければ id 0） </summary>
	public MdStatus getStatusNow()
	{
		int id = 0;
		// Prefers statusNow while it is still active; otherwise takes the last key the loop
		// visits.
		if( this.statusList.ContainsKey( this.statusNow ) )
		{
			id = this.statusNow;
		}
		else
		{
			foreach( int key in this.statusList.Keys )
			{
				id = key;
			}
		}
		MdStatus md = null;
		if( MasterData.status != null && MasterData.status.data != null )
		{
			md = MasterData.status.data.Find( s => s.id == id );
		}
		// Without master data, id 0 or a missing row gives neutral speeds of 1.
		return md ?? new MdStatus { id = id, charge_spd = 1.0f, anime_spd = 1.0f, idle_spd = 1.0f };
	}

	/// <summary> 攻撃が届く敵がいるか（add は間合いに足す距離） </summary>
	public bool isAttackableMaai( int add )
	{
		if( ! this.isInit || this.isDead || this.isDeadMove )
		{
			return false;
		}
		// Only the nearest enemy is checked; no enemy returns false.
		foreach( KeyValuePair<float, UnitOne> pair in this.um.getNearestEnemyArray( this, 0.0f ) )
		{
			return pair.Key <= this.maai() + add;
		}
		return false;
	}
	#endregion

	#region 倒れる
	/// <summary> ＨＰが無くなった（やられ演出の後 deathProc） </summary>
	public void deathUnit()
	{
		// Runs once; later calls during or after death return at once.
		if( this.isDead || this.isDeadMove )
		{
			return;
		}
		this.isDeadMove = true;
		this.hp = 0.0f;
		this.powChargeLvl = 0.0f;
		this.spcChargeLvl = 0.0f;
		if( this.isOwn )
		{
			if( IngameScene.Instance != null && ! this.isHelper )
			{
				IngameScene.Instance.isDeadAnyUnit = true;
			}
		}
		else
		{
			// Kills and treasure rolls count only for enemies.
			this.um.killCou++;
			this.dropTreasure();
		}
		if( IngameScene.Instance != null && ! this.isHelper && ! this.isNoTgt )
		{
			// Takes the unit's cost from its side: index 0 for own, 1 for enemy. Helpers and
			// untargetable units are skipped.
			IngameScene.Instance.senkyokuPowerNow[ this.isOwn ? 0 : 1 ] -= this.character.cost;
		}
		if( this.unitButton != null )
		{
			this.unitButton.deathUnit();
		}
		// The objects are removed only after the death animation.
		this.StartCoroutine( this.deathMove() );
	}

	// ステージの行の宝箱（item_ratio の確率。装備の宝箱倍率アップで上がる）
	void dropTreasure()
	{
		if( this.stage == null || this.stage.item_id == 0 || IngameScene.Instance == null )
		{
			return;
		}
		// item_ratio 0.1 with treagure_drop_up 0.5 gives a 15% chance, adding both the box and the
		// item.
		if( Random.value < this.stage.item_ratio * ( 1.0f + IngameScene.Instance.treagure_drop_up ) )
		{
			IngameScene.Instance.item_takarabako_id.Add( this.stage.treasurebox_id );
			IngameScene.Instance.item_senrihin_id.Add( this.stage.item_id );
		}
	}

	IEnumerator deathMove()
	{
		this.dispEffect( "ef_death", false, true );
		// Falls back to Knockback, then to a fixed 0.5-second wait.
		if( this.playAnime( "Death", false ) || this.playAnime( "Knockback", false ) )
		{
			yield return this.waitAnimeEnd();
		}
		else
		{
			yield return new WaitForSeconds( 0.5f );
		}
		this.deathProc();
	}

	/// <summary> ユニットを消す（オブジェクト、ダメージ数字、状態アイコン） </summary>
	public void deathProc()
	{
		// isDead makes Update and waitAnimeEnd stop.
		this.isDead = true;
		this.isDeadMove = false;
		if( this.damageNumObj != null )
		{
			Destroy( this.damageNumObj );
		}
		if( this.statusIconObj != null )
		{
			Destroy( this.statusIconObj );
		}
		// Destroying handleObj, which putUnit attaches this unit to, removes the unit too; without
		// one, only this object is destroyed.
		if( this.handleObj != null )
		{
			Destroy( this.handleObj );
		}
		else
		{
			Destroy( this.gameObject );
		}
	}
	#endregion
}

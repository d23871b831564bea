/*
 * Drives one character walking across a result screen and the experience gauge and popups above
 * it. Init copies the given General and adds its model to a shared OutgameUnitView, and Update
 * keeps that model on this transform. DisplayPopupText splits the gauge time into start, middle
 * and end segments by levels gained. DisplayExpExpression then chains one DOScaleX tween per
 * segment through OnComplete, raising the level-up popup after each wrap. RemoveLabels destroys
 * the popups and sets a flag that makes later display calls return early.
 */
using UnityEngine;
using DG.Tweening;
using Pritevo.Outgame;
using Pritevo.Utility.NotEditor;
using Pritevo.Utility;
using Debug = Pritevo.Utility.NotEditor.Debug;

//結果表示において、画面上を歩き回るキャラに付けるスクリプト
public class ResultCharacter : MonoBehaviour
{
	/// <summary>
	/// Default gauge time. It also scales the level-up popup, and DisplayExpExpression restores it
	/// once the gauge finishes.
	/// </summary>
	private const float expDuration_def = 0.75f;
	Transform expGaugeBase;
	UISprite expGaugeFill;
	[SerializeField]
	GameObject popupTextPrefab_lvup;
	GameObject popupText_lvup;
	UILabel popupText_lvup_label;
	[SerializeField]
	GameObject popupTextPrefab_exp, popupTextPrefab_exp2;
	GameObject popupText_exp;
	UILabel popupText_exp_label;
	bool m_mvp;
	[SerializeField]
	GameObject popupTextPrefab_mvp;
	GameObject popupText_mvp;
	[SerializeField]
	GameObject angryIconPrefab;
	GameObject angryIcon;
	Ease m_ease = Ease.Linear;
	float punchTimer;
	float punchWait = 2.5f;
	int m_levelUpCount, m_expSurplus;
	/// <summary>
	/// Exp still shown on the label. Update lowers it at expGainSpd per second and
	/// SkipExpExpresssion zeroes it, and gaugeExpIsDone reads it.
	/// </summary>
	float expValForGauge = 1;
	float expGainSpd = 1;
	float myMoveTargetX;
	float expDuration_total = 1;
	/// <summary>
	/// Segment lengths set by DisplayPopupText; dur_start and dur_mid are only recomputed when at
	/// least one level was gained.
	/// </summary>
	float dur_start;
	float dur_mid;
	float dur_end;

	public bool walking = true;
	bool decreasingText, labelRemoved;
	public General m_general { get; private set; }
	int m_unitId;

	Camera m_camera;
	OutgameUnitView unitView;

	public bool gaugeExpIsDone {
		get { return expValForGauge <= 0; }
	}

	void Awake()
	{
		// Assumes child 1 is the gauge base and that its first child holds the fill sprite.
		expGaugeBase = transform.GetChild (1).transform;
		expGaugeFill = expGaugeBase.transform.GetChild(0).GetComponent<UISprite> ();
		expGaugeBase.gameObject.SetActive(false);
    }

	public void Init(General general, OutgameUnitView unitView) {
		// Works on a new General built from the unit data, then copies tmp so the earlier level
		// and exp stay readable.
		m_general = new General(general.unit_data, -1);
		this.unitView = unitView;
		this.unitView.transform.localScale = Vector3.one * 30;

		m_general.tmp = general.tmp;

		// An id of 0 is passed when no weapon or armor is equipped.
		int wpnId = m_general.weapon != null ? m_general.weapon.mdItem.id : 0;
		int armId = m_general.armor != null ? m_general.armor.mdItem.id : 0;
		unitView.addCharacter(m_general.unit_data.unit_id, -100, 0f, true, wpnId, armId);
	}

	// Update is called once per frame
	public void Update()
	{ 
		//経験値ラベルのTextをいじる
		if (popupText_exp != null) { 
			// Clamps at zero and stops counting; the label shows the truncated integer, with a "+"
			// prefix for the MVP.
			if(decreasingText && expValForGauge > 0)
			{
				float dec = expGainSpd * Time.deltaTime; 
				expValForGauge -= dec;
				if (expValForGauge < 0)
					{
						expValForGauge = 0;
						decreasingText = false;
					}
			}
			string str = m_mvp ? "+" : string.Empty;
			popupText_exp_label.text = str + ((int)expValForGauge).ToString();
		}

		//レベルアップラベルをピョコピョコさせる
		if(popupText_lvup != null)
		{
			// Punches the level-up label twice every punchWait seconds while it exists.
			if(punchTimer <= 0)
			{
				popupText_lvup.transform.DOPunchPosition(Vector3.up * 3, 0.5f, 0).SetLoops(2);
				punchTimer = punchWait;
			}
			else
				punchTimer -= Time.deltaTime;
		}

		if(m_general != null && unitView != null)
		{
			int subId = m_general.unit_data.unit_id;
			unitView.setPosition(subId, this.transform.position, Vector3.down * 2);
			// Walk is retried each frame until playAnime accepts it. stopOnce keeps this from
			// overriding Idle once MoveToTarget or SkipMove has stopped the character.
			if(!walkOnce && !stopOnce)
			{
				if(unitView.playAnime(subId, "Walk"))
				{
					walkOnce = true;
				}
			}
		}
	}

	bool walkOnce, stopOnce;
	/// <summary>
	/// 目的地まで移動させる
	/// </summary>
	public void MoveToTarget(float targetX , float duration = 6, float delay = 0.0f, bool deleteAtEnd = false)
	{
		walking = true;
		myMoveTargetX = targetX;

		unitView.playAnime(m_general.unit_data.unit_id, "Walk");
		transform.DOLocalMoveX(myMoveTargetX, duration).SetEase(Ease.Linear).SetDelay(delay)
			.OnComplete(() => {
				// Destroying triggers OnDestroy, which removes the model from the view.
				if(deleteAtEnd)
					Destroy(gameObject);
				else
					{
						walking = false;

						if(unitView != null)
						{
							unitView.playAnime(m_general.unit_data.unit_id, "Idle");
							stopOnce = true;
						}
					}
			});	
	}

	public void SkipMove()
	{
		// Killing the tween skips its OnComplete, so the end position and Idle state are applied
		// here by hand.
		transform.DOKill();
		Vector3 localPos = transform.localPosition;
		transform.localPosition = new Vector3(myMoveTargetX, localPos.y);
		walking = false;

		if(unitView != null)
		{
			unitView.playAnime(m_general.unit_data.unit_id, "Idle");
			stopOnce = true;
		}
	}

	public void SkipExpExpresssion()
	{
		//すでにアニメーションしているなら、削除
		expGaugeFill.transform.DOKill();

		float r = 1;
		if (!m_general.is_max_lv)
		{
			// Fills to the leftover exp in the current level, e.g. 30 of 120 gives 0.25; at max
			// level the gauge stays full.
			r = ((float)m_expSurplus / (float)m_general.maxExpAtCurLv);
		}
		expGaugeFill.transform.DOScaleX(r, 0);

		DisplayLevelUp(m_levelUpCount);

		expValForGauge = 0;
	}

	void DisplayLevelUp(int num)
	{
		//ラベルが削除されているなら表示処理はスキップする
		if(labelRemoved || num < 1)
			return;

		if(popupText_lvup == null)
			popupText_lvup = Instantiate(popupTextPrefab_lvup);

		GameManager.AdjustForUI(popupText_lvup.transform, transform, new Vector3(0, 35), Vector3.one * expDuration_def);

		popupText_lvup_label = popupText_lvup.transform.GetChild(0).GetComponent<UILabel>();
		// One level-up shows no number, while two or more show the count.
		popupText_lvup_label.text = num < 2 ? string.Empty : num.ToString();
	}

	/// <summary>
	/// 経験値ラベル、レベルアップラベルの表示開始
	/// </summary>
	public void DisplayPopupText(float punchY = 0, float duration = expDuration_def, bool mvp = false)
	{
		// An MVP call clears labelRemoved, so labels can reappear after RemoveLabels.
		if(mvp)
		{
			popupText_mvp = Instantiate(popupTextPrefab_mvp);
			GameManager.AdjustForUI(popupText_mvp.transform, transform, Vector3.up * 65);
			popupText_mvp.transform.SetParent(GameObject.Find ("DarkScreenLayer2").transform);
			labelRemoved = false;
			m_mvp = true;
		}

		if(labelRemoved)
			return;
		
		expDuration_total = duration;
		expValForGauge = m_general.tmp.exp;
		// Chosen so the label reaches zero when the gauge ends, e.g. 300 exp over 0.75 s gives 400
		// per second.
		expGainSpd = m_general.tmp.exp / expDuration_total;

		int exdLv = m_general.tmp.lvPrev;
		int lv = m_general.lv;

		int diffLv = lv - exdLv;
		m_levelUpCount = diffLv;

		int expAtLv = m_general.expAtCurLv;
		m_expSurplus = expAtLv;

		expDuration_total = duration;//経験値増加演出の時間
		//レベルアップが0回のとき
		//ゲージアニメーションは1回だけ
		if (diffLv == 0)
		{
			dur_end = expDuration_total;
		}
		//レベルアップが1回のとき
		//ゲージアニメーションは2回
		else if(diffLv == 1)
		{
			// The end segment gets the share of gained exp that lies in the new level. E.g. 40 of
			// 100 over 0.75 s gives 0.3 s, leaving 0.45 s to finish the old level.
			float r = (float)m_general.expAtCurLv / (float)m_general.tmp.exp;
			dur_end = expDuration_total * r;

			dur_start = expDuration_total - dur_end;
		}
		//レベルアップが2回以上のとき
		//ゲージアニメーションはレベルアップ回数+1回
		else
		{
			//最後のゲージアニメーションの尺を計算
			float fin = (float)m_general.expAtCurLv / (float)m_general.tmp.exp;
			dur_end = expDuration_total * fin;
			
			//最初のゲージアニメーションの尺を計算
			int restExpForMaxLv = m_general.GetMaxExp(m_general.tmp.lvPrev)
				- m_general.GetExpAtLvOf(m_general.tmp.expPrev);
			float start = (float)restExpForMaxLv / (float)m_general.tmp.exp;
			dur_start = expDuration_total * start;
			
			//中間のゲージアニメーションの時間を計算
			float midTotal = expDuration_total - (dur_end + dur_start);
			// Each of the diffLv-1 full levels in between gets an equal part of the remaining
			// time.
			int div = diffLv - 1;
			dur_mid = midTotal / div;
		}

		expGaugeBase.gameObject.SetActive(true);
		float t = 1;
		if(!m_general.is_max_lv)
		{
			int curLvExp = m_general.GetExpAtLvOf(m_general.tmp.expPrev);
			int maxLvExp = m_general.GetMaxExp(m_general.tmp.lvPrev);
			// The gauge starts at the previous level's fill fraction.
			t = (float)curLvExp / (float)maxLvExp;
			Debug.Log("Lv:" + m_general.tmp.lvPrev + "[" + curLvExp + " / " + maxLvExp + "] -> "+
				"Lv:" + m_general.lv + "[" + m_general.expAtCurLv + " / " + m_general.maxExpAtCurLv + "]");
		}
		expGaugeFill.transform.localScale = new Vector3(t, 1);

		if(popupText_exp == null)
			popupText_exp = Instantiate(mvp ? popupTextPrefab_exp2 : popupTextPrefab_exp);

		GameManager.AdjustForUI(popupText_exp.transform, transform, new Vector3(0, -25));

		popupText_exp_label = popupText_exp.transform.GetChild(0).GetComponent<UILabel>();
		decreasingText = true;
		// first=true makes the first segment use dur_start.
		DisplayExpExpression(diffLv, expAtLv, true);
	}

	public void DisplayExpExpression(int levelupCount, int surplus, bool first = false)
	{
		//ラベル削除後は何もしない
		if(labelRemoved)
			return;
		
		//中間地点の割合を計算
		float ratio = 1;
		// Segments that wrap a level fill to 1; only the final segment stops at the leftover
		// fraction.
		if(levelupCount == 0 && !m_general.is_max_lv)
		{
			ratio = (float)surplus / (float)m_general.maxExpAtCurLv;
		}

		//時間での条件分岐
		float duration = expDuration_total;
		if(levelupCount == 0)
			duration = dur_end;
		else if(first)
			duration = dur_start;
		else
			duration = dur_mid;

		expGaugeFill.transform.DOScaleX(ratio, duration).SetEase(m_ease).SetDelay(0).
			OnComplete(( ) => {
				if(levelupCount > 0)
				{
					// Each completed wrap empties the fill, recurses with one fewer level, and
					// shows the running total. E.g. with 3 level-ups n becomes 1, 2, then 3.
					levelupCount--;
					
					Vector3 localScale = expGaugeFill.transform.localScale;
					expGaugeFill.transform.localScale = new Vector3(0, localScale.y);
					DisplayExpExpression(levelupCount, surplus);
					
					int n = m_levelUpCount - levelupCount;
					DisplayLevelUp(n);
				}
				else {
					Debug.Log("ゲージ演出完了");
					expDuration_total = expDuration_def;
				}
			});
	}

	public void DisplayAngryIcon()
	{
		angryIcon = Instantiate(angryIconPrefab);
		GameManager.AdjustForUI(angryIcon.transform, transform, new Vector2(25, 30));
		angryIcon.transform.SetParent(GameObject.Find ("DarkScreenLayer2").transform);
	}

	//歩いているキャラを削除
	public void OnDestroy()
	{
		// Removes this character's model from the shared view.
		if(unitView != null)
			unitView.delCharacter(m_general.unit_data.unit_id);
	}

	//ゲージをアニメーションさせているキャラの経験値ラベルとレベルアップラベルを削除
	public void RemoveLabels()
	{
		if(popupText_exp != null)
			Destroy(popupText_exp.gameObject);

		if(popupText_lvup != null)
			Destroy(popupText_lvup.gameObject);

		if(popupText_mvp != null)
			Destroy(popupText_mvp.gameObject);

		if(angryIcon != null)
			Destroy(angryIcon.gameObject);

		expGaugeBase.gameObject.SetActive(false);

		// Blocks DisplayLevelUp, DisplayExpExpression and non-MVP DisplayPopupText; a tween
		// already running still ends, but its next step returns.
		labelRemoved = true;
	}

	public void Press()
	{
		// Locates the ResultManager by its object name and runs its ChooseAsMvp coroutine on this
		// component.
		StartCoroutine(GameObject.Find ("ResultManager(Clone)").GetComponent<ResultManager>().ChooseAsMvp(m_general.unit_data.unit_id));
	}
}

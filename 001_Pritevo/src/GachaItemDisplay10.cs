/*
 * Plays the results of a multi-item draw, one item at a time. Each item that is a new general or
 * is flagged new gets a full reveal: a large image behind a fading mirror, then its name and
 * description. Any other item just pops into a grid of small tiles. SetItem stores the items and
 * effects and starts showRalmerex, which waits on SpriteStudio effect animations and on white and
 * dark screen fades. Press skips the running animation, hands off to GachaMenu for a new general,
 * or advances through NextGachaInit and _nextStep, which restart showRalmerex for the next index;
 * after the last index the object destroys itself.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using System.Collections.Generic;
using Pritevo.Utility;
using Pritevo.Audio;
using System;
using Debug = Pritevo.Utility.NotEditor.Debug;

public class GachaItemDisplay10 : MonoBehaviour 
{
	/// <summary>
	/// Seconds that SkipGachaAnimation writes into m_timer.
	/// </summary>
	const float timeToResult = 4f;

	[SerializeField]
	GameObject ralmerexImagePrefab;
	/// <summary>
	/// Large image for the item being revealed; it is created once in Awake and re-initialised by
	/// SetRalmerex for each index.
	/// </summary>
	RalmerexImage ralmerexImage;

	[SerializeField]
	GameObject flash_effectPrefab;
	GameObject flash_effect;
	Transform ralmerexImageBase;
	UILabel				itemNameLabel;
	UILabel				itemInstLabel;

	CardImage cardImage;
	
	float wait = 2;				// あんまり意味はないんだけど待つ時間
	float animSeed = 0;			// はるにゃのアニメのシード

	/// <summary>
	/// Set once the current item's reveal has finished; Press advances when it is true and skips
	/// when it is false.
	/// </summary>
	bool expressionIsDone = false;

	bool endWhiteOut = false;

	[SerializeField]
	GameObject darkScreenPrefab;
	DarkScreen _darkScreen;
	
	[SerializeField]
	GameObject whiteScreenPrefab;
	UITexture _whiteScreen;
	
	GameObject m_effect_gachaOpen;
	/// <summary>
	/// Entries 0 and 1 are shared opening effects, and item k's own effect sits at k + 2, so this
	/// list is two longer than the item list.
	/// </summary>
	List<GameObject> m_effect_gachaResult;
	private float m_timer = 0f;				// 演出の経過時間
	bool skipped = false;

	SpriteRenderer gacha_bg;
	Transform bg_base;

	[SerializeField]
	SpriteRenderer mirrorImagePrefab;
	SpriteRenderer mirrorImage;

	[SerializeField]
	Sprite bg_room;
	[SerializeField]
	Sprite bg_gachaHome;
	
	[SerializeField]
	Sprite[] mirrorSprites;

	[HideInInspector]
	public List<int> isItemsNew = new List<int>();

	List<Item> _item = new List<Item>();

	/// <summary>
	/// Indexes _item directly, so callers must keep currentItemIndex inside the list.
	/// </summary>
	public Item mItem { get { return _item[currentItemIndex]; } }


	public int currentItemIndex = 0;

	/// <summary>
	/// Delays from the start of playSound for the first item's three sounds; the later waits use
	/// the differences, 1.5 s and 2.1 s.
	/// </summary>
	float[] seWait = { 1.7f, 3.2f, 5.3f };
	bool[]  sePlayed = new bool[3];

	/// <summary>
	/// Parallel to _item; a non-null entry marks an item that yields a new general.
	/// </summary>
	List<General> NewGenerals = new List<General>();
	
	GameObject ralmerexImages;
	/// <summary>
	/// Small grid tiles, one per item in the same order; SetVisible shows only those whose index is
	/// already passed.
	/// </summary>
	List<RalmerexImage> ralmerexList = new List<RalmerexImage>();
  GameObject darkScreenLayer3;

	GameObject maskLayer;
	GachaMenu gachaMenu;

	GameObject statusLayer;
	GameObject tabBG;

	GameObject BG;

	/// <summary>
	/// Looks up child and scene objects by name, hides the labels and card, and creates the large
	/// image, dark screen and mirror that every later step reuses.
	/// </summary>
	private void Awake()
	{
		ralmerexImageBase  = transform.FindChild("RalmerexImageBase").transform;
		ralmerexImages = transform.Find("RalmerexImages").gameObject;

		itemNameLabel      = transform.FindChild("ItemName").GetComponent<UILabel>();
		itemNameLabel.alpha = 0;
		itemNameLabel.enabled = false;
		itemInstLabel      = transform.FindChild("ItemInst").GetComponent<UILabel>();
		itemInstLabel.alpha = 0;
		itemInstLabel.enabled = false;

		cardImage = transform.FindChild("CardImage").GetComponent<CardImage>();
		cardImage.alpha = 0;

		ralmerexImage = Instantiate(ralmerexImagePrefab).GetComponent<RalmerexImage>();
		GameManager.AdjustForUI(ralmerexImage.transform, ralmerexImageBase.transform, Vector3.zero, Vector3.zero);
		ralmerexImage.SetTransparency(0f);
		
		_darkScreen = Instantiate(darkScreenPrefab).GetComponent<DarkScreen>();
		BoxCollider __col = _darkScreen.GetComponent<BoxCollider>();
		__col.enabled = false;
		// The dark screen goes under DarkScreenLayer3 at scale 100, the same placement later used
		// for the white screen and the closing dark screen.
		GameManager.AdjustForUI(_darkScreen.transform, GameObject.Find("DarkScreenLayer3").transform, Vector3.zero, Vector3.one * 100);
		
		gacha_bg = GameObject.Find("BGImageGacha").GetComponent<SpriteRenderer>();
		bg_base  = gacha_bg.transform.parent;
		mirrorImage  = Instantiate(mirrorImagePrefab).GetComponent<SpriteRenderer>();
		mirrorImage.transform.SetParent(bg_base);
		// The mirror shares the background's parent and sits one unit along Vector3.back from it.
		mirrorImage.transform.localPosition = gacha_bg.transform.localPosition + Vector3.back;

		gachaMenu = GameObject.Find("GachaMenu").GetComponent<GachaMenu>();

		GameObject __objUIRoot = GameObject.Find("UI Root");
		statusLayer = __objUIRoot.transform.FindChild("StatusLayer").gameObject;
		tabBG = __objUIRoot.transform.FindChild("TabBG").gameObject;
	}

	/// <summary>
	/// Prepares the item at currentItemIndex by filling the labels and picking the mirror sprite,
	/// and hides the large image, mirror and card until showRalmerex brings them back.
	/// </summary>
	void SetRalmerex()
	{
		itemNameLabel.text = mItem.name;
		itemInstLabel.text = mItem.mdItem.description;

		int __rarity = mItem.mdItem.rarity;
		// Rarity 5 picks sprite 2, rarity 4 picks sprite 0 and any other rarity picks sprite 1, so
		// mirrorSprites needs at least three entries.
		int __mirrorSpriteIndex = (__rarity == 5? 2: (__rarity == 4? 0: 1));
		mirrorImage.sprite = mirrorSprites[__mirrorSpriteIndex];
		mirrorImage.gameObject.SetActive(false);

		mirrorImage.color = new Color(1, 1, 1, 1f);

		ralmerexImage.gameObject.SetActive(false);
		
		cardImage.gameObject.SetActive(false);
		
		ralmerexImage.Init(mItem.mdItem);
		ralmerexImage.gameObject.SetActive(false);
		
		ralmerexImage.SetTransparency(0f);

		// A null entry logs as "Old"; NewGenerals must hold an entry for this index or the lookup
		// throws.
		Debug.Log("withNewGeneral : " + (NewGenerals[currentItemIndex] != null? NewGenerals[currentItemIndex].ToString(): "Old"));
	}

	/// <summary>
	/// The effect list must already hold the two shared effects plus one per item, because
	/// showRalmerex indexes it at currentItemIndex + 2.
	/// </summary>
	public void SetItem(List<Item> item, int mirror_grade, List<General> NewGenerals, GameObject effect_gachaOpen, List<GameObject> effect_gachaResult)
	{
		_item = item;
		currentItemIndex = 0;
		this.NewGenerals = NewGenerals;
		SetRalmerex();		
		
		
		m_effect_gachaOpen   = effect_gachaOpen;
		m_effect_gachaResult = effect_gachaResult;

		// Tiles are 128 units apart in rows at y 85, 0 and -85: indices 0–3 span x -192 to 192,
		// indices 4–6 sit at -128, 0 and 128, and index 7 onward restarts at -192; for example,
		// index 9 lands at (64, -85).
		int i = 0;
		foreach ( var mItem in _item )
		{
			RalmerexImage ralmerexImage = Instantiate(ralmerexImagePrefab).GetComponent<RalmerexImage>();
			ralmerexImage.gameObject.SetActive(false);
      ralmerexImage.Init(mItem.mdItem);
      ralmerexImage.bg_alpha = 1f;
      ralmerexList.Add(ralmerexImage);
			if (i < 4)
			{
				GameManager.AdjustForUI(ralmerexImage.transform,ralmerexImages.transform, new Vector3(-192+(i*128), 85, 0), Vector3.one * 1);
			}
			else if (i < 7)
			{
				GameManager.AdjustForUI(ralmerexImage.transform,ralmerexImages.transform, new Vector3(-128 + ((i-4) * 128), 0 , 0), Vector3.one * 1);
			}
			else
			{
				GameManager.AdjustForUI(ralmerexImage.transform,ralmerexImages.transform, new Vector3(-192 +((i-7)*128), -85, 0), Vector3.one * 1);
      }
			i++;
		}
		// The handle is kept so _nextStep can stop this run before starting the next one.
		_showRalmerex = StartCoroutine(showRalmerex());
	}

	/// <summary>
	/// The first item plays the door, flash and appear sounds at 1.7, 3.2 and 5.3 s; later items
	/// play only flash and appear, at 2.1 s and 5.8 s.
	/// </summary>
	IEnumerator playSound()
	{
		if (currentItemIndex == 0)
		{
			yield return new WaitForSeconds(seWait[0]);
			AudioManager.Instance.playSE(FileName.se["openDoor"]);

			yield return new WaitForSeconds(seWait[1] - seWait[0]);
			AudioManager.Instance.playSE(FileName.se["flashMirror"]);
	
			yield return new WaitForSeconds(seWait[2] - seWait[1]);
			AudioManager.Instance.playSE(FileName.se["appearChara"]);
		}
		else
		{
			yield return new WaitForSeconds(2.1f);
			AudioManager.Instance.playSE(FileName.se["flashMirror"]);
			yield return new WaitForSeconds(3.7f);
			AudioManager.Instance.playSE(FileName.se["appearChara"]);
		}
	}

	/// <summary>
	/// Runs one item's reveal. The full-reveal branch ends with expressionIsDone set and waits for
	/// Press; the other branch adds the item's grid tile and moves on by itself.
	/// </summary>
	IEnumerator showRalmerex()
	{
		SetMenuEnabled(false);
		//				フラッシュエフェクトが消えるまで待つ
		if ( _whiteScreen != null )
		{
			// Alpha drops by deltaTime each frame, so a white screen at alpha 1 clears in about
			// one second.
			while ( _whiteScreen.alpha > 0 )
			{
				float nextAlpha = Mathf.Max( _whiteScreen.alpha - Time.deltaTime , 0f );
				_whiteScreen.alpha = nextAlpha;
				yield return null;
			}
		}
		//フェードインフェードアウトを始める
		if (NewGenerals[currentItemIndex] != null || isItemsNew[currentItemIndex] == 1)
		{
			expressionIsDone = false;
			bDisableSkip = true;
			StartCoroutine(playSound());
			StartCoroutine(_resultGachStart());
			
			// Waits until the item's effect reaches its last frame or is destroyed;
			// SkipGachaAnimation destroys it, which ends this wait early.
			while (!IsAnimEnd(m_effect_gachaResult[currentItemIndex + 2]))
			{
				yield return null;
			}

			bDisableSkip = false;
			SetVisible(false);

			// The first full reveal swaps the dark screen for a white one; later passes reuse the
			// white screen that _nextStep creates.
			if (!endWhiteOut && _whiteScreen == null && _darkScreen != null)
			{
				Destroy(_darkScreen.gameObject);
				_whiteScreen = Instantiate(whiteScreenPrefab).GetComponent<UITexture>();
				GameManager.AdjustForUI(_whiteScreen.transform, GameObject.Find("DarkScreenLayer3").transform, Vector3.zero, Vector3.one * 100);
				gacha_bg.sprite = bg_room;
			}
			_whiteScreen.alpha = 1;
			SetMenuEnabled(false);
			// Through Unity's destroyed-object equality, this wait ends once the opening effect is
			// destroyed, either by SkipGachaAnimation or by the first item's path in the other
			// branch.
			while ( m_effect_gachaOpen != null )
			{
				yield return null;
			}

			ralmerexImage.gameObject.SetActive(true);
			mirrorImage.gameObject.SetActive(true);

			if ( _whiteScreen != null )
			{
				while ( _whiteScreen.alpha > 0 )
				{
					float nextAlpha = Mathf.Max( _whiteScreen.alpha - Time.deltaTime , 0f );
					_whiteScreen.alpha = nextAlpha;
					yield return null;
				}
			}

			// The bob coroutine's handle is kept so _nextStep and OnDestroy can stop it.
			harunaanim = StartCoroutine(_ralmerexAnim());
			if (ralmerexImage != null)
			{
		        // The background and then the text each rise by deltaTime per frame, so each takes
		        // about one second from zero.
		        while (ralmerexImage.bg_alpha < 1)
		        {
		          float nextAlpha = Mathf.Min(ralmerexImage.bg_alpha + Time.deltaTime, 1);
		          ralmerexImage.bg_alpha = nextAlpha;
		          yield return null;
		        }
		        ralmerexImage.bg_alpha = 1;

		        while (ralmerexImage.textAlpha < 1)
		        {
		          float nextAlpha = Mathf.Min(ralmerexImage.textAlpha + Time.deltaTime, 1);
		          ralmerexImage.textAlpha = nextAlpha;
		          yield return null;
		        }

		        ralmerexImage.textAlpha = 1;
			}

			// At most one flash effect exists at a time; _nextStep and ShowNewGeneralExpression
			// destroy it and clear the field.
			if (flash_effect == null)
			{
				flash_effect = Instantiate(flash_effectPrefab);
				flash_effect.transform.SetParent(GameObject.Find("SS5_View").transform);
			}
			if (mirrorImage != null && ralmerexImage.textAlpha >= 1f)
			{
				// The mirror fades at half speed, about two seconds from full opacity, before the
				// labels are enabled.
				while (mirrorImage.color.a > 0f)
				{
					Color col = mirrorImage.color;
          Color newColor = new Color(col.r, col.g, col.b, col.a - Time.deltaTime / 2f);
          mirrorImage.color = newColor;
					yield return null;
				}
				itemNameLabel.enabled =  true;
				itemInstLabel.enabled =  true;
				itemNameLabel.gameObject.SetActive(true);
				itemInstLabel.gameObject.SetActive(true);
				expressionIsDone = true;
				Debug.LogWarning("expressionIsDone");
				mirrorImage.gameObject.SetActive(false);
			}
			while (itemNameLabel.alpha < 1)
			{
				float nextAlpha = Mathf.Min(itemNameLabel.alpha + Time.deltaTime, 1);
				itemNameLabel.alpha = nextAlpha;
				itemInstLabel.alpha = nextAlpha;
				yield return null;
			}
			
		}
		else
		{
			// Ordinary items skip the big reveal: the large image and labels stay hidden, and
			// Press is blocked until the chain of automatic steps ends.
			expressionIsDone = true;
			bDisableSkip = true;
			gacha_bg.sprite = bg_room;
			ralmerexImage.SetTransparency(0f);
			ralmerexImage.gameObject.SetActive(false);
			if (itemNameLabel != null)
			{
				itemNameLabel.enabled = false;
			}
			if (itemInstLabel != null)
			{
				itemInstLabel.enabled = false;
			}
			// Only the first item plays the shared opening: effect 0 and the opening effect are
			// destroyed after 2.1 s, and then the step waits for effect 1 to finish.
			if (currentItemIndex == 0)
			{
				StartCoroutine(_resultGachStart());
				Destroy(_darkScreen.gameObject);
				SetVisible(true);
				yield return new WaitForSeconds(2.1f);
				Destroy(m_effect_gachaResult[0]);
				Destroy(m_effect_gachaOpen);
				while (!IsAnimEnd(m_effect_gachaResult[1]))
				{
					yield return null;
				}
			}
			if ( _whiteScreen != null )	
			{
				while ( _whiteScreen.alpha > 0 )
				{
					float nextAlpha = Mathf.Max( _whiteScreen.alpha - Time.deltaTime , 0f );
					_whiteScreen.alpha = nextAlpha;
					yield return null;
				}
			}
			Destroy(m_effect_gachaResult[currentItemIndex + 2]);

			StartCoroutine(_ralmerexAppearEffect(currentItemIndex));
			// The index advances here rather than through NextGachaInit, so SetVisible now shows
			// this item's tile and SetFlash is not run.
			currentItemIndex ++;
			SetVisible(true);
			AudioManager.Instance.playSE("SE_1020");

			yield return new WaitForSeconds(.5f);

			// Below 11 the next item starts automatically; at the end skip is re-enabled, so the
			// next Press reaches NextGachaInit and closes the display.
			if (currentItemIndex < 11)
				StartCoroutine(_nextStep());
			else
				bDisableSkip = false;
		}
		
	}
	
	/// <summary>
	/// Called by _resultGachStart after its delay; it positions the shared and per-item effects and
	/// unpauses the ones this item needs.
	/// </summary>
	void StartGachaAnim()
	{
		m_effect_gachaResult[1].transform.localScale = Vector3.one * 0.5f;
		m_effect_gachaResult[1].transform.localPosition = new Vector3(0, 0, -1);

		// With no effect slot for the current index, the method returns here, before the opening
		// effect is moved and effects 0 and 1 are started.
		if (m_effect_gachaResult.Count <= currentItemIndex + 2)
			return;

		if (m_effect_gachaResult != null && m_effect_gachaResult[currentItemIndex+2] != null)
		{
			m_effect_gachaResult[currentItemIndex+2].transform.localPosition = 
				new Vector3(m_effect_gachaResult[currentItemIndex+2].transform.localPosition.x, m_effect_gachaResult[currentItemIndex+2].transform.localPosition.y, -0.1f);
			// Only full-reveal items start and grow their own effect here.
			if (NewGenerals[currentItemIndex] != null || isItemsNew[currentItemIndex] == 1)
			{
				_startAnim(m_effect_gachaResult[currentItemIndex+2].gameObject);
				StartCoroutine(_scaleAnim(m_effect_gachaResult[currentItemIndex+2].gameObject));
			}
		}

		if ( m_effect_gachaOpen != null )
		{
			m_effect_gachaOpen.transform.localPosition = new Vector3(0, 0, 1.5f);
		}
		
		if (currentItemIndex == 0)
		{
			_startAnim(m_effect_gachaResult[0]);	
			_startAnim(m_effect_gachaResult[1]);
		}
	}
	
	/// <summary>
	/// Destroying the opening and item effects lets showRalmerex's wait loops end at once; the
	/// large image is made opaque and the mirror transparent.
	/// </summary>
	void SkipGachaAnimation()
	{
		Debug.LogWarning("Skip gacha animation");
		m_timer = timeToResult;

		// Restarts the bob at phase 2 rather than continuing from the previous value.
		animSeed = wait;
		
		Destroy(m_effect_gachaOpen.gameObject);
		if (currentItemIndex < 11 && m_effect_gachaResult[currentItemIndex+2] != null)
			Destroy(m_effect_gachaResult[currentItemIndex+2].gameObject);
		ralmerexImage.SetTransparency(1f);
		mirrorImage.color = new Color(1, 1, 1, 0);

		skipped = true;
	}
	
	/// <summary>
	/// Below index 11 this fires the mirror flash and starts _nextStep; at the end it closes the
	/// display.
	/// </summary>
	public void NextGachaInit()
	{
		currentItemIndex ++;
		if (currentItemIndex < 11)
		{
			SetFlash();
			StartCoroutine(_nextStep());
		}
		else
		{
			currentItemIndex = 11;
			GameObject darkScreen = GameObject.Find("DarkScreenLayer3");
			// If a dark screen clone is already under the layer, the display closes at once.
			// Otherwise a new dark screen fades out and in over 0.25 s each, and its callback
			// restores the menu and destroys this object.
			Transform __dcl = darkScreen.transform.Find("DarkScreen(Clone)");
			if (__dcl == null)
			{
				_darkScreen = Instantiate(darkScreenPrefab).GetComponent<DarkScreen>();
				GameManager.AdjustForUI(_darkScreen.transform, GameObject.Find("DarkScreenLayer3").transform, Vector3.zero, Vector3.one * 100);
        _darkScreen.FadeOutAndIn(delegate ()
				{
					SetMenuEnabled(true);
					Destroy(this.gameObject);
				}, 0.25f, 0.25f, true);
			}
			else
			{
				SetMenuEnabled(true);
				Destroy(this.gameObject);
			}
		}
	}

	/// <summary>
	/// Passes the current index to GachaMenu and continues with NextGachaInit once its expression
	/// finishes.
	/// </summary>
	void ShowNewGeneralExpression()
	{
		Destroy(flash_effect);
		flash_effect = null;
		var gachaMenu = GameObject.Find("GachaMenu").GetComponent<GachaMenu>();
		gachaMenu.ShowNewGeneralExpression10(currentItemIndex, delegate () 
		{
			NextGachaInit();
		});
	}

	/// <summary>
	/// Does nothing while bDisableSkip is set. Otherwise it skips the running animation, or, once
	/// the reveal is done, shows a new general's expression (also whenever a TutorialSet clone
	/// exists) before advancing.
	/// </summary>
	public void Press()
	{
		Debug.LogWarning("Press: " + this);
		if (bDisableSkip) return;
		if (expressionIsDone)
		{
			if (currentItemIndex < 11)
			{
				if (NewGenerals[currentItemIndex] != null || GameObject.Find("TutorialSet(Clone)") != null)
				{	
					ShowNewGeneralExpression();
				}
				else
				{
					NextGachaInit();
				}
			}
			else
			{
				NextGachaInit();
			}
		}
		else
		{
			SkipGachaAnimation();
		}
	}

	IEnumerator _nextStep()
	{
		gacha_bg.sprite = bg_room;
		// Full-reveal items get a white screen at alpha 0 ready for showRalmerex to flash.
		if (NewGenerals[currentItemIndex] != null || isItemsNew[currentItemIndex] == 1)
		{
			if (_whiteScreen == null)
			{
				_whiteScreen = Instantiate(whiteScreenPrefab).GetComponent<UITexture>();
				GameManager.AdjustForUI(_whiteScreen.transform, GameObject.Find("DarkScreenLayer3").transform, Vector3.zero, Vector3.one * 100);
        _whiteScreen.alpha = 0;
			}
		}
		yield return null;
		Destroy(flash_effect);
		flash_effect = null;
		itemNameLabel.alpha = 0;
		itemInstLabel.alpha = 0;
		// Stopping the previous run keeps two reveals from driving the shared image and labels at
		// once.
		StopCoroutine(_showRalmerex);
		SetVisible(true);
		SetRalmerex();
		if (harunaanim != null)
			StopCoroutine(harunaanim);
		_showRalmerex = StartCoroutine(showRalmerex());
	}
	
  /// <summary>
  /// Destroys the objects this display created outside its own hierarchy, restores the gacha home
  /// background and plays the default BGM.
  /// </summary>
  public void OnDestroy()
  {
		if (flash_effect != null)
		{
			Destroy(flash_effect.gameObject);
		}
		if (mirrorImage != null)
		{
			Destroy(mirrorImage.gameObject);
		}
		if (NewGenerals != null)
		{
			gacha_bg.sprite = bg_gachaHome;
		}
		if (harunaanim != null)
			StopCoroutine(harunaanim);

		if (_whiteScreen != null)
			Destroy(_whiteScreen.gameObject);
		
		foreach ( var effect in m_effect_gachaResult )
		{
			if (effect != null)
				Destroy(effect.gameObject);
		}
	
		AudioManager.Instance.playBGM(FileName.bgm["default"]);
  }

	// アニメーションが終了しているかどうかを確認する
	private bool IsAnimEnd( GameObject obj )
	{
		if(obj == null) {
			return true;
		}
		Script_SpriteStudio_PartsRoot psr =  obj.GetComponentInChildren<Script_SpriteStudio_PartsRoot>( true );
		
		if( psr != null )
		{
			if (psr.FrameNoNow >= psr.FrameNoEnd)
				return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Does nothing for a null object or when no SpriteStudio root is found.
	/// </summary>
	void _startAnim(GameObject obj)
	{
		if ( obj == null ) return;

		Script_SpriteStudio_PartsRoot psr = obj.GetComponentInChildren<Script_SpriteStudio_PartsRoot>();
		if ( psr != null )
		{
			psr.AnimationPause( false );
		}
	}

	/// <summary>
	/// After 1.5 s (wait − 0.5) the scale grows by 1.2× each frame, at least once, until x reaches
	/// 0.5; from 0.3 it goes 0.36, 0.432, 0.518 and stops. It ends early if the target is
	/// destroyed.
	/// </summary>
	IEnumerator _scaleAnim(GameObject target)
	{
		yield return new WaitForSeconds(wait-0.5f);

		if (target == null) yield break;
		do
		{
			target.transform.localScale = target.transform.localScale*1.2f;
			yield return null;

			if (target == null) yield break;
		}
		while(target.transform.localScale.x < 0.5f);
	}

	/// <summary>
	/// showRalmerex hides the status layer and tab background, and NextGachaInit shows them again
	/// when closing.
	/// </summary>
	void SetMenuEnabled(bool enabled)
	{
		statusLayer.SetActive(enabled);
		tabBG.SetActive(enabled);
	}

	/// <summary>
	/// Shows or hides every remaining effect but only the tiles whose index is below
	/// currentItemIndex; the card image takes the opposite state, and both labels become
	/// transparent.
	/// </summary>
	void SetVisible(bool bvisible)
	{
		foreach ( var effect in m_effect_gachaResult )
		{
			if (effect == null)
				continue;
			effect.SetActive(bvisible);
		}

		int i = 0;
		foreach ( var harunaimage in ralmerexList)
		{
			if(harunaimage == null)
				continue;
			if (currentItemIndex > i)
				harunaimage.gameObject.SetActive(bvisible);
			i++;
		}
		cardImage.gameObject.SetActive(!bvisible);
		
		itemNameLabel.alpha = 0;
		itemInstLabel.alpha = 0;
	}

	/// <summary>
	/// Starts the named animation at startframe and pauses it at once, so _startAnim decides when
	/// it actually runs.
	/// </summary>
	void SetMirrorAnim( string animeLabel, GameObject obj, int startframe=0)
	{
		Script_SpriteStudio_PartsRoot psr =  obj.GetComponentInChildren<Script_SpriteStudio_PartsRoot>( true );
		if( psr != null )
		{
			int		animeIndexNo		=	psr.AnimationGetIndexNo( animeLabel );
			psr.AnimationPlay( animeIndexNo, 1, -1, 0.0f, Script_SpriteStudio_PartsRoot.PlayStyle.NO_CHANGE, string.Empty, startframe, string.Empty, int.MaxValue );
			psr.AnimationPause( true );
		}
	}

	/// <summary>
	/// After the delay (2.1 s by default) the white screen is cleared and StartGachaAnim starts the
	/// effects.
	/// </summary>
	IEnumerator _resultGachStart(float time=2.1f)
	{
		yield return new WaitForSeconds(time);
		if (_whiteScreen != null)
			_whiteScreen.alpha = 0;
		
		StartGachaAnim();
	}
	/// <summary>
	/// Moves the image 5 units up and down, one cycle per 2π of animSeed; it loops forever, so it
	/// only stops through its handle.
	/// </summary>
	IEnumerator _ralmerexAnim()
	{	
		while(true)
		{
			animSeed += Time.deltaTime;
			if(ralmerexImage != null)
			{
				float posY = Mathf.Sin(animSeed) * 5f;
				ralmerexImage.transform.localPosition = Vector3.up * posY;
			}
			yield return null;
		}
	}

	/// <summary>
	/// Pops a grid tile in from scale 1.5, shrinking it by 0.95 each frame; 1.5 × 0.95^8 ≈ 0.995,
	/// so the loop runs 8 frames.
	/// </summary>
	IEnumerator _ralmerexAppearEffect(int index)
	{
		RalmerexImage target = ralmerexList[index];
		if (target == null) yield break;
    UISprite[] spr = target.GetComponentsInChildren<UISprite>();
    float alpha = 0;
    target.transform.localScale = Vector3.one * 1.5f;


    target.SetTransparency(alpha);
    while (target.transform.localScale.x > 1f)
		{
		 	
			yield return null;
			if (target == null) yield break;
			target.transform.localScale = target.transform.localScale * 0.95f;
      target.SetTransparency(alpha);
      // While the scale is above 1, a clamps to 1, so the computed alpha stays 0 during the shrink
      // and the tile turns opaque only after the loop.
      float a = Mathf.Min(1f, target.transform.localScale.x);
      alpha = Mathf.Lerp(0f, 1f, (1f - a) / 1f);
    }
		target.transform.localScale = Vector3.one;
    target.SetTransparency(1f);
  }
  Coroutine harunaanim;
  /// <summary>
  /// When true, Press returns without doing anything.
  /// </summary>
  bool bDisableSkip;
  Coroutine _showRalmerex;
	/// <summary>
	/// Replays the mirror flash on shared effect 1 from frame 2 before the next item starts.
	/// </summary>
	void SetFlash()
	{
		SetMirrorAnim("gacha_mirror_flash", m_effect_gachaResult[1], 2);
		_startAnim(m_effect_gachaResult[1]);
	}
}

/*
 * Plays the result presentation of an eleven-item armor draw, item 0 to item 10 in turn, then lets
 * the player open each item's detail or close the whole view. Start caches scene objects, prepares
 * the eleven card slots, and launches ShowExpression along with a delayed StartGachaAnim and a
 * timed sound coroutine. ShowExpression presents the item at currentItemIndex, advances the index
 * and starts a new copy of itself. For each item it uses IsSkip to choose between a full
 * presentation and a short one. The items, isItemsNew and m_effect_gachaResult lists and the item
 * field must be assigned before Start runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Pritevo.Utility;
using Pritevo.Audio;

public class NewArmorExpression10 : MonoBehaviour
{
	[HideInInspector]
	public Item item;
	/// <summary>
	/// One entry per drawn item, indexed 0 to 10. Start and the last presentation read up to index
	/// 10, so at least eleven entries are expected.
	/// </summary>
	[HideInInspector]
	public List<Item> items;
	/// <summary>
	/// Parallel to items. A value of 1 marks the item at the same index as newly obtained, and any
	/// other value counts as not new.
	/// </summary>
	[HideInInspector]
	public List<int> isItemsNew;

	/// ガチャ演出（10連専用で手前に出る、前の演出から移行してくる）
	[HideInInspector]
	public GameObject effect_gachaOpen;
	/// <summary>
	/// Entry 0 is the door effect and entry 1 is the central magic circle. The result effect for
	/// item i sits at i + 2, so item 10 uses entry 12.
	/// </summary>
	[HideInInspector]
	public List<GameObject> m_effect_gachaResult;

	[SerializeField]
	private GameObject itemDetailWindowPrefab;
	private ItemDetailWindow itemDetailWindow;

	[SerializeField]
	private GameObject darkScreenPrefab;
	private DarkScreen darkScreen;

	[SerializeField]
	private GameObject whiteScreenPrefab;
	private UITexture whiteScreen;

	[SerializeField]
	private GameObject effectNewArmorPrefab;
	[SerializeField]
	private GameObject effectArmorPrefab;
	private GameObject effectArmor;

	private Script_SpriteStudio_DrawManagerView ss5View;

	private CardImage cardImage;

	/// <summary>
	/// Card slot objects for items 0 to 10, read by index in Start.
	/// </summary>
	[SerializeField]
	private List<GameObject> cardImages;

	/// レアリティ演出用プレハブ
	[SerializeField]
	public GameObject RarityPrefab;
	/// レアリティ表示用オブジェクト
	public GameObject RarityBase;
	private RarityExpression rarity;

	private UILabel itemNameLabel;
	private UILabel itemInstLabel;
	private GameObject darkScreenLayer3;
	private GameObject maskLayer;
	private GachaMenu gachaMenu;
	private GameObject statusLayer;
	private GameObject tabBG;
	private GameObject BG;
	private GameObject cardImagesBase;
	/// <summary>
	/// Becomes true only after the last item's presentation. It gates both OnNext closing the view
	/// and the detail buttons, and ShowItemDetail clears it while a detail window is open.
	/// </summary>
	private bool detail_enable;
	/// <summary>
	/// The latest sound and presentation coroutines are kept so OnNext can stop them.
	/// </summary>
	private IEnumerator playSound;
	private IEnumerator showExpression;

	/// <summary>
	/// Index of the item being presented. It runs from 0 to 10 and is set to 11 at the end so that
	/// SetVisibleAppearCard covers all eleven cards.
	/// </summary>
	public int currentItemIndex;
	/// <summary>
	/// True while the current full presentation may be fast-forwarded by OnNext.
	/// </summary>
	private bool _skipOk;

	void Start ()
	{
		// These lookups by name assume the objects exist in the scene and under this object.
		ss5View = GameObject.Find("SS5_View").GetComponent<Script_SpriteStudio_DrawManagerView>();

		cardImage = transform.FindChild("CardImage").GetComponent<CardImage>();
		cardImage.alpha = 0;

		itemNameLabel = transform.FindChild("ItemName").GetComponent<UILabel>();
		itemNameLabel.alpha = 0;
		itemInstLabel = transform.FindChild("ItemInst").GetComponent<UILabel>();
		itemInstLabel.alpha = 0;

		darkScreenLayer3 = GameObject.Find("DarkScreenLayer3");
		maskLayer = GameObject.Find("MaskLayer");
		gachaMenu = GameObject.Find("GachaMenu").GetComponent<GachaMenu>();

		var uiRoot = GameObject.Find("UI Root");
		statusLayer = uiRoot.transform.FindChild("StatusLayer").gameObject;
		tabBG = uiRoot.transform.FindChild("TabBG").gameObject;

		BG = transform.Find("BG").gameObject;
		BG.SetActive(false);
		cardImagesBase = transform.Find("CardImages").gameObject;

		detail_enable = false;
		// ShowExpression runs synchronously up to its first yield here, so the menu is hidden
		// before the rest of Start executes. _resultGachStart then starts the door animation after
		// its default 2.1 seconds.
		showExpression = ShowExpression();
		StartCoroutine(showExpression);
		StartCoroutine(_resultGachStart());
		// IsSkip reads item, so item must already be set. When IsSkip is true, the background is
		// shown at once and only the door sound plays; otherwise all three timed sounds play.
		if (IsSkip())
		{
			BG.SetActive(true);
			playSound = PlaySoundStart();
			StartCoroutine(playSound);
		}
		else
		{
			playSound = PlaySound();
			StartCoroutine( playSound );
		}

		//--- メッシュの表示設定
		for (int i = 0; i < 11; ++i)
		{		
			var cardImageRoot = cardImages [i];
			if (cardImageRoot != null)
			{
				var cardImage = cardImageRoot.GetComponent<CardImage>();
				if (items[i] != null)
				{
					cardImage.cardName = items[i].imageName;
					cardImage.gameObject.SetActive(false);
					bool isNew = (isItemsNew[i] == 1)? true: false;
					Transform newObj = cardImage.transform.Find("New");
					newObj.gameObject.SetActive(isNew);
				}
			}
		}
	}

	// 現在のアイテムインデックスの新記録フラグ
	private bool isNewItem
	{
		get
		{
			// Indices past the end of isItemsNew, such as 11 after the last item, count as not new
			// instead of throwing.
			if (isItemsNew.Count <= currentItemIndex)
			{
				return false;
			}
			return isItemsNew[currentItemIndex] == 1;
		}
	}

	// 演出開始時の音はコルーチンでタイミングを調整して再生
	private IEnumerator PlaySound()
	{
		// 扉が開く直前
		yield return new WaitForSeconds( 1.7f );
		// The delays add up, so the door sound plays at 1.7 s, the mirror flash at 3.2 s and the
		// character sound at 5.3 s after the coroutine starts.
		AudioManager.Instance.playSE(FileName.se["openDoor"]);

		// 花が出現する直前
		yield return new WaitForSeconds( 1.5f );
		AudioManager.Instance.playSE(FileName.se["flashMirror"]);

		// 花が開く直前
		yield return new WaitForSeconds( 2.1f );
		AudioManager.Instance.playSE(FileName.se["appearChara"]);
		yield return null;
	}

	/// レアリティ4以上で新規防具時のみはコルーチンでStart時に音を再生
	private IEnumerator PlaySoundStart()
	{
		// 扉が開く直前
		yield return new WaitForSeconds(1.7f);
		AudioManager.Instance.playSE(FileName.se["openDoor"]);
	}

	// 演出開始時の音はコルーチンでタイミングを調整して再生
	private IEnumerator PlaySound2()
	{
		// 花が出現する直前
		yield return new WaitForSeconds( 1.5f );
		// These are the same two sounds as the second half of PlaySound, timed from this
		// coroutine's own start: 1.5 s and 3.6 s.
		AudioManager.Instance.playSE(FileName.se["flashMirror"]);

		// 花が開く直前
		yield return new WaitForSeconds( 2.1f );
		AudioManager.Instance.playSE(FileName.se["appearChara"]);
		yield return null;
	}

	/// <summary>
	/// Hides or restores the menu background, status layer and tab background together. It is
	/// called with false when a presentation starts and with true from OnDisable.
	/// </summary>
	private void SetMenuEnabled(bool enabled)
	{
		gachaMenu.SetBG(enabled);
		statusLayer.SetActive(enabled);
		tabBG.SetActive(enabled);
	}

	/// <summary>
	/// Each run covers the item at currentItemIndex, then increments the index and starts a new
	/// run, so the eleven items form a chain of coroutines rather than a loop. The branch is picked
	/// per item because IsSkip depends on the current item.
	/// </summary>
	private IEnumerator ShowExpression()
	{
		Debug.LogWarning("防具ガチャ演出開始");

		SetMenuEnabled(false);
		SetVisible(true);
		// Full presentation, taken only for new items of rarity 4 or more.
		if (!IsSkip())
		{
			if (RarityBase != null)
			{
				// Any rarity object left from the previous item is replaced by a fresh instance.
				Destroy(RarityBase);
			}

			RarityBase = GameObject.Instantiate(RarityPrefab) as GameObject;
			RarityBase.transform.SetParent(transform);
			RarityBase.transform.localPosition = new Vector3( 0.0f, -79.0f, 0.0f );
			RarityBase.transform.localScale = Vector3.one;
			RarityBase.layer = LayerMask.NameToLayer("UI");
			RarityBase.name = "Rarity";
			rarity = RarityBase.GetComponent<RarityExpression>();

			yield return null;
			yield return null;

			if (whiteScreen != null)
			{
				whiteScreen.alpha = 0;
			}
			// Falls back to a fixed item id when no item was assigned.
			if (item == null)
			{
				item = new Item(1158);
			}

			Debug.LogWarningFormat("防具ガチャ: {0}, {1}, {2}, {3}", this.isNewItem, item.imageName, item.name, item.mdItem.description);

			cardImage.cardName = item.imageName;

			cardImage.alpha = 0;
			itemNameLabel.text = item.name;
			itemInstLabel.text = item.mdItem.description;
			itemNameLabel.alpha = 0;
			itemInstLabel.alpha = 0;

			// effect_gachaResult が再生し終わるまで待つ（ここが無いとリザルトが出る前に演出が始まる）
			while (!IsAnimEnd(m_effect_gachaResult[currentItemIndex + 2]))
			{
				yield return null;
			}
			// From this point OnNext may raise Time.timeScale to fast-forward, and later steps set
			// it back to 1.
			_skipOk = true;

			SetVisible(false);
			//カードの画像を一旦消す
			SetVisibleAppearCard(false);

			if (whiteScreen == null)
			{
				whiteScreen = NGUITools.AddChild(maskLayer.gameObject, whiteScreenPrefab).GetComponent<UITexture>();
			}

			whiteScreen.alpha = 1;

			// Fades from 1 to 0 by Time.deltaTime per frame, which takes about one second at
			// normal time scale.
			while (whiteScreen.alpha > 0)	// 魔法陣一点小演出
			{
				var newWhiteAlpha = Mathf.Max(whiteScreen.alpha - Time.deltaTime, 0);
				whiteScreen.alpha = newWhiteAlpha;
				yield return null;
			}

			// New items get the new-armor effect and others get the regular one, both at half
			// scale under the sprite view.
			if (isNewItem)
			{
				effectArmor = NGUITools.AddChild(ss5View.gameObject, effectNewArmorPrefab);
			} 
			else
			{
				effectArmor = NGUITools.AddChild(ss5View.gameObject, effectArmorPrefab);
			}
			effectArmor.transform.localScale = Vector3.one * 0.5f;

			//---カードの画像を表示する

			if( item.rarity < 1 || item.rarity > 5 )
			{
				// An out-of-range rarity is only logged, and the rarity display is still set with
				// that value.
				UnityEngine.Debug.LogError( "レアリティが不正です。: " + item.rarity );
			}

			rarity.gameObject.SetActive( true );
			rarity.SetRarity( item.rarity );

			rarity.Play();

			yield return null;

			// 装備演出でアニメ終わるまでは次の演出に進ませない
			Debug.LogFormat("effect_armor: {0}, {1}", this.effectArmor , this.effectArmor.transform.childCount);
			var part = this.effectArmor.transform.GetComponentInChildren<Script_SpriteStudio_PartsRoot>();
			// The armor effect animation is set to play once.
			part.PlayTimes = 1;
			Debug.LogFormat("effect_armor: {0}, {1}, {2}, {3}", part.waitTime, part.FrameNoEnd, part.PlayTimes, part.RateTimePlay);
			yield return new WaitForSeconds(1.0f);

			while (cardImage.alpha < 1) // 装備演出でアニメ中にカード画像の表示
			{
				// The card and both labels share one alpha, which reaches 1 after about one
				// second.
				var newCardAlpha = Mathf.Min(cardImage.alpha + Time.deltaTime, 1);
				cardImage.alpha = newCardAlpha;
				itemNameLabel.alpha = newCardAlpha;
				itemInstLabel.alpha = newCardAlpha;
				yield return null;
			}
			// Restores normal speed in case OnNext fast-forwarded the steps above.
			Time.timeScale = 1.0f;
			yield return new WaitForSeconds(1.0f);

			// After item 10 the chain ends. All eleven cards are shown, and two seconds later the
			// detail buttons and the OnNext close are enabled.
			if (currentItemIndex >= 10)
			{
				Debug.LogWarning("防具ガチャ演出終了");
				SetVisible(true);
				SetFlash();
				// Setting 11 makes SetVisibleAppearCard show cards 0 to 10.
				currentItemIndex = 11;
				SetVisibleAppearCard(true);//カードを表示
				yield return null;
				yield return null;
				yield return null;

				whiteScreen.alpha = 0;

				yield return new WaitForSeconds(2.0f);
				detail_enable = true;
				Time.timeScale = 1.0f;
				yield break;
			}

			whiteScreen.alpha = 0;
			while (whiteScreen.alpha < 1) // カード画像が非表示になって魔法陣を出す
			{
				var newWihteAlpha = Mathf.Min(whiteScreen.alpha + Time.deltaTime, 1);
				whiteScreen.alpha = newWihteAlpha;
				yield return null;
			}

			Time.timeScale = 1.0f;
			if (effectArmor != null)
			{
				NGUITools.Destroy(effectArmor.gameObject);
			}
			// The index advances before the next run starts, so that run presents
			// items[currentItemIndex]. SetVisibleAppearCard then shows every card before it,
			// including the one just presented.
			currentItemIndex ++;
			item = items[currentItemIndex];

			SetVisible(true);
			SetFlash();
			SetVisibleAppearCard(true);
			// Fast-forwarding is blocked again until the next item's result effect has finished.
			_skipOk = false;

			if (!IsSkip())
			{
				StartCoroutine(this.PlaySound2());
			}

			// t次のアイテムの演出開始
			StartCoroutine(ShowExpression());

			// リザルト結果でガチャスタートタイミング
			StartCoroutine(_resultGachStart(1.5f));
		}
		else  //unit get演出を抜いて直接10連。effect3、effect5を8の後に流す　section8
		{
			// Short path for the last item: its result effect is removed, its card plays the
			// appear effect, all cards are shown, and detail access opens two seconds later.
			if (currentItemIndex >= 10)
			{
				Debug.LogWarning("防具ガチャ演出終了");

				Destroy(this.m_effect_gachaResult[currentItemIndex + 2]);	// 最後のアイテムのリザルトエフェクトを削除

				StartCoroutine(_cardAppearEffect(currentItemIndex));	// 新キャラ時演出と同じタイミング

				SingletonMonoBehaviour<AudioManager>.Instance.playSE("SE_1020");

				SetVisible(true);
				currentItemIndex = 11;	// 終了時は重複表示を防止する
				SetVisibleAppearCard(true);	// 最後のアイテムは魔法陣演出開始直前に表示
				yield return null;
				yield return null;
				yield return null;
				if (whiteScreen != null)
				{
					whiteScreen.alpha = 0;
				}

				yield return new WaitForSeconds(2.0f);
				detail_enable = true;
				Time.timeScale = 1.0f;
				yield break;
			}

			// Only the first item waits for the door. It waits 2.1 s, matching the default delay
			// of _resultGachStart, then destroys both door effects and waits for the magic circle
			// animation to finish.
			if (currentItemIndex == 0)
			{
				SetVisible(true);
				yield return new WaitForSeconds(2.1f);
				Destroy(this.m_effect_gachaResult[0]);	// 扉エフェクトを削除
				Destroy(this.effect_gachaOpen);			// 手前の扉を削除

				// 演出でアニメ終わるまでは次の演出に進ませない (魔法陣一点放射アニメ終了まで待機)
				while (!IsAnimEnd(this.m_effect_gachaResult[1]))
				{
					yield return null;
				}
			}

			if (whiteScreen != null)
			{
				while (whiteScreen.alpha > 0)	// 魔法陣ゆらゆら演出
				{
					var newWhiteAlpha = Mathf.Max(whiteScreen.alpha - Time.deltaTime, 0);
					whiteScreen.alpha = newWhiteAlpha;
					yield return null;
				}
			}

			// The current item's result effect is removed and its card slot animates in, while the
			// next item's setup begins.
			Destroy(this.m_effect_gachaResult[currentItemIndex + 2]);	// リザルトエフェクトを削除

			StartCoroutine(_cardAppearEffect(currentItemIndex));	// 新キャラ時演出とほぼ同じ

			// 次回の呼び出し
			currentItemIndex ++;	// インデックスを次のアイテムに
			item = items[currentItemIndex];	// 次のアイテムを持っておく
			SetVisible(true);
			SetVisibleAppearCard(true);

			SingletonMonoBehaviour<AudioManager>.Instance.playSE("SE_1020");
			// The next run starts half a second after this card's appear effect begins, and it is
			// stored so OnNext can stop the newest run.
			yield return new WaitForSeconds(0.5f);

			// 次のアイテムの演出開始 (NewArmorExpression10.csを再度指定)
			showExpression = ShowExpression();
			StartCoroutine(showExpression);

			// リザルト結果でガチャスタートタイミング
			if (!IsSkip())
			{
				// Here IsSkip already reads the advanced item, so the sounds and the 1.5 s delayed
				// door animation start only if that next item gets the full presentation.
				playSound = PlaySound2();
				StartCoroutine(playSound);
				StartCoroutine(_resultGachStart( 1.5f ));
			}
		}

		yield return null;
	}

	/// <summary>
	/// Tap handler. Once the presentation is over, it stops the stored coroutines and closes the
	/// view. Before that, it fast-forwards at 100 times speed, but only while _skipOk is set.
	/// </summary>
	public void OnNext()
	{
		Debug.LogFormat("OnNext: {0}", detail_enable);

		if (detail_enable)
		{
			// 演出を止める
			StopCoroutine(this.playSound);
			StopCoroutine(this.showExpression);

			// 演出最後の説明
			OnClose();
		}
		else if (_skipOk)
		{
			Time.timeScale = 100.0f;
		}
	}

	#region Callbacks of buttons, called from UIButton

	/// <summary>
	/// Buttons 1 to 11 open the detail of items 0 to 10.
	/// </summary>
	public void OnItemDetail1()
	{
		ShowItemDetail(0);
	}

	public void OnItemDetail2()
	{
		ShowItemDetail(1);
	}
	
	public void OnItemDetail3()
	{
		ShowItemDetail(2);
	}
	
	public void OnItemDetail4()
	{
		ShowItemDetail (3);
	}
	
	public void OnItemDetail5()
	{
		ShowItemDetail (4);
	}
	
	public void OnItemDetail6()
	{
		ShowItemDetail(5);
	}
	
	public void OnItemDetail7()
	{
		ShowItemDetail(6);
	}
	
	public void OnItemDetail8()
	{
		ShowItemDetail(7);
	}
	
	public void OnItemDetail9()
	{
		ShowItemDetail(8);
	}
	
	public void OnItemDetail10()
	{
		ShowItemDetail(9);
	}
	
	public void OnItemDetail11()
	{
		ShowItemDetail(10);
	}

	#endregion Callbacks of buttons

	/// <summary>
	/// Opens one detail window at a time. detail_enable is cleared here and set back only by the
	/// window's Back button, so the other buttons and OnNext do nothing meanwhile.
	/// </summary>
	void ShowItemDetail(int index)
	{
		if (!detail_enable)
		{
			return;
		}

		Debug.LogFormat("ShowItemDetail: {0}", detail_enable);

		detail_enable = false;

		SingletonMonoBehaviour<AudioManager>.Instance.playSE(FileName.se["accept"]);

		itemDetailWindow = NGUITools.AddChild(darkScreenLayer3.gameObject, itemDetailWindowPrefab).GetComponent<ItemDetailWindow>();
		itemDetailWindow.UpdateStatus(items[index], "default");

		UIButton button = itemDetailWindow.transform.FindChild("ButtonSet/Back/Button").GetComponent<UIButton>();
		EventDelegate.Add(button.onClick, () =>
		                  {
							detail_enable = true;
						});
	}

	/// <summary>
	/// Destroying the object triggers OnDisable, which removes the spawned effects and restores the
	/// menu.
	/// </summary>
	void OnClose()
	{
		// 念のため
		Time.timeScale = 1.0f;

		Debug.Log("OnClose: " + this);

		Destroy(gameObject);//ガチャ演出を消す(newg後で消えない原因なので、SetActive(false)もしくは、Destroy())

		// BGM再生
		AudioManager.Instance.playBGM(FileName.bgm["default"]);
	}

	/// <summary>
	/// Destroys the screens and effect this component created, plus entry 1 of
	/// m_effect_gachaResult, then restores the menu layers.
	/// </summary>
	void OnDisable()
	{
		Debug.Log("OnDisable: " + this);

		if (effectArmor != null)
		{
			NGUITools.Destroy(effectArmor.gameObject);
		}
		if (darkScreen != null)
		{
			NGUITools.Destroy(darkScreen.gameObject);
		}
		if (whiteScreen != null)
		{
			NGUITools.Destroy(whiteScreen.gameObject);
		}
		// 高性能Androidは魔法陣一点放射の演出がスルーされるので、削除する
		Destroy(m_effect_gachaResult[1]);

		SetMenuEnabled(true);
	}

	/// <summary>
	/// Waits the given delay (2.1 s from Start, 1.5 s for each later full presentation), clears the
	/// white screen and starts the door and result animations.
	/// </summary>
	private IEnumerator _resultGachStart(float time = 2.1f)
	{
		yield return new WaitForSeconds(time);

		if (whiteScreen != null)
		{
			whiteScreen.alpha = 0;
		}

		StartGachaAnim();	// 扉開閉アニメ再生
	}

	// アニメ開始
	private void _startAnim(GameObject obj)
	{
		// Unpauses the first SpriteStudio parts root under obj. A null object, or one without a
		// parts root, is ignored.
		if(obj == null)
		{
			return;
		}

		var part = obj.GetComponentInChildren<Script_SpriteStudio_PartsRoot>();
		if(part != null) 
		{
			part.AnimationPause(false);
		}
	}

	// サイズを大きくしていく
	private IEnumerator _scaleAnim(GameObject target)
	{
		// After 1.5 s, grows the target by 20 percent per frame until its x scale reaches 0.5. The
		// do-while grows it at least once; starting from 0.1 it takes nine frames (0.12, 0.144,
		// ... 0.43, 0.516).
		yield return new WaitForSeconds(1.5f);
		
		if(target == null)
		{
			yield break;
		}
		
		do
		{
			target.transform.localScale	*= 1.2f;
			yield return null;
			//処理中に破棄される可能性を考慮
			if(target == null)
			{
				yield break;
			}
		}
		while(target.transform.localScale.x < 0.5f);
	}

	// ガチャ演出開始
	private void StartGachaAnim()
	{
		// Places the magic circle at half scale at z -1 and pulls the current result effect to z
		// -0.1. The result effect is scaled up and started only for full presentations, and the
		// open-door effect is pushed back to z 1.5.
		if(m_effect_gachaResult != null)
		{
			m_effect_gachaResult[1].transform.localScale = Vector3.one * 0.5f;
			m_effect_gachaResult[1].transform.localPosition = new Vector3(0,0,-1.0f);

			// This guard keeps a shorter list from being read past its end.
			if (m_effect_gachaResult.Count > currentItemIndex + 2)
			{
				GameObject gachaDegree = m_effect_gachaResult[currentItemIndex + 2];
				if( gachaDegree != null)
				{
					gachaDegree.transform.localPosition = new Vector3(gachaDegree.transform.localPosition.x, gachaDegree.transform.localPosition.y, -0.1f);
					if (!IsSkip()) // 味方オブジェクト(varMesh_player_swing_drawer_bmp225)が参照されてないので消えない （4以上&&新規防具は背景ではなく手前の前側に追加される
					{
						StartCoroutine(_scaleAnim(gachaDegree));
						_startAnim(gachaDegree);
					}
				}
			}

			_startAnim(m_effect_gachaResult[0]);
			_startAnim(m_effect_gachaResult[1]);
		}

		if(effect_gachaOpen != null)
		{
			effect_gachaOpen.transform.localPosition = new Vector3(0,0,1.5f);
		}
	}

	// パーツの表示非表示を切り替える
	private void SetVisible(bool bvisible)
	{
		// Showing the effects and background hides the single card image, and hiding them shows
		// it. The rarity object and both labels are hidden either way.
		foreach (var gachaResult in m_effect_gachaResult)
		{
			if (gachaResult == null)
			{
				continue;
			}

			// effect_gachaResultをすべて非表示にしていき、再度演出する必要が出た時に表示する
			gachaResult.SetActive(bvisible);
		}

		BG.SetActive(bvisible);
		this.cardImage.gameObject.SetActive(!bvisible);
		if (this.rarity != null)
		{
			this.rarity.gameObject.SetActive(false);
		}
		itemNameLabel.alpha = 0;
		itemInstLabel.alpha = 0;
	}

	/// <summary>
	/// Jumps the named animation to startframe and pauses it at once, so nothing moves until
	/// _startAnim unpauses it.
	/// </summary>
	private void SetMirrorAnim(string animeLabel, GameObject obj, int startframe = 0)
	{
		var part = obj.GetComponentInChildren<Script_SpriteStudio_PartsRoot>(true);
		if (part != null)
		{
			var num = part.AnimationGetIndexNo(animeLabel);
			part.AnimationPlay(num, 1, -1, 0, Script_SpriteStudio_PartsRoot.PlayStyle.NO_CHANGE, string.Empty, startframe);
			part.AnimationPause(true);
		}
	}

	// 魔法陣(中央)の演出を再生
	private void SetFlash()
	{
		// Restarts the central magic circle on its flash animation from frame 2.
		SetMirrorAnim("gacha_mirror_flash", m_effect_gachaResult[1], 2);
		_startAnim(m_effect_gachaResult[1]);
	}

	/// フラグがtrueならカード表示、falseならカード非表示
	private void SetVisibleAppearCard(bool flag)
	{
		// Touches cards 0 to currentItemIndex - 1 only, so it never shows the card of the item
		// still being presented.
		for ( int i = 0; i < currentItemIndex; ++i)
		{
			this.SetVisibleCardImage(i, flag);
		}
	}

	/// カード裏を表示し、対象indexのカードのAnimationを再生する
	private void SetVisibleCardImage(int index, bool flag)
	{
		if (this.cardImagesBase == null) // カード表示側なのでここはnull対策でリセット
		{
			this.cardImagesBase = this.transform.Find("CardImages").gameObject;
		}
		// Card children use a 1-based number, so index 0 is CardImage (1) and index 10 is
		// CardImage (11). A missing child is ignored.
		Transform targetCard = this.cardImagesBase.transform.Find("CardImage (" + (index + 1) + ")");
		
		if (targetCard != null)
		{
			var card = targetCard.GetComponent<CardImage>();
			card.gameObject.SetActive(flag);
		}
	}

	/// 通常演出か特殊演出かを判定
	private bool IsSkip()
	{
		// True for rarity below 4 or for an item that is not new, which selects the short
		// presentation.
		return item.rarity < 4 || !this.isNewItem;
	}

	// 表現が終わったかどうか
	private bool IsAnimEnd(GameObject obj)
	{
		// Compares the current frame with the end frame of the first parts root, inactive ones
		// included. Without a parts root it returns false, so a waiting loop keeps waiting.
		var part = obj.GetComponentInChildren<Script_SpriteStudio_PartsRoot>(true);
		if (part != null && part.FrameNoNow >= part.FrameNoEnd)
		{
			return true;
		}
		return false;
	}

	/// 新キャラ取得時の演出を参考に作成
	private IEnumerator _cardAppearEffect(int index)
	{
		if (this.cardImagesBase == null) // カード表示側なのでここはnull対策でリセット
		{
			this.cardImagesBase = this.transform.Find("CardImages").gameObject;
		}
		Transform target = this.cardImagesBase.transform.Find("CardImage (" + (index + 1) + ")");

		if (target == null)
		{
			yield break;
		}
		
		UISprite[] spr = target.GetComponentsInChildren<UISprite>();
		float alpha = 0.0f;
		// The card starts at scale 1.2 and invisible, shrinks 5 percent per frame until its x
		// scale is 0.5 or less, and then snaps to 0.5, which takes 18 frames from 1.2. Alpha stays
		// 0 above scale 1.0 and is otherwise (1 - scale) / 0.5, so scale 0.75 gives 0.5. Each
		// frame applies the alpha computed from the previous frame's scale.
		target.transform.localScale	= Vector3.one * 1.2f;
		SetSpriteAlpha (ref spr, alpha);

		do
		{
			yield return null;
			//処理中に破棄される可能性を考慮
			if(target == null)
			{
				yield break;
			}
			target.transform.localScale	*= 0.95f;
			SetSpriteAlpha (ref spr, alpha);
			const float ACCENT = 1.0f;
			const float DUR_FADEIN = 0.5f;
			alpha = Mathf.Lerp (0f, 1f, (ACCENT - Mathf.Min (ACCENT, target.transform.localScale.x)) / DUR_FADEIN);
		}
		while(target.transform.localScale.x > 0.5f);
		target.transform.localScale	= Vector3.one * 0.5f;
	}

	private void SetSpriteAlpha(ref UISprite[] sp, float alpha)
	{
		foreach (var s in sp)
		{
			s.alpha = alpha;
		}
	}
}

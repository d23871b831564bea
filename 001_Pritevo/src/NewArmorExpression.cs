/*
 * Plays the armor gacha result presentation and then hands off to an item detail view or closes
 * itself. Start caches scene objects, hides the card and labels, and launches three coroutines
 * that run side by side: timed sound cues, the main reveal sequence, and a delayed start for the
 * result effects. The reveal hides the menu, fades out a white flash, spawns an armor effect
 * chosen by whether the item is new, plays the rarity, and fades in the card. Until the reveal
 * sets detail_enable, OnNext only speeds up time; afterwards it moves on to the detail step.
 * OnDisable destroys the spawned overlays and restores the menu.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using Pritevo.Audio;

public class NewArmorExpression : MonoBehaviour {
	/// <summary>
	/// If still null when the reveal starts, ShowExpression substitutes Item(1158), so the rest of
	/// the sequence always has an item.
	/// </summary>
	[HideInInspector]
	public Item item;	
	[HideInInspector]
	public GameObject effect_gachaOpen;
	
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
	private RarityExpression rarity;
	private UILabel itemNameLabel;
	private UILabel itemInstLabel;
	
	private GameObject darkScreenLayer3;
	private GameObject maskLayer;
	
	private GachaMenu gachaMenu;	
	private GameObject statusLayer;
	private GameObject tabBG;

	private bool detail_enable = false;
	
	
	/// <summary>
	/// Every Find or FindChild here must succeed, or a NullReferenceException stops the setup. The
	/// card and labels start at alpha 0 so ShowExpression can fade them in from nothing.
	/// </summary>
	void Start() {
		ss5View = GameObject.Find("SS5_View").GetComponent<Script_SpriteStudio_DrawManagerView>();
		cardImage = transform.FindChild("CardImage").GetComponent<CardImage>();
		cardImage.alpha = 0.0f;
		itemNameLabel = transform.FindChild("ItemName").GetComponent<UILabel>();
		itemNameLabel.alpha = 0.0f;
		itemInstLabel = transform.FindChild("ItemInst").GetComponent<UILabel>();
		itemInstLabel.alpha = 0.0f;
		rarity = transform.FindChild("Rarity").GetComponent<RarityExpression>();
		
		darkScreenLayer3 = GameObject.Find("DarkScreenLayer3");
		maskLayer = GameObject.Find("MaskLayer");
		
		gachaMenu = GameObject.Find("GachaMenu").GetComponent<GachaMenu>();
		var uiRoot = GameObject.Find("UI Root");
		statusLayer = uiRoot.transform.FindChild("StatusLayer").gameObject;
		tabBG = uiRoot.transform.FindChild("TabBG").gameObject;

		detail_enable = false;
		
		// The enumerators are kept in fields because StopCoroutine(IEnumerator) in OnNext only
		// stops the exact instances that were started.
		playSound = PlaySound();
		showExpression = ShowExpression();
		this.StartCoroutine(playSound);
		this.StartCoroutine(showExpression);
		this.StartCoroutine(this._resultGachStart());
	}	
	
	/// <summary>
	/// The player is asked again on every read, so ShowExpression and ShowItemDetail each check it
	/// at their own moment.
	/// </summary>
	private bool isNewItem { get {
		return GameManager.m_player.IsNewItem(item);
	} }

	/// <summary>
	/// The waits add up, so the cues play at 1.7, 3.2 and 5.3 seconds of scaled time. They come
	/// sooner while OnNext has raised Time.timeScale.
	/// </summary>
	private IEnumerator PlaySound() {
		yield return new WaitForSeconds(1.7f);
		AudioManager.Instance.playSE(FileName.se["openDoor"], 1.0f, 0.0f);
		yield return new WaitForSeconds(1.5f);
		AudioManager.Instance.playSE(FileName.se["flashMirror"], 1.0f, 0.0f);
		yield return new WaitForSeconds(2.1f);
		AudioManager.Instance.playSE(FileName.se["appearChara"], 1.0f, 0.0f);
		yield return null;
	}
	
	#region EXPRESSION_SHOW_<<
	private void SetMenuEnabled(bool enabled) {
		gachaMenu.SetBG(enabled);
		statusLayer.SetActive(enabled);
		tabBG.SetActive(enabled);
	}

	private IEnumerator ShowExpression() {
		Debug.LogWarning("防具ガチャ演出開始");
		SetMenuEnabled(false);

		if (item == null) {
			item = new Item(1158);
		}

		Debug.LogWarningFormat("防具ガチャ: {0}, {1}, {2}, {3}", isNewItem, item.imageName, item.name, item.mdItem.description);

		cardImage.cardName = item.imageName;
		itemNameLabel.text = item.name;
		itemInstLabel.text = item.mdItem.description;
		
		yield return new WaitForSeconds(4.0f);
		
		// 扉開ける演出、白光
		whiteScreen = NGUITools.AddChild(maskLayer.gameObject, whiteScreenPrefab).GetComponent<UITexture>();
		whiteScreen.alpha = 1.0f;
		// Alpha drops by deltaTime each frame, so the flash takes about one second to go from 1 to
		// 0. Mathf.Max clamps it to exactly 0 so the loop ends.
		while (whiteScreen.alpha > 0.0f) {
			var alpha = Mathf.Max(whiteScreen.alpha - Time.deltaTime, 0.0f);
			whiteScreen.alpha = alpha;
			yield return null;
		}
		
		// 光のエフェクト
		if (isNewItem) {
			effectArmor = NGUITools.AddChild(ss5View.gameObject, effectNewArmorPrefab);
		} else {
			effectArmor = NGUITools.AddChild(ss5View.gameObject, effectArmorPrefab);
		}
		effectArmor.transform.localScale = Vector3.one * 0.5f;
		
		// レアリティ更新
		if(item.rarity < 1 || item.rarity > 5)
			Debug.LogError("レアリティが不正です。: " + item.rarity);
		rarity.SetRarity(item.rarity);
		rarity.Play();
		yield return null;
		
		Debug.LogFormat("effect_armor: {0}, {1}", effectArmor, effectArmor.transform.childCount);
		var ss_root = effectArmor.transform.GetComponentInChildren<Script_SpriteStudio_PartsRoot>();
		ss_root.PlayTimes = 1;
		Debug.LogFormat("effect_armor: {0}, {1}, {2}, {3}", ss_root.waitTime, ss_root.FrameNoEnd, ss_root.PlayTimes, ss_root.RateTimePlay);
		
		yield return new WaitForSeconds(1.0f);
		// The card and both labels share one alpha, which rises about 1 per second and is clamped
		// at 1 so the loop stops.
		while (cardImage.alpha < 1.0f) {
			var alpha = Mathf.Min(cardImage.alpha + Time.deltaTime, 1.0f);
			cardImage.alpha = alpha;
			itemNameLabel.alpha = alpha;
			itemInstLabel.alpha = alpha;
			yield return null;
		}
		
		yield return new WaitForSeconds(1.0f);

		Debug.LogWarning("防具ガチャ演出終了");
		// 次演出可能に。
		detail_enable = true;
		Time.timeScale = 1.0f;
		yield return null;
	}
	#endregion >> EXPRESSION_SHOW
	
	#region DETAIL_DISPLAY_<<
	/// <summary>
	/// While the reveal is still running, a tap sets timeScale to 100, so the timed waits pass
	/// almost at once; ShowExpression puts it back to 1 at its end.
	/// </summary>
	public void OnNext() {
		Debug.LogFormat("OnNext: {0}", detail_enable);
		if (detail_enable) {
			this.StopCoroutine(playSound);
			this.StopCoroutine(showExpression);
			OnDetail();
		} else {
			Time.timeScale = 100.0f;
		}
	}

	private void OnDetail() {
		if (darkScreen == null) {
			// The null check means repeated calls create only one fade. deleteAtEnd is false, so
			// the dark screen stays until OnDisable destroys it.
			darkScreen = NGUITools.AddChild(maskLayer.gameObject, darkScreenPrefab).GetComponent<DarkScreen>();
			
			darkScreen.FadeOutAndIn(
				() => { ShowItemDetail(); },
				0.25f, 0.25f, deleteAtEnd: false
			);
		}
	}

	private void ShowItemDetail() {
		Debug.LogFormat("ShowItemDetail: {0}", detail_enable);
		// Clearing the flag and destroying the reveal objects happens in the fade's callback, so
		// the swap is hidden behind the dark screen.
		detail_enable = false;
		NGUITools.Destroy(cardImage.gameObject);
		NGUITools.Destroy(itemNameLabel.gameObject);
		NGUITools.Destroy(itemInstLabel.gameObject);
		NGUITools.Destroy(rarity.gameObject);
		NGUITools.Destroy(effect_gachaOpen.gameObject);
		if (effectArmor != null) {
			NGUITools.Destroy(effectArmor.gameObject);
		}
		
		// Only a new item opens the detail window, whose Back button later calls OnClose. Any
		// other item closes straight away.
		if (isNewItem) {
			itemDetailWindow = NGUITools.AddChild(darkScreenLayer3.gameObject, itemDetailWindowPrefab).GetComponent<ItemDetailWindow>();
			itemDetailWindow.UpdateStatus(item, "default");
			
			var closeButton = itemDetailWindow.transform.FindChild("ButtonSet/Back/Button").GetComponent<UIButton>();
			EventDelegate.Add(closeButton.onClick, OnClose);
		} else {
			OnClose();
		}
	}
	#endregion >> DETAIL_DISPLAY
	
	void OnClose() {
		Debug.Log("OnClose: " + this);
		// Destroying this object runs OnDisable, which does the cleanup.
		GameObject.Destroy(gameObject);
	}
	
	void OnDisable() {
		Debug.Log("OnDisable: " + this);
		if (effectArmor != null) {
			NGUITools.Destroy(effectArmor.gameObject);
		}
		if (darkScreen != null) {
			NGUITools.Destroy(darkScreen.gameObject);
		}
		if (whiteScreen != null) {
			NGUITools.Destroy(whiteScreen.gameObject);
		}
		// Turns the menu back on, since ShowExpression turned it off at the start.
		SetMenuEnabled(true);
	}

	private IEnumerator showExpression;
	private IEnumerator playSound;
	
	public List<GameObject> m_effect_gachaResult;	//ガチャ演出で使用するエフェクトオブジェクト

	//演出開始
	IEnumerator _resultGachStart() {
		// This 2.1-second wait runs at the same time as the sound and reveal coroutines that Start
		// also launched.
		yield return new WaitForSeconds(2.1f);
		StartGachaAnim();	//結果エフェクトアニメ再生
	}
	

	//ガチャ結果アニメ再生
	void StartGachaAnim() {
		if(m_effect_gachaResult != null){
			//ガチャ結果アニメ再生
			foreach(var effect in m_effect_gachaResult){
				// Null entries are skipped, and an effect without a PartsRoot is neither unpaused
				// nor rescaled.
				if(effect == null)	continue;
				Script_SpriteStudio_PartsRoot root = effect.GetComponentInChildren<Script_SpriteStudio_PartsRoot>();
				if(root != null){
					root.AnimationPause(false);		//アニメ再生
					effect.transform.localScale = Vector3.one * 0.5f;
				}
			}
		}
		//ガチャ開けるエフェクト表示
		if(effect_gachaOpen != null){
			effect_gachaOpen.transform.localPosition = new Vector3(0f, 0f, 1.5f);
		}
	}
}

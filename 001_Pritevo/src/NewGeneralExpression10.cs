/*
 * Plays a timed reveal sequence for a newly obtained general: Update advances a timer and, at
 * fixed thresholds, spawns the fire and flash effects, then swaps the gacha item display for the
 * character image, and finally shows the acquisition banner and the sakura effect. Init supplies
 * the unit id, rarity and callback that the later steps use. Press either jumps straight to the
 * end state or, once the early effects are gone, fades the screen, runs the callback and tears
 * down the spawned objects.
 */
using UnityEngine;
using Pritevo;
using Pritevo.Audio;
using Pritevo.Utility;
using Pritevo.MasterDataManager;
using Pritevo.Outgame;

using Debug = Pritevo.Utility.NotEditor.Debug;

public class NewGeneralExpression10 : MonoBehaviour
{
	[SerializeField]
	UILabel label;
	[SerializeField]
	GameObject effect_labelPrefab;
	GameObject effect_label;
	[SerializeField]
	GameObject effect_sakuraPrefab;
	GameObject effect_sakura;
	[SerializeField]
	GameObject effect_firePrefab;
	GameObject effect_fire;
	/// <summary>
	/// Marks the fire effect as spawned so it is not recreated after the timed Destroy removes it
	/// and the reference reads as null again; the other displayed flags do the same for their
	/// effects.
	/// </summary>
	bool displayedFire = false;
	[SerializeField]
	GameObject effect_flashPrefab;
	GameObject effect_flash;
	bool displayedFlash = false;
	[SerializeField]
	GameObject effect_getNewGeneralPrefab;
	GameObject effect_getNewGeneral;
	bool displayedNewGeneral = false;
	[SerializeField]
	GameObject charaImagePrefab;
	CharaImageOutgame charaImage;
	[SerializeField]
	GameObject darkScreenPrefab;
	DarkScreen darkScreen;
	bool pageMoveComplteted = false;
	
	/// <summary>
	/// Thresholds in seconds since the first Update, checked in this order: fire at 2.5, flash at
	/// 2.8, character swap at 5.0, acquisition banner at 6.5.
	/// </summary>
	float delay_fire = 2.5f;
	float delay_flash = 2.8f;
	float delay_movePage = 5.0f;
	float delay_getLabel = 6.5f;

	Script_SpriteStudio_DrawManagerView ss5View;
	float timer = 0.0f;
	int m_unit_id;
	int m_rarity;
	GachaMenu gachaMenu;

	[SerializeField]
	Sprite bgGachaSprite_gold;
	
	/// <summary>
	/// Looks up scene objects by name, so SS5_View and GachaMenu must exist when this component
	/// awakes; the label effect is created at once and is the first thing shown.
	/// </summary>
	void Awake()
	{
		ss5View = GameObject.Find("SS5_View").GetComponent<Script_SpriteStudio_DrawManagerView>();
		gachaMenu = GameObject.Find("GachaMenu").GetComponent<GachaMenu>();
		
		effect_label = Object.Instantiate(effect_labelPrefab) as GameObject;
		GameManager.AdjustForUI(effect_label.transform, ss5View.transform);
	}

	System.Action callback;

	/// <summary>
	/// Stores the general's chara type and rarity for RemoveEffect and the callback that Press runs
	/// after the fade.
	/// </summary>
	public void Init(General general, System.Action cb)
	{
		m_unit_id = general.mdChara.chara_type;
		m_rarity = general.rarity;
		callback = cb;
	}
	

	void Update()
	{
		timer += Time.deltaTime;
		if(timer >= delay_fire && effect_fire == null && displayedFire == false)
		{
			displayedFire = true;
			effect_fire = Object.Instantiate(effect_firePrefab) as GameObject;
			// The fire object lives 2.5 s, so with delay_fire at 2.5 it is gone at about 5.0 s,
			// around when the page swap runs.
			Destroy(effect_fire.gameObject, 2.5f);
		}
		if(timer >= delay_flash && effect_flash == null && displayedFlash == false)
		{
			displayedFlash = true;
			effect_flash = Object.Instantiate(effect_flashPrefab) as GameObject;
			GameManager.AdjustForUI(effect_flash.transform, ss5View.transform, Vector3.back * 100.0f);
		}
		if(timer >= delay_movePage && pageMoveComplteted == false)
		{
			pageMoveComplteted = true;
			RemoveEffect();
		}
		if(timer >= delay_getLabel && displayedNewGeneral == false && effect_getNewGeneral == null)
		{
			displayedNewGeneral = true;
			ShowGetEffect();
		}
	}
	
	/// <summary>
	/// Destroys the label effect, builds the character image under the gacha menu's first child
	/// with rarity and voice, turns off the menu background, then hides the image, name and
	/// description inside the GachaItemDisplay10 clone found by name.
	/// </summary>
	void RemoveEffect()
	{
		if(effect_label != null)
		{
			Destroy (effect_label.gameObject);
		}
		charaImage = (Object.Instantiate (charaImagePrefab)as GameObject).GetComponent<CharaImageOutgame>();
		GameManager.AdjustForUI(charaImage.transform, gachaMenu.transform.GetChild(0).transform);
		charaImage.SetImage(m_unit_id, string.Empty, "gacha", true);
		charaImage.SetRarity(m_rarity);
		charaImage.SetRarityDepth(2);
		StartCoroutine(charaImage.PlayVoice(2));
		gachaMenu.SetBG(false);
		
		GameObject gameObject = GameObject.Find("GachaItemDisplay10(Clone)");
		Transform ralmerexImageBase = gameObject.transform.FindChild("RalmerexImageBase");
		Transform ralmerexImageClone = ralmerexImageBase.transform.FindChild("RalmerexImage(Clone)");
		Transform item_name = gameObject.transform.FindChild("ItemName");
		Transform item_inst = gameObject.transform.FindChild("ItemInst");
		
		ralmerexImageClone.gameObject.SetActive(false);
		item_name.gameObject.SetActive(false);
		item_inst.gameObject.SetActive(false);
	}
	
	void ShowGetEffect()
	{
		effect_getNewGeneral = Object.Instantiate(effect_getNewGeneralPrefab) as GameObject;
		GameManager.AdjustForUI(effect_getNewGeneral.transform, ss5View.transform, Vector3.back * 90.0f, Vector3.one * 0.5f);

		effect_sakura = Object.Instantiate(effect_sakuraPrefab) as GameObject;
		
	}

	/// <summary>
	/// Example: a press at 1.0 s finds the label still present, so the else branch runs; fire and
	/// flash are marked as shown and never spawn, the swap and banner appear at once, and later
	/// Update thresholds find nothing left to do.
	/// </summary>
	public void Press()
	{
		Debug.LogWarning("Press: " + this);
		// Unity's destroyed-object comparison makes this true only when the label, fire and flash
		// are all absent or destroyed; the darkScreen check keeps repeated presses from starting a
		// second fade.
		if (!effect_label && !effect_fire && !effect_flash)
		{
			if (!darkScreen) {
				darkScreen = (Object.Instantiate(darkScreenPrefab) as GameObject).GetComponent<DarkScreen>();
				GameManager.AdjustForUI(darkScreen.transform, GameObject.Find("DarkScreenLayer3").transform, Vector3.zero, Vector3.one * 100);
				// After the fade, runs the caller's callback, then destroys the character image,
				// the sakura effect and this object.
				darkScreen.FadeOutAndIn(() => {
					callback ();
					Destroy(charaImage.gameObject);
					Destroy(effect_sakura.gameObject);
					Destroy(gameObject);
				});
			}
		}
		else
		{
			displayedFire = true;
			displayedFlash = true;
			if(pageMoveComplteted == false)
			{
				pageMoveComplteted = true;
				RemoveEffect();
			}
			// Checking the banner reference keeps a second press from creating another banner.
			if(effect_getNewGeneral == null)
			{
				displayedNewGeneral = true;
				ShowGetEffect();
			}
		}
	}

	void DisplayNewGeneralDetail()
	{
		gachaMenu.DisplayNewGeneralDetail();
		Destroy(charaImage.gameObject);
		Destroy(effect_sakura.gameObject);
		Destroy(gameObject);
	}

	/// <summary>
	/// Cleans up the character image and sakura effect when this object is destroyed by any other
	/// path.
	/// </summary>
	public void OnDestroy()
	{
		if (charaImage != null)
		{
			Destroy(charaImage.gameObject);
		}
		if (effect_sakura != null)
		{
			Destroy(effect_sakura.gameObject);
		}
	}
}

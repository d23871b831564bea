/*
 * Runs a timed new-general reveal from Update. Fire appears at 2.5 s and flash at 2.8 s. At 5.0 s
 * the label effect is replaced by the character image with voice, and at 6.5 s the get effect and
 * sakura effect appear. Press either jumps straight to the 5.0 s and 6.5 s steps, or, once the
 * label, fire and flash effects are all gone, fades a dark screen and hands over to the menu's
 * detail view. Init must supply the character type and rarity before the 5.0 s step.
 */
using UnityEngine;
using Pritevo.Utility;
using Pritevo.Audio;

public class NewGeneralExpression : MonoBehaviour
{
	[SerializeField]
	private UILabel label;
	[SerializeField]
	private GameObject effect_labelPrefab;
	private GameObject effect_label;
	[SerializeField]
	private GameObject effect_sakuraPrefab;
	private GameObject effect_sakura;
	[SerializeField]
	private GameObject effect_firePrefab;
	private GameObject effect_fire;
	/// <summary>
	/// The displayed flags limit each timed effect to one spawn. The fire is destroyed 2.5 s after
	/// it appears, so at 5.0 s effect_fire is null again and only displayedFire stops a second one.
	/// </summary>
	private bool displayedFire = false;
	[SerializeField]
	private GameObject effect_flashPrefab;
	private GameObject effect_flash;
	private bool displayedFlash = false;
	[SerializeField]
	private GameObject effect_getNewGeneralPrefab;
	private GameObject effect_getNewGeneral;
	private bool displayedNewGeneral = false;
	[SerializeField]
	private GameObject charaImagePrefab;
	private CharaImageOutgame charaImage;
	[SerializeField]
	private GameObject darkScreenPrefab;
	private DarkScreen darkScreen;
	/// <summary>
	/// Makes RemoveEffect run once, whether it is reached by the timer or by Press.
	/// </summary>
	private bool pageMoveComplteted = false;
	private Script_SpriteStudio_DrawManagerView ss5View;
	/// <summary>
	/// Seconds accumulated across Update calls, compared against the delays below.
	/// </summary>
	private float timer = 0;
	private float delay_fire = 2.5f;
	private float delay_flash = 2.8f;
	private float delay_movePage = 5.0f;
	private float delay_getLabel = 6.5f;
	private int m_unit_id;
	private int m_rarity;
	private GachaMenu gachaMenu;
	[SerializeField]
	private Sprite bgGachaSprite_gold;

	private void Awake()
	{
		this.ss5View = GameObject.Find("SS5_View").GetComponent<Script_SpriteStudio_DrawManagerView>();
		this.gachaMenu = GameObject.Find("GachaMenu").GetComponent<GachaMenu>();

		// The label effect is created at once and stays until RemoveEffect destroys it.
		effect_label = GameObject.Instantiate( effect_labelPrefab ) as GameObject;
		GameManager.AdjustForUI( effect_label.transform, this.ss5View.transform );
	}

	public void Init( General general )
	{
		m_unit_id = general.mdChara.chara_type;
		m_rarity = general.rarity;
	}

	private void Update()
	{
		this.timer += Time.deltaTime;

		if( timer >= delay_fire && this.effect_fire == null && this.displayedFire == false )
		{
			this.displayedFire = true;
			this.effect_fire = GameObject.Instantiate( effect_firePrefab ) as GameObject;
			Destroy( this.effect_fire.gameObject, 2.5f );
		}

		if( timer >= delay_flash && this.effect_flash == null && this.displayedFlash == false )
		{
			this.displayedFlash = true;
			effect_flash = GameObject.Instantiate( effect_flashPrefab ) as GameObject;
			GameManager.AdjustForUI( this.effect_flash.transform, this.ss5View.transform, Vector3.back * 100.0f, Vector3.zero );
		}

		if( timer >= delay_movePage && this.pageMoveComplteted == false )
		{
			this.pageMoveComplteted = true;
			this.RemoveEffect();
		}

		if( timer >= delay_getLabel && this.displayedNewGeneral == false  && this.effect_getNewGeneral == null )
		{
			this.displayedNewGeneral = true;
			ShowGetEffect();
		}
	}

	/// <summary>
	/// Swaps the label for the character image under the menu's first child. It sets the image,
	/// rarity and depth, starts the voice, turns the menu background off and removes the item
	/// display object.
	/// </summary>
	private void RemoveEffect()
	{
		if(this.effect_label != null)
		{
			Destroy ( this.effect_label.gameObject );
		}
		
		this.charaImage = GameObject.Instantiate( this.charaImagePrefab ).GetComponent<CharaImageOutgame>();
		GameManager.AdjustForUI( charaImage.transform, this.gachaMenu.transform.GetChild(0).transform, Vector3.zero, Vector3.zero );
		
		this.charaImage.SetImage( this.m_unit_id, string.Empty, "gacha", true, 1 );
		this.charaImage.SetRarity( m_rarity );
		this.charaImage.SetRarityDepth( 2 );
		StartCoroutine( this.charaImage.PlayVoice() );
		
		this.gachaMenu.SetBG( false );

		Destroy(GameObject.Find("GachaItemDisplay(Clone)"));
	}

	private void ShowGetEffect()
	{
		this.effect_getNewGeneral = GameObject.Instantiate( effect_getNewGeneralPrefab ) as GameObject;
		GameManager.AdjustForUI( this.effect_getNewGeneral.transform, this.ss5View.transform, Vector3.back * 90.0f, Vector3.one * 0.5f);
		
		this.effect_sakura = GameObject.Instantiate( effect_sakuraPrefab ) as GameObject;
	}

	public void Press()
	{
		Pritevo.Utility.NotEditor.Debug.LogWarning("Press: " + this);

		// Unity's null check is true for destroyed effects, so this branch needs all three effects
		// gone. The darkScreen check keeps repeated presses from starting another fade.
		if( this.effect_label == null && this.effect_fire == null && this.effect_flash == null  )
		{
			if( this.darkScreen == null )
			{
				this.darkScreen = GameObject.Instantiate( this.darkScreenPrefab ).GetComponent<DarkScreen>();
				GameManager.AdjustForUI( this.darkScreen.transform, GameObject.Find( "DarkScreenLayer3" ).transform, Vector3.zero, Vector3.one * 100 );

				this.darkScreen.FadeOutAndIn( delegate () {
					this.DisplayNewGeneralDetail();
				}, 0.25f, 0.25f );
			}
		}
		else
		{
			// Otherwise the press skips ahead: pending fire and flash spawns are cancelled, and
			// the 5.0 s and 6.5 s steps run now if they have not already.
			this.displayedFire = true;
			this.displayedFlash = true;

			if( this.pageMoveComplteted == false )
			{
				this.pageMoveComplteted = true;
				this.RemoveEffect();
			}

			if( this.effect_getNewGeneral == null )
			{
				this.displayedNewGeneral = true;
				ShowGetEffect();
			}
		}
	}

	/// <summary>
	/// Hands over to the menu's detail display, then destroys the character image, the sakura
	/// effect and this object.
	/// </summary>
	private void DisplayNewGeneralDetail()
	{
		this.gachaMenu.DisplayNewGeneralDetail();
		
		Destroy( this.charaImage.gameObject );
		Destroy( this.effect_sakura.gameObject );
		Destroy( this.gameObject );
	}
}

/*
 * Shows a confirmation window for an item exchange in three forms. Init fills item, text and count
 * labels; InitConfirm blanks them and shows the confirm text; InitGot swaps the accept and cancel
 * buttons for a single check button. Each form records the item and an optional OtoshidamaView,
 * and the buttons call back into that view: Press forwards to Confirm, ExPress to DoExChange. A
 * static count of open windows, raised by each form and lowered in OnDestroy, backs isOpenWindow.
 */
using UnityEngine;
using Pritevo.Audio;
using Pritevo.Utility;

public class OtoshidamaConfirmWindow : TweeningObject
{
	/// <summary>
	/// Shared by every instance; isOpenWindow reports whether it is above zero.
	/// </summary>
	static int openWindowCount = 0;
	public static bool isOpenWindow
	{
		get{ return OtoshidamaConfirmWindow.openWindowCount > 0; }
	}

	UILabel _TitleText;
	UILabel _Text;
	UILabel _Itemtext;
	UILabel _Numtext;
	UILabel _KoText;
	UILabel _GetText;
	UILabel _ConfirmText;
	CardImage _CardImage;
	bool _confirm;
	Item _Item;
	bool _bUseGold;

	OtoshidamaView _view;

	protected override void Awake()
	{
		base.Awake();
		_Text = transform.Find("Text").GetComponent<UILabel>();
		
		_Numtext = transform.Find("NumText").GetComponent<UILabel>();
		_Itemtext = transform.Find("ItemText").GetComponent<UILabel>();
		_CardImage = transform.Find("CardImage").GetComponent<CardImage>();

		// The title child is optional; without it _TitleText stays null.
		var obj = transform.Find ("Title");
		if(obj != null) {
			_TitleText = obj.transform.Find("Label").GetComponent<UILabel>();
		}
		_KoText = transform.Find ("KoText").GetComponent<UILabel> ();
		_GetText = transform.Find ("GetText").GetComponent<UILabel> ();
		_ConfirmText = transform.Find ("ConfirmText").GetComponent<UILabel> ();
	}

	public void Init(Item in_item, string text, string numText, bool bGold, OtoshidamaView view = null)
	{
		_Item = in_item;
		_Itemtext.text = in_item.name;
		_Text.text = text;
		_Numtext.text = numText;
		_view = view;
		_bUseGold = bGold;
				
		SetCardImage(in_item);
		
		++openWindowCount;
		_confirm = false;
	}

	public void InitConfirm (Item in_item, bool bUseGold, OtoshidamaView view = null)
	{
		_Item = in_item;
		_Itemtext.text = string.Empty;
		_Text.text = string.Empty;
		_Numtext.text = string.Empty;
		_KoText.text = string.Empty;
		_ConfirmText.gameObject.SetActive (true);

		_view = view;
		SetCardImage(in_item);
		++openWindowCount;
		_confirm = true;
		_bUseGold = bUseGold;
	}

	public void InitGot (Item in_item, OtoshidamaView view = null)
	{
		GameObject yesButton = transform.Find ("AcceptButton").gameObject;
		yesButton.SetActive (false);
		GameObject noButton = transform.Find ("CancelButton").gameObject;
		noButton.SetActive (false);
		GameObject checkButton = transform.Find ("CheckButton").gameObject;
		checkButton.SetActive (true);
		UIButton btn = checkButton.GetComponent<UIButton>();
		// Rewires the check button's first click handler by method name, so pressing it runs
		// ExPress2, which only closes the window.
		btn.onClick[0].methodName = "ExPress2";

		_Item = in_item;
		_GetText.gameObject.SetActive (true);
		_GetText.text = in_item.name;
		_TitleText.text = "交換完了";
		_Itemtext.text = string.Empty;
		_Text.text = string.Empty;
		_Numtext.text = string.Empty;
		_KoText.text = string.Empty;
		_view = view;
		SetCardImage(in_item);
		++openWindowCount;
		_confirm = true;
	}
	
	
	void SetCardImage(Item in_item)
	{
		_CardImage.cardName = in_item.imageName;
	}

	void SetCardImageChar(Pritevo.MasterDataManager.MdCharacter _chara)
	{
		// The card name is busho_ plus the id padded to three digits, e.g. id 7 gives busho_007.
		_CardImage.cardName = string.Format ("busho_{0:D3}", _chara.id );
	}

	public void Press()
	{


		SingletonMonoBehaviour<AudioManager>.Instance.playSE( FileName.se["accept"] );
		// The window starts closing before the view is notified; the item and gold flag passed on
		// are the ones stored by the Init call.
		MoveAndDestroy(0.0f);
		if( _view != null ) {
			_view.Confirm(_Item, _bUseGold);
		}


	}

	public void ExPress()
	{


		MoveAndDestroy(0.0f);
		SingletonMonoBehaviour<AudioManager>.Instance.playSE ("SE_1029");
		if( _view != null ) {
			_view.DoExChange(_bUseGold);
		}

	}

	public void ExPress2()
	{


		MoveAndDestroy(0.0f);
		SingletonMonoBehaviour<AudioManager>.Instance.playSE( FileName.se["accept"] );
	}
	
	public void ReturnWindow()
	{
	}
	
	public void Cancel()
	{
		ReturnWindow();
		MoveAndDestroy(0.0f);
	}

	void OnDestroy()
	{
		--openWindowCount;
	}
}

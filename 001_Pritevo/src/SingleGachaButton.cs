/*
 * Gacha button on the gacha page. Start hooks its UIButton; a press asks GachaMenu for one draw
 * of the centred gacha, or ten when isMultiple (MultipleGachaButton) is set.
 */
using UnityEngine;
using Pritevo.Audio;

public class SingleGachaButton : MonoBehaviour
{
	protected bool isMultiple;
	private GachaMenu gachaMenu;

	protected virtual void Start()
	{
		GameObject menu = GameObject.Find("GachaMenu");
		if (menu != null)
			gachaMenu = menu.GetComponent<GachaMenu>();
		UIButton button = GetComponent<UIButton>();
		if (button != null)
			EventDelegate.Add(button.onClick, Press);
	}

	public void Press()
	{
		if (gachaMenu == null)
			return;
		AudioManager.Instance.playSE(FileName.se["accept"]);
		Ask(gachaMenu);
	}

	protected virtual void Ask(GachaMenu menu)
	{
		if (isMultiple)
			menu.AskForGacha10();
		else
			menu.AskForGacha();
	}
}

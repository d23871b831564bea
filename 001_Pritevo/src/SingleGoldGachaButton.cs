/*
 * Gold (zeni) gacha button: one press asks GachaMenu for the zeni gacha of the centred gacha; as
 * a MultipleGoldGachaButton it asks for the ten-draw of the centred gacha.
 */
using UnityEngine;

public class SingleGoldGachaButton : SingleGachaButton
{
	protected override void Ask(GachaMenu menu)
	{
		if (isMultiple)
			menu.AskForGacha10();
		else
			menu.AskForZeniGacha();
	}
}

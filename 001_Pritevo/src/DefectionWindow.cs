/*
 * Plays the accept sound, then asks a ShopMenu found by name, if any, to confirm a new country.
 */
using UnityEngine;
using Pritevo.Utility;
using Pritevo.Audio;

public class DefectionWindow : TweeningObject
{
	public void Press()
	{
		AudioManager.Instance.playSE(FileName.se["accept"]);
		GameObject temp = null;
		if((temp = GameObject.Find("ShopMenu")) != null) {
			temp.GetComponent<ShopMenu>().DisplayConfirmationForNewCountry();
		}

	}
}

/*
 * Fills a character profile panel from master data each time it is enabled, copying the name and
 * four lines into labels and wrapping the fifth in black NGUI colour tags.
 */
using UnityEngine;
using Pritevo.MasterDataManager;

public class CharaProfile : MonoBehaviour
{
	public int characterId;

	public UILabel characterName;
	public UILabel profile1;
	public UILabel profile2;
	public UILabel profile3;
	public UILabel profile4;
	public UILabel detail;

	void OnEnable()
	{
		SetProfile(characterId);
	}

	public void SetProfile(int character_id)
	{
		MdCharacter profile = MasterData.character[character_id];
		Debug.Log("キャラ紹介: " + profile);

		characterName.text = profile.name;
		profile1.text = profile.serifu1;
		profile2.text = profile.serifu2;
		profile3.text = profile.serifu3;
		profile4.text = profile.serifu4;
		detail.text = string.Format("[000000]{0}[-]", profile.serifu5);
	}
}

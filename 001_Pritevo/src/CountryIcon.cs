using UnityEngine;
using UnityEngine.UI;

public class CountryIcon : MonoBehaviour
{
	private UISprite icon;

	private int iconVal = 0;

	// Use this for initialization
	void Start ()
	{
		icon = transform.GetComponent<UISprite> ();
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (GameManager.m_player == null)
			return;

		// Icon
		if (iconVal != GameManager.m_player.data.shozoku_koku) {
			iconVal = GameManager.m_player.data.shozoku_koku;
			icon.spriteName = "020_30home_syozoku_icon" + iconVal.ToString();
		}
	}
}

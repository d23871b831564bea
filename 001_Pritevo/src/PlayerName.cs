/*
 * Copies the player's name into this object's UILabel once it is loaded and non-empty, then stops
 * until needUpdate is set again.
 */
using UnityEngine;

public class PlayerName : MonoBehaviour {
	private UILabel playerName;
	public bool needUpdate { get; set; }
	
	public string playerNameText {
		get {
			// The label is fetched on first use, so the property works even before Start.
			if (playerName == null) {
				playerName = GetComponent<UILabel>();
			}
			return playerName.text;	
		}
		set {
			if (playerName == null) {
				playerName = GetComponent<UILabel>();
			}
			playerName.text = value;
		}
	}

	void Start () {
		needUpdate = true;
	}
	void Update () {
		
		if(GameManager.m_player.data != null &&	 GameManager.m_player.data.name != string.Empty && needUpdate )
		{
			needUpdate = false;
			playerNameText = GameManager.m_player.data.name;
		}	
	}
}

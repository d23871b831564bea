/*
 * Debug panel that shows the current quest id in an editable label and destroys itself once the
 * current directory is no longer DebugFunc. Apply parses the label into the quest id and saves it
 * under CurrentQuest in PlayerPrefs.
 */
using UnityEngine;

public class DebugWindow : TweeningObject {

	private UILabel questID;
	private UILabel stageID;
	
	// Use this for initialization
	protected override void Awake () {
		base.Awake ();
		
		questID = transform.GetChild(1).GetChild(0).GetComponent<UILabel> ();
		questID.text = GameManager.curQuestId.ToString();
		
		stageID = transform.GetChild(2).GetChild(0).GetComponent<UILabel> ();
		stageID.text = "<none>";


	}

	protected override void Update () {
		base.Update ();
		if( System.Convert.ToString( GameManager.curDirectoryName ) != "DebugFunc" ){
			Destroy (gameObject);
		}
	}

	public void Apply() {
		GameManager.curQuestId = int.Parse(questID.text);
		PlayerPrefs.SetInt("CurrentQuest", GameManager.curQuestId);
	}
}

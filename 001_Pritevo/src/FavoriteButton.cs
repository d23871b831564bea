/*
 * Keeps a button sprite at Lock or Unlock to match the isFavorite flag of the General passed to
 * SetGeneralInfo, doing nothing per frame until one is set. Press flips that flag, opens a
 * ConfirmWindow from Resources with the matching message, and destroys the object found as
 * ViewContainer(Clone).
 */
using UnityEngine;

public class FavoriteButton : MonoBehaviour {
	UISprite mySprite;
	General myGeneral;

	void Awake(){
		mySprite = GetComponent<UISprite>();
	}

	void Update () {
		if(myGeneral==null){
			return;
		}
		if(myGeneral.isFavorite&&mySprite.spriteName!="Lock"){
			mySprite.spriteName = ("Lock");
		}else if(!myGeneral.isFavorite&&mySprite.spriteName!="Unlock"){
			mySprite.spriteName = ("Unlock");
		}
	}

	public void SetGeneralInfo(General general){
		myGeneral = general;
	}

	public void Press(){
		myGeneral.isFavorite = !myGeneral.isFavorite;
		//isFavoriteにより生成物を変えます
		DisplayDialogue(myGeneral.isFavorite);
		Destroy(GameObject.Find("ViewContainer(Clone)").gameObject);
	}

	void DisplayDialogue(bool key) {
		ConfirmWindow window = (Instantiate(Resources.Load("Outgame/Prefab/ConfirmWindow")) as GameObject).GetComponent<ConfirmWindow>();
		string str = key? "武将をお気に入り設定しました。":"武将のお気に入りを解除しました。";
		window.Init(str, "NONE", true, 0, string.Empty);
	}
}

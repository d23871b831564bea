/*
 * Drives the out-game scene. It exposes itself through a static Instance, preloads the default
 * deck's units on start, turns on the UI camera before appearing, and switches to the in-game
 * scene. Start waits for the deck coroutine to hand back a flat list before any unit is added.
 */
using UnityEngine;
using System.Collections;
using Pritevo.Common;
using Pritevo.Utility;
using System.Collections.Generic;


namespace Pritevo.Outgame {
	public class OutgameScene : SceneRoot {
		[SerializeField]
		private GameObject uiCamera;
	
		private static OutgameScene _instance;
        public static OutgameScene Instance { get { return _instance; } }

        private void Awake() {
            _instance = this;
        }

        private IEnumerator Start() {
            List<int> charactoerlist = null;
            // デッキに設定されているキャラとその装備など
            yield return StartCoroutine(GameManager.getDefaultDeckCharacterAndBukiAndBougu(
                (List<int> rv) => {
                    charactoerlist = rv;
                }));

            // ユニットの先読み
            OutgameUnitView unitView = GameObject.Find("UnitRoot").GetComponent<OutgameUnitView>();
            if(unitView) {
                // Entries come in groups of three per character, so i steps by 3. For example, a
                // list [5, 10, 20] adds character 5 with 10 and 20 as its last two arguments.
                for(int i=0; i<charactoerlist.Count; i+=3) {
                    NotEditor.Debug.Log("■ 先読み character_id = "+charactoerlist[i]);
                    unitView.addCharacter(charactoerlist[i], 0, 0, true, charactoerlist[i+1], charactoerlist[i+2]);
                }
            }
            yield return null;
        }

	    public override void didAppear() {
	    }

        public override void willAppear() {
            if (uiCamera != null) {
                uiCamera.SetActive(true);
            }
        }

        public void gotoIngame() {
            if(SceneManager.Instance) {
                GameObject.Find("Main Camera").GetComponent<GameManager>().SetParameterForIngame(0);
                SceneManager.Instance.loadScene("IngameScene");
            }
        }
	}
}

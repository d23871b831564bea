/*
 * Shows a tutorial sprite once the in-game scroll position is non-zero and reaches
 * dispStartScrollPos, then moves it along x against the scroll so it travels with the stage.
 */
using UnityEngine;
using Pritevo.Ingame;

namespace Pritevo.Ingame
{
	public class TutorialText : MonoBehaviour {
		
	    public IngameScene ingameScene;
		public float nowScrollPos;
		
		public float dispStartScrollPos;
		public float moveSpd;
		public float dispStartTime;
		
		private bool isInit;
		private bool isDisp;
		
		private float startScrollPos;
		private float scrollPosBak;

		void Start () {
		}
		
		// Update is called once per frame
		void Update () {
			if (!isInit)
			{
				isInit=true;
				var uiSprite = GetComponent<UISprite>();
				uiSprite.enabled = false;
			}

			scrollPosBak = nowScrollPos;
			nowScrollPos = ingameScene.scrollPos;
			
			var tr = gameObject.transform;
			
			    if (isDisp == false && nowScrollPos != 0 && nowScrollPos >= dispStartScrollPos)
			    {
				    isDisp = true;
					var uiSprite = GetComponent<UISprite>();
					uiSprite.enabled = true;
			    }
			
			    if (isDisp)
			    {
				    // Example: a scroll step of 2 with moveSpd 10 moves the sprite 25 toward lower
				    // x.
				    float d = nowScrollPos-scrollPosBak;
				    tr.localPosition = new Vector3(
					    tr.localPosition.x+(d)*-moveSpd*1.25f,
					    tr.localPosition.y,
					    tr.localPosition.z
				    );
			    }
		}
	}
}

/*
 * Drives a SpriteStudio effect. It applies playSpeed as the animation rate when it is non-zero,
 * forces the transform scale each frame, and sets the play count to endless or once from loop. For
 * one-shot effects it destroys the parent object timeToDeleteAfterEndOfFrame seconds after the
 * last frame, but only when the grandparent's name contains SS5_View.
 */
using UnityEngine;

public class EffectOutgame : MonoBehaviour {
	[SerializeField]
	private bool loop;
	[SerializeField]
	private float playSpeed;
	public void SetTimeToDeleteAfterEndOfFrame(float time){
		this.timeToDeleteAfterEndOfFrame = time;
	}
	[SerializeField]
	private float scale = 1.0f;
	[SerializeField]
	private float timeToDeleteAfterEndOfFrame = 2.0f;
	private float playSpeedDefault;
	private float timer;
	private Script_SpriteStudio_PartsRoot partsRoot;

	private void Awake(){
		partsRoot = GetComponent<Script_SpriteStudio_PartsRoot>();
		playSpeedDefault = partsRoot.RateTimeAnimation;
		if (playSpeed != 0) {
			partsRoot.RateTimeAnimation = playSpeed;
		} else {
			partsRoot.RateTimeAnimation = playSpeedDefault;
		}
	}
	
	private void Update(){
		if(!transform.localScale.Equals(Vector2.one * scale)){
			transform.localScale = new Vector3(scale, scale, 1.0f);
		}
		if(loop){
			partsRoot.PlayTimes = 0; // 無限ループ
		} else {
			partsRoot.PlayTimes = 1; 
		}
		if(!loop && partsRoot != null){
			if(partsRoot.FrameNoNow >= partsRoot.FrameNoEnd){
				// The timer only runs while the animation sits on or past its end frame.
				timer = timer + Time.deltaTime;
				if(timer >= timeToDeleteAfterEndOfFrame) {
					if(transform.parent != null && transform.parent.parent != null && transform.parent.parent.name.Contains("SS5_View")){
						Destroy(transform.parent.gameObject);
					}
				}
			}
		}
	}
}

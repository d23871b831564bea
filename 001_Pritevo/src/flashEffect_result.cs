/*
 * Animates the first child sprite of the WIN effect every frame with a pulsing scale, a slow spin
 * and a fade-in.
 */
using UnityEngine;

/// <summary>
/// リザルト画面の「WIN!」エフェクト（キラキラ部分のアニメーション）
/// </summary>
public class flashEffect_result : MonoBehaviour {

	UISprite sprite;
	float animSeed;

	void Start () {
		sprite = transform.GetChild(0).GetComponent<UISprite>();
	}
	
	void Update () 
	{
		animSeed += Time.deltaTime;

		// The scale swings between 1.0 and 2.0 with a period of 2π seconds.
		float scale = 1.5f + Mathf.Sin(animSeed) * 0.5f;
		sprite.transform.localScale = Vector3.one * scale;

		// AngleAxis takes degrees, so the sprite turns 4 degrees per second.
		float angle = ((animSeed * 4) % 360);
		sprite.transform.localRotation = Quaternion.AngleAxis(angle, Vector3.forward);

		// Alpha rises by 1 per second until it reaches 1.
		if(sprite.alpha < 1){
			float alpha = sprite.alpha + Time.deltaTime;
			sprite.alpha = alpha;
		}
	}
}

/*
 * Every 3.5 seconds, spawns a Star prefab at a random offset around this object and parents it
 * here; the timer starts at a random point so instances stay out of step.
 */
using UnityEngine;
using System;

public class Effect_star : MonoBehaviour
{
	float m_timer;
	float interval = 3.5f;
	float offsetMax = 20.0f;

	void Start()
	{
		m_timer = UnityEngine.Random.Range (0, interval);
		if (GetComponent<UISprite> ()) {
			// Spread is a quarter of the scaled texture width, e.g. 128 wide at scale 1 gives ±32.
			offsetMax = GetComponent<UISprite> ().mainTexture.width * gameObject.GetComponent<RectTransform> ().localScale.x * 0.25f;
		}
	}

	void Update ()
	{
		if (m_timer > interval) {
			m_timer = 0;
			int loop = 1; 	//生成する星の数
			do{
				var star = Instantiate (Resources.Load ("Outgame/Prefab/Star")) as GameObject;
				float offsetX = UnityEngine.Random.Range (-offsetMax, offsetMax);
				float offsetY = UnityEngine.Random.Range (-offsetMax, offsetMax);
				star.transform.position = transform.position + new Vector3 (offsetX, offsetY, 0);
				star.transform.SetParent (transform);

				loop--;
			}while(loop > 0);
		} else {
			m_timer += Time.deltaTime;
		}
	}
}

/*
 * Scrolls the main texture of one material slot by adding speed times frame time to a running
 * offset every frame.
 */
using System;
using UnityEngine;

[Serializable]
public class SM_UVScroller : MonoBehaviour
{
	public int targetMaterialSlot = 0;
	public float speedY = 0.5f;
	public float speedX = 0;
	private float timeWentX = 0;
	private float timeWentY = 0;
	public virtual void Start()
	{
	}
	public virtual void Update()
	{
		// A speedY of 0.5 moves the texture one full height every 2 seconds.
		timeWentY = (Time.deltaTime * speedY) + timeWentY;
		timeWentX = (Time.deltaTime * speedX) + timeWentX;
		GetComponent<Renderer>().materials[targetMaterialSlot].SetTextureOffset("_MainTex",new Vector2(timeWentX,timeWentY));
	}
}

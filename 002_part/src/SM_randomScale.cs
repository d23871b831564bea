/*
 * Gives its object one random uniform scale at start, between two bounds.
 */
using System;
using UnityEngine;

[Serializable]
public class SM_randomScale : MonoBehaviour
{
	public float minScale = 1;
	public float maxScale = 2;
	public virtual void Start()
	{
		// The float overload can return either bound.
		var scaleMult = (float) UnityEngine.Random.Range(minScale,maxScale);
		transform.localScale = new Vector3(scaleMult,scaleMult,scaleMult);
	}
	public virtual void Update()
	{
	}
}

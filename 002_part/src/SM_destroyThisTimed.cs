/*
 * Removes its object a set number of seconds after it starts.
 */
using System;
using UnityEngine;

[Serializable]
public class SM_destroyThisTimed : MonoBehaviour
{
	public float destroyTime = 5;
	public virtual void Start()
	{
		Destroy(gameObject,destroyTime);
	}
	public virtual void Update()
	{
	}
}

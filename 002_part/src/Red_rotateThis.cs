/*
 * Spins its object every frame by per-axis rates in degrees per second, around its own axes or the
 * world's.
 */
using System;
using UnityEngine;

[Serializable]
public class Red_rotateThis : MonoBehaviour
{
	public float rotationSpeedX = 90;
	public float rotationSpeedY = 0;
	public float rotationSpeedZ = 0;
	public bool local = true;
	private Vector3 rotationVector;
	public Red_rotateThis()
	{
		rotationVector = new Vector3(rotationSpeedX, rotationSpeedY, rotationSpeedZ);
	}
	public virtual void Update()
	{
		// Scaling by frame time makes a rate of 90 turn 1.5 degrees per frame at 60 fps.
		if(local == true) transform.Rotate(new Vector3(rotationSpeedX,rotationSpeedY,rotationSpeedZ) * Time.deltaTime);
		if( ! local) transform.Rotate(new Vector3(rotationSpeedX,rotationSpeedY,rotationSpeedZ) * Time.deltaTime,Space.World);
	}
}

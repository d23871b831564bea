/*
 * Counts down in whole seconds: setting Now stamps DateTime.Now, and reading it subtracts the
 * elapsed seconds and rounds up (set 10, read 2.3 s later, get 8).
 */
using System;
using UnityEngine;

public class ExpireTime
{
	float origin;
	DateTime lastUpdate;

	float elapsedTime
	{
		get{ return (float)(DateTime.Now - lastUpdate).TotalSeconds; }
	}

	public int Now
	{
		get{ return Mathf.CeilToInt(origin - elapsedTime); }
		set 
		{ 
			origin = value;
			lastUpdate = DateTime.Now;
		}
	}

	public static implicit operator ExpireTime(int value)
	{
		return new ExpireTime(){Now = value};
	}
	public static implicit operator int(ExpireTime value)
	{
		return value.Now;
	}
}

// Stand-in for the Unity engine's PlayerPrefsException (headless): thrown when the preferences can't be stored.
using System;

namespace UnityEngine
{
	public sealed class PlayerPrefsException : Exception
	{
		public PlayerPrefsException(string error) : base(error)
		{
		}

		public PlayerPrefsException(string error, Exception inner) : base(error, inner)
		{
		}
	}
}

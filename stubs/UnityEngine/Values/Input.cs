// Stand-in for the Unity engine's Input (headless): no touches unless the host injects some.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		// Touches of the current frame, filled by the host or a test.
		public static readonly List<Touch> touches = new List<Touch>();

		public static bool multiTouchEnabled { get; set; } = true;

		public static int touchCount { get { return touches.Count; } }

		public static Touch GetTouch(int index) { return touches[index]; }
	}
}

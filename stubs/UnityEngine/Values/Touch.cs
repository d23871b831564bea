// Stand-in for the Unity engine's Touch (headless): one touch, as the host injects it through Input.
namespace UnityEngine
{
	public struct Touch
	{
		public Touch(Vector2 position, TouchPhase phase)
		{
			this.position = position;
			this.phase = phase;
		}

		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}
}

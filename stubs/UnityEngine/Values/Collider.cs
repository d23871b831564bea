// Stand-in for the Unity engine's Collider (headless): an inert component (no physics) that keeps its flags.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
	}
}

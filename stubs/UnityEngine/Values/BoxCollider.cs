// Stand-in for the Unity engine's BoxCollider (headless): keeps its box size and centre.
namespace UnityEngine
{
	public class BoxCollider : Collider
	{
		public Vector3 size { get; set; } = Vector3.one;
		public Vector3 center { get; set; }
	}
}

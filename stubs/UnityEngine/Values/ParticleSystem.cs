// Stand-in for the Unity engine's ParticleSystem (headless): an inert component that keeps its playback speed.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public float playbackSpeed { get; set; } = 1f;
	}
}

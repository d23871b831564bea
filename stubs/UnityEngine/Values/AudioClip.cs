// Stand-in for the Unity engine's AudioClip (headless): a sound asset of no length (no audio output).
namespace UnityEngine
{
	public class AudioClip : Object
	{
		// seconds; placeholder clips have none
		public float length { get; set; }
	}
}

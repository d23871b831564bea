// Stand-in for the Unity engine's QualitySettings (headless): stored values only.
namespace UnityEngine
{
	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
	}
}

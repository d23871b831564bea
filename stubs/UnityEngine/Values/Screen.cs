// Stand-in for the Unity engine's Screen (headless): a configurable screen size and sleep setting.
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get; set; } = 640;
		public static int height { get; set; } = 1136;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}
}

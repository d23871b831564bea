// Stand-in for the Unity engine's SystemInfo (headless): device strings of the machine it runs on.
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public static class SystemInfo
	{
		public static string deviceModel { get; set; } = "Headless " + RuntimeInformation.ProcessArchitecture;
		public static string operatingSystem { get; set; } = RuntimeInformation.OSDescription;
	}
}

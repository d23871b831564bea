// Stand-in for the Unity engine's (old, UnityEngine-namespace) Profiler (headless): memory figures of the .NET process, as uint.
using System;
using System.Diagnostics;

namespace UnityEngine
{
	public static class Profiler
	{
		private static uint Clip(long v) { return v > uint.MaxValue ? uint.MaxValue : (uint)Math.Max(0L, v); }

		public static uint GetMonoUsedSize() { return Clip(GC.GetTotalMemory(false)); }
		public static uint GetMonoHeapSize() { return Clip(GC.GetGCMemoryInfo().HeapSizeBytes); }
		public static uint GetTotalAllocatedMemory() { return Clip(GC.GetTotalAllocatedBytes(false)); }

		public static uint GetTotalReservedMemory()
		{
			using (Process p = Process.GetCurrentProcess())
				return Clip(p.WorkingSet64);
		}
	}
}

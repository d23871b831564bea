// Stand-in for the Unity engine's Time (headless): a virtual clock advanced by EngineLoop.Step.
namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; } = 1f / 30f;
		public static float unscaledTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; } = 1f / 30f;
		public static float realtimeSinceStartup { get; internal set; }
		public static int frameCount { get; internal set; }
		public static float timeScale { get; set; } = 1f;
		public static float fixedDeltaTime { get; set; } = 0.02f;

		internal static void Advance(float dt)
		{
			frameCount++;
			unscaledDeltaTime = dt;
			unscaledTime += dt;
			// This advances by the step size given to Advance, not by wall-clock time as Unity's
			// realtimeSinceStartup does.
			realtimeSinceStartup += dt;
			deltaTime = dt * timeScale;
			time += deltaTime;
		}

		internal static void Reset()
		{
			time = unscaledTime = realtimeSinceStartup = 0f;
			deltaTime = unscaledDeltaTime = 1f / 30f;
			frameCount = 0;
			timeScale = 1f;
			fixedDeltaTime = 0.02f;
		}
	}
}

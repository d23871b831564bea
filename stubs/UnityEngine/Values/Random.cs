// Stand-in for the Unity engine's Random (headless): seedable pseudo-random numbers (Range int exclusive, float inclusive).
namespace UnityEngine
{
	public static class Random
	{
		private static readonly object gate = new object();
		private static int currentSeed = System.Environment.TickCount;
		private static System.Random rng = new System.Random(currentSeed);

		public static void InitState(int seed)
		{
			lock (gate)
			{
				currentSeed = seed;
				rng = new System.Random(seed);
			}
		}

		public static int seed
		{
			get { return currentSeed; }
			set { InitState(value); }
		}

		public static float value
		{
			get
			{
				// Here value is below 1; Unity's value and float Range include 1 and max.
				lock (gate)
					return (float)rng.NextDouble();
			}
		}

		public static int Range(int min, int max)
		{
			if (max <= min)
				return min;
			lock (gate)
				return rng.Next(min, max);
		}

		public static float Range(float min, float max)
		{
			float t = value;
			return min + (max - min) * t;
		}
	}
}

// Stand-in for the Unity engine's Material (headless): keeps render queue and texture offsets, draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		private readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();

		public int renderQueue { get; set; } = 2000;

		public void SetTextureOffset(string name, Vector2 value) { offsets[name] = value; }
	}
}

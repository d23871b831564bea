// Stand-in for the Unity engine's SpriteRenderer (headless): keeps its sprite and colour, draws nothing.
namespace UnityEngine
{
	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}
}

// Stand-in for the Unity engine's Texture2D (headless): a blank texture of a given size.
namespace UnityEngine
{
	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}
	}
}

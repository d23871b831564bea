// Stand-in for the Unity engine's Texture (headless): an image asset that keeps its size only.
namespace UnityEngine
{
	public class Texture : Object
	{
		protected Texture()
		{
		}

		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}
}

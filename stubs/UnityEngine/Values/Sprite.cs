// Stand-in for the Unity engine's Sprite (headless): a texture region and pivot, kept as given.
namespace UnityEngine
{
	public class Sprite : Object
	{
		private Sprite()
		{
		}

		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			Sprite s = new Sprite();
			s.texture = texture;
			s.rect = rect;
			s.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
			if (texture != null)
				s.name = texture.name;
			return s;
		}
	}
}

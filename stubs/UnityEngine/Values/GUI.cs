// Stand-in for the Unity engine's immediate-mode GUI (headless): nothing is drawn; a button is pressed only by a click the host or a test puts on it.
namespace UnityEngine
{
	public static class GUI
	{
		// A mouse click (GUI space: pixels from the top-left) seen by the OnGUI passes until cleared; null = no click.
		public static Vector2? click;

		public static bool Button(Rect position, string text)
		{
			if (!click.HasValue)
				return false;
			Vector2 p = click.Value;
			return p.x >= position.x && p.x < position.x + position.width && p.y >= position.y && p.y < position.y + position.height;
		}
	}
}

// Stand-in for the Unity engine's immediate-mode GUI (headless): nothing is drawn and no button is ever pressed.
namespace UnityEngine
{
	public static class GUI
	{
		public static bool Button(Rect position, string text)
		{
			return false;
		}
	}
}

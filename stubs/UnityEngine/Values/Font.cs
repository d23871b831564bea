// Stand-in for the Unity engine's Font (headless): a font asset with nothing to draw.
namespace UnityEngine
{
	public class Font : Object
	{
	}
}

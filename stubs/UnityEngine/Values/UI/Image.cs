// Stand-in for the Unity engine's UnityEngine.UI.Image (headless): a UI behaviour with nothing to draw (only enabled is used).
namespace UnityEngine.UI
{
	public class Image : MonoBehaviour
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}
}

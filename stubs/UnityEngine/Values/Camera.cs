// Stand-in for the Unity engine's Camera (headless): an inert camera with a simple orthographic projection (rotation ignored).
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public bool orthographic { get; set; } = true;
		public float orthographicSize { get; set; } = 5f;

		// The first live, enabled camera tagged "MainCamera", or null.
		public static Camera main
		{
			get
			{
				foreach (Camera c in FindObjectsOfType<Camera>())
				{
					if (c.enabled && c.gameObject.activeInHierarchy && c.tag == "MainCamera")
						return c;
				}
				return null;
			}
		}

		private float aspect { get { return Screen.height > 0 ? (float)Screen.width / Screen.height : 1f; } }

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Vector3 p = transform.position;
			float vx = Screen.width > 0 ? position.x / Screen.width : 0f;
			float vy = Screen.height > 0 ? position.y / Screen.height : 0f;
			return new Vector3(p.x + (vx * 2f - 1f) * orthographicSize * aspect, p.y + (vy * 2f - 1f) * orthographicSize, p.z + position.z);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 p = transform.position;
			float h = orthographicSize != 0f ? orthographicSize : 1f;
			return new Vector3(((position.x - p.x) / (h * aspect) + 1f) / 2f, ((position.y - p.y) / h + 1f) / 2f, position.z - p.z);
		}
	}
}

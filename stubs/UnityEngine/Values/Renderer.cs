// Stand-in for the Unity engine's Renderer (headless): an inert component that keeps its enabled flag, materials and sorting.
namespace UnityEngine
{
	public class Renderer : Component
	{
		private Material[] m_Materials;

		public bool enabled { get; set; } = true;

		public string sortingLayerName { get; set; } = "Default";

		// Like Unity's instance material: made on first use, one per renderer.
		public Material material
		{
			get { return materials[0]; }
			set { m_Materials = new Material[] { value }; }
		}

		public Material[] materials
		{
			get
			{
				if (m_Materials == null || m_Materials.Length == 0)
					m_Materials = new Material[] { new Material() };
				return m_Materials;
			}
			set { m_Materials = value; }
		}
	}
}

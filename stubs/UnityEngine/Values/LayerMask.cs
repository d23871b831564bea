// Stand-in for the Unity engine's LayerMask (headless): the layer name <-> index table.
namespace UnityEngine
{
	public struct LayerMask
	{
		private static readonly object gate = new object();
		private static readonly string[] names = CreateTable();

		private int m_Mask;

		public int value
		{
			get { return m_Mask; }
			set { m_Mask = value; }
		}

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }

		public static implicit operator LayerMask(int intVal)
		{
			LayerMask m = default(LayerMask);
			m.m_Mask = intVal;
			return m;
		}

		private static string[] CreateTable()
		{
			string[] t = new string[32];
			t[0] = "Default";
			t[1] = "TransparentFX";
			t[2] = "Ignore Raycast";
			t[4] = "Water";
			t[5] = "UI";
			return t;
		}

		// The game's user layers are named in the project settings: an unknown name is given the next free user slot (8..31).
		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName))
				return -1;
			lock (gate)
			{
				for (int i = 0; i < names.Length; i++)
				{
					if (names[i] == layerName)
						return i;
				}
				for (int i = 8; i < names.Length; i++)
				{
					if (names[i] == null)
					{
						names[i] = layerName;
						return i;
					}
				}
			}
			return -1;
		}

		public static string LayerToName(int layer)
		{
			if (layer < 0 || layer >= names.Length)
				return "";
			lock (gate)
				return names[layer] ?? "";
		}
	}
}

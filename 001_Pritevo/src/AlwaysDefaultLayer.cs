/*
 * Each frame, resets this GameObject's layer to the stored layer name, which Start sets to
 * "Default" and SetLayer can change.
 */
using UnityEngine;

public class AlwaysDefaultLayer : MonoBehaviour
{
	string layerName = string.Empty;

	void Start()
	{
		layerName = "Default";
	}

	void Update()
	{
		if (layerName != LayerMask.LayerToName(this.gameObject.layer))
		{
			this.gameObject.layer = LayerMask.NameToLayer(layerName);
		}
	}

	public void SetLayer(string newLayerName)
	{
		layerName = newLayerName;
	}
}

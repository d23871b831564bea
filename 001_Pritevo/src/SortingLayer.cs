/*
 * Applies LayerName to this object's Renderer once in Start; later changes to LayerName are not
 * applied.
 */
using UnityEngine;

/// <summary>
/// レンダラー（パーティクル等）のソートレイヤーを名前で指定する。IngameSorintLayer が付ける
/// </summary>
public class SortingLayer : MonoBehaviour
{
	public string LayerName;

	void Start()
	{
		Renderer r = GetComponent<Renderer>();
		if (r != null)
		{
			r.sortingLayerName = LayerName;
		}
	}
}

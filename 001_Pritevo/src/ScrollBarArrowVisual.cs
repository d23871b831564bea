/*
 * Keeps the scroll bar's up and down arrow sprites at the bar's own alpha, so the arrows fade
 * together with the bar.
 */
using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// UIScrollBarのAlphaに応じて、UIScroolBarの矢印のアルファを透明にする
/// </summary>
public class ScrollBarArrowVisual : MonoBehaviour {

	private UIScrollBar bar;
	private List<UISprite> arrows;

	/// <summary>
	/// Starting at -1 forces the first Update to copy the bar's alpha; after that, the alpha is
	/// copied only when it changes.
	/// </summary>
	float alpha = -1;

	// Use this for initialization
	void Start () {
		bar = GetComponent<UIScrollBar>();
		arrows = new List<UISprite>();
		arrows.Add(transform.FindChild("ArrowUp").GetComponent<UISprite>());
		arrows.Add(transform.FindChild("ArrowDown").GetComponent<UISprite>());
	}

	void Update()
	{
		if (bar.alpha != alpha)
		{
			alpha = bar.alpha;
			foreach (var sprite in arrows)
			{
				sprite.alpha = alpha;
			}
		}
	}
}

/*
 * The large ralmerex (榛名) card of the gacha result. Init shows a ralmerex item: its card
 * picture (from the character and effect ids, as Item.imageName names it), name and description.
 * The picture widgets and the text widgets fade separately: bg_alpha and textAlpha (the displays
 * bring up the picture first, then the text); SetTransparency sets both.
 */
using System.Collections.Generic;
using UnityEngine;
using Pritevo.MasterDataManager;

public class RalmerexImage : MonoBehaviour
{
	private List<UIWidget> bgWidgets = new List<UIWidget>();
	private List<UILabel> textWidgets = new List<UILabel>();
	private float m_bgAlpha = 1f;
	private float m_textAlpha = 1f;

	public float bg_alpha
	{
		get { return m_bgAlpha; }
		set
		{
			m_bgAlpha = Mathf.Clamp01(value);
			foreach (UIWidget w in bgWidgets)
				w.alpha = m_bgAlpha;
		}
	}

	public float textAlpha
	{
		get { return m_textAlpha; }
		set
		{
			m_textAlpha = Mathf.Clamp01(value);
			foreach (UILabel l in textWidgets)
				l.alpha = m_textAlpha;
		}
	}

	void Awake()
	{
		foreach (UIWidget w in GetComponentsInChildren<UIWidget>(true))
		{
			if (w is UILabel)
				textWidgets.Add((UILabel)w);
			else
				bgWidgets.Add(w);
		}
	}

	public void Init(MdItem mdItem)
	{
		Transform t;
		if ((t = transform.Find("Card")) != null)
			t.GetComponent<UISprite>().spriteName = "harunacard_" + string.Format("{0:D3}", mdItem.ralmerex_character_id) + "_" + mdItem.ralmerex_kouka_id;
		if ((t = transform.Find("Name")) != null)
			t.GetComponent<UILabel>().text = mdItem.name;
		if ((t = transform.Find("Description")) != null)
			t.GetComponent<UILabel>().text = mdItem.description;
		// Widgets just filled take the current fade.
		bg_alpha = m_bgAlpha;
		textAlpha = m_textAlpha;
	}

	public void SetTransparency(float alpha)
	{
		bg_alpha = alpha;
		textAlpha = alpha;
	}
}

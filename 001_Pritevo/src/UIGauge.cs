/*
 * Base of the gauges (ExpGauge, StatusGauge). Awake takes the fill sprite from the first child
 * and the gauge's label from the second; the subclasses take further children themselves. Update
 * calls UpdateGauge, which the subclasses fill in (the label's text is theirs); the base only
 * keeps the label's alpha with the bar's, so a faded gauge fades whole.
 */
using UnityEngine;

public class UIGauge : MonoBehaviour
{
	protected UISprite fillSprite;
	protected UILabel gaugeLabel;

	protected virtual void Awake()
	{
		fillSprite = transform.GetChild(0).GetComponent<UISprite>();
		gaugeLabel = transform.GetChild(1).GetComponent<UILabel>();
	}

	protected virtual void Update()
	{
		UpdateGauge();
	}

	protected virtual void UpdateGauge()
	{
		gaugeLabel.alpha = fillSprite.alpha;
	}
}

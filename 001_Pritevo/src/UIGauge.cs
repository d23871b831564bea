/*
 * Base of the gauges (ExpGauge, StatusGauge). Awake takes the fill sprite from the first child
 * and the gauge's label from the second; the subclasses take further children themselves. Update
 * calls UpdateGauge, which the subclasses fill in; the base shows the fill as a percentage.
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
		gaugeLabel.text = Mathf.FloorToInt(fillSprite.fillAmount * 100f) + "%";
	}
}

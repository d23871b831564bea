/*
 * A gauge with a second label, taken from the fourth child. SetGauge fills it by cur/max and
 * labels it "cur/max" unless a text is given.
 */
using UnityEngine;

public class StatusGauge : UIGauge {

    private UILabel text2;

    protected override void Awake()
    {
        base.Awake();
        text2 = transform.GetChild(3).GetComponent<UILabel>();
    }

    /// <summary>
    /// ゲージ更新
    /// </summary>
    public void SetGauge(int cur, int max, string str = "", string str2="")
    {
        // Capped at 1. A max of 0 gives infinity, which becomes 1, or NaN when cur is 0 too. NaN
        // fails the check below, so the fill keeps its old value, as it also does for a negative
        // cur.
        float ratio = (float)cur / (float)max;
        if(ratio > 1.0f)
        {
            ratio = 1.0f;
        }
        float fillRatio = ratio;
        gaugeLabel.text = (str == string.Empty) ? cur.ToString() + "/" + max.ToString() : str;

        if (fillRatio >= 0.0f)
        {
            fillSprite.fillAmount = fillRatio;
        }
        if (str2 != string.Empty) text2.text = str2;
    }

    /// <summary>
    /// ゲージ最大値更新
    /// </summary>
    public void SetGaugeMax(string str = "")
    {
        // Shows a full bar with the text 0, and changes the second label only when a text is
        // given.
        gaugeLabel.text = "0";
        fillSprite.fillAmount = 1.0f;
        if (str != string.Empty) text2.text = str;
    }

}

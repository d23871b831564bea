/*
 * Shows one row of an item status comparison. The row is either a before-and-after pair with a
 * colored arrow or a single value, and its parts are child objects found by their position.
 */
using UnityEngine;

public class ItemStatusNode : MonoBehaviour
{
	private UILabel title;
	private UILabel before;
	private Transform bg;
	private UISprite arrow;
	private UILabel after;
	private UILabel value;

    void Awake()
    {
		// Relies on child order: 0 is the background, 1 the title, 2 before, 3 after and 4 value.
		// The arrow sits two levels under the background.
		bg = transform.GetChild (0).transform;
        title = transform.GetChild(1).GetComponent<UILabel>();
        before = transform.GetChild(2).GetComponent<UILabel>();
        after = transform.GetChild(3).GetComponent<UILabel>();
        value = transform.GetChild(4).GetComponent<UILabel>();
        arrow = bg.transform.GetChild(0).GetChild(0).GetComponent<UISprite>();

    }

    public void Init(string title, int before, int after, string beforeStr,string afterStr)
	{
		value.gameObject.SetActive (false);
		this.title.text = title;
		this.before.text = beforeStr;
		this.after.text = afterStr;

		bg.GetChild (0).gameObject.SetActive (true);
		bg.GetChild (1).gameObject.SetActive (false);

        // This compares the title parameter, not the label field. For 呪い the arrow is red only
        // when after equals 1.
        if (title == "呪い")
        {
            arrow.spriteName = after == 1 ? "arrow_red" : "arrow_white";

        }
        else if (title == "特性")
        {
            // Only the sign matters here. The arrow is white when both values are positive or both
            // are not, red when a positive value drops to zero or less, and blue when a value
            // rises above zero.
            arrow.spriteName = before > 0 == after > 0 ? "arrow_white" : before > 0 ? "arrow_red" : "arrow_blue";
        }
        else
        {
            // Otherwise a lower after value shows red and a higher one blue; for example, 10 to 7
            // shows red.
            arrow.spriteName = before == after ? "arrow_white" : before > after ? "arrow_red" : "arrow_blue";
        }
	}

	public void Init(string title, string value)
	{
		before.gameObject.SetActive (false);
		after.gameObject.SetActive (false);
		this.value.gameObject.SetActive (true);
		this.title.text = title;
		this.title.transform.localPosition = new Vector3 (-90, 0);
		this.value.text = value;
		this.value.transform.localPosition = new Vector3 (131, 0);

		bg.GetChild (0).gameObject.SetActive (false);
		bg.GetChild (1).gameObject.SetActive (true);
		arrow.gameObject.SetActive(false);
	}
}

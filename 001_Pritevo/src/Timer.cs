/*
 * Caches the sibling UILabel at Start; SetText then displays given strings.
 */
using UnityEngine;

public class Timer : MonoBehaviour {
	UILabel label;

	public Timer () {}

	void Start () {
        label = GetComponent<UILabel>();
	}

    public void SetText(string str)
    {
        // Start must run first, else label is null.
        label.text = str;
    }
}

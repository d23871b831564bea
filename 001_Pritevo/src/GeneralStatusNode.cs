/*
 * Fills a status row's title and shows either its value child or its gauge child, never both.
 */
using UnityEngine;

public class GeneralStatusNode : MonoBehaviour
{
    private UILabel title;
    private Transform value;
    private Transform gauge;

    // Use this for initialization
    private void Awake()
    {
        // The title label is a grandchild under child 0; child 1 holds the value and child 2 the
        // gauge.
        title = transform.GetChild(0).GetChild(0).GetComponent<UILabel>();
        value = transform.GetChild(1);
        gauge = transform.GetChild(2);
    }

    public void Init(string title, bool withGauge = false)
    {
        this.title.text = title;
        value.gameObject.SetActive(!withGauge);
        gauge.gameObject.SetActive(withGauge);
    }
}

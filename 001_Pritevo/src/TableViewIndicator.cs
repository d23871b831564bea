/*
 * Finds the sort and size buttons under this indicator, shifts the sort button in 4:3 screen mode,
 * and re-activates both buttons each time the indicator is enabled.
 */
using UnityEngine;

using Pritevo.Audio;
using Pritevo.Utility;
using Pritevo.Utility.NotEditor;
using Debug = Pritevo.Utility.NotEditor.Debug;

public class TableViewIndicator : MonoBehaviour
{
    private SortButton sortButton;
    private SwitchSizeButton sizeButton;

    // Use this for initialization
    private void Start()
    {
        // The child names must match exactly, or FindChild returns null and GetComponent on it
        // throws.
        sortButton = transform.FindChild("SortButton").GetComponent<SortButton>();
        sizeButton = transform.FindChild("SwitchSize").GetComponent<SwitchSizeButton>();

        // ボタン位置調整.
        if(GameManager.screenMode == GameManager.ScreenMode.SCREEN_4_3)
        {
            sortButton.transform.localPosition = new Vector3(160, 95, 0);
        }
    }

    private void OnEnable()
    {
        Debug.Log("TableViewIndicator.OnEnable");
        // OnEnable runs before Start on the first enable, so the fields can still be null here.
        if(sortButton != null)
        {
            sortButton.gameObject.SetActive(true);
        }
        if (sizeButton != null)
        {
            sizeButton.gameObject.SetActive(true);
        }
    }
}

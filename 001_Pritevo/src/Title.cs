/*
 * Loads the "Outgame" scene as soon as a new touch begins on the title screen.
 */
using UnityEngine;
using Pritevo.Common;
using Pritevo.Utility.NotEditor;
using Debug = Pritevo.Utility.NotEditor.Debug;

public class Title : MonoBehaviour
{
    // Use this for initialization
    private void Start()
    {

    }

    // Update is called once per frame
    private void Update()
    {
        Debug.Log("TouchCount = " + Input.touchCount);
        if (Input.touchCount > 0)
        {
            Touch t = Input.GetTouch(0);

            Vector2 pos = Camera.main.ScreenToWorldPoint(t.position);
            // Only the start of the first touch triggers the load, so a held touch loads once.
            if (t.phase == TouchPhase.Began)
            {
                SceneManager.Instance.loadScene("Outgame");
            }
        }
    }
}

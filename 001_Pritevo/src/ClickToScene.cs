/*
 * Title-screen start button: Press plays the touch-to-start effect, forwards the press to the
 * title scene, then disables its UIButton.
 */
using UnityEngine;

public class ClickToScene : MonoBehaviour
{
	public string sceneName;

	[SerializeField]
	private Pritevo.Ingame.TitleScene title;

	[SerializeField]
	private UIObjectWithAnimation touchToStart = null;

	void Start()
	{

	}

	void Update()
	{
	}

	public void Press()
	{
		if( title == null )
		{
			title = GameObject.Find( "TitleScene" ).GetComponent<Pritevo.Ingame.TitleScene>();
		}

		touchToStart.ScaleAndDelete();
		title.Press();
		GetComponent<UIButton>().enabled = false;
	}
}

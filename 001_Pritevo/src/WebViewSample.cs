/*
 * Creates a WebViewObject as a child that loads a page and shows it, placed either by pixel
 * margins or by center and scale. It logs the view's messages and destroys the view when this
 * component is disabled.
 */
using UnityEngine;

public class WebViewSample : MonoBehaviour
{
	WebViewObject webViewObject;

	string url = "http://www.pachinko-site.example/latest/game/";

	void Start()
	{
	}

	public void Init(int top = 100, int right = 200, int bottom = 200, int left = 200, string url = "")
	{
		// An empty argument keeps the current url field, and the Vector3 overload always loads
		// that field.
		if (url != string.Empty)
		{
			this.url = url;
		}

		webViewObject = (new GameObject("WebViewObject")).AddComponent<WebViewObject>();
		webViewObject.Init(
			msg => {
				Pritevo.Utility.NotEditor.Debug.Log(msg);
			},
			transparent:false
		);
		webViewObject.LoadURL(this.url);
		// SetMargins takes left, top, right, bottom, which is a different order from this method's
		// parameters.
		webViewObject.SetMargins(left, top, right, bottom);
		webViewObject.SetVisibility(true);
		webViewObject.transform.SetParent(transform);
	}

	public void Init(Vector3 center, Vector3 scale)
	{
		webViewObject = (new GameObject("WebViewObject")).AddComponent<WebViewObject>();
		webViewObject.Init(
			msg => {
				Pritevo.Utility.NotEditor.Debug.Log(msg);
			},
			transparent:false
		);
		webViewObject.LoadURL(url);
		webViewObject.SetCenterPositionWithScale(center, scale);
		webViewObject.SetVisibility(true);
		webViewObject.transform.SetParent(transform);
	}

	private void OnDisable()
	{
		if (webViewObject != null)
		{
			Destroy(webViewObject.gameObject);
		}
	}
}

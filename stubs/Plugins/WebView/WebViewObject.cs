// Stand-in for the embedded-browser plug-in's WebViewObject (headless): keeps the URL, margins, placement and visibility it is given.
using System;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
	public Action<string> callback;
	public bool transparent;
	public string url;
	public int marginLeft, marginTop, marginRight, marginBottom;
	public Vector3 center, scale;
	public bool visibility;

	public void Init(Action<string> cb = null, bool transparent = false)
	{
		callback = cb;
		this.transparent = transparent;
	}

	public void LoadURL(string url) { this.url = url; }

	public void SetMargins(int left, int top, int right, int bottom)
	{
		marginLeft = left; marginTop = top; marginRight = right; marginBottom = bottom;
	}

	public void SetCenterPositionWithScale(Vector3 center, Vector3 scale)
	{
		this.center = center; this.scale = scale;
	}

	public void SetVisibility(bool v) { visibility = v; }
}

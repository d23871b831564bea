/*
 * A scrollable panel that holds a Map. It sizes the panel to the screen's aspect ratio and tweens
 * its position to focus a map symbol or a point. It keeps the panel's clip offset opposite its
 * position so the visible area follows. SwitchFocusRegion finds the scroll view and the child Map,
 * and it caches the scroll direction that the transPosition setter uses for clamping.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

using Pritevo;

public class MapView : TweeningObject {
	private bool moving;
	private UIPanel panel;
    private UIScrollView _scrollView;
    private bool _horizontal;
    private Map _map;

	/// <summary>
	/// Uses the same 0.4 scale that Map uses for icon positions; the id is a map symbol id.
	/// </summary>
	private Vector3 iconPos (int symbol_id) {
		return MasterDataManager.MasterData.mapsymbol.forSymbolId(symbol_id).pos * 0.4f;
	}

    protected override void Awake ()
    {
        base.Awake ();
        panel = GetComponent<UIPanel>();

       	SetScrollLimit ();
    }

    protected override void Start ()
    {
        _scrollView = GetComponent<UIScrollView> ();
    }

	/// <summary>
	/// Widens the panel to match the screen aspect at its current height. For example, a height of
	/// 1280 on a 1920x1080 screen gives a width of about 2276.
	/// </summary>
	private void SetScrollLimit() {
		float panelRatio = panel.width / panel.height;
		float screenRatio = (float)Screen.width / (float)Screen.height;
		float scroll_img = panel.height * screenRatio;
		panel.SetRect(0f, 0f, scroll_img, panel.height);
    }

    public Vector3 transPosition {
        set {
            // Horizontal scrolling keeps y and clamps x to half of the map's overflow beyond the
            // panel. For example, a map 2000 wide in a panel 1280 wide gives a limit of 360, so
            // 500 becomes 360.
            if (_horizontal) {
                value.y = this.transform.localPosition.y;

			    // scrollbounce で画像からはみ出るエラー対応
			    float size = _map.GetMapSize ();
			    float max = (size - panel.width) * 0.5f;
			    if (max < value.x && value.x > 0) {
				    value.x = max;
			    } else if (-max > value.x && value.x < 0) {
				    value.x = -max;
			    }
            }

            this.transform.localPosition = value;
			// The clip offset moves opposite to the transform, so the panel's clipped area stays
			// in place on screen.
			clipOffset = -value;
        }
        get {
            return transform.localPosition;
        }
    }

	public Vector3 clipOffset {
		set {
			panel.clipOffset = value;
		}
		get {
			return panel.clipOffset;
		}
	}

    public IEnumerator SwitchFocusRegion (int regionIdx, float delay = 0f)
    {
        if (_scrollView == null) {
            _scrollView = GetComponent<UIScrollView> ();
        }

        if (_map == null) {
            _map = GetComponentInChildren<Map> ();
        }

        _horizontal = _scrollView.movement == UIScrollView.Movement.Horizontal;

        moving = true;
        float scaleX = transform.localScale.x;
        Vector3 targetPos = -iconPos (regionIdx);
        Vector3 targetOffset = -targetPos;

        Pritevo.Utility.NotEditor.Debug.LogFormat("SwitchFocusRegion: {0}, {1}", regionIdx, targetPos);

        bool scrollComplete = false;
        bool offsetComplete = false;

		// Tweens through transPosition so every step is clamped; the coroutine ends only after the
		// tween completes.
		DOTween.To(() => transPosition, (x) => transPosition = x, targetPos, moveDuration)
            .SetDelay(delay)
            .SetEase(myEase)
            .OnComplete(() => { scrollComplete = true; offsetComplete = true; });

        while (!scrollComplete || !offsetComplete) {
            yield return null;
        }
    }

    public IEnumerator SwitchFocusRegion (Vector3 focusPos, float delay = 0f) {
        moving = true;

        if (_scrollView == null) {
            _scrollView = GetComponent<UIScrollView> ();
        }

        _horizontal = _scrollView.movement == UIScrollView.Movement.Horizontal;

        if (_map == null) {
            _map = GetComponentInChildren<Map> ();
        }

        Vector3 targetPos = focusPos;
        Vector3 targetOffset = -focusPos;

        bool scrollComplete = false;
        bool offsetComplete = false;

		DOTween.To(() => transPosition, (x) => transPosition = x, targetPos, moveDuration)
			.SetDelay (delay)
			.SetEase (myEase)
			.OnComplete (() => {
			scrollComplete = true;
			offsetComplete = true;
		});

		while (!scrollComplete || !offsetComplete) {
			yield return null;
		}
	}

	/// <summary>
	/// Expects _map to have been found by an earlier SwitchFocusRegion call. It releases the map's
	/// layer and draw queue before the inherited slide.
	/// </summary>
	public virtual void MoveAndDestroy(float delay = 0) {
		_map.Release();

		base.MoveAndDestroy(delay);
	}
}

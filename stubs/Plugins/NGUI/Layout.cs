// Stand-in for NGUI's layout and scrolling (UIGrid, UIScrollView, UIDragScrollView, UIDragObject, UICenterOnChild) (headless): children are ordered and placed, views scroll by moving the panel.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : UIWidgetContainer
{
	public enum Arrangement { Horizontal, Vertical }
	public enum Sorting { None, Alphabetic }

	public Arrangement arrangement = Arrangement.Horizontal;
	public Sorting sorting = Sorting.Alphabetic;
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool hideInactive = true;

	protected virtual void Start() { Reposition(); }

	// The grid's children in layout order (by name, digit runs by value, unless sorting is None), inactive ones left out; a new list each call.
	public List<Transform> GetChildList()
	{
		List<Transform> list = new List<Transform>();
		Transform t = transform;
		for (int i = 0; i < t.childCount; i++)
		{
			Transform c = t.GetChild(i);
			if (!hideInactive || c.gameObject.activeSelf) list.Add(c);
		}
		if (sorting == Sorting.Alphabetic)
		{
			// stable: equal names keep their sibling order
			List<Transform> sorted = new List<Transform>(list);
			list.Clear();
			foreach (Transform c in sorted)
			{
				int at = list.Count;
				while (at > 0 && CompareNames(list[at - 1].name, c.name) > 0) at--;
				list.Insert(at, c);
			}
		}
		return list;
	}

	// "Node2" before "Node10": runs of digits compare by value, the rest ordinally.
	static int CompareNames(string a, string b)
	{
		int i = 0, j = 0;
		while (i < a.Length && j < b.Length)
		{
			if (char.IsDigit(a[i]) && char.IsDigit(b[j]))
			{
				int si = i, sj = j;
				while (i < a.Length && char.IsDigit(a[i])) i++;
				while (j < b.Length && char.IsDigit(b[j])) j++;
				string na = a.Substring(si, i - si).TrimStart('0'), nb = b.Substring(sj, j - sj).TrimStart('0');
				if (na.Length != nb.Length) return na.Length - nb.Length;
				int c = string.CompareOrdinal(na, nb);
				if (c != 0) return c;
			}
			else
			{
				if (a[i] != b[j]) return a[i] - b[j];
				i++;
				j++;
			}
		}
		return (a.Length - i) - (b.Length - j);
	}

	public Transform GetChild(int index)
	{
		List<Transform> list = GetChildList();
		return index >= 0 && index < list.Count ? list[index] : null;
	}

	// Takes the child out of the grid (detaches it) and lays out the rest.
	public bool RemoveChild(Transform t)
	{
		if (t == null || t.parent != transform) return false;
		t.SetParent(null);
		Reposition();
		return true;
	}

	// Puts t under the grid and lays the grid out again.
	public void AddChild(Transform t)
	{
		if (t == null) return;
		t.SetParent(transform);
		Reposition();
	}

	// Places the children cell by cell, row after row (maxPerLine cells a line, 0 = one line).
	public void Reposition()
	{
		List<Transform> list = GetChildList();
		int x = 0, y = 0;
		foreach (Transform c in list)
		{
			float z = c.localPosition.z;
			c.localPosition = arrangement == Arrangement.Horizontal
				? new Vector3(cellWidth * x, -cellHeight * y, z)
				: new Vector3(cellWidth * y, -cellHeight * x, z);
			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				y++;
			}
		}
	}
}

[RequireComponent(typeof(UIPanel))]
public class UIScrollView : MonoBehaviour
{
	public enum Movement { Horizontal, Vertical, Unrestricted, Custom }

	public Movement movement = Movement.Horizontal;
	public UIProgressBar horizontalScrollBar;
	public UIProgressBar verticalScrollBar;

	UIPanel mPanel;
	bool mPressed;
	bool mStartKept;
	Vector3 mStartPos;
	Vector2 mStartOffset;

	public UIPanel panel
	{
		get
		{
			if (mPanel == null)
			{
				mPanel = GetComponent<UIPanel>();
				if (mPanel == null) mPanel = gameObject.AddComponent<UIPanel>();
			}
			return mPanel;
		}
	}

	// True while a press on the view (or a UIDragScrollView under it) lasts.
	public bool isDragging { get { return mPressed; } }

	protected virtual void Awake() { KeepStart(); }

	void KeepStart()
	{
		if (mStartKept) return;
		mStartKept = true;
		mStartPos = transform.localPosition;
		mStartOffset = panel.clipOffset;
	}

	// Scrolls the content by delta: the panel moves, its clip offset the other way, only along the allowed axes.
	public void MoveRelative(Vector3 delta)
	{
		if (movement == Movement.Horizontal) delta.y = 0f;
		else if (movement == Movement.Vertical) delta.x = 0f;
		transform.localPosition = transform.localPosition + delta;
		Vector2 co = panel.clipOffset;
		co.x -= delta.x;
		co.y -= delta.y;
		panel.clipOffset = co;
	}

	// Back to where the content started (the top / left), stopping any spring.
	public void ResetPosition()
	{
		KeepStart();
		SpringPanel sp = GetComponent<SpringPanel>();
		if (sp != null) sp.enabled = false;
		transform.localPosition = mStartPos;
		panel.clipOffset = mStartOffset;
		if (verticalScrollBar != null) verticalScrollBar.value = 0f;
		if (horizontalScrollBar != null) horizontalScrollBar.value = 0f;
	}

	// A press stops any spring; its release lets a UICenterOnChild under the view snap to the nearest child.
	public void Press(bool pressed)
	{
		mPressed = pressed;
		if (pressed)
		{
			SpringPanel sp = GetComponent<SpringPanel>();
			if (sp != null) sp.enabled = false;
		}
		else
		{
			UICenterOnChild c = GetComponentInChildren<UICenterOnChild>();
			if (c != null) c.Recenter();
		}
	}

	public void Drag(Vector2 delta)
	{
		if (mPressed) MoveRelative(new Vector3(delta.x, delta.y, 0f));
	}
}

// Passes presses and drags on its object to the scroll view.
public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;

	UIScrollView view
	{
		get
		{
			if (scrollView == null) scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
			return scrollView;
		}
	}

	public void OnPress(bool pressed)
	{
		if (view != null && NGUITools.GetActive(this)) view.Press(pressed);
	}

	public void OnDrag(Vector2 delta)
	{
		if (view != null && NGUITools.GetActive(this)) view.Drag(delta);
	}
}

// Drag-to-move of an object; headless nothing drags it, only enabled is used.
public class UIDragObject : MonoBehaviour { }

// Centres the scroll view on one of its children (the nearest one at start), springing the panel there.
public class UICenterOnChild : MonoBehaviour
{
	public delegate void OnCenterCallback(GameObject centeredObject);

	public float springStrength = 8f;
	public OnCenterCallback onCenter;
	GameObject mCenteredObject;
	UIScrollView mScrollView;

	public GameObject centeredObject { get { return mCenteredObject; } }

	protected virtual void Start() { Recenter(); }

	UIScrollView scrollView
	{
		get
		{
			if (mScrollView == null) mScrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
			return mScrollView;
		}
	}

	// The position of t in the panel's space (parents' offsets added up; scale and rotation are ignored).
	static Vector3 InPanel(Transform t, Transform panel)
	{
		Vector3 p = Vector3.zero;
		for (; t != null && t != panel; t = t.parent) p += t.localPosition;
		return p;
	}

	Vector3 ViewCentre(UIPanel panel)
	{
		Vector4 r = panel.baseClipRegion;
		return new Vector3(r.x + panel.clipOffset.x, r.y + panel.clipOffset.y, 0f);
	}

	// Centres on the active child nearest to the view's centre.
	public void Recenter()
	{
		UIScrollView sv = scrollView;
		if (sv == null) return;
		Vector3 centre = ViewCentre(sv.panel);
		Transform best = null;
		float bestDist = float.MaxValue;
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform c = transform.GetChild(i);
			if (!c.gameObject.activeInHierarchy) continue;
			float d = (InPanel(c, sv.transform) - centre).sqrMagnitude;
			if (d < bestDist) { bestDist = d; best = c; }
		}
		if (best != null) CenterOn(best);
	}

	public void CenterOn(Transform target)
	{
		UIScrollView sv = scrollView;
		if (target == null || sv == null) return;
		mCenteredObject = target.gameObject;
		Vector3 offset = InPanel(target, sv.transform) - ViewCentre(sv.panel);
		if (sv.movement == UIScrollView.Movement.Horizontal) offset.y = 0f;
		else if (sv.movement == UIScrollView.Movement.Vertical) offset.x = 0f;
		offset.z = 0f;
		SpringPanel.Begin(sv.gameObject, sv.transform.localPosition - offset, springStrength);
		if (onCenter != null) onCenter(mCenteredObject);
	}
}

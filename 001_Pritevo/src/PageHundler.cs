/*
 * Base of the page controllers (the *Menu classes). GameManager calls MyUpdate on each of them
 * every frame; MyUpdate asks CheckDisplayFlag whether the page is the current one and calls
 * ActivateContents when the answer changes. The default ActivateContents shows or hides
 * menuRoot, the page's root object (the first child when none is set in the scene). The sort
 * hooks are answered only by the pages that have a sort view.
 */
using UnityEngine;
using Pritevo.Utility;

public abstract class PageHundler : MonoBehaviour
{
	/// <summary>
	/// The sub pages of a page; each page declares its own.
	/// </summary>
	protected enum Sub
	{
		None,
	}

	[SerializeField]
	protected GameObject menuRoot;

	/// <summary>
	/// Last answer of CheckDisplayFlag; pages start hidden.
	/// </summary>
	private bool displayed;

	protected virtual void Awake()
	{
		FindMenuRoot();
	}

	protected virtual void Start()
	{
		FindMenuRoot();
	}

	private void FindMenuRoot()
	{
		if (menuRoot == null && transform.childCount > 0)
			menuRoot = transform.GetChild(0).gameObject;
	}

	public virtual void MyUpdate()
	{
		bool flag = CheckDisplayFlag();
		if (flag != displayed)
		{
			displayed = flag;
			ActivateContents(flag);
		}
	}

	protected abstract bool CheckDisplayFlag();

	protected virtual void ActivateContents(bool key)
	{
		if (menuRoot != null)
			menuRoot.SetActive(key);
	}

	/// <summary>
	/// Called by SortButton; a page without a sort view ignores it.
	/// </summary>
	public virtual void SwitchToSort()
	{
		NotEditor.Debug.LogWarning("SwitchToSort: no sort view on " + name);
	}

	/// <summary>
	/// Called by SortNode with the chosen sort; a page without a sort view ignores it.
	/// </summary>
	public virtual void BackFromGeneralSort(int sortIndex)
	{
		NotEditor.Debug.LogWarning("BackFromGeneralSort(" + sortIndex + "): no sort view on " + name);
	}
}

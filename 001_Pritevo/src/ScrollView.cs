/*
 * Base of the list and grid views built on NGUI's UIScrollView. Awake takes the UIScrollView
 * and UIGrid of the object. Until the nodes are built (m_awake false), Update builds them once
 * CheckDisplayFlag allows it: CreateNodes makes numOfNode copies of m_node under the view, lets
 * AddCommand fill each and resets the scroll position; an empty list calls ActionForEmpty, which
 * shows SetMessage. Views that build by themselves set m_awake true or do not call base.Update.
 * Reload rebuilds, at most once a second unless forced. SetClamp keeps the scroll position
 * between two y values and ScrollBlock steps it by rows.
 */
using UnityEngine;

public class ScrollView : MonoBehaviour
{
	/// <summary>
	/// Node prefab copied by CreateNodes.
	/// </summary>
	[SerializeField]
	protected Transform m_node;
	protected int numOfNode;
	protected UIScrollView myUIScrollView;
	protected UIGrid myUIGrid;
	/// <summary>
	/// True once the nodes are built; while false, Update builds them.
	/// </summary>
	protected bool m_awake;
	/// <summary>
	/// Seconds before the next unforced Reload is taken.
	/// </summary>
	protected float reloadWait;
	protected bool reloadFlag;

	private bool clamped;
	private float clampTop;
	private float clampBottom;
	private GameObject emptyMessage;

	public bool isDragging
	{
		get { return myUIScrollView != null && myUIScrollView.isDragging; }
	}

	protected virtual void Awake()
	{
		myUIScrollView = GetComponent<UIScrollView>();
		myUIGrid = GetComponent<UIGrid>();
	}

	protected virtual void Start()
	{
		if (myUIScrollView == null)
			myUIScrollView = GetComponent<UIScrollView>();
	}

	protected virtual void Update()
	{
		if (!m_awake && CheckDisplayFlag())
		{
			m_awake = true;
			CreateNodes();
			if (numOfNode == 0)
				ActionForEmpty();
		}
		if (clamped && myUIScrollView != null && !myUIScrollView.isDragging)
		{
			float y = transform.localPosition.y;
			float target = Mathf.Clamp(y, clampTop, Mathf.Max(clampTop, clampBottom));
			if (!Mathf.Approximately(y, target))
				SpringPanel.Begin(myUIScrollView.gameObject, new Vector3(transform.localPosition.x, target, transform.localPosition.z), 8f);
		}
	}

	private void LateUpdate()
	{
		if (reloadWait > 0f)
			reloadWait -= Time.deltaTime;
	}

	protected virtual bool CheckDisplayFlag()
	{
		return true;
	}

	protected virtual void CreateNodes()
	{
		for (int i = 0; i < numOfNode; i++)
		{
			Transform node = Instantiate(m_node);
			node.SetParent(transform);
			node.localScale = Vector3.one;
			AddCommand(node.gameObject, i);
		}
		if (myUIGrid != null)
			myUIGrid.Reposition();
		if (myUIScrollView != null)
			myUIScrollView.ResetPosition();
	}

	protected virtual void AddCommand(GameObject target, int index)
	{
		target.name = m_node.name + index;
	}

	protected virtual string SetMessage()
	{
		return string.Empty;
	}

	/// <summary>
	/// Shows SetMessage in a label under the view.
	/// </summary>
	protected virtual void ActionForEmpty()
	{
		string message = SetMessage();
		if (string.IsNullOrEmpty(message) || emptyMessage != null)
			return;
		emptyMessage = new GameObject("EmptyMessage");
		emptyMessage.transform.SetParent(transform);
		emptyMessage.transform.localPosition = Vector3.zero;
		emptyMessage.transform.localScale = Vector3.one;
		emptyMessage.AddComponent<UILabel>().text = message;
	}

	public virtual void Reload(bool forceful = false)
	{
		if (reloadWait > 0f && !forceful)
			return;
		for (int i = transform.childCount - 1; i > -1; i--)
			Destroy(transform.GetChild(i).gameObject);
		emptyMessage = null;
		m_awake = false;
		reloadWait = 1f;
	}

	protected void SetClamp(float top, float bottom)
	{
		clamped = true;
		clampTop = top;
		clampBottom = bottom;
	}

	/// <summary>
	/// Scrolls by step rows (grid cell height), kept within the clamp.
	/// </summary>
	protected void ScrollBlock(int step)
	{
		float cell = myUIGrid != null && myUIGrid.cellHeight > 0f ? myUIGrid.cellHeight : 1f;
		float y = transform.localPosition.y + step * cell;
		if (clamped)
			y = Mathf.Clamp(y, clampTop, Mathf.Max(clampTop, clampBottom));
		SpringPanel.Begin(myUIScrollView.gameObject, new Vector3(transform.localPosition.x, y, transform.localPosition.z), 8f);
	}
}

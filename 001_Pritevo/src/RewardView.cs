/*
 * Shows the rewards in OtherMenu.reward as a scrolling column of RewardNode entries, with an arrow
 * panel whose two buttons scroll it. Start builds the panel beside the list and wires its buttons.
 * The CreateNodes override lays out one node per reward and limits scrolling to the list's height.
 */
using UnityEngine;
using DG.Tweening;

public class RewardView : ScrollView {
	[SerializeField]
	private GameObject rankingIndicator;
	GameObject arrowPanel;
	GameObject arrowTop, arrowBottom;
	UIButton arrowButtonTop, arrowButtonBottom;
	float originScrollPosY;
	float offset = 80;

	protected override void Awake(){
		base.Awake();
		m_awake = false;
	}


	protected override void Start() {
		arrowPanel = Instantiate(rankingIndicator) as GameObject;
		arrowPanel.transform.SetParent(transform.parent.transform);
		arrowPanel.transform.localPosition = new Vector3(180, -50f);
		arrowPanel.transform.localScale = Vector3.one;
		// The arrows are taken by child index, so the prefab must keep the top arrow first and the
		// bottom arrow second.
		arrowTop = arrowPanel.transform.GetChild(0).gameObject;
		arrowBottom = arrowPanel.transform.GetChild(1).gameObject;
		arrowButtonTop = arrowPanel.transform.FindChild("ArrowButtonTop").GetComponent<UIButton>();
		EventDelegate.Add(arrowButtonTop.onClick, new EventDelegate.Callback(PressArrowTop));
		arrowButtonBottom = arrowPanel.transform.FindChild("ArrowButtonBottom").GetComponent<UIButton>();
		EventDelegate.Add(arrowButtonBottom.onClick, new EventDelegate.Callback(PressArrowBottom));
	}


	protected override bool CheckDisplayFlag() {
		return true;
	}

	protected override void CreateNodes() {
		for (int nodeCount = 0; nodeCount < OtherMenu.reward.Count; nodeCount ++) {
			Transform newNode = Instantiate(m_node) as Transform;
			newNode.SetParent(this.transform);
			// Each node steps down by offset, so with 80 the third reward (index 2) sits at y =
			// -160.
			newNode.transform.localPosition = new Vector2(0, -offset * nodeCount);
			newNode.transform.localScale = Vector3.one;
			newNode.GetComponent<RewardNode>().Init(OtherMenu.reward[nodeCount]);
		}
		myUIScrollView.ResetPosition();
		originScrollPosY = transform.localPosition.y;
		numOfNode = OtherMenu.reward.Count;
		originScrollPosY = transform.localPosition.y;
		var clampTop = originScrollPosY;
		var cellHeight = this.GetComponent<UIGrid>().cellHeight;
		// The bottom clamp allows one cell of scrolling per reward beyond the first two: five
		// rewards with a cell height of 80 give clampTop + 240.
		var clampBottom = clampTop + cellHeight * (numOfNode - 2);
		SetClamp(clampTop, clampBottom);
	}

	public void PressArrowTop() {
		ScrollBlock(-10);
	}

	public void PressArrowBottom() {
		ScrollBlock(10);
	}

}

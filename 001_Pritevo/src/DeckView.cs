/*
 * Runs a three-slot carousel (left, center, right) over five decks that wrap around, with the
 * center slot holding the selected deck. When a drag ends or an arrow is pressed, the nodes rotate
 * one slot and only the node that wrapped is loaded with a new deck. The panel is then shifted by
 * one node width so the view doesn't jump, and SpringPanel eases it back to -480. Every change
 * writes the center deck to the player and saves it.
 */
using UnityEngine;
using System.Collections.Generic;
using Pritevo.Utility;
using Pritevo.Audio;

public class DeckView : ScrollView
{
	private const int NUMOFDECK = 5;
	// 一つの部隊の横幅
	private const float NODE_SCALE_X = 480;

	/// <summary>
	/// Drags shorter than this, in seconds, are not read as flicks. Their target slot comes from
	/// rounding the clip offset instead.
	/// </summary>
	private const float MinimumDurarionForDrag = 0.15f;

	private SpringPanel springPanel;
	private UIPanel panel;

	/// <summary>
	/// The y captured in Awake and reused as the fixed y for every snap target.
	/// </summary>
	private float snapTargetPosY;
	
	private float curFrame;
	
	private bool snapFlag = true;
	private bool firstSnap = true;
	private List<DeckNode> nodes = new List<DeckNode>();
	/// <summary>
	/// Ring buffer of recent x positions while dragging, indexed by curFrame modulo 10.
	/// </summary>
	private float[] prevPosX = new float[10];

	private float dragTimer;

	[SerializeField]
	private GameObject arrowsPrefab; // 左右の矢印
	
	private GameObject arrows;

	public int deckIndexCenter
	{
		get;
		set;
	}

	protected override void Awake()
	{
		base.Awake();
		
		m_awake = false;		//抽象キャンセルしているので。
		// Three nodes: 0 is left, 1 is center, 2 is right.
		numOfNode = 3;
		springPanel = GetComponent<SpringPanel>();
		panel = GetComponent<UIPanel>();
		snapTargetPosY = transform.localPosition.y;
		deckIndexCenter = GameManager.m_player.curDeckIndex;
	}

	protected override void Start()
	{
		base.Start();
		QuestMenu questMenu = GameObject.Find("QuestMenu").GetComponent<QuestMenu>();
		if(questMenu.IsStoryMode) {
			panel.depth = 81;
		}
		// Nodes sit at x = 480 * NodeIndex, so an offset of 480 and a position of -480 put the
		// center node in view.
		panel.clipOffset = new Vector3 (NODE_SCALE_X, -snapTargetPosY , 0);
		transform.localPosition = new Vector3(- NODE_SCALE_X, snapTargetPosY, 0);
		
		// 矢印は作りなおす
		
		arrows = Instantiate(arrowsPrefab) as GameObject;
		// Parented to the view's parent rather than to the view, so Remove has to destroy the
		// arrows separately.
		arrows.transform.parent = transform.parent;
		arrows.transform.localPosition = new Vector3(0, transform.localPosition.y, 0);
		arrows.transform.localScale = Vector3.one;

		if(questMenu.IsStoryMode) {
			UIPanel arrowPanel = arrows.GetComponent<UIPanel>();
			arrowPanel.depth = 81;
		}
		
		// Child 0 is the left arrow and child 1 the right arrow.
		EventDelegate.Add(arrows.transform.GetChild(0).gameObject.GetComponent<UIButton>().onClick, MoveToLeft);
		EventDelegate.Add(arrows.transform.GetChild(1).gameObject.GetComponent<UIButton>().onClick, MoveToRight);

		SetCurrentDeck ();
	}
	
	protected override bool CheckDisplayFlag()
	{
		return true;
	}

	protected override void Update()
	{
		base.Update();

		// Cycles 0..59. Since 60 is a multiple of 10, the buffer index wraps from 9 back to 0
		// without a gap.
		curFrame = curFrame >= 59 ? 0 : curFrame + 1;
		// マウスから指を離したとき
		if(snapFlag && !myUIScrollView.isDragging) {
			snapFlag = false;

			bool isSlide = true;
			if(dragTimer < MinimumDurarionForDrag) {
				isSlide = false;
			}
			dragTimer = 0;

			// snapFlag starts true, so this block also runs on the first Update with no drag. That
			// pass is skipped.
			if(firstSnap) {
				firstSnap = false;
				return;
			}

			int deckIndex = 1;
			if(isSlide) {
				// Looks back over up to five samples, newest first. A sample within 1 unit means
				// no motion. For example, x = -400 against a sample of -480 gives 80 > 50, so slot
				// 0 (the previous deck) is chosen.
				for (int ii = 0; ii < 5; ii++) {
					int arrayIndex = ((int)curFrame-ii) % prevPosX.Length;
					// C# % can return a negative value: curFrame 2 with ii 4 gives -2, which is
					// corrected to 8.
					arrayIndex = arrayIndex < 0 ? arrayIndex + prevPosX.Length : arrayIndex;
					if(Mathf.Abs(transform.localPosition.x - prevPosX[arrayIndex]) < 1) {
						break;
					}
					if(transform.localPosition.x - prevPosX[arrayIndex] > 50) {
						deckIndex = 0;
						break;
					} else if(transform.localPosition.x - prevPosX[arrayIndex] < -50) {
						deckIndex = 2;
						break;
					}
				}

				PlayArrowSe();
			}

			float offset = panel.clipOffset.x;

			int nodeIndex = -1;
			if(deckIndex != 1) {
				nodeIndex = deckIndex;
			}
			else {
				// For example, an offset of 700 gives 1.46, which rounds to 1 and stays. An offset
				// of 760 gives 1.58, which rounds to 2.
				nodeIndex = Mathf.RoundToInt(offset / NODE_SCALE_X);
			}

			// Slot 1 means the center stays, and the spring only pulls the panel back.
			if(nodeIndex != 1) {
				List<DeckNode> newDatas = new List<DeckNode>(nodes);

				for (int i = 0; i < nodes.Count; i++) {
					DeckNode node = nodes [i];
					int tmpNodeIndex = -1;
					if (nodeIndex == 0) {
						tmpNodeIndex = node.NodeIndex == 2 ? 0 : node.NodeIndex + 1;
						if (node.NodeIndex == 2) {
							// The right node wraps to the left and takes the deck two after its
							// own, mod 5, which is two before the new center. For example, center
							// 0: right deck 1 becomes (1+2)%5 = 3.
							Deck deck = GameManager.m_player.decks[(node.GetDeck().deckIndex + (NUMOFDECK - nodes.Count)) % NUMOFDECK];
							node.SetDeck (deck);
						}
                    } else if(nodeIndex == 2) {
						tmpNodeIndex = node.NodeIndex == 0 ? 2 : node.NodeIndex - 1;
						if (node.NodeIndex == 0) {
							// The left node wraps to the right and takes the deck three after its
							// own. For example, center 4: left deck 3 becomes 6%5 = 1, which is
							// the new center's next deck.
							Deck deck = GameManager.m_player.decks[(node.GetDeck().deckIndex + nodes.Count) % NUMOFDECK];
							node.SetDeck (deck);
						}
                    }
					node.NodeIndex = tmpNodeIndex;
					// Kept in slot order, so nodes[1] is always the center node.
					newDatas[tmpNodeIndex] = node;
					Vector3 trans = node.transform.localPosition;
					node.transform.localPosition = new Vector3(NODE_SCALE_X * node.NodeIndex, trans.y, trans.z);
				}
                nodes = newDatas;
				deckIndexCenter = nodes[1].GetDeck().deckIndex;
				SetCurrentDeck();
                float targetPosX = 0;
                if (nodeIndex == 2)
                {
					targetPosX = offset - NODE_SCALE_X;
                }
				else
                {
					targetPosX = offset + NODE_SCALE_X;
                }
				// Moving the nodes by a whole width is offset by this shift, so nothing moves on
				// screen. For example, offset 700 with slot 2 becomes 220 at position -220, then
				// springs to -480.
				panel.clipOffset = new Vector3 (targetPosX, -snapTargetPosY, 0);
				transform.localPosition = new Vector3(-targetPosX, snapTargetPosY, 0);
			}
			float targetPos = NODE_SCALE_X;
			springPanel.target = new Vector3(-targetPos, snapTargetPosY, 0);
			springPanel.enabled = true;
		}
		
		// The timer restarts on the frame a drag begins and grows each frame while the drag lasts.
		if(!snapFlag && myUIScrollView.isDragging) {
			dragTimer = 0;
		} else if(myUIScrollView.isDragging) {
			dragTimer += Time.deltaTime;
		}
		snapFlag = myUIScrollView.isDragging;

		
		if(myUIScrollView.isDragging) {
			prevPosX[(int)curFrame%prevPosX.Length] = transform.localPosition.x;
		}
	}

	void SetDefaultValue(float[] val)
	{
		for (int i = 0; i < val.Length; i++) {
			val[i] = transform.localPosition.x;
		}
	}
	
	/// <summary>
	/// Gives each slot its deck, wrapping across 0..4. For example, center 0 puts deck 4 on the
	/// left and deck 1 on the right.
	/// </summary>
	protected override void AddCommand(GameObject item, int index)
	{
		DeckNode node = item.GetComponent<DeckNode>();
		node.NodeIndex = index;
		int deckIndex = -1;
		if(index == 0) {
			deckIndex = deckIndexCenter == 0 ? 4 : deckIndexCenter - 1;
		} else if(index == 1) {
			deckIndex = deckIndexCenter;
		} else {
			deckIndex = deckIndexCenter == 4 ? 0 : deckIndexCenter + 1;
		}
		node.SetDeck(GameManager.m_player.decks[deckIndex]);

		nodes.Add(item.GetComponent<DeckNode>());
	}
	
	public override void Reload(bool forceful = false)
	{
		Pritevo.Utility.NotEditor.Debug.Log ("Reload");
		// Repeated calls are ignored while reloadWait is positive, unless forceful is set.
		if(reloadWait > 0.0f && !forceful) {
			return;
		}

		for (int i = nodes.Count - 1; i > -1; i--) {
			DeckNode node = nodes[i];
			Destroy(node.gameObject);
		}
		nodes.Clear();
		
		CreateNodes();
		myUIGrid.enabled = true;
		transform.localPosition = new Vector3(-NODE_SCALE_X, 37, 0);
		reloadWait = 1;
	}
	
	public void MoveToLeft()
	{
		SwitchSelectedNode(false);
	}
	
	public void MoveToRight()
	{
		SwitchSelectedNode(true);
	}

	/// <summary>
	/// Runs the same rotation as a flick release. toRight makes the right node the new center (the
	/// next deck).
	/// </summary>
	void SwitchSelectedNode(bool toRight)
	{
		int deckIndex = toRight ? 2 : 0;
		float offset = panel.clipOffset.x;

		PlayArrowSe();
		
		int nodeIndex = -1;
		if(deckIndex != 1) {
			nodeIndex = deckIndex;
		}
		else {
			nodeIndex = Mathf.RoundToInt(offset / NODE_SCALE_X);
		}
		
		if(nodeIndex != 1) {
			List<DeckNode> newDatas = new List<DeckNode>(nodes);
			
			for (int i = 0; i < nodes.Count; i++) {
				DeckNode node = nodes [i];
				int tmpNodeIndex = -1;
				if (nodeIndex == 0) {
					tmpNodeIndex = node.NodeIndex == 2 ? 0 : node.NodeIndex + 1;
					if (node.NodeIndex == 2) {
						Deck deck = GameManager.m_player.decks[(node.GetDeck().deckIndex + (NUMOFDECK - nodes.Count)) % NUMOFDECK];
						node.SetDeck (deck);
					}
				} else if(nodeIndex == 2) {
					tmpNodeIndex = node.NodeIndex == 0 ? 2 : node.NodeIndex - 1;
					if (node.NodeIndex == 0) {
						Deck deck = GameManager.m_player.decks[(node.GetDeck().deckIndex + nodes.Count) % NUMOFDECK];
						node.SetDeck (deck);
					}
				}
				node.NodeIndex = tmpNodeIndex;
				newDatas[tmpNodeIndex] = node;
				Vector3 trans = node.transform.localPosition;
				node.transform.localPosition = new Vector3(NODE_SCALE_X * node.NodeIndex, trans.y, trans.z);
			}
			nodes = newDatas;
			deckIndexCenter = nodes[1].GetDeck().deckIndex;
			SetCurrentDeck();
			float targetPosX = 0;
			if (nodeIndex == 2)
			{
				targetPosX = offset - NODE_SCALE_X;
			}
			else
			{
				targetPosX = offset + NODE_SCALE_X;
			}
			panel.clipOffset = new Vector3 (targetPosX, -snapTargetPosY, 0);
			transform.localPosition = new Vector3(-targetPosX, snapTargetPosY, 0);
		}
		float targetPos = NODE_SCALE_X;
		springPanel.target = new Vector3(-targetPos, snapTargetPosY, 0);
		springPanel.enabled = true;
	}
	
	private void SetCurrentDeck()
	{
		GameManager.m_player.curDeckIndex = deckIndexCenter;
		// Persists the selection so it carries over to later sessions.
		FileController.Save("currentDeck0630___", GameManager.m_player.curDeckIndex);
	}
	
	public void Remove()
	{
		if (arrows != null) {
			Destroy (arrows);
		}
		Destroy(this.gameObject);
	}

	public void PlayArrowSe()
	{
		AudioManager.Instance.playSE(FileName.se["selectCountry"]);
	}
}

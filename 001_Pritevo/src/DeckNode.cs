/*
 * Shows one deck as a row of five general cards with its leader skill and total cost. Awake finds
 * its labels by fixed child positions, so it must run before SetDeck. Each SetDeck destroys the
 * previous cards and builds new ones from the prefab. The owning view sets NodeIndex to track
 * which slot this node fills.
 */
using UnityEngine;
using System.Collections.Generic;

// 一つの編成情報
public class DeckNode : MonoBehaviour
{
	private const int MAX_GENERAL_DECK = 5; // 武将合計5人 
	
	private Deck myDeck;					// 自分の部隊

	private UILabel deckNumber; // 部隊Noテキスト

	[SerializeField]
	private GeneralNode generalNodePrefab; // 武将ノードカード
	
	private GeneralNode generalNode;
	private UILabel leaderSkillName;
	private UILabel leaderSkillInst;
	private UILabel cost;
	private UILabel costMax;
	private Color costDefaultColor;

	// Inspector には表示しない
	private float nodeIntervalX = 72;				// 武将間の横幅
	private List<GeneralNode> generalNodes = new List<GeneralNode>();
	private int m_nodeIndex = -1;				// ノードのシーン内インデックス

	void Awake()
	{
		// Labels are found by child order, so reordering the children under this object breaks
		// these lookups.
		leaderSkillName = transform.GetChild(1).GetChild(0).GetComponent<UILabel>();
		leaderSkillInst = transform.GetChild(1).GetChild(1).GetComponent<UILabel>();
		cost = transform.GetChild(2).GetChild(0).GetComponent<UILabel>();
		costMax = transform.GetChild(2).GetChild(1).GetComponent<UILabel>();
		deckNumber = transform.GetChild(3).GetChild(0).GetComponent<UILabel>();
		// Stored so the cost label can return to its normal color after being shown red.
		costDefaultColor = cost.color;
	}
	
	// -------------- 部隊に武将をセットする

	public void SetDeck(Deck deck)
	{
		// 煩わしいので毎回消して再作成する
		for (int ii = 0; ii < generalNodes.Count; ii++) {
			GeneralNode node = generalNodes[ii];
			Destroy(node.gameObject);
		}
		generalNodes.Clear();

		myDeck = deck;
		
		deckNumber.text = "部隊" + (myDeck.deckIndex + 1);
		// Cleared first so that a deck whose first slot is empty shows no leader skill.
		leaderSkillName.text = "";
		leaderSkillInst.text = "";
		
		// 武将を配置していく
		float posX = nodeIntervalX * - 2;
		int total_cost = 0;
		for (int ii = 0; ii < MAX_GENERAL_DECK; ii++) {
			GeneralNode node = Instantiate(generalNodePrefab).GetComponent<GeneralNode>();
			node.transform.parent = this.transform;
			node.transform.localPosition = new Vector3(posX + nodeIntervalX * ii, 0, 0);
			node.transform.localScale = Vector3.one;

			// 部隊内の武将ごとにノード作成
			General generalData = myDeck.GetGeneral(ii);
			node.Init (ii, generalData, false);
			generalNodes.Add(node);
			
			// 編成合計コストに加算
			if (generalData.isEmpty == false) {
				total_cost += generalData.cost;

				// 先頭の武将のときは、リーダー表示を行う
				if (ii == 0) {
					leaderSkillName.text = generalData.leaderSkill.ls_name;
					leaderSkillInst.text = generalData.leaderSkill.description;
				}
			}
		}
		
		// 部隊合計コスト
		cost.text = total_cost.ToString();
		costMax.text = GameManager.m_player.deckCost_max.ToString ();
		// For example, a total of 12 with a maximum of 10 turns the cost red. A total equal to the
		// maximum keeps the default color.
		if (total_cost > GameManager.m_player.deckCost_max) {
			cost.color = Color.red;
		} else {
			cost.color = costDefaultColor;
		}
	}

	public int NodeIndex {
		get { return m_nodeIndex; }
		set { m_nodeIndex = value; }
	}

	public Deck GetDeck() {
		return myDeck;
	}
}

/*
 * The current ralmerex (榛名) set of the deck page. It shows the player's curRalmerexSet, one card
 * per ralmerex in rows of rowLength, and writes how many are set out of max_ralmerexSet into the
 * instruction labels that DeckMenu hands it. Reload rebuilds it after the set changed (the
 * random set forces it).
 */
using System.Collections.Generic;
using UnityEngine;

public class RalmerexView : ScrollView
{
	public UILabel ralmerexInst;
	public UILabel ralmerexIndex;

	[SerializeField]
	private int rowLength = 6;
	[SerializeField]
	private Vector2 nodeInterval = new Vector2(80f, 80f);

	private List<Item> ralmerexSet = new List<Item>();

	protected override void CreateNodes()
	{
		List<Item> cur = GameManager.m_player.curRalmerexSet;
		ralmerexSet = cur != null ? cur.FindAll(item => item != null) : new List<Item>();
		numOfNode = ralmerexSet.Count;
		base.CreateNodes();
		UpdateLabels();
	}

	protected override void AddCommand(GameObject target, int index)
	{
		Item ralmerex = ralmerexSet[index];
		float left = -nodeInterval.x * (rowLength - 1) / 2f;
		target.transform.localPosition = new Vector3(left + nodeInterval.x * (index % rowLength), -nodeInterval.y * (index / rowLength), 0f);
		CardImage card = target.GetComponentInChildren<CardImage>();
		if (card != null)
			card.cardName = ralmerex.imageName;
	}

	protected override string SetMessage()
	{
		return "榛名が編成されていません。";
	}

	private void UpdateLabels()
	{
		if (ralmerexInst != null)
			ralmerexInst.text = "戦闘中に使用する榛名を" + GameManager.m_player.max_ralmerexSet + "個まで指定できます。";
		if (ralmerexIndex != null)
			ralmerexIndex.text = numOfNode + "/" + GameManager.m_player.max_ralmerexSet;
	}
}

/*
 * Side panel of the war (合戦) home shown after a war result, made like SearchHomeWindow. Awake
 * gathers the war ticket sprites (the children of the first child's second child) and the rank,
 * title and point labels. Update calls UpdateStatus while updateFlag is set (NeedUpdate sets it
 * again, e.g. after tickets were bought), and keeps the charge button enabled while a ticket is
 * missing. MoveAndDestroy is the base's: the window slides out by offset and is removed.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class WarHomeWindow : TweeningObject
{
	private List<UISprite> tickets = new List<UISprite>();
	private UILabel rankLabel;
	private UILabel shougouLabel;
	private UILabel pointLabel;
	private UIButton chargeButton;
	private bool updateFlag = true;

	protected override void Awake()
	{
		base.Awake();
		offset = new Vector3(400f, 0f, 0f);
		Transform panel = transform.GetChild(0).GetChild(1);
		for (int i = 0; i < panel.childCount; i++)
		{
			var ticket = panel.GetChild(i).GetComponent<UISprite>();
			ticket.alpha = 0.5f;
			tickets.Add(ticket);
		}
		foreach (UILabel label in GetComponentsInChildren<UILabel>(true))
		{
			switch (label.name)
			{
				case "Rank": rankLabel = label; break;
				case "Shougou": shougouLabel = label; break;
				case "Point": pointLabel = label; break;
			}
		}
		foreach (UIButton button in GetComponentsInChildren<UIButton>(true))
		{
			if (button.name == "ChargeWarTicket")
				chargeButton = button;
		}
	}

	void UpdateStatus()
	{
		updateFlag = false;
		var data = GameManager.m_player.data;
		// A held ticket is opaque, a missing one faint.
		for (int i = 0; i < tickets.Count; i++)
			tickets[i].alpha = i < data.kassen_ticket ? 1f : 0.25f;
		if (rankLabel != null)
			rankLabel.text = GameManager.m_player.warRank.ToString();
		if (shougouLabel != null)
			shougouLabel.text = GameManager.m_player.shougou;
		if (pointLabel != null)
			pointLabel.text = data.kassen_point.ToString();
	}

	protected override void Update()
	{
		base.Update();
		if (updateFlag)
			UpdateStatus();

		if (chargeButton != null)
			chargeButton.isEnabled = GameManager.m_player.data.kassen_ticket < tickets.Count;
	}

	public override void MoveAndFit(float delay = 0.1f)
	{
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform target = transform.GetChild(i);
			var x = target.localPosition.x;
			// Pushes each child out first, then tweens it back so it slides in.
			target.localPosition += new Vector3(offset.x, 0, 0);
			target.DOLocalMoveX(x, moveDuration)
						.SetDelay(delay * i)
						.SetEase(myEase);
		}
	}

	public void NeedUpdate()
	{
		updateFlag = true;
	}
}

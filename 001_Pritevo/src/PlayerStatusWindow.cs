/*
 * The player's status panel at the top left, PageInfo's twin. Update keeps the name, stamina
 * (兵糧), zeni and ralmerex piece labels in step with the player's data; while
 * updateRalmerexLabel is false the piece count is held, so a result screen can reveal a gain
 * later. The experience gauge and the "Country" child are driven by their owners. MoveAndHide
 * slides the panel by offset from where it is; SetAsDefault puts it back where Awake found it.
 */
using UnityEngine;
using DG.Tweening;

public class PlayerStatusWindow : TweeningObject
{
	/// <summary>
	/// Recorded in Awake; SetAsDefault returns to it after MoveAndHide.
	/// </summary>
	protected Vector3 defaultPos;
	private UILabel nameLabel;
	private UILabel hyourouLabel;
	private UILabel zeniLabel;
	private UILabel ralmerexLabel;

	public bool updateRalmerexLabel { get; set; }

	protected override void Awake()
	{
		base.Awake();
		updateRalmerexLabel = true;
		// MoveAndHide slides the panel 400 units to the left.
		offset = new Vector3(-400f, 0f, 0f);
		defaultPos = transform.localPosition;
		foreach (UILabel label in GetComponentsInChildren<UILabel>(true))
		{
			switch (label.name)
			{
				case "Name": nameLabel = label; break;
				case "Hyourou": hyourouLabel = label; break;
				case "Zeni": zeniLabel = label; break;
				case "Ralmerex": ralmerexLabel = label; break;
			}
		}
	}

	protected override void Update()
	{
		base.Update();
		if (GameManager.m_player == null || GameManager.m_player.data == null)
			return;
		var data = GameManager.m_player.data;
		if (nameLabel != null)
			nameLabel.text = data.name;
		if (hyourouLabel != null)
			hyourouLabel.text = data.hyourou + "/" + GameManager.m_player.hyourou_max;
		if (zeniLabel != null)
			zeniLabel.text = data.zeni.ToString();
		if (ralmerexLabel != null && updateRalmerexLabel)
			ralmerexLabel.text = GameManager.m_player.ralmerexPiece.ToString();
	}

	public void SetAsDefault()
	{
		transform.DOKill();
		transform.localPosition = defaultPos;
	}

	public override void MoveAndHide(float delay = 0)
	{
		// Moves relative to the current x, so the panel goes further on each call until
		// SetAsDefault.
		var posX = transform.localPosition.x + offset.x;
		transform.DOLocalMoveX(posX, moveDuration).SetDelay(delay).SetEase(myEase);
	}
}

/*
 * Side panel that rebuilds its row of search slots from the player's search data and slides its
 * children in and out with staggered tweens. Awake gathers the pass sprites and sets the holiday
 * marker. Update calls UpdateStatus while updateFlag is set (NeedUpdate sets it again). It also
 * keeps the charge button's enabled state in sync and destroys the window once every child is
 * gone, which MoveAndDestroy's tweens cause.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Debug = Pritevo.Utility.NotEditor.Debug;

public class SearchHomeWindow : TweeningObject
{
	[SerializeField]
	private TableItem itemPrefab;
	private int iconNum;

	private List<UISprite> passBills = new List<UISprite>(3);
	private UIButton chargeButton;
	private bool updateFlag = true;
	private bool destroying;

	private UISprite holiday;

	protected override void Awake()
	{
		offset = new Vector3(400f, 0f, 0f);
		// Every child under this path is treated as a pass sprite and starts at half alpha until
		// UpdateStatus dims or lights it.
		Transform panel = transform.GetChild(0).GetChild(1).transform;
		for (int i = 0; i < panel.childCount; i++)
		{
			var bill = panel.GetChild(i).GetComponent<UISprite>();
			bill.alpha = 0.5f;
			passBills.Add(bill);
		}

		holiday = transform.FindChild("Holiday").GetComponent<UISprite>();
		holiday.enabled = GameManager.m_player.is_holiday;
	}

	protected override void Start()
	{
		base.Start();
	}

	void UpdateStatus()
	{
		// Returns before clearing updateFlag, so the rebuild is retried every frame until the
		// directory is "Search".
		if (GameManager.curDirectoryName.ToString() != "Search")
			return;

		Transform panel = transform.GetChild(1).GetChild(1).transform;
		for (var i = panel.childCount - 1; i > -1; i--)
			Destroy(panel.GetChild(i).gameObject);
		updateFlag = false;

		// Indexes passBills up to max_sousakuTicket, so the panel needs at least that many
		// sprites. With 3 max and sousaku_ticket 1, the first is opaque and the rest are set to
		// 0.25.
		for (int i = 0; i < GameManager.m_player.max_sousakuTicket; i++)
		{
			var bill = passBills[i];
			bill.alpha = i < GameManager.m_player.data.sousaku_ticket ? 1f : 0.25f;
		}

		var generalList = new List<General>();
		// Iterates a copy because the loop removes entries whose general is missing from
		// general_box.
		var sInfoList = GameManager.m_player.searchInfoList.ToArray();
		Debug.LogFormat("捜索中: {0}/{1}", sInfoList.Length, GameManager.m_player.data.unit_search_max);
		foreach (var sInfo in sInfoList)
		{
			var general = GameManager.m_player.general_box.Find(g => (g.unit_data.id == sInfo.general_id));
			if (general != null)
			{
				generalList.Add(general);
				Debug.LogFormat("捜索中: {0}, {1}, {2}", sInfo.search_id, sInfo.timeToSearchEnd, general);
			}
			else
			{
				Debug.LogErrorFormat("武将が迷子です。: {0}, {1}, {2}", sInfo.search_id, sInfo.timeToSearchEnd, general);
				GameManager.m_player.searchInfoList.RemoveAll(s => s.general_id == sInfo.general_id);
			}
		}

		// Adds one slot when more can still be unlocked; e.g. unit_search_max 2 with
		// max_sousakuSlot 4 gives 3 icons.
		iconNum = GameManager.m_player.data.unit_search_max < GameManager.m_player.max_sousakuSlot ? GameManager.m_player.data.unit_search_max + 1 : GameManager.m_player.data.unit_search_max;
		var startPos = new Vector3(-37f, 0, 0);
		float space = 50;
		for (int i = 0; i < iconNum; i++)
		{
			var item = Object.Instantiate(itemPrefab).GetComponent<TableItem>();
			item.transform.SetParent(panel);
			// Icons step 50 units from x = -37, giving -37, 13, 63 for three icons.
			item.transform.localPosition = startPos + new Vector3(space * i, 0, 0);
			item.transform.localScale = Vector3.one;
			item.GetComponent<UIWidget>().depth = 13;

			int searchTyp = 0;
			var type = TableItem.Type.General_searchHome;
			if (generalList.Count > i)
			{
				var general = generalList[i];
				item.Init(general, type);
			}
			else
			{
				// Only the final slot becomes the expand slot; other empty slots start a search.
				if (GameManager.m_player.data.unit_search_max < GameManager.m_player.max_sousakuSlot && i == iconNum - 1)
				{
					searchTyp = -2;
					type = TableItem.Type.ExpandSearchSlot;
				}
				else
				{
					searchTyp = -1;
					type = TableItem.Type.StartSearch;
				}
				item.Init(i, searchTyp, type);
			}
		}
	}

	protected override void Update()
	{
		if (updateFlag)
			UpdateStatus();

		if (chargeButton != null)
		{
			chargeButton.isEnabled = GameManager.m_player.data.sousaku_ticket < GameManager.m_player.max_sousakuTicket;
		}
		else
		{
			GameObject obj = null;
			// Searched by name each frame until the button exists.
			if ((obj = GameObject.Find("ChargePassBill")))
				chargeButton = obj.GetComponent<UIButton>();
		}

		// Once MoveAndDestroy's tweens have destroyed every child, the window removes itself.
		if (transform.childCount == 0)
			Destroy(gameObject);

	}

	public void MoveAndDestroy()
	{
		MoveAndDestroy(0.1f);
	}

	public override void MoveAndDestroy(float delay)
	{
		if (DOTween.IsTweening(transform) || destroying)
			return;
		destroying = true;

		var pos = transform.localPosition;
		var moveOfs = pos.x + offset.x;

		for (int i = 0; i < transform.childCount; i++)
		{
			Transform target = transform.GetChild(i);
			// Child i waits delay × i, so the default 0.1 gives 0, 0.1, 0.2 seconds.
			float d = delay * i;
			target.DOLocalMoveX(moveOfs, moveDuration)
						.SetDelay(d)
						.SetEase(myEase)
						.OnComplete(() =>
							{
								Destroy(target.gameObject);
							});
		}
	}

	public override void MoveAndFit(float delay = 0.1f)
	{
		var moveOfs = transform.localPosition.x + offset.x;

		for (int i = 0; i < transform.childCount; i++)
		{
			Transform target = transform.GetChild(i);
			float d = delay * i;
			// Pushes each child out by moveOfs first, then tweens it back to its own x so it slides in.
			var childX = target.localPosition.x;
			target.localPosition += new Vector3(moveOfs, 0, 0);
			target.DOLocalMoveX(childX, moveDuration)
						.SetDelay(d)
						.SetEase(myEase)
						.OnComplete(() => { });
		}
	}

	public void NeedUpdate()
	{
		// The next Update rebuilds the slots.
		updateFlag = true;
	}
}

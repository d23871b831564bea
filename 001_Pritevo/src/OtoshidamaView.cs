/*
 * The exchange list of the shop (交換所). Start asks the server for the player's gold and silver
 * koban and lists ShopMenu.OtoshidamaInfo, one node per exchangeable item with a gold and a
 * silver button. A button opens OtoshidamaConfirmWindow.Init; its Press comes back to Confirm,
 * which asks once more (InitConfirm), whose ExPress comes back to DoExChange, which sends the
 * exchange. The answer reaches ShopMenu.ExChangedOtoshidamaItem, which sets Gold and Silver and
 * calls ExChanged, which shows the item got (InitGot).
 */
using UnityEngine;
using Pritevo.Audio;

public class OtoshidamaView : MonoBehaviour
{
	[SerializeField]
	private GameObject nodePrefab;
	[SerializeField]
	private GameObject confirmWindowPrefab;
	[SerializeField]
	private UILabel goldLabel;
	[SerializeField]
	private UILabel silverLabel;
	[SerializeField]
	private float nodeInterval = 110f;

	private int gold;
	private int silver;
	/// <summary>
	/// The entry being exchanged, set when its window opens.
	/// </summary>
	private CorrespondenceManager.OtoshidamaInfo selected;
	private OtoshidamaConfirmWindow window;
	private bool leaving;

	public int Gold
	{
		set
		{
			gold = value;
			if (goldLabel != null)
				goldLabel.text = gold.ToString();
		}
	}

	public int Silver
	{
		set
		{
			silver = value;
			if (silverLabel != null)
				silverLabel.text = silver.ToString();
		}
	}

	void Start()
	{
		GameManager gm = GameObject.Find("Main Camera").GetComponent<GameManager>();
		gm.GetExChangeStatus(status =>
		{
			Gold = status.gold;
			Silver = status.silver;
		});

		ShopMenu shopMenu = GameObject.Find("ShopMenu").GetComponent<ShopMenu>();
		CorrespondenceManager.OtoshidamaInfo[] list = shopMenu.OtoshidamaInfo;
		if (list == null || nodePrefab == null)
			return;
		for (int i = 0; i < list.Length; i++)
			CreateNode(list[i], i);
	}

	private void CreateNode(CorrespondenceManager.OtoshidamaInfo info, int index)
	{
		GameObject node = Instantiate(nodePrefab);
		node.transform.SetParent(transform);
		node.transform.localScale = Vector3.one;
		node.transform.localPosition = new Vector3(0f, -nodeInterval * index, 0f);

		Item item = new Item(info.item_id);
		Transform t;
		if ((t = node.transform.Find("CardImage")) != null)
			t.GetComponent<CardImage>().cardName = item.imageName;
		if ((t = node.transform.Find("Name")) != null)
			t.GetComponent<UILabel>().text = item.name;
		if ((t = node.transform.Find("NeedGold")) != null)
			t.GetComponent<UILabel>().text = info.need_g.ToString();
		if ((t = node.transform.Find("NeedSilver")) != null)
			t.GetComponent<UILabel>().text = info.need_s.ToString();
		if ((t = node.transform.Find("GoldButton")) != null)
			EventDelegate.Add(t.GetComponent<UIButton>().onClick, () => Ask(info, true));
		if ((t = node.transform.Find("SilverButton")) != null)
			EventDelegate.Add(t.GetComponent<UIButton>().onClick, () => Ask(info, false));
	}

	/// <summary>
	/// Opens the first window for an entry, paid in gold or silver koban.
	/// </summary>
	public void Ask(CorrespondenceManager.OtoshidamaInfo info, bool useGold)
	{
		if (OtoshidamaConfirmWindow.isOpenWindow || leaving)
			return;
		int need = useGold ? info.need_g : info.need_s;
		int have = useGold ? gold : silver;
		if (need <= 0 || have < need)
		{
			AudioManager.Instance.playSE(FileName.se["cancel"]);
			return;
		}
		AudioManager.Instance.playSE(FileName.se["accept"]);
		selected = info;
		string koban = useGold ? "金の小判" : "銀の小判";
		OpenWindow().Init(new Item(info.item_id), koban + need + "枚と交換しますか？", "所持数 " + have + "枚", useGold, this);
	}

	public void Confirm(Item item, bool useGold)
	{
		OpenWindow().InitConfirm(item, useGold, this);
	}

	public void DoExChange(bool useGold)
	{
		if (selected == null)
			return;
		GameObject.Find("Main Camera").GetComponent<GameManager>().ExChangeOtoshidamaItem(selected.id, useGold);
	}

	public void ExChanged(Item item)
	{
		selected = null;
		OpenWindow().InitGot(item, this);
	}

	private OtoshidamaConfirmWindow OpenWindow()
	{
		window = Instantiate(confirmWindowPrefab).GetComponent<OtoshidamaConfirmWindow>();
		window.transform.SetParent(GameObject.Find("AnnounceLayer").transform);
		window.transform.localScale = Vector3.one;
		window.transform.localPosition = Vector3.zero;
		window.MoveAndFit(0f);
		return window;
	}

	/// <summary>
	/// Closes an open window and fades the list out; its container goes with it.
	/// </summary>
	public void MoveAndDestroy()
	{
		if (leaving)
			return;
		leaving = true;
		if (window != null)
			window.MoveAndDestroy(0f);
		TweenAlpha.Begin(gameObject, 0.25f, 0f);
		Destroy(gameObject, 0.25f);
	}
}

/*
 * Fills three item slots from an Onedari and opens an item detail window when a slot's button is
 * pressed. SetOnedari has to be called before Start for the slots to be filled.
 */
using UnityEngine;

public class OnedariItemDetail : MonoBehaviour {
	private Onedari m_onedari;

	public void SetOnedari(Onedari onedari)
	{
		m_onedari = onedari;
	}

	[SerializeField]
	private GameObject itemDetailWindowPrefab;
	private ItemDetailWindow itemDetailWindow;

	private CardImage onedariItem1;
	private CardImage onedariItem2;
	private CardImage onedariItem3;
	
	// Use this for initialization
	void Start () {
		onedariItem1 = transform.FindChild("Onedari/Item1").GetComponent<CardImage>();
		onedariItem2 = transform.FindChild("Onedari/Item2").GetComponent<CardImage>();
		onedariItem3 = transform.FindChild("Onedari/Item3").GetComponent<CardImage>();
		
		if (m_onedari != null) {
			onedariItem1.item = m_onedari.use_item;
			onedariItem2.item = m_onedari.reward_item;
			// Slots 1 and 3 both show the use item and slot 2 shows the reward.
			onedariItem3.item = m_onedari.use_item;
		}
	}

	public void ShowItemDetail()
	{
		// UIButton.current is the button whose event is being handled; its parent has to carry the
		// CardImage for a window to open.
		UIButton current = UIButton.current;
		if (current != null) {
			CardImage parentCardImage = current.transform.parent.GetComponent<CardImage>();
			Debug.LogFormat("ShowItemDetail: {0}, {1}", parentCardImage, parentCardImage != null ? parentCardImage.item : null);
			if (parentCardImage != null && parentCardImage.item != null) {
				ShowWindow(parentCardImage.item);
			}
		}
	}

	void ShowWindow(Item item)
	{
		// Only one window at a time: once the window is destroyed, Unity's null check passes and a
		// new one can open.
		if (itemDetailWindow == null) {
			Transform layerWindow = GameObject.Find("MaskLayer").transform;
			itemDetailWindow = Instantiate(itemDetailWindowPrefab).GetComponent<ItemDetailWindow>();
			GameManager.AdjustForUI (itemDetailWindow.transform, layerWindow);
			itemDetailWindow.UpdateStatus(item, "default");
			itemDetailWindow.MoveAndFit();
			itemDetailWindow.Destroy_cb = CloseWindow;
			Pritevo.Audio.AudioManager.Instance.playSE (FileName.se ["accept"]);
		}
	}
	
	/// <summary>
	/// Set as the window's Destroy_cb; it only logs.
	/// </summary>
	void CloseWindow()
	{
		Debug.Log("CloseWindow: " + this);
	}
}

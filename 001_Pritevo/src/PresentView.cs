/*
 * The present box of the home page. Init lists the player's present_box, one node per present
 * (picture, name, count and a receive button); the base builds the nodes on the next frame. A
 * receive button hands the present to GameManager.OpenItem, which removes it from the box when
 * the server answers and calls Reload, which always rebuilds the list.
 */
using UnityEngine;
using Pritevo.Audio;

public class PresentView : InitScrollView
{
	[SerializeField]
	private float nodeInterval = 90f;

	protected override void CreateNodes()
	{
		numOfNode = GameManager.m_player.present_box.Count;
		base.CreateNodes();
	}

	protected override void AddCommand(GameObject target, int index)
	{
		Item item = GameManager.m_player.present_box[index];
		target.transform.localPosition = new Vector3(0f, -nodeInterval * index, 0f);
		Transform t;
		if ((t = target.transform.Find("CardImage")) != null)
			t.GetComponent<CardImage>().cardName = item.imageName;
		if ((t = target.transform.Find("Name")) != null)
			t.GetComponent<UILabel>().text = item.name;
		if ((t = target.transform.Find("Num")) != null)
			t.GetComponent<UILabel>().text = "×" + item.item_data.item_num;
		if ((t = target.transform.Find("ReceiveButton")) != null)
			EventDelegate.Add(t.GetComponent<UIButton>().onClick, () => Receive(item));
	}

	protected override string SetMessage()
	{
		return "プレゼントはありません。";
	}

	private void Receive(Item item)
	{
		AudioManager.Instance.playSE(FileName.se["accept"]);
		GameObject.Find("Main Camera").GetComponent<GameManager>().OpenItem(item);
	}

	public override void Reload(bool forceful = false)
	{
		base.Reload(true);
	}
}

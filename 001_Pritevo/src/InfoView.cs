/*
 * The news list of the home page (お知らせ). Init lists the master data's oshirase rows, one node
 * per notice with its date, title and text; the base builds the nodes on the next frame.
 */
using UnityEngine;
using Pritevo.MasterDataManager;

public class InfoView : InitScrollView
{
	[SerializeField]
	private float nodeInterval = 120f;

	protected override void CreateNodes()
	{
		numOfNode = MasterData.oshirase != null ? MasterData.oshirase.count : 0;
		base.CreateNodes();
	}

	protected override void AddCommand(GameObject target, int index)
	{
		MdOshirase oshirase = MasterData.oshirase[index];
		target.transform.localPosition = new Vector3(0f, -nodeInterval * index, 0f);
		Transform t;
		if ((t = target.transform.Find("Date")) != null)
			t.GetComponent<UILabel>().text = oshirase.hizuke;
		if ((t = target.transform.Find("Title")) != null)
			t.GetComponent<UILabel>().text = oshirase.oshirase_title;
		if ((t = target.transform.Find("Text")) != null)
			t.GetComponent<UILabel>().text = oshirase.honbun_title + "\n" + oshirase.honbun;
	}

	protected override string SetMessage()
	{
		return "お知らせはありません。";
	}
}

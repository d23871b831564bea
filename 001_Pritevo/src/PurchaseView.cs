/*
 * The coin purchase list of the shop. Start asks the server for the products; the answer comes
 * back to ReceiveResult_GetProductList, which lays out one node per product (pieces and price).
 * Pressing a node opens a ConfirmWindow of type PurchaseProduct with the master shop item's id
 * and store product id, whose accept starts GameManager.PurchaseProduct.
 */
using UnityEngine;
using Pritevo.Audio;
using Pritevo.MasterDataManager;

public class PurchaseView : MonoBehaviour
{
	[SerializeField]
	private GameObject nodePrefab;
	[SerializeField]
	private GameObject confirmWindowPrefab;
	[SerializeField]
	private float nodeInterval = 90f;

	void Start()
	{
		CorrespondenceManager cm = GameObject.Find("Main Camera").GetComponent<CorrespondenceManager>();
		StartCoroutine(cm.GetProductList(this));
	}

	public void ReceiveResult_GetProductList(CorrespondenceManager.StMoneyProduct[] list)
	{
		if (list == null || nodePrefab == null)
			return;
		for (int i = transform.childCount - 1; i > -1; i--)
			Destroy(transform.GetChild(i).gameObject);
		for (int i = 0; i < list.Length; i++)
		{
			CorrespondenceManager.StMoneyProduct product = list[i];
			GameObject node = Instantiate(nodePrefab);
			node.transform.SetParent(transform);
			node.transform.localScale = Vector3.one;
			node.transform.localPosition = new Vector3(0f, -nodeInterval * i, 0f);
			Transform t;
			if ((t = node.transform.Find("Name")) != null)
				t.GetComponent<UILabel>().text = "榛名のかけら " + product.kinka + "個";
			if ((t = node.transform.Find("Price")) != null)
				t.GetComponent<UILabel>().text = "￥" + product.price;
			UIButton button = node.GetComponent<UIButton>();
			if (button != null)
				EventDelegate.Add(button.onClick, () => Ask(product));
		}
	}

	private void Ask(CorrespondenceManager.StMoneyProduct product)
	{
		MdShopItem shopItem = MasterData.shop_item.data.Find(s => s.id == product.id);
		if (shopItem == null)
		{
			Pritevo.Utility.NotEditor.Debug.LogError("商品が見つかりません。: " + product.id);
			return;
		}
		AudioManager.Instance.playSE(FileName.se["accept"]);
		ConfirmWindow window = Instantiate(confirmWindowPrefab).GetComponent<ConfirmWindow>();
		string text = "榛名のかけら" + product.kinka + "個を\n" + product.price + "円で購入しますか？";
		window.Init(product.price, product.kinka, text, ConfirmWindow.Type.PurchaseProduct, "購入確認", shopItem.id, true, shopItem.product_id);
	}
}

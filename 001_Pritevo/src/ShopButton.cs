/*
 * A shop navigation button whose shortcut instance also switches the tab view to Shop.
 */
using UnityEngine;
using System.Text;

public class ShopButton : TransitionButton
{
	protected override void SetPage()
	{
		if (gameObject.name == "ShopButton_Shortcut")
			GameObject.Find("TabView").GetComponent<TabView>().ExecuteNodeAction("Shop");
		GameManager.curDirectoryName = new StringBuilder("Purchase");
	}
}

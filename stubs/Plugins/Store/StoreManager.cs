// Stand-in for the in-app purchase plug-in's StoreManager (headless): a billing stand-in that answers unpaid, so a purchase ends in the failure event.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Store
{
	public class StoreManager : MonoBehaviour
	{
		public static event Action<StorePurchase> onPurchaseSucceededEvent;
		public static event Action<string, int> onPurchaseFailedEvent;
		public static event Action<List<StorePurchase>> onPurchaseRestoreEvent;

		// Only the tests switch billing on (by reflection); the game has no way to.
		static bool paid;
		static readonly HashSet<string> products = new HashSet<string>();
		static readonly List<StorePurchase> unconsumed = new List<StorePurchase>();

		public string[] productIds = new string[0];

		// Registers the products; purchases not yet consumed are handed back through the restore event.
		public void RequestProductData()
		{
			products.UnionWith(productIds);
			if (unconsumed.Count > 0 && onPurchaseRestoreEvent != null)
			{
				List<StorePurchase> list = unconsumed.ConvertAll(p => new StorePurchase { productId = p.productId, receipt = p.receipt, signature = p.signature, restore = true });
				onPurchaseRestoreEvent(list);
			}
		}

		public static void purchaseProduct(string productId)
		{
			if (!products.Contains(productId)) Fail("unknown product: " + productId, 4);
			else if (!paid) Fail("billing unavailable", 3);
			else if (unconsumed.Exists(p => p.productId == productId)) Fail("item already owned: " + productId, 7);
			else
			{
				StorePurchase purchase = new StorePurchase { productId = productId, receipt = Guid.NewGuid().ToString("N"), signature = Convert.ToBase64String(Guid.NewGuid().ToByteArray()) };
				unconsumed.Add(purchase);
				if (onPurchaseSucceededEvent != null) onPurchaseSucceededEvent(purchase);
			}
		}

		public static void consumeProduct(string productId)
		{
			unconsumed.RemoveAll(p => p.productId == productId);
		}

		static void Fail(string error, int response)
		{
			if (onPurchaseFailedEvent != null) onPurchaseFailedEvent(error, response);
		}
	}
}

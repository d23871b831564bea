/*
 * Holds the downloaded shop item rows under the server key "shop_item" and finds one by
 * product_id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pritevo.MasterDataManager
{
	public class MdShopItemArray
	{
		public List<MdShopItem> _data = null;

		public static string Typename = "MdShopItemArray";
		public static string url {
			get {
				return "shop_item";
			}
		}

		public List<MdShopItem> data{ get { return _data; } set { _data = value; } }
		public int count{ get { return (_data != null) ? _data.Count : 0; } }
		public MdShopItem this[int i] {
			get {
				return _data [i];
			}
		}

		/// <summary>
		/// Logs the product id and row count, then returns the first row whose product_id matches,
		/// or the default value if none matches; both steps read _data, so it must be set first.
		/// </summary>
		public MdShopItem forProductId(string product_id){
			Pritevo.Utility.NotEditor.Debug.LogFormat ("forProductId: {0} ({1})", product_id, _data.Count);
			return _data.Where (t => t.product_id == product_id).FirstOrDefault();
		}
	}
}

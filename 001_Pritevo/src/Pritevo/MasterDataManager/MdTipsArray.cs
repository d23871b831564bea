/*
 * Wraps the tips rows loaded under the server key "tips" and offers lookup by id.
 */
using System.Collections.Generic;

namespace Pritevo.MasterDataManager
{
	public class MdTipsArray
	{
		public List<MdTips> _data = null;

		public static string Typename = "MdTipsArray";
		public static string url {
			get {
				return "tips";
			}
		}

		public List<MdTips> data{ get { return _data; } set { _data = value; } }
		public int count{ get { return (_data != null) ? _data.Count : 0; } }
		public MdTips this[int i] {
			get {
				return _data [i];
			}
		}

		/// <summary>
		/// Builds a new list on every read, holding only the rows whose type is 0, in their stored
		/// order.
		/// </summary>
		public List<MdTips> randoms {
			get { 
				return data.FindAll (t=>t.type==0);
			}
		}

		public MdTips forId(int id){
			return data.Find (t => t.id == id);
		}
	}
}

/*
 * Wraps the kouseki_houshu rows loaded under the server key "kouseki_houshu"; count reports 0
 * while _data is null, but indexing throws until data is assigned.
 */
using System.Collections.Generic;

namespace Pritevo.MasterDataManager
{
	public class MdKousekiHoushuArray
	{
		public List<MdKousekiHoushu> _data = null;

		public static string Typename = "MdKousekiHoushuArray";
		public static string url {
			get {
				return "kouseki_houshu";
			}
		}

		public List<MdKousekiHoushu> data{ get { return _data; } set { _data = value; } }
		public int count{ get { return (_data != null) ? _data.Count : 0; } }
		public MdKousekiHoushu this[int i] {
			get {
				return _data [i];
			}
		}
	}
}

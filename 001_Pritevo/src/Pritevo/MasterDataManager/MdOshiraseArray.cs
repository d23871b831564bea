/*
 * Wraps the oshirase rows loaded under the server key "oshirase"; count reads 0 while _data is
 * null, but the indexer throws until data is assigned.
 */
using System.Collections.Generic;

namespace Pritevo.MasterDataManager
{
	public class MdOshiraseArray
	{
		public List<MdOshirase> _data = null;

		public static string Typename = "MdOshiraseArray";
		public static string url {
			get {
				return "oshirase";
			}
		}

		public List<MdOshirase> data{ get { return _data; } set { _data = value; } }
		public int count{ get { return (_data != null) ? _data.Count : 0; } }
		public MdOshirase this[int i] {
			get {
				return _data [i];
			}
		}
	}
}

/*
 * Wraps the chain rows loaded under the server key "chain"; count is 0 while _data is null, but
 * indexing throws until data is assigned.
 */
using System.Collections.Generic;

namespace Pritevo.MasterDataManager
{
	public class MdChainArray
	{
		public List<MdChain> _data = null;

		public static string Typename = "MdChainArray";
		public static string url {
			get {
				return "chain";
			}
		}

		public List<MdChain> data{ get { return _data; } set { _data = value; } }
		public int count{ get { return (_data != null) ? _data.Count : 0; } }
		public MdChain this[int i] {
			get {
				return _data [i];
			}
		}
	}
}

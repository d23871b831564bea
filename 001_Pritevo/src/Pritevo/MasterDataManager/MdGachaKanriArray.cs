/*
 * Wraps the gacha_kanri rows fetched under the server key "gacha_kanri"; count reads 0 while _data
 * is null, while the indexer throws until data is assigned.
 */
using System.Collections.Generic;

namespace Pritevo.MasterDataManager
{
	public class MdGachaKanriArray
	{
		public List<MdGachaKanri> _data = null;

		public static string Typename = "MdGachaKanriArray";
		public static string url {
			get {
				return "gacha_kanri";
			}
		}

		public List<MdGachaKanri> data{ get { return _data; } set { _data = value; } }
		public int count{ get { return (_data != null) ? _data.Count : 0; } }
		public MdGachaKanri this[int i] {
			get {
				return _data [i];
			}
		}
	}
}

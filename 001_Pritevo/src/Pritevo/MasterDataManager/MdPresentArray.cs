/*
 * Wraps the present rows loaded under the server key "present"; count is 0 while _data is null,
 * but indexing throws until data is assigned.
 */
using System.Collections.Generic;

namespace Pritevo.MasterDataManager
{
	public class MdPresentArray
	{
		public List<MdPresent> _data = null;

		public static string Typename = "MdPresentArray";
		public static string url {
			get {
				return "present";
			}
		}

		public List<MdPresent> data{ get { return _data; } set { _data = value; } }
		public int count{ get { return (_data != null) ? _data.Count : 0; } }
		public MdPresent this[int i] {
			get {
				return _data [i];
			}
		}
	}
}

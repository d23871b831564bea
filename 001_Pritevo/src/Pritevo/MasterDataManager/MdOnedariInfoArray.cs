/*
 * Wraps the onedari_info rows loaded under the server key "onedari_info" and looks one up by id.
 */
using System.Collections.Generic;

namespace Pritevo.MasterDataManager
{
	public class MdOnedariInfoArray
	{
		public List<MdOnedariInfo> _data = null;

		public static string Typename = "MdOnedariInfoArray";
		public static string url {
			get {
				return "onedari_info";
			}
		}

		public List<MdOnedariInfo> data{ get { return _data; } set { _data = value; } }
		public int count{ get { return (_data != null) ? _data.Count : 0; } }
		public MdOnedariInfo this[int i] {
			get {
				return _data [i];
			}
		}
		/// <summary>
		/// Returns the first row whose id matches, or null when none does; throws if data is still
		/// unassigned.
		/// </summary>
		public MdOnedariInfo forId(int id){
			return data.Find(t => t.id == id);
		}

	}
}

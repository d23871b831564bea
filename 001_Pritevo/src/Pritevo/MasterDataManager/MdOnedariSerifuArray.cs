/*
 * Wraps the onedari_serifu rows loaded under the server key "onedari_serifu" and looks one up by
 * id.
 */
using System.Collections.Generic;

namespace Pritevo.MasterDataManager
{
	public class MdOnedariSerifuArray
	{
		public List<MdOnedariSerifu> _data = null;

		public static string Typename = "MdOnedariSerifuArray";
		public static string url {
			get {
				return "onedari_serifu";
			}
		}

		public List<MdOnedariSerifu> data{ get { return _data; } set { _data = value; } }
		public int count{ get { return (_data != null) ? _data.Count : 0; } }
		public MdOnedariSerifu this[int i] {
			get {
				return _data [i];
			}
		}

		/// <summary>
		/// Returns the first row whose id matches, or null if none does; throws if data has not
		/// been assigned.
		/// </summary>
		public MdOnedariSerifu forId(int id){
			return data.Find(t => t.id == id);
		}
	}
}

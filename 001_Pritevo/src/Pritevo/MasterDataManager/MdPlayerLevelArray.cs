/*
 * Holds player level rows from the "player_level_table" route in a list assigned whole through
 * data; count is zero until then, and an out-of-range index throws from the list.
 */
using System.Collections.Generic;

namespace Pritevo.MasterDataManager
{
	public class MdPlayerLevelArray
	{
        static public new string Typename = "MdPlayerLevelArray";
        static public new string url { get { return "player_level_table"; } }
		
		public List<MdPlayerLevel> _data;
		
		public List<MdPlayerLevel> data
		{
			set { _data = value; }
			get { return this._data; }
		}
		
		public int count
		{
			get { return this._data != null ? this._data.Count : 0; }
		}
		
		public MdPlayerLevel this[int i]
		{
			get { return this._data[i]; }
		}
	}
}

/*
 * Holds the rows of the "mission" route in one list; count returns zero for an unset list, and
 * this[i] passes straight through to the list.
 */
using System.Collections.Generic;

namespace Pritevo.MasterDataManager
{
	public class MdMissionArray
	{
        static public new string Typename = "MdMissionArray";
        static public new string url { get { return "mission"; } }
		
		public List<MdMission> _data;
		
		public List<MdMission> data
		{
			set { _data = value; }
			get { return this._data; }
		}
		
		public int count
		{
			get { return this._data != null ? this._data.Count : 0; }
		}
		
		public MdMission this[int i]
		{
			get { return this._data[i]; }
		}
	}
}

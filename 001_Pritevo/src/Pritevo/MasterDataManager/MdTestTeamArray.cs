/*
 * Holds the rows of the "test_team" route in a list assigned through data; count is zero while the
 * list is unset, and the indexer reads by position.
 */
using System.Collections.Generic;

namespace Pritevo.MasterDataManager
{
	public class MdTestTeamArray
	{
        static public new string Typename = "MdTestTeamArray";
        static public new string url { get { return "test_team"; } }
		
		public List<MdTestTeam> _data;
		
		public List<MdTestTeam> data
		{
			set { _data = value; }
			get { return this._data; }
		}
		
		public int count
		{
			get { return this._data != null ? this._data.Count : 0; }
		}
		
		public MdTestTeam this[int i]
		{
			get { return this._data[i]; }
		}
	}
}

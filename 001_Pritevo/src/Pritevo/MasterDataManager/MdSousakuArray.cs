/*
 * Holds the rows of the "sousaku" route in a list assigned through data; count returns zero for an
 * unset list, and the indexer gives positional access.
 */
using System.Collections.Generic;

namespace Pritevo.MasterDataManager
{
	public class MdSousakuArray
	{
        static public new string Typename = "MdSousaku";
        static public new string url { get { return "sousaku"; } }
		
		public List<MdSousaku> _data;
		
		public List<MdSousaku> data
		{
			set { _data = value; }
			get { return this._data; }
		}
		
		public int count
		{
			get { return this._data != null ? this._data.Count : 0; }
		}
		
		public MdSousaku this[int i]
		{
			get { return this._data[i]; }
		}
	}
}

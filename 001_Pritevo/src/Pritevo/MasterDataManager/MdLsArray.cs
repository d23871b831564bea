/*
 * Wraps the rows of the "ls" route in a list with a type name; count returns zero before data is
 * assigned, while the indexer then throws.
 */
using System.Collections.Generic;

namespace Pritevo.MasterDataManager
{
	public class MdLsArray
	{
        static public new string Typename = "MdLs";
        static public new string url { get { return "ls"; } }
		
		public List<MdLs> _data;
		
		public List<MdLs> data
		{
			set { _data = value; }
			get { return this._data; }
		}
		
		public int count
		{
			get { return this._data != null ? this._data.Count : 0; }
		}
		
		public MdLs this[int i]
		{
			get { return this._data[i]; }
		}
	}
}

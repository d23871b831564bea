/*
 * Keeps the rows of the "kuni" route in one list with its type name; count reports zero while no
 * list is set, and this[i] reads the list directly.
 */
using System.Collections.Generic;

namespace Pritevo.MasterDataManager
{
	public class MdKuniArray
	{
        static public new string Typename = "MdKuni";
        static public new string url { get { return "kuni"; } }
		
		public List<MdKuni> _data;
		
		public List<MdKuni> data
		{
			set { _data = value; }
			get { return this._data; }
		}
		
		public int count
		{
			get { return this._data != null ? this._data.Count : 0; }
		}
		
		public MdKuni this[int i]
		{
			get { return this._data[i]; }
		}
	}
}

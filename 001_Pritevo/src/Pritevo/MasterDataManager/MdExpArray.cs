/*
 * Keeps the rows of the "exp_table" route in one list; count guards an unset list by returning
 * zero, and this[i] passes straight through to it.
 */
using System.Collections.Generic;

namespace Pritevo.MasterDataManager
{
	public class MdExpArray
	{
        static public new string Typename = "MdExp";
        static public new string url { get { return "exp_table"; } }
		
		public List<MdExp> _data;
		
		public List<MdExp> data
		{
			set { _data = value; }
			get { return this._data; }
		}
		
		public int count
		{
			get { return this._data != null ? this._data.Count : 0; }
		}
		
		public MdExp this[int i]
		{
			get { return this._data[i]; }
		}
	}
}

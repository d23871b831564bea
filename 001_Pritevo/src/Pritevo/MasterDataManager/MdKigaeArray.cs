/*
 * Holds the rows of the "kigae" route and adds a lookup of one row by id, which the caller passes
 * as an armor item id.
 */
using System.Collections.Generic;

namespace Pritevo.MasterDataManager
{
	public class MdKigaeArray
	{
        static public new string Typename = "MdKigaeArray";
        static public new string url { get { return "kigae"; } }
		
		public List<MdKigae> _data;
		
		public List<MdKigae> data
		{
			set { _data = value; }
			get { return this._data; }
		}
		
		public int count
		{
			get { return this._data != null ? this._data.Count : 0; }
		}
		
		public MdKigae this[int i]
		{
			get { return this._data[i]; }
		}
		
		public MdKigae forId(int armor_item_id)
		{
			// Linear scan that returns the first row whose id matches, or the type's default value
			// when none does.
			return data.Find(k=>k.id == armor_item_id);
		}
	}
}

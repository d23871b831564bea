/*
 * Keeps the rows of the "item_ability" route in a list set whole through data; count returns zero
 * until a list exists, and this[i] reads it directly.
 */
using System.Collections.Generic;

namespace Pritevo.MasterDataManager
{
	public class MdItemAbilityArray
	{
        static public new string Typename = "MdItemAbilityArray";
        static public new string url { get { return "item_ability"; } }
		
		public List<MdItemAbility> _data;
		
		public List<MdItemAbility> data
		{
			set { _data = value; }
			get { return this._data; }
		}
		
		public int count
		{
			get { return this._data != null ? this._data.Count : 0; }
		}
		
		public MdItemAbility this[int i]
		{
			get { return this._data[i]; }
		}
	}
}

/*
 * Holds the character table loaded from the "character" route as a list with its type name; count
 * stays zero until a list is assigned through data.
 */
using System.Collections.Generic;

namespace Pritevo.MasterDataManager
{
	public class MdCharacterArray
	{
		static public new string Typename = "MdCharacter";
        static public new string url { get { return "character"; } }
		
		public List<MdCharacter> _data;
		
		public List<MdCharacter> data
		{
			set { _data = value; }
			get { return this._data; }
		}
		
		public int count
		{
			get { return this._data != null ? this._data.Count : 0; }
		}
		
		public MdCharacter this[int i]
		{
			get { return this._data[i]; }
		}
	}
}

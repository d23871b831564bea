/*
 * Holds the rows of the "quest_toubatsu" route and adds a linear lookup of one row by its id.
 */
using System.Collections.Generic;

namespace Pritevo.MasterDataManager
{
	public class MdQuestToubatsuArray
	{
        static public new string Typename = "MdQuestToubatsuArray";
        static public new string url { get { return "quest_toubatsu"; } }
		
		public List<MdQuestToubatsu> _data;
		
		public List<MdQuestToubatsu> data
		{
			set { _data = value; }
			get { return this._data; }
		}
		
		public int count
		{
			get { return this._data != null ? this._data.Count : 0; }
		}
		
		public MdQuestToubatsu this[int i]
		{
			get { return this._data[i]; }
		}
		
		public MdQuestToubatsu forId(int quest_id)
		{
			// Returns the first row whose id equals the argument, or the type's default value if
			// none does; duplicate ids resolve to the earliest row in the list.
			return data.Find(q => q.id == quest_id);
		}
		
	}
}

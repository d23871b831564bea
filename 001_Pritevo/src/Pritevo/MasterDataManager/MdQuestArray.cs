/*
 * Holds quest rows from the "quest" route and adds two searches over them: one quest by id, and
 * all quests sharing a symbol_id.
 */
using System.Collections.Generic;

namespace Pritevo.MasterDataManager
{
	public class MdQuestArray
	{
        static public new string Typename = "MdQuestArray";
        static public new string url { get { return "quest"; } }
		
		public List<MdQuest> _data;
		
		public List<MdQuest> data
		{
			set { _data = value; }
			get { return this._data; }
		}
		
		public int count
		{
			get { return this._data != null ? this._data.Count : 0; }
		}
		
		public MdQuest this[int i]
		{
			get { return this._data[i]; }
		}
		
		public MdQuest forQuestId(int quest_id)
		{
			// Linear scan that returns the first quest with a matching id, or the type's default
			// value when none matches.
			return data.Find(q => q.id == quest_id);
		}
		
		public List<MdQuest> forSymbolId(int symbol_id)
		{
			// Always builds a new list, which is empty when no quest has that symbol_id.
			return data.FindAll(q => q.symbol_id == symbol_id);
		}
	}
}

/*
 * Holds skill rows from the "skill" route in a list set whole through data; the indexer reads that
 * list without any null or range check.
 */
using System.Collections.Generic;

namespace Pritevo.MasterDataManager
{
	public class MdSkillArray
	{
        static public new string Typename = "MdSkill";
        static public new string url { get { return "skill"; } }
		
		public List<MdSkill> _data;
		
		public List<MdSkill> data
		{
			set { _data = value; }
			get { return this._data; }
		}
		
		public int count
		{
			get { return this._data != null ? this._data.Count : 0; }
		}
		
		public MdSkill this[int i]
		{
			get { return this._data[i]; }
		}
	}
}

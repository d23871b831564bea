/*
 * Keeps the rows of the "quest_challenge" route in a list set whole through data; count returns
 * zero until a list exists, and this[i] indexes it directly.
 */
using System.Collections.Generic;

namespace Pritevo.MasterDataManager
{
	public class MdQuestChallengeArray
	{
        static public new string Typename = "MdQuestChallengeArray";
        static public new string url { get { return "quest_challenge"; } }
		
		public List<MdQuestChallenge> _data;
		
		public List<MdQuestChallenge> data
		{
			set { _data = value; }
			get { return this._data; }
		}
		
		public int count
		{
			get { return this._data != null ? this._data.Count : 0; }
		}
		
		public MdQuestChallenge this[int i]
		{
			get { return this._data[i]; }
		}
	}
}

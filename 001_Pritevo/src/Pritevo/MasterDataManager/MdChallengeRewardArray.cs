/*
 * Holds the rows of the "challenge_reward" route in a list assigned through data; count is zero
 * while the list is unset, and the indexer reads by position.
 */
using System.Collections.Generic;

namespace Pritevo.MasterDataManager
{
	public class MdChallengeRewardArray
	{
        static public new string Typename = "MdChallengeRewardArray";
        static public new string url { get { return "challenge_reward"; } }
		
		public List<MdChallengeReward> _data;
		
		public List<MdChallengeReward> data
		{
			set { _data = value; }
			get { return this._data; }
		}
		
		public int count
		{
			get { return this._data != null ? this._data.Count : 0; }
		}
		
		public MdChallengeReward this[int i]
		{
			get { return this._data[i]; }
		}
	}
}

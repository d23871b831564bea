/*
 * Keeps the rows of the "stage" route in a list assigned whole through data; count guards an unset
 * list, and the indexer reads by position.
 */
using System.Collections.Generic;

namespace Pritevo.MasterDataManager
{
	public class MdStageArray
	{
        static public new string Typename = "MdStageArray";
        static public new string url { get { return "stage"; } }
		
		public List<MdStage> _data;
		
		public List<MdStage> data
		{
			set { _data = value; }
			get { return this._data; }
		}
		
		public int count
		{
			get { return this._data != null ? this._data.Count : 0; }
		}
		
		public MdStage this[int i]
		{
			get { return this._data[i]; }
		}
	}
}

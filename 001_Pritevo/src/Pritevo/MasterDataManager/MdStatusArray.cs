/*
 * Holds status rows from the "status" route and mirrors them into tagDic, a dictionary keyed by
 * tag that is rebuilt each time data is assigned.
 */
using System.Collections.Generic;

namespace Pritevo.MasterDataManager
{
	public class MdStatusArray
	{
        static public new string Typename = "MdStatusArray";
        static public new string url { get { return "status"; } }
		
		public List<MdStatus> _data;
		
		public Dictionary<string ,MdStatus> tagDic;
		
		public List<MdStatus> data
		{
			set {
                _data = value;
                // The dictionary is replaced wholesale on every assignment, so callers holding the
                // old tagDic reference keep the previous contents.
                makeTagDic();
            }
			get { return this._data; }
		}
		
		public int count
		{
			get { return this._data != null ? this._data.Count : 0; }
		}
		
		public MdStatus this[int i]
		{
			get { return this._data[i]; }
		}

        public void makeTagDic()
        {
            tagDic = new Dictionary<string, MdStatus>();
            foreach (MdStatus md in _data)
            {
                // An empty tag is never added, and when two rows share a tag only the first one in
                // list order becomes reachable through tagDic.
                if(md.tag != string.Empty && !tagDic.ContainsKey(md.tag))
                {
                    tagDic.Add(md.tag, md);
                }
            }
            

        }
	}
}

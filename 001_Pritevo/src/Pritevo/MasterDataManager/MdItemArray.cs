/*
 * Holds item rows from the "item" route and keeps a second view, tagDic, keyed by each row's tag;
 * assigning data rebuilds that dictionary.
 */
using System.Collections.Generic;

namespace Pritevo.MasterDataManager
{
	public class MdItemArray
	{
        static public new string Typename = "MdItemArray";
        static public new string url { get { return "item"; } }

		public List<MdItem> _data;
        public Dictionary<string, MdItem> tagDic;
		
		public List<MdItem> data
		{
			set { 
                _data = value;
                // Rebuilding here keeps tagDic in step whenever the list is replaced, so the two
                // views never disagree after an assignment.
                makeTagDic();
            }
			get { return this._data; }
		}
		
		public int count
		{
			get { return this._data != null ? this._data.Count : 0; }
		}
		
		public MdItem this[int i]
		{
			get { return this._data[i]; }
		}

        public void makeTagDic()
        {
            tagDic = new Dictionary<string, MdItem>();
            foreach (MdItem md in _data)
            {
                // Rows with an empty tag are skipped; on duplicate tags the earliest row wins,
                // since later ones fail the ContainsKey test.
                if(md.tag != string.Empty && !tagDic.ContainsKey(md.tag))
                {
                    tagDic.Add(md.tag, md);
                }
            }
        }
	}
}

/*
 * Holds the rows of the "ingame_settei" route and, on every assignment to data, rebuilds tagDic so
 * that settings can be fetched by tag as well as by position.
 */
using System.Collections.Generic;

namespace Pritevo.MasterDataManager
{
    public class MdIngameSetteiArray
    {
        static public new string Typename = "MdIngameSettei";
        static public new string url { get { return "ingame_settei"; } }

        public List<MdIngameSettei> _data;
        public Dictionary<string, MdIngameSettei> tagDic;
        
        public List<MdIngameSettei> data
        {
            set
            {
                _data = value;
                // This must follow the field write, because makeTagDic iterates _data rather than
                // the incoming value.
                makeTagDic();
            }
            get { return this._data; }
        }

        public int count
        {
            get { return this._data != null ? this._data.Count : 0; }
        }

        public MdIngameSettei this[int i]
        {
            get { return this._data[i]; }
        }

        public void makeTagDic()
        {
            tagDic = new Dictionary<string, MdIngameSettei>();
            foreach (MdIngameSettei md in _data)
            {
                // Skips rows with an empty tag; for repeated tags the first row in list order is
                // kept, so reordering the table can change which row a tag returns.
                if (md.tag != string.Empty && !tagDic.ContainsKey(md.tag))
                {
                    tagDic.Add(md.tag, md);
                }
            }


        }
    }
}

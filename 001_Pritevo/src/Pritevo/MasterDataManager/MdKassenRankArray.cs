/*
 * Keeps the rows of the "kassen_rank" route in a list set whole through data; count reports zero
 * for an unset list, and this[i] reads the list without checks.
 */
using System.Collections.Generic;

namespace Pritevo.MasterDataManager
{
    public class MdKassenRankArray
    {
        static public new string Typename = "MdKassenRank";
        static public new string url { get { return "kassen_rank"; } }

        public List<MdKassenRank> _data;

        public List<MdKassenRank> data
        {
            set { _data = value; }
            get { return this._data; }
        }

        public int count
        {
            get { return this._data != null ? this._data.Count : 0; }
        }

        public MdKassenRank this[int i]
        {
            get { return this._data[i]; }
        }
    }
}

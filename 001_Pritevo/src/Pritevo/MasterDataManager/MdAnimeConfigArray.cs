/*
 * Keeps the rows of the "anime_config" route in one list with its type name; count returns zero
 * until data is assigned, and this[i] indexes the list.
 */
using System.Collections.Generic;

namespace Pritevo.MasterDataManager
{
    public class MdAnimeConfigArray
    {
        static public new string Typename = "MdAnimeConfigArray";
        static public new string url { get { return "anime_config"; } }
        
        public List<MdAnimeConfig> _data;
        
        public List<MdAnimeConfig> data
        {
            set { _data = value; }
            get { return this._data; }
        }
        
        public int count
        {
            // Zero here does not tell an unset list from an empty one.
            get { return this._data != null ? this._data.Count : 0; }
        }
        
        public MdAnimeConfig this[int i]
        {
            get { return this._data[i]; }
        }
    }
}

/*
 * Wraps the story rows loaded under the server key "story" and finds them by story id or by map
 * symbol.
 */
using System.Collections.Generic;

namespace Pritevo.MasterDataManager
{
  public class MdStoryArray
  {
    public List<MdStory> _data = null;

    public static string Typename = "MdStoryArray";
    public static string url
    {
      get
      {
        return "story";
      }
    }

    public List<MdStory> data { get { return _data; } set { _data = value; } }
    public int count { get { return (_data != null) ? _data.Count : 0; } }
    public MdStory this[int i]
    {
      get
      {
        return _data[i];
      }
    }

    /// <summary>
    /// Despite the parameter name quest_id, this compares against each story's own id and returns
    /// the first match, or null.
    /// </summary>
    public MdStory forStoryId(int quest_id)
    {
      return data.Find(q => q.id == quest_id);
    }

    /// <summary>
    /// Returns every story on the given map symbol, in stored order; an empty list if none.
    /// </summary>
    public List<MdStory> forSymbolId(int symbol_id)
    {
      return data.FindAll(q => q.symbol_id == symbol_id);
    }
  }
}

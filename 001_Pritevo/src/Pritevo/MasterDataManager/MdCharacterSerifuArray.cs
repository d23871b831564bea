/*
 * Wraps the character line rows loaded under the server key "character_serifu", giving a count and
 * positional access; count is 0 while _data is null, but the indexer throws until data is
 * assigned.
 */
using System.Collections.Generic;

namespace Pritevo.MasterDataManager
{
  public class MdCharacterSerifuArray
  {
    public List<MdCharacterSerifu> _data = null;

    public static string Typename = "MdCharacterSerifuArray";
    public static string url
    {
      get
      {
        return "character_serifu";
      }
    }

    public List<MdCharacterSerifu> data { get { return _data; } set { _data = value; } }
    public int count { get { return (_data != null) ? _data.Count : 0; } }
    public MdCharacterSerifu this[int i]
    {
      get
      {
        return _data[i];
      }
    }
  }
}

/*
 * Wraps the map symbol rows loaded under the server key "mapsymbol" and looks one up by its id.
 */
using System.Collections.Generic;

namespace Pritevo.MasterDataManager
{
  public class MdMaysymbolArray
  {
    public List<MdMapsymbol> _data = null;

    public static string Typename = "MdMaysymbolArray";
    public static string url
    {
      get
      {
        return "mapsymbol";
      }
    }

    public List<MdMapsymbol> data { get { return _data; } set { _data = value; } }
    public int count { get { return (_data != null) ? _data.Count : 0; } }
    public MdMapsymbol this[int i]
    {
      get
      {
        return _data[i];
      }
    }

    /// <summary>
    /// Returns the first row whose id equals symbol_id, or null if none matches; throws if data has
    /// not been assigned.
    /// </summary>
    public MdMapsymbol forSymbolId(int symbol_id)
    {
      return data.Find(t => t.id == symbol_id);
    }
  }
}

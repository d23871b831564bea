/*
 * Wraps the onedari rows loaded under the server key "onedari" and picks a character's request
 * rows by type.
 */
using System.Collections.Generic;
using System.Linq;

namespace Pritevo.MasterDataManager
{
  public class MdOnedariArray
  {
    public List<MdOnedari> _data = null;

    public static string Typename = "MdOnedariArray";
    public static string url
    {
      get
      {
        return "onedari";
      }
    }

    public List<MdOnedari> data { get { return _data; } set { _data = value; } }
    public int count { get { return (_data != null) ? _data.Count : 0; } }
    public MdOnedari this[int i]
    {
      get
      {
        return _data[i];
      }
    }

    /// <summary>
    /// Rows matching both chara_id and onedari_type, sorted by like in ascending order.
    /// </summary>
    public List<MdOnedari> FindAll(int chara_id, int type)
    {
      return data.FindAll(t => t.chara_id == chara_id && t.onedari_type == type).OrderBy(t => t.like).ToList();
    }

    /// <summary>
    /// Takes the first row in like order whose id exceeds cleared_id, not the lowest id: with (id
    /// 3, like 10) and (id 5, like 20) and cleared_id 3, it returns id 5.
    /// </summary>
    public MdOnedari Find(int chara_id, int type, int cleared_id)
    {
      return FindAll(chara_id, type).Find(o => o.id > cleared_id);
    }
  }
}

/*
 * Wraps the scenario rows loaded under the server key "scenario" and finds them by scenario id or
 * by owning story.
 */
using System.Collections.Generic;

namespace Pritevo.MasterDataManager
{
  public class MdScenarioArray
  {
    public List<MdScenario> _data = null;

    public static string Typename = "MdScenarioArray";
    public static string url
    {
      get
      {
        return "scenario";
      }
    }

    public List<MdScenario> data { get { return _data; } set { _data = value; } }
    public int count { get { return (_data != null) ? _data.Count : 0; } }
    public List<MdScenario>.Enumerator GetEnumerator() { return _data.GetEnumerator(); }
    public MdScenario this[int i]
    {
      get
      {
        return _data[i];
      }
    }

    /// <summary>
    /// Returns the first scenario whose id matches, or null if none; throws while data is
    /// unassigned.
    /// </summary>
    public MdScenario forScenarioId(int scenario_id)
    {
      return data.Find(q => q.id == scenario_id);
    }

    /// <summary>
    /// Matches on each scenario's story_id, returning all of them in stored order, or an empty
    /// list.
    /// </summary>
    public List<MdScenario> forStoryId(int Story_id)
    {
      return data.FindAll(q => q.story_id == Story_id);
    }
  }
}

/*
 * Represents one selectable quest that is backed by either quest master data or story master data.
 * Most getters read from mdQuest when it is set and fall back to mdStory otherwise, so one of the
 * two must be assigned before they are read.
 */
using Pritevo.MasterDataManager;

public class Quest
{
	public enum Type
	{
		Scenario = 0,
		Conquer = 1,
		Unexplored = 2,
		Temple = 3,
		Root = 4
	}

	private ExpireTime _timeLimit;

	public bool isNew;

	public bool isHalf;

	public bool isQuestCleared;

	public bool isMission1Cleared;

	public bool isMission2Cleared;

	public bool isMission3Cleared;

	public int reward2nd;

	public Type type { get; set; }

	public bool isSelectable { get; set; }

	public UnityEngine.Vector3 regionPos { get; set; }

	public MdQuest mdQuest { get; set; }

	public MdStory mdStory { get; set; }

	public int hyourou
	{
		get
		{
			// Halving uses integer division, so an odd value rounds down: 15 becomes 7 when isHalf
			// is set.
			return (!(mdQuest != null)) ? ((!isHalf) ? mdStory.hyourou : (mdStory.hyourou / 2)) : ((!isHalf) ? mdQuest.hyourou : (mdQuest.hyourou / 2));
		}
	}

	public string info
	{
		get
		{
			return (mdQuest == null) ? mdStory.info : mdQuest.info;
		}
	}

	public string coloredInfo
	{
		get
		{
			string text = info;
			// A null or empty info string yields an empty string rather than null.
			if (string.IsNullOrEmpty(text))
			{
				return string.Empty;
			}
			// Each of the four characters is wrapped in a colour tag of the form [rrggbb]...[-].
			text = text.Replace("剛", "[ff0000]剛[-]");
			text = text.Replace("智", "[00ff00]智[-]");
			text = text.Replace("迅", "[ffff00]迅[-]");
			return text.Replace("気", "[0000ff]気[-]");
		}
	}

	public string weather
	{
		get
		{
			if (mdQuest != null)
			{
				return mdQuest.weather;
			}
			// This getter alone returns an empty string when both sources are null.
			return (mdStory == null) ? string.Empty : mdStory.weather;
		}
	}

	public int timeLimit
	{
		get
		{
			return (int)_timeLimit;
		}
		set
		{
			_timeLimit = (ExpireTime)value;
		}
	}

	public bool IsConquer
	{
		get
		{
			// The raw type value 1 matches Type.Conquer.
			return (mdQuest != null) ? (mdQuest.type == 1) : (mdStory.type == 1);
		}
	}

	public MdQuestToubatsu quest_toubatsu
	{
		get
		{
			// This getter has no story fallback, so it needs mdQuest to be set.
			return MasterData.quest_toubatsu.forId(mdQuest.id);
		}
	}

	public override string ToString()
	{
		return (mdQuest == null) ? string.Format("Story[{0}:{1}]", mdStory.id, mdStory.name) : string.Format("Quest[{0}:{1}]", mdQuest.id, mdQuest.name);
	}
}

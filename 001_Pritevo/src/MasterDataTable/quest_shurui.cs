/*
 * Holds one named constant, 4, for comparing against MdQuest.type values.
 */
namespace MasterDataTable
{
	/// <summary>クエストの種類（MdQuest.type）</summary>
	public enum quest_shurui
	{
		CHALLENGE = 4,	// チャレンジ
	}
}

/*
 * Holds one named constant, 9, for comparing against MdItem.sub_category values.
 */
namespace MasterDataTable
{
	/// <summary>報酬アイテムの小分類（MdItem.sub_category）</summary>
	public enum reward_category
	{
		ARTIFACT = 9,	// 秘宝
	}
}

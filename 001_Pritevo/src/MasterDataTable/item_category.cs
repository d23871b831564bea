namespace MasterDataTable
{
	/// <summary>アイテムの大分類（MdItem.item_category、Item.ItemType と同じ並び）</summary>
	public enum item_category
	{
		REWARD = 6,		// 報酬（宝）
	}
}

/*
 * Adds up an item's treasure-drop and experience bonuses by matching its ability text against the
 * ability master table.
 */
using System.Collections.Generic;
using Pritevo.MasterDataManager;

/// <summary>
/// 武器・防具の隠し特性（MdItem.ability を｜で区切った名前を MdItemAbility で引く）から決まる補正
/// </summary>
public class ItemBuki
{
	const string kAbilityTreasure = "宝箱";		// 宝箱ドロップ率アップの特性名に含まれる語
	const string kAbilityExp = "経験値";		// 経験値アップの特性名に含まれる語

	/// <summary> 宝箱ドロップの倍率アップ分（0 なら補正なし。p0 は％） </summary>
	public float treasure;

	/// <summary> 経験値アップ分（p0 は％） </summary>
	public float exp;

	/// <summary> アイテムIDの武器・防具の特性を集計する </summary>
	public static ItemBuki bukiSpec(int itemId)
	{
		ItemBuki spec = new ItemBuki();
		foreach (MdItemAbility ab in abilities(itemId))
		{
			if (ab.name.IndexOf(kAbilityTreasure) != -1)
			{
				// p0 is divided by 100, so 25 adds 0.25; a name holding both words counts toward
				// both fields.
				spec.treasure += ab.p0 / 100f;
			}
			if (ab.name.IndexOf(kAbilityExp) != -1)
			{
				spec.exp += ab.p0 / 100f;
			}
		}
		return spec;
	}

	/// <summary> 装備している武器・防具による経験値の倍率（補正なしで 1） </summary>
	public static float expBairitsu(List<int> itemIds)
	{
		// Bonuses add, starting from 1: two items with exp 0.1 each give 1.2.
		float bairitsu = 1f;
		foreach (int itemId in itemIds)
		{
			bairitsu += bukiSpec(itemId).exp;
		}
		return bairitsu;
	}

	static List<MdItemAbility> abilities(int itemId)
	{
		List<MdItemAbility> list = new List<MdItemAbility>();
		// A non-positive id, a missing table or an item without ability text gives no bonus.
		if (itemId <= 0 || MasterData.item == null || MasterData.item.data == null || MasterData.item_ability == null || MasterData.item_ability.data == null)
		{
			return list;
		}
		MdItem item = MasterData.item.data.Find(md => md.id == itemId);
		if (item == null || string.IsNullOrEmpty(item.ability))
		{
			return list;
		}
		foreach (string text in item.ability.Split(new char[] { '|' }))
		{
			if (text == string.Empty)
			{
				continue;
			}
			foreach (MdItemAbility ab in MasterData.item_ability.data)
			{
				// Matching is by substring, so a segment can match several abilities, and a
				// repeated segment adds the same ability again.
				if (!string.IsNullOrEmpty(ab.name) && text.IndexOf(ab.name) != -1)
				{
					list.Add(ab);
				}
			}
		}
		return list;
	}
}

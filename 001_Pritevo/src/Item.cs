/*
 * Wraps one item record received as CorrespondenceManager.StItem and derives display, icon and
 * sort data from it. Most properties call mdItem, which searches the master item table by item_id
 * on every read, and fall back to fixed defaults when no row matches. An item_id of -1 is treated
 * as Zeni. The name, description and card image are chosen from itemType and the unknown flag. The
 * public static Compare methods chain small private comparisons through _CompareMulti and can be
 * passed as Comparison<Item> to List.Sort.
 */
using Pritevo;
using Pritevo.Utility.NotEditor;
using System;
using System.Collections.Generic;
using UnityEngine;
using Debug = Pritevo.Utility.NotEditor.Debug;

public class Item
{
	/// <summary>
	/// A null record is replaced by a fresh StItem(0), so the getters that dereference item_data
	/// without a check still work on an item built from null.
	/// </summary>
	public Item(CorrespondenceManager.StItem item_data)
	{
		if (item_data == null)
			this.item_data = new CorrespondenceManager.StItem(0);
		else
			this.item_data = item_data;
	}

	/// <summary>
	/// Builds a record from the id alone and hands it to the main constructor.
	/// </summary>
	public Item(int item_id) : this(new CorrespondenceManager.StItem(item_id))
	{
		return;
	}

	// 没収済みはnull
	public CorrespondenceManager.StItem item_data{ get; set; }

	// アイテム種（袋分けやソートで使用する）
	public ItemType itemType
	{
		get {
			// -1 is mapped to Zeni before item_category is read. Any other item is cast from its
			// category number, so category 1 becomes Weapon and 7 becomes Zeni. A -1 from
			// item_category has no named member and falls to the default branch in inst.
			if (item_data.item_id == -1)
				return ItemType.Zeni;
			else
				return (ItemType)item_category;
		}
	}
	
	// 未開封は何もわからない
	public bool unknown
	{
		// Only the exact string "1" counts as unknown; null, empty, "0" or any other text reads as
		// known. The setter writes "1" or "0" only.
		get{return (!string.IsNullOrEmpty(item_data.is_unknown) && item_data.is_unknown == "1");}
		set{item_data.is_unknown = value ? "1" : "0";}
	}

	// 秘伝で開けたか（resultで受け取った時にvoucherかどうか判定するのに必要）
	public string opened_time
	{
		get {return item_data.opened_time;}
		set {
			// 申し訳程度にこれチェック
			if (value.Contains("/"))
				value = ConvertDateTimeStr(value);
			item_data.opened_time = value;
		}
	}
	
	// 未開封
	public bool is_present
	{
		// Unopened means opened_time is null, empty or "0".
		get{return string.IsNullOrEmpty(item_data.opened_time) || item_data.opened_time == "0";}
	}
	
	// おねだり符
	public bool is_onedari
	{
		// Reads sub_category from the record's own data rather than from master data, and unlike
		// is_tokusei_p_book it does not check itemType.
		get{return (item_data.data.sub_category == 8);}
	}
	
	// 特性p本
	public bool is_tokusei_p_book
	{
		get{return itemType == ItemType.Supply && item_data.data.sub_category == 6;}
	}


	// 錬成できるかどうか。（交換可能じゃない事へもっていった）
	public bool IsConvertible
	{
		get {
			// True for Ralmerex and Armor items, and for Supply items whose sub_category is 6.
			return (itemType == ItemType.Ralmerex ||			// 榛名
					itemType == ItemType.Armor ||			// 防具
					is_tokusei_p_book );					// 他当該げてもの
		}
	}
			
	// masterdata参照
	/// <summary>
	/// レア度. N3R2SR4SSR5UR6
	/// </summary>
	public int rarity
	{
		get {
			return mdItem == null ? 1 : mdItem.rarity;
		}
	}

	/// <summary>
	/// 該当榛名の特性pを返す。見つからなかったら0を返す。
	/// </summary>
	public int tokusei_p
	{
		get {
			return mdItem == null ? 0 : mdItem.tokusei_p;
		}
	}

	public int elementIndex
	{
		get {
			// Without a master row the element is item_id % 4, so item_id 10 gives 2. C# keeps the
			// sign of a negative remainder, so -1 gives -1.
			return mdItem == null ? item_data.item_id % 4 : mdItem.zokusei;
		}
	}
	
	public int atk
	{
		get {
			// The record's hosei bonus is added to the master attack. The fallback of 1 ignores
			// hosei.
			return mdItem == null ? 1 : mdItem.atk + item_data.hosei;
		}
	}
	
	/// <summary>
	/// Slot 0 is empty, so range 0 shows no text; ranges 1 to 3 pick the three labels.
	/// </summary>
	private	string[] rangeStrs =
	{
		string.Empty,
		"近距離",
		"中距離",
		"遠距離",
	};
	
	public string rangeStr
	{
		get
		{
			if (mdItem == null)
				return string.Empty;				
			
			var index = mdItem.range;
			// The modulo wraps larger range values: range 5 gives 5 % 4 = 1.
			return rangeStrs[index % rangeStrs.Length];
		}
	}
	
	public int def
	{
		get {
			return mdItem == null ? 1 : mdItem.def + item_data.hosei;
		}
	}

	public int armor_atk
	{
		get {
			// Unlike atk and def, no hosei bonus is added here.
			return mdItem == null ? 1 : mdItem.bougu_atk;
		}
	}
	
	/// <summary>
	/// スロットの現在値。0から数える。空き無しは-1
	/// </summary>
	public int slotIndex
	{
		get {
			// Finds this instance in the player's shared set list and returns its position, or -1
			// if it is not there. Item does not override Equals, so the match is by reference.
			if (GameManager.m_player.ralmerexInSet.Contains(this))
				return GameManager.m_player.ralmerexInSet.IndexOf(this);
			else
				return -1;
		}
	}

	/// <summary>
	/// 一時的な装備変更の時のハルナスロットの現在値。0から数える。空き無しは-1
	/// ShopMenuのセット編集確認でセットを確認する時は、tempハルナセットに変更し、
	/// treasureeremoveで差し替え先のハルナtempスロットindexを特定する必要がある。
	/// </summary>
	public int tempSlotIndex
	{
		get {
			// Same lookup as slotIndex, against the static temporary set in DeckMenu.
			if (DeckMenu.tempRalmerexSet.Contains(this))
				return DeckMenu.tempRalmerexSet.IndexOf(this);
			else 
				return -1;
		}
	}
	
	// 秘伝書は開けたかどうかをどっかで判定する（商品調査の時に毎回開けるかどうかとかが面倒なので）
	public bool treasureBoxOpened{ get; set; }
	

	/// <summary>
	/// grade. N=0,R=1,SR=2,SSR=3. 小さい装備が上
	/// rarityとは違うので注意
	/// </summary>
	public int grade
	{
		get {
			// Rarity shifted down by 2 and clamped to 0..3: rarity 3 gives 1, rarity 6 gives 3 and
			// rarity 1 gives 0. Without a master row the result is 1.
			return mdItem == null ? 1 : Mathf.Clamp(mdItem.rarity - 2, 0, 3);
		}
	}
	
	/// <summary>
	/// 上とほとんどかぶっている謎の変数
	/// 秘伝書の中身を紹介するとき使用する。
	/// </summary>
	public int treasureBoxGrade{ get; set;}

	// 秘伝の中の武器種を調べるときに便利
	public int sub_category
	{
		get {return mdItem == null ? 1 : mdItem.sub_category;}
	}
	

	public int weaponType
	{
		get {
			// Returns the same value as sub_category, including the fallback of 1.
			return mdItem == null ? 1 : mdItem.sub_category;
		}
	}

	public int weaponType_miniIcon
	{
		get {
			if (mdItem == null)
				return 1;	// bullet_icon_001

			// Category 5 gives icon 15 for sub_category 8 and icon 13 otherwise. Category 3 always
			// gives 15. Every other category is mapped through weaponTypeToIconIdx, and a
			// sub_category missing from that map gives 1.
			if (mdItem.item_category == 5)      // 非推奨アイテム
			{
				if (mdItem.sub_category == 8) // おねだり符
				{
					return 15; // bullet_icon_015
				}
				else
				{
					return 13; // bullet_icon_013
				}
			}
			else if (mdItem.item_category == 3) // 榛名
			{
				return 15; // bullet_icon_015
			}
			else
			{
				// データ構造ぶっこわし！
				int category = mdItem.sub_category;
				if (weaponTypeToIconIdx.ContainsKey (category)) {
					return weaponTypeToIconIdx [category];
				} else {
					return 1;
				}
			}
		}
	}

    /// <summary>
    /// Maps a weapon sub_category to an icon number. imageName also reads it, as a two-digit field,
    /// for unidentified weapons.
    /// </summary>
    Dictionary<int, int> weaponTypeToIconIdx = new Dictionary<int, int>()
    {
        {0, 4},       // 刀剣
        {1, 2},       // 槍
        {2, 1},       // 銃
        {3, 5},       // ナイフ
        {4, 3},       // 両手持ち片手持ち
        {5, 7},       // ボウガン
        {6, 8},       // 爆弾
        {7, 6},       // 播種機
        {8, 9},       // 鈍器
        {9, 11},       // 大鎌
        {10, 10},      // 爪
        {11, 15},       // メイスン鎌
        {12, 12},      // ブーメラン
    };


	// UI表示用のアイテムカテゴリ
	/// <summary>
	/// アイテム種類。武器、防具、榛名、その他等
	/// </summary>
	public int item_category
	{
		get {
			// Without a master row, item_id -1 logs a warning and reports category 7, which
			// itemType then reads as Zeni. Any other missing id logs an error and reports -1.
			if (mdItem != null)
				return mdItem.item_category;

			if (item_data.item_id == -1)		// 持精錬強化お米が送られてくるらしい。謎・・・
			{								// 精錬強化でもらった時はスマンかった。それごときはろくこさんで終わると思っていたのだ。
				Pritevo.Utility.NotEditor.Debug.LogWarning("銭に読み替え: " + item_data.id);
				return 7;						// 銭。
			}
			Pritevo.Utility.NotEditor.Debug.LogError("mdItemが見つかりません: " + item_data.item_id);

			return -1;
		}
	}
	
	/// <summary>
	/// 防具とその他を兼用している。防具は0にすることにより最初に並び、重なる数字を省略する。
	/// </summary>
	/// <value>The item category armor.</value>
	public int item_category_armor
	{
		// Armor (category 2) becomes 0, so it sorts ahead of every other category in an ascending
		// compare. mdItem is dereferenced directly here, so a master row must exist.
		get {return mdItem.item_category == 2 ? 0 : mdItem.item_category;}
	}
	
	/// <summary>
	/// その他は重なる数字を省略し、銭、榛名の後にソートする。
	/// </summary>
	/// <value>The item category other.</value>
	public int item_category_other
	{
		// Categories 3 and above all collapse to 0, so they sort before categories 1 and 2 and tie
		// with one another.
		get {return mdItem.item_category >= 3 ? 0 : mdItem.item_category;}
	}
	
	/// <summary>
	/// 榛名系数字を省略
	/// </summary>
	/// <value>The item category ralmerex.</value>
	public int item_category_ralmerex
	{
		// Category 3 becomes 0 and sorts first. As in the other sort keys, a master row is
		// required.
		get {return mdItem.item_category == 3 ? 0 : mdItem.item_category;}
	}
	
	/// <summary>
	/// item系数字を省略
	/// </summary>
	/// <value>The item category item.</value>
	public int item_category_item
	{
		// Category 5 becomes 0 and sorts first.
		get {return mdItem.item_category == 5 ? 0 : mdItem.item_category;}
	}
	
	public int price
	{
		get {
			return mdItem == null ? 1 : mdItem.price;
		}
	}

	public string name
	{
		get {
			var ret = "undefined";
			// 謎アイテムは未開封時とmdItemが無い時しか使わない
			if (mdItem == null && itemType != ItemType.Zeni)
				return ret;

			// An unidentified item shows its unidentified_name before the type is considered.
			if (unknown)
			{
				return mdItem.unidentified_name;
			}
			
			switch (itemType)
			{
			case ItemType.RalmerexPiece:
				return "榛名のかけら";
			case ItemType.Zeni:
				return "銭";
			case ItemType.Weapon:
			case ItemType.Armor:
			case ItemType.Ralmerex:
			case ItemType.Supply:
			case ItemType.Treasure:
				// A missing name is only logged; the empty or null value is still returned.
				if (string.IsNullOrEmpty(mdItem.name))
				{
					Debug.LogError("アイテム名が見つかりません。: " + this);
				}
				return mdItem.name;
			case ItemType.Undefined:
				return string.Empty;
			default:
				Debug.LogError("アイテムタイプが不明です。: " + itemType);
				return ret;
			}
		}
	}

	public string inst
	{
		get {
			// Nothing is described while the item is unidentified.
			if (unknown)
				return string.Empty;

			switch (itemType)
			{
			case ItemType.Weapon:
			case ItemType.Armor:
			case ItemType.Ralmerex:
			case ItemType.RalmerexPiece:
			case ItemType.Supply:
			case ItemType.Treasure:
				if (mdItem == null || string.IsNullOrEmpty(mdItem.description))
				{
					Debug.LogError("説明が見つかりません。: " + this);
					return string.Empty;
				}
				return mdItem.description;
			case ItemType.Undefined:
				return string.Empty;
			case ItemType.Zeni:
				// Zeni takes its description from master row 709. A missing text here is logged at
				// normal level rather than as an error.
				MasterDataManager.MdItem measey = GetMdItem(709);
				if (measey == null || string.IsNullOrEmpty(measey.description))
				{
					Debug.Log("説明が見つかりません。：" + this);
					return string.Empty;
				}
				return measey.description;
			default:
				return "undefined";
			}
		}
	}

	public bool isEmpty
	{
		get {
			// True when there is no record or its id is zero or negative.
			return (item_data == null || item_data.id <= 0);
		}
	}
	
	public MasterDataManager.MdItem mdItem
    {
        get
        {
            // Linear search of the master item table with the first match winning and no caching,
            // so every read repeats it. Getters such as rarity read mdItem twice, and a missing id
            // logs a warning on each read.
            MasterDataManager.MdItem ret = null;
            int info_id = item_data.item_id;
            for (var i = 0; i < MasterDataManager.MasterData.item.count; i++)
            {
                MasterDataManager.MdItem mdData = MasterDataManager.MasterData.item[i];
                if (mdData.id == info_id)
                {
                    ret = mdData;  // mdItemは取りたい時のみ get;  
                    break;
                }
            }
            
            if (ret == null)
            {
                Debug.LogWarning("item_id [" + info_id + "] でMdItemが見つかりませんでした。");
                return null;
            }
            return ret;
        }
    }
    
    /// <summary>
    /// Same search as mdItem, for any id, without needing an Item instance.
    /// </summary>
    public static MasterDataManager.MdItem GetMdItem(int item_id)
    {
        MasterDataManager.MdItem ret = null;
        int info_id = item_id;
        for (var i = 0; i < MasterDataManager.MasterData.item.count; i++)
        {
            MasterDataManager.MdItem mdData = MasterDataManager.MasterData.item[i];
            if (mdData.id == info_id)
            {
                ret = mdData;  // mdItemは取りたい時のみ get;  
                break;
            }
        }
            
        if (ret == null)
        {
            Debug.LogWarning("item_id [" + info_id + "] でMdItemが見つかりませんでした。");
            return null;
        }
        return ret;
    }

	public string imageName
	{
		get
		{
			string ret = string.Empty;
			if (mdItem == null && itemType != ItemType.Zeni)
				return ret;

			// Default three-digit index taken from item_id: item_id 45 gives 45 % 20 + 1 = 6,
			// formatted as "006".
			string itemIndex = string.Format("{0:D3}", (item_data.item_id % 20 + 1) % 1000);

			string weaponTypeStr = string.Empty;
			string grade = this.grade.ToString();
			// Unidentified cards use elementIndex minus one, except the weapon branch, which
			// resets it to elementIndex itself.
			string element = (this.elementIndex - 1).ToString();
			switch (itemType)
			{
			case ItemType.Weapon:
				if (!unknown)
				{
					// A known weapon with an empty file_name gets a fixed placeholder card;
					// otherwise "bukicard_" is prefixed.
					ret = mdItem.file_name;
					if (ret == string.Empty)
						ret = "020_56haruna_card_misettei";
					else
						ret = "bukicard_" + mdItem.file_name;
				}
				else
				{
					element = elementIndex.ToString();
					int type = weaponType;
					// A type outside 0..Count-1 is replaced by 0. For example, sub_category 2 with
					// grade 1 and elementIndex 3 gives "senricard_wep01_grade1_ele3".
					if (type < 0 || type >= weaponTypeToIconIdx.Count)
					{
						type = 0;
					}
					weaponTypeStr = string.Format("{0:D2}", weaponTypeToIconIdx[type]);
					ret = "senricard_wep" + weaponTypeStr + "_grade" + grade + "_ele" + element;
				}
				break;
			case ItemType.Armor:
				ret = "armor_" + mdItem.card_file_name;
				break;
			case ItemType.Supply:
				if (!unknown)
				{
					// A known supply card is numbered by its master id minus 700: id 705 gives
					// "bookcard_005".
					itemIndex = string.Format("{0:D3}", (mdItem.id - 700));
					ret = "bookcard_" + itemIndex;
				}
				else
				{
					// Here the mini-icon number is not zero-padded, so icon 15 gives "wep15" but
					// icon 1 gives "wep1".
					weaponTypeStr = weaponType_miniIcon.ToString();
					ret = "senricard_wep" + weaponTypeStr + "_grade" + grade + "_ele" + element;
				}
				break;
			case ItemType.Ralmerex:
				if (!unknown)
				{
					// Padded sub_category plus effect id: sub_category 3 with effect 12 gives
					// "harunacard_003_12".
					itemIndex = string.Format("{0:D3}", mdItem.sub_category) + "_" + mdItem.ralmerex_kouka_id.ToString();
					ret = "harunacard_" + itemIndex;
				}
				else
				{
					weaponTypeStr = weaponType_miniIcon.ToString();
					ret = "senricard_wep" + weaponTypeStr + "_grade" + grade + "_ele" + element;
				}
				break;
			case ItemType.RalmerexPiece:
				ret = "bookcard_010";
				break;
			case ItemType.Zeni:
				ret = "bookcard_009";
				break;
			case ItemType.Undefined:
			default:
				// Undefined and any unlisted type return a fixed image directly, skipping the
				// return below.
				return "item_001";
			}

			return ret;
		}
	}
	
	public override string ToString()
	{
		// A blank master object supplies hosei_max when no row matches. Placeholder {2} prints the
		// mdItem object itself.
		var md = mdItem == null ? new MasterDataManager.MdItem() : mdItem;
		return string.Format("Item[{5}:{2}, itemType={0}, imageName={9}, grade={1}, hosei={3}/{4}, open={8}]",
		                     itemType,
		                     grade,
		                     mdItem,
		                     item_data.hosei,
		                     md.hosei_max,
		                     item_data.id,
		                     item_data.item_id,
		                     md.name,
		                     item_data.opened_time,
		                     imageName
		                     );
	}

	// "06/20/2014 15:05:03"の文字列をphpで解析可能な文字列に変換する
	public static string ConvertDateTimeStr(string origin)
	{
		// The input must hold a space and two slashes, or the indexing below throws.
		// Month/day/year plus time becomes year-month-day plus the same time.
		string[] param = origin.Split(' ');
		string datestr = param[0];
		string timestr = param[1];

		string[] datelist = datestr.Split('/');
		string datestr2 = datelist[2] + "-" + datelist[0] + "-" + datelist[1];

		string result = datestr2 + " " + timestr;
		return result;
	}

	#region ソートdelegate

	/// <summary>
	/// Returns the first nonzero result in array order, so earlier comparisons take priority.
	/// Returns 0 when all of them tie or the array is empty.
	/// </summary>
	private static int _CompareMulti(Item a, Item b, Comparison<Item>[] multi)
	{
		var ret = 0;
		foreach (var item in multi)
		{
			ret = item(a, b);
			if (ret != 0)
				return ret;
		}
		return 0;
	}
	
	private static int _CompareCharacter(Item a, Item b)
	{
		// Comparisons on master fields dereference mdItem on both sides, so both items need a
		// master row.
		return	a.mdItem.ralmerex_character_id -
				b.mdItem.ralmerex_character_id;
	}

	private static int _CompareZokusei(Item a, Item b)
	{
		return	a.mdItem.zokusei -
				b.mdItem.zokusei;
	}

	private static int _CompareKouka(Item a, Item b)
	{
		return	a.mdItem.ralmerex_kouka_id -
				b.mdItem.ralmerex_kouka_id;
	}

	private static int _CompareKouka2(Item a, Item b)
	{
		return	a.mdItem.ralmerex_kouka2 -
				b.mdItem.ralmerex_kouka2;
	}

	private static int _CompareKouka3(Item a, Item b)
	{
		return	a.mdItem.ralmerex_kouka3 -
				b.mdItem.ralmerex_kouka3;
	}

	private static int _CompareKouka4(Item a, Item b)
	{
		return	a.mdItem.ralmerex_kouka4 -
				b.mdItem.ralmerex_kouka4;
	}

	private static int _CompareKouka5(Item a, Item b)
	{
		return	a.mdItem.ralmerex_kouka5 -
				b.mdItem.ralmerex_kouka5;
	}

	private static int _CompareKouka6(Item a, Item b)
	{
		return	a.mdItem.ralmerex_kouka6 -
				b.mdItem.ralmerex_kouka6;
	}

	private static int _CompareKouka7(Item a, Item b)
	{
		return	a.mdItem.ralmerex_kouka7 -
				b.mdItem.ralmerex_kouka7;
	}

	private static int _CompareKouka8(Item a, Item b)
	{
		return	a.mdItem.ralmerex_kouka8 -
				b.mdItem.ralmerex_kouka8;
	}

	private static int _CompareGrade(Item a, Item b)
	{
		// b minus a puts higher grades first.
		return b.grade - a.grade;
	}
	
	private static int _CompareFresh(Item a, Item b)
	{
		// A larger record id sorts first.
		return b.item_data.id - a.item_data.id;
	}
	
	private static int _CompareId(Item a, Item b)
	{
		// Ascending by item_id, the tie-breaker used by most chains.
		return a.item_data.item_id - b.item_data.item_id;
	}

	private static int _CompareCategory(Item a, Item b)
	{
		// Compares weaponType, which is sub_category, not item_category.
		return a.weaponType - b.weaponType;
	}
	
	private static int _CompareWeapon(Item a, Item b)
	{
		// Compares item_category despite its name.
		return a.item_category - b.item_category;
	}
	
	private static int _CompareArmor(Item a, Item b)
	{
		return a.item_category_armor - b.item_category_armor;
	}
	
	private static int _CompareOther(Item a, Item b)
	{
		return a.item_category_other - b.item_category_other;
	}
	
	private static int _CompareRalmerex(Item a, Item b)
	{
		return a.item_category_ralmerex - b.item_category_ralmerex;
	}
	
	private static int _CompareItem(Item a, Item b)
	{
		return a.item_category_item - b.item_category_item;
	}
	
	private static int _CompareUnknown(Item a, Item b)
	{
		// bool orders false before true, so swapping the operands puts unidentified items first.
		return b.unknown.CompareTo(a.unknown);
	}
	
	private static int _CompareKnown(Item a, Item b)
	{
		// Identified items first.
		return a.unknown.CompareTo(b.unknown);
	}
	
	private static int _ComparePrice(Item a, Item b)
	{
		// Higher price first.
		return b.price - a.price;
	}

	#endregion // ソートdelegate

	#region ユーティリティ

	/// <summary>
	/// Orders by character, then effect, then sub_category, then item_id.
	/// </summary>
	public static int CompareCharacter(Item a, Item b)
	{
		var multi = new Comparison<Item>[]
		{
			_CompareCharacter,	
			_CompareKouka,	
			_CompareCategory,
			_CompareId,
		};
		return _CompareMulti(a, b, multi);
	}
	
	public static int CompareCategory(Item a, Item b)
	{
		var multi = new Comparison<Item>[]
		{
			_CompareCategory,
			_CompareId,
		};
		return _CompareMulti(a, b, multi);
	}

	public static int CompareFresh(Item a, Item b)
	{
		var multi = new Comparison<Item>[]
		{
			_CompareFresh,
		};
		return _CompareMulti(a, b, multi);
	}

	/// <summary>
	/// Effect first, then character, sub_category and item_id; CompareKouka2 to CompareKouka8
	/// follow the same pattern with their own effect field.
	/// </summary>
	public static int CompareKouka(Item a, Item b)
	{
		var multi = new Comparison<Item>[]
		{
			_CompareKouka,
			_CompareCharacter,
			_CompareCategory,
			_CompareId,
		};
		return _CompareMulti(a, b, multi);
	}

	public static int CompareKouka2(Item a, Item b)
	{
		var multi = new Comparison<Item>[]
		{
			_CompareKouka2,
			_CompareCharacter,
			_CompareCategory,
			_CompareId,
		};
		return _CompareMulti(a, b, multi);
	}

	public static int CompareKouka3(Item a, Item b)
	{
		var multi = new Comparison<Item>[]
		{
			_CompareKouka3,
			_CompareCharacter,
			_CompareCategory,
			_CompareId,
		};
		return _CompareMulti(a, b, multi);
	}

	public static int CompareKouka4(Item a, Item b)
	{
		var multi = new Comparison<Item>[]
		{
			_CompareKouka4,
			_CompareCharacter,
			_CompareCategory,
			_CompareId,
		};
		return _CompareMulti(a, b, multi);
	}

	public static int CompareKouka5(Item a, Item b)
	{
		var multi = new Comparison<Item>[]
		{
			_CompareKouka5,
			_CompareCharacter,
			_CompareCategory,
			_CompareId,
		};
		return _CompareMulti(a, b, multi);
	}

	public static int CompareKouka6(Item a, Item b)
	{
		var multi = new Comparison<Item>[]
		{
			_CompareKouka6,
			_CompareCharacter,
			_CompareCategory,
			_CompareId,
		};
		return _CompareMulti(a, b, multi);
	}

	public static int CompareKouka7(Item a, Item b)
	{
		var multi = new Comparison<Item>[]
		{
			_CompareKouka7,
			_CompareCharacter,
			_CompareCategory,
			_CompareId,
		};
		return _CompareMulti(a, b, multi);
	}

	public static int CompareKouka8(Item a, Item b)
	{
		var multi = new Comparison<Item>[]
		{
			_CompareKouka8,
			_CompareCharacter,
			_CompareCategory,
			_CompareId,
		};
		return _CompareMulti(a, b, multi);
	}

	/// <summary>
	/// Orders by element, then effect, sub_category and item_id.
	/// </summary>
	public static int CompareZokusei(Item a, Item b)
	{
		var multi = new Comparison<Item>[]
		{
			_CompareZokusei,
			_CompareKouka,
			_CompareCategory,
			_CompareId,
		};
		return _CompareMulti(a, b, multi);
	}
	
	/// <summary>
	/// Highest grade first, then effect, sub_category and item_id.
	/// </summary>
	public static int CompareGrade(Item a, Item b)
	{
		var multi = new Comparison<Item>[]
		{
			_CompareGrade,
			_CompareKouka,
			_CompareCategory,
			_CompareId,
		};
		return _CompareMulti(a, b, multi);
	}
	
	/// <summary>
	/// Identified items first, then category, sub_category and item_id. Grade is consulted only
	/// after item_id ties.
	/// </summary>
	public static int CompareWeapon(Item a, Item b)
	{
		var multi = new Comparison<Item>[]
		{
			_CompareKnown,
			_CompareWeapon,
			_CompareCategory,
			_CompareId,
			_CompareGrade,
		};
		return _CompareMulti(a, b, multi);
	}
	
	/// <summary>
	/// Same as CompareWeapon, but armor is pulled ahead by item_category_armor.
	/// </summary>
	public static int CompareArmor(Item a, Item b)
	{
		var multi = new Comparison<Item>[]
		{
			_CompareKnown,
			_CompareArmor,
			_CompareCategory,
			_CompareId,
			_CompareGrade,
		};
		return _CompareMulti(a, b, multi);
	}
	
	/// <summary>
	/// Unlike its neighbours, this chain skips the sub_category step.
	/// </summary>
	public static int CompareOther(Item a, Item b)
	{
		var multi = new Comparison<Item>[]
		{
			_CompareKnown,
			_CompareOther,
			_CompareId,
			_CompareGrade,
		};
		return _CompareMulti(a, b, multi);
	}
	
	public static int CompareRalmerex(Item a, Item b)
	{
		var multi = new Comparison<Item>[]
		{
			_CompareKnown,
			_CompareRalmerex,
			_CompareCategory,
			_CompareId,
			_CompareGrade,
		};
		return _CompareMulti(a, b, multi);
	}
	
	public static int CompareItem(Item a, Item b)
	{
		var multi = new Comparison<Item>[]
		{
			_CompareKnown,
			_CompareItem,
			_CompareCategory,
			_CompareId,
			_CompareGrade,
		};
		return _CompareMulti(a, b, multi);
	}

	/// <summary>
	/// 謎専用同士   -a b
	/// </summary>
	/// <returns>The unknown.</returns>
	/// <param name="a">The alpha component.</param>
	/// <param name="b">The blue component.</param>
	public static int CompareUnknown(Item a, Item b)
	{
		var multi = new Comparison<Item>[]
		{
			_CompareUnknown,
			_CompareWeapon,
			_CompareCategory,
			_CompareId,
		};
		return _CompareMulti(a, b, multi);
	}
	
	/// <summary>
	/// つよさ順
	/// </summary>
	/// <returns>The price.</returns>
	/// <param name="a">The alpha component.</param>
	/// <param name="b">The blue component.</param>
	public static int ComparePrice(Item a, Item b)
	{
		var multi = new Comparison<Item>[]
		{
			_ComparePrice,
			_CompareCategory,
			_CompareId,
			_CompareGrade,
		};
		return _CompareMulti(a, b, multi);
	}
	
	#endregion // ユーティリティ

	#region Debug
	
	/// <summary>
	/// 指定した数を出力する。でも直接Debug.Logで吐いても良いかも
	/// </summary>
	/// <param name="list">List.</param>
	/// <param name="max">Max.</param>
	public static void DumpItems(List<Item> list, int max = 8)
	{
		// Logs at most max entries, capped at the list length; each line uses ToString.
		max = Mathf.Min(list.Count, max);
		for (int i = 0; i < max; i++)
		{
			var item = list[i];
			Debug.LogWarningFormat("並び順[{0}]: {1}", i, item);
		}
	}
	
	#endregion
	
	

	#region var

	// 表示上の表記ではないので変えないで
	public enum ItemType
	{
		/// <summary>
		/// Declaration order fixes the values from Undefined = 0 to Zeni = 7. itemType casts master
		/// category numbers onto them, so reordering changes how categories map.
		/// </summary>
		Undefined,
		Weapon,
		Armor,
		Ralmerex,
		RalmerexPiece,
		Supply,
		Treasure,
		Zeni,
	}
	public enum ItemId { Ebisu_Gold = 41, Ebisu_Silver = 42, }
	#endregion // var
	
	
	/// <summary>
	/// 名前で、所持アイテム数を数える
	/// </summary>
	/// <returns>所持アイテム数</returns>
	/// <param name="items">Items.</param>
	/// <param name="item_id">Item identifier.</param>
	public static int ItemCount(List<Item> items, int item_id)
	{
		if (items == null)
			return 0;
		// Counts the entries whose item_id matches. A null list gives 0.
		return items.FindAll(item => item.item_data.item_id == item_id).Count;
	}
}

/*
 * Holds the player's outgame state: the server record in data plus local lists of generals, items,
 * presents, treasures, decks, friends, searches, hidden-area limits, store purchases and
 * subjugation quests. Level, stamina cap, deck cost and war rank are not stored but worked out on
 * each read from data.exp and data.kassen_point against the master tables, so they follow any
 * change to data at once. Lookups scan the lists in order and return the first match or null.
 * RemoveItem keeps the ralmerex set consistent by emptying every slot that held the removed item.
 * The ralmerex piece total is split between the free and paid counters kept inside data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Pritevo.MasterDataManager;
using Store;

/// <summary>
/// アウトゲームのプレイヤー情報（サーバーの StPlayer と、所持品・部隊・捜索などの手元の状態）
/// </summary>
public class PlayerOutgame
{
	const int MAX_SOUSAKU_TICKET = 3;				// 捜索チケットの最大数
	const int MAX_SOUSAKU_SLOT = 3;					// 捜索枠の拡張上限
	const int MAX_FRIEND_NUM = 20;					// なかよしの最大数
	const int GAIN_STAMINA_INTERVAL = 300;			// 兵糧が1回復する秒数
	const int GAIN_SOUSAKU_TICKET_INTERVAL = 1800;	// 捜索チケットが1回復する秒数

	/// <summary>
	/// Every list starts empty so lookups and Count work before server data arrives; curDeckIndex
	/// stays 0, and with no decks curDeck then returns null.
	/// </summary>
	public PlayerOutgame()
	{
		data = new CorrespondenceManager.StPlayer();
		general_box = new List<General>();
		item_box = new List<Item>();
		present_box = new List<Item>();
		treasure_box = new List<Item>();
		decks = new List<Deck>();
		ralmerexInSet = new List<Item>();
		friendCurrent_box = new List<CorrespondenceManager.StFriend>();
		friendRequest_box = new List<CorrespondenceManager.StFriend>();
		friendFuture_box = new List<CorrespondenceManager.StFriend>();
		friendSent_box = new List<CorrespondenceManager.StFriend>();
		searchInfoList = new List<SearchInfo>();
		unexploredLimits = new List<UnexploredLimit>();
		store_purchase = new List<StorePurchase>();
		toubatsu = new List<CorrespondenceManager.StToubatsu>();
		hyourou_time = 0;
		sousaku_ticket_time = 0;
		challenge_time = 0;
		toubatsu_expire_limit = 0;
	}

	#region 状態

	public CorrespondenceManager.StPlayer data;

	public List<General> general_box;
	public List<Item> item_box;
	public List<Item> present_box;
	public List<Item> treasure_box;

	public List<Deck> decks;
	public int curDeckIndex;

	/// <summary> 保存されている榛名編成（空きスロットは null） </summary>
	public List<Item> ralmerexInSet;

	/// <summary> 現在の榛名編成。代入された一覧は写して持つ（元の一覧が消されても残る） </summary>
	public List<Item> curRalmerexSet
	{
		get { return ralmerexInSet; }
		// A null assignment becomes an empty list, so a read after this setter never yields null.
		set { ralmerexInSet = value != null ? new List<Item>(value) : new List<Item>(); }
	}

	public List<CorrespondenceManager.StFriend> friendCurrent_box;	// なかよし
	public List<CorrespondenceManager.StFriend> friendRequest_box;	// 向こうから送られている
	public List<CorrespondenceManager.StFriend> friendFuture_box;	// 助っ人候補
	public List<CorrespondenceManager.StFriend> friendSent_box;		// こっちから送ってる

	public List<SearchInfo> searchInfoList;
	public List<UnexploredLimit> unexploredLimits;
	public List<StorePurchase> store_purchase;

	public List<CorrespondenceManager.StToubatsu> toubatsu;
	public General toubatsu_unit;
	public Item toubatsu_item;

	public ExpireTime hyourou_time;
	public ExpireTime sousaku_ticket_time;
	public ExpireTime challenge_time;
	public ExpireTime toubatsu_expire_limit;

	public Country myCountry;
	public bool is_holiday;
	public int takarabako_bairitsu;

	/// <summary> 無料の「榛名のかけら」 </summary>
	public int ralmerexPieceFree
	{
		get { return data.ralmerex_free; }
		set { data.ralmerex_free = value; }
	}

	/// <summary> 有料の「榛名のかけら」 </summary>
	public int ralmerexPiecePaid
	{
		get { return data.ralmerex_pay; }
		set { data.ralmerex_pay = value; }
	}

	/// <summary> 「榛名のかけら」の合計。減らす時は無料分から使い、足りない分を有料分から使う。増やす時は無料分に足す </summary>
	public int ralmerexPiece
	{
		get { return ralmerexPieceFree + ralmerexPiecePaid; }
		set
		{
			// Example: free 5, paid 10 (total 15); setting 8 gives diff -7, fromFree = min(7, 5) =
			// 5, so free becomes 0 and paid 10 - 2 = 8. Setting 20 instead adds the 5 to free
			// only.
			int diff = value - ralmerexPiece;
			if (diff >= 0)
			{
				ralmerexPieceFree += diff;
				return;
			}
			int use = -diff;
			// A negative free count is treated as 0 here, so the whole cost then comes out of the
			// paid count.
			int fromFree = Mathf.Min(use, Mathf.Max(ralmerexPieceFree, 0));
			ralmerexPieceFree -= fromFree;
			ralmerexPiecePaid -= use - fromFree;
		}
	}

	#endregion

	#region 導出値

	/// <summary>
	/// With no matching level row (table missing or exp below every row) the level is 1.
	/// </summary>
	public int lv { get { return GetLevel(data.exp); } }

	/// <summary> 現在のレベルになってから得た経験値 </summary>
	public long expAtCurLv { get { return GetExpAtCurLv(data.exp); } }

	/// <summary> 現在のレベルで次のレベルまでに要る経験値 </summary>
	public long maxExpAtCurLv { get { return GetMaxExpAtCurLv(data.exp); } }

	public int hyourou_max { get { return GetMaxHyourou(data.exp); } }

	public int deckCost_max
	{
		get
		{
			MdPlayerLevel row = GetPlayerLevel(data.exp);
			return row != null ? row.max_deck_cost : 0;
		}
	}

	public int max_sousakuTicket { get { return MAX_SOUSAKU_TICKET; } }
	public int max_sousakuSlot { get { return MAX_SOUSAKU_SLOT; } }
	/// <summary> 榛名編成の最大数（戦闘に持ち込める数） </summary>
	public int max_ralmerexSet { get { return Pritevo.SceneParameter.SceneParameterArg_OutgameToIngame.kRalmerexMochikomiMax; } }
	public int MAX_FRIEND { get { return MAX_FRIEND_NUM; } }

	public int gain_stamina_interval { get { return GAIN_STAMINA_INTERVAL; } }
	public int gain_sousaku_ticket_interval { get { return GAIN_SOUSAKU_TICKET_INTERVAL; } }

	/// <summary> 合戦ポイントから決まる合戦ランク </summary>
	public int warRank
	{
		get
		{
			// Takes the highest rank whose threshold the points reach, whatever the table's row
			// order. Example: thresholds 0 → 1, 100 → 2, 300 → 3 with 250 points give rank 2;
			// points below every threshold give 0.
			int rank = 0;
			if (MasterData.kassen_rank == null || MasterData.kassen_rank.data == null)
			{
				return rank;
			}
			foreach (MdKassenRank md in MasterData.kassen_rank.data)
			{
				if (md.kassen_point <= data.kassen_point && md.rank > rank)
				{
					rank = md.rank;
				}
			}
			return rank;
		}
	}

	/// <summary> 合戦ランクの称号 </summary>
	public string shougou { get { return GetmdKassenRank(warRank).shougou; } }

	/// <summary>
	/// Empty placeholder generals do not count as owned.
	/// </summary>
	public bool generalExists { get { return general_box.Exists(g => g != null && !g.isEmpty); } }

	public Deck curDeck
	{
		get
		{
			if (decks == null || curDeckIndex < 0 || curDeckIndex >= decks.Count)
			{
				return null;
			}
			return decks[curDeckIndex];
		}
	}

	/// <summary>
	/// Searches the scene for "Main Camera" on every read; null when that object or component is
	/// not there.
	/// </summary>
	public CorrespondenceManager m_CorrespondenceManager
	{
		get
		{
			GameObject camera = GameObject.Find("Main Camera");
			return camera != null ? camera.GetComponent<CorrespondenceManager>() : null;
		}
	}

	#endregion

	#region 検索

	/// <summary> 武将ID（マスターのキャラID）で所持武将を探す </summary>
	public General GetGeneral(int unitId)
	{
		// Compares the master character id (unit_id), not the owned-unit id that SearchInfo uses.
		return general_box.Find(g => g != null && !g.isEmpty && g.unit_data.unit_id == unitId);
	}

	public General GetGeneralInDeck(int deckIndex, int slot)
	{
		if (deckIndex < 0 || deckIndex >= decks.Count)
		{
			return null;
		}
		Deck deck = decks[deckIndex];
		// A slot inside the range is returned as stored, so an unfilled slot can still give null.
		if (deck.generals == null || slot < 0 || slot >= deck.generals.Count)
		{
			return null;
		}
		return deck.generals[slot];
	}

	/// <summary> 所持アイテムID（サーバーの id）でアイテムを探す </summary>
	public Item GetItem(int ownItemId)
	{
		// Matches the per-player id, so two items of the same kind are told apart.
		return item_box.Find(item => item != null && item.item_data != null && item.item_data.id == ownItemId);
	}

	public void AddItem(CorrespondenceManager.StItem stItem)
	{
		item_box.Add(new Item(stItem));
	}

	public void RemoveItem(int ownItemId)
	{
		Item item = GetItem(ownItemId);
		if (item == null)
		{
			return;
		}
		item_box.Remove(item);
		// Slots are set to null rather than removed, so the other set members keep their slot
		// positions.
		for (int i = 0; i < ralmerexInSet.Count; i++)
		{
			if (ralmerexInSet[i] == item)
			{
				ralmerexInSet[i] = null;
			}
		}
	}

	/// <summary> 装備中か榛名編成中のアイテムか </summary>
	public bool IsBusy(Item item)
	{
		if (item == null || item.item_data == null)
		{
			return false;
		}
		// Items in the ralmerex set are busy first; otherwise a general's weapon or armor own-item
		// id must equal this item's id.
		if (ralmerexInSet.Contains(item))
		{
			return true;
		}
		int id = item.item_data.id;
		foreach (General g in general_box)
		{
			if (g == null || g.isEmpty)
			{
				continue;
			}
			if (g.unit_data.weapon_own_item_id == id || g.unit_data.armor_own_item_id == id)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary> まだ持っていない武将か </summary>
	public bool IsNewGeneral(int charaId)
	{
		return GetGeneral(charaId) == null;
	}

	/// <summary> まだ持っていない種類のアイテムか </summary>
	public bool IsNewItem(Item item)
	{
		if (item == null || item.item_data == null)
		{
			return false;
		}
		int item_id = item.item_data.item_id;
		// The item itself is left out, so a just-added item is still new when it is the only one
		// of its kind; the match is on item_id (the kind), not on the per-player id.
		return !item_box.Exists(i => i != null && i != item && i.item_data != null && i.item_data.item_id == item_id);
	}

	public SearchInfo GetSearchInfo(General general)
	{
		if (general == null || general.isEmpty)
		{
			return null;
		}
		// general_id holds the owned-unit id, so it is compared with unit_data.id rather than
		// unit_id.
		return searchInfoList.Find(info => info.general_id == general.unit_data.id);
	}

	public CorrespondenceManager.StToubatsu GetToubatsu(int questId)
	{
		return toubatsu != null ? toubatsu.Find(t => t.quest_id == questId) : null;
	}

	/// <summary> 部隊の武将が使える榛名（所持品のうち、部隊にいる武将の榛名） </summary>
	public List<Item> ralmerexForDeck(Deck deck)
	{
		List<Item> list = new List<Item>();
		if (deck == null || deck.generals == null)
		{
			return list;
		}
		foreach (Item item in item_box)
		{
			if (item == null || item.isEmpty || item.itemType != Item.ItemType.Ralmerex)
			{
				continue;
			}
			// A ralmerex item is usable when its character id equals the unit_id of a non-empty
			// general in the deck.
			int charaId = item.mdItem.ralmerex_character_id;
			if (deck.generals.Exists(g => g != null && !g.isEmpty && g.unit_data.unit_id == charaId))
			{
				list.Add(item);
			}
		}
		return list;
	}

	#endregion

	#region レベル・合戦ランク

	/// <summary> 経験値に当たるレベルの行（exp_sum がそのレベルの始まりの経験値） </summary>
	static MdPlayerLevel GetPlayerLevel(long exp)
	{
		if (MasterData.player_level_table == null || MasterData.player_level_table.data == null)
		{
			return null;
		}
		MdPlayerLevel best = null;
		foreach (MdPlayerLevel md in MasterData.player_level_table.data)
		{
			// The row with the largest id whose exp_sum is reached wins, whatever the table's
			// order. Example: rows id 1 at 0, id 2 at 100, id 3 at 250 and exp 180 give id 2, so
			// the level is 2 and GetExpAtCurLv gives 80.
			if (md.exp_sum <= exp && (best == null || md.id > best.id))
			{
				best = md;
			}
		}
		return best;
	}

	public static int GetLevel(long exp)
	{
		MdPlayerLevel row = GetPlayerLevel(exp);
		return row != null ? row.id : 1;
	}

	public static int GetMaxHyourou(long exp)
	{
		MdPlayerLevel row = GetPlayerLevel(exp);
		return row != null ? row.max_hyourou : 0;
	}

	public static long GetExpAtCurLv(long exp)
	{
		MdPlayerLevel row = GetPlayerLevel(exp);
		// Without a row the whole exp counts as gained at the current level.
		return row != null ? exp - row.exp_sum : exp;
	}

	public static long GetMaxExpAtCurLv(long exp)
	{
		MdPlayerLevel row = GetPlayerLevel(exp);
		return row != null ? row.exp_next : 0;
	}

	/// <summary> 合戦ランクのマスター。無いランクは称号なしの行を返す </summary>
	public static MdKassenRank GetmdKassenRank(int warRank)
	{
		MdKassenRank md = null;
		if (MasterData.kassen_rank != null && MasterData.kassen_rank.data != null)
		{
			md = MasterData.kassen_rank.data.Find(r => r.rank == warRank);
		}
		// Never returns null, so shougou can read it even for rank 0 or a rank missing from the
		// table.
		return md ?? new MdKassenRank { rank = warRank };
	}

	/// <summary> 並びを混ぜて、先頭から max 個までを返す </summary>
	public static List<Item> shuffleItems(List<Item> items, int max)
	{
		// Shuffles a copy, so the caller's list keeps its order.
		List<Item> list = new List<Item>(items);
		for (int i = list.Count - 1; i > 0; i--)
		{
			// Random.Range with ints excludes the upper bound, so i + 1 lets an element stay where
			// it is.
			int j = UnityEngine.Random.Range(0, i + 1);
			Item tmp = list[i];
			list[i] = list[j];
			list[j] = tmp;
		}
		// A negative max makes RemoveRange throw; a max at or above Count keeps every item.
		if (list.Count > max)
		{
			list.RemoveRange(max, list.Count - max);
		}
		return list;
	}

	#endregion

	/// <summary>
	/// 捜索中の武将の情報
	/// </summary>
	public class SearchInfo
	{
		public SearchInfo()
		{
			timeToSearchEnd = 0;
		}

		/// <summary> サーバーの捜索情報から（exp_time は終わるまでの秒数） </summary>
		public SearchInfo(CorrespondenceManager.StSousaku sousaku)
		{
			search_id = sousaku.id;
			general_id = sousaku.own_unit_id;
			// Minutes round up while the seconds stay exact: exp_time 90 gives sousaku_time 2 but
			// timeToSearchEnd 90.
			_sousaku_time = Mathf.CeilToInt(sousaku.exp_time / 60f);
			timeToSearchEnd = sousaku.exp_time;
		}

		public int search_id;
		public int general_id;		// 所持武将ID（unit_data.id）

		int _sousaku_time;
		/// <summary> 捜索時間（分）。入れた時から終わりまでの時間を数え始める </summary>
		public int sousaku_time
		{
			get { return _sousaku_time; }
			set
			{
				_sousaku_time = value;
				// Setting 2 minutes puts 120 seconds into timeToSearchEnd.
				timeToSearchEnd = value * 60;
			}
		}

		/// <summary> 捜索が終わるまでの秒数 </summary>
		public ExpireTime timeToSearchEnd;

		/// <summary> 受け取った捜索結果（受け取るまでは null） </summary>
		public CorrespondenceManager.SearchDone_rv stSousaku;

		public override string ToString()
		{
			return string.Format("SearchInfo[{0}, {1}, {2}]", search_id, general_id, (int)timeToSearchEnd);
		}
	}

	/// <summary>
	/// 秘境の出現期限（JSON で保存される）
	/// </summary>
	public class UnexploredLimit
	{
		public int quest_id;
		public string findDateStr;		// 発見時刻
		public int expireMinute;		// 発見から消えるまでの分

		[JsonIgnore]
		public DateTime limitTime
		{
			get
			{
				DateTime found;
				// TryParse reads the date with the current culture; a missing or unreadable date
				// gives MinValue, which is returned without the minutes added.
				if (!DateTime.TryParse(findDateStr, out found))
				{
					found = DateTime.MinValue;
				}
				// MinValue falls before now, so an unreadable date leaves limit_second at 0 and
				// the area counts as expired.
				return found == DateTime.MinValue ? found : found.AddMinutes(expireMinute);
			}
		}

		/// <summary> 残り秒数（過ぎていれば 0） </summary>
		[JsonIgnore]
		public int limit_second
		{
			get
			{
				double sec = (limitTime - DateTime.Now).TotalSeconds;
				// Rounded up, so 0.2 seconds left still shows as 1 until the time has fully
				// passed.
				return sec > 0 ? (int)Math.Ceiling(sec) : 0;
			}
		}

		/// <summary>
		/// Formatted with the current culture's default date format.
		/// </summary>
		[JsonIgnore]
		public string limitTimeStr { get { return limitTime.ToString(); } }
	}
}

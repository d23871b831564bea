/*
 * Wraps one player-owned unit record (CorrespondenceManager.StUnit) and derives what is shown
 * about the unit from it: stats, level, equipment, skills, lines of dialogue and image names. The
 * constructor copies the incoming record into a new StUnit. Most other members are computed on
 * every read, by looking up MasterData tables keyed by unit_id and by searching the current
 * player's item_box for the equipped weapon and armor ids. The level and experience members all
 * walk the same per-character experience table, adding each row's exp_next until the running sum
 * passes the stored exp. MasterData and GameManager.m_player must be loaded before most members
 * are read, because nothing here is cached.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

using Pritevo.MasterDataManager;
using Pritevo.Utility.NotEditor;
using Debug = Pritevo.Utility.NotEditor.Debug;

/// <summary>
/// 武将データ
/// </summary>
[System.Serializable]
public class General
{
    //========================================
    // Local
    //========================================
    // 属性(魔法)取得用文字列テーブル
    private string[] elementStr = new string[] { "剛", "智", "迅", "気", "無" };

    // 状態文字列テーブル
    private string[] _conditions = new string[] { "普通", "怪我", "呪い", "奮起" };

    // 攻撃範囲列挙用
    private string[] rangeStr = new string[] { "設定なし", "近距離", "中距離", "遠距離" };

    // 移動速度列挙用
    private string[] mspdStr = new string[] { "遅い", "普通", "早い", "移動なし" };

    //========================================
    // Public
    //========================================
    public bool isHelper              = false;    // 助っ人
    public bool isRival               = false;
    public bool isLeader              = false;    // リーダー
    public bool isFavorite            = false;    // お気に入り

    /// <summary>
    /// With no source record, the unit gets id -1, which isEmpty reports as an empty slot.
    /// Otherwise the listed fields are assigned into a freshly created StUnit, so later writes
    /// through this object (levels, equipment ids) change that new object and not the caller's.
    /// player_id is not copied from the source; it is taken from the current player.
    /// </summary>
    public General(CorrespondenceManager.StUnit unit_data = null, int time = -1)
    {
        this.unit_data = new CorrespondenceManager.StUnit();
        if (unit_data == null)
        {
            this.unit_data.id = -1;
        }
        else
        {
            this.unit_data.player_id = GameManager.m_player.data.id;
            this.unit_data.id = unit_data.id;
            this.unit_data.unit_id = unit_data.unit_id;
            this.unit_data.exp = unit_data.exp;
            this.unit_data.get_order = unit_data.get_order;
            this.unit_data.friendly = unit_data.friendly;
            this.unit_data.special_learn = unit_data.special_learn;
            this.unit_data.status = unit_data.status;
            this.unit_data.butai_no = unit_data.butai_no;
            this.unit_data.butai_slot = unit_data.butai_slot;
            this.unit_data.weapon_own_item_id = unit_data.weapon_own_item_id;
            this.unit_data.armor_own_item_id = unit_data.armor_own_item_id;
            this.unit_data.power_attack_lv = unit_data.power_attack_lv;
            this.unit_data.deathblow_lv = unit_data.deathblow_lv;
        }
    }

    public CorrespondenceManager.StUnit unit_data { get; set; }

    // 該当班のリーダーかどうか
    public bool isLeaderOfTeam(int teamIdx)
    {
        // Both sequences are indexed by team below, so a missing one means the unit is not leader
        // of any team.
        if (unit_data.butai_no == null || unit_data.butai_slot == null)
        {
            return false;
        }
        // A teamIdx past the end of either sequence is treated as "not leader" rather than
        // indexing out of range.
        if (teamIdx > unit_data.butai_no.Length - 1 || teamIdx > unit_data.butai_slot.Length - 1)
        {
            return false;
        }
        // The unit leads the team only when butai_no holds '1' and butai_slot holds '0' at the
        // same position.
        if (unit_data.butai_no[teamIdx] != '1') return false;
        if (unit_data.butai_slot[teamIdx] != '0') return false;
        return true;
    }
    public int cure { get;  set; }
    public int str { get; set; }
    public int intimacyLv   // 親密度レベル
    {
        get
        {
            // Bands on friendly: 0–20 gives 0, 21–50 gives 1, 51–90 gives 2, and above 90 gives 3.
            // For example, friendly 50 gives 1 and friendly 51 gives 2.
            if (unit_data.friendly <= 20) return 0;
            if (unit_data.friendly <= 50) return 1;
            if (unit_data.friendly <= 90) return 2;
            return 3;
        }
    }

    public TmpParam tmp { get; set; } //作業用

    public class TmpParam
    {
        public TmpParam() { }
        
        public int lvPrev { get; set; }
        public int expPrev { get; set; }
        public int exp { get; set; }
        public int exp_mvp { get; set; }
    }

    //========================================
    // Master
    //========================================
    /// <summary>
    /// キャラクターのマスタデータの取得
    /// </summary>
    public MdCharacter mdChara
    {
        get
        {
            // When master data is not loaded, MdCharacter.Empty is returned instead of null, so
            // callers read its default values. Otherwise the table is indexed directly by unit_id.
            if (!MasterData.isSuccess || MasterData.character == null)
            {
                Debug.LogWarning("MasterData.character が見つかりません。: " + unit_data);
                return MdCharacter.Empty;
            }
            return MasterData.character[unit_data.unit_id];
        }
      
    }
    /// <summary>
    /// item_category, sub_typeによって使用有無を返す
    /// </summary>
    public bool isUseful(Item item)
    {
        // 武器装備?
        if (item.item_category == 1)
        {
            //  共通武器
            if (item.mdItem.sub_category == this.mdChara.weapon_type)
            {
                // Category 1 items fit when their sub_category equals the character's weapon_type.
                // Category 2 items fit when it equals the character's chara_type.
                return true;
            }
        }
        else if (item.item_category == 2)
        {
            if (item.mdItem.sub_category == this.mdChara.chara_type)
            {
                return true;
            }
        }
        // Any other category, or a sub_category that does not match, counts as not usable.
        return false;
    }
   
    /// <summary>
    /// 経験値に適用される倍率
    /// </summary>
    public float expBairitsu
    {
        get
        {
            // weapon_id and armor_id yield 0 for an empty slot, so the list always holds exactly
            // two entries.
            return ItemBuki.expBairitsu(new List<int>() { weapon_id, armor_id });
        }
    }

    /// <summary>
    /// 表示用文字列
    /// </summary>
    public override string ToString()
    {
        // Reading ToString has a side effect: a null unit_data is replaced with a blank record,
        // which isEmpty then sees as non-null.
        if (unit_data == null) unit_data = new CorrespondenceManager.StUnit();
        return string.Format("General[{0}({1}):{2}, weapon={3}, armor={4}]",
           unit_data.id, unit_data.unit_id, mdChara.name, weapon, armor);
    }
    /// <summary>
    /// Maps a character's weapon_type to a mini-icon index. A type with no entry makes
    /// weaponTypeMiniIcon log a warning and return 0.
    /// </summary>
    private Dictionary<int, int> weaponTypeToIconIdx = new Dictionary<int, int>{
        {0,4}, {1,2}, {2,1}, {3,5}, {4,3}, {5,7},{6,8},
        {7,6}, {8,9}, {9,11}, {10,10},{11,15},{12,12}
    };
    public int weaponTypeMiniIcon
    {
        get
        {
            if (mdChara == null)
            {
                Debug.LogWarning("mdCharaがnull");
                return 0;
            }
            int weapon_type = mdChara.weapon_type;
            if (!weaponTypeToIconIdx.ContainsKey(weapon_type))
            {
                Debug.LogWarning(weapon_type.ToString() + "に該当する武器タイプなし");
                return 0;
            }
            return weaponTypeToIconIdx[weapon_type];
        }
    }
    //武将セリフマスター
    public enum SerifuType
    {
        /// <summary>
        /// These values serve only as switch keys in GetSerifuString. The voice_id each one maps to
        /// is set in that switch, not by the enum value.
        /// </summary>
        home_nornal = 0,
        home_2 = 1,
        home_lv1 = 2,
        home_lv2 = 3,
        home_lv3 = 4,
        gotoIngame = 5,
        gacha = 6,
        mvp1 = 7,
        mvp2 = 8,
        cong = 9,
        clap = 10,
        abuse = 11,
    }

    public string GetSerifuString(SerifuType val)
    {
        // A value with no case leaves voice_id at 0, which then has to match a line row with
        // voice_id 0 or yields an empty string.
        int voice_id = 0;

        switch (val)
        {
            case SerifuType.home_nornal:
                voice_id = 16;
                break;
            case SerifuType.home_2:
                voice_id = 17;
                break;
            case SerifuType.home_lv1:
                voice_id = 18;
                break;
            case SerifuType.home_lv2:
                voice_id = 19;
                break;
            case SerifuType.home_lv3:
                voice_id = 20;
                break;
            case SerifuType.gotoIngame:
                voice_id = 1;
                break;
            case SerifuType.gacha:
                voice_id = 10;
                break;
            case SerifuType.mvp1:
                voice_id = 11;
                break;
            case SerifuType.mvp2:
                voice_id = 12;
                break;
            case SerifuType.cong:
                voice_id = 13;
                break;
            case SerifuType.clap:
                voice_id = 14;
                break;
            case SerifuType.abuse:
                voice_id = 15;
                break;
            default:
                break;
        }
        // Only this character's lines are searched. Find takes the first row with the voice_id,
        // and an empty string is returned when none matches.
        MdCharacterSerifu serifu_master = mdCharaSerifuArray.Find(md => md.voice_id == voice_id);
        if (serifu_master == null) return string.Empty;

        return serifu_master.serifu_text;
    }
   
    private List<MdCharacterSerifu> mdCharaSerifuArray
    {
        get
        {
            if (unit_data == null || MasterData.character_serifu == null)
            {
                Debug.LogWarning("キャラクターのセリフデータが見つかりません。");
                return new List<MdCharacterSerifu>();
            }
            int character_id = unit_data.unit_id;
            // An empty result is logged and replaced with a new empty list, so callers can always
            // search it without a null check.
            List<MdCharacterSerifu> ret = MasterData.character_serifu.data.FindAll(md => md.character_id == character_id);
            if (ret == null || ret.Count == 0)
            {
                Debug.LogWarning("キャラクターのセリフデータが見つかりません。: " + character_id);
                return new List<MdCharacterSerifu>();
            }
            return ret;
        }
    }

    //========================================
    // Parameter
    //========================================
	
	/// <summary>
	/// キット名ーカードなどで使用
	/// </summary>
    public string cardName
    {
        get
        {
            // A kigae entry on the equipped armor's master record overrides the default card name.
            if (armor != null && armor.mdItem.kigae != null)
            {
                return armor.mdItem.kigae.card_name;
            }
            
            // The default name pads unit_id to three digits, so unit_id 7 gives "busho_007".
            return string.Format("busho_{0:D3}",unit_data.unit_id);
        }
	}

    /// <summary>
    /// 武将名
    /// </summary>
    public string name
    {
        get
        {
            // mdChara returns MdCharacter.Empty rather than null when master data is missing, so
            // this normally returns that record's name.
            if (mdChara != null)
            {
                return mdChara.name;
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// レアリティ
    /// </summary>
    public int rarity
    {
        get { return mdChara.rarity; }
    }

    /// <summary>
    /// コスト
    /// </summary>
    public int cost
    {
        get { return mdChara.cost; }
    }

    /// <summary>
    /// 攻撃 + 防御 + HP
    /// </summary>
    public int totalVal
    {
        get
        {
            // Each of atk, def and hp already includes its equipment bonus, and each one re-scans
            // the item box for the gear.
            int total = 0;
            total += atk;
            total += def;
            total += hp;
            return total;
        }
    }

    /// <summary>
    /// 現在のHP
    /// </summary>
    public int hp
    {
        get
        {
            int ret;
            // Below max level, HP is interpolated linearly from init_hp at level 1 to max_hp at
            // max_lv and floored. For example, init 100, max 1000, max_lv 10 and lv 4 gives 900/9
            // = 100 per level, times 3, for 400. At or above max_lv it is max_hp.
            if (is_max_lv)
            {
                ret = max_hp;
            }
            else
            {
                int subHP = max_hp - init_hp;
                int subLv = max_lv - 1;
                float incHP = (float)subHP / (float)subLv;
                int curLv = lv - 1;
                int addVal = Mathf.FloorToInt(incHP * curLv);
                ret = init_hp + addVal;
            }

            //防具の補正を追加
            if (armor != null)
            {
                //	現在のレベルの補正込みのパラメータ
                ret += armor.mdItem.hp_hosei;
            }
            else
            {
                // Missing armor is only logged. The unequipped base HP is still returned.
                Debug.LogError("防具が見つかりません。: " + this);
            }
            
            return ret;
        }
    }

    /// <summary>
    /// 初期HP
    /// </summary>
    public int init_hp
    {
        get { return mdChara.init_hp; }
    }

    /// <summary>
    /// 最大HP
    /// </summary>
    public int max_hp
    {
        get { return mdChara.max_hp; }
    }

    /// <summary>
    /// 撃沈回数
    /// </summary>
    public int knockback_cnt
    {
        get { return mdChara.knockback_cnt; }
    }

    /// <summary>
    /// 攻撃力
    /// </summary>
    public int atk
    {
        get
        {
            // Attack uses the same linear interpolation as hp. For example, init 50, max 140,
            // max_lv 10 and lv 5 gives 90/9 = 10 per level, times 4, for 90.
            int atk;
            if (is_max_lv)
            {
                atk = max_atk;
            }
            else
            {
                int subVal = max_atk - init_atk;
                int subLv = max_lv - 1;
                float incVal = (float)subVal / (float)subLv;
                int curLv = lv - 1;
                int addVal = (int)Math.Floor(incVal * curLv);
                atk = init_atk + addVal;
            }

            //武器の補正を追加
            if (this.weapon != null)
            {
                // Attack gets bonuses from both the weapon's atk and the armor's armor_atk. Either
                // bonus is skipped when its slot is empty or its item is not found in the item
                // box.
                atk += this.weapon.atk;
            }

            //防具の補正を追加
            if (this.armor != null)
            {
                atk += this.armor.armor_atk;
            }

            return atk;
        }
    }

    /// <summary>
    /// 初期攻撃力
    /// </summary>
    public int init_atk
    {
        get { return mdChara.init_atk; }
    }

    /// <summary>
    /// 最大攻撃力
    /// </summary>
    public int max_atk
    {
        get { return mdChara.max_atk; }
    }

    /// <summary>
    /// 防御
    /// </summary>
    public int def
    {
        get
        {
            // Defense follows the same level interpolation as atk. Only armor adds a bonus.
            int def;
            if (is_max_lv)
            {
                def = max_def;
            }
            else
            {
                int subVal = max_def - init_def;
                int subLv = max_lv - 1;
                float incVal = (float)subVal / (float)subLv;
                int curLv = lv - 1;
                int addVal = (int)Math.Floor(incVal * curLv);
                def = init_def + addVal;
            }

            //防具の補正を追加
            if (armor != null)
            {
                def += armor.def;
            }

            return def;
        }
    }

    /// <summary>
    /// 初期防御
    /// </summary>
    public int init_def
    {
        get { return mdChara.init_def; }
    }

    /// <summary>
    /// 最大防御
    /// </summary>
    public int max_def
    {
        get { return mdChara.max_def; }
    }

    /// <summary>
    /// 装備が呪われているか?
    /// </summary>
    public bool is_curse
    {
        get
        {
            if (weapon == null && armor == null)
            {
                return false;
            }
            // A piece counts as cursed when its item_data.is_curse string equals "1". One cursed
            // piece is enough.
            bool is_curse = false;
            if (weapon != null)
            {
                is_curse = weapon.item_data.is_curse == "1";
            }
            if (armor != null)
            {
                is_curse = is_curse || armor.item_data.is_curse == "1";
            }
            return is_curse;
        }
    }

    /// <summary>
    /// 攻撃範囲のID
    /// </summary>
    public int range_index
    {
        get { return mdChara.range; }
    }

    /// <summary>
    /// 攻撃範囲
    /// </summary>
    public string range
    {
        // The index wraps around the four labels. For example, range 5 gives 5 % 4 = 1.
        get { return rangeStr[range_index % rangeStr.Length]; }
    }

    /// <summary>
    /// 移動速度
    /// </summary>
    public int mspd_index
    {
        get { return (int)mdChara.move_speed; }
    }

    public string move_speed
    {
        // Unlike range, this does not wrap, so move_speed from master data must be between 0 and
        // 3.
        get { return mspdStr[mspd_index]; }
    }

    /// <summary>
    /// 攻撃間隔
    /// </summary>
    public float atk_interval
    {
        get { return mdChara.atk_interval; }
    }

    /// <summary>
    /// 命中率
    /// </summary>
    public int hit_ratio
    {
        get
        {
            return weapon != null ? weapon.mdItem.hit_ratio : 0;
        }
    }

    /// <summary>
    /// 幸運
    /// </summary>
    public int luck
    {
        get
        {
            return mdChara.luck;
        }
    }

    /// <summary>
    /// 武器のID
    /// </summary>
    public int weapon_id
    {
        get
        {
            if (weapon == null)
            {
                return 0;
            }
            return weapon.mdItem.id;
        }
    }

    /// <summary>
    /// 防具のID
    /// </summary>
    public int armor_id
    {
        get
        {
            return armor != null ? armor.mdItem.id : 0;
        }
    }

    /// <summary>
    /// 武器タイプ
    /// </summary>
    public int weapon_type
    {
        get { return mdChara.weapon_type; }
    }

    /// <summary>
    /// 属性インデックス
    /// </summary>
    public int element_index
    {
        get
        {
            // A unit_id above the character table count falls back to element index 0. Otherwise
            // mdChara.element must be between 0 and 4 to fit the five labels.
            if (unit_data.unit_id > MasterData.character.count)
            {
                return 0;
            }
            return mdChara.element;
        }
    }

    /// <summary>
    /// 属性
    /// </summary>
    public string element
    {
        get { return elementStr[element_index]; }
    }

    /// <summary>
    /// 状態
    /// </summary>
    public string condition
    {
        get
        {
            // Without a unit record, the condition defaults to index 0.
            int status = 0;

            // 1:怪我,2:呪い,3:奮起
            if (unit_data != null)
            {
                status = unit_data.status;
            }
            
            // 装備に呪いがかかっていたら状態を上書きする
            if (is_curse)
            {
                // Cursed equipment forces index 2 regardless of the stored status. The stored
                // status must be between 0 and 3.
                status = 2;
            }

            return _conditions[status];
        }
    }

    /// <summary>
    /// リーダースキル
    /// </summary>
    public MdLs leaderSkill
    {
        get
        {
            int ls_id = mdChara.ls_id;
            return MasterData.ls[ls_id];
        }
    }

    /// <summary>
    /// 会心の一撃スキル
    /// </summary>
    public MdSkill powerAttackSkill
    {
        get
        {
            // Skill records for each level are expected to follow the base skill_id in order.
            // Level 1 uses skill_id itself, and level 3 uses skill_id + 2.
            int skill_id = mdChara.skill_id + power_attack_lv - 1;
            return MasterData.skill[skill_id];
        }
    }

    /// <summary>
    /// 必殺スキル
    /// </summary>
    public MdSkill deathBlowSkill
    {
        get
        {
            // Same offset rule as powerAttackSkill, based on sp_skill_id and deathblow_lv.
            int skill_id = mdChara.sp_skill_id + deathblow_lv - 1;
            return MasterData.skill[skill_id];
        }
    }

    /// <summary>
    /// 会心の一撃レベル
    /// </summary>
    public int power_attack_lv
    {
        get { return unit_data.power_attack_lv; }
        set { unit_data.power_attack_lv = value; }
    }

    /// <summary>
    /// 必殺スキルレベル
    /// </summary>
    public int deathblow_lv
    {
        get { return unit_data.deathblow_lv; }
        set { unit_data.deathblow_lv = value; }
    }

    /// <summary>
    /// 武器(nullの場合、Itemクラスとして持ち合わせてない)
    /// </summary>
    public Item weapon
    {
        get
        {
            // An id of 0 means no weapon. Otherwise the player's item_box is searched linearly on
            // every read, and null comes back if the id is not in the box.
            if (unit_data.weapon_own_item_id == 0)
            {
                return null;
            }

            Item equip = null;
            int item_id = unit_data.weapon_own_item_id;
            foreach (Item item in GameManager.m_player.item_box)
            {
                if (item.item_data.id == item_id)
                {
                    equip = item;
                    break;
                }
            }
            return equip;
        }
        // Only the item's id is stored. Assigning null clears the slot to 0.
        set
        {
            if (value == null)
            {
                unit_data.weapon_own_item_id = 0;
            }
            else
            {
                unit_data.weapon_own_item_id = value.item_data.id;
            }
        }
    }

    /// <summary>
    /// 防具(nullの場合、Itemクラスとして持ち合わせてない)
    /// </summary>
    public Item armor
    {
        get
        {
            // Same lookup rule as the weapon: 0 means nothing equipped, and an id missing from
            // item_box yields null.
            if (unit_data.armor_own_item_id == 0)
            {
                return null;
            }

            Item equip = null;
            int item_id = unit_data.armor_own_item_id;
            foreach (Item item in GameManager.m_player.item_box)
            {
                if (item.item_data.id == item_id)
                {
                    equip = item;
                    break;
                }
            }
            return equip;
        }
        // Stores only the armor's item_data.id, or 0 when null is assigned.
        set
        {
            if (value == null)
            {
                unit_data.armor_own_item_id = 0;
            }
            else
            {
                unit_data.armor_own_item_id = value.item_data.id;
            }
        }
    }

    /// <summary>
    /// 防具のインデックス
    /// </summary>
    public int armor_index
    {
        get
        {
            // Gives the same value as armor_id.
            return armor != null ? armor.mdItem.id : 0;
        }
    }

    /// <summary>
    /// イラストの名前
    /// </summary>
    public string illust_name
    {
        get
        {
            if (armor != null && armor.mdItem.kigae != null)
            {
                return armor.mdItem.kigae.illust_name;
            }
            else
            {
               // Without a kigae override, the name is built from unit_id padded to three digits,
               // so unit_id 12 gives "chara_up_012".
               return string.Format("chara_up_{0:000}",unit_data.unit_id);
            }
        }
    }
    /// <summary>
    /// 防具に合わせた立ち絵名
    /// </summary>
    public string illust_name_stand
    {
        get
        {
            if (armor != null && armor.mdItem.kigae != null)
            {
                string illust_name = armor.mdItem.kigae.illust_name;
                // The kigae illust name must have at least four underscore-separated parts. Part 1
                // is replaced with "stand", so "a_b_c_d" becomes "a_stand_c_d".
                var strs = illust_name.Split('_');
                string result = strs[0] + "_stand_" + strs[2] + "_" + strs[3];
                return result;
            }
            else
            {
                return string.Format("chara_stand_{0:000}", unit_data.unit_id);
            }
        }
    }

    /// <summary>
    /// 武器と防具の調整値を取得する
    /// </summary>
    public int adjustedVal
    {
        get
        {
            // The hosei of each equipped piece is added. An empty or unfound slot adds 0.
            int ret = 0;
            if (weapon != null)
            {
                ret += weapon.item_data.hosei;
            }
            if (armor != null)
            {
                ret += armor.item_data.hosei;
            }
            return ret;
        }
    }

    /// <summary>
    /// 空っぽかどうか
    /// </summary>
    public bool isEmpty
    {
        get
        {
            // An empty slot is either a missing record or the id -1 that the constructor sets when
            // built without source data.
            if (unit_data == null)
            {
                return true;
            }
            else if (unit_data.id == -1)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// レベルが最大値かどうか
    /// </summary>
    public bool is_max_lv
    {
        get
        {
            // Compares the level computed from exp against mdChara.max_lv.
            return lv >= max_lv;
        }
    }

    /// <summary>
    /// 最大レベル
    /// </summary>
    public int max_lv
    {
        get { return mdChara.max_lv; }
    }

    /// <summary>
    /// 現在のレベル
    /// </summary>
    public int lv
    {
        get
        {
            // Each table row's exp_next is added to a running total, and the first row where exp
            // is below the total is the current level. For example, with rows lv1 = 100 and lv2 =
            // 150, exp 180 passes 100 and stops at total 250, giving level 2.
            List<MdExp> mdExp = GetExpTable();
            int exp = this.unit_data.exp;
            int total = 0;

            int i;
            for (i = 0; i < mdExp.Count; i++)
            {
                total += mdExp[i].exp_next;
                if (exp < total) { break; }
            }

            // Exp at or beyond the sum of all rows, or an empty table, gives max_lv from the
            // character master data.
            if (i >= mdExp.Count)
            {
                return max_lv;
            }

            return mdExp[i].lv;
        }
    }

    /// <summary> 次のレベルに上がるまで必要な経験値 </summary>
    public int expToNext
    {
        get
        {
            List<MdExp> mdExp = GetExpTable();
            int exp = this.unit_data.exp;
            int total = 0;

            for (int i = 0; i < mdExp.Count; i++)
            {
                total += mdExp[i].exp_next;
                if (exp < total) break;
            }

            // Continuing the lv example, 250 − 180 = 70 more exp is needed. Past the end of the
            // table, the result is zero or negative.
            return total - this.unit_data.exp;
        }
    }

    /// <summary> まだ残っている経験値で到達出来る最大レベルの、そのレベルでの必要経験値 </summary>
    public int GetMaxExp(int lv = -1)
    {
        // -1 asks for the current level's requirement. Otherwise the row for the given level is
        // found, and 0 is returned if no row matches.
        if (lv == -1) return maxExpAtCurLv;

        List<MdExp> mdExp = GetExpTable();

        for (int i = 0; i < mdExp.Count; i++)
        {
            if (mdExp[i].lv == lv) return mdExp[i].exp_next;
        }

        return 0;
    }
    /// <summary> まだ残っている経験値で到達出来る最大レベルの、そのレベルでの必要経験値 </summary>
    public int maxExpAtCurLv
    {
        get
        {
            List<MdExp> mdExp = GetExpTable();
            int exp = this.unit_data.exp;
            int total = 0;

            int i;
            for (i = 0; i < mdExp.Count; i++)
            {
                total += mdExp[i].exp_next;
                if (exp < total) break;
            }

            // For exp 180 in the lv example this gives 150, the lv2 row's exp_next. Past the end
            // of the table it gives 0.
            if (i >= mdExp.Count) return 0;
            return mdExp[i].exp_next;
        }
    }

    /// <summary> 現在のレベルに到達するまでに得た経験値 </summary>
    public int expAtCurLv
    {
        get
        {
            List<MdExp> mdExp = GetExpTable();
            int exp = this.unit_data.exp;
            int total = 0;
            int ret = 0;

            for (int i = 0; i < mdExp.Count; i++)
            {
                total += mdExp[i].exp_next;
                if (exp < total)
                {
                    total -= mdExp[i].exp_next;
                    break;
                }
            }

            // Subtracting the rows already completed gives the progress within the current level.
            // For exp 180 this is 180 − 100 = 80.
            ret = exp - total;

            return ret;
        }
    }

    // 指定した値における現在のレベルに到達するまでに得た経験値
    public int GetExpAtLvOf(int exp)
    {
        // Same calculation as expAtCurLv, but for a caller-supplied exp against this unit's table.
        List<MdExp> mdExp = GetExpTable();
        int total = 0;
        int ret = 0;

        for (int i = 0; i < mdExp.Count; i++)
        {
            total += mdExp[i].exp_next;
            if (exp < total)
            {
                total -= mdExp[i].exp_next;
                break;
            }
        }

        ret = exp - total;

        return ret;
    }

    /// <summary>
    /// EXPテーブルのマスタデータ最初のレコードのインデックスの取得
    /// </summary>
    private int GetFirstIndexOfExpTable()
    {
        int exp_table_id = mdChara.exp_table_id;
        int i;
        // Scanning starts at row 1. When no row has the table id, the table count is returned, and
        // GetExpTable then yields an empty list.
        for (i = 1; i < MasterData.exp_table.count; ++i)
        {
            if (MasterData.exp_table[i].table_id == exp_table_id)
            {
                break;
            }
        }
        return i;
    }

    /// <returns>EXPテーブル（マスタデータのコピー）</returns>
    private List<MdExp> GetExpTable(int param = -1)
    {
        int unit_id = 0;
        if (param == -1) unit_id = unit_data.unit_id;
        else unit_id = param;

        // The rows taken are the contiguous run with this table_id, starting at the first match.
        // The loop stops at the first row from another table, so each character's rows must be
        // stored together.
        int table_id = MasterData.character[unit_id].exp_table_id;

        List<MdExp> mdExp = new List<MdExp>();
        for (int i = GetFirstIndexOfExpTable(); i < MasterData.exp_table.count; ++i)
        {
            if (MasterData.exp_table[i].table_id != table_id) break;
            mdExp.Add(MasterData.exp_table[i]);
        }

        return mdExp;
    }

    /// <summary> 指定したキャラで現在の経験値での現在のレベルを取得 </summary>
    public static int GetLv(int unit_id, int exp)
    {
        // This static version does the same table walk as lv, but for any unit_id and exp, without
        // an instance.
        List<MdExp> mdExp = new List<MdExp>();

        int table_id = MasterData.character[unit_id].exp_table_id;
        int first_index = 1;
        for (int i = 1; i < MasterData.exp_table.count; ++i)
        {
            if (MasterData.exp_table[i].table_id == table_id)
            {
                // When no row matches, first_index stays 1, and the copy loop below then stops at
                // once unless row 1 happens to match.
                first_index = i;
                break;
            }
        }

        for (int i = first_index; i < MasterData.exp_table.count; ++i)
        {
            if (MasterData.exp_table[i].table_id != table_id) break;
            mdExp.Add(MasterData.exp_table[i]);
        }

        int rv_exp = exp;
        int total = 0;

        int j;
        for (j = 0; j < mdExp.Count; j++) 
        {
            total += mdExp[j].exp_next;
            if (rv_exp < total) break;
        }

        // Exp past the whole table returns GetLvMax, the last row's level plus one, rather than
        // mdChara.max_lv as lv does.
        if (j >= mdExp.Count) return GetLvMax(unit_id);

        return mdExp[j].lv;
    }

    /// <summary> 指定したキャラの最大レベルを取得 </summary>
    public static int GetLvMax(int unit_id)
    {
        // unit_id 0 returns 0 without touching master data.
        if (unit_id == 0) return 0;

        List<MdExp> mdExp = new List<MdExp>();

        int table_id = MasterData.character[unit_id].exp_table_id;
        int first_index = 1;
        for (int i = 1; i < MasterData.exp_table.count; ++i)
        {
            if (MasterData.exp_table[i].table_id == table_id)
            {
                first_index = i;
                break;
            }
        }

        for (int i = first_index; i < MasterData.exp_table.count; ++i)
        {
            if (MasterData.exp_table[i].table_id != table_id) break;
            mdExp.Add(MasterData.exp_table[i]);
        }

        // The table must have at least one row. The last row's level plus one is the maximum, so
        // rows ending at lv 49 give 50.
        MdExp lastData = mdExp[mdExp.Count - 1];

        return lastData.lv + 1;
    }

    public static MdCharacter GetMdCharacter(int unit_id)
    {
        // Unlike mdChara, this returns null rather than MdCharacter.Empty when master data is not
        // loaded.
        if (!MasterData.isSuccess || MasterData.character == null)
        {
            return null;
        }
        return MasterData.character[unit_id];
    }
}

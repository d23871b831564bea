/*
 * Plain data holders for master-data rows, laid out for Newtonsoft.Json, where [JsonIgnore] keeps
 * derived and static members out of the JSON. Most classes are only public fields, one per column,
 * plus a few read-only properties that derive values or resolve ids. MdQuest and MdItem resolve
 * ids against the static MasterData tables (mapsymbol, mission, tips, kigae) on every read rather
 * than caching the result. Only mdMapsymbol checks whether its table exists. MdItem keeps every
 * item category in the same generic param and str slots, and its properties name those slots per
 * category, so one slot appears under several names.
 */
using System;
using Newtonsoft.Json;
using Pritevo.Utility;

namespace Pritevo.MasterDataManager
{
	public class MdCharacter {
	    
	    public int id;

	    public string name;

	    public int chara_type;

	    public string sotai_name;
        /// <summary>
        /// Appending "|" guarantees Split yields at least two parts: "abc" becomes ["abc", ""], so
        /// this returns "abc", and "abc|def" also returns "abc". A null sotai_name concatenates to
        /// "|", giving empty strings here and in texChangeName instead of throwing.
        /// </summary>
        public string sotaiName { get { return (sotai_name + "|").Split(new char[] { '|' })[0]; } }
        /// <summary>
        /// Text between the first and second '|', or empty when there is none: "abc|def" gives
        /// "def", and "abc|def|ghi" also gives "def".
        /// </summary>
        public string texChangeName { get { return (sotai_name + "|").Split(new char[] { '|' })[1]; } }

	    public string effect_name;

	    public int default_buki_id;

	    public int default_bougu_id;

	    public int seigen_buki_id;

	    public int seigen_bougu_id;

	    public int is_voice;

	    public int is_cutin;

	    public string is_exist_reverse_texture;

	    public int category;

	    public int element;

	    public int rarity;

	    public int weapon_type;

	    public int bust_size;

	    public int reversible;

	    public int ls_id;

	    public int skill_id;

	    public int sp_skill_id;

	    public int ex_skill_id;

	    public int exp_table_id;

	    public int max_lv;

	    public int init_hp;

	    public int max_hp;

	    public int init_atk;

	    public int max_atk;

	    public int init_def;

	    public int max_def;

	    public int knockback_cnt;

	    public float atk_interval;

	    public int luck;

	    public int respawn_time;

	    public int cost;

	    public int range;

	    public float move_speed;

	    public float shutsujin_gauge_rate;

	    public float cost_gauge_rate;

	    public float skill_gauge_rate;

	    public int is_special_hit_on_ground;

	    public string special_attack_logic;

	    public string spc_effect_name;

	    public string serifu1;

	    public string serifu2;

	    public string serifu3;

	    public string serifu4;

	    public string serifu5;

	    public string chara_info;

        [JsonIgnore]
        private static MdCharacter _empty = null;
        [JsonIgnore]
        public static MdCharacter Empty { get {
            if(_empty == null) {
                _empty = new MdCharacter();
                _empty.name = "null";
            }
            return _empty;
        }}

        public override string ToString() {
            return string.Format("MdCharacter[id={0}, name={1}]", id, name);
        }
    }

    public class MdLs
    {
        public int id;

        public string ls_name;

        public string description;

        public int effect_type;

        public int zokusei;

        public int up_pct;

        public override string ToString() {
            return string.Format("MdLs[{0}:{1}]", id, ls_name);
        }
    }

	public class MdSkill {

        /// <summary>
        /// Consecutive values 0 through 12, one for each named effect kind.
        /// </summary>
        public const int kZokuseiBitMahi = (0);
        public const int kZokuseiBitDoku = (1);
        public const int kZokuseiBitDonyori = (2);
        public const int kZokuseiBitMeichuuritsuDown = (3);
        public const int kZokuseiBitCriticalUp = (4);
        public const int kZokuseiBitGouFuyo = (5);
        public const int kZokuseiBitChiFuyo = (6);
        public const int kZokuseiBitJinFuyo = (7);
        public const int kZokuseiBitKiFuyo = (8);
        public const int kZokuseiBitKnockback = (9);
        public const int kZokuseiBitHinshi = (10);
        public const int kZokuseiBitDoujiKougekiBuff = (11);
        public const int kZokuseiBitKoteiDamage = (12);

		public int id;

		public string skill_name;

        [JsonIgnore]
        public bool is_lv_max { get { return lvup_exp <= 0; } }

        public int lvup_exp;

		public int skill_lv;

		public int skill_type;

		public int atk;

		public int atk_max;

		public int atk_max_hanni;

		public int ralmerex_iryokuup_buff;

		public int hit_ratio_correct;

		public int pa_hit_times;

		public string description;

		public int hit_max;

		public string skil_zokusei;

		public int ba_tgt;

		public int ba_jizokujikan;

		public int ba_jizokukaisuu;

		public int ba_updown_pct;

		public int bd_tgt;

		public int bd_jizokujikan;

		public int bd_jizokukaisuu;

		public int bd_updown_pct;

		public int bd_jyouken;

		public int bh_tgt;

		public int bh_kaifuku_pct;

		public int br_tgt;

		public int br_jizokujikan;

		public int br_pct;

		public int br_kankaku_sec;

		public int chain_kasan_buff;

		public int chain_buff_max;

		public int je_tgt;

		public string je_zokusei;

		public int je_pct;

		public int je_bairitsu;

		public int je_koukajikan;

		public int he_tgt;

		public int he_up_pct;

		public int h2_tgt;

		public int h2_pct;

		public int h2_bairitsu;

		public int h2_jizokujikan;

        public override string ToString() {
            return string.Format("MdSkill[{0}:{1}, lv.{2}, exp={3}]", id, skill_name, skill_lv, lvup_exp);
        }


    }

    public class MdExp
    {
        public int id;

        public int table_id;

        public int lv;

        public int exp_next;

    }

	public class MdPlayerLevel {

        public int id;

        public long exp_next;

        public long exp_sum;

        public int max_hyourou;

        public int max_deck_cost;
	}

	public class MdKuni
    {
        public int id;

        public string name;

        public string name_chihou;

        public string name_uji;
    }

	public class MdSousaku
    {
        public int id;

        public string name;

        public int kuni_id;

        public int need_lv;

        public int exp;

        public int zeni;

        public float item_hakken_ritsu;

        public int item_id;

        public float hikyou_hakken_ritsu;

        public int hikyou_hakken_quest_id;
    }

	public class MdQuest
    {

        public int id;

        public string title;

        public int difficulty;

        public string name;

        public string info;

        public string weather;

        public int symbol_id;
        /// <summary>
        /// Searches MasterData.mapsymbol on every read for the entry whose id equals symbol_id. It
        /// returns null either when the table or its data is not loaded, with a warning naming the
        /// symbol_id, or when no entry matches, so callers must handle null in both cases.
        /// </summary>
        public MdMapsymbol mdMapsymbol
        {
            get
            {
                if (MasterData.mapsymbol == null || MasterData.mapsymbol.data == null)
                {
                    Pritevo.Utility.NotEditor.Debug.LogWarning("MasterData.mapsymbol が見つかりません。: " + this.symbol_id);
                    return null;
                }
                return MasterData.mapsymbol.data.Find(s => s.id == symbol_id);
            }
        }

		public int stage_id;

        public int bg_id;

        public int hyourou;

        public int exp;

        public int exp_busho;

        public int zeni;

        public int kouseki;

        public int type;

        public int ralmerex;

        public int mission1;
        public MdMission mdMission1
        {
            get
            {
                // mission1 is used as a position in MasterData.mission, not matched against
                // MdMission.id, so this works only while the table order matches those numbers.
                // The bounds check turns out-of-range values into null: with count 10, both -1 and
                // 10 give null. MasterData.mission itself is not null-checked.
                return (mission1 >= 0 && mission1 < MasterData.mission.count ? MasterData.mission[mission1] : null);
            }
        }

        public int mission2;
        public MdMission mdMission2
        {
            get
            {
                // Same index-and-bounds rule as mdMission1, applied to mission2.
                return (mission2 >= 0 && mission2 < MasterData.mission.count ? MasterData.mission[mission2] : null);
            }
        }

        public int mission3;
        public MdMission mdMission3
        {
            get
            {
                // Same index-and-bounds rule as mdMission1, applied to mission3.
                return (mission3 >= 0 && mission3 < MasterData.mission.count ? MasterData.mission[mission3] : null);
            }
        }

        public int next_quest_id;

        public int treasure1;

        public int treasure2;

        public int tips_in;
        /// <summary>
        /// Each of the three tips properties calls MasterData.tips.forId with its own id field on
        /// every read, and nothing is cached.
        /// </summary>
        public MdTips tipsForStart { get { return MasterData.tips.forId(tips_in); } }

        public int tips_out_win;
        public MdTips tipsForWin { get { return MasterData.tips.forId(tips_out_win); } }

        public int tips_out_lose;
        public MdTips tipsForLose { get { return MasterData.tips.forId(tips_out_lose); } }

        public int hihou_item_id;

        public float hihou_ratio;

        public override string ToString() {
            return string.Format("MdQuest[{0}, {1}, {2}]", id, title, type);
        }

	}

	public class MdQuestToubatsu {

        public int id;

        public DateTime kaishi_nichiji;

        public DateTime shuuryou_nichiji;

        public string illust_name;

        public int point_limit;

        public int toubatsu_lv;

        public int bonus_busho;
	}

	public class MdQuestChallenge
    {
        public int id;

        public DateTime kaishi_nichiji;

        public DateTime shuuryou_nichiji;

        public string illust_name;

        public int score_reward_id;

        public int limit_btl_id;

        public string entry_info;

        public string entry_info2;
        public override string ToString() {
            // Prints the active period as start-end, followed by entry_info2 and limit_btl_id.
            return string.Format("MdQuestChallenge[{0}, {1}, {2}, {3}, {4}-{5}, {6},{7}]", id, score_reward_id, illust_name, entry_info, kaishi_nichiji, shuuryou_nichiji, entry_info2,limit_btl_id);
        }
    }

    public class MdChallengeReward
    {
        public int id;

        public int group_id;

        public string info;

        public int score;

        public int reward;

        public int reward_param;

        public int reward_num;

    }

	public class MdMission {
	    
	    public int id;

	    public string title;

	    public string info;

	    public int type;

	    public int type_param;

	    public int level;

	    public int reward;

	    public int reward_param;

	    public int status;

	    public int reward2nd_param;

        [JsonIgnore]
        public bool is_toubatsu { get { return type == (int)MdConst.MissionType.BusyoToubatsu; } }

        /// <summary>
        /// MemberwiseClone makes a shallow copy. Every field here is an int or an immutable string,
        /// so changing the clone's status or other fields leaves the master row untouched.
        /// </summary>
        public MdMission Clone() {
            return this.MemberwiseClone() as MdMission;
        }

    }

	public class MdStage
    {
        public int id;

        public int stage_id;

        public string commnent;

        public string bg_name;

        public string bgm_name;

        public int wave_id;

        public float start_condition;

        public int boss_warning;

        public string boss_telop;

        public int character_id;

        public int level;

        public int treasurebox_id;

        public int item_id;

        public float item_ratio;

        public float item_pos;

        public long exp_next;

        public long exp_sum;

        public int max_hyourou;

        public int max_deck_cost;
    }

    /// <summary>
    /// Item row whose param0–param13 and str0–str3 mean different things per item category. The
    /// properties below give the weapon, armor, paper, ralmerex and zeni readings of the same
    /// slots, so changing one slot's meaning affects every property that reads it.
    /// </summary>
    public class MdItem
    {
        #region fields
        public int id;

        public string name;

        public string unidentified_name;

        public int item_category;

        public int sub_category;

        public int is_not_playeritem;

        public string tag;

        public int price;

        public int param0;

        public int param1;

        public int param2;

        public int param3;

        public int param4;

        public int param5;

        public int param6;

        public int param7;

        public int param8;

        public int param9;

        public int param10;

        public int param11;

        public int param12;

        public int param13;

        public string str0;

        public string str1;

        public string str2;

        public string str3;

        public string description;

        #endregion fields

        #region util

        public int weapon_type { get { return sub_category; } }
        /// <summary>
        /// Fourteen names indexed by weapon_type; their order is the mapping from type number to
        /// name, so entries must not be reordered.
        /// </summary>
        static readonly string[] weapon_names = new string[] {
            "格闘", "大刀", "刀", "双剣",
            "ハンマー", "槍", "爪", "クナイ",
            "弓", "錫杖", "触手", "鉄砲",
            "楯","戳脚" };
        public string weapon_type_name { get {
                // Negative types give an empty string. Types of 14 or more wrap instead of
                // throwing, so 15 % 14 = 1 shows the same name as type 1.
                if(weapon_type < 0) return string.Empty;
                return weapon_names[weapon_type % weapon_names.Length];
            } }

        public int atk { get { return param0; } }
        public int range { get { return param1; } }
        public int hit_frame { get { return param3; } }
        public int hit_max { get { return param4; } }
        public int hit_ratio { get { return param5; } }
        public int hosei_max { get { return param6; } }

        public int atk_times_min { get { return param8; } }
        public int atk_times_max { get { return param9; } }
		/// <summary>
		/// Joins minimum and maximum attack counts, so param8 = 2 and param9 = 5 give "2-5".
		/// </summary>
		public string atk_times { get { return "" + param8 + "-" + param9; } }
        /// <summary>
        /// Packs both counts into one number as min + max × 100, so 2 and 5 give 502. The two parts
        /// can be told apart only while param8 stays between 0 and 99.
        /// </summary>
        public int atk_times_num { get { return param8 + param9 * 100; } }

        public int zokusei { get { return param10; } }

        public int rarity { get { return param11; } }

        /// <summary>
        /// First '|'-separated part of str0, so "sword|a|b" gives "sword". str0 must be non-null,
        /// since calling Split on null throws.
        /// </summary>
        public string file_name { get { return str0.Split(new char[]{'|'})[0]; } }
        /// <summary>
        /// Returns every part including the first, so "sword|a|b" gives ["sword", "a", "b"], and
        /// index 0 is the file name.
        /// </summary>
        public string[] delete_pos { get { return str0.Split(new char[] { '|' }); } }

        /// <summary>
        /// Appends "_Control" to str1. A null str1 yields just "_Control", because string
        /// concatenation treats null as empty.
        /// </summary>
        public string atk_effect { get { return str1 + "_Control"; } }

        public string hit_effect { get { return str2 + "_Control"; } }

        public string ability { get { return str3; } }

        /// <summary>
        /// Armor reading of the slots. param0 here is the same slot as atk for weapons, and param1
        /// is shared with range.
        /// </summary>
        public int def { get { return param0; } }

        public int ac { get { return param1; } }

        public int resist_gou { get { return param2; } }

        public int resist_chi { get { return param3; } }

        public int resist_jin { get { return param4; } }

        public int resist_ki { get { return param5; } }

        public int hp_hosei { get { return param9; } }

        public int no_head { get { return param10; } }

        /// <summary>
        /// bougu_zokusei_0 to _3 read param2 to param5, the same slots as resist_gou to resist_ki.
        /// </summary>
        public int bougu_zokusei_0 { get { return param2; } }

        public int bougu_zokusei_1 { get { return param3; } }

        public int bougu_zokusei_2 { get { return param4; } }

        public int bougu_zokusei_3 { get { return param5; } }

        public int bougu_atk { get { return param12; } }

        public string card_file_name { get { return str1; } }

        /// <summary>
        /// Same slot as hp_hosei (param9), which weapons read as atk_times_max.
        /// </summary>
        public int hp_add { get { return param9; } }

        public int paper_type { get { return sub_category; } }

        public int paper_exp { get { return param0; } }

        /// <summary>
        /// Ralmerex reading of the slots: sub_category holds the character id, and param0 to param2
        /// hold effect id, rarity and zokusei.
        /// </summary>
        public int ralmerex_character_id { get { return sub_category; } }       

        public int ralmerex_kouka_id { get { return param0; } }

        public int ralmerex_rarity { get { return param1; } }

        public int ralmerex_zokusei { get { return param2; } }

        public int tokusei_p { get { return param8; } }

        /// <summary>
        /// Each ralmerex_koukaN returns param0, except 0 when param0 equals its own N. With param0
        /// = 3, ralmerex_kouka3 gives 0 while ralmerex_kouka2 gives 3.
        /// </summary>
        public int ralmerex_kouka2 { get { return (param0 == 2) ? 0 : param0; } }
        public int ralmerex_kouka3 { get { return (param0 == 3) ? 0 : param0; } }
        public int ralmerex_kouka4 { get { return (param0 == 4) ? 0 : param0; } }
        public int ralmerex_kouka5 { get { return (param0 == 5) ? 0 : param0; } }
        public int ralmerex_kouka6 { get { return (param0 == 6) ? 0 : param0; } }
        public int ralmerex_kouka7 { get { return (param0 == 7) ? 0 : param0; } }
        public int ralmerex_kouka8 { get { return (param0 == 8) ? 0 : param0; } }


        public int zeni_qty { get { return param0; } }

        /// <summary>
        /// Looks up the MdKigae whose id equals this item's own id on every read, so a kigae row
        /// shares its id with its item.
        /// </summary>
        public MdKigae kigae { get { return MasterData.kigae.forId(id); } }

        #endregion util

        public override string ToString() {
            // Uses file_name, so ToString also needs a non-null str0.
            return string.Format("MdItem[id={0}, name={1}, {2}, category={3}-{4}, rarity={5}]", id, name, file_name, item_category, sub_category, rarity);
        }
    }

    public class MdKigae {

        public int id;

        public string card_name;

        public string illust_name;

    }

    public class MdItemAbility
    {
        public int id;

        public string name;

        public int p0;

        public int p1;

        public int p2;

        public int p3;

        public string info;
    }

    public class MdStatus
    {
        public int id;

        public string name;

        public string tag;

        public int is_minus;

        public int p0;

        public int p1;

        public float charge_spd;

        public float anime_spd;

        public float idle_spd;
    }

    public class MdTestTeam
    {
        public int id;

        public int team_id;

        public string comment;

        public int character_id;

        public int level;

        public int buki_id;

        public int bougu_id;

        public int is_helper;

        public int is_rival;
    }

    public class MdAnimeConfig
    {
        public int id;

        public string anime_name;

        public float move_speed;

        public int is_loop;

        public int is_quit;
    }

    public class MdIngameSettei
    {
        public int id;

        public string tag;

        public float v0;

        public string s0;

        public string comment;
    }

    public class MdKassenRank
    {
        public int id;

        public int rank;

        public string shougou;

        public int kassen_point;

        public int ralmerex;
    }

    public class MdShopItem
    {
        public int id;

        public string name;

        public int kosuu;

        public int omake_kosuu;

        public int kakaku;

        public int tile_kind;

        public string icon_file_name;

        public string product_id;

        public DateTime start_date;

        public DateTime end_date;

        public int sale;

        [JsonIgnore]
        public bool is_sale { get { return sale == 1; } }
    }
}

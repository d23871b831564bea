/*
 * Defines plain record classes that mirror master-data JSON rows, plus the MasterData singleton
 * that fills one static table field for each entry in typeTbl. LoadData starts loadArray, which
 * reads the locally saved update times, fetches the server's current update times, then runs
 * _loadTables. _loadTables walks typeTbl in order and downloads a table only when the local copy
 * is missing or out of date. It caches each download in the temporary cache folder and
 * deserializes the chosen string into the matching static field through reflection. Every error
 * adds to errCou, which decides whether loadStatus ends as Complete or Error.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Pritevo.Utility;
using Pritevo.Common;
using Pritevo.Configurate;
using Pritevo.Crypto;
using Newtonsoft.Json;
using Pritevo.Utility.NotEditor;
using Debug = Pritevo.Utility.NotEditor.Debug;

namespace Pritevo.MasterDataManager
{
	/// <summary>おしらせ</summary>
	public class MdOshirase
	{
		public int id;
		public string oshirase_title;
		public string honbun_title;
		public string hizuke;
		public string honbun;
		public string kaishi_nichiji;
		public string shuuryou_nichiji;
	}
}//namespace

namespace Pritevo.MasterDataManager
{
	/// <summary>ガチャ管理</summary>
	public class MdGachaKanri
	{
		public int id;
		public string name;
		public int table_id;
		public int category;
		public int need_material;
		public int need_qty;
		public string tobirae_image;
		public string kaishi_nichiji;
		public string shuuryou_nichiji;

		/// <summary>
		/// Copies every field one-to-one into a new StGacha; no field is converted or checked.
		/// </summary>
		public CorrespondenceManager.StGacha ToStGacha()
		{
			return new CorrespondenceManager.StGacha() { id = id, name = name, table_id = table_id, category = category, need_material = need_material, need_qty = need_qty, tobirae_image = tobirae_image, kaishi_nichiji = kaishi_nichiji, shuuryou_nichiji = shuuryou_nichiji };
		}
	}
}//namespace

namespace Pritevo.MasterDataManager
{
	public class MdChain
	{
		public int id;
		public float accept_second;
	}
}//namespace

namespace Pritevo.MasterDataManager
{
	/// <summary>プレゼント</summary>
	public class MdPresent
	{
		public int id;
		public string message;
	}
}//namespace

namespace Pritevo.MasterDataManager
{
	public class MdKousekiHoushu
	{
		public int id;
		public int rank;
		public int item_id1;
		public int item_num1;
		public int item_id2;
		public int item_num2;
	}
}//namespace

namespace Pritevo.MasterDataManager
{
	public class MdCharacterSerifu
	{
		public int id;
		public int voice_id;
		public int character_id;
		public string character_name;
		public string serifu_text;
	}
}//namespace


namespace Pritevo.MasterDataManager
{
	/// <summary>マップシンボル</summary>
	public class MdMapsymbol
	{
		public int id;
		public int symbol_type;
		public int posx;
		public int posy;
		public int prev_pos;

		public Vector2 pos { get { return new Vector2(posx, posy); } }
		/// <summary>
		/// Searches the whole mapsymbol table linearly on every access, so MasterData.mapsymbol
		/// must already be loaded; returns null when no row has id equal to prev_pos.
		/// </summary>
		public MdMapsymbol prev_symbol { get { return MasterData.mapsymbol.data.Find(t => t.id == prev_pos); } }

		public override string ToString()
		{
			return string.Format("MdMapsymbol[{0}] {1},({2},{3}) => {4}", id, symbol_type, posx, posy, prev_pos);
		}
	}
}//namespace

namespace Pritevo.MasterDataManager
{
	/// <summary>TIPS番号</summary>
	public class MdTips
	{
		public int id;
		public int type;
		public string title;
		public string text;
		public string tips_img;

		/// <summary>
		/// True when tips_img is neither null nor empty.
		/// </summary>
		public bool isImage { get { return string.IsNullOrEmpty(tips_img) == false; } }
	}
}//namespace

namespace Pritevo.MasterDataManager
{
	public class MdOnedari
	{
		public int id;
		public int chara_id;
		public int like;
		public int onedari_type;
		public int info_id;
		public int use_item_id;
		public int use_item_num;
		public int use_ralmerex_num;
		public int reward_type;
		public int reward_param1;
		public int reward_num;
		public int serifu_start_id;
		public int serifu_ok_id;

		public MdOnedariSerifu serifu_start { get { return MasterData.onedari_serifu.forId(serifu_start_id); } }
		public MdOnedariSerifu serifu_ok { get { return MasterData.onedari_serifu.forId(serifu_ok_id); } }
		public MdOnedariInfo info { get { return MasterData.onedari_info.forId(info_id); } }
		public override string ToString()
		{
			// The format slots do not follow argument order: reward_param1 and reward_num fill
			// slots 8 and 9, which the text places before the speech and info objects.
			return string.Format("MdOnedari[{0}, {1}, {2}, use_item={3}×{4}, reward_item={8}×{9}, serifu_start={5}, serifu_ok={6}, info={7}]",
				id, chara_id, like, use_item_id, use_item_num, serifu_start, serifu_ok, info, reward_param1, reward_num);
		}
	}

	public class MdOnedariSerifu
	{
		public int id;
		public string serifu;
		public override string ToString()
		{
			return string.Format("MdOnedariSerifu[{0}, {1}]", id, serifu);
		}
	}

	public class MdOnedariInfo
	{
		public int id;
		public string info;
		public override string ToString()
		{
			return string.Format("MdOnedariInfo[{0}, {1}]", id, info);
		}
	}
}//namespace


namespace Pritevo.MasterDataManager
{
	/// <summary>物語</summary>
	public class MdStory : MdQuest
	{
		/// <summary>
		/// Adds only this field; id, title and type come from MdQuest.
		/// </summary>
		public string geki_asset_name;

		public override string ToString()
		{
			return string.Format("MdStory[{0}, {1}, {2}]", id, title, type);
		}
	}
}//namespace

namespace Pritevo.MasterDataManager
{
	public class MdScenario
	{
		public int id;
		public int story_id;
		public string geki_asset_name;
		public string map_asset_name;
		public int scenario_type;
		public string sAccessCondition;
		public string thum_asset_name;

		public override string ToString()
		{
			return string.Format("MdScenario[{0}, {1}, {2}, {3}]", id, story_id, geki_asset_name, map_asset_name);
		}
	}
}//namespace

namespace Pritevo.MasterDataManager
{
	/// <summary>マスターデータの更新日付け情報 部品</summary>
	public class MdMasterInfo
	{
		public string master_name;
		public string update_time;
	}

	/// <summary>マスターデータの更新日付け情報 配列</summary>
	public class MdMasterInfoArray
	{
		public List<MdMasterInfo> data;
		public MdMasterInfoArray()
		{
			data = new List<MdMasterInfo>();
		}

		/// <summary>マスター名に合致したマスターデータの更新日時を得る</summary>
		public string updateTime(string _master_name)
		{
			foreach (var info in data) {
				if (info.master_name == _master_name) return info.update_time;
			}
			return null;
		}

		/// <summary>渡したマスタータグのアップデイトタイムが検索した結果と合っているか</summary>
		public bool isEqual(string _master_name, string _update_time)
		{
			foreach (var info in data) {
				if (info.master_name == _master_name && info.update_time == _update_time) return true;
			}
			return false;
		}

		/// <summary>マスター名に合致したマスターデータの更新日時を書き換え。なければ配列に追加する</summary>
		public void setUpdateTime(string _master_name, string _update_time) {
			foreach (var info in data) {
				if (info.master_name == _master_name) {
					info.update_time = _update_time;
					return;
				}
			}
			var new_info = new MdMasterInfo();
			new_info.master_name = _master_name;
			new_info.update_time = _update_time;
			data.Add(new_info);
		}
	}

	/// <summary>マスターデータ管理</summary>
	public partial class MasterData : SingletonMonoBehaviour<MasterData>
	{
		/// <summary>現在のマスターの内容をローカルに保存する際に使うタグ</summary>
		const string master_info_key = "master_data_info";


		/// <summary>マスターデータのテーブル。名前が違うのも、あるので、あえてフィールド名直書きしてます。ローカルに保存する際にも、このフィールド名を使っています</summary>
		public static MdCharacterArray			character;
		public static MdLsArray					ls;
		public static MdSkillArray				skill;
		public static MdExpArray				exp_table;
		public static MdPlayerLevelArray		player_level_table;
		public static MdKuniArray				kuni;
		public static MdSousakuArray			sousaku;
		public static MdQuestArray				quest;
		public static MdQuestToubatsuArray		quest_toubatsu;
		public static MdQuestChallengeArray		quest_challenge;
		public static MdChallengeRewardArray	challenge_reward;
		public static MdMissionArray			mission;
		public static MdStageArray				stage;
		public static MdItemArray				item;
		public static MdKigaeArray				kigae;
		public static MdItemAbilityArray		item_ability;
		public static MdStatusArray				status;
		public static MdTestTeamArray			test_team;
		public static MdAnimeConfigArray		anime_config;
		public static MdIngameSetteiArray		ingame_settei;
		public static MdKassenRankArray			kassen_rank;
		public static MdShopItemArray			shop_item;

		public static MdOshiraseArray			oshirase;	// おしらせ
		public static MdGachaKanriArray			gacha_kanri;   // ガチャ管理
		public static MdChainArray				chain;	/// chain
		public static MdPresentArray			present;   // プレゼント
		public static MdKousekiHoushuArray		kouseki_houshu;
		public static MdCharacterSerifuArray	character_serifu;		// セリフ
		public static MdMaysymbolArray			mapsymbol;// マップシンボル
		public static MdTipsArray				tips;// TIPS
		public static MdOnedariArray			onedari;   // おねだり
		public static MdOnedariSerifuArray		onedari_serifu;   // おねだりセリフ
		public static MdOnedariInfoArray		onedari_info;   // おねだり情報
		public static MdStoryArray				story;// 物語
		public static MdScenarioArray			scenario;// シナリオ

		public static int errCou = 0;	// マスター取得時にエラーが起きたらカウント。0 なら正常取得


		/// <summary>テーブルの名前一覧</summary>
		public List<string>	tableList;

		/// <summary>現在のサーバーにあるのマスターの内容を割り出す</summary>
		MdMasterInfoArray master_info_now;
		/// <summary>現在のクライアントにあるのマスターの内容を割り出す</summary>
		MdMasterInfoArray master_info_old;

		string _cachePath;
		public enum kLoadStatus
		{
			None,
			Loading,
			Complete,
			Error
		}
		public static kLoadStatus loadStatus = kLoadStatus.None;

		static System.Type[] typeTbl = new System.Type[] {
			typeof(MdCharacterArray),
			typeof(MdLsArray),
			typeof(MdSkillArray),
			typeof(MdExpArray),
			typeof(MdPlayerLevelArray),
			typeof(MdKuniArray),
			typeof(MdSousakuArray),
			typeof(MdQuestArray),
			typeof(MdQuestToubatsuArray),
			typeof(MdChallengeRewardArray),
			typeof(MdQuestChallengeArray),
			typeof(MdMissionArray),
			typeof(MdStageArray),
			typeof(MdItemArray),
			typeof(MdKigaeArray),
			typeof(MdItemAbilityArray),
			typeof(MdStatusArray),
			typeof(MdTestTeamArray),
			typeof(MdAnimeConfigArray),
			typeof(MdIngameSetteiArray),
			typeof(MdKassenRankArray),
			typeof(MdShopItemArray),

			typeof(MdOshiraseArray),
			typeof(MdGachaKanriArray),
			typeof(MdChainArray),
			typeof(MdPresentArray),
			typeof(MdKousekiHoushuArray),
			typeof(MdCharacterSerifuArray),
			typeof(MdMaysymbolArray),
			typeof(MdTipsArray),
			typeof(MdOnedariArray),
			typeof(MdOnedariSerifuArray),
			typeof(MdOnedariInfoArray),
			typeof(MdStoryArray),
			typeof(MdScenarioArray),
		 };


		/// <summary>
		/// Also true after a failed load, so callers waiting on this must check isError or
		/// isSuccess for the outcome.
		/// </summary>
		public static bool isComplete { get { return (loadStatus == kLoadStatus.Complete || loadStatus == kLoadStatus.Error); } }
		/// <summary>読み込み失敗？</summary>
		public static bool isError { get { return (loadStatus == kLoadStatus.Error); } }
		/// <summary>読み込み成功？</summary>
		public static bool isSuccess { get { return (loadStatus == kLoadStatus.Complete); } }

		/// <summary>ロードが終わった（成否は見ない）</summary>
		public bool isLoadComplete()
		{
			return (isComplete);
		}

		public override void Awake()
		{
			// Keeps only the instance that the singleton base reports, surviving scene loads; any
			// later copy destroys itself.
			if( Instance == this ){
				base.Awake();
				DontDestroyOnLoad( gameObject );
			}
			else{
				Destroy( gameObject );
			}
		}

		/// <summary>データをロードします。</summary>
		public IEnumerator LoadData()
		{
			// Ignores the call while a load is running or after success; from None or Error it
			// resets errCou and the table log and loads everything again.
			if (loadStatus != kLoadStatus.Loading && loadStatus != kLoadStatus.Complete) {
				errCou = 0;
				loadStatus = kLoadStatus.Loading;
				tableList = new List<string>();
				yield return StartCoroutine(loadArray());
			}
			yield return null;
		}


		/// <summary>文字列をローカル保存</summary>
		void _saveStr(string tag, string data)
		{
			try
			{
				// Creates the cache directory on first save, since StreamWriter cannot create
				// missing folders.
				if (System.IO.Directory.Exists(_cachePath) == false)
				{
					System.IO.DirectoryInfo di = System.IO.Directory.CreateDirectory(_cachePath);
					System.Console.WriteLine("ディレクトリ作成成功＝{0}.", System.IO.Directory.GetCreationTime(_cachePath));
				}

				using (System.IO.StreamWriter sw = new System.IO.StreamWriter(_cachePath + "/" + tag))
				{
					// Writes the data plus a line break; _loadStr reads back only the first line,
					// so stored data must stay on one line.
					sw.WriteLine(data);
				}
			}
			catch (Exception e)
			{
				Debug.LogError("MasterData._saveStr() : exception = " + e);
			}
		}

		/// <summary>ローカルに保存された文字列を読み込み</summary>
		string _loadStr(string tag)
		{
			try
			{
				// A missing file or directory returns null, meaning nothing is cached yet.
				using (System.IO.StreamReader sr = new System.IO.StreamReader(_cachePath + "/" + tag))
				{
					return (sr.ReadLine());
				}
			}
			catch(System.IO.FileNotFoundException)
			{
				return null;
			}
			catch (System.IO.DirectoryNotFoundException)
			{
				return null;
			}
			catch (Exception e)
			{
				Debug.LogError("MasterData._saveStr() : exception = " + e);
			}
			return null;
		}


		/// <summary>loadArray() から呼び出される、本家</summary>
		IEnumerator _loadTables()
		{
			// A persisted flag from the previous run; when it is true, every table is downloaded
			// regardless of update times.
			bool isNowError = FileController.Load<bool>("masterdataLoadError0630___");
			bool isFindError = false;

			foreach (var type in typeTbl)
			{
				// Stops the whole table walk as soon as a server error or a quit-on-error request
				// is raised elsewhere.
				if (GameManager.serverErrorOccured || (DebugLog.Instance != null && DebugLog.Instance.isErrorAndQuit) )
				{
					break;
				}

				// Each table type exposes a public static url property; a null url skips the table
				// but still waits the 0.1 s pause below.
				string url = (string)type.GetProperty("url", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public).GetValue(null, null);
				if (url != null)
				{
					// For url "skill", the cache file is "master_data__skill" and the update-time
					// entry is "skills".
					string save_key = "master_data__" + url;
					string master_data_key = url + "s";

					// ローカル保存を試みます
					string master_data_str = _loadStr(save_key);

					bool isFromWWW = false;
					
					if (SceneManager.Instance != null)
					{
						// Downloads when the last run failed, nothing is cached, no local time is
						// stored, the server reports a different time, or the config forces
						// loading. An unknown server time alone keeps the cached copy.
						if (isNowError || master_data_str == null
							|| string.IsNullOrEmpty(master_data_str)
							|| master_info_old.updateTime(master_data_key) == null
							|| (master_info_now.updateTime(master_data_key) != null && master_info_old.updateTime(master_data_key) != master_info_now.updateTime(master_data_key)) || Config.Instance.configObject.is_force_ab_load)
						{
							// cryptoKeyスクリプトのIEnumeratorが回るのを待つ
							Debug.Log("暗号化キー待ち開始");
							int logCou = 0;
							// Polls every 0.1 s until the key is filled in, logging on every fifth
							// poll, about twice a second.
							while (CryptoForServer.prm_key == string.Empty)
							{
								if (logCou++%5 == 0)
								{
									Debug.Log("MasterData : 暗号化キーの取得を待っています…。");
								}
								yield return new WaitForSeconds(0.1f);
							}
							Debug.Log("暗号化キー待ち終了");

							// wwwコール
							WWW www = new WWW(Uri.EscapeUriString(Config.Instance.configObject.url_root + "master/dt/" + url + "?id=" + CryptoForServer.player_id));
							Debug.Log("MasterData::wwwCall(). url = " + www.url);
							yield return www;

							// なかったらサーバーのを探しに行く。
							if (www.error == null)
							{
								// 通信で得た結果のほうが新しい時は、それを使う
								string rawJson = System.Text.Encoding.UTF8.GetString(www.bytes);
								if (rawJson != null)
								{
									// A failed server check aborts the loop, so tables later in
									// typeTbl keep their previous static values.
									if (CorrespondenceManager.isErrorKValueFromServer(www.url, rawJson, www.responseHeaders["SET-COOKIE"]))
									{
										Debug.LogError("k値が合致しない。");
										DebugLog.Instance.registError(kError.kValueError, "k値 照合エラー");
										isFindError = true;
										errCou++;
										break;
									}

									// 変換エラーが起きないかのチェック
									master_data_str = _dtToData(rawJson);
									// A null conversion result counts as an error and aborts the
									// remaining tables.
									if (master_data_str != null)
									{
										// The table is cached before its new update time is
										// recorded and the whole info list is saved, so the next
										// run treats this table as current.
										_saveStr(save_key, master_data_str);
										master_info_old.setUpdateTime(master_data_key, master_info_now.updateTime(master_data_key));
										string _str = JsonConvert.SerializeObject(master_info_old);
										_saveStr(master_info_key, _str);
										isFromWWW = true;
									}
									else
									{
										DebugLog.Instance.registError(kError.ParseMasterJsonError, "MasterData json(1)\nmaster_data_str is null");
										isFindError = true;
										errCou++;
										break;
									}
								}
							}
							else
							{
								// A download failure does not break the loop; parsing below falls
								// back to any cached string for this table.
								DebugLog.Instance.registError(kError.MasterWwwError, "MasterData www(1)\n" + www.error);
								isFindError = true;
								errCou++;
								Debug.Log(www.error);
							}
						}
					}

					// ここでデータロードやぞ
					try
					{
						// Parses either the fresh or the cached string; a null string makes
						// JsonConvert throw, which the catch counts as an error.
						var jsonObj = JsonConvert.DeserializeObject(master_data_str, type);
						if (jsonObj != null)
						{
							// The static field whose name equals url receives the table, which is
							// why those field names must match the server table names.
							var fieldInfo = typeof(MasterData).GetField(url);
							if ( fieldInfo != null)
							{
								fieldInfo.SetValue(null, jsonObj);
								// Reads the type's count property only to log the row total and
								// whether the data came from the network or the cache.
								string tableLog = url + "[" + type.GetProperty("count").GetValue(jsonObj, null) + "]";
								tableList.Add(tableLog + " : " + (isFromWWW ? "www" : "local"));
								Debug.Log((isFromWWW ? "ロードした" : "ロード不要") + " = " + tableLog);
							}
							else
							{
								Debug.LogError(url + " のロードに失敗した(2)");
							}
						}
						else
						{
							DebugLog.Instance.registError(kError.ParseMasterJsonNullError, "MasterData json(2) エラー\ns is null");
							isFindError = true;
							errCou++;
							Debug.LogError(url + " のロードに失敗した(1)");
						}
					}
					catch (Exception e)
					{
						DebugLog.Instance.registError(kError.ParseMasterJsonException, "MasterData json(3)\n" + e.Message);
						isFindError = true;
						errCou++;
						Debug.LogWarningFormat("JSONを変換できません。_loadOne() : {0}", e);
					}
				}

				// Paces the walk at one table per 0.1 s.
				yield return new WaitForSeconds(0.1f);
			}

			// The flag is set only when errors newly appear and cleared only when a flagged run
			// finds none, so it is written only when its value changes.
			if (isNowError == false && isFindError)
			{
				FileController.Save("masterdataLoadError0630___", true);
				Debug.Log("■SD_MASTERDATA_LOAD_ERROR = set true.");
			}
			else if (isNowError == true && isFindError == false)
			{
				FileController.Save("masterdataLoadError0630___", false);
				Debug.Log("■SD_MASTERDATA_LOAD_ERROR = set false.");
			}
			else
			{
				Debug.Log("■SD_MASTERDATA_LOAD_ERROR なにもなし。");
			}

			yield return null;
		}

		/// <summary>配列データをロード</summary>
		IEnumerator loadArray()
		{
			// The cache folder sits under the platform's temporary cache path, so the OS may clear
			// it and force fresh downloads.
			_cachePath = Application.temporaryCachePath + "/MasterData";

			// ローカルにあるマスターデータの更新情報を読み込む
			master_info_old = new MdMasterInfoArray();
			string _dataStr = _loadStr(master_info_key);
			if (_dataStr != null)
			{
				// An unreadable local info file counts as an error and is replaced by an empty
				// list, so every table is downloaded again.
				master_info_old = TryParseJson.parse<MdMasterInfoArray>(_dataStr);
				if (master_info_old == null)
				{
					DebugLog.Instance.registError(kError.ParseMasterInfoOldError, "MasterData json(4)\nmaster_info_old is null");
					errCou++;
					master_info_old = new MdMasterInfoArray();
				}
			}


			// サーバーから現在のマスターの更新情報を読み込む
			master_info_now = new MdMasterInfoArray();
			WWW www = new WWW(Uri.EscapeUriString(Config.Instance.configObject.url_root + "master/data/master_info"));
			Debug.Log("MasterData::wwwCall(). url = " + www.url);
			yield return www;
			// On failure, master_info_now stays empty; cached tables then count as current, since
			// an unknown server time never forces a download.
			if( www.error == null ){
				string _raw = System.Text.Encoding.UTF8.GetString (www.bytes);
				if (_raw != null) {
					master_info_now = TryParseJson.parse<MdMasterInfoArray>(_raw);
					if (master_info_now != null)
					{
						Debug.Log("現在のマスターテーブル情報をサーバーから取得した。count = " + master_info_now.data.Count + "\nraw = \n" + _raw);
					}
					else
					{
						DebugLog.Instance.registError(kError.ParseMasterInfoNowError, "MasterData json(5)\nmaster_info_now is null");
						errCou++;
						master_info_now = new MdMasterInfoArray();
					}
				}
			}
			else{
				DebugLog.Instance.registError(kError.MasterInfoWwwError, "MasterData www(2)\n" + www.error);
				errCou++;
				Debug.Log( www.error );
			}

			// ここを共通化できそうな気がしたので本家と分離
			yield return StartCoroutine (_loadTables ());
			// Any error counted here or in _loadTables, even one recovered from cache, ends in
			// Error, which lets a later LoadData call retry.
			loadStatus = errCou == 0 ? kLoadStatus.Complete : kLoadStatus.Error;
			Debug.Log("MasterData loaded. loadStatus = " + loadStatus);
		}
	}
}//namespace

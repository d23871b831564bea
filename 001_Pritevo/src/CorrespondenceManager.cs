/*
 * Wraps each game-server call in a coroutine. A public method serializes a request object to JSON
 * and appends it to a URL built from urlBase, either as an escaped p query parameter or as a
 * posted form. It then runs SendUrlWithRetry, parses the reply into an ErrorInfo subclass, and
 * passes the result to a callback, to GameManager or to a caller object; errors go to
 * GameManager.DisplayErrorInfo. SendUrlWithRetry is the single transport, and its last yielded
 * value is the WWW that callers read back through coroutine.Current. Network calls raise the
 * static GameManager.corresponding flag while they wait. The shared m_playerData carries the
 * player id that many payloads send.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Newtonsoft.Json;
using Pritevo;
using Pritevo.Utility;
using Pritevo.Configurate;
using Pritevo.Common;
using Pritevo.SceneParameter;
using Pritevo.MasterDataManager;

public class CorrespondenceManager : MonoBehaviour
{
  /// <summary>
  /// Receives the parsed reply of GetUrlRoot, which is passed on whatever its err_no.
  /// </summary>
  public delegate void GetUrlRoot_cb (CorrespondenceManager.UrlRoot_rv result);

  /// <summary>
  /// Every delegate in this group is also handed replies with some non-zero err_no values, such as
  /// 904, which the matching method lets through. A handler must therefore read err_no itself
  /// rather than treat each call as a success.
  /// </summary>
  public delegate void ExtendItemSlot_cb (CorrespondenceManager.ExtendItemSlot_rv obj);
  public delegate void ExtendUnitSlot_cb (CorrespondenceManager.ExtendUnitSlot_rv obj);
  public delegate void ChargeStamina_cb (CorrespondenceManager.ChargeStamina_rv obj);
  public delegate void ExtendSearchSlot_cb (CorrespondenceManager.ExtendSearchSlot_rv obj);
  public delegate void ChargeSearchTicket_cb (CorrespondenceManager.ChargeSearchTicket_rv obj);
  public delegate void ChargeWarTicket_cb (CorrespondenceManager.ChargeWarTicket_rv obj);
  public delegate void GetAllTreasure_cb (CorrespondenceManager.GetAllTreasure_rv obj);
  public delegate void UseItem_cb (CorrespondenceManager.UseItem_rv obj);
  public delegate void UseMultiItems_cb (CorrespondenceManager.UseMultiItems_rv obj);
  public delegate void BreakCurse_cb (CorrespondenceManager.BreakCurse_rv obj);
  public delegate void EstimateItem_cb (CorrespondenceManager.EstimateItem_rv obj);
  /// <summary>
  /// CheckMaintenance_cb gets the parsed reply without any err_no filtering.
  /// CheckMaintenance_cb_failed runs only when the request still failed after the retries in
  /// SendUrlWithRetry.
  /// </summary>
  public delegate void CheckMaintenance_cb (CorrespondenceManager.ErrorInfo info);
  public delegate void CheckMaintenance_cb_failed ();

  /// <summary>
  /// Cache behind the gm property; it stays null until the first read of gm.
  /// </summary>
  GameManager _gm;
  string _urlBase = string.Empty;

  /// <summary>
  /// Shared request body holding only the player id. GetPlayerStatus, SetPlayerStatus with
  /// "newPlayer" and AgreeUserPolicy write its id. GetGachaList, GetScenarioStatus, GetFriendInfo,
  /// the ranking calls and others serialize this object as their whole payload, so those calls send
  /// id 0 until one of the writers has run.
  /// </summary>
  PlayerData m_playerData = new PlayerData ();

  GameManager gm {
    get {
      // The lookup runs only while the cache is null, so GameManager must be on the same
      // GameObject as this component. If it is missing, each access repeats GetComponent and
      // yields null, and the error paths that call gm.DisplayErrorInfo then have nothing to call.
      if (_gm == null) {
        _gm = this.GetComponent<GameManager> ();
      }
      return _gm;
    }
  }

  /// <summary>
  /// Base of every reply type here. Json.NET fills err_no and err_msg from the reply body, and a
  /// body without err_no leaves it at 0, which the request methods read as success. Subclasses add
  /// the fields of each endpoint.
  /// </summary>
  public class ErrorInfo
  {
    public int err_no { get; set; }

    public string err_msg { get; set; }

    /// <summary>
    /// Used in log lines; a reply with err_no 903 and message "m" prints as "903 m".
    /// </summary>
    public override string ToString ()
    {
      return string.Format ("{0} {1}", err_no, err_msg);
    }
  }

  /// <summary>
  /// Re-reads url_root from Config on every access and removes one trailing slash, so every path
  /// appended below can begin with '/'. For example, "root/" and "root" both yield "root", while
  /// "root//" only loses its last slash. url_root must be non-empty, because its last character is
  /// read before any length test.
  /// </summary>
  string urlBase {
    get {
      string url = SingletonMonoBehaviour<Config>.Instance.configObject.url_root;
      if (url [url.Length - 1] == '/') {
        url = url.Remove (url.Length - 1);
      }
      return url;
    }
    set {
      _urlBase = value;
    }
  }

  void Awake ()
  {
    urlBase = SingletonMonoBehaviour<Config>.Instance.configObject.url_root;
  }

  #region URLの取得.



    /// <summary>
    /// Request body for GetUrlRoot; only version is serialized.
    /// </summary>
    public class UrlRoot {
      public string version { get; set; }
    }

    /// <summary>
    /// Reply of GetUrlRoot carrying url_prefix and the review value, both passed straight to the
    /// callback.
    /// </summary>
    public class UrlRoot_rv : ErrorInfo {
      public string url_prefix { get; set; }

      public int review { get; set; }
    }

    /// <summary>
    /// Unlike the other calls, this one builds its URL from a fixed host rather than urlBase. It
    /// passes the parsed reply to cb without checking err_no, so cb also receives error replies.
    /// Only a transport failure is routed to ManageServerError.
    /// </summary>
    public IEnumerator GetUrlRoot (
      UrlRoot param,
      GetUrlRoot_cb cb)
    {
      // The static flag stays raised across both retry attempts and the wait between them. It is a
      // single shared bool, so when two requests overlap, the first one to finish lowers it while
      // the other is still waiting.
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (param);
      var urlStr = "http://api.dev.game.example/app/boot/select_server?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      // This is the pattern every request uses. SendUrlWithRetry runs as a nested coroutine, and
      // its final yield is the WWW, so coroutine.Current holds that WWW once the nested coroutine
      // has finished. Any extra yield added after that final one would break this cast in every
      // caller.
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      // A null error means the last attempt finished at the HTTP level. The server's own err_no
      // inside the body is a separate check, and this method does not make it.
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("Post Succeeded ; result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<UrlRoot_rv> (errStr);
        cb (obj);
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

  #endregion
  #region 管理.



    /// <summary>
    /// Reply of GetVersionInfo; asset_version is parsed as a float.
    /// </summary>
    public class VersionInfo : ErrorInfo
    {
      public string appli_version { get; set; }

      public float asset_version { get; set; }
    }

    /// <summary>
    /// Sends the player id from m_playerData with platform fixed to 1 through PlatformParam. Like
    /// GetUrlRoot, it hands any parsed reply to callback regardless of err_no, and only a transport
    /// failure reaches ManageServerError.
    /// </summary>
    public IEnumerator GetVersionInfo (Action<VersionInfo> callback)
    {
      GameManager.corresponding = true;

      PlatformParam param = new PlatformParam (this.m_playerData.id);

      var paramStr = JsonConvert.SerializeObject (param);
      var urlStr = urlBase + "/version/get_version?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      yield return www;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("Post Succeeded ; result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<VersionInfo> (errStr);
        callback (obj);
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// Reply of RegisterNewPlayer; uuid reaches the callback only when err_no is 0.
    /// </summary>
    public class RegisterPlayer : ErrorInfo
    {
      public string uuid { get; set; }
    }

    /// <summary>
    /// Returns true when a reply must be rejected. It only checks URLs on the listed paths, and
    /// only when Config has crypto enabled; otherwise it returns false. For a listed path, the k
    /// cookie that came with the reply must equal the SHA-256 hash of the raw body after
    /// EncryptRJ256. A mismatch or a missing k cookie gives true.
    /// </summary>
    public static bool isErrorKValueFromServer (string url, string json, string cookie)
    {
      if (SingletonMonoBehaviour<Config>.Instance.configObject.is_not_crypto)
        return false;

      var kValueReqDict = new string[] {
        "/home/get_player_status",
        "/master/get_data",
        "/master/dt",
        "/master/get_dt",
      };

      // A listed path matches only when it is followed by '?' or '/' or ends the URL. For example,
      // "/master/dt?p=.." and ".../master/dt" match, but "/master/dtx?p=.." does not. The first
      // matching entry decides the result, so the remaining entries are not checked.
      foreach (var reqUrl in kValueReqDict) {
        if (url.IndexOf (reqUrl + "?") != -1
          || url.IndexOf (reqUrl + "/") != -1
          || url.EndsWith (reqUrl)
        ) {
          NotEditor.Debug.Log ("k値チェックが必要なURLです。url = " + reqUrl + " & " + url);

          // The cookie header is split on ';' and only a segment that starts exactly with "k=" is
          // used, so a segment written as " k=..." with a leading space is skipped. The text after
          // "k=" is URL-unescaped before the comparison.
          var cookieDatas = cookie.Split (';');
          foreach (var item in cookieDatas) {
            if (item.StartsWith ("k=")) {
              var kNet = item.Substring (2);
              kNet = Uri.UnescapeDataString(kNet);

              // The hash covers the JSON exactly as received. That is why GetPlayerStatus passes
              // its untouched body rather than the copy with nulls patched out, which would hash
              // differently.
              var kCalc = Pritevo.Crypto.CryptoForServer.Hash_SHA256 (json);
              kCalc = Pritevo.Crypto.CryptoForServer.EncryptRJ256 (kCalc);

              if (kNet != kCalc) {
                  NotEditor.Debug.Log ("k値が合致しません。");
                  return true;
              }

              NotEditor.Debug.Log ("k値が合致しました。");
              return false;
            }
          }

          // A matched URL whose cookie has no k= segment counts as a mismatch.
          return true;
        }
      }

      return false;
    }

  #endregion
  #region プレイヤーの取得.



    /// <summary>
    /// Base of most request bodies. Its id is the player id, and each subclass serializes it
    /// alongside its own fields.
    /// </summary>
    public class PlayerData
    {
      public int id { get; set; }
    }

    /// <summary>
    /// Request body for GetOmikujiDraw; id is the player id passed in.
    /// </summary>
    public class StOmikujiDraw
    {
      public StOmikujiDraw () {}

      public int id { get; set; }
    }

    /// <summary>
    /// is_already_draw_today is also set locally by GetOmikujiDraw when the reply's err_no is 903,
    /// so the flag can be true without the server sending it.
    /// </summary>
    public class StOmikujiDraw_rv : ErrorInfo
    {
      public StOmikujiDraw_rv () {}

      public int add_ralmerex { get; set; }
      public int ralmerex_free { get; set; }
      public bool is_already_draw_today { get; set; }
    }

    /// <summary>
    /// Rewrites an err_no 903 reply into err_no 0 with is_already_draw_today set, so the callback
    /// gets both outcomes as success. A null reply or any other non-zero code goes to
    /// DisplayErrorInfo and the callback does not run.
    /// </summary>
    public IEnumerator GetOmikujiDraw (int player_id, System.Action<StOmikujiDraw_rv> callback)
    {
      StOmikujiDraw omikujiDraw = new StOmikujiDraw ();
      omikujiDraw.id = player_id;

      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (omikujiDraw);
      var urlStr = urlBase + "/home/draw_ralmerex?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        var obj = JsonConvert.DeserializeObject<StOmikujiDraw_rv> (errStr);
        // The empty branch keeps a null reply out of the 903 rewrite; such a reply then fails the
        // check below and is shown as an error.
        if (obj == null) {
        } else if (obj.err_no == 903) {
          obj.err_no = 0;
          obj.is_already_draw_today = true;
        }

        if (obj != null && obj.err_no == 0) {
          callback (obj);
        } else {
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// Writes player_id into the shared m_playerData before sending it, so later calls that
    /// serialize m_playerData carry this id as well. The callback runs only when err_no is 0 and
    /// the k check passes. An err_no 0 reply whose k value does not match sends the game to the
    /// error screen through GameManager.GotoError.
    /// </summary>
    public IEnumerator GetPlayerStatus (int player_id, System.Action<StPlayerData_rv> callback)
    {
      this.m_playerData.id = player_id;

      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (this.m_playerData);
      var urlStr = urlBase + "/home/get_player_status?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        // Keeps the exact body text, because the k hash is computed over what the server sent; the
        // patched text below would not hash to the same value.
        var rawJson = errStr;
        // Each null is turned into a number so that Json.NET can fill these fields, since a JSON
        // null cannot go into an int field. The patterns include the opening quote, so
        // "\"item_id\":null" leaves armor_item_id alone, and "\"time\":null" leaves opened_time
        // and hyourou_time alone.
        errStr = errStr.Replace ("\"weapon_own_item_id\":null", "\"weapon_own_item_id\":0");
        errStr = errStr.Replace ("\"armor_own_item_id\":null", "\"armor_own_item_id\":0");
        errStr = errStr.Replace ("\"item_id\":null", "\"item_id\":0");
        errStr = errStr.Replace ("\"opened_time\":null", "\"opened_time\":0");
        errStr = errStr.Replace ("\"kouseki_rank\":null", "\"kouseki_rank\":0");
        // Plain time maps to -1 rather than 0, so a null here stays distinct from a real zero
        // after parsing.
        errStr = errStr.Replace ("\"time\":null", "\"time\":-1");
        var cookie = www.responseHeaders ["SET-COOKIE"];
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<StPlayerData_rv> (errStr);
        if (obj != null && obj.err_no == 0) {
          if (isErrorKValueFromServer (urlStr, rawJson, cookie)) {
            NotEditor.Debug.LogError ("k値が合致しない。");
            GameManager.GotoError ("\nユーザーデータが正しく取得できませんでした。\n通信環境の良い所でプレイしてください。", 0);
          } else {
            callback (obj);
          }
        } else {
          NotEditor.Debug.Log ("error " + obj);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// Player status fields shared by the full reply StPlayer and the upload body StPlayerData.
    /// Json.NET builds the object with this constructor and then sets only the keys present. As a
    /// result, is_able_kunigae "0" and unit_search_max 1 remain whenever a reply leaves those keys
    /// out.
    /// </summary>
    public class StPlayerBase
    {
      public StPlayerBase () {
        this.is_able_kunigae = "0";
        this.unit_search_max = 1;
      }

      public int id { get; set; }

      public string name { get; set; }

      public long exp { get; set; }

      public int ralmerex_pay { get; set; }

      public int ralmerex_free { get; set; }

      public int tokusei_point { get; set; }

      public int zeni { get; set; }

      public int hyourou { get; set; }

      public int hyourou_time { get; set; }

      public int hyourou_max { get; set; }

      public int shozoku_koku { get; set; }

      public int kouseki_point { get; set; }

      public int kouseki_rank { get; set; }

      public int quest_count { get; set; }

      public int sousaku_ticket { get; set; }

      public int sousaku_ticket_time { get; set; }

      public int rank_zenkoku { get; set; }

      public int rank_reigion { get; set; }

      public int rank_reigion_friend { get; set; }

      public int kassen_count { get; set; }

      public int win_count { get; set; }

      public int lose_count { get; set; }

      int _kassen_point;

      /// <summary>
      /// Both this setter and the kassen_ticket setter log every assignment, including the ones
      /// Json.NET makes while parsing, so each parsed player reply writes these two log lines.
      /// </summary>
      public int kassen_point {
        get {
          return this._kassen_point;
        }

        set {
          NotEditor.Debug.Log ("合戦ポイントを更新: " + value);
          this._kassen_point = value;
        }
      }

      int _kassen_ticket;

      public int kassen_ticket {
        get {
          return this._kassen_ticket;
        }

        set {
          NotEditor.Debug.Log ("合戦チケットを更新: " + value);
          this._kassen_ticket = value;
        }
      }

      public int unit_max { get; set; }

      public int prize_max { get; set; }

      public int buki_max { get; set; }

      public int bougu_max { get; set; }

      public int item_max { get; set; }

      public int unit_search_max { get; set; }

      public string is_able_kunigae { get; set; }

      public int leader_unit_id { get; set; }

      /// <summary>
      /// With NullValueHandling.Ignore, a JSON null leaves the field at its current value (0 on a
      /// new object) instead of failing on an int.
      /// </summary>
      [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
      public int armor_item_id;

      /// <summary>
      /// Resolves armor_item_id through MasterData on every read, so master data must be loaded
      /// before it is used. This getter has no JsonIgnore, so Json.NET also writes it whenever the
      /// object is serialized, as in SetPlayerStatus.
      /// </summary>
      public Pritevo.MasterDataManager.MdKigae kigae {
        get {
          return MasterData.kigae.forId (armor_item_id);
        }
      }
    }

    /// <summary>
    /// Full player record from GetPlayerStatus. Besides the base fields it carries the unit, item
    /// and sousaku lists and the challenge entry.
    /// </summary>
    public class StPlayer : StPlayerBase
    {
      public List<StUnit> unit_data;

      public List<StItem> item_data;

      public List<StSousaku> sousaku;

      public StChallenge challenge;

      public int agree_contract;
    }

    /// <summary>
    /// The constructor creates an empty StPlayer, so player_data is non-null even when the reply
    /// has no player_data key.
    /// </summary>
    public class StPlayerData_rv : ErrorInfo
    {
      public StPlayerData_rv () {
        player_data = new StPlayer ();
      }

      public StPlayer player_data { get; set; }
    }

    /// <summary>
    /// Upload body for SetPlayerStatus. player_data is typed as StPlayerBase but may hold an
    /// StPlayer, and Json.NET serializes the runtime type, so StPlayer fields go up too.
    /// </summary>
    public class StPlayerData : PlayerData
    {
      public StPlayerData () {
        player_data = new StPlayerBase();
      }

      public StPlayerBase player_data { get; set; }
    }

    public class SaveTakeoverData_rv : ErrorInfo
    {
      public string save_data { get; set; }
    }

    /// <summary>
    /// Request body for SaveTakeoverDataFunc; save_data travels in the escaped query string.
    /// </summary>
    public class SaveTakeoverData : PlayerData
    {
      public string save_data { get; set; }
    }

    public class GetTakeoverData_rv : ErrorInfo
    {
      public string save_data { get; set; }
    }

    public class GetTakeoverData : PlayerData
    {
      public string save_data { get; set; }
    }

    /// <summary>
    /// One owned item. The constructor's defaults of item_id 0 and is_curse and is_unknown "0" stay
    /// when a reply omits those keys. The two flags are strings, not bools.
    /// </summary>
    public class StItem
    {
      public StItem (int item_id = 0) {
        this.item_id = item_id;
        this.is_curse = "0";
        this.is_unknown = "0";
      }

      public int id { get; set; }

      public int item_id { get; set; }

      public int hosei { get; set; }

      public int item_num { get; set; }

      public string opened_time { get; set; }

      public string is_curse { get; set; }

      public string is_unknown { get; set; }

      public int msg_id { get; set; }

      /// <summary>
      /// Scans MasterData.item.data linearly on every read and gives null for an item_id that has
      /// no master entry. JsonIgnore keeps the lookup out of serialized requests such as
      /// StItemData.
      /// </summary>
      [JsonIgnore]
      public Pritevo.MasterDataManager.MdItem data {
        get {
          return MasterData.item.data.Find ((md) => md.id == this.item_id);
        }
      }

      /// <summary>
      /// Prints item_id, the master name and opened_time. For example, item_id 5 with no master
      /// entry and opened_time "100" prints "StItem[5:null, 100]".
      /// </summary>
      public override string ToString()
      {
        return
          string.Format (
            "StItem[{1}:{3}, {2}]",
            id,
            item_id,
            opened_time,
            data != null ? data.name : "null"
          );
      }
    }

    /// <summary>
    /// Groups a unit with its items in OpenItem_rv replies.
    /// </summary>
    public class StUnitItem
    {
      public StUnit own_unit;
      public StItem own_item;
      public StItem own_item_armor;
      public StItem[] own_items;
    }

    /// <summary>
    /// Body for AddItem and UpdateItem. The list starts empty, so an untouched object sends an
    /// empty item_data array, not null.
    /// </summary>
    public class StItemData : PlayerData
    {
      public StItemData () {
        this.item_data = new List<StItem> ();
      }

      public List<StItem> item_data { get; set; }
    }

    /// <summary>
    /// Body for RemoveItem. The ids in the list are also handed back to
    /// GameManager.ReceiveResult_RemoveItem after the server accepts the removal.
    /// </summary>
    public class StItemData_del : PlayerData
    {
      public StItemData_del () {
        this.del_item_id = new List<int> ();
      }

      public List<int> del_item_id { get; set; }
    }

  #endregion
  #region リザルトデータ取得.



    /// <summary>
    /// Request for both Kouseki ranking calls. Its kuni_id is copied into the reply by those calls.
    /// </summary>
    public class KousekiRanking : PlayerData
    {
      public int kuni_id { get; set; }
    }

    /// <summary>
    /// kuni_id is a plain field that GetKousekiRanking and GetKousekiWeeklyRanking overwrite with
    /// the requested value after parsing, whatever the reply held.
    /// </summary>
    public class KousekiRanking_rv : ErrorInfo
    {
      public StPlayer[] ranking { get; set; }

      public int my_rank { get; set; }

      public int kuni_id;
    }

    public class WarRanking_rv : ErrorInfo
    {
      public StPlayer[] rank { get; set; }

      public int myrank { get; set; }
    }

  #endregion
  #region ユーザーデータ取得.

    /// <summary>
    /// One owned unit. The constructor sets butai_no and butai_slot to empty strings, so they are
    /// never null unless a reply sends null for them.
    /// </summary>
    public class StUnit
    {
      public StUnit () {
        this.butai_no = string.Empty;
        this.butai_slot = string.Empty;
      }

      public int id { get; set; }

      public int player_id { get; set; }

      public int unit_id { get; set; }

      public int exp { get; set; }

      public int get_order { get; set; }

      int _friendly;

      /// <summary>
      /// Clamped on every assignment, including during parsing. For example, 1200 becomes 999 and
      /// -150 becomes -100.
      /// </summary>
      public int friendly {
        get {
          return this._friendly;
        }

        set {
          this._friendly = Mathf.Clamp (value, -100, 999);
        }
      }

      public int special_learn { get; set; }

      public int status { get; set; }

      public string butai_no { get; set; }

      public string butai_slot { get; set; }

      public int weapon_own_item_id  { get; set; }

      public int armor_own_item_id  { get; set; }

      public int power_attack_lv { get; set; }
      public int deathblow_lv { get; set; }

      /// <summary>
      /// Linear lookup of unit_id in the character master on each read; it gives null when there is
      /// no match and is kept out of JSON.
      /// </summary>
      [JsonIgnore]
      public Pritevo.MasterDataManager.MdCharacter data {
        get {
          return MasterData.character.data.Find ((md) => md.id == this.unit_id);
        }
      }

      /// <summary>
      /// Prints unit_id and the master name; a unit_id of 12 with no master entry prints
      /// "StUnit[12:null]".
      /// </summary>
      public override string ToString()
      {
        return
          string.Format (
            "StUnit[{1}:{2}]",
            id,
            unit_id,
            data != null ? data.name : "null"
          );
      }
    }

    public class StUnitData_rv : ErrorInfo
    {
      public StUnit[] unit_data { get; set; }
    }

    /// <summary>
    /// Body for AddGeneral and UpdateGeneral. The list starts empty, so an unfilled body sends an
    /// empty unit_data array.
    /// </summary>
    public class StUnitData : PlayerData
    {
      public StUnitData () {
        this.unit_data = new List<StUnit> ();
      }

      public List<StUnit> unit_data { get; set; }
    }

    /// <summary>
    /// Active search entry from the player record, held as public fields that Json.NET fills
    /// directly.
    /// </summary>
    public class StSousaku
    {
      public int id;

      public int own_unit_id;

      public int exp_time;

      public override string ToString()
      {
        return
          string.Format (
            "StSousaku[{0}, {1}, {2}]",
            id,
            own_unit_id,
            exp_time
          );
      }
    }

    public class StChallenge
    {
      public int id;

      public int group_id;

      public int expire_limit;

      public int score;

      public int time;

      /// <summary>
      /// The values go to string.Format as one object array that fills the four placeholders; time
      /// is not printed.
      /// </summary>
      public override string ToString ()
      {
        return string.Format ("StChallenge[{0}, {1}, {2}, {3}]",
          new object[] { id, group_id, expire_limit, score });
      }
    }

    public class StEventInfo
    {
      public string info_string { get; set; }
    }

    /// <summary>
    /// A purchasable currency bundle listed by GetProductList.
    /// </summary>
    public class StMoneyProduct
    {
      public StMoneyProduct () {
      }

      public int id { get; set; }

      public int kinka { get; set; }

      public int zeni { get; set; }

      public int price { get; set; }
    }

    public class ProductList : ErrorInfo
    {
      public StMoneyProduct[] money_list { get; set; }
    }

    /// <summary>
    /// Purchase request. PurchaseProductFunc sets platform to 1 before sending, so any value a
    /// caller puts there is replaced.
    /// </summary>
    public class PurchaseProduct : PlayerData
    {
      public int shop_item_id { get; set; }

      public string product_id { get; set; }

      public int platform;
      public string receipt { get; set; }
      public string signature { get; set; }
    }

    /// <summary>
    /// Reply of PurchaseProductFunc. ralmerex_pay is a field while the others are properties;
    /// Json.NET fills both.
    /// </summary>
    public class PurchaseProduct_rv : ErrorInfo
    {
      public int got_ralmerex_pay { get; set; }
      public int ralmerex_pay;

      public int price_kinka { get; set; }

      public int got_zeni { get; set; }

      public int price_zeni { get; set; }
    }

  #endregion
  #region ログイン.

    /// <summary>
    /// Login reply. login_news_info starts as an empty list, so it stays non-null when the reply
    /// has no such key.
    /// </summary>
    public class LoginInfo : ErrorInfo
    {
      public string version_name;

      public int item_id;
      public int item_num;
      public int own_item_id;

      public int next_item_id;
      public int next_item_num;

      public List<string> login_news_info = new List<string> ();

      public bool is_holiday;
      public int special;
    }

    /// <summary>
    /// A story entry. It reuses QuestEnable's four-character clear flags and adds story_id.
    /// </summary>
    public class StoryEnable : QuestEnable
    {
      public int story_id;
    }

    /// <summary>
    /// Clear state of one quest as a four-character flag string, with the positions read in the
    /// order quest, mission 1, mission 2 and mission 3.
    /// </summary>
    public class QuestEnable
    {
      public int quest_id;

      string _clear;

      public string clear {
        get {
          // Pads the stored value on the right with '0' to at least four characters, so the index
          // reads below always stay in range. For example, null gives "0000", "1" gives "1000",
          // and "1011" is returned unchanged.
          var s = (this._clear ?? string.Empty).PadRight (4, '0');
          return s;
        }
        set {
          this._clear =  value;
        }
      }

      //登録されていないシナリオかどうか
      public bool isNew {
        get {
          // Tests the raw value before padding, so null and "" count as new while "0000" does not.
          return string.IsNullOrEmpty (this._clear);
        }
      }

      //クエストクリアのフラグをみる
      public bool isQuestCleared {
        get {
          // Any character other than '0' counts as cleared here, so a '2' is true.
          // ScenarioClearInfo_rv accepts only '1'.
          var c = this.clear [0];
          return c != '0';
        }
      }

      //ミッション1クリアのフラグをみる
      public bool isMission1Cleared {
        get {
          var c = this.clear [1];
          return c != '0';
        }
      }

      //ミッション2クリアのフラグをみる
      public bool isMission2Cleared {
        get {
          var c = this.clear [2];
          return c != '0';
        }
      }

      //ミッション3クリアのフラグをみる
      public bool isMission3Cleared {
        get {
          var c = this.clear [3];
          return c != '0';
        }
      }

      //第二報酬をとったかどうか
      public int reward2nd {
        get {
          // Parses the fourth flag character as a digit, which is the same character
          // isMission3Cleared reads. For example, "1102" gives 2 and "1" gives 0 through padding.
          // A non-digit character makes int.Parse throw FormatException.
          return int.Parse (this.clear [3].ToString ());
        }
      }
    }

    /// <summary>
    /// Subjugation progress for a quest, listed in ScenarioStatus.
    /// </summary>
    public class StToubatsu
    {
      public int quest_id;

      public int toubatsu_point;

      public int toubatsu_expire_limit;

      public override string ToString ()
      {
        return string.Format ("StToubatsu[{0}, {1}, {2}]",
          quest_id, toubatsu_point, toubatsu_expire_limit);
      }
    }

    /// <summary>
    /// Reply of GetScenarioStatus. GetScenarioStatus also stores story_enable in StoryEnableList
    /// before the callback runs.
    /// </summary>
    public class ScenarioStatus : ErrorInfo
    {
      public List<QuestEnable> quest_enable;

      public List<StoryEnable> story_enable;

      public List<StToubatsu> toubatsu;

      //半減期
      public bool half_hyourou;

      // 宝箱散り率
      public int takarabako_bairitsu;
    }

    public class ScenarioStartTime : PlayerData
    {
      public ScenarioStartTime () {}

      public int quest_id { get; set; }
    }

  #endregion
  #region ユーザー同士のやり取り.

    /// <summary>
    /// Opponent data for matching; leader identifies the lead unit among unit.
    /// </summary>
    [System.Serializable]
    public class MatchingInfo : ErrorInfo
    {
      public StPlayer matching_player { get; set; }

      public StUnit[] unit { get; set; }

      public int leader { get; set; }
    }

    public class EvaluateUnit : PlayerData
    {
      public StUnit[] unit { get; set; }
    }

    public class EvaluateUnit_rv : ErrorInfo
    {
      public int value { get; set; }
    }

    public class TeamInfo : PlayerData
    {
      public StUnit[] unit { get; set; }

      public int leader { get; set; }
    }

    /// <summary>
    /// Friend or other-player summary. player_rank and leader_lv are computed from exp and
    /// leader_exp by PlayerOutgame.GetLevel and are kept out of JSON.
    /// </summary>
    public class StFriend
    {
      public int player_id { get; set; }

      public string name { get; set; }

      public long exp { get; set; }

      public int shozoku_koku { get; set; }

      public int kassen_point { get; set; }

      public int rank_zenkoku { get; set; }

      /// <summary>
      /// A JSON null leaves leader_exp at 0, and leader_lv then reports the level for 0 experience.
      /// </summary>
      [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
      public long leader_exp;

      public int leader_unit_id { get; set; }

      [JsonIgnore]
      public int player_rank {
        get {
          return PlayerOutgame.GetLevel (this.exp);
        }
      }

      [JsonIgnore]
      public int leader_lv {
        get {
          return PlayerOutgame.GetLevel (this.leader_exp);
        }
      }

      [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
      public int armor_item_id;

      /// <summary>
      /// Master lookup by armor_item_id on each read, like StPlayerBase.kigae; it needs master data
      /// to be loaded.
      /// </summary>
      public Pritevo.MasterDataManager.MdKigae kigae {
        get {
          return MasterData.kigae.forId (armor_item_id);
        }
      }

      public override string ToString ()
      {
        return string.Format ("StFriend[{0}:{1}, {2}, {3}]",
          this.player_id, this.name, this.leader_unit_id, this.armor_item_id);
      }
    }

    /// <summary>
    /// The constructor creates an empty StFriend, so friend_data stays non-null when the reply
    /// omits it.
    /// </summary>
    public class StFriendData : ErrorInfo
    {
      public StFriend friend_data { get; set; }

      public StFriendData () {
        this.friend_data = new StFriend ();
      }
    }

    /// <summary>
    /// Reply of SearchPlayer. player starts as an empty StFriend, so callbacks see a non-null
    /// object even for the error codes that SearchPlayer lets through.
    /// </summary>
    public class StFriendPlayer_rv : ErrorInfo
    {
      public StFriend player;

      public StFriendPlayer_rv() {
        this.player = new StFriend ();
      }
    }

    /// <summary>
    /// Reply of GetFriendInfo with four friend lists, each null when its key is missing.
    /// </summary>
    public class FriendInfo : ErrorInfo
    {
      public StFriend[] friend_to { get; set; }

      public StFriend[] friend_from { get; set; }

      public StFriend[] friend_now { get; set; }

      public StFriend[] friend_future { get; set; }
    }

    /// <summary>
    /// Request for SearchPlayer, SendFriendRequest and RemoveFriendRequest. player_id is the other
    /// player, while the inherited id is the caller.
    /// </summary>
    public class FriendRequest_send : PlayerData
    {
      public int player_id { get; set; }

      public int debug { get; set; }
    }

    /// <summary>
    /// Request for ManageFriendRequest. agree is sent as given, with no client-side limit on its
    /// value.
    /// </summary>
    public class FriendRequest_manage : PlayerData
    {
      public int player_id { get; set; }

      public int agree { get; set; }
    }

    public class SearchDone : PlayerData
    {
      public int s_id { get; set; }
    }

    /// <summary>
    /// Reply of CheckSearchDone. hikyo_exp_time and own_item_id are fields, while the other members
    /// are properties.
    /// </summary>
    public class SearchDone_rv : ErrorInfo
    {
      public int unit_id { get; set; }

      public int sousaku_id { get; set; }

      public int zeni { get; set; }

      public int exp { get; set; }

      public int item_id { get; set; }

      public int hikyo_exp_time;

      public int quest_id { get; set; }

      public int own_item_id;
    }

  #endregion
  #region バナー取得.

    public class bannerInfo
    {
      public string banner_name;
    }

    public class Banner_rv : ErrorInfo
    {
      public bannerInfo[] banners;
    }

  #endregion
  #region 御年玉交換.

    /// <summary>
    /// One exchange entry. need_g and need_s are the gold and silver counts that exchangedStatus
    /// reports.
    /// </summary>
    public class OtoshidamaInfo
    {
      public OtoshidamaInfo () {}

      public int id { get; set; }

      public int item_id { get; set; }

      public int need_g { get; set; }

      public int need_s { get; set; }
    }

    public class OtoshidamaInfo_rv : ErrorInfo
    {
      public OtoshidamaInfo[] list;
    }

  #endregion
  #region その他.



    public class SetPlayerName : PlayerData {
      public string name { get; set; }
    }

    /// <summary>
    /// Request for CreateIdFromUuid; id keeps its default 0 unless the caller sets it.
    /// </summary>
    public class UuidToId : PlayerData
    {
      public UuidToId (string uuid)
      {
        this.uuid = uuid;
      }

      public string uuid { get; set; }
    }

    /// <summary>
    /// id and key become the crypto player id and key inside CreateIdFromUuid, and only for an
    /// err_no 0 reply.
    /// </summary>
    public class UuidToId_rv : ErrorInfo
    {
      public int id { get; set; }

      public string key { get; set; }

      public int add { get; set; }
    }

    /// <summary>
    /// Request for GetKishuhenCode. The constructor fills the inherited id and the os value.
    /// </summary>
    public class KishuhenCode : PlayerData
    {
      public KishuhenCode (int id, int _os)
      {
        this.id = id;
        this.os = _os;
      }

      public int os { get; set; }
    }

    public class KishuhenCode_rv : ErrorInfo
    {
      public string password { get; set; }
    }

    /// <summary>
    /// Request for GetKishuhenPlayername. password is a public field, so Json.NET serializes it
    /// together with os and id.
    /// </summary>
    public class KishuhenPlayername : PlayerData
    {
      public KishuhenPlayername (int id, int _os, string _password)
      {
        this.id = id;
        this.os = _os;
        this.password = _password;
      }

      public string password;

      public int os { get; set; }
    }

    public class KishuhenPlayername_rv : ErrorInfo
    {
      public string name { get; set; }
    }

    /// <summary>
    /// Request for GetKishuhenJikkou, built the same way as KishuhenPlayername.
    /// </summary>
    public class KishuhenJikkou : PlayerData
    {
      public KishuhenJikkou (int id, int _os, string _password)
      {
        this.id = id;
        this.os = _os;
        this.password = _password;
      }

      public string password;

      public int os { get; set; }
    }

    public class KishuhenJikkou_rv : ErrorInfo
    {
      public string playerName { get; set; }
    }


    /// <summary>
    /// Takes the player id from GetPlayerID.Instance when that instance exists; otherwise id stays
    /// 0.
    /// </summary>
    public class Continue : PlayerData
    {
      public Continue ()
      {
        if (GetPlayerID.Instance != null) {
          this.id = GetPlayerID.Instance.id;
        }
      }

      public string password;

      public int os { get; set; }
    }

    public class Continue_rv : ErrorInfo
    {
      public string name { get; set; }
    }

    /// <summary>
    /// Body for AddLog. log holds raw reply text from a failed or unparseable call.
    /// </summary>
    public class AddLogParam : PlayerData
    {
      public string log;
    }

    public class GachaItem : PlayerData
    {
      public int gacha_id { get; set; }
    }

    /// <summary>
    /// One result of a multi-draw, with the new unit or item records it produced.
    /// </summary>
    public class StGachaItem
    {
      public StItem item;
      public StUnit own_unit;
      public StItem own_item;
      public StItem own_item_armor;
    }

    /// <summary>
    /// Reply of GachaItemFunc. Single draws use item and the own_* fields, while multi-draws use
    /// items; the currency fields carry the balances after the draw.
    /// </summary>
    public class GachaItem_rv : ErrorInfo
    {
      public StItem item;
      public StGachaItem[] items;
      public int zeni;
      public int ralmerex_pay;
      public int ralmerex_free;
      public StUnit own_unit;
      public StItem own_item;
      public StItem own_item_armor;
      public StItem own_item_present;
    }

    /// <summary>
    /// Gacha definition from GetGachaList. The two flags below test for exactly 1, so any other
    /// value reads as false.
    /// </summary>
    public class StGacha
    {
      public int id;
      public string name;
      public int table_id;
      public int gacha_type;
      public int use_tuto;
      public int category;
      public int need_material;
      public int need_qty;
      public int need_zeni;
      public string tobirae_image;
      public string kaishi_nichiji;
      public string shuuryou_nichiji;
      public string gacha_tit;
      public string gacha_info;

      [JsonIgnore]
      public bool isRalmerex { get { return this.gacha_type == 1; } }

      [JsonIgnore]
      public bool isTutorial { get { return this.use_tuto == 1; } }
    }

    public class GachaList : ErrorInfo
    {
      public List<StGacha> gachas;
    }

    public class OnedariStatusParam : PlayerData
    {
      public int unit_id;
    }

    /// <summary>
    /// Reply of GetOnedariCleared. cleared_id is the highest cleared id and is not part of the
    /// JSON.
    /// </summary>
    public class OnedariStatus : ErrorInfo
    {
      public List<int> onedari_ids;

      [JsonIgnore]
      public int cleared_id {
        get {
          // For example, a null or empty onedari_ids gives 0, and [3, 7, 5] gives 7.
          if (this.onedari_ids == null || this.onedari_ids.Count == 0) {
            return 0;
          }
          return this.onedari_ids.Max ();
        }
      }

      public int done_today;

      public override string ToString ()
      {
        return string.Format("OnedariStatus[{0}, {1}]", cleared_id, done_today);
      }
    }

    public class OnedariClearParam : PlayerData
    {
      public int onedari_id;

      public int use_ralmerex;
    }

    public class OnedariClear : ErrorInfo
    {
      public int used_ralmerex_num;

      public int ralmerex_free;
      public int ralmerex_pay;

      public List<int> used_own_item_ids;

      public int add_ralmerex;
      public int add_zeni;
      public int zeni;

      public List<StItem> own_items;

      /// <summary>
      /// Prints the free and paid balances summed into one number; the lists print as their type
      /// names, not their contents.
      /// </summary>
      public override string ToString ()
      {
        return string.Format("OnedariClear[{0}, {1}, ralmerex={2} ({3}), zeni={4} ({5}), {6}, {7}:{8}]",
          used_ralmerex_num, used_own_item_ids, ralmerex_free + ralmerex_pay, add_ralmerex, zeni, add_zeni, own_items,
          err_no, err_msg);
      }
    }

    /// <summary>
    /// Quest result body sent to InformScenarioClear, with the four clear flags packed into the
    /// clear string.
    /// </summary>
    public class ScenarioClearInfo : PlayerData
    {
      public int quest_id { get; set; }

      public string clear { get; set; }

      public int hyourou_max { get; set; }

      public int total_damage;

      public int bonus_busho;

      public void setClear (bool quest_cleared, bool mission1_cleared, bool mission2_cleared, bool mission3_cleared)
      {
        // For example, (true, false, true, false) gives "1010". This is the same position order
        // that QuestEnable and ScenarioClearInfo_rv read back.
        this.clear = (
          (quest_cleared ? 1 : 0).ToString ()
          + (mission1_cleared ? 1 : 0).ToString ()
          + (mission2_cleared ? 1 : 0).ToString ()
          + (mission3_cleared ? 1 : 0).ToString ()
        );
      }
    }

    /// <summary>
    /// Reward granted for one mission. Any of the object fields may be null when that kind of
    /// reward was not given.
    /// </summary>
    public class MissionRewardData
    {
      public int add_zeni;

      public int add_ralmerex;

      public StUnit own_unit;

      public StItem own_item;

      public StItem own_item_weapon;

      public StItem own_item_armor;

      public override string ToString ()
      {
        return string.Format ("MissionRewardData[{0}, {1}, {2}, {3}, {4}, {5}]",
          add_zeni, add_ralmerex, own_unit, own_item, own_item_weapon, own_item_armor);
      }
    }

    /// <summary>
    /// Score reward entry; only add_zeni, add_ralmerex and own_item are carried.
    /// </summary>
    public class ScoreRewardData
    {
      public int add_zeni;

      public int add_ralmerex;

      public StItem own_item;

      public override string ToString ()
      {
        return string.Format ("ScoreRewardData[{0}, {1}, {2}]",
          add_zeni, add_ralmerex, own_item);
      }
    }

    /// <summary>
    /// Reply of InformScenarioClear and InformScenarioClear2. It holds balances after the clear
    /// (hyourou, exp, zeni and so on) and the deltas (add_*), plus the mission rewards.
    /// </summary>
    public class ScenarioClearInfo_rv : ErrorInfo
    {
      public int quest_id;
      public int hyourou;
      public int next_hyourou_time;
      public long exp;
      public int zeni;
      public int ralmerex_free;
      public int kouseki_point;
      public int toubatsu_point;
      public int bonus_point;
      public long add_exp;
      public int add_zeni;
      public int add_ralmerex;
      public int add_kouseki_point;
      public int add_toubatsu_point;

      public string clear;

      private string safeClear {
        get {
          return string.IsNullOrEmpty (this.clear) ? "0000" : this.clear;
        }
      }

      //クエストがクリアされているかどうか
      public bool isQuestCleared {
        get {
          // Only '1' counts as cleared here, unlike QuestEnable. A null or empty clear returns
          // false with a warning. A non-empty string that is shorter than the position read throws
          // IndexOutOfRangeException.
          if (string.IsNullOrEmpty (this.clear)) { // エラー対策
            NotEditor.Debug.LogWarning ("ミッションクリア済みフラグ文字列が空");
            return false;
          }
          var c = this.clear [0];
          return c == '1';
        }
      }

      //ミッション1がクリアされているかどうか
      public bool isMission1Cleared {
        get {
          if (string.IsNullOrEmpty (this.clear)) { // エラー対策
            NotEditor.Debug.LogWarning ("ミッションクリア済みフラグ文字列が空");
            return false;
          }
          var c = this.clear [1];
          return c == '1';
        }
      }

      //ミッション2がクリアされているかどうか
      public bool isMission2Cleared {
        get {
          if (string.IsNullOrEmpty (this.clear)) { // エラー対策
            NotEditor.Debug.LogWarning ("ミッションクリア済みフラグ文字列が空");
            return false;
          }
          var c = this.clear [2];
          return c == '1';
        }
      }

      //ミッション3がクリアされているかどうか
      public bool isMission3Cleared {
        get {
          if (string.IsNullOrEmpty (this.clear)) { // エラー対策
            NotEditor.Debug.LogWarning ("ミッションクリア済みフラグ文字列が空");
            return false;
          }
          var c = this.clear [3];
          return c == '1';
        }
      }

      public int next_quest_id;

      public MissionRewardData mission1;

      public MissionRewardData mission2;

      public MissionRewardData mission3;

      public int score;

      public int rank;

      public List<ScoreRewardData> rewards;
    }

    /// <summary>
    /// Time-attack variant of the quest result. InformScenarioClear takes an object parameter, so
    /// this subclass is serialized with its time field.
    /// </summary>
    public class ScenarioClearTimeAttackInfo : ScenarioClearInfo
    {
      public ScenarioClearTimeAttackInfo () {}

      public int time;
    }

    /// <summary>
    /// Story result body for InformStoryClear; setClear packs the flags exactly as in
    /// ScenarioClearInfo.
    /// </summary>
    public class StoryClearInfo : PlayerData
    {
      public int story_id { get; set; }

      public string clear { get; set; }

      public int hyourou_max { get; set; }

      public int total_damage;

      public int bonus_busho;

      public void setClear (bool quest_cleared, bool mission1_cleared, bool mission2_cleared, bool mission3_cleared)
      {
        this.clear = (
          (quest_cleared ? 1 : 0).ToString ()
          + (mission1_cleared ? 1 : 0).ToString ()
          + (mission2_cleared ? 1 : 0).ToString ()
          + (mission3_cleared ? 1 : 0).ToString ()
        );
      }
    }

    /// <summary>
    /// Reply of InformStoryClear, with the same flag rules as ScenarioClearInfo_rv: only '1'
    /// counts, and an empty string reads as false.
    /// </summary>
    public class StoryClearInfo_rv : ErrorInfo
    {
      public int story_id;
      public int hyourou;
      public int next_hyourou_time;
      public long exp;
      public int zeni;
      public int ralmerex_free;
      public int kouseki_point;
      public int toubatsu_point;
      public int bonus_point;
      public long add_exp;
      public int add_zeni;
      public int add_ralmerex;
      public int add_kouseki_point;
      public int add_toubatsu_point;

      public string clear;

      private string safeClear {
        get {
          return string.IsNullOrEmpty (this.clear) ? "0000" : this.clear;
        }
      }

      //クエストがクリアされているかどうか
      public bool isQuestCleared {
        get {
          if (string.IsNullOrEmpty (this.clear)) { // エラー対策
            NotEditor.Debug.LogWarning ("ミッションクリア済みフラグ文字列が空");
            return false;
          }
          var c = this.clear [0];
          return c == '1';
        }
      }

      //ミッション1がクリアされているかどうか
      public bool isMission1Cleared {
        get {
          if (string.IsNullOrEmpty (this.clear)) { // エラー対策
            NotEditor.Debug.LogWarning ("ミッションクリア済みフラグ文字列が空");
            return false;
          }
          var c = this.clear [1];
          return c == '1';
        }
      }

      //ミッション2がクリアされているかどうか
      public bool isMission2Cleared {
        get {
          if (string.IsNullOrEmpty (this.clear)) { // エラー対策
            NotEditor.Debug.LogWarning ("ミッションクリア済みフラグ文字列が空");
            return false;
          }
          var c = this.clear [2];
          return c == '1';
        }
      }

      //ミッション3がクリアされているかどうか
      public bool isMission3Cleared {
        get {
          if (string.IsNullOrEmpty (this.clear)) { // エラー対策
            NotEditor.Debug.LogWarning ("ミッションクリア済みフラグ文字列が空");
            return false;
          }
          var c = this.clear [3];
          return c == '1';
        }
      }

      public int next_quest_id;

      public MissionRewardData mission1;

      public MissionRewardData mission2;

      public MissionRewardData mission3;

      public int score;

      public int rank;

      public List<ScoreRewardData> rewards;
    }

    /// <summary>
    /// Request for EstimateItemFunc. own_item_ids starts empty, and price is sent as set by the
    /// caller.
    /// </summary>
    public class EstimateItem : PlayerData
    {
      public EstimateItem () {
        this.own_item_ids = new List<int> ();
      }

      public List<int> own_item_ids { get; set; }

      public int price { get; set; }
    }

    public class EstimateItem_rv : ErrorInfo
    {
      public StItem[] items { get; set; }
    }

    /// <summary>
    /// Request for SellItemFunc, which ConvItemFunc also uses as its body.
    /// </summary>
    public class SellItem : PlayerData
    {
      public SellItem () {
        this.own_item_ids = new List<int> ();
      }

      public List<int> own_item_ids { get; set; }
    }

    public class SellItem_rv : ErrorInfo
    {
      public int zeni { get; set; }
    }

    /// <summary>
    /// Reply of ConvItemFunc, with the gained points and the new total.
    /// </summary>
    public class ConvItem_rv : ErrorInfo
    {
      public int add_tokusei_p { get; set; }
      public int tokusei_point { get; set; }
    }

    public class ExtendItemSlot_rv : ErrorInfo
    {
      public int slot { get; set; }
    }

    public class ExtendUnitSlot_rv : ErrorInfo
    {
      public int slot { get; set; }
    }

    public class ChargeStamina_rv : ErrorInfo
    {
      public int hyourou { get; set; }
    }

    public class ExtendSearchSlot_rv : ErrorInfo
    {
      public int slot { get; set; }
    }

    public class ChargeSearchTicket_rv : ErrorInfo
    {
      public int sousaku_ticket { get; set; }
    }

    public class ChargeWarTicket_rv : ErrorInfo
    {
      public int kassen_ticket { get; set; }
    }

    /// <summary>
    /// Request for GetAllTreasureFunc. item_ids starts empty.
    /// </summary>
    public class GetAllTreasure : PlayerData
    {
      public GetAllTreasure () {
        this.item_ids = new List<int> ();
      }

      public List<int> item_ids { get; set; }
    }

    public class GetAllTreasure_rv : ErrorInfo
    {
      public StItem[] items { get; set; }
    }

    public class StItemData_rv : ErrorInfo
    {
      public StItem[] item_data { get; set; }
    }

    public class UseItem : PlayerData
    {
      public int own_unit_id { get; set; }

      public int own_item_id { get; set; }
    }

    /// <summary>
    /// Reply of UseItemFunc. bushou is the updated unit and item the resulting item; each may be
    /// null for the error codes that are let through.
    /// </summary>
    public class UseItem_rv : ErrorInfo
    {
      public StUnit bushou { get; set; }

      public int used_own_item_id { get; set; }

      public StItem item { get; set; }
    }

    /// <summary>
    /// Request for UseMultiItemFunc. own_item_ids is a field initialized to an empty list.
    /// </summary>
    public class UseMultiItems : PlayerData
    {
      public int own_unit_id { get; set; }

      public List<int> own_item_ids = new List<int>();
    }

    public class UseMultiItems_rv : ErrorInfo
    {
      public StUnit bushou { get; set; }

      public int[] used_own_item_ids { get; set; }

      public StItem item { get; set; }
      public StItem item_armor { get; set; }
      public StItem item_weapon { get; set; }
    }

    /// <summary>
    /// Request for BreakCurseFunc. Both id lists start empty, so an unused list is sent as [].
    /// </summary>
    public class BreakCurse : PlayerData
    {
      public BreakCurse () {
        this.own_unit_ids = new List<int>();
        this.own_item_ids = new List<int>();
      }

      public List<int> own_unit_ids { get; set; }

      public List<int> own_item_ids { get; set; }
    }

    public class BreakCurse_rv : ErrorInfo
    {
      public StUnit[] bushous { get; set; }
    }

    /// <summary>
    /// Request for AddLevel. target is sent as given.
    /// </summary>
    public class AddLevelParam : PlayerData
    {
      public int own_unit_id;

      public int target;
    }

    public class AddLevelResponse : ErrorInfo
    {
      public int power_attack_lv;

      public int deathblow_lv;

      public int tokusei_point;
    }

    /// <summary>
    /// Request for OpenItemFunc. own_item_ids is not initialized here, so it is serialized as null
    /// unless the caller assigns a list.
    /// </summary>
    public class OpenItem : PlayerData
    {
      public OpenItem () {
      }

      public List<int> own_item_ids { get; set; }
    }

    public class OpenItem_rv : ErrorInfo
    {
      public StItem[] own_items;
      public StUnitItem[] own_units;
    }

    /// <summary>
    /// One row of the crop ranking.
    /// </summary>
    public class StRank
    {
      public int id;
      public int point;
      public int rank;
      public int tokuten1;
      public int tokuten2;
      public int tokuten3;
      public int player_num;
    }

    public class CropRanking_rv : ErrorInfo
    {
      public StRank[] ranking { get; set; }
    }
  #endregion


  /// <summary>
  /// Body that adds a platform value to the player id; the constructor always sets platform to 1.
  /// </summary>
  private class PlatformParam : PlayerData
  {
    public int platform;

    public PlatformParam (int player_id) {
      this.id = player_id;
      this.platform = 1;
    }
  }

  #region プレイヤー情報の送受信

    /// <summary>
    /// Clears item_data and unit_data on the object the caller passed in, not on a copy, so the
    /// caller's StPlayer has null lists afterwards. Json.NET writes the runtime StPlayer, so
    /// without this the full lists would be uploaded. The overload then waits for the upload with
    /// the "default" situation.
    /// </summary>
    [Obsolete ("自由に書き換え可能で危険なため廃止予定")]
    public IEnumerator SetPlayerStatus (StPlayer stPlayer)
    {
      var data = new StPlayerData ();
      data.id = this.m_playerData.id;
      stPlayer.item_data = null;
      stPlayer.unit_data = null;
      data.player_data = stPlayer;
      yield return StartCoroutine (SetPlayerStatus (data, "default"));
    }

    /// <summary>
    /// With situationStr "newPlayer", the id inside player_data is copied into m_playerData and
    /// into the outer id, so the calls that follow use the new player's id. There is no callback:
    /// success is only logged, and a non-zero err_no goes to DisplayErrorInfo.
    /// </summary>
    public IEnumerator SetPlayerStatus (StPlayerData stPlayerData, string situationStr = "default")
    {
      GameManager.corresponding = true;

      if (situationStr == "newPlayer") {
        this.m_playerData.id = stPlayerData.player_data.id;
        stPlayerData.id = this.m_playerData.id;
      }

      var paramStr = JsonConvert.SerializeObject (stPlayerData);
      var urlStr = urlBase + "/home/set_player_status?p=" + jsonToEscapedParam.correct (paramStr);
      // Every '+' left in the URL after escaping is replaced with "%20".
      urlStr = urlStr.Replace ("+", "%20");
      var form = new WWWForm ();
      form.AddField ("p", paramStr);
      form.AddField ("k", jsonToEscapedParam.getEncryptedStr (paramStr));
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<ErrorInfo> (errStr);
        if (obj.err_no == 0) {
          NotEditor.Debug.Log ("正常終了 : " + urlStr);
        } else {
          NotEditor.Debug.Log ("error " + obj.err_no + " : " + obj.err_msg);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// No callback is invoked; success is only logged.
    /// </summary>
    public IEnumerator SetPlayerNameFunc (SetPlayerName setPlayerName)
    {
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (setPlayerName);
      var urlStr = urlBase + "/player/set_player_name?p=" + jsonToEscapedParam.correct (paramStr);
      // Any ASCII space or ideographic space (U+3000) that is still in the URL becomes "%20", so a
      // name typed with a full-width space arrives with an ordinary space.
      urlStr = urlStr.Replace (" ", "%20");
      urlStr = urlStr.Replace ("\u3000", "%20");
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<ErrorInfo> (errStr);
        if (obj.err_no == 0) {
          NotEditor.Debug.Log ("正常終了 : " + urlStr);
        } else {
          NotEditor.Debug.Log ("error " + obj.err_no + " : " + obj.err_msg);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// Sends m_playerData as it currently is, which means id 0 unless an earlier call set it. The
    /// callback receives the uuid only for err_no 0.
    /// </summary>
    public IEnumerator RegisterNewPlayer (Action<RegisterPlayer> callback)
    {
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (this.m_playerData);
      var urlStr = urlBase + "/user/regist_new_user?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<RegisterPlayer> (errStr);
        if (obj != null && obj.err_no == 0) {
          callback (obj);
        } else {
          NotEditor.Debug.Log ("error: " + obj);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// Exchanges a uuid for a player id over https, whatever scheme urlBase uses. err_no 0, 800 and
    /// 902 all reach callback. Unparseable replies and failed transports are first sent to AddLog,
    /// and only then is the error displayed.
    /// </summary>
    public IEnumerator CreateIdFromUuid (UuidToId param, Action<UuidToId_rv> callback, bool isDisablePrmKey = false)
    {
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (param);
      var urlStr = urlBase.Replace ("http://", "https://") + "/user/get_player_id?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null && www.bytes != null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = TryParseJson.parse<UuidToId_rv> (errStr);
        if (obj != null && (obj.err_no == 0 || obj.err_no == 800 || obj.err_no == 902)) {
          callback (obj);
          // callback runs first. After it, for err_no 0 only, with isDisablePrmKey false and
          // crypto on, the key and player id are installed and the master data is loaded inside
          // this coroutine. The callback therefore runs before the key exists, while a caller that
          // waits on this coroutine resumes only after LoadData finishes.
          if (!isDisablePrmKey && obj.err_no == 0 && !SingletonMonoBehaviour<Config>.Instance.configObject.is_not_crypto) {
            Pritevo.Crypto.CryptoForServer.prm_key = obj.key;
            Pritevo.Crypto.CryptoForServer.player_id = obj.id;
            NotEditor.Debug.Log ("キーを設定しました。");
            yield return StartCoroutine (SingletonMonoBehaviour<MasterData>.Instance.LoadData ());
          }
        } else {
          NotEditor.Debug.Log ("error: " + obj);
          // Only a reply that could not be parsed is forwarded to the log endpoint; parsed error
          // replies are not logged. AddLog completes before DisplayErrorInfo runs.
          if (obj == null) {
            var logParam = new AddLogParam ();
            logParam.id = this.m_playerData.id;
            logParam.log = errStr;
            yield return StartCoroutine (AddLog (logParam));
          }
          if (gm != null) {
            gm.DisplayErrorInfo (www);
          }
        }
      } else {
        // On a transport failure, any body that arrived is logged first, and ManageServerError
        // then reports the error.
        if (www.bytes != null) {
          var logParam = new AddLogParam ();
          logParam.id = this.m_playerData.id;
          logParam.log = www.text;
          yield return StartCoroutine (AddLog (logParam));
        }
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// err_no 0 and 800 both reach callback, so callers must check err_no before reading password.
    /// </summary>
    public IEnumerator GetKishuhenCode (KishuhenCode param, Action<KishuhenCode_rv> callback)
    {
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (param);
      var urlStr = urlBase + "/hikitsugi/issue_password?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null && www.bytes != null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = TryParseJson.parse<KishuhenCode_rv> (errStr);
        if (obj != null && (obj.err_no == 0 || obj.err_no == 800)) {
          callback (obj);
        } else {
          NotEditor.Debug.Log ("error: " + obj);
          if (gm != null) {
            gm.DisplayErrorInfo (www);
          }
        }
      } else {
        if (www.bytes != null) {
          var logParam = new AddLogParam ();
          logParam.id = this.m_playerData.id;
          logParam.log = www.text;
          yield return StartCoroutine (AddLog (logParam));
        }
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// Any reply that parses reaches callback, whatever its err_no. Only an unparseable body is
    /// shown as an error here.
    /// </summary>
    public IEnumerator GetKishuhenPlayername (KishuhenPlayername param, Action<KishuhenPlayername_rv> callback)
    {
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (param);
      var urlStr = urlBase + "/hikitsugi/get_player_name?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null && www.bytes != null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = TryParseJson.parse<KishuhenPlayername_rv> (errStr);
        if (obj != null) {
          callback (obj);
        } else {
          NotEditor.Debug.Log ("error: " + obj);
          if (gm != null) {
            gm.DisplayErrorInfo (www);
          }
        }
      } else {
        if (www.bytes != null) {
          var logParam = new AddLogParam ();
          logParam.id = this.m_playerData.id;
          logParam.log = www.text;
          yield return StartCoroutine (AddLog (logParam));
        }
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// Like GetKishuhenPlayername, it passes every parsed reply to callback and leaves the err_no
    /// check to the caller.
    /// </summary>
    public IEnumerator GetKishuhenJikkou (KishuhenJikkou param, Action<KishuhenJikkou_rv> callback)
    {
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (param);
      var urlStr = urlBase + "/hikitsugi/do_hikitsugi?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null && www.bytes != null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = TryParseJson.parse<KishuhenJikkou_rv> (errStr);
        if (obj != null) {
          callback (obj);
        } else {
          NotEditor.Debug.Log ("error: " + obj);
          if (gm != null) {
            gm.DisplayErrorInfo (www);
          }
        }
      } else {
        if (www.bytes != null) {
          var logParam = new AddLogParam ();
          logParam.id = this.m_playerData.id;
          logParam.log = www.text;
          yield return StartCoroutine (AddLog (logParam));
        }
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// Reports nothing on failure. A transport error, an unparseable body or a non-zero err_no all
    /// end the coroutine without calling callback or DisplayErrorInfo, so callers cannot tell
    /// failure apart from a reply that never came.
    /// </summary>
    public IEnumerator DoContinue (Continue param, Action<Continue_rv> callback)
    {
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (param);
      var urlStr = urlBase + "/quest/continue?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null && www.bytes != null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        if (errStr != null) {
          var obj = TryParseJson.parse<Continue_rv> (errStr);
          if (obj != null && obj.err_no == 0) {
            callback (obj);
          }
        }
      }
    }

    /// <summary>
    /// Sends the JSON as form field p instead of a query string, so SendUrlWithRetry issues a POST.
    /// The callback is optional. An error reply goes to DisplayErrorInfo and never back into
    /// AddLog, so a failing log call does not repeat itself.
    /// </summary>
    public IEnumerator AddLog (AddLogParam param, Action<ErrorInfo> callback = null)
    {
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (param);
      var form = new WWWForm ();
      form.AddField ("p", paramStr);
      var urlStr = urlBase + "/log/add_log";
      var coroutine = SendUrlWithRetry (urlStr, form);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null && www.bytes != null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.LogWarning ("サーバーにログを送信しました。");
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = TryParseJson.parse<ErrorInfo> (errStr);
        if (obj != null && obj.err_no == 0) {
          if (callback != null) {
            callback (obj);
          }
        } else {
          NotEditor.Debug.Log ("error: " + obj);
          if (gm != null) {
            gm.DisplayErrorInfo (www);
          }
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

  #endregion

  #region ガチャ・クエスト

    /// <summary>
    /// err_no 0, 902 and 907 all reach callback, so the callback decides what those codes mean for
    /// the draw.
    /// </summary>
    public IEnumerator GachaItemFunc (GachaItem param, Action<GachaItem_rv> callback)
    {
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (param);
      var urlStr = urlBase + "/gacha/get_gacha_item?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<GachaItem_rv> (errStr);
        if (obj.err_no == 0 || obj.err_no == 902 || obj.err_no == 907) {
          callback (obj);
        } else {
          NotEditor.Debug.Log ("error " + obj.err_no + " : " + obj.err_msg);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// Sends only m_playerData. The callback runs only for err_no 0.
    /// </summary>
    public IEnumerator GetGachaList (Action<GachaList> callback)
    {
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (this.m_playerData);
      var urlStr = urlBase + "/gacha/get_current_gacha?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<GachaList> (errStr);
        if (obj.err_no == 0) {
          callback (obj);
        } else {
          NotEditor.Debug.Log ("error " + obj.err_no + " : " + obj.err_msg);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// Holds the story_enable list from the most recent successful GetScenarioStatus. It is an
    /// empty list before that, and null if a reply lacks story_enable.
    /// </summary>
    public List<StoryEnable> StoryEnableList { get; private set; } = new List<StoryEnable> ();

    public IEnumerator GetScenarioStatus (Action<ScenarioStatus> callback)
    {
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (this.m_playerData);
      var urlStr = urlBase + "/quest/get_quest_status?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<ScenarioStatus> (errStr);
        if (obj.err_no == 0) {
          // The cache is written before the callback, so code that runs in the callback already
          // sees the new list.
          StoryEnableList = obj.story_enable;
          callback (obj);
        } else {
          NotEditor.Debug.Log ("error " + obj.err_no + " : " + obj.err_msg);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// The callback receives the reply only for err_no 0; any other reply is logged with LogError
    /// and shown.
    /// </summary>
    public IEnumerator GetOnedariCleared (OnedariStatusParam param, Action<OnedariStatus> callback)
    {
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (param);
      var urlStr = urlBase + "/onedari/get_onedari_cleared?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<OnedariStatus> (errStr);
        if (obj.err_no == 0) {
          callback (obj);
        } else {
          NotEditor.Debug.LogError (obj);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// err_no 0, 902, 903, 954 and 955 all reach callback, and any other code is shown as an error.
    /// </summary>
    public IEnumerator SetOnedariCleared (OnedariClearParam param, Action<OnedariClear> callback)
    {
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (param);
      var urlStr = urlBase + "/onedari/set_onedari_clear?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<OnedariClear> (errStr);
        if (obj.err_no == 0 || obj.err_no == 902 || obj.err_no == 903 || obj.err_no == 955 || obj.err_no == 954) {
          callback (obj);
        } else {
          NotEditor.Debug.LogError (obj);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// Records the quest start for quest_id. The callback runs only when err_no is 0.
    /// </summary>
    public IEnumerator SaveScenarioStartTime (ScenarioStartTime param, Action<ErrorInfo> callback)
    {
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (param);
      var urlStr = urlBase + "/quest/set_quest_time?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<ErrorInfo> (errStr);
        if (obj.err_no == 0) {
          callback (obj);
        } else {
          NotEditor.Debug.Log ("error " + obj.err_no + " : " + obj.err_msg);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// Takes object so that either ScenarioClearInfo or ScenarioClearTimeAttackInfo can be
    /// serialized with all of its own fields.
    /// </summary>
    public IEnumerator InformScenarioClear (object param, Action<ScenarioClearInfo_rv> callback)
    {
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (param);
      var urlStr = urlBase + "/quest/set_quest_clear?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      // The timestamp is taken before the request starts, so it marks when the clear was sent, not
      // when the reply arrived.
      SceneParameter_SaveLoadArg.saveTim2 = Time.time;
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        NotEditor.Debug.Log ("■■■ InformScenarioClear() エラー時のためにセーブをします。");
        // The raw reply is saved before parsing, even when err_no is non-zero, so
        // InformScenarioClear2 can later rebuild the same result from storage.
        FileController.Save<string> ("SceneParameterServerResponceSetQuestClear", errStr);
        var obj = JsonConvert.DeserializeObject<ScenarioClearInfo_rv> (errStr);
        if (obj.err_no == 0) {
          callback (obj);
        } else {
          NotEditor.Debug.Log ("error " + obj.err_no + " : " + obj.err_msg);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// Rebuilds the result from the reply that InformScenarioClear saved, without any network call
    /// or corresponding flag. For err_no 0 the callback runs. Any other code clears the saved scene
    /// arguments, resets the recovery flag and goes to the error screen with code 88. The final
    /// yield makes this a coroutine like the other calls.
    /// </summary>
    public IEnumerator InformScenarioClear2 (ScenarioClearInfo param, Action<ScenarioClearInfo_rv> callback)
    {
      NotEditor.Debug.Log ("■■■ InformScenarioClear() エラーからの復帰をします。");

      var errStr = FileController.Load<string> ("SceneParameterServerResponceSetQuestClear");
      var obj = JsonConvert.DeserializeObject<ScenarioClearInfo_rv> (errStr);
      if (obj.err_no == 0) {
        callback (obj);
      } else {
        NotEditor.Debug.Log ("error " + obj.err_no + " : " + obj.err_msg);
        SceneParameter_SaveLoadArg.clear ();
        SceneParameter_IngameToOutgame.sceneParameter_ingameToOutgame.is_fukki_now = false;
        GameManager.GotoError ("リザルト復帰エラー", 88);
      }
      yield return null;
    }

    /// <summary>
    /// Unlike InformScenarioClear, the story result is not saved to storage, so no local replay
    /// exists for it.
    /// </summary>
    public IEnumerator InformStoryClear (StoryClearInfo param, Action<StoryClearInfo_rv> callback)
    {
      GameManager.corresponding = true;

      NotEditor.Debug.LogWarning ("bonus_busho: " + param.bonus_busho);

      var paramStr = JsonConvert.SerializeObject (param);
      var urlStr = urlBase + "/quest/set_story_clear?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      SceneParameter_SaveLoadArg.saveTim2 = Time.time;
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<StoryClearInfo_rv> (errStr);
        if (obj.err_no == 0) {
          callback (obj);
        } else {
          NotEditor.Debug.Log ("error " + obj.err_no + " : " + obj.err_msg);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

  #endregion

  #region アイテム

    /// <summary>
    /// err_no 0, 903 and 904 reach cb. The escaping call gets a second argument of true, as
    /// SellItemFunc, ConvItemFunc, PurchaseProductFunc and GetAllTreasureFunc also pass.
    /// </summary>
    public IEnumerator EstimateItemFunc (EstimateItem param, EstimateItem_cb cb)
    {
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (param);
      var urlStr = urlBase + "/item/judge?p=" + jsonToEscapedParam.correct (paramStr, true);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<EstimateItem_rv> (errStr);
        if (obj.err_no == 0 || obj.err_no == 903 || obj.err_no == 904) {
          cb (obj);
        } else {
          NotEditor.Debug.Log ("error " + obj.err_no + " : " + obj.err_msg);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// Sells the listed own_item_ids. cb receives the reply only for err_no 0.
    /// </summary>
    public IEnumerator SellItemFunc (SellItem param, Action<SellItem_rv> cb)
    {
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (param);
      var urlStr = urlBase + "/item/sell_item?p=" + jsonToEscapedParam.correct (paramStr, true);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<SellItem_rv> (errStr);
        if (obj.err_no == 0) {
          cb (obj);
        } else {
          NotEditor.Debug.Log ("error " + obj.err_no + " : " + obj.err_msg);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// Sends the same SellItem body to a different path and parses the reply as ConvItem_rv. The
    /// callback runs only for err_no 0.
    /// </summary>
    public IEnumerator ConvItemFunc (SellItem param, Action<ConvItem_rv> callback)
    {
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (param);
      var urlStr = urlBase + "/item/conv_ralmerex?p=" + jsonToEscapedParam.correct (paramStr, true);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<ConvItem_rv> (errStr);
        if (obj.err_no == 0) {
          callback (obj);
        } else {
          NotEditor.Debug.Log ("error " + obj.err_no + " : " + obj.err_msg);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

  #endregion

  #region 部隊・フレンド

    /// <summary>
    /// Has no callback. A successful save is silent, and only a non-zero err_no or a transport
    /// failure is reported.
    /// </summary>
    public IEnumerator SetTeam (TeamInfo param)
    {
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (param);
      var urlStr = urlBase + "/vs/set_butai?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<ErrorInfo> (errStr);
        if (obj.err_no != 0) {
          NotEditor.Debug.Log ("error " + obj.err_no + " : " + obj.err_msg);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// Has no callback. The value in the reply is parsed but nothing passes it on, and only errors
    /// are reported.
    /// </summary>
    public IEnumerator EvaluateUnitFunc (EvaluateUnit param)
    {
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (param);
      var urlStr = urlBase + "/unit/evalate_unit?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<EvaluateUnit_rv> (errStr);
        if (obj.err_no != 0) {
          NotEditor.Debug.Log ("error " + obj.err_no + " : " + obj.err_msg);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// Passes the reply and the situation string to GameManager.ReceiveResult_GetFriendInfo rather
    /// than to a callback. A null reply or a non-zero err_no is shown as an error.
    /// </summary>
    public IEnumerator GetFriendInfo (string situation = "default")
    {
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (this.m_playerData);
      var urlStr = urlBase + "/home/get_friend_info?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<FriendInfo> (errStr);
        if (obj != null && obj.err_no == 0) {
          gm.ReceiveResult_GetFriendInfo (obj, situation);
        } else {
          NotEditor.Debug.Log ("error " + obj);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// err_no 0, 901, 903 and 975 all reach callback, and each is logged as a normal end.
    /// </summary>
    public IEnumerator SearchPlayer (FriendRequest_send param, Action<StFriendPlayer_rv> callback)
    {
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (param);
      var urlStr = urlBase + "/home/search_player?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<StFriendPlayer_rv> (errStr);
        if (obj.err_no == 0 || obj.err_no == 901 || obj.err_no == 903 || obj.err_no == 975) {
          NotEditor.Debug.Log ("正常終了 : " + urlStr);
          callback (obj);
        } else {
          NotEditor.Debug.Log ("error " + obj.err_no + " : " + obj.err_msg);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// err_no 0, 903 and 976 reach callback.
    /// </summary>
    public IEnumerator SendFriendRequest (FriendRequest_send param, Action<ErrorInfo> callback)
    {
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (param);
      var urlStr = urlBase + "/home/set_friend_request?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<ErrorInfo> (errStr);
        if (obj.err_no == 0 || obj.err_no == 903 || obj.err_no == 976) {
          NotEditor.Debug.Log ("正常終了 : " + urlStr);
          callback (obj);
        } else {
          NotEditor.Debug.Log ("error " + obj.err_no + " : " + obj.err_msg);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

    public IEnumerator RemoveFriendRequest (FriendRequest_send param, Action<ErrorInfo> callback)
    {
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (param);
      var urlStr = urlBase + "/home/remove_friend?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<ErrorInfo> (errStr);
        if (obj.err_no == 0) {
          callback (obj);
        } else {
          NotEditor.Debug.Log ("error: " + obj);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

    public IEnumerator ManageFriendRequest (FriendRequest_manage param, Action<ErrorInfo> callback)
    {
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (param);
      var urlStr = urlBase + "/home/agree_friend_request?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<ErrorInfo> (errStr);
        if (obj.err_no == 0) {
          callback (obj);
        } else {
          NotEditor.Debug.Log ("error " + obj.err_no + " : " + obj.err_msg);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

  #endregion

  #region 課金・プレイヤー枠

    /// <summary>
    /// Passes only money_list to the calling PurchaseView, and only for err_no 0.
    /// </summary>
    public IEnumerator GetProductList (PurchaseView caller)
    {
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (this.m_playerData);
      var urlStr = urlBase + "/monetize/get_money_product_list?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<ProductList> (errStr);
        if (obj.err_no == 0) {
          caller.ReceiveResult_GetProductList (obj.money_list);
        } else {
          NotEditor.Debug.Log ("error " + obj.err_no + " : " + obj.err_msg);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// err_no 0, 900 and 903 count as done. For those codes the store purchase is consumed and the
    /// revenue event tracked, and only then does callback run. Any other code leaves the store
    /// purchase unconsumed and shows the error.
    /// </summary>
    public IEnumerator PurchaseProductFunc (PurchaseProduct param, Action<PurchaseProduct_rv> callback)
    {
      GameManager.corresponding = true;

      param.platform = 1;

      var paramStr = JsonConvert.SerializeObject (param);
      var urlStr = urlBase + "/monetize/buy_money_product?p=" + jsonToEscapedParam.correct (paramStr, true);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<PurchaseProduct_rv> (errStr);
        if (obj.err_no == 0 || obj.err_no == 900 || obj.err_no == 903) {
          Store.StoreManager.consumeProduct (param.product_id);
          trackAdjustEvent (param.product_id);
          callback (obj);
        } else {
          NotEditor.Debug.Log ("error " + obj.err_no + " : " + obj.err_msg);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// Item slot extension. err_no 0 and 904 reach cb, and both log the completion line.
    /// </summary>
    public IEnumerator ExtendItemSlotFunc (PlayerData param, ExtendItemSlot_cb cb)
    {
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (param);
      var urlStr = urlBase + "/player/ext_item_slot?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<ExtendItemSlot_rv> (errStr);
        if (obj.err_no == 0 || obj.err_no == 904) {
          cb (obj);
          NotEditor.Debug.Log ("アイテム枠拡張正常完了");
        } else {
          NotEditor.Debug.Log ("error " + obj.err_no + " : " + obj.err_msg);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// Unit slot extension; it accepts the same err_no 0 and 904 as the item slot call.
    /// </summary>
    public IEnumerator ExtendUnitSlotFunc (PlayerData param, ExtendUnitSlot_cb cb)
    {
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (param);
      var urlStr = urlBase + "/player/ext_unit_slot?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<ExtendUnitSlot_rv> (errStr);
        if (obj.err_no == 0 || obj.err_no == 904) {
          cb (obj);
          NotEditor.Debug.Log ("武将枠拡張正常完了");
        } else {
          NotEditor.Debug.Log ("error " + obj.err_no + " : " + obj.err_msg);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// Stamina refill. For err_no 0 and 904, cb receives the reply with the resulting hyourou.
    /// </summary>
    public IEnumerator ChargeStamina (PlayerData param, ChargeStamina_cb cb)
    {
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (param);
      var urlStr = urlBase + "/player/fill_hyourou?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<ChargeStamina_rv> (errStr);
        if (obj.err_no == 0 || obj.err_no == 904) {
          cb (obj);
          NotEditor.Debug.Log ("兵糧回復処理正常完了");
        } else {
          NotEditor.Debug.Log ("error " + obj.err_no + " : " + obj.err_msg);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// Search slot extension, which alone in this group also passes err_no 905 to cb.
    /// </summary>
    public IEnumerator ExtendSearchSlotFunc (PlayerData param, ExtendSearchSlot_cb cb)
    {
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (param);
      var urlStr = urlBase + "/player/ext_unit_search_slot?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<ExtendSearchSlot_rv> (errStr);
        if (obj.err_no == 0 || obj.err_no == 904 || obj.err_no == 905) {
          cb (obj);
          NotEditor.Debug.Log ("捜索枠拡張正常完了");
        } else {
          NotEditor.Debug.Log ("error " + obj.err_no + " : " + obj.err_msg);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// Search ticket refill. err_no 0 and 904 reach cb.
    /// </summary>
    public IEnumerator ChargeSearchTicketFunc (PlayerData param, ChargeSearchTicket_cb cb)
    {
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (param);
      var urlStr = urlBase + "/player/fill_sousaku_ticket?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<ChargeSearchTicket_rv> (errStr);
        if (obj.err_no == 0 || obj.err_no == 904) {
          cb (obj);
          NotEditor.Debug.Log ("捜索チケット回復処理正常完了");
        } else {
          NotEditor.Debug.Log ("error " + obj.err_no + " : " + obj.err_msg);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// War ticket refill. err_no 0 and 904 reach cb.
    /// </summary>
    public IEnumerator ChargeWarTicketFunc (PlayerData param, ChargeWarTicket_cb cb)
    {
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (param);
      var urlStr = urlBase + "/player/fill_kassen_ticket?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<ChargeWarTicket_rv> (errStr);
        if (obj.err_no == 0 || obj.err_no == 904) {
          cb (obj);
          NotEditor.Debug.Log ("合戦チケット回復処理正常完了");
        } else {
          NotEditor.Debug.Log ("error " + obj.err_no + " : " + obj.err_msg);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

  #endregion

  #region 武将・アイテムの更新

    /// <summary>
    /// err_no 0 and 904 both reach cb along with whatever items array the reply holds.
    /// </summary>
    public IEnumerator GetAllTreasureFunc (GetAllTreasure param, GetAllTreasure_cb cb)
    {
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (param);
      var urlStr = urlBase + "/item/get_all?p=" + jsonToEscapedParam.correct (paramStr, true);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<GetAllTreasure_rv> (errStr);
        if (obj.err_no == 0 || obj.err_no == 904) {
          cb (obj);
        } else {
          NotEditor.Debug.Log ("error " + obj.err_no + " : " + obj.err_msg);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// Has no callback. Success is only logged with the reply, and errors are shown.
    /// </summary>
    public IEnumerator SaveTakeoverDataFunc (SaveTakeoverData param)
    {
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (param);
      var urlStr = urlBase + "/hikitsugi/make_data?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<SaveTakeoverData_rv> (errStr);
        if (obj.err_no == 0) {
          NotEditor.Debug.Log ("Succeed : the password of takeover data is " + obj);
        } else {
          NotEditor.Debug.Log ("error " + obj.err_no + " : " + obj.err_msg);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// Sends the JSON as form fields p and k, where k comes from getEncryptedStr over the same
    /// text, so the request is a POST and the URL's p is empty. For err_no 0 the reply goes to
    /// GameManager.ReceiveResult_AddGeneral with situation and mditem.
    /// </summary>
    public IEnumerator AddGeneral (StUnitData param, string situation = "default", Item mditem = null)
    {
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (param);
      var form = new WWWForm ();
      form.AddField ("p", paramStr);
      form.AddField ("k", jsonToEscapedParam.getEncryptedStr (paramStr));
      var urlStr = urlBase + "/home/add_player_unit?p=";
      var coroutine = SendUrlWithRetry (urlStr, form);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<StUnitData_rv> (errStr);
        if (obj.err_no == 0) {
          gm.ReceiveResult_AddGeneral (obj, situation, mditem);
        } else {
          NotEditor.Debug.Log ("error " + obj.err_no + " : " + obj.err_msg);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// Convenience overload whose result handling is GameManager.DefaultCallback_AddItem, started
    /// as its own coroutine. This overload finishes when the request ends, not when that callback
    /// coroutine does.
    /// </summary>
    public IEnumerator AddItem (StItemData param)
    {
      var coroutine = AddItem (param, (obj) => {
        StartCoroutine (gm.DefaultCallback_AddItem (obj));
      });
      yield return StartCoroutine (coroutine);
    }

    /// <summary>
    /// Posts p and k like AddGeneral. The callback runs only for err_no 0.
    /// </summary>
    public IEnumerator AddItem (StItemData param, Action<StItemData_rv> callback)
    {
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (param);
      var form = new WWWForm ();
      form.AddField ("p", paramStr);
      form.AddField ("k", jsonToEscapedParam.getEncryptedStr (paramStr));
      var urlStr = urlBase + "/home/add_player_item?p=";
      var coroutine = SendUrlWithRetry (urlStr, form);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<StItemData_rv> (errStr);
        if (obj.err_no == 0) {
          callback (obj);
        } else {
          NotEditor.Debug.Log ("error " + obj.err_no + " : " + obj.err_msg);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// Posts only p, without the k field that the other item and unit uploads add. On err_no 0,
    /// GameManager receives the ids that were sent, the reply and the situation.
    /// </summary>
    public IEnumerator RemoveItem (StItemData_del param, string situationStr = "default")
    {
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (param);
      var form = new WWWForm ();
      form.AddField ("p", paramStr);
      var urlStr = urlBase + "/home/del_player_item?p=";
      var coroutine = SendUrlWithRetry (urlStr, form);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<ErrorInfo> (errStr);
        if (obj.err_no == 0) {
          gm.ReceiveResult_RemoveItem (param.del_item_id, obj, situationStr);
        } else {
          NotEditor.Debug.Log ("error " + obj.err_no + " : " + obj.err_msg);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// err_no 0, 902, 961, 962 and 963 reach cb, so cb must check err_no before using bushou or
    /// item.
    /// </summary>
    public IEnumerator UseItemFunc (UseItem param, UseItem_cb cb)
    {
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (param);
      var urlStr = urlBase + "/unit/apply_item?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<UseItem_rv> (errStr);
        if (obj.err_no == 0 || obj.err_no == 902 || obj.err_no == 961 || obj.err_no == 962 || obj.err_no == 963) {
          cb (obj);
        } else {
          NotEditor.Debug.Log ("error " + obj.err_no + " : " + obj.err_msg);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// Accepts the same err_no set as UseItemFunc.
    /// </summary>
    public IEnumerator UseMultiItemFunc (UseMultiItems param, UseMultiItems_cb cb)
    {
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (param);
      var urlStr = urlBase + "/unit/apply_mult_items?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<UseMultiItems_rv> (errStr);
        if (obj.err_no == 0 || obj.err_no == 902 || obj.err_no == 961 || obj.err_no == 962 || obj.err_no == 963) {
          cb (obj);
        } else {
          NotEditor.Debug.Log ("error " + obj.err_no + " : " + obj.err_msg);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// err_no 0, 902 and 903 reach cb.
    /// </summary>
    public IEnumerator BreakCurseFunc (BreakCurse param, BreakCurse_cb cb)
    {
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (param);
      var urlStr = urlBase + "/unit/break_curse?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<BreakCurse_rv> (errStr);
        if (obj.err_no == 0 || obj.err_no == 902 || obj.err_no == 903) {
          cb (obj);
        } else {
          NotEditor.Debug.Log ("error " + obj.err_no + " : " + obj.err_msg);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// err_no 0, 904 and 978 reach callback. Any other code is logged through ErrorInfo.ToString
    /// and shown.
    /// </summary>
    public IEnumerator AddLevel (AddLevelParam param, Action<AddLevelResponse> callback)
    {
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (param);
      var urlStr = urlBase + "/unit/add_lv?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<AddLevelResponse> (errStr);
        if (obj.err_no == 0 || obj.err_no == 904 || obj.err_no == 978) {
          callback (obj);
        } else {
          NotEditor.Debug.Log ("error " + obj);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// Posts p and k. The callback runs only for err_no 0.
    /// </summary>
    public IEnumerator UpdateGeneral (StUnitData param, Action<ErrorInfo> callback)
    {
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (param);
      var form = new WWWForm ();
      form.AddField ("p", paramStr);
      form.AddField ("k", jsonToEscapedParam.getEncryptedStr (paramStr));
      var urlStr = urlBase + "/home/update_player_unit?p=";
      var coroutine = SendUrlWithRetry (urlStr, form);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<ErrorInfo> (errStr);
        if (obj.err_no == 0) {
          callback (obj);
        } else {
          NotEditor.Debug.Log ("error: " + obj);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// Posts p and k. On err_no 0 only the situation string goes on to
    /// GameManager.ReceiveResult_UpdateItem.
    /// </summary>
    public IEnumerator UpdateItem (StItemData param, string situation = "default")
    {
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (param);
      var form = new WWWForm ();
      form.AddField ("p", paramStr);
      form.AddField ("k", jsonToEscapedParam.getEncryptedStr (paramStr));
      var urlStr = urlBase + "/home/update_player_item?p=";
      var coroutine = SendUrlWithRetry (urlStr, form);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<ErrorInfo> (errStr);
        if (obj.err_no == 0) {
          NotEditor.Debug.Log ("item_data has been updated");
          gm.ReceiveResult_UpdateItem (situation);
        } else {
          NotEditor.Debug.Log ("error " + obj.err_no + " : " + obj.err_msg);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// err_no 0 and 903 reach callback, and both log the update line.
    /// </summary>
    public IEnumerator OpenItemFunc (OpenItem param, Action<OpenItem_rv> callback)
    {
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (param);
      var urlStr = urlBase + "/home/open_item?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<OpenItem_rv> (errStr);
        if (obj.err_no == 0 || obj.err_no == 903) {
          NotEditor.Debug.Log ("item_data has been updated");
          callback (obj);
        } else {
          NotEditor.Debug.Log ("error " + obj.err_no + " : " + obj.err_msg);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

  #endregion

  #region ランキング

    /// <summary>
    /// Sends m_playerData. The callback runs only for err_no 0.
    /// </summary>
    public IEnumerator GetCropRanking (Action<CropRanking_rv> callback)
    {
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (this.m_playerData);
      var urlStr = urlBase + "/rank/get_kokudaka_ranking?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<CropRanking_rv> (errStr);
        if (obj.err_no == 0) {
          callback (obj);
        } else {
          NotEditor.Debug.Log ("error " + obj.err_no + " : " + obj.err_msg);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// Raises the corresponding flag after building the URL; nothing yields in between, so the flag
    /// is still up for the whole request.
    /// </summary>
    public IEnumerator GetKousekiRanking (KousekiRanking param, Action<KousekiRanking_rv> callback)
    {
      string paramStr = JsonConvert.SerializeObject (param);
      string urlStr = urlBase + "/rank/get_kouseki_ranking?p=" + jsonToEscapedParam.correct (paramStr);
      GameManager.corresponding = true;
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        string errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<KousekiRanking_rv> (errStr);
        if (obj.err_no == 0) {
          // The requested kuni_id is written into the reply, so the callback knows which country
          // the ranking belongs to.
          obj.kuni_id = param.kuni_id;
          callback (obj);
        } else {
          NotEditor.Debug.LogError ("error " + obj);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// Same flow as GetKousekiRanking on the weekly path, and it also copies kuni_id into the
    /// reply.
    /// </summary>
    public IEnumerator GetKousekiWeeklyRanking (KousekiRanking param, Action<KousekiRanking_rv> callback)
    {
      string paramStr = JsonConvert.SerializeObject (param);
      string urlStr = urlBase + "/rank/get_kouseki_weekly_ranking?p=" + jsonToEscapedParam.correct (paramStr);
      GameManager.corresponding = true;
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        string errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<KousekiRanking_rv> (errStr);
        if (obj.err_no == 0) {
          obj.kuni_id = param.kuni_id;
          callback (obj);
        } else {
          NotEditor.Debug.LogError ("error " + obj);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// Passes the reply to the calling QuestMenu for err_no 0; it sends m_playerData.
    /// </summary>
    public IEnumerator GetWarRanking (QuestMenu caller)
    {
      GameManager.corresponding = true;
      var paramStr = JsonConvert.SerializeObject(m_playerData);
      var urlStr = urlBase + "/rank/zenkoku?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null)
      {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<WarRanking_rv> (errStr);
        if (obj.err_no == 0) {
          caller.ReceiveResult_GetWarRanking(obj);
        } else {
          NotEditor.Debug.Log ("error " + obj.err_no+" : "+obj.err_msg);
          gm.DisplayErrorInfo(www);
        }
      }
      else
      {
        StartCoroutine(ManageServerError(www));
      }
    }

  #endregion

  #region ログイン

    /// <summary>
    /// Sends the player id with platform 1 through PlatformParam and logs the full URL. The
    /// callback runs only for err_no 0.
    /// </summary>
    public IEnumerator GetLoginInfo (System.Action<CorrespondenceManager.LoginInfo> callback)
    {
      GameManager.corresponding = true;

      PlatformParam param = new PlatformParam (this.m_playerData.id);

      var paramStr = JsonConvert.SerializeObject (param);
      var urlStr = urlBase + "/home/login?p=" + jsonToEscapedParam.correct (paramStr);

      NotEditor.Debug.Log("login chk url -----> " + urlStr);

      var coroutine = this.SendUrlWithRetry(urlStr);
      yield return this.StartCoroutine(coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<LoginInfo> (errStr);
        if (obj.err_no == 0) {
          callback (obj);
        } else {
          NotEditor.Debug.Log ("error " + obj.err_no+" : "+obj.err_msg);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

  #endregion

  #region 宝探し.



    /// <summary>
    /// Request for SetSearchStartTime; kuni_id, unit_id and unit_lv go with the player id.
    /// </summary>
    public class SetSearchTime : PlayerData
    {
      public int kuni_id { get; set; }

      public int unit_id { get; set; }

      public int unit_lv { get; set; }
    }

    public class SetSearchTime_rv : ErrorInfo
    {
      public int s_id;
      public int sousaku_id;
      public int sousaku_time;
      public int next_ticket_time;
      public int sousaku_ticket;
    }

    /// <summary>
    /// The try block covers parsing and the callback. An exception from either one, including one
    /// thrown inside the callback, sends the game to the error screen with code 98.
    /// </summary>
    public IEnumerator SetSearchStartTime (SetSearchTime param, Action<SetSearchTime_rv> callback)
    {
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (param);
      var urlStr = urlBase + "/scenario/set_sousaku_time?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        try {
          var obj = JsonConvert.DeserializeObject<SetSearchTime_rv> (errStr);
          if (obj.err_no == 0 || obj.err_no == 903 || obj.err_no == 904) {
            callback (obj);
          } else {
            NotEditor.Debug.Log ("error " + obj.err_no + " : " + obj.err_msg);
            gm.DisplayErrorInfo (www);
          }
        } catch (System.Exception ex) {
          // The message includes at most the first 32 characters of the body: a 10-character body
          // is shown whole, while a 100-character body is cut to its first 32.
          GameManager.GotoError(
            "[Js] サーバー処理が正しく行われませんでした\n"
            + errStr.Substring(0, Math.Min(32, errStr.Length)) + "\n"
            + ex.ToString(),
            98);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// err_no 0, 902 and 907 reach callback.
    /// </summary>
    public IEnumerator CheckSearchDone (SearchDone param, Action<SearchDone_rv> callback)
    {
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (param);
      var urlStr = urlBase + "/scenario/set_sousaku_done?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<SearchDone_rv> (errStr);
        if (obj.err_no == 0 || obj.err_no == 907 || obj.err_no == 902) {
          callback (obj);
        } else {
          NotEditor.Debug.Log ("error " + obj.err_no + " : " + obj.err_msg);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

  #endregion

  #region シリアルコード.



    public class CheckSerialCode : PlayerData
    {
      public string serial { get; set; }
    }

    public class CheckSerialCode_rv : ErrorInfo
    {
      public int own_item_id { get; set; }

      public int msg_id { get; set; }

      public int item_id { get; set; }

      public int item_num { get; set; }
    }

    /// <summary>
    /// err_no 0, 902, 903, 910 and 911 reach callback, so the callback tells these outcomes apart.
    /// </summary>
    public IEnumerator CheckSerialCodeFunc (CheckSerialCode param, Action<CheckSerialCode_rv> callback)
    {
      GameManager.corresponding = true;

      var paramStr = JsonConvert.SerializeObject (param);
      var urlStr = urlBase + "/serial/check_serial?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<CheckSerialCode_rv> (errStr);
        if (obj.err_no == 0 || obj.err_no == 902 || obj.err_no == 903 || obj.err_no == 910 || obj.err_no == 911) {
          callback (obj);
        } else {
          NotEditor.Debug.Log ("error " + obj.err_no + " : " + obj.err_msg);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

  #endregion

  #region ビギナーズランク.

    /// <summary>
    /// Request for SetShozokuKoku; is_tutorial is sent as an int.
    /// </summary>
    public class KuniParam : PlayerData
    {
      public int kuni_id;

      public int is_tutorial;
    }

    public IEnumerator SetShozokuKoku (KuniParam param, Action<ErrorInfo> callback)
    {
      GameManager.corresponding = true;
      var paramStr = JsonConvert.SerializeObject (param);
      var urlStr = urlBase + "/player/set_shozoku?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<ErrorInfo> (errStr);
        if (obj.err_no == 0) {
          callback (obj);
        } else {
          NotEditor.Debug.LogError (obj);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

  #endregion

  #region 先陣取り直し.



    /// <summary>
    /// Request for SetLeaderUnit.
    /// </summary>
    public class LeaderParam : PlayerData
    {
      public int leader_unit_id;
    }

    public IEnumerator SetLeaderUnit (LeaderParam param, Action<ErrorInfo> callback)
    {
      GameManager.corresponding = true;
      var paramStr = JsonConvert.SerializeObject (param);
      var urlStr = urlBase + "/player/set_leader_unit?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<ErrorInfo> (errStr);
        if (obj.err_no == 0) {
          callback (obj);
        } else {
          NotEditor.Debug.LogError (obj);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

  #endregion

  #region チャレンジクエスト.



    /// <summary>
    /// Reply of GetChallengeRankingFunc. myrank and rank are fields.
    /// </summary>
    public class GetChallengeRanking : ErrorInfo {
      public int myrank;

      public GetChallengeRankingPlayer[] rank;
    }

    /// <summary>
    /// A struct, so a missing entry in rank cannot be null; absent keys leave the zero values.
    /// </summary>
    public struct GetChallengeRankingPlayer
    {
      public int id;
      public string name;
      public int leader_unit_id;
      public int score;
      public int rank;
      public int shozoku_koku;

      [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
      public int armor_item_id;
    }

    public class RankingParam : PlayerData {
      public int is_time;
    }

    /// <summary>
    /// Builds the request from m_playerData.id and is_time. A null reply or a non-zero err_no is
    /// shown as an error.
    /// </summary>
    public IEnumerator GetChallengeRankingFunc (Action<GetChallengeRanking> callback, int is_time = 0)
    {
      GameManager.corresponding = true;

      RankingParam param = new RankingParam ();
      param.id = this.m_playerData.id;
      param.is_time = is_time;

      var paramStr = JsonConvert.SerializeObject (param);
      var urlStr = urlBase + "/rank/challenge?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = System.Text.Encoding.UTF8.GetString (www.bytes);
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<GetChallengeRanking> (errStr);
        if (obj != null && obj.err_no == 0) {
          callback (obj);
        } else {
          NotEditor.Debug.Log ("error " + obj);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

  #endregion


    /// <summary>
    /// Second view of the maintenance reply that reads only is_admin.
    /// </summary>
    public class _CheckMaintenance : ErrorInfo
    {
      public int is_admin;
    }

    /// <summary>
    /// The same body is parsed twice, once as ErrorInfo for cb and once as _CheckMaintenance for
    /// is_admin. cb gets the reply whatever its err_no and is called without a null check, while
    /// cb_failed is checked for null. The debug log is then switched on only for a non-zero
    /// is_admin.
    /// </summary>
    public IEnumerator CheckMaintenance (CheckMaintenance_cb cb, CheckMaintenance_cb_failed cb_failed)
    {
      GameManager.corresponding = true;

      var urlStr = urlBase + "/home/check_maintenance";
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      var is_admin = false;
      if (www.error == null) {
        var errStr = www.text;
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<ErrorInfo> (errStr);
        // cb runs before is_admin is read, so the debug log state is still the old one while cb
        // runs.
        cb (obj);

        var adm = JsonConvert.DeserializeObject<_CheckMaintenance> (errStr);
        if (adm != null) {
          is_admin = adm.is_admin != 0;
        }
      } else {
        StartCoroutine (ManageServerError (www));
        if (cb_failed != null) {
          cb_failed ();
        }
      }

      // A failed request leaves is_admin false, so a transport failure always ends with logging
      // disabled.
      if (!is_admin) {
        DebugLog.Instance.DisableLog ();
      } else {
        DebugLog.Instance.enable();
      }
    }

    /// <summary>
    /// Requests the maintenance document with an empty escaped parameter and hands the response,
    /// success or not, to DisplayErrorInfo.
    /// </summary>
    IEnumerator ReCheckMaintenance (bool inOutgame = true)
    {
      NotEditor.Debug.Log ("ReCheckMaintenance() メンテ中フラグを再取得します。");

      GameManager.corresponding = true;

      var paramStr = string.Empty;
      var urlStr = urlBase + "/maintenance.json?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;

      gm.DisplayErrorInfo (www);
    }


    /// <summary>
    /// When DebugLog.isErrorAndQuit is set, the error is only logged here, on the assumption that
    /// DebugLog shows it. Otherwise GameManager displays it, or a warning is logged when there is
    /// no GameManager. The yield break makes this a coroutine so callers can start it with
    /// StartCoroutine.
    /// </summary>
    IEnumerator ManageServerError (WWW www)
    {
      if (DebugLog.Instance.isErrorAndQuit) {
        NotEditor.Debug.Log ("ManageServerError() : DebugLog.isErroAndQuit でエラーを表示します。");
      } else if (gm != null) {
        gm.DisplayErrorInfo (www);
      } else {
        NotEditor.Debug.LogWarning ("GameManagerが見つかりません。");
      }
      yield break;
    }

    /// <summary>
    /// Makes up to two attempts, as a POST when form is given and as a GET otherwise. It waits 1.5
    /// s after each failed attempt and stops at the first one without an error. If both fail, a 999
    /// error is registered with DebugLog. On success, any reply with a non-zero err_no is also
    /// registered, even for codes the caller later accepts.
    /// </summary>
    IEnumerator SendUrlWithRetry (string urlStr, WWWForm form = null)
    {
      NotEditor.Debug.Log ("chk:sur:100.SendUrlWithRetry(). urlStr = " + urlStr + ", form = " + form);
      NotEditor.Debug.Log ("通信開始 : " + urlStr);

      WWW www = null;
      int retryCnt = 2;
      float retryInterval = 1.5f;
      bool succeed = false;

      // Worked example: if attempt 1 fails, the method waits 1.5 s and tries again, and if attempt
      // 2 succeeds, succeed is true. If attempt 2 also fails, the method waits another 1.5 s
      // before leaving the loop, so a total failure takes about 3 s plus the two request times.
      for (int i = 0; i < retryCnt; i++) {
        NotEditor.Debug.Log ("chk:sur:101. i = " + i);
        www = null;
        if (form != null) {
          NotEditor.Debug.Log ("chk:sur:102.");
          www = new WWW (urlStr, form);
        } else {
          NotEditor.Debug.Log ("chk:sur:103.");
          www = new WWW (urlStr);
        }
        NotEditor.Debug.Log ("待機中 " + (i + 1) + "回目 " + urlStr);
        yield return www;
        NotEditor.Debug.Log ("待機完了 " + (i + 1) + "回目  " + www.error + " : " + urlStr);
        NotEditor.Debug.Log ("chk:sur:104.");
        // An empty error string counts as success here, because the test is IsNullOrEmpty, while
        // callers test error == null.
        if (!string.IsNullOrEmpty (www.error)) {
          NotEditor.Debug.Log ("chk:sur:105. err = " + www.error);
          NotEditor.Debug.LogWarning ("通信エラー\n" + retryInterval + "秒後にリトライします : " + urlStr);
          yield return new WaitForSeconds (retryInterval);
        } else {
          NotEditor.Debug.Log ("chk:sur:106.");
          succeed = true;
          break;
        }
        NotEditor.Debug.Log ("chk:sur:107.");
      }

      if (!succeed) {
        NotEditor.Debug.LogWarning ("SendUrlWithRetry() リトライを" + retryCnt + "回行いましたが、正しい値を得られませんでした。");
        NotEditor.Debug.Log ("chk:sur:109.");
        var err = new ErrorInfo ();
        err.err_msg = "通信エラーです。\n通信環境の良いところで\n起動するようにしてください。";
        err.err_no = 999;
        DebugLog.Instance.registError (err);
      } else if (www != null && www.bytes != null) {
        var st2 = System.Text.Encoding.UTF8.GetString (www.bytes);
        var errInfo = TryParseJson.parse<ErrorInfo> (st2);
        if (errInfo != null && errInfo.err_no != 0) {
          NotEditor.Debug.Log ("chk:sur:110. errInfo = " + errInfo.err_msg);
          DebugLog.Instance.registError (errInfo);
        }
      }

      var resultStr = succeed ? "通信正常終了" : "通信失敗";
      NotEditor.Debug.Log (resultStr + " : " + urlStr);
      NotEditor.Debug.Log ("chk:sur:120. succeed = " + succeed + ", " + resultStr);
      // This final yield is what callers read from coroutine.Current. After a total failure it is
      // the WWW of the last failed attempt.
      yield return www;
    }

  public IEnumerator GetBannerInfo (Action<Banner_rv> cb)
  {
    GameManager.corresponding = true;

    var urlStr = urlBase + "/home/get_banner";
    var coroutine = SendUrlWithRetry (urlStr);
    yield return StartCoroutine (coroutine);
    var www = (WWW)coroutine.Current;
    GameManager.corresponding = false;
    if (www.error == null) {
      var errStr = www.text;
      NotEditor.Debug.Log ("result -> " + errStr);
      var obj = JsonConvert.DeserializeObject<Banner_rv> (errStr);
      if (obj != null && obj.err_no == 0) {
        cb.Invoke(obj);
      } else {
        NotEditor.Debug.Log ("error " + obj);
        gm.DisplayErrorInfo (www);
      }
    } else {
      StartCoroutine (ManageServerError (www));
    }
  }


    /// <summary>
    /// Sends m_playerData. cb receives the exchange list only for err_no 0.
    /// </summary>
    public IEnumerator GetOtoshidamaInfo (Action<OtoshidamaInfo_rv> cb)
    {
      GameManager.corresponding = true;
			var paramStr = JsonConvert.SerializeObject(m_playerData);
      var urlStr = urlBase + "/item/get_exchange_item_list?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = this.SendUrlWithRetry(urlStr);
      yield return this.StartCoroutine(coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = www.text;
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<OtoshidamaInfo_rv> (errStr);
        if (obj != null && obj.err_no == 0) {
          cb.Invoke(obj);
        } else {
          NotEditor.Debug.Log ("error " + obj);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// Request for ExChangeOtoshidamaItem. gs_kbn is sent as given, next to the entry id.
    /// </summary>
    public class OtoshidamaExChangeItemParam : PlayerData {
      public int exchange_item_id;
			public int gs_kbn;
    }

    /// <summary>
    /// Reply of ExChangeOtoshidamaItem, with the new item and the gold and silver left.
    /// </summary>
    public class exchangedInfo : ErrorInfo
    {
      public StItem own_item { get; set; }

      public int gold { get; set; }

      public int silver { get; set; }
    }

    /// <summary>
    /// Takes the callback first and the request second, the reverse of most methods here. cb runs
    /// only for err_no 0.
    /// </summary>
    public IEnumerator ExChangeOtoshidamaItem (Action<exchangedInfo> cb, OtoshidamaExChangeItemParam ItemParam)
    {
      GameManager.corresponding = true;
      var paramStr = JsonConvert.SerializeObject (ItemParam);
      var urlStr = urlBase + "/item/exchange_item?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = www.text;
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<exchangedInfo> (errStr);
        if (obj != null && obj.err_no == 0) {
          cb.Invoke (obj);
        } else {
          NotEditor.Debug.Log ("error " + obj);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

    public class exchangedStatus : ErrorInfo
    {
      public int gold { get; set; }

      public int silver { get; set; }
    }

    /// <summary>
    /// Sends m_playerData and returns the current gold and silver for err_no 0.
    /// </summary>
    public IEnumerator GetExChangeStatus (Action<exchangedStatus> cb)
    {
      GameManager.corresponding = true;

			var paramStr = JsonConvert.SerializeObject(m_playerData);
      var urlStr = urlBase + "/item/get_exchange_status?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = www.text;
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<exchangedStatus> (errStr);
        if (obj != null && obj.err_no == 0) {
          cb.Invoke (obj);
        } else {
          NotEditor.Debug.Log ("error " + obj);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// Request for AddExchange, with gold and silver sent as given.
    /// </summary>
    public class AddExchangeParam : PlayerData
    {
      public int gold;
      public int silver;
    }

    /// <summary>
    /// callback runs only for a non-null reply with err_no 0, and it is invoked without a null
    /// check.
    /// </summary>
    public IEnumerator AddExchange (AddExchangeParam param, Action<ErrorInfo> callback)
    {
      GameManager.corresponding = true;
      var paramStr = JsonConvert.SerializeObject (param);
      var urlStr = urlBase + "/item/add_exchange?p=" + jsonToEscapedParam.correct (paramStr);
      var coroutine = SendUrlWithRetry (urlStr);
      yield return StartCoroutine (coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = www.text;
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<ErrorInfo> (errStr);
        if (obj != null && obj.err_no == 0) {
          callback.Invoke(obj);
        } else {
          NotEditor.Debug.Log ("error " + obj);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// Overwrites the shared m_playerData.id with the GetPlayerID singleton's id before sending it,
    /// so every later call that serializes m_playerData also uses that id. cb takes no arguments
    /// and runs only for err_no 0.
    /// </summary>
    public IEnumerator AgreeUserPolicy (Action cb)
    {
      GameManager.corresponding = true;

      m_playerData.id = SingletonMonoBehaviour<GetPlayerID>.Instance.id;

      var paramStr = JsonConvert.SerializeObject (m_playerData);
      var urlStr = urlBase + "/user/agree_contract?p=" + jsonToEscapedParam.correct (paramStr);

      var coroutine = SendUrlWithRetry(urlStr);
      yield return StartCoroutine(coroutine);
      var www = (WWW)coroutine.Current;
      GameManager.corresponding = false;
      if (www.error == null) {
        var errStr = www.text;
        NotEditor.Debug.Log ("result -> " + errStr);
        var obj = JsonConvert.DeserializeObject<ErrorInfo> (errStr);
        if (obj != null && obj.err_no == 0) {
          cb.Invoke();
        } else {
          NotEditor.Debug.Log ("error " + obj);
          gm.DisplayErrorInfo (www);
        }
      } else {
        StartCoroutine (ManageServerError (www));
      }
    }

    /// <summary>
    /// Looks up the shop item for product_id in the master data and reports its kakaku as revenue
    /// in JPY, using product_id as the transaction id. PurchaseProductFunc calls it after consuming
    /// the purchase. The event is created with a fixed token string.
    /// </summary>
    public void trackAdjustEvent(string product_id) {
  		var _item = MasterData.shop_item.forProductId(product_id);
  		var adjust = new com.adjust.sdk.AdjustEvent("ADJUST_EVENT_TOKEN");
  		adjust.setRevenue(_item.kakaku, "JPY");
  		adjust.setTransactionId(product_id);
  	  com.adjust.sdk.Adjust.trackEvent(adjust);
  	}
}

using UnityEngine;
using Pritevo.Utility;

namespace Pritevo.Configurate
{
    public class Config : SingletonMonoBehaviour<Config>
    {
        [HideInInspector]
        public ConfigObject configObject;
        public ConfigObject configObject_Debug;
        public ConfigObject configObject_Release;

        public override void Awake()
        {
            base.Awake();
            if (Config.Instance.configObject == null)
            {
                Config.Instance.configObject = configObject_Release;
                Config.Instance.configObject.is_ios_omikuji = false;
            }

            DontDestroyOnLoad(gameObject);
        }
    }

    public class ConfigObject : ScriptableObject
    {
        public string config_name;

        /// <summary>
        /// サーバーURLのルート（本番かStage）
        /// </summary>
        [HideInInspector]
        public string url_root;

        /// <summary>
        /// アプリバージョン
        /// </summary>
        public string app_version;
        /// <summary>
        /// アセットバンドルのルート
        /// </summary>
        public string asset_bundle_root_folder;
        /// <summary>
        /// アセットバンドルのベースURL
        /// </summary>
        public string asset_bundle_base_url;

        /// <summary>
        /// 初期ステージ
        /// </summary>
        public string stage_num;
        public string test_team_num;
        /// <summary>
        /// 敵キャラのID
        /// </summary>
        public string enemy_character_id;
        /// <summary>
        /// 味方キャラのID
        /// </summary>
        public string own_character_id;
        /// <summary>
        /// Haruna中級用intパラメータリスト ex) "1,2"
        /// </summary>
        public string ralmerex_list;
        /// <summary>
        /// コストダメージ減算の割合
        /// </summary>
        public string damage_divide_own;
        public string damage_divide_ene;
        /// <summary>
        /// BGMのマスタボリュームを調整
        /// </summary>
        public float bgmMasterVolume;
        /// <summary>
        /// SEのマスタボリュームを調整
        /// </summary>
        public float seMasterVolume;

        /// <summary>
        /// 0以外の時にチェインタイムを超過する
        /// </summary>
        public int chain_time_mul;
        /// <summary>
        /// 非常召喚で敵側が天地人or激烈のパラメータの場合の倍率（プラス）
        /// </summary>
        public int ene_hit_status;
        /// <summary>
        /// 非常召喚で味方側が天地人or激烈のパラメータの場合の倍率
        /// </summary>
        public int own_hit_status;

        /// <summary>
        /// 感謝祭モード。ログインボーナスをたくさん出します
        /// </summary>
        public bool festa_mode;
        /// <summary>
        /// アセットバンドルの強制再ロード。キャッシュが古い時に指定。
        /// </summary>
        public bool is_force_ab_load;

        /// <summary>
        /// 現在のマスタがserver側のが新しければ強制DL
        /// </summary>
        public bool is_force_master_data_load;

        /// <summary>
        /// デバッグ情報を結果画面に出力する
        /// </summary>
        public bool is_debug_info;

        /// <summary>
        /// viewer仕様
        /// </summary>
        public bool is_viewer;

        /// <summary>
        /// 暗号化をしない
        /// </summary>
        public bool is_not_crypto;

        /// <summary>
        /// タイトルをスキップ
        /// </summary>
        public bool is_skip_title;

        /// <summary>
        /// 開発者情報のシートをチームボタンにいれる
        /// </summary>
        public bool is_delete_debugbuttons;

        /// <summary>
        /// 連打モード
        /// </summary>
        public bool is_ingame_loop;

        /// <summary>
        /// 引き分けモード
        /// </summary>
        public bool is_fix_winlose_gage;

        /// <summary>
        /// 特定のWave数でゲームを終了する
        /// </summary>
        public int is_fix_wave;

        /// <summary>
        /// デバッグ召喚モード
        /// </summary>
        public bool is_auto_shutsujin;

        /// <summary>
        /// 必殺技のみ
        /// </summary>
        public bool is_auto_powerattack;

        /// <summary>
        /// 画面上にコンソールを出す
        /// </summary>
        public bool is_debug_console;

        /// <summary>
        /// 拠点を強制で行けるようにする
        /// </summary>
        public bool is_kyousei_knockback;

        /// <summary>
        /// 毒のトラップがずっとダメージを食らう
        /// </summary>
        public float trap_doku_time;

        /// <summary>
        /// 炎のトラップ（！）がずっとダメージを食らう
        /// </summary>
        public float trap_fire_time;

        /// <summary>
        /// IOS
        /// </summary>
        [HideInInspector]
        public bool is_ios_omikuji;

        public string debug_telop;
        public string debug_cutin;

        public bool debug_is_able_continue;
        public string debug_bg_name;

        public float debug_value_0;
        public float debug_value_1;
        public float debug_value_2;
        public float debug_value_3;
    }
}

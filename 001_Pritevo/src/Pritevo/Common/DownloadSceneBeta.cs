/*
 * 各シーンで使用しているリソース等をキャッシュするシーン
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

using Pritevo.Utility;
using Pritevo.Configurate;

namespace Pritevo.Common
{
    /// <summary>
    /// Scene that waits for a player ID and then runs the version and maintenance checks. When
    /// asset bundles need downloading, it loads master data and caches the bundles while showing
    /// percent progress, then loads the start scene. Any error queued in DebugLog takes over with a
    /// dialog, and that path always ends by quitting the app.
    /// </summary>
    public class DownloadSceneBeta : SceneRoot
    {
        /// <summary>
        /// Shows the current step and, while caching, the download percentage.
        /// </summary>
        [SerializeField] UILabel statusLabel;
        [SerializeField] UIPanel basePanel;
        /// <summary>
        /// Restarted from the beginning when caching starts; fadeOut is restarted the same way once
        /// caching ends.
        /// </summary>
        [SerializeField] TweenAlpha fadeIn;
        [SerializeField] TweenAlpha fadeOut;

        [SerializeField] GameObject errorDialog;
        [SerializeField] GameObject uuidLabel;

        [SerializeField] GameObject btnObjYes;
        [SerializeField] GameObject btnObjNo;
        [SerializeField] GameObject btnObjOk;
        [SerializeField] UILabel errTitle;
        [SerializeField] UILabel errMsg;
        [SerializeField] UILabel errMsgAb;

        /// <summary>
        /// Which dialog button was pressed: 0 means none yet, 1 yes, 2 no, 3 OK. Each dialog
        /// coroutine resets it to 0 before showing, then polls until it is nonzero.
        /// </summary>
        int errorDialogSelection;

        /// <summary>
        /// Holds only the slide-out tween, so a new slide-in can kill it before its OnComplete
        /// deactivates the dialog that was just shown.
        /// </summary>
        private DG.Tweening.Tweener menuTween;

        /// <summary>
        /// Seconds of real time errorDialogProc waits before the first dialog when an error arrives
        /// while isReady is still false.
        /// </summary>
        public float errDispWait = 6f;

        void Start()
        {
            // Both start hidden, so the error dialog only appears through errorDialogMove.
            uuidLabel.SetActive (false);
            errorDialog.SetActive (false);
            StartCoroutine (_proc ());
        }

        IEnumerator _proc()
        {
            // Needs a GameObject named app_version with a UILabel somewhere in the loaded scenes,
            // because Find returns null when none matches.
            UILabel appVersion = GameObject.Find ("app_version").GetComponent<UILabel> ();
            appVersion.text = SingletonMonoBehaviour<Config>.Instance.configObject.app_version;

            // The forced-load config flag clears the bundle cache and TSV and saves the completion
            // flag as false. This is the same reset that a yes in the repair dialog performs.
            if (SingletonMonoBehaviour<Config>.Instance.configObject.is_force_ab_load == true) {
                AssetBundleManager.cleanCacheAndDeleteTSV ();
                FileController.Save ("abLoadComplete0630___", false);
            }

            // Any status other than NONE ends the wait, whether the ID lookup succeeded or not.
            while (SingletonMonoBehaviour<GetPlayerID>.Instance.status == GetPlayerID.ePlayerIDStatus.NONE) {
                yield return null;
            }

            // バージョンチェックとメンテチェック
            GameManager gameManager = GetComponent<GameManager> ();
            // The two checks run one after the other, and their results are read from static
            // GameManager fields below.
            yield return StartCoroutine (gameManager.CheckVersion ());
            yield return StartCoroutine (gameManager.CheckMaintenance ());
            NotEditor.Debug.Log ("メンテ中か？ = " + GameManager.maintenanceMode + ", バージョンアップ必要か？ = " + GameManager.needVersionUp);

            // Maintenance or a required version update skips all downloading, and control falls
            // straight through to the scene load at the end.
            if (GameManager.maintenanceMode == true || GameManager.needVersionUp == true) {
            } else {
                statusLabel.text = "更新ファイルの確認中";
                NotEditor.Debug.Log ("chk:dlsb:001.");

                // After AssetBundleManager is ready, downloading happens only when there was no
                // www error and a download is required. Otherwise this block is skipped and the
                // start scene loads directly.
                while (SingletonMonoBehaviour<AssetBundleManager>.Instance.isReady == false) {
                    yield return null;
                }
                NotEditor.Debug.Log ("chk:dlsb:002.");

                if (string.IsNullOrEmpty (AssetBundleManager.DownloadInfo.wwwError) == true && AssetBundleManager.DownloadInfo.isRequiredToDownload == true) {
                    // Keeps the screen awake during the download; the system setting is restored
                    // after the fade-out starts.
                    Screen.sleepTimeout = SleepTimeout.NeverSleep;
                    NotEditor.Debug.Log ("chk:dlsb:003.");
                    yield return new WaitForSeconds (1f);

                    fadeIn.ResetToBeginning ();
                    fadeIn.enabled = true;
                    NotEditor.Debug.Log ("chk:dlsb:004.");
                    // Marks the UI as shown, so an error raised from here on gets its dialog
                    // without the errDispWait delay.
                    isReady = true;

                    // マスタデータのロード
                    // ※現在、マスタデータの現物はMastarDataとして配布されている物だけで、サーバからのダウンロードは行っていない。
                    yield return StartCoroutine (SingletonMonoBehaviour<Pritevo.MasterDataManager.MasterData>.Instance.LoadData ());
                    NotEditor.Debug.Log ("chk:dlsb:0041.");
                    // Either the completion flag or the error flag ends this wait, and the bundle
                    // download below starts in both cases.
                    while (Pritevo.MasterDataManager.MasterData.isComplete == false && Pritevo.MasterDataManager.MasterData.isError == false) {
                        yield return null;
                    }
                    NotEditor.Debug.Log ("chk:dlsb:005.");

                    // Started without yield, so this coroutine can keep polling and update the
                    // percentage every frame while the download runs.
                    StartCoroutine (SingletonMonoBehaviour<AssetBundleManager>.Instance.downloadAssetBundlesForCache ());

                    while (AssetBundleManager.DownloadInfo.isDownloadCompleted == false) {
                        // Once an error dialog has taken over, this coroutine parks forever, so it
                        // never reaches the scene load while the dialog leads to Application.Quit.
                        if (SingletonMonoBehaviour<DebugLog>.Instance.isErrorAndQuit == true) {
                            while (true) {
                                yield return null;
                            }
                        }

                        // Example: 3,000,000 of 12,000,000 bytes gives a ratio of 0.25, and
                        // FloorToInt(25.0) is shown as " 25%" because {0, 3} pads it to width 3.
                        float ratio = (float)AssetBundleManager.DownloadInfo.totalBytesDownloaded / (float)AssetBundleManager.DownloadInfo.calcDownloadingBytes ();

                        statusLabel.text = string.Format ("ダウンロード中: {0, 3}%", Mathf.FloorToInt (ratio * 100));

                        yield return null;
                    }

                    statusLabel.text = "ダウンロード終了";
                    NotEditor.Debug.Log ("chk:dlsb:006.");

                    // ダウンロードが終了した場合は、リソース更新が必要な場合は必ずここまでくるので、確実に更新されるので。
                    // 本当は、ダウンロードが完了されないとおかしいが、
                    // アセットバンドルのダウンロードが終了を確認する方法が良くわからない感じなので、
                    // とりあえず、データを丸ごと取ってきているので、多分大丈夫だろうでこんな処理。
                    FileController.Save ("abLoadComplete0630___", true);

                    // Leaves the finished message on screen for one second before the fade-out.
                    yield return new WaitForSeconds (1f);
                    NotEditor.Debug.Log ("chk:dlsb:007.");
                    fadeOut.ResetToBeginning ();
                    fadeOut.enabled = true;

                    Screen.sleepTimeout = SleepTimeout.SystemSetting;
                }
                NotEditor.Debug.Log ("chk:dlsb:010.");
            }

            // Skipped when an error has taken over. Otherwise the viewer config flag chooses
            // SS5Viewer instead of TitleScene.
            if (SingletonMonoBehaviour<DebugLog>.Instance.isErrorAndQuit == false) {
                string startSceneName = SingletonMonoBehaviour<Config>.Instance.configObject.is_viewer ? "SS5Viewer" : "TitleScene";
                SingletonMonoBehaviour<SceneManager>.Instance.loadScene (startSceneName);
            }
        }

        void Update()
        {
            // Only the first queued error gets a dialog, and only if no dialog is running yet. The
            // list is cleared either way, so any later errors are dropped.
            if (SingletonMonoBehaviour<DebugLog>.Instance.errorInfoList.Count > 0) {
                if (SingletonMonoBehaviour<DebugLog>.Instance.isErrorAndQuit == false) {
                    CorrespondenceManager.ErrorInfo info = SingletonMonoBehaviour<DebugLog>.Instance.errorInfoList [0];
                    // Set before the coroutine starts, so the download loop and this check stop
                    // reacting on the same frame.
                    SingletonMonoBehaviour<DebugLog>.Instance.isErrorAndQuit = true;

                    StartCoroutine (errorDialogProc (info.err_no, info.err_msg));
                }
                SingletonMonoBehaviour<DebugLog>.Instance.errorInfoList.Clear ();
            }
        }

        IEnumerator errorDialogProc(int err_no, string err_msg)
        {
            // Waits in real time, so the delay still passes when Time.timeScale is 0.
            if (isReady == false) {
                isReady = true;
                yield return new WaitForSecondsRealtime (errDispWait);
            }

            yield return _errorDialog (err_no, err_msg);

            // Codes 5500 to 5599 get a second dialog that offers to repair the downloaded data.
            // The app quits after either path, whatever the answer.
            if (err_no >= 5500 && err_no < 5600) {
                yield return _abDialog (err_no, err_msg);
            }

            Application.Quit ();
        }

        IEnumerator _errorDialog(int err_no, string err_msg)
        {
            // The check is case-sensitive and matches the three words anywhere, in any order. On a
            // match the player's uuid is appended after a blank line, if it is known.
            if (err_msg.IndexOf ("user") != -1 && err_msg.IndexOf ("not") != -1 && err_msg.IndexOf ("found") != -1) {
                string uuid = SingletonMonoBehaviour<GetPlayerID>.Instance.uuid;
                if (string.IsNullOrEmpty (uuid) == false) {
                    err_msg += "\n\n" + uuid;
                }
            }

            errorDialogSelection = 0;

            btnObjYes.SetActive (false);
            btnObjNo.SetActive (false);
            btnObjOk.SetActive (true);

            errTitle.text = "システムエラー";
            // [000000] is an NGUI color tag that makes the text black. For example, code 5501 with
            // message timeout shows "5501 : timeout".
            errMsg.text = "[000000]" + err_no + " : " + err_msg;

            errorDialogMove ();
            // Only the OK button is active here, so in practice btnOK's value 3 ends this wait.
            while (errorDialogSelection == 0) {
                yield return null;
            }

            errorDialogMove (true);
            // Continues before the 0.5 s slide-out has finished.
            yield return new WaitForSecondsRealtime (0.3f);
        }

        IEnumerator _abDialog(int err_no, string err_msg)
        {
            errorDialogSelection = 0;

            btnObjYes.SetActive (true);
            btnObjNo.SetActive (true);
            btnObjOk.SetActive (false);

            errTitle.text = "確認";
            errMsg.text = string.Empty;
            errMsgAb.text = "[000000]ダウンロードするデータの修復を行いますか？\n\n[ff0000]※データのダウンロードサイズが大きい為\nWifi環境などの通信環境の良いところで\n実行してください。";

            errorDialogMove ();

            while (errorDialogSelection == 0) {
                yield return null;
            }

            // Yes clears the bundle cache and TSV and saves the completion flag as false. No
            // leaves everything as it is.
            if (errorDialogSelection == 1) {
                AssetBundleManager.cleanCacheAndDeleteTSV ();
                FileController.Save ("abLoadComplete0630___", false);
            }

            errorDialogMove (true);
            // The 0.7 s wait outlasts the 0.5 s slide-out, so the dialog has left the screen
            // before the caller quits the app.
            yield return new WaitForSecondsRealtime (0.7f);
        }

        // OnClick
        public void btnYes()
        {
            // These handlers only record the choice; the waiting coroutine reacts to it on its
            // next frame.
            errorDialogSelection = 1;
        }

        public void btnNo()
        {
            errorDialogSelection = 2;
        }

        public void btnOK()
        {
            errorDialogSelection = 3;
        }

        /// <summary>
        /// Slide-in kills any pending slide-out, activates the dialog, places it 800 units below
        /// and moves it to the origin in 0.5 s. Slide-out moves it back down and deactivates it on
        /// completion. SetUpdate(true) uses unscaled time, so both tweens still run when timeScale
        /// is 0.
        /// </summary>
        private void errorDialogMove(bool isOut = false)
        {
            if (isOut == false){
                if (menuTween != null) {
                    menuTween.Kill ();
                }
                errorDialog.SetActive (true);
                errorDialog.transform.localPosition = new Vector3 (0f, -800f, 0f);
                errorDialog.transform.DOLocalMove (new Vector3 (0f, 0f, 0f), 0.5f).SetUpdate (true);
            } else {
                menuTween = errorDialog.transform.DOLocalMove (new Vector3 (0f, -800f, 0f), 0.5f).SetUpdate (true).OnComplete(_comp_errorDialog);
            }
        }

        /// <summary>
        /// Runs when the slide-out finishes; clearing menuTween stops a later slide-in from killing
        /// a finished tween.
        /// </summary>
        private void _comp_errorDialog()
        {
            errorDialog.SetActive (false);
            menuTween = null;
        }
    }
}

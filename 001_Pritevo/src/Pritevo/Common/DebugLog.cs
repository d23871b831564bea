/*
 * Keeps an on-screen debug console. Awake hooks Unity's log callback, HandleLog writes each
 * accepted message into a fixed-size ring buffer, and Update redraws a scrolled window of that
 * buffer into an NGUI label. bufStt marks the oldest entry and bufEnd the next slot to write, and
 * once the buffer is full new lines overwrite the oldest. open, close and hide switch the panel
 * between expanded, button-only and invisible states. send uploads the buffered text with the
 * player id through a CorrespondenceManager coroutine, and registError collects up to 100 error
 * records.
 */
namespace Pritevo.Common
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Pritevo.Utility;
    using UnityEngine;

    public class DebugLog : SingletonMonoBehaviour<DebugLog>
    {
        /// <summary>
        /// Ring buffer capacity; the array is sized from it in Awake, so changing it afterwards
        /// breaks the modulo indexing.
        /// </summary>
        public int logLineMax = 1000;
        /// <summary>
        /// Most lines shown at once; older lines are reached by moving scrollPos.
        /// </summary>
        public int logDispMax = 20;
        public int fontSize = 0x20;
        public int lineLenMax = 200;
        public int lineId = 1;
        /// <summary>
        /// Comma-separated substrings; when non-empty, messages other than warnings and errors are
        /// kept only if they contain one of them.
        /// </summary>
        public string loggingContainThisString;
        public string[] buffer;
        /// <summary>
        /// Index of the oldest stored line.
        /// </summary>
        public int bufStt;
        /// <summary>
        /// Index of the next slot to write; it equals bufStt both when the buffer is empty and when
        /// it is full.
        /// </summary>
        public int bufEnd;
        private bool isRefresh;
        public bool isErrorAndQuit;
        public bool isRefreshEveryFrame;
        public UILabel uiLabel;
        public GameObject openButton;
        public GameObject closeButton;
        public GameObject sendButton;
        public GameObject uidText;
        public GameObject memMonoText;
        public GameObject memResvText;
        public GameObject displayObj;
        /// <summary>
        /// Scroll value from 0 to 1, where 1 shows the newest lines and 0 the oldest.
        /// </summary>
        public float scrollPos;
        public bool isDefaultOpen;
        public bool isDispUid;
        public List<CorrespondenceManager.ErrorInfo> errorInfoList;
        private bool isHandleLog;
        /// <summary>
        /// 0 means hidden, 1 expanded, and 2 collapsed to the open button.
        /// </summary>
        private int openStat;
        private uint monoNow;
        private uint monoPeak;
        private uint monoAll;
        private uint totalNow;
        private uint totalPeak;
        private uint totalAll;

        public override void Awake()
        {
            UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
            this.buffer = new string[this.logLineMax];
            this.errorInfoList = new List<CorrespondenceManager.ErrorInfo>();
            // Every panel object must be assigned, because open and hide call SetActive on each
            // one.
            if (this.isDefaultOpen)
            {
                this.open();
            }
            else
            {
                this.hide();
            }
            this.isHandleLog = true;
            Application.logMessageReceived += new Application.LogCallback(this.HandleLog);
        }

        public void DisableLog()
        {
            if (this.isHandleLog)
            {
                this.isHandleLog = false;
                // A new delegate for the same method on this instance compares equal, so this
                // removes the one added in Awake.
                Application.logMessageReceived -= new Application.LogCallback(this.HandleLog);
            }
            this.hide();
        }

        public void enable()
        {
            // Only lifts a hidden panel to the collapsed state; an open or collapsed panel is left
            // as it is.
            if (this.openStat == 0)
            {
                this.close();
            }
        }

        public void open()
        {
            this.openStat = 1;
            this.openButton.SetActive(false);
            this.closeButton.SetActive(true);
            this.sendButton.SetActive(true);
            this.uidText.SetActive(true);
            this.memMonoText.SetActive(true);
            this.memResvText.SetActive(true);
            this.displayObj.SetActive(true);
        }

        public void close()
        {
            this.openStat = 2;
            this.openButton.SetActive(true);
            this.closeButton.SetActive(false);
            this.sendButton.SetActive(false);
            this.uidText.SetActive(false);
            this.memMonoText.SetActive(false);
            this.memResvText.SetActive(false);
            this.displayObj.SetActive(false);
        }

        public void hide()
        {
            this.openStat = 0;
            this.openButton.SetActive(false);
            this.closeButton.SetActive(false);
            this.sendButton.SetActive(false);
            this.uidText.SetActive(false);
            this.memMonoText.SetActive(false);
            this.memResvText.SetActive(false);
            this.displayObj.SetActive(false);
        }

        public void send()
        {
            Pritevo.Utility.NotEditor.Debug.Log("Log sending...");
            base.StartCoroutine(this._sendLog());
        }

        private IEnumerator _sendLog()
        {
            Pritevo.Utility.NotEditor.Debug.Log("chk:lsd:001.");
            // Each send adds another CorrespondenceManager component to this object.
            CorrespondenceManager cm = base.gameObject.AddComponent<CorrespondenceManager>();
            Pritevo.Utility.NotEditor.Debug.Log("chk:lsd:0011.");
            string logs = string.Empty;
            int pos = this.bufStt;
            int cou = 0;
            // Walks forward from the oldest line, joining entries with '|', until it reaches an
            // empty slot or has taken a full lap of logLineMax entries.
            while (true)
            {
                if (this.buffer[pos] == null)
                {
                    break;
                }
                if (cou >= this.logLineMax)
                {
                    break;
                }
                logs = logs + this.buffer[pos] + "|";
                pos = (pos + 1) % this.logLineMax;
                cou++;
            }
            Pritevo.Utility.NotEditor.Debug.Log("chk:lsd:002.");
            CorrespondenceManager.AddLogParam logParam = new CorrespondenceManager.AddLogParam();
            logParam.id = SingletonMonoBehaviour<GetPlayerID>.Instance.id;
            logParam.log = logs;
            Pritevo.Utility.NotEditor.Debug.Log("chk:lsd:003.");
            // Waits until the upload coroutine has finished.
            yield return base.StartCoroutine(cm.AddLog(logParam, null));
            Pritevo.Utility.NotEditor.Debug.Log("chk:lsd:004.");
        }

        public void HandleLog(string logString, string stackTrace, LogType type)
        {
            if (this.isHandleLog && (logString != null) && (stackTrace != null))
            {
                bool flag = true;
                // Warnings and errors are tagged and always kept; every other log type goes
                // through the substring filter below.
                if (type == LogType.Warning)
                {
                    logString = "WRN:" + logString;
                }
                else if (type == LogType.Error)
                {
                    logString = "ERR:" + logString;
                }
                else if (!string.IsNullOrEmpty(this.loggingContainThisString))
                {
                    flag = false;
                    char[] separator = new char[] { ',' };
                    foreach (string str in this.loggingContainThisString.Split(separator))
                    {
                        if (logString.IndexOf(str) != -1)
                        {
                            flag = true;
                            break;
                        }
                    }
                }
                if (flag)
                {
                    // A filled slot at bufEnd means the buffer has wrapped, so the oldest line is
                    // dropped by moving bufStt past it. With 1000 slots, the 1001st line
                    // overwrites slot 0 and bufStt becomes 1.
                    if (this.buffer[this.bufEnd] != null)
                    {
                        this.bufStt = (this.bufEnd + 1) % this.logLineMax;
                    }
                    // The line number is right-aligned in five characters, for example '   42 :
                    // ERR:msg'.
                    this.buffer[this.bufEnd] = $"{this.lineId++, 5} : " + logString;
                    this.bufEnd = (this.bufEnd + 1) % this.logLineMax;
                    this.isRefresh = true;
                }
            }
        }

        public void registError(int err_no, string err_msg)
        {
            CorrespondenceManager.ErrorInfo info = new CorrespondenceManager.ErrorInfo();
            info.err_no = err_no;
            info.err_msg = err_msg;
            this.registError(info);
        }

        public void registError(CorrespondenceManager.ErrorInfo errorInfo)
        {
            // Error 800 is skipped while the flag stored under that key is true. The list stops
            // growing at 100 entries, and later errors are dropped silently.
            if (((errorInfo.err_no != 800) || !FileController.Load<bool>("abLoadComplete0630___")) && (this.errorInfoList.Count < 100))
            {
                Pritevo.Utility.NotEditor.Debug.Log("registError(). errInfo = " + errorInfo);
                this.errorInfoList.Add(errorInfo);
            }
        }

        public void scrollMove()
        {
            // UIProgressBar.current is set only while an NGUI bar's change notification runs, so
            // this must be called from that notification.
            this.scrollPos = UIProgressBar.current.value;
            this.isRefresh = true;
        }

        public void scrollDoubleTap()
        {
            this.close();
            Pritevo.Utility.NotEditor.Debug.Log("scrollDoubleTap()");
        }

        private void Update()
        {
            // Memory figures are sampled only in debug builds, and the peaks keep the largest
            // value seen so far.
            if (Pritevo.Utility.NotEditor.Debug.isDebugBuild)
            {
                this.monoNow = Profiler.GetMonoUsedSize();
                this.monoAll = Profiler.GetMonoHeapSize();
                if (this.monoNow > this.monoPeak)
                {
                    this.monoPeak = this.monoNow;
                }
                this.totalNow = Profiler.GetTotalAllocatedMemory();
                this.totalAll = Profiler.GetTotalReservedMemory();
                if (this.totalNow > this.totalPeak)
                {
                    this.totalPeak = this.totalNow;
                }
            }
            // An empty slot at bufStt means nothing has been logged yet, so nothing is drawn.
            if (this.buffer[this.bufStt] != null)
            {
                // The UID is written once fake_id is non-zero. Because both labels sit behind
                // isDispUid, the memory labels are refreshed only until then.
                if (!this.isDispUid)
                {
                    if ((SingletonMonoBehaviour<GetPlayerID>.Instance != null) && (SingletonMonoBehaviour<GetPlayerID>.Instance.fake_id != 0))
                    {
                        this.isDispUid = true;
                        this.uidText.GetComponent<UILabel>().text = "UID = " + SingletonMonoBehaviour<GetPlayerID>.Instance.fake_id;
                    }
                    if (Pritevo.Utility.NotEditor.Debug.isDebugBuild)
                    {
                        // Byte counts are divided by 1048576 to show the current and peak values
                        // in megabytes.
                        uint num = 0x100000;
                        this.memMonoText.GetComponent<UILabel>().text = "H: no=" + (this.monoNow / num) + ", pk=" + (this.monoPeak / num) + ", al=" + this.monoAll + " MB";
                        this.memResvText.GetComponent<UILabel>().text = "T: no=" + (this.totalNow / num) + ", pk=" + (this.totalPeak / num) + ", al=" + this.totalAll + " MB";
                    }
                }
                if (this.isRefresh || this.isRefreshEveryFrame)
                {
                    this.isRefresh = false;
                    string text = string.Empty;
                    int num2 = this.bufStt;
                    // Number of stored lines; a result of 0 can only mean a full buffer here,
                    // because the empty case was excluded above.
                    int lineCount = ((this.bufEnd - this.bufStt) + this.logLineMax) % this.logLineMax;
                    if (lineCount == 0)
                    {
                        lineCount = this.logLineMax;
                    }
                    int overflow = lineCount - this.logDispMax;
                    if (overflow > 0)
                    {
                        int scrollOffset = (int) (overflow * (1f - this.scrollPos));
                        num2 = (this.bufEnd - this.logDispMax - scrollOffset + this.logLineMax) % this.logLineMax;
                        lineCount = this.logDispMax;
                    }
                    // Slot of the newest line; when it is drawn, an [EOF] marker follows it.
                    int num3 = (this.bufEnd - 1 + this.logLineMax) % this.logLineMax;
                    int num4 = 0;
                    int index = num2;
                    while (num4 < lineCount)
                    {
                        if (this.buffer[index] != null)
                        {
                            int length;
                            if (num4 > 0)
                            {
                                text = text + "\n";
                            }
                            string line;
                            // Only the first line of a multi-line entry is shown, and it is then
                            // cut to lineLenMax characters.
                            if ((length = this.buffer[index].IndexOf('\n')) != -1)
                            {
                                line = this.buffer[index].Substring(0, length);
                            }
                            else
                            {
                                line = this.buffer[index];
                            }
                            if (line.Length > this.lineLenMax)
                            {
                                line = line.Substring(0, this.lineLenMax);
                            }
                            text = text + line;
                            if (index == num3)
                            {
                                text = text + "\n[EOF]";
                            }
                        }
                        num4++;
                        index = (index + 1) % this.logLineMax;
                    }
                    this.uiLabel.text = text;
                    this.uiLabel.fontSize = this.fontSize;
                }
            }
        }
    }
}

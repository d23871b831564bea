/*
 * Runs the score-attack result screen. Awake hides the labels and OK button, and Init fills them
 * from a ScoreAttackResultInfo and starts DisplayExpression, which reveals each title and value
 * with a zoom-and-fade before showing the OK button. DisplayRewardDialogs shows one reward per
 * dialog and calls itself again from each dialog's OK until the list is empty; Close then fades
 * out and tears the screen down. OnSkip runs the reveal at high time scale, and is_show_ok_buton
 * is the flag shared by the reveal and the skip.
 */
using UnityEngine;
using System.Collections;
using Pritevo.Audio;
using DG.Tweening;
using System.Collections.Generic;
using Pritevo.SceneParameter;


using Pritevo;
using Pritevo.Utility;

public class ScoreAttackResultManager : MonoBehaviour
{
	private const int MIN_VALUE = 60;
	private const int HOUR_VALUE = 3600;

	private UILabel scr_ttl;
	private UILabel scr_val;
	private UILabel rnk_ttl;
	private UILabel rnk_val;

	public struct ScoreAttackResultInfo
	{
		public int score;
		public int rank;
		public List<Item> reward;
		public int clear_time;
	}

	[SerializeField]
	private ConfirmWindow windowPrefab;
	ConfirmWindow window;

	[SerializeField]
	private GameObject confettiPrefab;
	GameObject confetti;


	UIButton okBtn;
	GameObject m_tabBg;
	PageInfo pageInfo;

	[SerializeField]
	private CardImage cardImage;

	[SerializeField]
	private GameObject darkScreenPrefab;
	DarkScreen darkScreen;

	bool is_show_ok_buton;

	List<Item> m_reward;

	public static string GetTimeString(int time)
	{
		// Example: 3725 seconds gives hour 1, minute (3725 - 3600) / 60 = 2 and second 125 - 120 =
		// 5, formatted as 01:02:05.
		int hour = time / HOUR_VALUE;
		int minute = (time - hour * HOUR_VALUE) / MIN_VALUE;
		int second = (time - hour * HOUR_VALUE) - minute * MIN_VALUE;

		return string.Format("{0:D2}:{1:D2}:{2:D2}", hour, minute, second);
	}

	void Awake()
	{
		// Every label and the OK button start hidden so that DisplayExpression can reveal them one
		// at a time.
		this.scr_ttl = this.transform.FindChild("ScoreLabel").GetComponent<UILabel>();
		this.scr_ttl.gameObject.SetActive(false);

		this.scr_val = this.transform.FindChild("ScoreValue").GetComponent<UILabel>();
		this.scr_val.gameObject.SetActive(false);

		this.rnk_ttl = this.transform.FindChild("RankingLabel").GetComponent<UILabel>();
		this.rnk_ttl.gameObject.SetActive(false);

		this.rnk_val = this.transform.FindChild("RankingValue").GetComponent<UILabel>();
		this.rnk_val.gameObject.SetActive(false);

		this.okBtn = this.transform.FindChild("OKButton").GetComponent<UIButton>();
		this.okBtn.gameObject.SetActive(false);

		AudioManager.Instance.playBGM (FileName.bgm["result"]);
	}

	// Use this for initialization
	void Start ()
	{
		pageInfo = GameObject.Find ("PageInfo").GetComponent<PageInfo> ();
		pageInfo.SetLabelWithExpression("リザルト","今回のチャレンジモードの結果です。");
		this.confetti = Instantiate (confettiPrefab) as GameObject;
		StartCoroutine (_SceneParameter_SaveLoadArg_clear());
	}

	/// <summary>
	/// リザルトの途中で、他の画面に移動後バックするとresult = ～～のスクリプトが実行されるため、
	/// そこをほんの少し遅らせてclearを呼び出す。
	/// </summary>
	IEnumerator _SceneParameter_SaveLoadArg_clear()
	{
		yield return new WaitForSeconds(0.2f);
		SceneParameter_SaveLoadArg.clear ();
	}

	public void Init(ScoreAttackResultInfo info, GameObject tabBg = null)
	{
		// A clear time of zero or less means a score run, which is shown in points. Otherwise the
		// time is formatted as in GetTimeString and the score title is replaced.
		if (info.clear_time <= 0) {
			scr_val.text = info.score.ToString () + " 点";
		} else {
			int hour = info.clear_time / HOUR_VALUE;
			int minute = (info.clear_time - hour * HOUR_VALUE) / MIN_VALUE;
			int second = (info.clear_time - hour * HOUR_VALUE) - minute * MIN_VALUE;

			scr_val.text = string.Format("{0:D2}:{1:D2}:{2:D2}", hour, minute, second);
			scr_ttl.text = "クリアタイム";
		}
		rnk_val.text = info.rank.ToString () + " 位";

		// Only the list reference is kept, so when DisplayRewardDialogs removes entries, the
		// caller's list is emptied too.
		this.m_reward = info.reward;


		StartCoroutine (DisplayExpression());

		m_tabBg = tabBg;
	}

	IEnumerator DisplayExpression()
	{
		// Titles use a zero duration and values the default one second, so the full reveal takes
		// about nine seconds before the OK button appears.
		yield return new WaitForSeconds (2f);

		this.scr_ttl.gameObject.SetActive (true);
		yield return StartCoroutine (FocusAndFade (this.scr_ttl, 0f));
		yield return new WaitForSeconds (1f);

		this.scr_val.gameObject.SetActive (true);
		yield return StartCoroutine (FocusAndFade (this.scr_val));
		yield return new WaitForSeconds(1f);


		this.rnk_ttl.gameObject.SetActive(true);
		yield return StartCoroutine( FocusAndFade(this.rnk_ttl , 0f));
		yield return new WaitForSeconds (1f);

		this.rnk_val.gameObject.SetActive (true);
		yield return StartCoroutine( FocusAndFade(this.rnk_val));
		yield return new WaitForSeconds(2f);

		this.ShowOkButton ();
	}

	void ShowOkButton()
	{
		this.okBtn.gameObject.SetActive (true);

		this.is_show_ok_buton = true;
	}


	IEnumerator FocusAndFade(UILabel label, float duration = 1)
	{
		// Only the x scale is read, and DOScale with one float sets all axes to it, so the label
		// is assumed to be uniformly scaled.
		var originScale = label.transform.localScale.x;
		label.enabled = true;
		label.transform.localScale = label.transform.localScale * 3f;
		label.alpha = 0;

		var completeAlpha = false;
		DOTween.To(() => label.alpha, x => label.alpha = x, 1, duration)
			.OnComplete(() => completeAlpha = true);
		var completeScale = false;
		label.transform.DOScale(originScale, duration)
			.OnComplete(() => completeScale = true);
		// The coroutine ends only when both the fade and the scale tween have completed, so a
		// caller yielding on it waits for the slower one.
		while (!completeAlpha || !completeScale)
		{
			yield return null;
		}
	}



	/// <summary>
	/// リザルトにおいて、取得報酬のダイアログを表示
	/// </summary>
	public void DisplayRewardDialogs()
	{
		NotEditor.Debug.Log ("スコア報酬はあと" + (m_reward != null ? m_reward.Count : 0) + "個");

		//報酬が存在するかどうか
		if (m_reward != null && m_reward.Count >= 1) {
			// Hiding the OK button stops it from being pressed again while the dialogs run.
			if(this.okBtn.gameObject.activeInHierarchy)
			{
				this.okBtn.gameObject.SetActive(false);
			}

			Item item = m_reward [0];

			//報酬ウィンドウの制作
			this.window = Instantiate (windowPrefab).GetComponent<ConfirmWindow> ();
			GameManager.AdjustForUI (window.transform, GameObject.Find ("AnnounceLayer").transform);
			window.offset = new Vector3 (480, 0f, 0f);

			//画像
			CardImage img = Instantiate (cardImage);
			img.cardName = item.imageName;
			GameManager.AdjustForUI (img.transform, window.transform.FindChild ("ItemVisualPanel").transform,
				new Vector3 (-100, 15), Vector3.one * 0.5f);

			//文章
			string dialog = "スコア報酬獲得";
			string presentMsg;
			// Zeni shows the amount before the name; every other type shows the name, then the
			// amount with a 個 counter.
			if (item.itemType == Item.ItemType.Zeni) {
				presentMsg = "[ff0000]" + item.item_data.item_num.ToString () + item.name + "\n[000000]獲得しました。";
			} else if(item.itemType == Item.ItemType.RalmerexPiece) {
				presentMsg = "[ff0000]" + item.name + " " + item.item_data.item_num.ToString () +"個\n[000000]を獲得しました。";
			}
			else {
				presentMsg = "[ff0000]" + item.name + " " + item.item_data.item_num.ToString () +"個\n[000000]を獲得しました。";
			}
			// The callback credits Zeni to zeni and RalmerexPiece to ralmerex_free, gives other item
			// types no credit here, and then calls this method again for the next reward.
			window.InitOK (string.Empty ,  delegate () {
				AudioManager.Instance.playSE (FileName.se["accept"]);

				//ゼニーがもらえたら保存
				if(item.itemType == Item.ItemType.Zeni)
				{
					GameManager.m_player.data.zeni += item.item_data.item_num;
				}
				else if(item.itemType == Item.ItemType.RalmerexPiece)
				{
					GameManager.m_player.data.ralmerex_free += item.item_data.item_num;
				}

				DisplayRewardDialogs();
			}
			,dialog);

			Transform t = window.transform.FindChild ("TextEx10_greco");
			UILabel guideLabel = t.GetComponent<UILabel> ();
			guideLabel.enabled = true;
			guideLabel.text = presentMsg;
			guideLabel.fontSize = 30;
			guideLabel.color = Color.white;
			guideLabel.spacingX = -2;
			guideLabel.alignment = NGUIText.Alignment.Left;
			guideLabel.transform.localPosition = new Vector3 ( 110	, 15);
			// The item is removed as soon as its dialog is built. The callback keeps its own
			// captured item, and the recursive call sees the next one.
			m_reward.RemoveAt (0);

			AudioManager.Instance.playSE (FileName.se["showQuestReward"]);
		} else {
			this.Close ();
		}
	}

	public void PlayBtnSe()
	{
		AudioManager.Instance.playSE (FileName.se ["accept"]);
	}

	void Close()
	{
		// The dark screen fades out and back in. Its callback restores the challenge tab if one
		// was given, hides the result background, clears the result flags, restores the default
		// music, and destroys the confetti and this screen.
		this.darkScreen = Instantiate (darkScreenPrefab).GetComponent<DarkScreen> ();
		GameManager.AdjustForUI (this.darkScreen.transform, GameObject.Find ("AnnounceLayer").transform);

		this.darkScreen.FadeOutAndIn (delegate() {
			if(m_tabBg != null){
				m_tabBg.SetActive(true);
				m_tabBg.transform.FindChild("TabView").GetComponent<TabView>().ExecuteNodeAction("Challenge", true);
			}
			GameObject.Find("BGImageResult").GetComponent<SpriteRenderer>().enabled = false;
			GameManager.resulting = false;

			AudioManager.Instance.playBGM (FileName.bgm["default"]);

			pageInfo.inResult = false;
			Destroy(this.confetti);
			Destroy (this.gameObject);
		});
	}

	public void OnSkip()
	{
		// Skipping only works before the OK button shows; disabling the pressed button stops a
		// second skip coroutine from starting.
		if (!is_show_ok_buton) {
			NotEditor.Debug.Log ("OnSkip: " + this.gameObject);
			UIButton.current.enabled = false;
			StartCoroutine (SkipResult());
		}
	}

	IEnumerator SkipResult()
	{
		// At 100 times speed, the WaitForSeconds delays in DisplayExpression pass almost at once.
		// Particle playback is slowed by the same factor, so the confetti keeps its normal pace.
		Time.timeScale = 100;
		foreach ( var ps in confetti.transform.GetComponentsInChildren<ParticleSystem>()) {
			NotEditor.Debug.Log ("ParticleSystem: ", ps);
			ps.playbackSpeed = 1.0f / Time.timeScale;
		}


		while (!is_show_ok_buton) {
			yield return null;
			NotEditor.Debug.Log ("SkipResult: " + Time.frameCount);
		}

		Time.timeScale = 1;


		foreach ( var ps in confetti.transform.GetComponentsInChildren<ParticleSystem>()) {
			ps.playbackSpeed = 1.0f;
		}
	}
}

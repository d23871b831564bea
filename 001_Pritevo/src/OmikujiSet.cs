/*
 * Runs a short fortune-draw dialogue: Awake hides any open quest detail window, Start prepares the
 * dark screen and music, and the first Update that is not waiting on server traffic credits the
 * draw reward and picks the message script. AdvanceText then steps through the lines, handling
 * entries that start with '#' as commands, and past the last line fades out into Remove, which
 * restores the previous UI state and destroys this object.
 */
using UnityEngine;
using Pritevo.Audio;
using Pritevo.Utility;
using Debug = Pritevo.Utility.NotEditor.Debug;

public class OmikujiSet : MonoBehaviour {

	[SerializeField]
	UILabel
		messageField;
	string[]
		messages;

	[SerializeField]
	ConfirmWindow
		windowPrefab;
	ConfirmWindow
		window;

	/// <summary>
	/// advanceTextIsForbidden is recomputed every frame in Update and blocks AdvanceText unless the
	/// call is forced.
	/// </summary>
	bool
		advanceTextIsForbidden = false, //メッセージ進行を禁止する場合true
		fading = false; //選択禁止する場合true

	[SerializeField]
	DarkScreen
		darkScreenPrefab;
	DarkScreen
		darkScreen;
	Transform
		darkScreenLayer3;

	GameObject
		tabBackButton;

	[SerializeField]
	GameObject
		miniItem;

	int
		curLine; //現在表示中の行数

	[SerializeField]
	Texture[] bg;//0：通常、1：おみくじ
	public GameObject tabBg;

	bool isFadeInStarted;
	CorrespondenceManager.StOmikujiDraw_rv omikujiDraw_rv;
	GameObject questDetailWindow;
	bool questDetailWindowIsActive;

	void Awake()
	{
		transform.FindChild("BG").GetComponent<UITexture>().mainTexture = bg[0];
		questDetailWindow = GameObject.Find("QuestDetailWindow(Clone)");
		// The window's active state is remembered so Remove can restore it rather than always
		// reactivating it.
		if (questDetailWindow) {
			questDetailWindowIsActive = questDetailWindow.activeInHierarchy;
			questDetailWindow.SetActive(false);
		}
	}

	// Use this for initialization
	void Start () {
		darkScreenLayer3 = GameObject.Find("DarkScreenLayer3").transform;
		tabBackButton = GameObject.Find("Main Camera").GetComponent<GameManager>().tabBg.transform.GetChild(2).gameObject;
		
		AudioManager.Instance.playBGM(FileName.bgm["tutorial"],1f, 0f);
		darkScreen = Instantiate(darkScreenPrefab) as DarkScreen;
		darkScreen.transform.SetParent(darkScreenLayer3);
		darkScreen.transform.localScale = new Vector3 (10, 10, 1);
		darkScreen.fadeOutAtBegin = false;
		GameObject.Find("OutgameScene").GetComponent<Pritevo.Outgame.OutgameScene>().isReady = true;
	}

	// Update is called once per frame
	void Update () {
		// Nothing runs while GameManager.corresponding is set, so the one-time setup below waits
		// until it clears.
		if(GameManager.corresponding){ return; }


		advanceTextIsForbidden = (window != null || fading);

		if(isFadeInStarted == false)
		{
			isFadeInStarted = true;
			omikujiDraw_rv = GameObject.Find("Main Camera").GetComponent<GameManager>().omikujiDraw_rv;
			// Only a first draw today credits pieces; the local total after adding add_ralmerex is
			// compared with the server's ralmerex_free, and a mismatch only logs a warning.
			if(omikujiDraw_rv != null && omikujiDraw_rv.is_already_draw_today == false)
			{
				GameManager.m_player.ralmerexPieceFree += omikujiDraw_rv.add_ralmerex;
				if(GameManager.m_player.ralmerexPieceFree != omikujiDraw_rv.ralmerex_free)
				{
					Debug.LogWarning("榛名の数が合致しない！！");
				}
			}
			// The first-draw script splits into four entries, the last being the #RalmerexPiece
			// command at index 3; the repeat-visit script has no '|' and yields a single entry.
			messages = (omikujiDraw_rv != null && omikujiDraw_rv.is_already_draw_today == false ?
				"あなたを待っていました。|封印の塔が結界に覆われている今は、\nあなたが直接 榛名に近づくことはできません。|代わりに、一日に一度だけ\n" +
				"私から榛名のかけらを授けましょう。\nさぁこれを受け取りなさい。|#RalmerexPiece":
				"私はいつでもあなたを見守っています。\n幾多の試練にも臆することなく、志を同じくする\n仲間たちと共に歩んで行くのです。"
			).Split('|'); //テキスト分割

			StartCoroutine(darkScreen.FadeInAndDeleteWithDelay(1, 1.5f));
			messageField.text = messages[curLine];
		}
	}

	public void AdvanceText(bool forcefully = false, int index = 0)
	{
		if(GameManager.corresponding){ return; }


		if(advanceTextIsForbidden == true && forcefully == false)
		{
			Debug.Log("テキスト進行禁止中かつ強制でない");
			return;
		}

		curLine = index != 0 ? index : curLine + 1;

		// With the four-entry script, advancing from index 3 gives 4, which equals Length, so the
		// screen fades and Remove runs; the one-entry script reaches this on its first advance.
		if(messages.Length <= curLine)
		{
			Debug.Log("FadeOutForRemove()");
			darkScreen.FadeOutAndIn(()=> {Remove();}, 2.0f);
			return;
		}

		Debug.Log(" AdvanceText( curLine=" + curLine + " ) ");
		
		string text = messages[curLine];

		// Lines beginning with '#' are commands and are not displayed; a command not listed in the
		// switch does nothing.
		if(text[0] == '#')
		{
			switch(text)
			{
			case "#RalmerexPiece":
				CompleteGetRalmerexPiece();
				break;
			}
		}
		else
		{
			messageField.text = text;
		}

	}

	/// <summary>
	/// The num argument is not used.
	/// </summary>
	public void FadeOut(int num)
	{
		darkScreen.FadeInAndDelete();
	}

	void CompleteGetRalmerexPiece()
	{
		// While this confirm window exists, Update keeps advanceTextIsForbidden true, so unforced
		// advances stop until it is gone.
		window = (Instantiate(windowPrefab) as ConfirmWindow).GetComponent<ConfirmWindow>();
		// Shows the credited count, or 0 when no draw result was received.
		window.Init("[000000]「榛名のかけら」を [ff0000]" + (omikujiDraw_rv == null ? 0 : omikujiDraw_rv.add_ralmerex) + "個 [000000]獲得しました！", "NONE", true, 0, string.Empty);
		window.myText.transform.localPosition = new Vector3(0, -8);

		// Restyles the label found at the window's third child.
		var labelInAmountPanel = window.transform.GetChild(2).GetComponent<UILabel>();
		labelInAmountPanel.fontSize = 32;
		labelInAmountPanel.color = new Color(1, 1, 1);

		GameObject miniItemClone = Instantiate (miniItem) as GameObject;
		miniItemClone.transform.SetParent (window.itemPanel.transform);
		miniItemClone.transform.localPosition = new Vector3(0, 45);
		miniItemClone.transform.localScale = Vector3.one * 0.75f;


		AudioManager.Instance.playSE("SE_1030");
	}

	/// <summary>
	/// Reverses the setup: default BGM, inOmikuji cleared, quest detail window set back to its
	/// remembered state and the tab back button shown again.
	/// </summary>
	public void Remove()
	{
		AudioManager.Instance.playBGM(FileName.bgm["default"],1f, 0f);
		
		GameManager.inOmikuji = false;
		if (questDetailWindow) {
			questDetailWindow.SetActive(questDetailWindowIsActive);
		}
		tabBackButton.SetActive(true);
		Destroy(gameObject);
	}
}

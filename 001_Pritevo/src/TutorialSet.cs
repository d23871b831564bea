/*
 * The first-play tutorial sheet, made like OmikujiSet: a list of lines shown one after another
 * (a tap or AdvanceText moves on; index jumps to a line). A line starting with '#' is a step:
 * #InputName opens the name window (its answer moves the sheet on), #Gacha leads to the gacha
 * page, where closing the new general's detail (ReturnFromGacha) starts the first battle, and
 * #SelectCountry leads to the country choice, after which GameManager calls Remove. After the
 * battle a new sheet is made and jumps to line 3.
 */
using UnityEngine;
using Pritevo.Utility;

public class TutorialSet : MonoBehaviour
{
	[SerializeField]
	private UILabel messageField;
	[SerializeField]
	private GameObject confirmWindowPrefab;

	private const int GachaLine = 2;
	private const int TutorialQuestId = 602;

	private string[] messages = (
		"ようこそ。\nこれから天下統一への道を歩む、あなたの名前を教えてください。|" +
		"#InputName:|" +
		"#Gacha:まずは「榛名のかけら」でガチャを引き、\n共に戦う武将を仲間にしましょう。|" +
		"見事な初陣でした！\nこれからも武将たちと共に戦い抜いてください。|" +
		"#SelectCountry:最後に、あなたが所属する国を選びましょう。"
	).Split('|');

	private int curLine;
	private ConfirmWindow window;
	private bool questStarted;

	void Start()
	{
		UIButton button = GetComponent<UIButton>();
		if (button != null)
			EventDelegate.Add(button.onClick, () => AdvanceText());
		// A sheet told to jump before its first frame already shows its line.
		if (curLine == 0)
			Show();
	}

	public void AdvanceText(bool forcefully = false, int index = 0)
	{
		// A plain tap does not move on while a window is open or a step is waiting.
		if (!forcefully && (window != null || GameManager.corresponding || messages[curLine][0] == '#'))
			return;
		curLine = index != 0 ? index : curLine + 1;
		if (curLine >= messages.Length)
		{
			curLine = messages.Length - 1;
			return;
		}
		Show();
	}

	private void Show()
	{
		string line = messages[curLine];
		NotEditor.Debug.Log("TutorialSet: " + curLine + " " + line);
		if (line[0] != '#')
		{
			SetText(line);
			return;
		}
		int colon = line.IndexOf(':');
		if (colon + 1 < line.Length)
			SetText(line.Substring(colon + 1));
		switch (line.Substring(0, colon))
		{
			case "#InputName":
				window = Instantiate(confirmWindowPrefab).GetComponent<ConfirmWindow>();
				window.Init("貴方の名前を入力してください。", ConfirmWindow.Type.InputPlayerNameInTutorial, "NONE", false);
				break;
			case "#Gacha":
				GameObject.Find("TabView").GetComponent<TabView>().ExecuteNodeAction("Gacha", true);
				break;
			case "#SelectCountry":
				GameObject.Find("TabView").GetComponent<TabView>().ExecuteNodeAction("Defection", true);
				// AssignNewCountry takes a choice made with the tab bar hidden for the tutorial's one.
				GameObject.Find("Main Camera").GetComponent<GameManager>().tabBg.SetActive(false);
				break;
		}
	}

	private void SetText(string text)
	{
		if (messageField != null)
			messageField.text = text;
	}

	/// <summary>
	/// Called when a general's detail window closes; on the gacha step it starts the first battle.
	/// </summary>
	public void ReturnFromGacha()
	{
		if (curLine != GachaLine || questStarted)
			return;
		questStarted = true;
		SetText("武将が仲間になりました。\nさっそく出陣しましょう！");
		GameManager gm = GameObject.Find("Main Camera").GetComponent<GameManager>();
		gm.StartCoroutine(gm.StartQuest(TutorialQuestId, 0));
	}

	public void Remove()
	{
		Destroy(gameObject);
	}
}

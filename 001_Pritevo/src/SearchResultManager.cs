/*
 * Shows the result of a finished search as a chain of popups, one after another: experience,
 * money, an item if one was found, and a discovered quest if there is one. When the chain ends, it
 * cleans up and destroys its own object. Init stores the result, queues the four announce actions
 * with a wait time for each, and calls Advance to enter the first phase. Update counts down the
 * wait and runs the current action once. Once that action has set advanceFlag and its
 * ConfirmWindow is gone, Update calls Advance. Actions with nothing to show call Advance
 * themselves.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class SearchResultManager : MonoBehaviour
{
	public class Info
	{
		public CorrespondenceManager.SearchDone_rv searchInfo { get; set; }
		public int lv { get; set; }
		public int lvPrev { get; set; }
		public int exp { get; set; }
		public int zeni { get; set; }
		public int item_id { get; set; }
		public int quest_id { get; set; }
		public General general { get; set; }
	}

	public Info m_info = new Info();

	/// <summary>
	/// functions and advanceWait are parallel lists: advanceWait[i] is the number of seconds Update
	/// waits before invoking functions[i].
	/// </summary>
	List<Action> functions = new List<Action>();
	List<float> advanceWait = new List<float>();

	/// <summary>
	/// -1 means Init has not started the chain yet; Update does nothing while the phase is outside
	/// 0..functions.Count-1.
	/// </summary>
	int currentPhase = -1;
	/// <summary>
	/// Name of the current phase's method, matched by Update's switch and printed by Advance's log.
	/// </summary>
	string curMethod = string.Empty;
	float advanceTimer = 0;

	[SerializeField] GameObject windowPrefab;

	ConfirmWindow window;

	[SerializeField] private CardImage cardImage;

	/// <summary>
	/// Keeps Update from invoking the same phase's action on every frame; Advance clears it for the
	/// next phase.
	/// </summary>
	private bool functionIsExecuted;
	/// <summary>
	/// Set by an announce action after it opens a window; the phase ends only when this is set and
	/// the window has been destroyed.
	/// </summary>
	private bool advanceFlag;

	// Use this for initialization
	void Start ()
	{
		// Tab buttons stay disabled while the popups run; Advance re-enables them after the last
		// phase.
		SetTabEnabled(false);
	}

	/// <summary>
	/// Toggles the UIButton on each direct child of the TabView object, skipping children without
	/// one; does nothing if no TabView exists.
	/// </summary>
	void SetTabEnabled(bool enabled)
	{
		GameObject tabView = GameObject.Find("TabView");
		if (tabView == null)
			return;

		foreach (Transform tabNode in tabView.transform)
		{
			UIButton uiButton = tabNode.GetComponent<UIButton>();
			if(uiButton != null)
			{
				uiButton.enabled = enabled;
			}
		}
	}

	public void Init(Info info)
	{
		// With a null result nothing is queued, so currentPhase stays -1 and Update never starts
		// the chain.
		if (info == null)
		{
            Pritevo.Utility.NotEditor.Debug.LogWarning("捜索結果が見つかりません。");
            return;
		}

		m_info = info;

		functions.Add(AnnounceExp);
		advanceWait.Add(0);

		functions.Add(AnnounceZeni);
		advanceWait.Add(0);

		functions.Add(AnnounceItem);
		advanceWait.Add(0);

		functions.Add(AnnounceUnexplored);
		advanceWait.Add(0);

		if (functions.Count != advanceWait.Count)
		{
            Pritevo.Utility.NotEditor.Debug.LogWarning("処理と待ち時間の数が違います。");
			return;
		}
        //最初の関数を呼びだす
        Advance();
	}

	public void AnnounceExp()
	{
        Pritevo.Audio.AudioManager.Instance.playSE(FileName.se["resultSearch_gingle1"], 1, 0);

		// For example, lvPrev 4 and lv 6 give diff 2, which adds "Lv4→Lv6" with the new level in
		// red; a diff of 0 shows only the experience line.
		int diff = m_info.lv - m_info.lvPrev;

		// Keeping the new window in the field lets Update detect when it closes, since a destroyed
		// Unity object compares equal to null.
		window = Instantiate<GameObject>(windowPrefab).GetComponent<ConfirmWindow>();
		GameManager.AdjustForUI(window.transform, GameObject.Find("AnnounceLayer").transform, Vector3.zero);
		window.offset = new Vector3(480, 0);
		//武将登場
		CardImage image = Instantiate<CardImage>(cardImage);
		image.cardName = m_info.general.cardName;
		GameManager.AdjustForUI(image.transform, window.transform.FindChild("ItemVisualPanel").transform, new Vector3(-100, 15), Vector3.one * 0.5f);

		string title = "武将経験値獲得";
		// The window is created with an empty message; the text is written straight into its
		// TextEx10_greco label below.
		window.Init("", ConfirmWindow.Type.OK, title);

		string message = "[000000]経験値 " + m_info.exp.ToString() + "獲得";
		if (diff >= 1)
		{
			message += "\n\nレベルが\nLv" + m_info.lvPrev + "→[ff0000]Lv" + m_info.lv + "[-]\nへアップしました";
		}

		Transform textTransform = window.transform.FindChild("TextEx10_greco");
		UILabel textLabel = textTransform.GetComponent<UILabel>();
		textLabel.enabled = true;
		textLabel.text = message;
		textLabel.fontSize = 30;
		textLabel.color = Color.white;
		textLabel.spacingX = -2;
		textLabel.alignment = NGUIText.Alignment.Left;
		textLabel.transform.localPosition = new Vector3(110, 15);

		advanceFlag = true;
	}

	public void AnnounceZeni()
	{
        Pritevo.Audio.AudioManager.Instance.playSE(FileName.se["resultSearch_gingle1"], 1, 0);

		window = Instantiate<GameObject>(windowPrefab).GetComponent<ConfirmWindow>();
		window.offset = new Vector3(480, 0);
		GameManager.AdjustForUI(window.transform, GameObject.Find("AnnounceLayer").transform, Vector3.zero);
		string message = m_info.zeni + "銭を獲得した。";
		string title = "銭獲得！";
		window.Init("", ConfirmWindow.Type.OK, title);

		Transform textTransform = window.transform.FindChild("TextEx10_greco");
		UILabel textLabel = textTransform.GetComponent<UILabel>();
		textLabel.enabled = true;
		textLabel.text = message;
		textLabel.fontSize = 30;
		textLabel.spacingX = -2;

		advanceFlag = true;

		// Relies on the child order of the window prefab, where child index 2 is a label.
		window.transform.GetChild(2).GetComponent<UILabel>().fontSize =30;
	}

	public void AnnounceItem()
	{
		// An item_id of 0 means no item was found.
		if (m_info.item_id != 0)
		{
            Pritevo.Audio.AudioManager.Instance.playSE(FileName.se["resultSearch_gingle1"], 1, 0);

			window = Instantiate<GameObject>(windowPrefab).GetComponent<ConfirmWindow>();
			GameManager.AdjustForUI(window.transform, GameObject.Find("AnnounceLayer").transform, Vector3.zero);
			window.offset = new Vector3(480, 0);
			//アイテム登場
			CardImage image = Instantiate<CardImage>(cardImage);
			// A temporary Item with the id overwritten is built only to read its imageName.
			Item item = new Item(new CorrespondenceManager.StItem(0));
			item.item_data.item_id = m_info.item_id;
			image.cardName = item.imageName;
			GameManager.AdjustForUI(image.transform, window.transform.FindChild("ItemVisualPanel").transform, new Vector3(-100, 15), Vector3.one * 0.5f);

			// Fallback text shown when the id is missing from the master item table, e.g. "Item
			// ID(57)"; otherwise the first matching entry's name is used.
			string itemName = "Item ID(" + m_info.item_id + ")";
			for (int i = 0; i < Pritevo.MasterDataManager.MasterData.item.count; i++)
			{
				if (m_info.item_id == Pritevo.MasterDataManager.MasterData.item[i].id)
				{
					itemName = Pritevo.MasterDataManager.MasterData.item[i].name;
					break;
				}
			}
			string message = "「" + itemName + "」を獲得した。";

			string title = "戦利品獲得！";
			window.transform.GetChild(2).transform.localPosition = new Vector3(20, 15);
			window.Init("", ConfirmWindow.Type.OK, title);

			Transform textTransform = window.transform.FindChild("TextEx11_greco");
			UILabel textLabel = textTransform.GetComponent<UILabel>();
			textLabel.enabled = true;
			textLabel.text = message;
			textLabel.fontSize = 30;
			textLabel.spacingX = -2;

			advanceFlag = true;
		}
		else
		{
			//アイテムが無かったら飛ばし
			Advance();
		}
	}

	public void AnnounceUnexplored()
	{
		if (m_info.quest_id != 0)
		{
            Pritevo.Audio.AudioManager.Instance.playSE(FileName.se["resultSearch_gingle2"], 1, 0);

			window = Instantiate<GameObject>(windowPrefab).GetComponent<ConfirmWindow>();
			GameManager.AdjustForUI(window.transform, GameObject.Find("AnnounceLayer").transform, Vector3.zero);
			window.offset = new Vector3(480, 0);

			string questName = "Quest ID(" + m_info.quest_id + ")";
			for (int i = 0; i < Pritevo.MasterDataManager.MasterData.quest.count; i++)
			{
				if (m_info.quest_id == Pritevo.MasterDataManager.MasterData.quest[i].id)
				{
					questName = Pritevo.MasterDataManager.MasterData.quest[i].title;
					break;
				}
			}
			string message = "秘境「" + questName + "」\nが出現しました。\n\n今すぐ探索しますか？";

			string title = "秘境出現！";
			// The yes button runs MoveToUnexplored; the no callback is null.
			window.InitYesNo("", MoveToUnexplored, null, title, type: ConfirmWindow.Type.OK);

			advanceFlag = true;

			Transform textTransform = window.transform.FindChild("TextEx10_greco");
			UILabel textLabel = textTransform.GetComponent<UILabel>();
			textLabel.enabled = true;
			textLabel.text = message;
			textLabel.fontSize = 30;
			textLabel.spacingX = -2;
		}
		else
		{
			//見つかっていなかったら飛ばし
			Advance();
		}
	}

	private void MoveToUnexplored()
	{
		// Registers the found quest for focus in QuestMenu, then switches the tab view to Explore.
		GameObject.Find("QuestMenu").GetComponent<QuestMenu>().ReservedFocusQuest(m_info.quest_id);

		GameObject.Find("TabView").GetComponent<TabView>().ExecuteNodeAction("Explore");
	}

	// Update is called once per frame
	public void Update ()
	{
		if(currentPhase < 0 || currentPhase >= functions.Count)
		{
			return;
		}

		// Read before the action runs, so an action that calls Advance itself does not also match
		// the switch below in the same frame.
		curMethod = functions[currentPhase].Method.Name;

		if (advanceTimer > 0)
		{
			advanceTimer -= Time.deltaTime;
			return;
		}
		
		if (!functionIsExecuted)
		{
			functionIsExecuted = true;
			functions[currentPhase].Invoke();
		}
		// Every queued action shares one rule; a new action added to Init but not listed here
		// advances only if it calls Advance itself.
		switch (curMethod)
		{
			case "AnnounceExp":
			case "AnnounceZeni":
			case "AnnounceItem":
			case "AnnounceUnexplored":
				if (advanceFlag && window == null)
				{
					advanceFlag = false;
					Advance();
				}
				break;
		}

	}

	public void Advance()
	{
        Pritevo.Utility.NotEditor.Debug.Log("AdvanceFrom : " + currentPhase + " : " + curMethod);
		currentPhase++;

		// After the last phase, this block runs the final cleanup described in the overview.
		if (currentPhase >= functions.Count)
		{
			SetTabEnabled(true);
			// Asks the search home window to refresh if a clone of it is open.
			GameObject qest_gameObject = GameObject.Find("SearchHomeWindow(Clone)");
			if (qest_gameObject)
			{
				SearchHomeWindow qest = qest_gameObject.GetComponent<SearchHomeWindow>();
				qest.NeedUpdate();
			}
			//Destroyが非同期実行なので、それまだ残って、矢印ポインターを表示させていましたので、
			//ここでMaskのコライダーを無効にします。
			GameObject mask = GameObject.Find("Mask");
			if(mask!=null)
			{
				BoxCollider mask_bc=mask.GetComponent<BoxCollider>();
				mask_bc.enabled = false;
			}
			Destroy (this.gameObject);
			return;
		}
		// Loads the next phase's wait; the action runs once Update has counted it down.
		advanceTimer = advanceWait[currentPhase];
		functionIsExecuted = false;
		return;
	}
}

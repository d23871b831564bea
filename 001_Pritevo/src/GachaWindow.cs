/*
 * Shows a confirmation popup for one gacha entry. Init stores the entry data and fills the labels
 * that Awake looked up. Each press handler compares the player's balance with the entry's cost. On
 * a shortfall it spawns a ConfirmWindow whose OK callback leads back to the menu through
 * ReturnGachaWindow. Otherwise it locks the window, asks the GameManager on "Main Camera" to run
 * the draw and plays the accept sound. Every path then closes this window with MoveAndDestroy.
 */
using UnityEngine;
using Pritevo.Audio;

public class GachaWindow : TweeningObject {
	private CorrespondenceManager.StGacha m_gachaData;

	[SerializeField]
	private GameObject confirmWindowPrefab;

	UILabel title;
	UILabel text;
	UILabel info1;
	UILabel info2;
	UILabel info3;

	/// <summary>
	/// Set once a draw has been requested, so a later press on this window cannot request a second
	/// draw.
	/// </summary>
	bool inGachaProcess;

	GachaMenu _gachaMenu;

	protected override void Awake() {
		base.Awake();

		// Labels are bound by child index, so reordering the prefab's children changes which label
		// each field points to.
		title = transform.GetChild(1).GetChild(0).GetComponent<UILabel>();
		text = transform.GetChild(2).GetComponent<UILabel>();
		info1 = transform.GetChild(3).GetComponent<UILabel>();
		info2 = transform.GetChild(4).GetComponent<UILabel>();
		info3 = transform.GetChild(5).GetComponent<UILabel>();
	}

	public void Init(
		CorrespondenceManager.StGacha gachaData,
		string title,
		string text,
		string info1,
		string info2,
		string info3,
		GachaMenu inGachaMenu = null
	) {
		m_gachaData = gachaData;

		this.title.text = title;
		this.text.text = text;

		// Only gacha types 7 and 8 turn the first info label white; other types keep the prefab's
		// colour.
		if (m_gachaData.gacha_type == 7 || m_gachaData.gacha_type == 8) {
			this.info1.color = Color.white;
		}
		this.info1.text = info1;
		this.info2.text = info2;
		this.info3.text = info3;

		_gachaMenu = inGachaMenu;
	}

	public void Press() {
		if (inGachaProcess) {
			return;
		}
		// The single draw checks ralmerexPiece for every gacha type, unlike Press10.
		if (GameManager.m_player.ralmerexPiece < m_gachaData.need_qty) {
			ConfirmWindow confirmWindow = Instantiate(confirmWindowPrefab).GetComponent<ConfirmWindow>();
			confirmWindow.transform.GetChild(2).GetComponent<UILabel>().fontSize = 30;
			string text = "「榛名のかけら」が足りません。";
			ConfirmWindow.CbFunc callback = new ConfirmWindow.CbFunc(ReturnGachaWindow);
			confirmWindow.InitOK(text, callback, "榛名のかけら不足");
			MoveAndDestroy(0f);
			return;
		}
		inGachaProcess = true;
		GameManager component = GameObject.Find("Main Camera").GetComponent<GameManager>();
		component.TryGacha(m_gachaData);
		AudioManager.Instance.playSE(FileName.se["accept"], 1f, 0f);
		MoveAndDestroy(0f);
	}

	public void Press10() {
		if (inGachaProcess) {
			return;
		}

		// Types 7 and 8 check ralmerexPiecePaid against the same need_qty. For example, with
		// need_qty 10, ralmerexPiecePaid 5 and ralmerexPiece 50, a type 7 entry shows the shortage
		// window.
		if (m_gachaData.gacha_type == 7 || m_gachaData.gacha_type == 8) {
			if (GameManager.m_player.ralmerexPiecePaid < m_gachaData.need_qty) {
				ConfirmWindow confirmWindow = Instantiate(confirmWindowPrefab).GetComponent<ConfirmWindow>();
				confirmWindow.transform.GetChild(2).GetComponent<UILabel>().fontSize = 30;
				string text = "「榛名のかけら」が足りません。";
				ConfirmWindow.CbFunc callback = new ConfirmWindow.CbFunc(ReturnGachaWindow);
				confirmWindow.InitOK(text, callback, "榛名のかけら不足");
				MoveAndDestroy(0f);
				return;
			}
		} else {
			if (GameManager.m_player.ralmerexPiece < m_gachaData.need_qty) {
				ConfirmWindow confirmWindow = Instantiate(confirmWindowPrefab).GetComponent<ConfirmWindow>();
				confirmWindow.transform.GetChild(2).GetComponent<UILabel>().fontSize = 30;
				string text = "「榛名のかけら」が足りません。";
				ConfirmWindow.CbFunc callback = new ConfirmWindow.CbFunc(ReturnGachaWindow);
				confirmWindow.InitOK(text, callback, "榛名のかけら不足");
				MoveAndDestroy(0f);
				return;
			}
		}
		// The lock is set only after the balance check passes; a shortfall closes the window
		// without setting it.
		inGachaProcess = true;
		GameManager component = GameObject.Find("Main Camera").GetComponent<GameManager>();
		component.TryGacha10(m_gachaData);
		AudioManager.Instance.playSE(FileName.se["accept"], 1f, 0f);
		MoveAndDestroy(0f);
	}

	public void PressZeni() {
		if (inGachaProcess) {
			return;
		}
		// The zeni draw compares player data zeni with need_zeni, and the shortage message
		// includes need_zeni.
		if (GameManager.m_player.data.zeni < m_gachaData.need_zeni) {
			ConfirmWindow confirmWindow = Instantiate(confirmWindowPrefab).GetComponent<ConfirmWindow>();
			confirmWindow.transform.GetChild(2).GetComponent<UILabel>().fontSize = 30;
			string text = "ガチャを引くには \n" + m_gachaData.need_zeni + "銭が必要です。";
			ConfirmWindow.CbFunc callback = new ConfirmWindow.CbFunc(ReturnGachaWindow);
			confirmWindow.InitOK(text, callback, "銭が足りません");
			MoveAndDestroy(0f);
			return;
		}
		inGachaProcess = true;
		GameManager component = GameObject.Find("Main Camera").GetComponent<GameManager>();
		component.TryZeniGacha(m_gachaData);
		AudioManager.Instance.playSE(FileName.se["accept"], 1f, 0f);
		MoveAndDestroy(0f);
	}

	/// <summary>
	/// Does nothing when Init was given no GachaMenu.
	/// </summary>
	public void ReturnGachaWindow() {
		if (_gachaMenu != null) {
			_gachaMenu.ReturnGachaWindow();
		}
	}

	/// <summary>
	/// Tells the menu to return before this window closes itself.
	/// </summary>
	public void Cancel() {
		ReturnGachaWindow();
		MoveAndDestroy(0f);
	}
}

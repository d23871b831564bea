/*
 * Handles a batch of scroll uses. The batch is checked against the first item's paper_type and the
 * selected general, all ids go in one request, and only the ids the server reports as used are
 * removed. Removal replies drop items from both the item and present boxes and then play the
 * matching effect. Quest and story start lead into the story cut-in, which loads the skip button,
 * prefab, background and BGM from asset bundles through LoadBundle. The cut-in runs its animation
 * until it ends or is skipped, then either enters battle or reports the story as cleared.
 * LoadBundle returns its object as the enumerator's final Current, which callers read after
 * waiting on it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using UnityEngine;
using Pritevo;
using Pritevo.Utility;
using Pritevo.MasterDataManager;
using Pritevo.Audio;
using Library_SpriteStudio;
using DG.Tweening;
using Debug = Pritevo.Utility.NotEditor.Debug;

public partial class GameManager : MonoBehaviour {

	/// <summary>
	/// itemsIndex must hold at least one index, because only use_items[0] decides the kind of the
	/// whole batch.
	/// </summary>
	public IEnumerator _UseMultiSupply(List<int> itemsIndex, bool finalAskForRareItem = false) {
		var use_items = new List<Item>();
		foreach (var _index in itemsIndex) {
			use_items.Add(m_player.item_box[_index]);
		}
		Debug.Log("UseMultiSupply: " + use_items);

		General enforce_general = m_player.general_box[DeckMenu.GetCurrentGeneralSelection()];

		// The rare-scroll confirmation carries only the first item's index in item_box.
		if (use_items[0].mdItem.paper_type == 4 && !finalAskForRareItem) {
			// ●貴重な巻物使用時確認窓
			window = Instantiate(windowPrefab);
			window.Init(
				cost: 0,
				num: m_player.item_box.IndexOf(use_items[0]),
				text: "貴重な巻物を使用します。 \n本当によろしいですか？",
				newType: ConfirmWindow.Type.MastershipScroll,
				textOnTitle: "貴重な巻物を使用",
				id: 0,
				withDarkScreen: true,
				param: "",
				callback: null,
				cancel_callback: null,
				other_callback: null
			);
			yield break;
		}
		else if (use_items[0].mdItem.paper_type == 1) {
			// ●解呪の巻物使用時確認窓
			window = Instantiate(windowPrefab);
			window.Init(
				cost: 0,
				num: 0,
				text: "解呪画面に移動します。\nよろしいですか？",
				newType: ConfirmWindow.Type.MoveToBreakCurseMenu,
				textOnTitle: "解呪画面に移動",
				id: 0,
				withDarkScreen: true,
				param: "",
				callback: null,
				cancel_callback: null,
				other_callback: null
			);
			yield break;
		}

		// 武器強化
		if(use_items[0].mdItem.paper_type == 2) {

			Item enforce_item = m_player.general_box[DeckMenu.GetCurrentGeneralSelection()].weapon;
			Debug.LogFormat("武器強化: {0}", enforce_item);

			if (enforce_item == null) {
				window = Instantiate(windowPrefab);
				window.Init("武将が武器を装備していません。", "NONE");
				yield break;
			}
			// Sums the hosei of the scroll items and refuses the batch if the equipment would
			// exceed hosei_max. Example: weapon at 8 with max 10, three scrolls of 1 give 11 and
			// are refused, two give 10 and are allowed.
			var totalhosei = 0;
			foreach (var _item in use_items) {
				totalhosei += _item.item_data.hosei;
			}

			if (enforce_item.item_data.hosei + totalhosei > enforce_item.mdItem.hosei_max) {
				window = Instantiate(windowPrefab);
				window.Init("武器補正値の最大値を超える為、使用できません", "NONE");
				yield break;
			}
		}
		// 防具強化
		else if(use_items[0].mdItem.paper_type == 3) {

			Item enforce_item = m_player.general_box[DeckMenu.GetCurrentGeneralSelection()].armor;
			if (enforce_item == null) {
				window = Instantiate(windowPrefab);
				window.Init("武将が防具を装備していません。", "NONE");
				yield break;
			}
			var totalhosei = 0;
			foreach (var _item in use_items) {
				totalhosei += _item.item_data.hosei;
			}

			if (enforce_item.item_data.hosei + totalhosei > enforce_item.mdItem.hosei_max) {
				window = Instantiate(windowPrefab);
				window.Init("防具補正値の最大値を超える為、使用できません", "NONE");
				yield break;
			}
		}
		// 経験値アップ
		else if (use_items[0].mdItem.paper_type == 5) {

			Debug.LogFormat("経験値の巻物を使用: [{0}]{1} ({2}) -> {3}",
				use_items[0].item_data.id, use_items[0].mdItem.name, use_items[0].mdItem.paper_exp, enforce_general.name);

			// The total exp of all scrolls is what the result message reports; for example, three
			// scrolls of 100 give 300.
			var getExp = 0;
			foreach (var _item in use_items) {
				getExp += _item.mdItem.paper_exp;
			}
			Debug.Log("獲得する経験値：" + getExp);

			enforce_general.tmp = new General.TmpParam();
			enforce_general.tmp.lvPrev = enforce_general.lv;
			enforce_general.tmp.exp = getExp;
			enforce_general.tmp.expPrev = enforce_general.unit_data.exp;
		}

		var param = new CorrespondenceManager.UseMultiItems();
		param.id = m_player.data.id;

		foreach (var _item in use_items) {
			// Every item's id is sent, in list order.
			param.own_item_ids.Add(_item.item_data.id);
		}
		param.own_unit_id = m_player.general_box[DeckMenu.GetCurrentGeneralSelection()].unit_data.id;

		CorrespondenceManager.StUnit unit = null;
		CorrespondenceManager.StItem item = null;
		CorrespondenceManager.StItem item_armor = null;
		CorrespondenceManager.StItem item_weapon = null;
		int[] usedItem = null;
		// On a handled error code, unit stays null and the coroutine ends below. On success, five
		// values are captured from the reply.
		yield return StartCoroutine(cm.UseMultiItemFunc(param, (obj) => {
			if (obj.err_no == 902) {
				Debug.LogWarning("アイテムを使用できませんでした。");
			} else if (obj.err_no == 961) {
				Debug.LogWarning("経験値が最大値を超えました。");
				window = Instantiate(windowPrefab);
				window.Init("武将レベルの最大値を超える為、使用できません", "NONE");
			} else if (obj.err_no == 962) {
				Debug.LogWarning("武器補正値が最大値を超えました。");
				window = Instantiate(windowPrefab);
				window.Init("武器補正値の最大値を超える為、使用できません", "NONE");
			} else if (obj.err_no == 963) {
				Debug.LogWarning("防具補正値が最大値を超えました。");
				window = Instantiate(windowPrefab);
				window.Init("防具補正値の最大値を超える為、使用できません", "NONE");
			} else {
				unit = obj.bushou;
				item = obj.item;
				item_armor = obj.item_armor;
				item_weapon = obj.item_weapon;
				usedItem = obj.used_own_item_ids;
			}
		}));

		if (unit == null) {
			yield break;
		}

		enforce_general.unit_data = unit;

		List<Item> deleteList = new List<Item>();
		// Removes by the ids the server reports as used, not the ids that were sent, and collects
		// every item_box entry with a matching id.
		foreach (var _item in usedItem) {
			foreach (var _myItem in m_player.item_box) {
				if (_myItem.item_data.id == _item) {
					deleteList.Add(_myItem);
				}
			}
		}
		// Removal happens after collection because removing from item_box while enumerating it
		// would throw.
		foreach (var _delItem in deleteList) {
			m_player.item_box.Remove(_delItem);
		}
		GameObject.Find("GeneralDetailWindow(Clone)").transform.FindChild("ViewContainer(Clone)").GetChild(0).GetComponent<TableView>().Reload(true);
		if (use_items[0].mdItem.paper_type == 1) {
			// ●解呪パネル演出
			ShowBreakCurseExpression();
		}
		else if (use_items[0].mdItem.paper_type == 4) {
			// ●貴重な巻物ウィンドウ（紙の種類が４）
			ShowMastershipScrollExpression();
		}
		else if (use_items[0].mdItem.paper_type == 2) {
			// ●武器強化
			window = Instantiate(windowPrefab).GetComponent<ConfirmWindow>();
			Item weapon = m_player.general_box[DeckMenu.GetCurrentGeneralSelection()].weapon;
			int before = weapon.item_data.hosei;
			// The weapon takes item_weapon from the reply; the single-use path uses obj.item
			// instead.
			weapon.item_data = item_weapon;
			int after = weapon.item_data.hosei;
			string text = string.Format("[000000]武器の補正値が\n{0}→[-][ff0000]{1}[-]\n[000000]へアップしました。[-]", before, after);
			string title = "補正値がアップ！";
			window.Init(text, ConfirmWindow.Type.Result, title, true);
		}
		else if(use_items[0].mdItem.paper_type == 3) {
			// ●防具強化
			window = Instantiate(windowPrefab).GetComponent<ConfirmWindow>();
			Item armor = m_player.general_box[DeckMenu.GetCurrentGeneralSelection()].armor;
			int before = armor.item_data.hosei;
			armor.item_data = item_armor;
			int after = armor.item_data.hosei;
			string text = string.Format("[000000]防具の補正値が\n{0}→[-][ff0000]{1}[-]\n[000000]へアップしました。[-]", before, after);
			string title = "補正値がアップ！";
			window.Init(text, ConfirmWindow.Type.Result, title, true);
		} else if (use_items[0].mdItem.paper_type == 5) {
			// ●経験値
			Debug.LogFormat("経験値アップ: {0} ({1}) -> {2} ({3})",
				enforce_general.tmp.lvPrev,
				enforce_general.tmp.expPrev,
				enforce_general.lv,
				enforce_general.unit_data.exp
				);

			// Computed after unit_data was replaced, as in the single-use path; only a positive
			// difference adds the level-up line.
			var lvUpCnt = enforce_general.lv - enforce_general.tmp.lvPrev;
			var text = new StringBuilder(
				string.Format("[000000]経験値 {0} 獲得[-]", enforce_general.tmp.exp)
				);
			if (lvUpCnt >= 1) {
				text.Append(string.Format("\n[000000]レベルアップ！！ Lv{0}→[-][ff0000]Lv{1}[-]", enforce_general.tmp.lvPrev, enforce_general.lv));
			}

			enforce_general.tmp = null;

			string title = "武将経験値獲得";
			window = Instantiate(windowPrefab);
			window.Init(text.ToString(), ConfirmWindow.Type.Result, title, true);

			GameObject.Find("GeneralDetailWindow(Clone)").GetComponent<GeneralDetailWindow>().UpdateStatus(enforce_general);
		}
		// Played on every path that reaches the end.
		AudioManager.Instance.playSE(FileName.se["useAdjust"]);
	}

	/// <summary>
	/// Instantiates the item effect under announceLayer and plays the NewSkill animation.
	/// </summary>
	public void ShowMastershipScrollExpression() {
		GameObject obj = Instantiate(itemExpression).GetComponent<ItemExpression>().gameObject;
		AdjustForUI(obj.transform, announceLayer);
		obj.GetComponent<ItemExpression>().Display(ItemExpression.Type.NewSkill);
	}

	public void ShowBreakCurseExpression() {
		GameObject obj = Instantiate(itemExpression).GetComponent<ItemExpression>().gameObject;
		AdjustForUI(obj.transform, announceLayer);
		obj.GetComponent<ItemExpression>().Display(ItemExpression.Type.BreakCurse);
		// The result window follows 2.5 seconds later, while the effect is playing.
		StartCoroutine(DisplayBreakCurseResult(2.5f));
	}

	private IEnumerator DisplayBreakCurseResult(float wait) {
		yield return new WaitForSeconds(wait);

		window = Instantiate(windowPrefab);
		window.Init("武将の呪いが解除され、装備を解除しました。\n＊装備していた呪われた武具は解除状態になっています。", "巻物を使用");
	}

	/// <summary>
	/// For each id, the first match in item_box and the first match in present_box are collected,
	/// so one id can yield two entries. Both boxes are then cleaned, and the effect is chosen from
	/// the first entry.
	/// </summary>
	public void ReceiveResult_RemoveItem(List<int> itemIds, CorrespondenceManager.ErrorInfo result, string situation) {
		List<Item> deleteList = new List<Item>();
		foreach (var _deleteId in itemIds) {
			for(var i = 0; i < m_player.item_box.Count; i++) {
				var _item = m_player.item_box[i];
				if(_item.item_data.id == _deleteId) {
					deleteList.Add(_item);
					break;
				}
			}
			for (var i = 0; i < m_player.present_box.Count; i++) {
				var _item = m_player.present_box[i];
				if (_item.item_data.id == _deleteId) {
					deleteList.Add(_item);
					break;
				}
			}			
		}
		if(deleteList.Count == 0) {
			Debug.Log("no item matching");
			return;
		}

		foreach (var _delItem in deleteList) {
			if (m_player.item_box.Contains(_delItem)) m_player.item_box.Remove(_delItem);
			if (m_player.present_box.Contains(_delItem)) m_player.present_box.Remove(_delItem);
		}

		// Effects run only for a single removed entry in the GeneralDetail situation. An id found
		// in both boxes gives two entries and skips them. The earlier return guarantees
		// deleteList[0] exists.
		if (deleteList.Count <= 1 && situation == "GeneralDetail") {
			// Child 5, then child 0, is a fixed position in the detail window's hierarchy.
			GameObject.Find("GeneralDetailWindow(Clone)").transform.GetChild(5).GetChild(0).GetComponent<TableView>().Reload(true);

			var item_id = deleteList[0].item_data.item_id;
			// Dispatches on the removed item's item_id; ids outside 701 to 708 show the
			// undefined-item message.
			if (item_id == 701) {
				// ●解呪パネル演出
				ShowBreakCurseExpression();
			}
			else if (item_id == 704) {
				// ●貴重な巻物パネル演出
				ShowMastershipScrollExpression();
			}
			else if (item_id == 702) {
				// ●武器強化
				StrengthenItem(item_id);
			}
			else if (item_id == 703) {
				// ●防具強化
				StrengthenItem(item_id);
			}
			else if(item_id == 705 || item_id == 706 || item_id == 707 || item_id == 708) {
				// 経験値の巻物
				StartCoroutine(ConsumeExpBook(deleteList[0]));
			}
			else {

				window = Instantiate(windowPrefab);
				var text = new StringBuilder(string.Empty);
				if (item_id == 701) {
					text = new StringBuilder("武将の呪いが解除され、装備を解除しました。\n＊装備していた呪われた武具は解除状態になっています。");
				}
				else {
					text = new StringBuilder("アイテムが定義されていません。");
				}
				window.Init(text.ToString(), "巻物を使用");
			}
		}
		else if(situation == "debug") {
			window = Instantiate(windowPrefab).GetComponent<ConfirmWindow>();
			window.Init("全アイテム削除。", "NONE");
		}
	}

	/// <summary>
	/// Applies the scroll's exp locally, with no server call, by adding paper_exp to unit_data.exp.
	/// The level is read before and after, and the result is shown.
	/// </summary>
	IEnumerator ConsumeExpBook(Item item) {
		var id = item.item_data.item_id;
		// The master entry is looked up with the item_id as the indexer argument.
		var md_item = MasterData.item[id];

		var general = m_player.general_box[DeckMenu.GetCurrentGeneralSelection()];

		Debug.LogFormat("経験値の巻物を使用: [{0}]{1} ({2}) -> {3}",
			id, md_item.name, md_item.paper_exp, general.name);

		var m_info = new SearchResultManager.Info();

		m_info.exp = md_item.paper_exp;
		m_info.lvPrev = general.lv;

		var expPrev = general.unit_data.exp;
		// The level read after this addition decides the level-up line. Example: lv 5 before and
		// lv 6 after add "Lv5→Lv6".
		general.unit_data.exp += m_info.exp;

		m_info.lv = general.lv;

		Debug.LogFormat("経験値アップ: {0} ({1}) -> {2} ({3})",
			m_info.lvPrev,
			expPrev,
			m_info.lv,
			general.unit_data.exp
			);

		var lvUpCnt = m_info.lv - m_info.lvPrev;
		var text = new StringBuilder(
			string.Format("[000000]経験値 {0} 獲得[-]", m_info.exp)
			);
		if (lvUpCnt >= 1) {
			text.Append(string.Format("\n[000000]レベルアップ！！ Lv{0}→[-][ff0000]Lv{1}[-]", m_info.lvPrev, m_info.lv));
		}

		string title = "武将経験値獲得";
		window = Instantiate(windowPrefab);
		window.Init(text.ToString(), ConfirmWindow.Type.Result, title, true);

		GameObject.Find("GeneralDetailWindow(Clone)").GetComponent<GeneralDetailWindow>().UpdateStatus(null);

		// Yields once so it can be started as a coroutine; the window is already shown.
		yield return null;
	}

	/// <summary>
	/// item_id 702 selects the weapon and every other id the armor. The hosei is raised by one
	/// locally, then the item's whole data is sent through cm.UpdateItem with a callback name.
	/// </summary>
	public void StrengthenItem(int item_id) {
		//武器か防具かを判別
		bool weapon_on = item_id == 702 ? true : false;
		Item enforce_item = null;
		if (weapon_on) {
			enforce_item = m_player.general_box[DeckMenu.GetCurrentGeneralSelection()].weapon;
		}
		else {
			enforce_item = m_player.general_box[DeckMenu.GetCurrentGeneralSelection()].armor;
		}

		enforce_item.item_data.hosei = enforce_item.item_data.hosei + 1;

		string callback = weapon_on ? "strengthenWeapon" : "strengthenArmor";
		var sendParam = new CorrespondenceManager.StItemData();
		sendParam.id = m_player.data.id;
		sendParam.item_data.Add(enforce_item.item_data);
		StartCoroutine(cm.UpdateItem(sendParam, callback));
	}

	/// <summary>
	/// Records the quest, refuses to start without a general unless this is the tutorial stage, and
	/// blocks input with m_mask. Outside the tutorial, it stops the BGM, plays the start sound and
	/// waits for UpdateGeneralFriendly. It then starts the character expression without waiting for
	/// it.
	/// </summary>
	public IEnumerator StartQuest(int questID, int cost) {
		Debug.LogFormat("出陣: {0} ({1})", questID, cost);

		curQuestId = questID;

		const int tutorialStage = 602;
		bool isTutorial = (curQuestId == tutorialStage);

		if (!m_player.generalExists && !isTutorial) {
			StopQuest();
			yield break;
		}

		Debug.Log("Starting Quest( " + curQuestId + ")");

		// マウス無効
		m_mask.enabled = true;

		float gingleDur = 0.0f;

		if (curQuestId != tutorialStage) {
			AudioManager.Instance.bgmStop();
			AudioManager.Instance.playSE(FileName.se["startQuest"], 0.2f);
			gingleDur = 0.0f;
			yield return StartCoroutine(UpdateGeneralFriendly());
			StartCoroutine(ShowCharaExpressionForQuestStart(gingleDur));
		} else {
			StartCoroutine(GotoIngameWithExpression(gingleDur));
		}
	}
	/// <summary>
	/// Same checks as StartQuest, but it always takes the non-tutorial branch. It sets mStoryMode
	/// and starts the story cut-in for the story with this id; the default Battle makes that cut-in
	/// end in the battle scene.
	/// </summary>
	public IEnumerator StartStory(int questID, int cost) {
		Debug.LogFormat("出陣: {0} ({1})", questID, cost);

		curQuestId = questID;

		const int tutorialStage = 602;
		bool isTutorial = (curQuestId == tutorialStage);

		if (!m_player.generalExists && !isTutorial) {
			StopQuest();
			yield break;
		}

		Debug.Log("Starting Quest( " + curQuestId + ")");

		// マウス無効
		m_mask.enabled = true;

		float gingleDur = 0.0f;

		{
			AudioManager.Instance.bgmStop();
			gingleDur = 0.0f;
			yield return StartCoroutine(UpdateGeneralFriendly());
			mStoryMode = true;
			var	story = MasterData.story.forStoryId(questID);
			StartCoroutine(StartStoryCutIn(story));
		}
	}

	/// <summary>
	/// Destroys the cut-in and skip button and nulls both fields. StartStoryCutIn polls cutin to
	/// know the animation has ended.
	/// </summary>
	private	void	destoryCutIn() {
		if (cutin != null) {
			NGUITools.Destroy(cutin);
			cutin = null;
		}
		if (cutinskip != null) {
			NGUITools.Destroy(cutinskip);
			cutinskip = null;
		}
	}

	public void cutInEvent(GameObject ObjectControl,
				   String PartsName, 	// Parts of SpriteStudio(Can use evenif is'nt use)
				   AnimationData AnimationDataParts,	// AnimationData(Can use evenif is'nt use)
				   int AnimationNo, 		// AnimationNo. of between time of Animation
				   int FrameNoDecode, 	// FrameNo. of between time of Animation(When it ended Loop, Think that it advanced Frame is decoded)
				   int FrameNoKeyData, 	// FrameNo in the setting state of KeyFrame(Since it is the Loop, it not decode is returned by plural increase)
				   KeyFrame.ValueUser.Data Data, 	// Value Set in the UserData
				   Boolean FlagWayBack 	// It becomes Limitless Loop by the case microscopic for the return(Used by the use upper when there is not)
				) {
		// SpriteStudio user-data callback. Text "END", in any case, ends the cut-in. Text "BGM_x"
		// plays a clip from the current story bundle. Example: storyFilename "s01" and "bgm_2"
		// load asset "s01_2_bgm" from bundle "story/s01". Text with a BGM prefix must contain a
		// part after the underscore.
		if (Data.IsText) {
			if (Data.Text.ToUpper() == "END") {
				destoryCutIn();
			}
			else {
				String[] splitData = Data.Text.Split('_');
				if (splitData[0].ToUpper() == "BGM") {
					string fn = storyFilename + "_" + splitData[1];
					StartCoroutine(LoadBgmAndPlay("story/" + storyFilename, fn));
				}
			}
		}
	}
	/// <summary>
	/// Plays a story cut-in: it fades to dark, builds the background and animation, and waits until
	/// the animation is ended or skipped. It then fades out and cleans up, and finally either
	/// enters battle or reports the story as cleared.
	/// </summary>
	public IEnumerator StartStoryCutIn(MdStory _story,bool Battle=true) {
		curQuestId = _story.id;

		// UI objects are looked up by name now, while they are still active, so they can be hidden
		// and shown again later.
		Script_SpriteStudio_DrawManagerView ss5View = GameObject.Find("SS5_View").GetComponent<Script_SpriteStudio_DrawManagerView>();
		GameObject	status = GameObject.Find("StatusLayer");
		GameObject	tabbg = GameObject.Find("TabBG");
		GameObject	quest = GameObject.Find("QuestMenu");
		GameObject	mask = GameObject.Find("DarkScreenLayer3/Mask");

		// An empty asset name skips the whole cut-in and goes straight to the ending step.
		if (!string.IsNullOrEmpty(_story.geki_asset_name)) {
			System.Collections.IEnumerator skipbundle = LoadBundle("story/skip_button","skip_button_Control");
			yield return StartCoroutine(skipbundle);
			GameObject SkipPrefab = (GameObject)skipbundle.Current;
			// The skip-button bundle is closed right after its prefab is read.
			AssetBundleManager.UnloadAssetBundle("story/skip_button",true);
			storyFilename = _story.geki_asset_name;
			//非同期で読み込み開始
			//既存のSE・BGMの停止はここにはいれないこと！他の演出ロードと干渉してHTTP POSTが止まる。
			System.Collections.IEnumerator task = LoadBundle("story/"+storyFilename,storyFilename + "_Control");
			yield return StartCoroutine(task);
			GameObject Prefab = (GameObject)task.Current;
			AudioClip bgmclip = null;
			
			// Each stage depends on the one before: control prefab, then a texture named exactly
			// storyFilename, then the BGM "<name>_bgm".
			if (Prefab != null) {
				//背景読み込み
				System.Collections.IEnumerator taskbg = LoadBundle("story/"+storyFilename, storyFilename);
				yield return StartCoroutine(taskbg);
				Texture2D texture2D = (Texture2D)taskbg.Current;
				if (texture2D != null) {
					yield return StartCoroutine(LoadBgmAndPlay("story/" + storyFilename, storyFilename));
					GameObject _imageObj = null;

					darkScreen = Instantiate(darkScreenPrefab).GetComponent<DarkScreen>();
					AdjustForUI(darkScreen.transform, GameObject.Find("DarkScreenLayer3").transform, Vector3.zero, Vector3.one * 100.0f);

					// DarkScreen (ダークスクリーン) を徐々に暗くして演出演出開始
					darkScreen.FadeOutAndIn(()=>{
						_imageObj = new GameObject();
						_imageObj.name = storyFilename;
						_imageObj.layer = LayerMask.NameToLayer(LayerMask.LayerToName(ss5View.gameObject.layer)); //レイヤーを同じインデックスに

						_imageObj.transform.parent = ss5View.transform;
						_imageObj.transform.localPosition = Vector3.zero;

						var uiTexture2 = _imageObj.AddComponent<UITexture>();
						uiTexture2.mainTexture = texture2D;
						uiTexture2.width = texture2D.width;
						uiTexture2.height = texture2D.height;
						_imageObj.transform.localScale = Vector3.one * 0.5f;
						uiTexture2.depth = 3;

						cutin = NGUITools.AddChild(ss5View.gameObject,Prefab);
						cutin.transform.localScale = Vector3.one * 0.5f;
						cutinskip = NGUITools.AddChild(ss5View.gameObject,SkipPrefab);
						cutinskip.transform.localScale = Vector3.one * 0.4f;
						cutinskip.transform.localPosition = new Vector3(229f, -97f, 0f);
						// Skipping destroys both objects and nulls their fields, which ends the
						// wait on cutin below.
						EventDelegate.Add(cutinskip.GetComponent<UIButton>().onClick, () => {
							if(cutin!=null){
								NGUITools.Destroy(cutin);
								cutin = null;
							}
							if(cutinskip!=null){
								NGUITools.Destroy(cutinskip);
								cutinskip = null;
							}
						});

						task = null;
						status.SetActive(false);
						tabbg.SetActive(false);
						quest.SetActive(false);
						mask.SetActive(false);
					}, 0.25f, 0.25f, true, null);

					// A destroyed Unity object compares equal to null, so this waits for the fade
					// object to be destroyed.
					while (darkScreen != null) {
						yield return null;
					}
					// cutin の SpriteStudio_PartsRoot スクリプトにある FunctionUserDataを見つけて登録
					Script_SpriteStudio_PartsRoot	partsRoot;
					partsRoot = cutin.GetComponentInChildren<Script_SpriteStudio_PartsRoot>();
					// Routes the animation's user data to cutInEvent, which is how END and BGM
					// markers take effect.
					partsRoot.FunctionUserData = cutInEvent;

					darkScreen = null;

					cutin.transform.GetChild(0).gameObject.AddComponent<EffectOutgame>();
					// Ends when cutin is cleared by an END marker or by the skip button.
					while (cutin!=null) {
						yield return null;
					}
					mask.SetActive(true);
					// 終了したら演出でつくったものは破棄
					darkScreen = Instantiate(darkScreenPrefab).GetComponent<DarkScreen>();
					AdjustForUI(darkScreen.transform, GameObject.Find("DarkScreenLayer3").transform, Vector3.zero, Vector3.one * 100.0f);
					// DarkScreen (ダークスクリーン) を完全に真っ暗にして演出演出終了
					darkScreen.FadeOutAndSet(()=>{
						destoryCutIn();
						bgmclip = null;
						UnityEngine.Object.Destroy(_imageObj);
						Prefab = null;
						ss5View = null;
						_imageObj = null;
					}, 0.25f);
					//BGMフェードアウト演出を終了まで行う
					// ゲーム全体のＢＧＭの音量をフェードアウト
					AudioManager.Instance.fadeoutBGM(0.2f);
					//フェードアウトが完了していなければ、ここで待つ。
					yield return new WaitForSeconds(0.23f);

					AudioManager.Instance.bgmStop();

					//ゲーム全体のＢＧＭの音量を復活
					AudioManager.Instance.bgmFadeStart(0f,1f,-1);

					while (_imageObj != null) {
						yield return null;
					}
				}
			}
			// The story bundle is closed only after every object built from it is gone.
			AssetBundleManager.UnloadAssetBundle("story/"+storyFilename,true);
		}
		storyFilename = string.Empty;

		// Battle enters the ingame scene. Otherwise the hidden UI is restored, the clear is
		// reported, and the fade is removed once the reply arrives.
		if (Battle) {
			resulting = true;
			GameObject.Find("OutgameScene").GetComponent<Pritevo.Outgame.OutgameScene>().gotoIngame();
		} else {
			// ストーリークリア報告
			bool endStoryClear = false;
			// A fade object is created only when none is left from the cut-in, for example when
			// the cut-in was skipped.
			if (darkScreen == null) {
				darkScreen = Instantiate(darkScreenPrefab).GetComponent<DarkScreen>();
				AdjustForUI(darkScreen.transform, GameObject.Find("DarkScreenLayer3").transform, Vector3.zero, Vector3.one * 100.0f);
			}
			status.SetActive(true);
			quest.SetActive(true);
			tabBg.SetActive(true);
			var param = new CorrespondenceManager.StoryClearInfo();
			param.story_id = _story.id;
			param.id = m_player.data.id;
			param.setClear(true,true,true,true);
			StartCoroutine(cm.InformStoryClear(param,(rv)=> {
				endStoryClear = true;
			}));

			AudioManager.Instance.playBGM(FileName.bgm["default"]);
			// Waits until the InformStoryClear callback sets endStoryClear.
			while (!endStoryClear) {
				yield return null;
			}

			darkScreen.FadeInAndDelete(0.25f, 0.25f);
			darkScreen = null;
		}
	}

	public IEnumerator LoadBgmAndPlay(string bundlename, string fileName) {
		// Loads the asset "<fileName>_bgm" and plays it with 0.2 fades. When no clip comes back,
		// nothing plays.
		System.Collections.IEnumerator taskBgm = LoadBundle(bundlename,fileName + "_bgm");
		yield return StartCoroutine(taskBgm);
		if(taskBgm.Current!=null){
			AudioClip	bgmclip = (AudioClip)taskBgm.Current;
			taskBgm = null;

			if (bgmclip != null) {
				AudioManager.Instance.playBGMClip(bgmclip, 0.2f, 0.2f);
			}
		}
	}
	/// <summary>
	/// Returns its loaded object as the enumerator's last yielded value, so a caller runs
	/// StartCoroutine on the enumerator and then reads Current. On failure it logs and ends without
	/// yielding the object.
	/// </summary>
	public IEnumerator LoadBundle(string bundlename, string fileName) {
		UnityEngine.Object obj = null;

		// Requests any asset type. With isOptional false, the manager warns when the bundle file
		// is not cached.
		AssetBundleLoadAssetOperation imageLoadRequest = AssetBundleManager.LoadAssetAsync(bundlename, fileName, typeof(UnityEngine.Object),false);
		if(imageLoadRequest==null){
			Debug.LogError(fileName + "(AssetBundleLoadAssetOperation) がロードできない");
			yield break;
		}
		// The operation loads synchronously on its first step and then waits one frame.
		yield return StartCoroutine(imageLoadRequest);
		obj = imageLoadRequest.GetAsset<UnityEngine.Object>();
		if(obj == null){
			Debug.LogError(fileName + "(sprite) がロードできない");
			yield break;
		}
		yield return obj;
	}
}

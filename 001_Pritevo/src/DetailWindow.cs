/*
 * Drives a quest detail panel with three tabs (quest info, mission conditions and rewards, drop
 * cards) and a separate story panel, filled from a Quest that carries either an MdQuest or an
 * MdStory. Awake caches child widgets by path and opens the first tab. UpdateStatus must run
 * before tab switching or reward lookups, because those read the stored quest. Mission rows are
 * drawn by the static SetMission. Tapping a reward opens one ItemDetailWindow at a time, and the
 * tabs and start button stay locked until that window's destroy callback runs. The navigation
 * arrows and the item window prefab come from the scene's QuestMenu, and the panel slides 120
 * units with an alpha fade.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Pritevo;
using Pritevo.Audio;
using Pritevo.MasterDataManager;
using Pritevo.Utility;

/// <summary>
/// Inherits moveDuration, the ease fields and the MoveAndFit/MoveAndDestroy(Vector3...) slide
/// helpers from TweeningObject; this class only sets their values and computes the offsets.
/// </summary>
public class DetailWindow : TweeningObject
{
	protected GameObject bg;

	protected UILabel scenarioName;
	protected UISprite difficulty;
	protected UILabel cost;
	protected UILabel info;
	protected UISprite clearIcon;
	protected UISprite stamp;
	protected UILabel reward1;
	protected UILabel reward2;
	protected UISprite newIcon;
	protected UISprite startQuest; //出撃ボタン
	protected UISprite prevQuest;
	protected UISprite nextQuest;

	protected GameObject bgB;

	protected Transform tabBar;
	protected Transform easyMission;
	protected Transform hardMission;
	protected Transform ultraMission;
	protected UISprite halfIcon;

	protected GameObject bgC;

	protected CardImage card1;
	protected CardImage card2;

	//直転、無双　専用専用
	//直転、無双からのみ起動する場合のために
	private QuestMenu qm;

	//ストーリー用
	protected GameObject bgS;

	protected UILabel storyTitle;
	protected UITexture storyPic;

	/// <summary>
	/// Horizontal slide distance. Only x is used, and it is negated for slides toward or from the
	/// left.
	/// </summary>
	protected Vector3 defaultOffset = new Vector3(120f, 0f);

	/// <summary>
	/// Keeps the last value passed to SetDifficulty, because the difficulty sprite stores it only
	/// as a width.
	/// </summary>
	protected int myDifficulty;
	public Quest quest{
		get;private set;
	}

	/// <summary>
	/// The currently open item window, if any. Unity's overloaded == makes a destroyed window
	/// compare equal to null, so a new one can open after the previous one closes itself.
	/// </summary>
	private ItemDetailWindow itemDetailWindow;

	protected override void Awake()
	{
		//クエスト詳細の要素を取得する

		bg = transform.FindChild ("QuestBG").gameObject;

		// Every path here must exist under this object. If FindChild returns null, the following
		// GetComponent or gameObject access throws, so Awake fails whenever the prefab hierarchy
		// changes.
		scenarioName = transform.FindChild ("QuestBG/ScenarioName").GetComponent<UILabel>();
		difficulty = transform.FindChild ("QuestBG/Difficulty").GetComponent<UISprite>();
		cost = transform.FindChild ("QuestBG/Cost").GetComponent<UILabel>();
		info = transform.FindChild ("QuestBG/Info").GetComponent<UILabel>();
		clearIcon = transform.FindChild ("QuestBG/ClearIcon").GetComponent<UISprite>();
		stamp = transform.FindChild ("QuestBG/Stamp").GetComponent<UISprite>();
		reward1 = transform.FindChild ("QuestBG/Reward1").GetComponent<UILabel>();
		reward2 = transform.FindChild ("QuestBG/Reward2").GetComponent<UILabel>();
		newIcon = transform.FindChild ("QuestBG/NewIcon").GetComponent<UISprite>();
		halfIcon = transform.FindChild ("QuestBG/HalfIcon").GetComponent<UISprite>();

		bgB = transform.FindChild ("MissionBG").gameObject;

		easyMission = transform.FindChild ("MissionBG/Easy");
		hardMission = transform.FindChild ("MissionBG/Hard");
		ultraMission = transform.FindChild ("MissionBG/Ultra");

		bgC = transform.FindChild ("DropBG").gameObject;

		card1 = transform.FindChild ("DropBG/CardImage1").GetComponent<CardImage>();
		card2 = transform.FindChild ("DropBG/CardImage2").GetComponent<CardImage>();

		startQuest = transform.FindChild ("CurrentScenario").GetComponent<UISprite>();
		prevQuest = transform.FindChild ("PreviousScenarioL").GetComponent<UISprite>();
		nextQuest = transform.FindChild ("NextScenarioR").GetComponent<UISprite>();

		tabBar = transform.FindChild ("TabBar");

		//ストーリー用
		bgS = transform.FindChild ("StoryBG").gameObject;
		storyTitle = transform.FindChild ("StoryBG/Title").GetComponent<UILabel>();
		storyPic = transform.FindChild ("StoryBG/Pic").GetComponent<UITexture>();

		//ストーリー外面だけは表示させない
		bgS.SetActive(false);

		// The TweeningObject slide helpers use these values. The TweenAlpha fades below reuse
		// moveDuration, so position and alpha finish together.
		moveDuration = 0.5f;
		myEase = myEase2 = DG.Tweening.Ease.InOutCirc;


		//直転、無双　専用
		//直転、無双からのみ起動する場合のために
		qm = GameObject.Find ("QuestMenu").GetComponent<QuestMenu> ();

		// Called last because it uses tabBar and the three cached backgrounds; the window always
		// starts on the quest tab.
		OnQuestDetail();
	}

	//ボタンを最前面に表示する
	private void SetCurrentTab(Transform current)
	{
		// Strips the selected marker from every tab and then adds it to the current one, so only
		// the current tab ends up with it. For example, "tab" becomes "tab_a" when selected and
		// returns to "tab" when another tab is chosen.
		foreach (Transform tab in tabBar) {
			SetButtonPressed(tab.GetComponent<UIButton>());
		}
		SetButtonNormal(current.GetComponent<UIButton>());
	}

	//[a]付けて表示する
	private void SetButtonNormal(UIButton button)
	{
		string normal = button.normalSprite;
		// Uses Contains rather than EndsWith, so a sprite name with _a anywhere in it counts as
		// already selected and is left unchanged.
		if(normal.Contains("_a") == false){
			button.normalSprite = normal + "_a";
		}
	}
	//[a]はずして表示する
	private void SetButtonPressed(UIButton button)
	{
		string normal = button.normalSprite;
		if(normal.Contains("_a")){
			// Drops the last two characters, on the assumption that _a is the suffix
			// SetButtonNormal added.
			button.normalSprite = normal.Substring(0,normal.Length - "_a".Length);
		}
	}

	public void OnQuestDetail(){
		// Tab order in the TabBar hierarchy is fixed: child 0 is quest info, 1 is missions and 2
		// is drops. GetTabIndex and SetCurrentTab(int) use the same numbering.
		SetCurrentTab (tabBar.GetChild (0));
		bg.gameObject.SetActive (true);
		bgB.gameObject.SetActive (false);
		bgC.gameObject.SetActive (false);
	}

	public void OnMissionDetail(){
		SetCurrentTab (tabBar.GetChild (1));
		bg.gameObject.SetActive (false);
		bgB.gameObject.SetActive (true);
		bgC.gameObject.SetActive (false);
	}

	public void OnDropDetail(){
		SetCurrentTab (tabBar.GetChild (2));
		bg.gameObject.SetActive (false);
		bgB.gameObject.SetActive (false);
		bgC.gameObject.SetActive (true);
	}

	//直転、無双から呼び出す場合に　直転
	// 前のクエスト
	public void OnPrevQuest(){
		// QuestMenu performs the switch; the bool gives the direction, false for previous and true
		// for next.
		qm.SwitchSelectionByTab (false);
	}

	//直転、無双から呼び出す場合に　無双
	// 次のクエスト
	public void OnNextQuest(){
		qm.SwitchSelectionByTab (true);
	}

	//直転、無双から呼び出す場合に　出るか 出ないか
	void Update()
	{
		//だめなら消える
		prevQuest.enabled = qm.HasPrevQuest ();
		// Polled every frame, so the arrows follow QuestMenu's selection without any extra
		// notification.
		nextQuest.enabled = qm.HasNextQuest ();
	}

	public int GetTabIndex(){
		// Works out the tab from which background is active. Any other state reports 2, including
		// the story-only panel, where none of the three backgrounds is shown.
		if(this.bg.gameObject.activeSelf){
			return 0;
		}
		if(this.bgB.gameObject.activeSelf){
			return 1;
		}
		return 2;
	}

	public void SetCurrentTab(int tabIndex){
		
		//ストーリー中はタブを無くす
		if(this.quest.mdStory != null && this.quest.mdStory.stage_id <= 0){
			return;
		}
		
		switch (tabIndex) {
		case 0:
			OnQuestDetail ();
			break;
		case 1:
			OnMissionDetail ();
			break;
		case 2:
			OnDropDetail ();
			break;
		default:
			break;
		}
	}

	public void PlaySE(){
		//SEアニメタイミングから呼び出す。
		AudioManager.Instance.playSE (FileName.se ["accept"]);
	}

	//------------------------------------------------
	//報　　酬
	//書　　状
	public void ShowItemDetailItem1(){
		int itemId;
		if (this.quest.mdQuest != null) {
			// Regular quests read treasures from MdQuest and story quests from MdStory; the id
			// goes to Item without a range check.
			itemId = this.quest.mdQuest.treasure1;
		} else {
			itemId = this.quest.mdStory.treasure1;
		}
		Item item = new Item(itemId);

		ShowItemDetail(item);
	}

	//合　　買
	public void ShowItemDetailItem2(){
		int itemId;
		if (this.quest.mdQuest != null) {
			itemId = this.quest.mdQuest.treasure2;
		} else {
			itemId = this.quest.mdStory.treasure2;
		}
		Item item = new Item(itemId);
		ShowItemDetail(item);
	}

	//条件詳細+報酬詳細
	private Item _getItemforMission(MdMission mission,int reward2nd=0)
	{
		Item item = null;
		// Follows the same reward branches as SetMission, so the item shown on tap matches what
		// the mission row displays.
		if (mission.reward == 4)//賞与
		{
			if(GameManager.m_player.toubatsu_unit != null) // 討伐戦報酬　武将
			{
				// When toubatsu_unit is set, item stays null and _showItemDetail opens no window.
				NotEditor.Debug.Log("討伐戦報酬(武将): " + GameManager.m_player.toubatsu_unit);
			}
			else if(GameManager.m_player.toubatsu_item != null) // 討伐戦報酬　榛名
			{
				NotEditor.Debug.Log("討伐戦報酬(榛名): " + GameManager.m_player.toubatsu_item);
				item = GameManager.m_player.toubatsu_item;
			}
			else
			{
				item = new Item(mission.reward_param);
				if(item.itemType == Item.ItemType.Ralmerex)
				{
					MdCharacter character = General.GetMdCharacter(item.mdItem.ralmerex_character_id);
					bool isNew = GameManager.m_player.IsNewGeneral(item.mdItem.ralmerex_character_id);
					
					// A character the player already owns is replaced by item 710, the same item
					// reward type 1 uses below. SetMission likewise switches such rows to its
					// Reward1 child. A reward2nd of 1 keeps the character item either way.
					if(!isNew && reward2nd != 1) // 鑑定や鬼斬の時はnew判定を行わない
					{
						item = new Item(710);
					}
					
				}
			}
			
		}
		else if (mission.reward == 1)//茶碗(赤)
		{
			item = new Item(710);
		}
		else if (mission.reward == 2)//茶碗(青)
		{
			item = new Item(709);
		}
		// Any reward type other than 1, 2 or 4 returns null, and no window opens.
		return item;
	}

	private void _showItemDetail(MdMission mission,int reward)
	{
		Item item = _getItemforMission (mission,reward);
		if (item != null) {
			ShowItemDetail(item);
		}
	}

	public void ShowMissionItemEasy(){
		if (this.quest.mdQuest != null) {
			// Missions 1 to 3 map to the easy, hard and ultra rows. reward2nd is forwarded so the
			// owned-character substitution matches the row's display.
			_showItemDetail (this.quest.mdQuest.mdMission1,quest.reward2nd);
		} else {
			_showItemDetail (this.quest.mdStory.mdMission1,quest.reward2nd);
		}		
	}

	public void ShowMissionItemHard(){
		if (this.quest.mdQuest != null) {
			_showItemDetail (this.quest.mdQuest.mdMission2,quest.reward2nd);
		} else {
			_showItemDetail (this.quest.mdStory.mdMission2,quest.reward2nd);
		}		
	}

	public void ShowMissionItemUltra(){
		if (this.quest.mdQuest != null) {
			_showItemDetail (this.quest.mdQuest.mdMission3,quest.reward2nd);
		} else {
			_showItemDetail (this.quest.mdStory.mdMission3,quest.reward2nd);
		}
	}

	//出撃ボタンの表示と非表示を切り替える
	private void SetQestButtonEnable (bool bEnable)
	{
		// Disabling only the UIButton component keeps the sprite visible but stops it from
		// reacting to input.
		if(startQuest != null){
			UIButton uiButton = startQuest.gameObject.GetComponent<UIButton>();
			
			if(uiButton != null){
				uiButton.enabled = bEnable;
			}
		}
	}


	//タブを使うか使わないか
	private void SetTabEnable (bool bEnable)
	{
		if(tabBar != null){
			// Applies the same approach to every child of the tab bar. It locks the tabs while the
			// item window is open and on story-only quests.
			foreach(Transform garbage in tabBar){
				UIButton uiButton = garbage.GetComponent<UIButton>();
				
				if(uiButton != null){
					uiButton.enabled = bEnable;
				}
			}
		}
	}




	//アイテム詳細から戻ってきた時

	private void itemdetailwindow_cb(){
		//出撃ボタンを使う
		SetQestButtonEnable (true);
		
		SetTabEnable (true);
	}


	//アイテム詳細に入った時に
	public void ShowItemDetail(Item _item)
	{
		
		// A second tap while a window exists does nothing, so at most one item window is alive.
		if (itemDetailWindow == null)
		{
			
			Transform darkScreenLayer3 = GameObject.Find("DarkScreenLayer3").transform;
			itemDetailWindow = Instantiate(qm.itemDetailWindowPrefab).GetComponent<ItemDetailWindow>();

			// The window is placed under the DarkScreenLayer3 object, which must exist in the
			// scene or the Find above throws.
			GameManager.AdjustForUI(itemDetailWindow.transform, darkScreenLayer3);
			
			itemDetailWindow.UpdateStatusRalmerexToChar(_item);
			
			itemDetailWindow.MoveAndFit(0);
			
			//アイテム詳細から戻ってきた時用
			itemDetailWindow.Destroy_cb = itemdetailwindow_cb;
			
			SetQestButtonEnable(false);
			
			SetTabEnable (false);
			
			SingletonMonoBehaviour<AudioManager>.Instance.playSE (FileName.se ["accept"]);
		}
		
		
	}
	
	public void CloseItemDetail()
	{
		if (itemDetailWindow != null)
		{
			// Closes through the window's own back-button path rather than destroying it directly;
			// nothing happens if no window is open.
			itemDetailWindow.PressBackButton();
		}
	}





	public void UpdateStatusStory(Quest _quest)
	{
		this.quest = _quest;
		MdStory story = _quest.mdStory;

		//ストーリーのときはストーリー用だけ表示。
		// stage_id が負の値の時（争奪戦内ストーリー）も同様
		if(story.stage_id <= 0){
			bg.SetActive(false);

			bgB.SetActive(false);
			bgC.gameObject.SetActive(false);
			SetTabEnable (false);

			bgS.SetActive(true);
			tabBar.gameObject.SetActive(false);
			storyTitle.text = story.name;
			StartCoroutine (_loadStoryPic ());
		}
		else{
			bg.SetActive(true);
			SetTabEnable (true);

			bgS.SetActive(false);
			tabBar.gameObject.SetActive(true);

			// Fills the same fields as _UpdateStatus, reading them from MdStory instead of
			// MdQuest.
			scenarioName.text = story.name;
			SetDifficulty(story.difficulty);
			cost.text = _quest.hyourou.ToString();
			info.text = _quest.coloredInfo;

			reward1.text = story.ralmerex.ToString();
			reward2.text = story.zeni.ToString();

			clearIcon.enabled = _quest.isQuestCleared;
			stamp.enabled = _quest.isQuestCleared;
			newIcon.enabled = _quest.isNew;
			halfIcon.enabled = _quest.isHalf;

			MdMission mission1 = story.mdMission1;
			MdMission mission2 = story.mdMission2;
			MdMission mission3 = story.mdMission3;

			SetMission(easyMission, mission1,_quest.isMission1Cleared,story.id,_quest.reward2nd);
			SetMission(hardMission, mission2,_quest.isMission2Cleared,story.id,_quest.reward2nd);
			SetMission(ultraMission, mission3,_quest.isMission3Cleared,story.id,_quest.reward2nd);

			// A treasure id of 0 or less hides the card; otherwise the card shows the item's
			// image.
			if(story.treasure1 > 0){
				card1.cardName = new Item(story.treasure1).imageName;
				card1.gameObject.SetActive(true);
			}else{
				card1.gameObject.SetActive(false);
			}
			if(story.treasure2 > 0){
				card2.cardName = new Item(story.treasure2).imageName;
				card2.gameObject.SetActive(true);
			}else{
				card2.gameObject.SetActive(false);
			}

			//EVENT#2の場合
			if(_quest.type == Quest.Type.Conquer){
				// Swaps the mission tab artwork for Conquer quests. Later SetCurrentTab calls add
				// or strip _a on this name, and this class does not restore the original sprite
				// for other quest types.
				UIButton tabB = transform.FindChild("TabBar/TabB").GetComponent<UIButton>();
				tabB.normalSprite = "020_141tassei_tab";
			}
		}
	}

	public void UpdateStatus(Quest _quest)
	{
		// A non-null mdQuest means a regular quest. Anything else is treated as a story and must
		// carry mdStory.
		if (_quest.mdQuest != null) {
			_UpdateStatus(_quest);
		} else {
			UpdateStatusStory(_quest);
		}
	}
	public void _UpdateStatus(Quest _quest)
	{
		this.quest = _quest;
		// Undoes the story-only state (hidden tab bar, locked tabs, story panel), so a window
		// reused after a story quest shows the tabs again.
		bg.SetActive(true);

		SetTabEnable (true);

		bgS.SetActive(false);
		tabBar.gameObject.SetActive(true);

		MdQuest quest = _quest.mdQuest;

		scenarioName.text = quest.name;
		SetDifficulty(quest.difficulty);
		cost.text = _quest.hyourou.ToString();
		info.text = _quest.coloredInfo;

		reward1.text = quest.ralmerex.ToString();
		reward2.text = quest.zeni.ToString();

		clearIcon.enabled = _quest.isQuestCleared;
		stamp.enabled = _quest.isQuestCleared;
		newIcon.enabled = _quest.isNew;
		halfIcon.enabled = _quest.isHalf;


		MdMission mission1 = quest.mdMission1;
		MdMission mission2 = quest.mdMission2;
		MdMission mission3 = quest.mdMission3;

		SetMission(easyMission, mission1,_quest.isMission1Cleared,quest.id,_quest.reward2nd);
		SetMission(hardMission, mission2,_quest.isMission2Cleared,quest.id,_quest.reward2nd);
		SetMission(ultraMission, mission3,_quest.isMission3Cleared,quest.id,_quest.reward2nd);
		
		if(quest.treasure1 > 0){
			card1.cardName = new Item(quest.treasure1).imageName;
			card1.gameObject.SetActive(true);
		}else{
			card1.gameObject.SetActive(false);
		}
		if(quest.treasure2 > 0){
			card2.cardName = new Item(quest.treasure2).imageName;
			card2.gameObject.SetActive(true);
		}else{
			card2.gameObject.SetActive(false);
		}

		//EVENT#2の場合
		if(_quest.type == Quest.Type.Conquer){
			UIButton tabB = transform.FindChild("TabBar/TabB").GetComponent<UIButton>();
			tabB.normalSprite = "020_141tassei_tab";
		}
	}


	/// <summary>
	/// Fills one mission row and is static so other screens can reuse it. Passing result true means
	/// the clear check has finished, and reward 4 rows then show the item as obtained.
	/// </summary>
	public static void SetMission(Transform form, MdMission mission,bool cleared, int quest_id,int reward2nd=0,bool result=false)
	{
		// Every child is hidden first, so only the Word, Reward, Button and Stamp children chosen
		// below become visible; a null mission leaves the row blank.
		HideAll (form);

		if (mission == null) {
			return;
		}

		//条件　param1
		Transform obj = GetWord (form, mission.type);
		// toubatsu missions show progress as points over target. A missing record logs an error
		// and counts as 0 points.
		if(mission.is_toubatsu){//討伐戦時
			int point;
			CorrespondenceManager.StToubatsu toubatsu = GameManager.m_player.GetToubatsu(quest_id);
			if(toubatsu == null){
				NotEditor.Debug.LogError("討伐戦が見つかりません。: " + quest_id);
				point = 0;
			}else {
				point = toubatsu.toubatsu_point;
			}
			NotEditor.Debug.LogFormat("討伐ポイント: lv{2}, {1}/{0}",mission.type_param,point,mission.level);
			SetNumber(obj,mission.type_param,point);
		}else{
			SetNumber(obj,mission.type_param);
		}
		//報酬　param1
		Transform rewObj = GetReward (form, mission.reward);
		// For reward 4, the checks run in this order: toubatsu_unit, then toubatsu_item, then the
		// result view, then the normal preview.
		if(mission.reward == 4){ // 賞与のみ、2つ目は１
			if(GameManager.m_player.toubatsu_unit != null){ // 討伐戦報酬　武将
				NotEditor.Debug.Log("討伐戦報酬(武将): " + GameManager.m_player.toubatsu_unit);
				SetText(rewObj,string.Format("[ff0000]「{0}」\n[000000]を獲得しました。",GameManager.m_player.toubatsu_unit.name));
				SetCard(rewObj,GameManager.m_player.toubatsu_unit);
				
			}else if(GameManager.m_player.toubatsu_item != null){ // 討伐戦報酬　榛名
				NotEditor.Debug.Log("討伐戦報酬(榛名): " + GameManager.m_player.toubatsu_item);
				SetText(rewObj,string.Format("[ff0000]{0}\n[000000]を獲得しました。",GameManager.m_player.toubatsu_item.name));
				SetCard(rewObj,GameManager.m_player.toubatsu_item);
				
			}else if(result && mission.reward >= 3){//報酬獲得は、クリア判定が済んでいる結果表示の時のみ
				Item item = new Item(mission.reward_param);
				SetText(rewObj,string.Format("[ff0000]{0}\n[000000]を獲得しました。",item.name));
				SetCard(rewObj,item);
			}else{
				Item item = new Item(mission.reward_param);
				if(item.itemType == Item.ItemType.Ralmerex){
					MdCharacter character = General.GetMdCharacter(item.mdItem.ralmerex_character_id);
					bool isNew = GameManager.m_player.IsNewGeneral(item.mdItem.ralmerex_character_id);
					NotEditor.Debug.LogFormat("報酬: {2}, {3}, {0}, ({1})",character,mission.reward2nd_param,isNew,reward2nd);
					// A character reward is named only if the player lacks the character or
					// reward2nd is 1. Otherwise the row switches to the Reward1 child and shows
					// reward2nd_param as a count.
					if(isNew || reward2nd == 1){
						SetText(rewObj,character.name);
					}
					else{
						rewObj.gameObject.SetActive(false);
						rewObj = GetReward(form, 1);//茶碗 
						
						SetNumber(rewObj, mission.reward2nd_param);
					}
				}else{
					NotEditor.Debug.Log("報酬: " + item);
					SetText(rewObj,item.name);
				}

				
			}
		}else{
			// Every other reward type shows reward_param as a count in its Reward child.
			SetNumber(rewObj,mission.reward_param);
		}
		//クリアマーク
		Transform btn = form.transform.Find ("Button");
		// The Button child is optional in a row, but Stamp is required: a null from FindChild
		// throws on the next line.
		if(btn != null){
			btn.gameObject.SetActive (true);
		}
		
		Transform stamp = form.FindChild("Stamp");
		// Runs after HideAll, so the stamp is shown only for cleared missions.
		stamp.gameObject.SetActive(cleared);
	}
	
	private static void HideAll(Transform form)
	{
		foreach (Transform garbage in form) {
			garbage.gameObject.SetActive(false);
		}
	}
	private static Transform GetWord(Transform form, int type)
	{
		Transform obj = form.FindChild("Word" + type);
		if (obj == null) {
			return null;
		}
		obj.gameObject.SetActive (true);
		return obj;
	}
	private static Transform GetReward(Transform form, int type)
	{
		Transform obj = form.FindChild("Reward" + type);
		if (obj == null) {
			return null;
		}
		obj.gameObject.SetActive (true);
		return obj;
	}
	private static void SetText(Transform obj, string param)
	{
		if (obj == null) return;
		Transform text = obj.FindChild ("Text");
		if (text == null)return;
		UILabel label = text.GetComponent<UILabel> ();
		if (label == null)return;
		label.text = param;
	}
	private static void SetNumber(Transform obj, int param)
	{
		// "#,0" adds group separators and always prints at least one digit, so 0 shows as "0" and
		// 12000 as "12,000" (the separator follows the current culture).
		SetText (obj, string.Format ("{0:#,0}", param));
	}
	private static void SetNumber(Transform obj, int param, int current)
	{
		// The NGUI colour tag [ff0000] marks the target while it is unmet and the current value
		// once it is reached. For example, 1200 of 3000 gives "1,200/[ff0000]3,000", and 3500 of
		// 3000 gives "[ff0000]3,500/3,000".
		SetText (obj, (current < param) ? string.Format ("{0:#,0}/[ff0000]{1:#,0}",current,param) : string.Format ("[ff0000]{0:#,0}/{1:#,0}",current,param));
	}
	private static void SetCard(Transform obj, General param)
	{
		if (obj == null) return;
		Transform text = obj.FindChild ("CardImage");
		if (text == null)return;
		CardImage label = text.GetComponent<CardImage> ();
		if (label == null)return;
		NotEditor.Debug.Log ("SetCard: " + param);
		label.cardName = param.cardName;
	}

	private static void SetCard(Transform obj, Item param)
	{
		if (obj == null) return;
		Transform text = obj.FindChild ("CardImage");
		if (text == null)return;
		CardImage label = text.GetComponent<CardImage> ();
		if (label == null)return;
		NotEditor.Debug.Log ("SetCard: " + param);
		label.cardName = param.imageName;
	}
	
	void OnDisable ()
	{
		//アニメーションウィンドウなどが閉じて欲しいので解放
		if(prevQuest != null){
			// DontMoveArrow may have moved the arrows out from under this window, so destroying
			// them here is what removes them together with it.
			Destroy(prevQuest.gameObject);
		}
		if(nextQuest != null){
			Destroy(nextQuest.gameObject);
		}
	}

	//矢印が動かないように
	public void DontMoveArrow(){
		if (prevQuest != null) {
			// Reparenting the arrows to this window's parent keeps them still while the window
			// itself slides.
			prevQuest.transform.parent = transform.parent;
		}
		if (nextQuest != null) {
			nextQuest.transform.parent = transform.parent;
		}
	}

	public void MoveAndDestroy(bool toRight = true)
	{
		// From localPosition (0,0,0), a slide to the right targets (120,0,0) and a slide to the
		// left targets (-120,0,0).
		Vector3 target = transform.localPosition + defaultOffset * (toRight ? 1 : -1);
		base.MoveAndDestroy(target);//出演ウィンドウ消す
		
		//出撃ボタンを使わない
		SetQestButtonEnable(false);
		
		// Fades to transparent over the same duration as the slide, and closes any open item
		// window as the panel leaves.
		TweenAlpha.Begin(gameObject, moveDuration, 0f);
		CloseItemDetail();
	}

	public void MoveAndFit(bool fromRight = true,Vector3 targetPos = new Vector3()){
		// Kills the transform's running DOTween tweens without completing them, so the new slide
		// starts from the current position.
		transform.DOKill (false);
		if(targetPos == Vector3.zero){
			targetPos = Vector3.zero;
		}

		// Starts 120 units to the right (or left) of targetPos. With the default zero target, the
		// window slides in from (120,0) to (0,0).
		Vector3 initialOffset = targetPos + new Vector3(defaultOffset.x * (fromRight ? 1 : -1), 0f);
		base.MoveAndFit (targetPos, initialOffset);
		// Alpha snaps to 0 first so the fade always starts from transparent, then rises to 1 over
		// moveDuration.
		TweenAlpha.Begin(gameObject, 0f, 0f);
		TweenAlpha.Begin(gameObject, moveDuration, 1f);
	}
	public string GetScenarioName(){
		return this.scenarioName.text;
	}
	public int GetDifficulty(){
		return this.myDifficulty;
	}
	public int GetCost(){
		// The update methods write cost.text from hyourou.ToString(), so it parses back. A
		// story-only update leaves the text unchanged.
		return int.Parse(this.cost.text);
	}
	public bool GetClearSatus(){
		return this.clearIcon.enabled;
	}
	private void SetDifficulty(int val){
		this.myDifficulty = val;
		// The widget grows 28 units wide per difficulty step; for example, 3 gives 84.
		this.difficulty.width = 28*val;
	}
	

	// それぞれのクエストの書状バンドルを表示する（キームービー用）
	private IEnumerator _loadStoryPic()
	{
		// For a geki_asset_name of "x", the bundle is "story/x" and the asset is "x_pic".
		string basename = this.quest.mdStory.geki_asset_name;
		string bandlename = "story/" + basename;
		string filename = basename + "_pic";
		
		Texture2D sprite = null;
		
		// The forced spinner flag stays set for the whole load and is cleared on every exit path,
		// including both failure paths.
		CorrespondenceDisplay.isForceDispSpin = true;
		
		AssetBundleLoadAssetOperation imageLoadRequest = AssetBundleManager.LoadAssetAsync(bandlename, filename, typeof(Texture2D), false);
		if (imageLoadRequest == null)
		{
			NotEditor.Debug.LogError (filename + "(AssetBundleLoadAssetOperation) がロードできない");
			
			CorrespondenceDisplay.isForceDispSpin = false;
			yield break;
		}
		//ロード待機
		yield return StartCoroutine(imageLoadRequest);
		
		sprite = imageLoadRequest.GetAsset<Texture2D>();
		if (sprite == null)
		{
			NotEditor.Debug.LogError (filename + "(sprite) がロードできない");
			
			CorrespondenceDisplay.isForceDispSpin = false;
			AssetBundleManager.UnloadAssetBundle(bandlename, true);
			
			yield break;
		}
		
		CorrespondenceDisplay.isForceDispSpin = false;
		AssetBundleManager.UnloadAssetBundle(bandlename, true);
		
		// The texture is assigned only when the load succeeds; on failure the picture keeps its
		// previous texture.
		this.storyPic.mainTexture = sprite;
	}

}

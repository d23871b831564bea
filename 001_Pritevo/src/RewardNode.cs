/*
 * Shows one challenge reward in the quest's reward list. Awake caches the child widgets and
 * decides from the current quest's challenge master data whether scores are times. Init must
 * follow Awake: it fills the name, image and needed-score text and toggles the obtained mark from
 * the player's stored challenge result. Tapping opens a detail window for the cached item.
 */
using UnityEngine;

public class RewardNode : TweeningObject {
	
	CardImage itemImage;
	UILabel itemName;
	UILabel neededScore;
	GameObject obtainedIcon;
	ItemDetailWindow itemDetailWindow;
	OtherMenu otherMenu;
	Item item;
	bool isTimeAttack;
	GameObject needTimeObj;

	private enum Type
	{
		Undefined,		//未定義
		RalmerexPiece,	//大江山探索欠片数
		Zeni,			//報酬内容Zeni
		Item,			//報酬内容Item
	}
	
	protected override void Awake() {
		itemImage = transform.FindChild("CardImage").GetComponent<CardImage>();
		itemName = transform.FindChild("ItemName").GetComponent<UILabel>();
		neededScore = transform.FindChild("Point").GetComponent<UILabel>();
		obtainedIcon = transform.FindChild("Obtained").gameObject;
		otherMenu = GameObject.Find("OtherMenu").GetComponent<OtherMenu>();

		//本当は引数にセットすべきだが、結局必要になったので
		var challengeDataTmp = Pritevo.MasterDataManager.MasterData.quest_challenge.data.Find( (tmp) => { return tmp.id == otherMenu.m_quest.id; } );
		// Limit ids 2 and 3 mark time attack, where a lower time is better.
		if( challengeDataTmp.limit_btl_id == 2 || challengeDataTmp.limit_btl_id == 3 ) {
			isTimeAttack = true;
		}else{
			isTimeAttack = false;
		}
		needTimeObj = transform.FindChild("Time").gameObject;
	}

	/// <summary>
	/// 報酬と必要スコアを表示
	/// </summary>
	/// <param name="reward">報酬データ</param>
	public void Init(Pritevo.MasterDataManager.MdChallengeReward reward) {

		int rewardparam = reward.reward_param;

		// Undefined or unknown reward codes log an error and return before the image, score or
		// icons are set.
		switch((Type)reward.reward) {
		case Type.RalmerexPiece:		//欠片
			item = new Item(601);
			// For a param of 5, the label is the item name followed by "5個"; for Zeni the amount
			// comes before the name instead.
			itemName.text = item.name + rewardparam.ToString() + "個";
			break;
		case Type.Zeni:		//銭
			item = new Item(-1);
			itemName.text = rewardparam.ToString() + item.name;
			break;
		case Type.Item:		//アイテム
			// Here reward_param is the item id and reward_num the count.
			item = new Item(rewardparam);
			int rewardnum = reward.reward_num;
			itemName.text = item.name + rewardnum.ToString() + "個";
			break;
		default:
			Pritevo.Utility.NotEditor.Debug.LogError("報酬タイプが未定義");
			return;
		}

		itemImage.cardName = item.imageName;
		neededScore.text = isTimeAttack ? ScoreAttackResultManager.GetTimeString(reward.score) : reward.score.ToString();

		needTimeObj.SetActive( isTimeAttack );
		if( isTimeAttack ){
			// A negative time means no recorded time, so the mark keeps its current state;
			// otherwise a time of 90 meets a reward of 120.
			if( GameManager.m_player.data.challenge.time >= 0 ){
				obtainedIcon.SetActive((GameManager.m_player.data.challenge.time <= reward.score));
			}
		}else{
			obtainedIcon.SetActive((GameManager.m_player.data.challenge.score >= reward.score));
		}
	}

	public void ShowItemDetailItem1() {
		ShowItemDetail(item);
	}

	public void ShowItemDetail(Item _item) {
		// While the window exists, later calls open nothing, even for another item.
		if (itemDetailWindow == null) {
			Transform parent = GameObject.Find("DarkScreenLayer3").transform;
			itemDetailWindow = Instantiate(otherMenu.itemDetailWindowPrefab).GetComponent<ItemDetailWindow>();
			GameManager.AdjustForUI(itemDetailWindow.transform, parent);
			itemDetailWindow.UpdateStatusRalmerexToChar(_item);
			itemDetailWindow.MoveAndFit();
			Pritevo.Utility.SingletonMonoBehaviour<Pritevo.Audio.AudioManager>.Instance.playSE(FileName.se["accept"], 1f, 0);
		}
	}
}

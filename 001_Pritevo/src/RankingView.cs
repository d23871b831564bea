/*
 * Scrolling list of RankingNode rows for the friend, total, country, challenge and time-attack
 * rankings. Init stores the mode and sets numOfNode from the matching static ranking list, and
 * Start reads the same mode to place the arrow indicator, so Init has to come first for that
 * layout. AddCommand turns a row index into player data from those lists and hands it to
 * RankingNode.UpdateStatus. CreateNodes clamps scrolling to the rows' total height.
 */
using System.Linq;
using UnityEngine;

using Pritevo;
using Pritevo.Audio;
using Pritevo.Outgame;

public class RankingView : ScrollView {

	/// <summary>
	/// Extra vertical gap before the own-player border row; it is subtracted from that row's y and
	/// added to the scroll clamp.
	/// </summary>
	private const float borderHeight = 20f;
	public enum Mode{Friend, Total, Crop, Challenge, ChallengeTimeAttack};

	[SerializeField] GameObject rankingIndicator;
	private GameObject arrowPanel;
	private GameObject arrowTop;
	private GameObject arrowBottom;
	private UIButton arrowButtonTop;
	private UIButton arrowButtonBottom;

	private float originScrollPosY;
	private bool withBorder;

	private Mode curMode;

	protected override void Awake(){
		base.Awake();
		m_awake = false;
	}

	protected override void Start(){
		// The indicator is parented to this view's parent, not to the view itself, so Remove has
		// to destroy it separately.
		arrowPanel = Instantiate(rankingIndicator) as GameObject;
		arrowPanel.transform.SetParent(transform.parent.transform);
		if( curMode == Mode.Challenge || curMode == Mode.ChallengeTimeAttack ){
			arrowPanel.transform.localPosition = new Vector3(180f, -50f);
		} else {
			arrowPanel.transform.localPosition = new Vector3(180f, -10f);
		}
		arrowPanel.transform.localScale = Vector3.one;
		// Children 0 and 1 of the indicator are taken as the top and bottom arrows that Update
		// toggles.
		arrowTop = arrowPanel.transform.GetChild(0).gameObject;
		arrowBottom = arrowPanel.transform.GetChild(1).gameObject;
		arrowButtonTop = arrowPanel.transform.FindChild("ArrowButtonTop").GetComponent<UIButton>();
		EventDelegate.Add(arrowButtonTop.onClick, PressArrowTop);
		arrowButtonBottom = arrowPanel.transform.FindChild("ArrowButtonBottom").GetComponent<UIButton>();
		EventDelegate.Add(arrowButtonBottom.onClick, PressArrowBottom);
		if( curMode == Mode.Crop ){
			arrowTop.transform.localPosition = Vector2.up * -60f;
			arrowButtonTop.transform.localPosition = Vector2.up * -60f;
			arrowBottom.transform.localPosition = Vector2.up * -100f;
			arrowButtonBottom.transform.localPosition = Vector2.up * -100f;
		}
	}

	public void Init(Mode mode){
		curMode = mode;

		// Total mode has one more row than its list: the last index is the player's own entry,
		// taken from GameManager.
		if( curMode == Mode.Friend )
			numOfNode = QuestMenu.ranking_friend.Count;
		else if( curMode == Mode.Crop )
			numOfNode = CountryMenu.ranking.Count;
		else if( curMode == Mode.Challenge || curMode == Mode.ChallengeTimeAttack )
			numOfNode = OtherMenu.ranking.Count;
		else
			numOfNode = QuestMenu.ranking_all.Count + 1;
	}

	protected override void Update(){
		base.Update();
		if( arrowPanel != null ){
			// GetArrowVisibility returns true, so both arrows stay active while the panel exists.
			arrowTop.SetActive(GetArrowVisibility() );
			arrowBottom.SetActive( GetArrowVisibility() );
		}	
	}

	protected override bool CheckDisplayFlag(){
		return true;
	}

	protected override void AddCommand(GameObject target, int index){
		RankingNode rankingNode = target.GetComponent<RankingNode>();
		CorrespondenceManager.StPlayer playerData = null;
		bool isMe = false;
		int ranking = index+1;
		int leader_id = 1;
		int Country = 0;
		if( curMode == Mode.Crop ){
			var info = CountryMenu.ranking[index];
			// The player's row is only highlighted when the centred country index equals the
			// player's shozoku_koku minus one.
			if( CountryView.countryIndexCenter == GameManager.m_player.data.shozoku_koku -1 ){
				isMe = info.playerData.id == GameManager.m_player.data.id;
				withBorder = isMe && index == CountryMenu.ranking.Count-1;
			}
			playerData = info.playerData;
			if( playerData.leader_unit_id != 0 )
				leader_id = playerData.leader_unit_id;
			// The player's own row uses CountryMenu.my_rank, while other rows keep the rank sent
			// with their entry.
			if( isMe )
				ranking = CountryMenu.my_rank;
			else
				ranking = info.rank;
			if( withBorder)
				target.transform.localPosition = new Vector3(target.transform.localPosition.x, target.transform.localPosition.y-borderHeight);

			Country = playerData.shozoku_koku;
		} else if( curMode == Mode.Total ){
			// An index equal to the list length is the extra row added by Init; that row is always
			// the player and gets the border.
			isMe = index == QuestMenu.ranking_all.Count || QuestMenu.ranking_all[index].id==GameManager.m_player.data.id;
			withBorder = (index == QuestMenu.ranking_all.Count);
			if( withBorder)
				target.transform.localPosition = new Vector3(target.transform.localPosition.x, target.transform.localPosition.y-borderHeight);
			playerData = (index >= QuestMenu.ranking_all.Count ? GameManager.m_player.data : QuestMenu.ranking_all[index]);
			if( playerData.leader_unit_id != 0 )
				leader_id = playerData.leader_unit_id;
			// A zero rank_zenkoku falls back to the row position, so index 4 shows as rank 5.
			ranking = playerData.rank_zenkoku != 0 ? playerData.rank_zenkoku : index+1;

			Country = playerData.shozoku_koku;
		} else if( curMode == Mode.Friend ){
			isMe = QuestMenu.ranking_friend[index].id==GameManager.m_player.data.id;
			playerData = (index >= QuestMenu.ranking_friend.Count ? GameManager.m_player.data : QuestMenu.ranking_friend[index]);
			if( playerData.leader_unit_id != 0 )
				leader_id = playerData.leader_unit_id;
		} else if( curMode == Mode.Challenge || curMode == Mode.ChallengeTimeAttack )
		{
			isMe = OtherMenu.ranking[index].id==GameManager.m_player.data.id;
			// The bordered own-score row exists only when the list has more than 100 entries and
			// this is its last row; with 101 entries, the border goes at index 100.
			withBorder = (index == OtherMenu.ranking.Count-1 && OtherMenu.ranking.Count > 100);
			if( withBorder ){
				target.transform.localPosition = new Vector3(target.transform.localPosition.x, target.transform.localPosition.y-borderHeight);
				var myData = GameManager.m_player.data;
				// The border row is rebuilt from the player's own data rather than from the list
				// entry; only its rank is kept from OtherMenu.
				playerData = new CorrespondenceManager.StPlayer();
				playerData.id = myData.id;
				playerData.name = myData.name;
				playerData.leader_unit_id = myData.leader_unit_id;
				playerData.armor_item_id = myData.armor_item_id;
				playerData.shozoku_koku = myData.shozoku_koku;
				playerData.kassen_point = myData.kassen_point;
				playerData.kassen_count = myData.kassen_count;
				playerData.win_count = myData.win_count;
				playerData.lose_count = myData.lose_count;
				if( curMode == Mode.ChallengeTimeAttack )
				{
					// A challenge time of -1 is replaced by 359999 before display.
					if( GameManager.m_player.data.challenge.time == -1 )
					{
						playerData.kouseki_point = 359999;
					}
					else
					{
						playerData.kouseki_point = GameManager.m_player.data.challenge.time;
					}
				}
				else
				{
					playerData.kouseki_point = GameManager.m_player.data.challenge.score;
				}
				// If the player has the leader general, its armor_index replaces the armor id
				// copied above.
				var data = GameManager.m_player.GetGeneral( playerData.leader_unit_id );
				if( data != null )
					playerData.armor_item_id = data.armor_index;
				ranking = OtherMenu.ranking[index].rank;
				Country = playerData.shozoku_koku;
			}else{
				playerData = new CorrespondenceManager.StPlayer();
				playerData.id = OtherMenu.ranking[index].id;
				playerData.kouseki_point = OtherMenu.ranking[index].score;
				ranking = OtherMenu.ranking[index].rank;
				// The player's own time-attack entry with a zero score is shown with the same
				// 359999 value as an unset time.
				if( isMe && curMode == Mode.ChallengeTimeAttack && playerData.kouseki_point == 0)
				{
					playerData.kouseki_point = 359999;
				}
				playerData.name = OtherMenu.ranking[index].name;
				playerData.leader_unit_id = OtherMenu.ranking[index].leader_unit_id;
				playerData.armor_item_id = OtherMenu.ranking[index].armor_item_id;

				Country = OtherMenu.ranking[index].shozoku_koku;
			}
			if( playerData.leader_unit_id != 0 )
				leader_id = playerData.leader_unit_id;
		}
		string card_name;
		// Without kigae data, card_name stays null and RankingNode falls back to the busho_ name
		// built from leader_id.
		if( playerData.kigae != null )
		{
			card_name = playerData.kigae.card_name;
		}
		else
		{
			card_name = null;
		}
		rankingNode.UpdateStatus(ranking, leader_id, playerData.name, playerData.kassen_point, playerData.kassen_count, playerData.win_count, playerData.lose_count, playerData.kouseki_point, isMe, withBorder, card_name, Country, curMode == Mode.ChallengeTimeAttack);
	}

	private bool GetArrowVisibility(){
		return true;
	}

	public void Remove(){
		if(arrowPanel != null) GameObject.Destroy(arrowPanel);
		GameObject.Destroy(this.gameObject);
	}

	protected override void CreateNodes(){
		base.CreateNodes();
		myUIScrollView.ResetPosition();
		// Scrolling is clamped between the view's starting y and that y plus cellHeight times
		// numOfNode minus two; with cellHeight 100 and 12 rows, bottom is top plus 1000.
		originScrollPosY = transform.localPosition.y;
		float top = originScrollPosY;
		float distance = GetComponent<UIGrid>().cellHeight;
		float bottom = top + distance * (numOfNode-2);//末端が見切れるように
		// The border row's extra offset is added so that row can still be scrolled into view.
		if( withBorder )
			bottom += borderHeight;
		SetClamp(top, bottom);
	}

	public void PressArrowTop(){
		ScrollBlock(-10);
	}

	public void PressArrowBottom(){
		ScrollBlock(10);
	}

}

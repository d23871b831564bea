/*
 * Fills one ranking row. Awake looks up the row's child widgets by name, and UpdateStatus writes
 * the rank, leader card, name, country icon and either the battle record or points into them,
 * choosing the layout from GameManager.cur_page. Until UpdateStatus is first called, Update feeds
 * it random placeholder data every frame. CreateRankNumber builds the rank display from the
 * children of the Rank object.
 */
using UnityEngine;
using Pritevo;
using Pritevo.Outgame;

public class RankingNode : MonoBehaviour {

	private UISprite bg;
	private UILabel  playerName;
	private CardImage mySprite;
	private UILabel  warPoint;
	private UILabel  record;
	private UILabel  point;
	private Transform rankParent;
	private UISprite borderLine;
	private UISprite scoreParts;
	private UISprite timeParts;
	private UISprite country;
	private UISprite round;

	private bool updateFlag = true;
	private System.Collections.Generic.List<int> round_number = new System.Collections.Generic.List< int > { 111, 333, 555, 777, 1111, 2222 };
	
	protected void Awake(){
		bg  = transform.FindChild("BG").GetComponent<UISprite>();
		rankParent = transform.FindChild("Rank").transform;
		mySprite = transform.FindChild("CardImage").GetComponent<CardImage>();
		playerName = transform.FindChild("PlayerName").GetComponent<UILabel>();
		warPoint = transform.FindChild("WarPoint").GetComponent<UILabel>();
		record = transform.FindChild("Record").GetComponent<UILabel>();
		point = transform.FindChild("AchievementPoint").GetComponent<UILabel>();
		borderLine = transform.FindChild("Line").GetComponent<UISprite>();
		// The divider line and the score and time decorations start hidden; UpdateStatus turns
		// them on only for border rows and the matching pages.
		borderLine.enabled = false;
		scoreParts = transform.FindChild("Score_parts").GetComponent<UISprite>();
		scoreParts.enabled = false;
		timeParts = transform.FindChild("Time_parts").GetComponent<UISprite>();
		timeParts.enabled = false;
		country = transform.FindChild("Country").GetComponent<UISprite>();
		round = transform.FindChild("Round").GetComponent<UISprite>();
	}

	protected void Update(){
		/*
		 * debug
		 */
		if( updateFlag ){
			int data_warCnt = Random.Range(0, 101);
			// Wins are drawn below the battle count and losses take the rest, so the placeholder
			// record always adds up.
			int data_warWin = Random.Range(0, data_warCnt);
			int data_warLose = data_warCnt - data_warWin;
		 	UpdateStatus(-1, Random.Range(1,21), "プレイヤー" + Random.Range(0, 32).ToString(), Random.Range(0, 50)*100, data_warCnt, data_warWin, data_warLose, 0, false, false); 
		}
	}

	public void UpdateStatus(int rank, int leader_unit_id, string playerName, int warPoint, int warCnt, int warWin, int warLose, int point=0, bool isMe=false, bool withBorder=false,string card_name = null, int Country = 0, bool timeAttack = false){
		CreateRankNumber(rank);
		switch( GameManager.cur_page ){
		case GameManager.PAGE.COUNTRY:
		case GameManager.PAGE.OTHER:
			//TIME
			if( GameManager.cur_page == GameManager.PAGE.OTHER && timeAttack )
			{
				// Time-attack rows on the OTHER page show point as a formatted time through
				// ScoreAttackResultManager instead of as a point count.
				bg.spriteName = isMe ? "020_51kouseki_rankplate2" : "020_51kouseki_rankplate";
				this.timeParts.enabled = true;
				this.warPoint.gameObject.SetActive(false);
				this.record.gameObject.SetActive(false);
				this.point.gameObject.SetActive(true);
				this.point.text = ScoreAttackResultManager.GetTimeString(point);
			}
			else
			{
				bg.spriteName = isMe ? "020_51kouseki_rankplate2" : "020_51kouseki_rankplate";
				this.warPoint.gameObject.SetActive(false);
				this.record.gameObject.SetActive(false);
				this.point.gameObject.SetActive(true);
				// Country rows and non-time OTHER rows show point with a points suffix; only the
				// OTHER page also turns on the score decoration.
				string point_str = point.ToString() + "ポイント";
				this.point.text = point_str;
				//NORMAL
				if( GameManager.cur_page == GameManager.PAGE.OTHER )
					this.scoreParts.enabled = true;
			}
			break;
		default:
			// Every other page uses the battle layout: war point plus a record of battles, wins
			// and losses.
			bg.spriteName = isMe ? "020_442ranking_rankplate2" : "020_442ranking_rankplate";
			this.warPoint.gameObject.SetActive(true);
			this.record.gameObject.SetActive(true);
			this.point.gameObject.SetActive(false);		
			this.warPoint.text = warPoint.ToString();
			string warStatus   = warCnt.ToString() + "戦 " + warWin.ToString() + "勝 " + warLose.ToString() + "負" ;
			this.record.text = warStatus;
			break;
		}

		// Leader ids are zero-padded to three digits, so 7 gives busho_007, which is used only
		// when no card_name is supplied.
		string leader_id = string.Format("{0:D3}", leader_unit_id);
		mySprite.cardName = (card_name != null ? card_name : "busho_" + leader_id);
		this.playerName.text = playerName;
		this.borderLine.enabled = withBorder;
		
		// Clearing the flag stops the placeholder data in Update from overwriting real values.
		updateFlag = false;
		this.country.spriteName = "020_30home_syozoku_icon" + Country;
		// The round sprite shows only when the rank is one of the values in round_number.
		this.round.enabled = round_number.IndexOf( rank ) >= 0;
	}

	/// <summary>
	/// Children 0 to 3 of rankParent are read as sprites and child 4 as a label. For rank 57, child
	/// 0 shows, child 1 shows digit 7 and child 2 shows digit 5. For rank 7, child 2 is hidden.
	/// Ranks 1 to 3 show only child 3 with a place sprite. Ranks above 99 show child 0 and the
	/// label with the full number.
	/// </summary>
	private void CreateRankNumber(int rank){
		UISprite sprite = null;
		UILabel label = null;
		for( int i = 0; i < rankParent.childCount; i++ ){
			if( i != 4)
				sprite = rankParent.GetChild(i).GetComponent<UISprite>();
			else
				label = rankParent.GetChild(i).GetComponent<UILabel>();
			switch( i ){
			case 0:
				sprite.enabled = rank >= 4;
				break;
			case 1:
				sprite.enabled = rank >= 4 && rank < 100;
				sprite.spriteName = "020_442ranking_rank_" + (rank%10).ToString();
				break;
			case 2:
				sprite.enabled = rank >= 10 && rank < 100;
				sprite.spriteName = "020_442ranking_rank_" + (rank/10).ToString();
				break;
			case 3:
				sprite.enabled = rank < 4;
				sprite.spriteName = (rank == 1 ? "020_442ranking_rank1st" : (rank == 2 ? "020_442ranking_rank2nd" : "020_442ranking_rank3rd"));
				break;
			case 4:
				label.enabled = rank > 99;
				label.text = rank.ToString();
				break;
			default:
				break;
			}
		}
	}

}

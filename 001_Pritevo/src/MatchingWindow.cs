/*
 * A matchmaking panel that shows a player's name, leader card image, title, rank and battle
 * record, and slides itself horizontally with DOTween. SetAsMe fills it from the local player
 * through UpdateStatus, which can also take another player's data. Entry animations shift the
 * panel sideways and tween it back to its starting local X. MoveAndDestroy fades it, slides it out
 * and destroys it. CrashAndFit overshoots, calls the QuestMenu two parents up, then settles.
 */
using UnityEngine;
using DG.Tweening;

public class MatchingWindow : TweeningObject {
	UILabel playerName;
	CardImage m_sprite;
	UILabel m_name;
	UILabel history;
	UILabel rank;
	UISprite rivalIcon;

	float moveDuration2;

	protected override void Awake(){
		// Awake depends on child order: children 1 to 6 must hold these components, and rank and
		// history sit on the first child of children 4 and 5.
		playerName = transform.GetChild (1).GetComponent<UILabel>();
		m_sprite = transform.GetChild (2).GetComponent<CardImage> ();
		m_name = transform.GetChild (3).GetComponent<UILabel> ();
		rank = transform.GetChild (4).GetChild(0).GetComponent<UILabel> ();
		history = transform.GetChild (5).GetChild(0).GetComponent<UILabel> ();
		rivalIcon = transform.GetChild (6).GetComponent<UISprite> ();
		moveDuration = 0.3f;
		moveDuration2 = 0.2f;
		myEase = Ease.InQuart;
		myEase2 = Ease.OutBack;
	}

	protected override void Update(){
	}

	public override void Preset() {
	}

	public void SetAsMe(){
		// 1 is used when slot 0 of the current deck has no leader.
		int leaderUnitId = 1;
		Deck playerDeck = GameManager.m_player.decks [GameManager.m_player.curDeckIndex];
		if (playerDeck.generals[0] != null) {
			General leader = playerDeck.generals [0];
			leaderUnitId = leader.unit_data.unit_id;
		}
		rivalIcon.enabled = false;
		UpdateStatus (GameManager.m_player.data, leaderUnitId);
		m_name.text = GameManager.m_player.shougou;
		rank.text = GameManager.m_player.warRank.ToString();
	}

	public void UpdateStatus(CorrespondenceManager.StPlayer stPlayer,int leaderUnitId){
		string text = string.Empty;
		// D3 zero-pads the id, so unit 7 becomes "busho_007".
		string unitid = string.Format("{0:D3}", leaderUnitId);
		playerName.text = stPlayer.name;
		m_sprite.cardName = "busho_" + unitid.ToString();
		PlayerOutgame player = new PlayerOutgame ();
		player.data = stPlayer;
		m_name.text = player.shougou;
		rank.text = player.warRank.ToString();
		text = stPlayer.kassen_count.ToString () + "戦 "+stPlayer.win_count.ToString () + "勝 " + stPlayer.lose_count.ToString () + "負";
		history.text = text;
	}
		

	public void MoveAndDestroy(bool toRight){
		MoveAndDestroy (0, toRight);
	}

	public void MoveAndDestroy(float delay, bool toRight){
		// Returns early while any tween runs on this transform, so a second call cannot start
		// another slide or a second Destroy.
		if(DOTween.IsTweening(transform)){return;}
		float moveDistance = 1f;
		// moveDistance is passed as the fade duration of 1 second, while the slide lasts 0.3
		// seconds.
		TweenAlpha.Begin (gameObject, moveDistance, 0f);
		float targetPosX = 180f*(toRight?1:-1); 
		transform.DOLocalMoveX (targetPosX, moveDuration).SetDelay (delay).SetEase (myEase).OnComplete (()=>{
			Destroy(gameObject);
		});
	}

	public void MoveAndFit(bool fromRight){
		MoveAndFit(0,fromRight);
	}

	public override void MoveAndFit(float delay){
		MoveAndFit (delay, true);
	}

	public void MoveAndFit(float delay,bool fromRight){
		float targetPosX = transform.localPosition.x;
		float SET_POSX = 180;
		float sendPosX = SET_POSX*(fromRight?1:-1);
		// With fromRight at x=0, the panel jumps to 180 and tweens back to 0.
		transform.localPosition += new Vector3 (sendPosX, 0f, 0f);
		transform.DOLocalMoveX (targetPosX, moveDuration).SetDelay (delay).SetEase (myEase).OnComplete (()=>{
		});
	}

	public void CrashAndFit(bool fromRight){
		float targetPosX = transform.localPosition.x;
		float moveShiftX = targetPosX - (30)*(fromRight?1:-1);
		// The panel starts 300 units from the parent's origin on the chosen side. For x=50 from
		// the right, it starts at 300, first moves to 20, then returns to 50.
		float SET_POSX = (300f-Mathf.Abs(targetPosX))*(fromRight?1:-1);
		transform.localPosition += new Vector3 (SET_POSX, 0f, 0f);
		transform.DOLocalMoveX (moveShiftX, moveDuration).SetEase (myEase).OnComplete (()=>{
			transform.parent.parent.GetComponent<QuestMenu>().SetBattleIcon();
			transform.DOLocalMoveX (targetPosX, moveDuration2).SetDelay(0.1f).SetEase(myEase2);
		});
	}
}

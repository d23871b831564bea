/*
 * Runs a three-slot carousel of countries. Three CountryNode slots sit at x 0, 480 and 960. The
 * centre slot, nodes[1], shows countryIndexCenter, and its neighbours show the previous and next
 * countries, wrapping at both ends. Releasing a swipe in Update or pressing an arrow in
 * SwitchSelectedNode rotates the slots one step and refills the slot that wrapped around. It then
 * shifts the clip offset by 480 so the picture does not jump, and lets SpringPanel glide back to
 * the centred rest position. In achievement mode, each new centre requests a ranking;
 * ReceiveResult_GetAchievementRanking fills CountryMenu.ranking and hangs a RankingView under the
 * centre node.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Pritevo.Utility;
using Pritevo.Audio;
using Pritevo;
using System.Linq;
using Pritevo.Outgame;
using Debug = Pritevo.Utility.NotEditor.Debug;

public class CountryView : ScrollView {

	public enum MODE
	{
		CROP,
		ACHIEVEMENT,
		DEFECTION,
	}

	/// <summary>
	/// Static, so it is shared by all instances. Awake resets it to the player's country, and every
	/// rotation sets it from nodes[1], clamped at 0.
	/// </summary>
	static public int countryIndexCenter
	{
		get;
		set;
	}
	
	/// <summary>
	/// Uses countryIndexCenter directly as a list position in CountryMenu.countries.
	/// </summary>
	public string countryNameCenter { get { return CountryMenu.countries[countryIndexCenter].countryName; } }

	const float NODE_SCALE_X = 480f;

	/// <summary>
	/// Drags released sooner than this many seconds are not treated as flings: no direction is read
	/// from the motion history and no sound plays.
	/// </summary>
	const float MinimumDurarionForDrag = 0.15f;

	const float rankingPos = 20;

	MODE curMode;

	int NumOfCountry = -1;
	SpringPanel springPanel;
	UIPanel panel;
	/// <summary>
	/// Vertical rest position captured in Awake; every clip offset and spring target reuses it, so
	/// only x ever changes.
	/// </summary>
	float snapTargetPosY;
	float curFrame = 0; //フレーム
	/// <summary>
	/// Seconds the current drag has lasted; it is reset on the frame a drag starts and again on
	/// release.
	/// </summary>
	float dragTimer;

	public List<CountryNode> nodes { get;
		set;
	} //表示するNodeのリスト。
	/// <summary>
	/// In practice it holds whether the view was dragging on the previous frame, so true with no
	/// drag now marks the release frame.
	/// </summary>
	bool snapFlag = true; //ドラッグ操作が離されたら、スナップ移動にのリ制御するフラグ。
	/// <summary>
	/// Because snapFlag starts true, the first undragged Update looks like a release; this flag
	/// swallows that one so the initial layout is not rotated.
	/// </summary>
	bool firstSnap = true; //Startから最初のスナップの操作 without listRankingOperation. //ドラッグ操作から最初のスナップの操作 with listRankingOperation.

	[SerializeField] GameObject arrowsPrefab;
	GameObject arrows;

	[SerializeField] GameObject rankingViewPrefab;
	[SerializeField] GameObject viewContainerPrefab;

	/// <summary>
	/// Only one exists at a time, because AddRankingView destroys the old container before
	/// requesting a new ranking.
	/// </summary>
	ViewContainer viewContainerForRanking;

	/// <summary>
	/// Ring buffer written at slot curFrame % 10 while dragging. curFrame cycles 0 to 59, and 60 is
	/// a multiple of 10, so the slots stay in step across the wrap.
	/// </summary>
	float[] prevPosX = new float[10]; //前フレームの座標。X座標だけ見る
	OutgameEventInfo eventInfo;

	/// <summary>
	/// Set by Init for the weekly ranking; it chooses which ranking request AddRankingView sends.
	/// </summary>
	bool _weekly;

	protected override void Awake () {
		base.Awake();
		m_awake = false;
		
		numOfNode = 3;
		springPanel = GetComponent<SpringPanel>();
		panel = GetComponent<UIPanel>();
		snapTargetPosY = transform.localPosition.y;
		nodes = new List<CountryNode>();
		NumOfCountry = CountryMenu.countries.Count;

		// This is the player's country id, and 0 or below is treated as id 1. The centre starts at
		// that country's index, clamped at 0.
		int playerCountry = GameManager.m_player.data.shozoku_koku;
		if( playerCountry <= 0 ) playerCountry = 1;
		Country country = null;
		foreach( Country c in CountryMenu.countries ){
			if( c.id == playerCountry ){
				country = c;
				break;
			}
		}
		countryIndexCenter = country.index;
		if( countryIndexCenter < 0 ) countryIndexCenter = 0;
		Debug.Log( "countryIndexCenter:" + countryIndexCenter );

	}

	public void Init( string newModeStr )
	{
		// Crop and Defection map to their own modes; any other string, WeeklyAchievement included,
		// gives ACHIEVEMENT.
		MODE mode = newModeStr == "Crop" ? MODE.CROP : newModeStr == "Defection" ? MODE.DEFECTION : MODE.ACHIEVEMENT; 
		if( mode == curMode && _weekly == ( newModeStr == "WeeklyAchievement" ) ){
			return;
		}

		if( newModeStr == "WeeklyAchievement" ){
			_weekly = true;
		}
		else{
			_weekly = false;
		}

		curMode = mode;
	}

	protected override void Start () {
		base.Start();

		// A clip offset of 480 with position -480 puts slot 1 (x 480) in the middle of the panel;
		// this is the rest state the spring always returns to.
		panel.clipOffset = new Vector3( NODE_SCALE_X, -snapTargetPosY, 0 );
		transform.localPosition = new Vector3( -NODE_SCALE_X, snapTargetPosY, 0 );
		arrows = Instantiate( arrowsPrefab ) as GameObject;
		arrows.transform.SetParent( transform.parent );
		arrows.transform.localPosition = new Vector3( 0.0f, transform.localPosition.y, 0.0f );
		arrows.transform.localScale = Vector3.one;
		// Child 0 of the arrow prefab steps left and child 1 steps right.
		EventDelegate.Add( arrows.transform.GetChild(0).gameObject.GetComponent<UIButton>().onClick, MoveToLeft);
		EventDelegate.Add( arrows.transform.GetChild(1).gameObject.GetComponent<UIButton>().onClick, MoveToRight );

	}

	protected override bool CheckDisplayFlag () {
		return true;
	}

	protected override void Update () {
		base.Update ();

		//ランキングビューのポジション変更
		if( viewContainerForRanking != null ){
			// Keeps the ranking container 20 units up every frame, whatever moved it.
			if( viewContainerForRanking.transform.localPosition.y != rankingPos ){
				viewContainerForRanking.transform.localPosition = Vector2.up * rankingPos;
			}
		}

		if( nodes.Count != 0 )
		{
			string st = string.Empty;
			for( int j = 0; j < nodes.Count; j++ ){
				st += nodes[j].gameObject.activeInHierarchy ? "true" : "false" ;
			}
		}

		curFrame = curFrame >= 59 ? 0 : curFrame + 1; //60フレーム周期

		// Release frame: the view was dragging last frame and is not dragging now.
		if( snapFlag && !myUIScrollView.isDragging ) //ドラッグ操作から移動が始まったら
		{
			snapFlag = false;

			bool listRankingOperation = true;

			if( viewContainerForRanking != null && !viewContainerForRanking.gameObject.activeInHierarchy )
			{
				viewContainerForRanking.gameObject.SetActive(true);
			}

			// Short drags skip the direction detection below and keep direction 1, so the slot
			// nearest the clip offset decides the move.
			if( dragTimer < MinimumDurarionForDrag ) listRankingOperation = false;
			dragTimer = 0;

			if( firstSnap ){
				firstSnap = false;
				// The return also skips the drag bookkeeping at the end of Update for this frame.
				return;
			}

			// Direction 0 brings in the previous country and 2 the next; 1 means decide by
			// position.
			int direction = 1;

			if( listRankingOperation ){
				// Looks back up to five frames. A sample within 1 unit of now means the finger had
				// stopped, so there is no fling. Content more than 50 units right of a sample
				// means it was thrown right (previous country); more than 50 left means thrown
				// left (next country).
				for( int i = 0; i < 5; i ++ ){
					int index = ( (int)curFrame - i ) % prevPosX.Length;
					// C# % keeps the sign of the dividend: curFrame 2 with i 4 gives -2, which is
					// moved to slot 8.
					index = index < 0 ? index + prevPosX.Length : index;
					if( Mathf.Abs( transform.localPosition.x - prevPosX[index] ) < 1.0f ) {
						break;
					}
					if( transform.localPosition.x - prevPosX[index] > 50.0f ) {
						direction = 0;
						break;
					}
					if( transform.localPosition.x - prevPosX[index] < -50.0f ){
						direction = 2;
						break;
					}
				}
				
				PlayArrowSe();
			}

			float px = panel.clipOffset.x;

			// Without a fling the nearest slot wins. At rest px is 480, giving 1 and no move; px
			// 800 gives round(1.67) = 2, the next country; px 200 gives 0, the previous one.
			int evalNode = -1;
			//packNodeワーク　
			if( direction != 1 ){
				evalNode = direction;
			} else {
				// 定数ぴったりのpxのときはこのままで構わない
				evalNode = Mathf.RoundToInt( px / NODE_SCALE_X);
			}

			// Slot 1 means the centre did not change, so only the spring snap below runs.
			if( evalNode != 1 ){

				// Filled by new slot number, so after the loop nodes[i] is again the node at slot
				// i.
				List<CountryNode> tmpNodes = new List<CountryNode>( nodes );

				for( int i = 0; i < nodes.Count; i++ )
				{
					CountryNode node = nodes[i];

					int newIndex = -1;
					if( evalNode == 0 ){
						newIndex = node.NodeIndex == 2 ? 0 : node.NodeIndex + 1;
						if( node.NodeIndex == 2 ) {
							// Moving right, slot 2 (centre+1) wraps to slot 0, which must show the
							// new centre-1, three countries back. With 5 countries and index 1: (1
							// + 5 - 3) % 5 = 3. Here country.index is used as a list position.
							int index = ( node.country.index + ( NumOfCountry - nodes.Count ) ) % NumOfCountry;
							Country c = CountryMenu.countries[index];
							node.UpdateDetail(c);
							UpdateEventInfo(node);
						} 
					}
					 else if( evalNode == 2 )
					 {
						newIndex = node.NodeIndex == 0 ? 2 : node.NodeIndex - 1; 
						if( node.NodeIndex == 0 ) {
							// Moving left, slot 0 (centre-1) wraps to slot 2 and must show three
							// countries ahead. With 5 countries and index 4: (4 + 3) % 5 = 2.
							int index = ( node.country.index + nodes.Count ) % NumOfCountry;
							Country c = CountryMenu.countries[index];
							node.UpdateDetail(c);
							UpdateEventInfo(node);
						} 
					}

					node.NodeIndex = newIndex;
					tmpNodes[newIndex] = node;
					// Whichever node lands in slot 1 triggers a fresh ranking request in
					// achievement mode.
					if( curMode == MODE.ACHIEVEMENT && node.NodeIndex == 1 ) {
						AddRankingView( node );
					}
					Vector3 localPos = node.transform.localPosition;
					node.transform.localPosition = new Vector3 ( NODE_SCALE_X * node.NodeIndex, localPos.y, localPos.z );
				}

				nodes = tmpNodes;
				countryIndexCenter = nodes[1].country.index;
					if( countryIndexCenter < 0 ) countryIndexCenter = 0;
					Debug.Log( "countryIndexCenter:" + countryIndexCenter );

				// 中央のノードまでスライド
				float newClipX = 0;
				// The nodes moved one slot, so the clip moves 480 the same way to keep the picture
				// still. A left move at px 800 becomes 320, and the spring then slides the
				// position from -320 back to -480.
				if( evalNode == 2 ) newClipX = px - NODE_SCALE_X;
				else  newClipX = px + NODE_SCALE_X;

				panel.clipOffset = new Vector3( newClipX, -snapTargetPosY, 0 );
				transform.localPosition = new Vector3( -newClipX, snapTargetPosY, 0 );
			}

			//スナップアニメーション
			float teX = NODE_SCALE_X;
			// Always returns to the rest position, which centres slot 1.
			springPanel.target = new Vector3( -teX, snapTargetPosY, 0);
			springPanel.enabled = true;
		}

		// First frame of a drag: resets the timer and hides the ranking while dragging.
		if( snapFlag == false && myUIScrollView.isDragging ){
			dragTimer = 0;
			// ドラッグ操作が始まったら。
			if( viewContainerForRanking != null && viewContainerForRanking.gameObject.activeInHierarchy )
			{
				viewContainerForRanking.gameObject.SetActive(false);
			}
		} else if ( myUIScrollView.isDragging ){
			dragTimer += Time.deltaTime;
		}

		// Records this frame's drag state; the release test at the top compares against it.
		snapFlag = myUIScrollView.isDragging; //停止保存

		if( myUIScrollView.isDragging ){
			prevPosX[ (int)curFrame % prevPosX.Length ] = transform.localPosition.x;
		}
	}

	void SetDefaultValue( float[] val ){
		for( int i = 0; i < val.Length; i++ ){
			val[i] = transform.localPosition.x;
		}
	}

	/// <summary>
	/// Fills the slot with the country left of, at, or right of the centre, wrapping at both ends.
	/// With 5 countries and centre 0, the slots get 4, 0 and 1.
	/// </summary>
	protected override void AddCommand( GameObject item, int index ) {

		CountryNode node = item.GetComponent<CountryNode>();
		node.NodeIndex = index;

		int relativeIndex = 0;
		if( index == 0){
			relativeIndex = countryIndexCenter == 0 ? ( NumOfCountry - 1 ) : countryIndexCenter - 1;
		} else if ( index == 1 ){
			relativeIndex = countryIndexCenter;
		} else {
			relativeIndex = countryIndexCenter == ( NumOfCountry - 1 ) ? 0 : countryIndexCenter + 1;
		}

		node.UpdateDetail( CountryMenu.countries[relativeIndex], curMode);

		if( curMode == MODE.ACHIEVEMENT && node.NodeIndex == 1 ) {
			AddRankingView( node );
		}

		UpdateEventInfo(node);

		nodes.Add( item.GetComponent<CountryNode>() );
	}

	public override void Reload( bool forceful = false )
	{
		// A non-forced reload is ignored while reloadWait is positive; a reload that goes through
		// sets it to 1.
		if( reloadWait > 0 && forceful == false ) return;
		for( int i = nodes.Count - 1; i > -1; i-- ){
			CountryNode node = nodes[ i ];
			Destroy(node.gameObject);
		}
		nodes.Clear();

		CreateNodes();
		myUIGrid.enabled = true;
		// An x of -480 centres slot 1.
		transform.localPosition = new Vector3( -NODE_SCALE_X, 37, 0 );
		reloadWait = 1f;
	}

	public void Remove(){
		if( arrows != null ) Destroy (arrows);
		Destroy (gameObject);
	}

	/// <summary>
	/// Returns 0 at rest, since the rest position is -480.
	/// </summary>
	public float centerPosX{
		get{
			return transform.localPosition.x + NODE_SCALE_X;
		}
	}

	/// <summary>
	/// The reply arrives in ReceiveResult_GetAchievementRanking, which attaches the view to
	/// nodes[1] only while that node still shows the requested country.
	/// </summary>
	void AddRankingView( CountryNode targetNode ){

		if( viewContainerForRanking != null ){
			Destroy( viewContainerForRanking.gameObject);
		}
	
		CorrespondenceManager.KousekiRanking req = new CorrespondenceManager.KousekiRanking();
		req.id = GameManager.m_player.data.id;
		req.kuni_id = targetNode.country.id;
		var correspondence = GameObject.Find("Main Camera").GetComponent<CorrespondenceManager>();
		if( _weekly ){
			StartCoroutine( correspondence.GetKousekiWeeklyRanking(req, ReceiveResult_GetAchievementRanking ) );
		}
		else{
			StartCoroutine( correspondence.GetKousekiRanking(req, ReceiveResult_GetAchievementRanking ) );
		}
	}

	/// <summary>
	/// Event info is hidden first. It is shown again only outside achievement mode, and only for a
	/// country that has tokuten.
	/// </summary>
	void UpdateEventInfo( CountryNode targetNode ){
		targetNode.eventInfo.gameObject.SetActive(false);
		if( curMode == MODE.ACHIEVEMENT ) return;
		if( targetNode.country.tokuten == null ) return;

		targetNode.eventInfo.gameObject.SetActive(true);
		targetNode.eventInfo.UpdateStatus( targetNode.country.tokuten );
	}


	/// <summary>
	/// Entries get competition ranks, assuming points arrive in descending order. Equal points
	/// share a rank, and a drop jumps to position i+1, so points 100, 100, 90 give ranks 1, 1, 3.
	/// </summary>
	public void ReceiveResult_GetAchievementRanking( CorrespondenceManager.KousekiRanking_rv res ){

		if( res.kuni_id != nodes[1].country.id ) return;

		CountryMenu.ranking.Clear();
		CountryMenu.my_rank = res.my_rank;
		int skipNum = 1;
		int bufKouseki = 0;

		for( int i = 0; i < res.ranking.Length; i++ ){
			CountryMenu.RankingInfo rankingInfo = new CountryMenu.RankingInfo();
			rankingInfo.playerData = res.ranking[ i ];

			if( rankingInfo.playerData.kouseki_point < bufKouseki ){
				skipNum = i+1;
			}
			rankingInfo.rank = skipNum;
			bufKouseki = rankingInfo.playerData.kouseki_point;

			// Every entry is stamped with the requested country.
			rankingInfo.playerData.shozoku_koku = res.kuni_id;
			CountryMenu.ranking.Add( rankingInfo );
		}

		//自分の情報をランキングに入れてあげる。
		if( res.kuni_id == GameManager.m_player.data.shozoku_koku ){

			// For the player's own country, the player is appended last with my_rank. If the
			// leader general is found, its armor is shown.
			var tmp = new CountryMenu.RankingInfo();
			tmp.playerData = GameManager.m_player.data;
			General general = GameManager.m_player.GetGeneral( tmp.playerData.leader_unit_id );
			if( general != null ){
				tmp.playerData.armor_item_id = general.armor_index;	
			}
			tmp.rank = res.my_rank;

			CountryMenu.ranking.Add( tmp );
		}

		// The container sits 20 units above the centre node, matching the height Update keeps it
		// at.
		if( viewContainerForRanking != null ){
			Destroy( viewContainerForRanking.gameObject);
		}
		viewContainerForRanking = Instantiate( viewContainerPrefab ).GetComponent<ViewContainer>();
		GameManager.AdjustForUI(viewContainerForRanking.transform, nodes[1].transform, Vector2.up * rankingPos);
		RankingView rv = Instantiate( rankingViewPrefab ).GetComponent<RankingView>();
		GameManager.AdjustForUI(rv.transform, viewContainerForRanking.transform );
		rv.Init(RankingView.Mode.Crop);

		//ランキング情報を表示
		nodes[1].rankingView = rv;
	}


	public void MoveToLeft()
	{
		SwitchSelectedNode( false );
	}
	public void MoveToRight()
	{
		SwitchSelectedNode( true );
	}
	
	/// <summary>
	/// Performs the same rotation as the release branch of Update, with direction forced to 2
	/// (right) or 0 (left). As a result, the nearest-slot fallback here never runs.
	/// </summary>
	public void SwitchSelectedNode( bool toRight ){
		// Clearing snapFlag stops the next Update from treating this frame as a drag release.
		snapFlag = false;
		int direction = toRight ? 2 : 0;
		
		if( viewContainerForRanking != null && !viewContainerForRanking.gameObject.activeInHierarchy ) 
		{
			viewContainerForRanking.gameObject.SetActive(true);
		}
		
		PlayArrowSe();

		//切り替え開始
		float px = panel.clipOffset.x;

		int evalNode = -1;
		//packNodeワーク　
		if( direction != 1 ){
			evalNode = direction;
		} else {
			// 定数ぴったりのpxのときはこのままで構わない
			evalNode = Mathf.RoundToInt( px / NODE_SCALE_X);
		}

		if( evalNode != 1 ){
			
			List<CountryNode> tmpNodes = new List<CountryNode>( nodes );
			
			for( int i = 0; i < nodes.Count; i++ )
			{
				CountryNode node = nodes[i];
				
				int newIndex = -1;
				if( evalNode == 0 ){
					newIndex = node.NodeIndex == 2 ? 0 : node.NodeIndex + 1;
					if( node.NodeIndex == 2 )
					 {
						// nodeから、そのノードがcountryIndexCenterから見てどの相対位置かを求める必要あり。
						int relativeIndex = CountryMenu.countries.FindIndex(tmp => { return tmp.index == node.country.index; } );
						// Unlike Update, this looks up the country's list position instead of
						// using country.index as one; the same three-back arithmetic follows.
						int index = ( relativeIndex + ( NumOfCountry - nodes.Count ) ) % NumOfCountry;
						Country c = CountryMenu.countries[index];
						node.UpdateDetail(c);
						UpdateEventInfo(node);
					} 
				}
				 else if( evalNode == 2 )
				 {
					newIndex = node.NodeIndex == 0 ? 2 : node.NodeIndex - 1; 
					if( node.NodeIndex == 0 ) {
						// nodeから、そのノードがcountryIndexCenterから見てどの相対位置かを求める必要あり。
						int relativeIndex = CountryMenu.countries.FindIndex(tmp => { return tmp.index == node.country.index; } );							
						// Gives the country three ahead of the one slot 0 showed, wrapping.
						int index = ( relativeIndex + nodes.Count ) % NumOfCountry;
						Country c = CountryMenu.countries[index];
						node.UpdateDetail(c);
						UpdateEventInfo(node);
					} 
				}
				
				node.NodeIndex = newIndex;
				tmpNodes[newIndex] = node;
				if( curMode == MODE.ACHIEVEMENT && node.NodeIndex == 1 )
				{
					AddRankingView( node );
				}
				Vector3 localPos = node.transform.localPosition;
				node.transform.localPosition = new Vector3 ( NODE_SCALE_X * node.NodeIndex, localPos.y, localPos.z );
			}
			
			nodes = tmpNodes;
			countryIndexCenter = nodes[1].country.index;
			if( countryIndexCenter < 0 ) countryIndexCenter = 0;

			string st = string.Empty;
			for( int i = 0; i < nodes.Count; i++ )
			{
				CountryNode node = nodes[i];
				st += "{" + i + " : " + node.country.countryName + "(CI : " + node.country.index + ") } ";
			}

			Debug.Log( st );
			// 中央のノードまでスライド
			float newClipX = 0;
			if( evalNode == 2 ) newClipX = px - NODE_SCALE_X;
			else  newClipX = px + NODE_SCALE_X;
			
			panel.clipOffset = new Vector3( newClipX, -snapTargetPosY, 0 );
			transform.localPosition = new Vector3( -newClipX, snapTargetPosY, 0 );
		}
		
		//スナップアニメーション
		float teX = NODE_SCALE_X;
		springPanel.target = new Vector3( -teX, snapTargetPosY, 0);
		springPanel.enabled = true;
	}


	public void PlayArrowSe()
	{
		SingletonMonoBehaviour<AudioManager>.Instance.playSE(FileName.se["selectCountry"], 1, 0);
	}
}

/*
 * Per-character card UI that each frame mirrors one deployable unit: it refills a deploy charge
 * while the unit is off the map, shows the special gauge and HP bar while it is on the map, and
 * turns taps into deploy or special requests. Update does nothing until master data has loaded,
 * then finds unitOne through UnitManager by unitPutInfo and links the unit back to this card.
 * putUnit and deathUnit flip isOnMap and zero the charge, and Update acts on those flags in later
 * frames.
 */
using UnityEngine;
using Pritevo;
using Pritevo.Ingame;
using DG.Tweening;

public class UnitButton : MonoBehaviour {

	public Pritevo.SceneParameter.SceneParameterArg_OutgameToIngame_Character unitPutInfo;

	/// <summary>
	/// Deploy charge, capped at 1 by Update; the card can deploy only at 1, and the dark overlay
	/// fills by 1 minus this value.
	/// </summary>
	public float shutsugekiChargeLvl;

	//キャラカード
	public UISprite charaCardNormal;
	public UI2DSprite charaCardNormal_Unity2DSprite;
	public UISprite charaCardDark;

	//hpバー
	public UISprite_oya hpBarNow;
	public UISprite hpBarBase;

	//射出可能の印
	public UISprite izaShutsujin;

	//クリック判定
	public BoxCollider boxCollider;

	//必殺ボタン
	public UISprite_oya buttonSprite;
	public UISprite buttonSpriteText;			//ボタンの文字
	public UISprite buttonSpriteBright;			//ボタンの明るいやつ
	public UISprite slotBright;		//フィーディングルーレットアタック中の色を明るくする用
	public UISprite feaverLeft;
	public UISprite feaverRight;



	//リーダーマーク
	public UISprite isLeaderMark;

	//必殺ゲージ麻痺
	public UISprite gaugeParalyzed;

	//連動するユニットのインスタンス。
	public UnitOne unitOne;

	//マップに出ているかどうか。
	public bool isOnMap;

	public TweenScale tweenScaleIza;
	public TweenScale tweenScaleText;
	public UIButton charaCardUIButton;
	public GameObject flashButton;

	public bool isStatusIcon;

	/// <summary>
	/// Unit seen on the previous frame; the HP bar is shown or hidden only when unitOne differs
	/// from it.
	/// </summary>
	private UnitOne unitOneBak;
	/// <summary>
	/// Frame counter for the fever gauge animation, reset to 0 whenever the boosted state ends.
	/// </summary>
	private int feaverCou;
	/// <summary>
	/// Set once when the first entry of senkyokuPowerNow drops to 0 while the card is off the map;
	/// only Reset clears it.
	/// </summary>
	private bool isCantPress;
	/// <summary>
	/// Last HP ratio written, so the bar width is assigned only when it changes.
	/// </summary>
	private float hpBarRatioBak;
	private bool isInit;

	public bool isReset;

	/// <summary>
	/// 戦国スペル用。
	/// </summary>
	public void Reset(){
		// Undoes the greyed-out lock that Update applies at its end: full charge, every child
		// collider re-enabled, normal colour.
		shutsugekiChargeLvl=1;
		hpBarNow.widthRatio=1;
		isCantPress=false;
		BoxCollider[] boxColliders = GetComponentsInChildren<BoxCollider>();
		foreach(BoxCollider boxCollider in boxColliders){
			boxCollider.enabled=true;
		}
		izaShutsujin.color=new Color(1,1,1,1);
		charaCardNormal.color=new Color(1,1,1,1);
	}
	void OnDestroy(){
		Resources.UnloadAsset(charaCardNormal_Unity2DSprite.mainTexture);
		Resources.UnloadAsset(charaCardNormal_Unity2DSprite.material);
	}

	void Update () {

		// The character lookup further down reads master data, so nothing runs before loading
		// completes.
		if(!Pritevo.MasterDataManager.MasterData.Instance.isLoadComplete()){
			return;
		}


		if(!isInit){
			isInit=true;
			isLeaderMark.enabled=unitPutInfo.is_leader;
		}



		//マップに出ていればユニットを探す。
		if(isOnMap && unitOne==null){
			// Retried every frame until a unit is found; the back-reference lets the unit reach
			// this card.
			unitOne = UnitManager.Instance.searchByUnitPutInfo(unitPutInfo);
			if(unitOne){
				unitOne.unitButton = this;
			}
		}

		//ステータスアイコンを表示する。
		if(!isStatusIcon && unitOne!=null){
			// Set before the checks, so the icon is attempted once per bound unit even when
			// isNoStatusIcon refuses it or no StatusIcon instance exists.
			isStatusIcon=true;
			if(!UnitManager.Instance.isNoStatusIcon(unitOne)){
				StatusIcon statusIcon = StatusIcon.Instance;
				if(statusIcon){
					statusIcon.makeStatusIcon(unitOne, true);
				}
			}
		}

		//麻痺必殺ゲージ
		if(isOnMap && unitOne!=null && unitOne.statusList.ContainsKey((int)UnitStatus.Paralyzed) ){
			if(!gaugeParalyzed.enabled){
				gaugeParalyzed.enabled=true;
			}

		}else{
			if(gaugeParalyzed.enabled){
				gaugeParalyzed.enabled=false;
			}
		}


		//自動出陣
		if(Pritevo.Configurate.Config.Instance.configObject.is_auto_shutsujin){
			// onClickCard checks readiness itself, so calling it every frame deploys only once the
			// card is ready.
			onClickCard();
		}
		//自動必殺
		if(Pritevo.Configurate.Config.Instance.configObject.is_auto_powerattack && isOnMap && unitOne!=null && unitOne.isAttackableMaai(0)){
			onClickButton();
		}

		//カードの出陣ゲージ。
		if(!UnitManager.Instance.IsPause() && IngameScene.Instance.isAbleRespawn()){
			Pritevo.MasterDataManager.MdCharacter character = Pritevo.MasterDataManager.MasterData.character.data[unitPutInfo.character_id];

			//マップ外をアクティブにしている。
			if(!isOnMap){
				// The rate is per minute: a rate of 12 adds 0.2 per second, so a card filling from
				// 0 is ready after 5 seconds.
				shutsugekiChargeLvl+=character.shutsujin_gauge_rate /60f * Time.deltaTime;
				if(shutsugekiChargeLvl>1){
					shutsugekiChargeLvl=1;
				}
			}
		}

		//カードの暗くなる画像の表示。
		charaCardDark.fillAmount = 1-shutsugekiChargeLvl;

		//必殺ゲージ。
		if(unitOne==null){
			//倒れているとき。
			buttonSprite.widthRatio=0;

		}else{
			//必殺ゲージ。

			buttonSprite.widthRatio=unitOne.powChargeLvl;
		}

		//charaCardDarkの表示管理。
		bool isCharaCardDark = isOnMap==false && shutsugekiChargeLvl<1;
		if(charaCardDark.enabled != isCharaCardDark){
			charaCardDark.enabled=isCharaCardDark;
		}



		//必殺ボタンの発光演出。
		buttonSpriteBright.enabled=false;
		// This collider takes taps on the special button and is enabled only while the gauge is
		// full.
		BoxCollider buttonSpriteBrightAndTextCollider = buttonSpriteBright.GetComponent<BoxCollider>();

		if(unitOne!=null && (unitOne.powChargeLvl>=1)){

			buttonSpriteBrightAndTextCollider.enabled=true;
			buttonSpriteBright.enabled=true;
			buttonSpriteBright.alpha=1;

			RalmerexOne ralmerex = null;
			if(IngameScene.Instance.ralmerexMove!=null){
				ralmerex=IngameScene.Instance.ralmerexMove.ralmerexInSlot;
			}
			if(ralmerex!=null && ralmerex.character_id==unitPutInfo.character_id){
				//春菜で強化しているとき。
				buttonSpriteText.enabled=true;
				// The sprite name is "btn_txt0" followed by kouka_id.
				buttonSpriteText.spriteName="btn_txt0"+ralmerex.kouka_id;
				buttonSpriteText.MakePixelPerfect();

				//フィーバーゲージ。
				int num = (feaverCou>>1 & 7)+1;
				feaverCou ++;

				feaverLeft.enabled=true;
				feaverLeft.spriteName="gauge_max"+num;
				feaverLeft.MakePixelPerfect();
				feaverRight.enabled=true;
				feaverRight.spriteName="gauge_max"+num;
				feaverRight.MakePixelPerfect();

				slotBright.enabled=true;//画面端を明るくする。

			}else{
				//春菜で強化していない時。
				buttonSpriteText.enabled=true;
				buttonSpriteText.spriteName="btn_txt00";
				buttonSpriteText.MakePixelPerfect();

				feaverLeft.enabled=false;
				feaverRight.enabled=false;
				feaverCou=0;

				slotBright.enabled=false;
			}


		}else{
			buttonSpriteBrightAndTextCollider.enabled=false;
			buttonSpriteText.enabled=false;

			feaverLeft.enabled=false;
			feaverRight.enabled=false;
			feaverCou=0;

			slotBright.enabled=false;
		}




		//出陣出来るかどうかの表示。

		bool sBak = izaShutsujin.enabled;
		// Deployable when the charge is full and the own live unit count is below unitMax.
		bool s = shutsugekiChargeLvl>=1 && UnitManager.Instance.countOwnLiveUnit()<IngameScene.Instance.unitMax ;
		if(sBak!=s){
			// The assignment sets enabled, and the tween restarts only when the mark turns on.
			if(izaShutsujin.enabled = s){
				if(tweenScaleIza!=null){
					tweenScaleIza.ResetToBeginning();
				}
			}
		}

		//押せるかどうかの表示。
		if(charaCardUIButton!=null && charaCardUIButton.enabled != !isOnMap){
			charaCardUIButton.enabled = !isOnMap;
		}

		//hp表示。
		if(unitOne!=unitOneBak){
			if(unitOne){
				hpBarBase.enabled=true;
				hpBarNow.enabled=true;
			}else{
				hpBarBase.enabled=false;
				hpBarNow.enabled=false;
			}
		}

		if(unitOne){
			float hpBarRatio = unitOne.hp/unitOne.hpMax;
			if(hpBarRatio!=hpBarRatioBak){
				hpBarRatioBak=hpBarRatio;
				hpBarNow.widthRatio = hpBarRatio;
			}
		}

		unitOneBak = unitOne;

		// Locks the card by disabling every child collider and greying it.
		if(!isCantPress && !isOnMap && IngameScene.Instance.senkyokuPowerNow[0]<=0){
			isCantPress = true;

			BoxCollider[] boxColliders = GetComponentsInChildren<BoxCollider>();
			foreach(BoxCollider boxCollider in boxColliders){
				boxCollider.enabled=false;
			}
			izaShutsujin.color=new Color(0.5f,0.5f,0.5f,1);
			charaCardNormal.color=new Color(0.5f,0.5f,0.5f,1);
		}

	}



	/// <summary>
	/// ユニットが死んだときに呼ぶ
	/// </summary>
	public void deathUnit(){

		isOnMap=false;
		// Zeroed so the card refills from empty before it can deploy again.
		shutsugekiChargeLvl=0;
		if(unitOne!=null){
			unitOne.powChargeLvl=0;
			unitOne.spcChargeLvl=0;
		}
		izaShutsujin.enabled=false;
		boxCollider.enabled = false;
	}

	/// <summary>
	/// ユニットを出したときに呼ぶ
	/// </summary>
	public void putUnit(){
		isOnMap=true;
		shutsugekiChargeLvl=0;
		if(unitOne!=null){//今のところ意味なし。
			unitOne.powChargeLvl=0;
			unitOne.spcChargeLvl=0;
		}
		izaShutsujin.enabled=false;
		// The spawn happens in putOwnUnit; Update then finds the new unit by unitPutInfo.
		IngameScene.Instance.putOwnUnit(unitPutInfo);
	}

	/// <summary>
	/// タッチされた時の処理。
	/// </summary>
	public void onClickCard(){

		// Deploys only when no menu, cut-in or stay state is active, no pause menu entry is
		// selected, the card is off the map, not locked, and its ready mark is showing.
		if(!IngameScene.Instance.isMenuNow && !UnitManager.Instance.isCutinNow && !UnitManager.Instance.isStayHere 
			&& !isOnMap && izaShutsujin.enabled && !isCantPress && IngameScene.Instance.pauseMenuSelection==-1 ){
			//タッチした時の揺れ。
			transform.DOShakePosition (0.5f, new Vector3(0f, 50f, 0f), 10, 90);
			putUnit();
		}
	}


	public void onClickButton(){
		//必殺のボタンが押されたときの動作。
		if(!IngameScene.Instance.isMenuNow && !UnitManager.Instance.isCutinNow && !UnitManager.Instance.isStayHere 
			&& unitOne!=null && unitOne.powChargeLvl>=1
			&& IngameScene.Instance.pauseMenuSelection==-1 && !unitOne.statusList.ContainsKey((int)UnitStatus.Paralyzed)
			&& unitOne.reqSpecial()
			){
				// reqSpecial is the last condition, so it runs only after all the other checks
				// pass; the charges are cleared only when it returns true.
				unitOne.powChargeLvl=0;
				unitOne.spcChargeLvl=0;
			transform.DOShakePosition(0.5f, new Vector3(0f, 50f, 0f), 10, 90);
		}
	}
}

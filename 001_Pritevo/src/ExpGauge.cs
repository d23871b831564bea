/*
 * Shows the player's experience as a fill bar, percent label and level. While wait is false,
 * Update copies experience, cap and level from GameManager.m_player when they change and runs the
 * base gauge update; while wait is true only the percent label follows fillAmountVal, which a
 * DOTween chain animates. UpdateGaugeWithDuration splits a total time across the level-ups since
 * an earlier experience total and starts DisplayExpExpression. That method fills to full once per
 * level-up, resets, shows a rank-up badge and recurses, then fills to the final share and clears
 * wait. Either way, fillSprite.fillAmount is set from fillAmountVal every frame.
 */
using UnityEngine;
using DG.Tweening;

public class ExpGauge : UIGauge
{
	const float m_expDuration_def = 0.75f;	//経験値ゲージ演出にかかる時間のデフォルトを宣言

	float m_totalExpDuration;

	long expValForGauge;
	long expMaxValForGauge;
	int levelForGauge;

	UILabel levelLabel;
	int levelUpCountTotal;

	float dur_start;
	float dur_mid;
	float dur_end;

	//FillAmountのランクアップ演出用
	[SerializeField] GameObject rankUpImagePrefab;							//ランクアップっぽいエフェクト画像(プレハブ)

	GameObject rankUpImage;													//ランクアップっぽい画像他を生成して持つ用の変数
	UILabel rankUpCount;													//ランクアップっぽい画像に一緒に子供に割り振られてるUILabel(　何回ランクアップしたのか表示する用 )

	DG.Tweening.Ease m_ease = DG.Tweening.Ease.Linear;

	/// <summary>
	/// Start at -1 so the first Update copies all three player values.
	/// </summary>
	long oldCur = -1;
	long oldMax = -1;
	long oldLv = -1;
	float fillAmountVal;
	DG.Tweening.Tweener m_tweener;

	public bool wait { get; set; }

	protected override void Awake()
	{
		base.Awake ();
		levelLabel = transform.GetChild (2).GetComponent<UILabel> ();
		wait = false;

		//デフォルトの経験値演出時間を参照
		m_totalExpDuration = m_expDuration_def;
	}

	protected override void Update()
	{
		// Nothing updates until master data has loaded.
		if (!Pritevo.MasterDataManager.MasterData.isSuccess) {
			return;
		}

		if (!wait) {
			if (GameManager.m_player.expAtCurLv != oldCur) {
				expValForGauge = GameManager.m_player.expAtCurLv;
				oldCur = GameManager.m_player.expAtCurLv;
			}
			if (GameManager.m_player.maxExpAtCurLv != oldMax) {
				expMaxValForGauge = GameManager.m_player.maxExpAtCurLv;
				oldMax = GameManager.m_player.maxExpAtCurLv;
			}
			if (GameManager.m_player.lv != oldLv) {
				levelForGauge = GameManager.m_player.lv;
				oldLv = GameManager.m_player.lv;
			}
			base.Update();
		}else{
			UpdatePercent();
		}
		fillSprite.fillAmount = fillAmountVal;
	}

	protected override void UpdateGauge()
	{
		//FillAmount(経験値ゲージ)

		float percent;
			
		// For example, 37 of 80 gives 0.4625, shown as 46% because the cast truncates; ratios over
		// the cap are clamped to 100%.
		percent = (float)expValForGauge / (float)expMaxValForGauge;

		if (percent > 1.0f) {
			percent = 1.0f;
		}

		float amount = percent;
		string amountLabel = ((int)(percent * 100)).ToString () + "%";

		//反映
		gaugeLabel.text = amountLabel;

		// A negative ratio leaves the previous fill unchanged.
		if(amount >= 0) {
			fillAmountVal = amount;
		}

		levelLabel.text = levelForGauge.ToString();
	}

	/// <summary>
	/// 経験値ゲージ演出を止めて結果を表示します。
	/// </summary>
	void UpdatePercent(){
		float percent = fillAmountVal;
		string amountLabel = ((int)(percent * 100)).ToString () + "%";

		//反映
		gaugeLabel.text = amountLabel;
	}

	/// <summary>
	/// 経験値ゲージの表示を可能な限り早く反映させる
	/// </summary>
	public void UpdateGaugeByForce(){
		//なるべく早く結果を反映させるために使用

		expValForGauge = GameManager.m_player.expAtCurLv;
		expMaxValForGauge = GameManager.m_player.maxExpAtCurLv;
		levelForGauge = GameManager.m_player.lv;

		UpdateGauge();
	}

	/// <summary>
	/// 経験値ゲージ全体にかける演出時間を作り、update処理を呼び出す
	/// </summary>
	/// <param name="add">経験値</param>
	/// <param name="before">演出前 ユーザーが持っていた経験値</param>
	/// <param name="totalExpDuration">0.75秒デフォ</param>
	public void UpdateGaugeWithDuration(long add, long before, float totalExpDuration = m_expDuration_def){

		//リザルト画面から実行されるのは分かっていること前提で作ります。
		int before_lv = PlayerOutgame.GetLevel (before);
		// Level-ups are the current level minus the level the earlier total maps to.
		int levelUpCount = GameManager.m_player.lv - before_lv;
		levelUpCountTotal = levelUpCount;
		long surplus = GameManager.m_player.expAtCurLv;
		m_totalExpDuration = totalExpDuration;
		//再計算
		if(levelUpCount == 0){
			dur_end = totalExpDuration;
		}else if(levelUpCount == 1){
			// The final fill takes the share of add left over in the new level: 40 of 100 with
			// 0.75 s gives dur_end 0.3 and dur_start 0.45.
			float endPer = (float)GameManager.m_player.expAtCurLv / (float)add;
			dur_end = totalExpDuration * endPer;
			dur_start = totalExpDuration - dur_end;
		}else{

			//一回目のランクアップ、最大値になるまでの時間を計算
			float endPer = (float)GameManager.m_player.expAtCurLv / (float)add;
			dur_end = totalExpDuration * endPer;

			//最後のランクアップ、最大値にいくまでの時間を計算
			long surplusExp = PlayerOutgame.GetMaxExpAtCurLv (before) - PlayerOutgame.GetExpAtCurLv (before);
			float startPer = (float)surplusExp / (float)add;
			dur_start = totalExpDuration * startPer;

			//最初、最後を演出に当てた時間を除いた経験値ゲージ演出の時間をrankUpCount（決められた数だけレベルアップしている数）で均等に分け、中間で使用される演出時間を決定する。
			float lastTotalExpDuration = totalExpDuration - (dur_end + dur_start);
			int totalCount = levelUpCount - 1;
			dur_mid = lastTotalExpDuration / totalCount;
		}

		DisplayExpExpression (levelUpCount, surplus, true);
	}

	public void DisplayExpExpression(int levelupCount, long surplus, bool first = false){
		float setTargetAmount = 1f;
		// Only the last fill stops short of full, at surplus over the current cap.
		if (levelupCount == 0) {
			setTargetAmount = (float)surplus / GameManager.m_player.maxExpAtCurLv;
		}
		float duration = m_totalExpDuration;

		if(levelupCount == 0){
			//最後
			duration = dur_end;
		}else if(first){
			//最初
			duration = dur_start;
		}else{
			//中間
			duration = dur_mid;
		}

		//fillAmountVal,setTargetAmount, 演出時間[秒]
		m_tweener = DG.Tweening.DOTween.To(()=> fillAmountVal,(float x)=>fillAmountVal= x, setTargetAmount, duration)
		.SetEase(m_ease)
			.SetDelay(first ? 0.0f : 0.0f
		).OnComplete(() =>
		{
			if (levelupCount > 0) {
				// Decrements the captured parameter, so the recursive call below handles one fewer
				// level-up.
				levelupCount--;
				fillAmountVal = 0;

				if (rankUpImage == null) {
					rankUpImage = Instantiate(rankUpImagePrefab);
					rankUpCount = rankUpImage.transform.FindChild("RankUpCount").GetComponent<UILabel>();
					rankUpCount.enabled = false;
					rankUpImage.transform.GetChild(1).GetComponent<UISprite>().depth = 100;

					GameManager.AdjustForUI(rankUpImage.transform, transform, new Vector3(25.0f, 10.0f), Vector3.one * 0.5f);
				}
				// The count label appears from the second level-up onward, showing how many have
				// passed (2, 3, …).
				if(1 < levelUpCountTotal-levelupCount) {
					if (rankUpCount == null) {
						rankUpCount = rankUpImage.transform.FindChild("RankUpCount").GetComponent<UILabel>();
					}
					rankUpCount.enabled = true;
					rankUpCount.text = (levelUpCountTotal - levelupCount).ToString();
				}

				rankUpImage.transform.DOPunchPosition(Vector3.up * 1.0f, 0.25f);

				DisplayExpExpression(levelupCount, surplus);
			}
			else {
				Pritevo.Utility.NotEditor.Debug.Log ("gauge expression has been completed");

				//経験値ゲージ演出にかかる時間を初期値に戻す
				m_totalExpDuration = m_expDuration_def;

				wait = false;
			}

			// Shows the level reached so far: with level 10 and 3 level-ups, it reads 8 after the
			// first fill, then 9, then 10.
			levelLabel.text = (GameManager.m_player.lv - levelupCount).ToString ();
		});
	}

	/// <summary>
	/// レベルアップ画像を削除します
	/// </summary>
	public void RemoveRankUpImage(){
		if (rankUpImage != null) {
			Destroy (rankUpImage.gameObject);
		}
	}

	/// <summary>
	/// Skips the and display result.
	/// </summary>
	public void SkipAndDisplayResult(){
		// Stops the chained fills so no further OnComplete callbacks run.
		if(m_tweener != null){
			m_tweener.Kill();
		}

		wait = false;
		if (levelUpCountTotal > 0) {
			if (rankUpImage == null) {
				rankUpImage = Instantiate(rankUpImagePrefab);
			}

			rankUpImage.transform.GetChild(1).GetComponent<UISprite>().depth = 100;
			GameManager.AdjustForUI(rankUpImage.transform, transform, new Vector3(25.0f, 10.0f), Vector3.one * 0.5f);

			//レベルアップ回数表示を有効にする
			if (rankUpCount == null) {
				rankUpCount = rankUpImage.transform.GetChild(0).GetComponent<UILabel> ();
			}

			string levelUpCountLog = "";
			// A single level-up shows the badge with an empty count.
			if (levelUpCountTotal > 1) {
				levelUpCountLog = levelUpCountTotal.ToString();
			}
			rankUpCount.enabled = true;
			rankUpCount.text = levelUpCountLog;

			rankUpImage.transform.DOPunchPosition(Vector3.up * 1.0f, 0.25f);
		}
	}
}

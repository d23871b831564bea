namespace Pritevo.Ingame
{
	/// <summary>
	/// ユニットの状態（UnitOne.statusList のキー）。値は UnitManager.kStatus_* と同じ
	/// </summary>
	public enum UnitStatus
	{
		None = 0,
		HealUp = UnitManager.kStatus_KaifukuryokuUp,					// 回復力アップ
		MeleeAttackUp = UnitManager.kStatus_KinsetukougekiryokuUp,		// 近接攻撃力アップ
		MiddleAttackUp = UnitManager.kStatus_ChuusetsukougekiryokuUp,	// 中接攻撃力アップ
		RangedAttackUp = UnitManager.kStatus_EnkyorikougekiryokuUp,		// 遠距離攻撃力アップ
		HitRateUp = UnitManager.kStatus_MeichuuritsuUp,					// 命中率アップ
		DefenseUp = UnitManager.kStatus_BougyoryokuUp,					// 防御力アップ
		ArmorClassUp = UnitManager.kStatus_ACUp,						// ＡＣアップ
		CostDown = UnitManager.kStatus_CostSakugen,						// コスト削減
		Cursed = UnitManager.kStatus_Noroi,								// 呪い
		Injured = UnitManager.kStatus_kega,								// 怪我
		Paralyzed = UnitManager.kStatus_Mahi,							// 麻痺
		Poisoned = UnitManager.kStatus_Doku,							// 毒
		CriticalUp = UnitManager.kStatus_CriticalUp,					// 会心アップ
		Gloomy = UnitManager.kStatus_Donyori,							// どんより
		Rooted = UnitManager.kStatus_Ashidome,							// 足止め
		Fury = UnitManager.kStatus_Funki,								// 奮起
		HitRateDown = UnitManager.kStatus_MeichuuritsuDown,				// 命中率ダウン
		Haste = UnitManager.kStatus_Heist,								// ヘイスト
		AttackDown = UnitManager.kStatus_KougekiryokuDown,				// 攻撃力ダウン
		DefenseDown = UnitManager.kStatus_BougyoryokuDown,				// 防御力ダウン
		GouGiven = UnitManager.kStatus_GouFuyo,							// 剛付与
		ChiGiven = UnitManager.kStatus_ChiFuyo,							// 智付与
		JinGiven = UnitManager.kStatus_JinFuyo,							// 迅付与
		KiGiven = UnitManager.kStatus_KiFuyo,							// 気付与
		ChainDamageUp = UnitManager.kStatus_ChaindamageUp,				// チェインダメージアップ
		ChainBuff = UnitManager.kStatus_Chainbuff,						// チェインバフ
	}
}

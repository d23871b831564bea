namespace Pritevo.Ingame
{
	/// <summary>
	/// 榛名の効果ID（MdItem.ralmerex_kouka_id）。一人の武将に 1～8 の 8 種。
	/// 1,2 ゲージ（黄）、3 必殺、4,5 攻撃（赤）、6～8 その他（緑）
	/// </summary>
	public static class RalmerexKoukaID
	{
		public const int kRalmerexKouka_Min			= 1;
		public const int kRalmerexKouka_GaugeAll	= 1;	// ゲージ全回復
		public const int kRalmerexKouka_GaugeKasoku	= 2;	// ゲージ加速
		public const int kRalmerexKouka_Hissatsu	= 3;	// 必殺
		public const int kRalmerexKouka_Hanni		= 4;	// 範囲
		public const int kRalmerexKouka_Iryoku		= 5;	// 威力
		public const int kRalmerexKouka_Max			= 8;
	}
}

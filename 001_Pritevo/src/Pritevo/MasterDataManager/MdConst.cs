namespace Pritevo.MasterDataManager
{
	/// <summary>マスターデータの値の定数</summary>
	public static class MdConst
	{
		/// <summary>MdMission.type（1 必殺技の回数, 2 チェイン, 3 少数, 4 全員生存, 5 ノーダメージ, 7 物語の大将）</summary>
		public enum MissionType
		{
			BusyoToubatsu = 6,	// 武将討伐（討伐ポイント）
		}
	}
}

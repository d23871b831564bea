namespace Pritevo.Common
{
	/// <summary>
	/// クライアント側で DebugLog.registError に渡すエラー番号。
	/// サーバーの番号（88, 800, 902, 999 など）と重ならないように 5000 番台。
	/// 5500～5599 はアセットバンドルのエラー（エラー表示後にデータ修復を聞く）
	/// </summary>
	public static class kError
	{
		// マスターデータ
		public const int kValueError				= 5101;	// k値 照合エラー
		public const int ParseMasterJsonError		= 5102;
		public const int MasterWwwError				= 5103;
		public const int ParseMasterJsonNullError	= 5104;
		public const int ParseMasterJsonException	= 5105;
		public const int ParseMasterInfoOldError	= 5106;
		public const int ParseMasterInfoNowError	= 5107;
		public const int MasterInfoWwwError			= 5108;

		// アセットバンドル
		public const int AssetBundleListWwwError	= 5501;	// list.tsv が取れない
		public const int AssetBundleListParseError	= 5502;	// list.tsv が読めない
		public const int AssetBundleWwwError		= 5503;	// バンドルが取れない
		public const int AssetBundleSizeError		= 5504;	// バンドルのサイズが違う
		public const int AssetBundleCacheError		= 5505;	// キャッシュに書けない
	}
}

/*
 * Holds the download state that AssetBundleManager fills in: the list error, the bundles to fetch
 * with their sizes, the bytes finished and completion flags. calcDownloadingBytes sums the sizes;
 * for example, 120 and 80 give 200.
 */
using System.Collections.Generic;

/// <summary>
/// アセットバンドルのダウンロード状況（AssetBundleManager.DownloadInfo）
/// </summary>
public class DownloadInfo
{
	/// <summary>バンドル一覧（list.tsv）の取得エラー。空なら取得できた</summary>
	public string wwwError = string.Empty;
	/// <summary>新しいバンドル（端末に無い・版が違う）がある</summary>
	public bool isRequiredToDownload = false;
	/// <summary>ダウンロードが全部終わった</summary>
	public bool isDownloadCompleted = false;
	/// <summary>ダウンロードし終わったバイト数</summary>
	public long totalBytesDownloaded = 0;

	/// <summary>ダウンロードするバンドル（名前 → サイズ）</summary>
	public Dictionary<string, long> downloadList = new Dictionary<string, long>();

	/// <summary>ダウンロードする全バイト数</summary>
	public long calcDownloadingBytes()
	{
		long total = 0;
		foreach (long size in downloadList.Values)
		{
			total += size;
		}
		return total;
	}
}

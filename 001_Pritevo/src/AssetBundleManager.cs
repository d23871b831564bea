/*
 * Fetches the server's bundle list at startup and compares each entry with the locally saved TSV
 * copy and with the bundle file on disk. The bundles that must be fetched, with their sizes, go
 * into the static DownloadInfo. downloadAssetBundlesForCache fetches them one by one, checks each
 * size, writes the file under the cache folder and rewrites the TSV after every success, so an
 * interrupted run keeps the bundles it already finished. Assets are read only from cached files:
 * LoadAssetAsync hands out an operation, and loadAsset opens each bundle once and keeps it in
 * loadedBundles until it is unloaded or the cache is cleared.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Pritevo.Utility;
using Pritevo.Common;
using Pritevo.Configurate;

/// <summary>
/// アセットバンドルの管理。
/// サーバーのバンドル一覧（list.tsv：名前 \t サイズ \t 版）と端末のキャッシュ（temporaryCachePath/ab/ と版の一覧 TSV）を比べ、
/// 新しいバンドルをダウンロードしてキャッシュする。アセットはキャッシュ済みのバンドルから読む
/// </summary>
public class AssetBundleManager : SingletonMonoBehaviour<AssetBundleManager>
{
	const string LIST_FILE = "list.tsv";

	/// <summary>ダウンロード状況</summary>
	public static DownloadInfo DownloadInfo = new DownloadInfo();

	/// <summary>一覧の取得と比較が終わった</summary>
	public bool isReady = false;

	/// <summary>バンドル一覧の一行</summary>
	class BundleEntry
	{
		/// <summary>
		/// Expected byte count from the list; a downloaded bundle whose length differs from it is
		/// rejected.
		/// </summary>
		public long size;
		/// <summary>
		/// Compared only for inequality, so a lower server version also schedules a download.
		/// </summary>
		public int version;
	}

	/// <summary>サーバーのバンドル一覧</summary>
	static Dictionary<string, BundleEntry> serverList = null;
	/// <summary>キャッシュ済みのバンドル一覧</summary>
	static Dictionary<string, BundleEntry> cacheList = null;
	/// <summary>開いているバンドル</summary>
	static Dictionary<string, AssetBundle> loadedBundles = new Dictionary<string, AssetBundle>();

	static string baseUrl
	{
		// The list file name and each bundle name are appended directly to this. A name containing
		// '/' therefore becomes a URL subpath, and also a subfolder under cacheFolder.
		get { return Config.Instance.configObject.asset_bundle_base_url + Config.Instance.configObject.asset_bundle_root_folder + "/"; }
	}
	static string cacheFolder { get { return Path.Combine(Application.temporaryCachePath, "ab"); } }
	static string cacheTsvPath { get { return Path.Combine(Application.temporaryCachePath, "ab_list.tsv"); } }
	/// <summary>
	/// Bundle names such as story/skip_button give a path inside a subfolder, which is why the
	/// download step creates the directory before writing.
	/// </summary>
	static string cachePath(string bundleName) { return Path.Combine(cacheFolder, bundleName); }

	public override void Awake()
	{
		base.Awake();
		// Keeps the instance alive across scene loads; LoadAssetAsync and loadAsset return null
		// whenever Instance is null.
		DontDestroyOnLoad(gameObject);
	}

	/// <summary>
	/// Runs once as a Unity coroutine. It leaves serverList null on a network or parse error, and
	/// then no download list is built.
	/// </summary>
	IEnumerator Start()
	{
		WWW www = new WWW(baseUrl + LIST_FILE);
		yield return www;
		if (string.IsNullOrEmpty(www.error) == false)
		{
			DownloadInfo.wwwError = www.error;
			DebugLog.Instance.registError(kError.AssetBundleListWwwError, "AssetBundle list\n" + www.error);
		}
		else
		{
			serverList = parseList(www.text);
			if (serverList == null)
			{
				DownloadInfo.wwwError = "list.tsv parse error";
				DebugLog.Instance.registError(kError.AssetBundleListParseError, "AssetBundle list\n" + DownloadInfo.wwwError);
			}
			else
			{
				makeDownloadList();
			}
		}
		// Set on every path, including errors, so callers must check DownloadInfo.wwwError to tell
		// whether the list was read.
		isReady = true;
	}

	/// <summary>名前 \t サイズ \t 版 の一覧を読む（読めない行があれば null）</summary>
	static Dictionary<string, BundleEntry> parseList(string text)
	{
		Dictionary<string, BundleEntry> list = new Dictionary<string, BundleEntry>();
		// Splitting on '\n' and trimming each line also strips a trailing '\r', so CRLF files
		// parse the same; blank lines are skipped.
		foreach (string line in text.Split('\n'))
		{
			string l = line.Trim();
			if (l.Length == 0)
			{
				continue;
			}
			string[] cols = l.Split('\t');
			BundleEntry e = new BundleEntry();
			// A single malformed line rejects the whole list by returning null. Columns after the
			// third are ignored. For a repeated name, the later line overwrites the earlier one.
			if (cols.Length < 3 || long.TryParse(cols[1], out e.size) == false || int.TryParse(cols[2], out e.version) == false)
			{
				NotEditor.Debug.LogWarning("AssetBundleManager : 一覧の行が読めません。" + l);
				return null;
			}
			list[cols[0]] = e;
		}
		return list;
	}

	/// <summary>
	/// A missing or unreadable TSV counts as an empty cache, which makes every server bundle due
	/// for download.
	/// </summary>
	static Dictionary<string, BundleEntry> loadCacheList()
	{
		if (File.Exists(cacheTsvPath))
		{
			Dictionary<string, BundleEntry> list = parseList(File.ReadAllText(cacheTsvPath));
			if (list != null)
			{
				return list;
			}
		}
		return new Dictionary<string, BundleEntry>();
	}

	/// <summary>
	/// Rewrites the whole TSV from cacheList each time, one name, size and version per line.
	/// </summary>
	static void saveCacheList()
	{
		List<string> lines = new List<string>();
		foreach (KeyValuePair<string, BundleEntry> kv in cacheList)
		{
			lines.Add(kv.Key + "\t" + kv.Value.size + "\t" + kv.Value.version);
		}
		File.WriteAllLines(cacheTsvPath, lines);
	}

	/// <summary>サーバーの一覧とキャッシュを比べて、ダウンロードするバンドルを決める</summary>
	static void makeDownloadList()
	{
		// Reloads the TSV on each call and resets the progress fields, so it can be run again
		// after the cache is cleared.
		cacheList = loadCacheList();
		DownloadInfo.downloadList.Clear();
		DownloadInfo.totalBytesDownloaded = 0;
		DownloadInfo.isDownloadCompleted = false;
		foreach (KeyValuePair<string, BundleEntry> kv in serverList)
		{
			BundleEntry cached;
			// A bundle is scheduled when it is not in the cache list, when its version differs, or
			// when its file is gone. Example: cache "a 100 3" against server "a 120 4" schedules a
			// with 120 bytes. Matching versions with a deleted file are also scheduled.
			if (cacheList.TryGetValue(kv.Key, out cached) == false || cached.version != kv.Value.version || File.Exists(cachePath(kv.Key)) == false)
			{
				// Bundles that appear only in the cache are neither scheduled nor deleted.
				DownloadInfo.downloadList[kv.Key] = kv.Value.size;
			}
		}
		DownloadInfo.isRequiredToDownload = DownloadInfo.downloadList.Count > 0;
		NotEditor.Debug.LogFormat("AssetBundleManager : バンドル {0} 個中 {1} 個、{2} バイトをダウンロードします。", serverList.Count, DownloadInfo.downloadList.Count, DownloadInfo.calcDownloadingBytes());
	}

	/// <summary>新しいバンドルを全部ダウンロードしてキャッシュする</summary>
	public IEnumerator downloadAssetBundlesForCache()
	{
		// Iterates over a snapshot, so any change to downloadList during the yields does not
		// disturb this loop.
		foreach (KeyValuePair<string, long> kv in new List<KeyValuePair<string, long>>(DownloadInfo.downloadList))
		{
			string bundleName = kv.Key;
			WWW www = new WWW(baseUrl + bundleName);
			yield return www;
			if (string.IsNullOrEmpty(www.error) == false)
			{
				DebugLog.Instance.registError(kError.AssetBundleWwwError, "AssetBundle " + bundleName + "\n" + www.error);
				// Any failure stops the whole run with isDownloadCompleted still false. Bundles
				// written before the failure remain cached and recorded.
				yield break;
			}
			byte[] bytes = www.bytes;
			if (bytes == null || bytes.Length != kv.Value)
			{
				DebugLog.Instance.registError(kError.AssetBundleSizeError, "AssetBundle " + bundleName + "\nsize " + (bytes == null ? 0 : bytes.Length) + " != " + kv.Value);
				yield break;
			}
			try
			{
				string path = cachePath(bundleName);
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllBytes(path, bytes);
				// The server entry is recorded only after the file is written, so the TSV never
				// lists a bundle whose write failed. serverList must still contain the name at
				// this point.
				cacheList[bundleName] = serverList[bundleName];
				saveCacheList();
			}
			catch (Exception e)
			{
				DebugLog.Instance.registError(kError.AssetBundleCacheError, "AssetBundle " + bundleName + "\n" + e.Message);
				yield break;
			}
			// Counts only bundles that were verified and written, which makes it usable as
			// progress against calcDownloadingBytes.
			DownloadInfo.totalBytesDownloaded += bytes.Length;
		}
		DownloadInfo.isDownloadCompleted = true;
		NotEditor.Debug.Log("AssetBundleManager : ダウンロード終了。" + DownloadInfo.totalBytesDownloaded + " バイト");
	}

	/// <summary>キャッシュしたバンドルと版の一覧を消す（データ修復）</summary>
	public static void cleanCacheAndDeleteTSV()
	{
		NotEditor.Debug.Log("AssetBundleManager : キャッシュを消します。");
		// Releases every open bundle, keeping assets already loaded from them, before the files
		// underneath are deleted.
		foreach (AssetBundle bundle in loadedBundles.Values)
		{
			bundle.Unload(false);
		}
		loadedBundles.Clear();
		if (Directory.Exists(cacheFolder))
		{
			Directory.Delete(cacheFolder, true);
		}
		if (File.Exists(cacheTsvPath))
		{
			File.Delete(cacheTsvPath);
		}
		// When the server list is known, it is compared again against the now empty cache, so
		// every server bundle is scheduled.
		if (serverList != null)
		{
			makeDownloadList();
		}
	}

	/// <summary>バンドルからアセットを読む。バンドルがキャッシュに無ければ null（isOptional なら黙って）</summary>
	public static AssetBundleLoadAssetOperation LoadAssetAsync(string bundleName, string assetName, Type type, bool isOptional = false)
	{
		// Only checks that the cached file exists; its version and its presence in cacheList are
		// not checked here.
		if (Instance == null || File.Exists(cachePath(bundleName)) == false)
		{
			if (isOptional == false)
			{
				NotEditor.Debug.LogWarning("AssetBundleManager : バンドルがありません。" + bundleName + " / " + assetName);
			}
			return null;
		}
		// Nothing is loaded yet; the load happens on the operation's first MoveNext.
		return new AssetBundleLoadAssetOperation(bundleName, assetName, type);
	}

	/// <summary>バンドルを閉じる。unloadAllLoadedObjects なら読んだアセットも消す</summary>
	public static void UnloadAssetBundle(string bundleName, bool unloadAllLoadedObjects)
	{
		AssetBundle bundle;
		// Closing a bundle that is not open does nothing.
		if (loadedBundles.TryGetValue(bundleName, out bundle) == false)
		{
			return;
		}
		loadedBundles.Remove(bundleName);
		bundle.Unload(unloadAllLoadedObjects);
	}

	/// <summary>AssetBundleLoadAssetOperation から。キャッシュのバンドルを開いて（開いていなければ）、アセットを読む</summary>
	internal static UnityEngine.Object loadAsset(string bundleName, string assetName, Type type)
	{
		AssetBundle bundle;
		if (loadedBundles.TryGetValue(bundleName, out bundle) == false)
		{
			// An opened bundle is kept for later loads. If LoadFromFile fails, nothing is stored
			// and the call returns null.
			if (Instance == null || (bundle = AssetBundle.LoadFromFile(cachePath(bundleName))) == null)
			{
				return null;
			}
			loadedBundles[bundleName] = bundle;
		}
		return bundle.LoadAsset(assetName, type);
	}
}

/*
 * Keeps prefab names and the prefabs loaded for them. Start waits until AssetBundleManager is
 * ready and then sets isInitEnd; when there is no AssetBundleManager it sets the flag at once.
 * load reads each registered name that has no cache entry yet from the default bundle, one at a
 * time. searchByName loads on demand from any bundle, and its caller takes the prefab from the
 * coroutine's last yielded value.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Pritevo.Utility;

/// <summary>
/// シーンで使う Prefab の置き場。add で名前を登録し、load でアセットバンドルからまとめて読む。
/// searchByName は読んでいない Prefab をその場で読み、終わった時の Current が Prefab（無ければ null）
/// </summary>
public class PrefabManager : SingletonMonoBehaviour_OneScene<PrefabManager>
{
	const string kDefaultBundle = "ingame";

	/// <summary>初期化が終わった（アセットバンドルが使える）</summary>
	public bool isInitEnd = false;

	/// <summary>登録された名前 → 見つからない時に警告するか</summary>
	Dictionary<string, bool> entries = new Dictionary<string, bool>();
	/// <summary>読んだ Prefab</summary>
	Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

	void OnDestroy()
	{
		_onDestroy();
	}

	public override void Awake()
	{
		base.Awake();
	}

	IEnumerator Start()
	{
		while (AssetBundleManager.Instance != null && AssetBundleManager.Instance.isReady == false)
		{
			yield return null;
		}
		isInitEnd = true;
	}

	/// <summary>読む Prefab を登録する（"&lt;none&gt;" と空は無視）</summary>
	public void add(string name, bool isWarning = true)
	{
		if (string.IsNullOrEmpty(name) || name == "<none>")
		{
			return;
		}
		// Registering a name again is ignored, so the first call's warning flag stays.
		if (entries.ContainsKey(name) == false)
		{
			entries[name] = isWarning;
		}
	}

	public void addArray(string[] names)
	{
		foreach (string name in names)
		{
			add(name);
		}
	}

	/// <summary>登録されてまだ読んでいない Prefab を全部読む</summary>
	public IEnumerator load()
	{
		// Iterates over a copy, so names added while a load yields do not break the enumeration.
		foreach (KeyValuePair<string, bool> e in new List<KeyValuePair<string, bool>>(entries))
		{
			if (prefabs.ContainsKey(e.Key) == false)
			{
				yield return StartCoroutine(_load(e.Key, kDefaultBundle, e.Value));
			}
		}
	}

	/// <summary>名前で Prefab を探す。読んでいなければ bundleName から読む</summary>
	public IEnumerator searchByName(string name, bool isWarning = true, string bundleName = kDefaultBundle)
	{
		GameObject prefab;
		// A cached null from an earlier failed load is tried again here, though load skips it.
		if (prefabs.TryGetValue(name, out prefab) == false || prefab == null)
		{
			yield return StartCoroutine(_load(name, bundleName, isWarning));
			prefabs.TryGetValue(name, out prefab);
		}
		yield return prefab;
	}

	IEnumerator _load(string name, string bundleName, bool isWarning)
	{
		AssetBundleLoadAssetOperation op = AssetBundleManager.LoadAssetAsync(bundleName, name, typeof(GameObject), !isWarning);
		if (op != null)
		{
			yield return StartCoroutine(op);
			// The result is stored even when null, so load counts the name as done and does not
			// ask again.
			prefabs[name] = op.GetAsset<GameObject>();
		}
		// Also warns when the operation could not be created, since nothing was stored for the
		// name.
		if (isWarning && (prefabs.ContainsKey(name) == false || prefabs[name] == null))
		{
			NotEditor.Debug.LogWarning("PrefabManager : Prefab が見つかりません。" + bundleName + " / " + name);
		}
	}
}

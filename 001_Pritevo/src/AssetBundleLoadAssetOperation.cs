/*
 * Wraps one asset load as an enumerator that a coroutine can wait on. The first MoveNext calls
 * AssetBundleManager.loadAsset and returns true, which waits one frame. Each later call returns
 * false until Reset clears the result.
 */
using System;
using System.Collections;

/// <summary>
/// アセットバンドルからの読み込み。StartCoroutine で待ってから GetAsset で受け取る（無ければ null）
/// </summary>
public class AssetBundleLoadAssetOperation : IEnumerator
{
	string bundleName;
	string assetName;
	Type type;
	UnityEngine.Object asset = null;
	bool isDone = false;

	public AssetBundleLoadAssetOperation(string bundleName, string assetName, Type type)
	{
		this.bundleName = bundleName;
		this.assetName = assetName;
		this.type = type;
	}

	public object Current { get { return null; } }

	/// <summary>最初の一回で読み込み、そのフレームは待つ</summary>
	public bool MoveNext()
	{
		if (isDone)
		{
			return false;
		}
		asset = AssetBundleManager.loadAsset(bundleName, assetName, type);
		isDone = true;
		return true;
	}

	public void Reset()
	{
		isDone = false;
		asset = null;
	}

	public T GetAsset<T>() where T : UnityEngine.Object
	{
		// Null before the first MoveNext, when loading failed, or when the loaded object is not a
		// T.
		return asset as T;
	}
}

/*
 * Runs one loading coroutine at a time: loadScene records the wanted scene and starts the
 * coroutine only when none is running. The coroutine shows the loading mask and waits for its
 * fade-in, then loads requested scenes until no request is left and the new scene's root reports
 * isReady. It then calls willAppear, fades out and destroys the mask, and calls didAppear. A
 * request that arrives after the load loop starts a fresh pass at the end.
 */
using UnityEngine;
using System.Collections;
using Pritevo.Utility;

namespace Pritevo.Common
{
	/// <summary>
	/// シーン遷移。ローディングマスクを出してからシーンを読み込み、新しいシーンのルートが isReady になったらマスクを消す。
	/// マスクを出している間に別のシーンが要求されたら（BootScene → DownloadSceneBeta → TitleScene など）、そのまま次を読み込む
	/// </summary>
	public class SceneManager : SingletonMonoBehaviour<SceneManager>
	{
		const string LOADING_MASK_PATH = "Prefab/Common/LoadingMask";

		/// <summary>ローディングマスクの Prefab（無ければ Resources から読む）</summary>
		public GameObject loadingMaskPrefab;

		/// <summary>次のローディングで出す TIPS の id（0 ならランダム）。TipsWindow が読んで 0 に戻す</summary>
		public int nextTips = 0;

		string requestedScene = null;
		Coroutine loading = null;

		public override void Awake()
		{
			base.Awake();
		}

		/// <summary>シーンを読み込む</summary>
		public void loadScene(string sceneName)
		{
			NotEditor.Debug.Log("SceneManager.loadScene(" + sceneName + ")");
			requestedScene = sceneName;
			// While a pass runs, a later request overwrites the earlier one, so only the latest
			// waiting scene is loaded.
			if (loading == null)
			{
				loading = StartCoroutine(_loadScene());
			}
		}

		IEnumerator _loadScene()
		{
			// ローディングマスクを出す（インゲームの出入りは TIPS 付き）
			string activeScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
			// The active scene is read before loading, so leaving the in-game scene shows tips as
			// well as entering it.
			bool withTips = requestedScene == "IngameScene" || activeScene == "IngameScene";
			LoadingMask mask = _createLoadingMask();
			if (mask != null)
			{
				mask.startFadeIn(withTips);
				while (mask.isFadeInCompleted == false)
				{
					yield return null;
				}
			}

			// 読み込み。準備ができるまでに次の要求が来たらそちらを読み込む
			SceneRoot root = null;
			// When the root object is not found and no request waits, the loop ends without
			// waiting for readiness.
			while (requestedScene != null || (root != null && root.isReady == false))
			{
				if (requestedScene != null)
				{
					string sceneName = requestedScene;
					requestedScene = null;
					UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName);
					yield return null;	// 新しいシーンの Awake/Start

					// The scene's root is expected to be an object named after the scene.
					GameObject rootObj = GameObject.Find(sceneName);
					root = rootObj != null ? rootObj.GetComponent<SceneRoot>() : null;
					if (root == null)
					{
						NotEditor.Debug.LogWarning("SceneManager : SceneRoot が見つかりません。scene = " + sceneName);
					}
					continue;
				}
				yield return null;
			}

			if (root != null)
			{
				root.willAppear();
			}
			if (mask != null)
			{
				mask.startFadeOut();
				while (mask.isFadeOutCompleted == false)
				{
					yield return null;
				}
				Destroy(mask.gameObject);
			}
			if (root != null)
			{
				root.didAppear();
			}

			// Cleared before the check so a request made during the fade-out starts a new pass
			// here.
			loading = null;
			if (requestedScene != null)
			{
				loading = StartCoroutine(_loadScene());
			}
		}

		LoadingMask _createLoadingMask()
		{
			if (loadingMaskPrefab == null)
			{
				// The prefab loaded from Resources is kept, so later transitions skip the load.
				loadingMaskPrefab = Resources.Load(LOADING_MASK_PATH) as GameObject;
			}
			if (loadingMaskPrefab == null)
			{
				NotEditor.Debug.LogWarning("SceneManager : LoadingMask がありません。マスク無しで遷移します。");
				return null;
			}
			GameObject obj = Instantiate(loadingMaskPrefab);
			return obj.GetComponent<LoadingMask>();
		}
	}
}

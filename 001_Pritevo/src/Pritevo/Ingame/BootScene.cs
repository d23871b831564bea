/*
 * 一度だけロードされる AssetBundleを持たない最初のシーン
 */
using System;
using UnityEngine;

namespace Pritevo.Ingame
{
	/// <summary>
	/// Boot scene that disables multi-touch and creates a persistent SceneManager from Resources if
	/// there is none, then has it load DownloadSceneBeta.
	/// </summary>
	public class BootScene : Pritevo.Common.SceneRoot
	{
		bool isLoadScene = false;
		string initialScene = "DownloadSceneBeta";

		void Start()
		{
			Input.multiTouchEnabled = false;
			if (GameObject.Find ("SceneManager") == null) {
				UnityEngine.Object vp = GameObject.Instantiate (Resources.Load ("Prefab/Common/SceneManager"));
				vp.name = "SceneManager";
				GameObject.DontDestroyOnLoad (vp);
			}
		}

		void Update()
		{
			// Runs only on the first Update, after Start has created the SceneManager. If none is
			// found on that frame, no scene is loaded.
			if (isLoadScene == false) {
				isLoadScene = true;
				GameObject obj = GameObject.Find ("SceneManager");
				if (obj != null) {
					// SS5シーンだけ別のアセットバンドルを使用してる為、先にキャッシュのクリアがいるので、キャッシュクリア後に情報を残すようにシーン先を 最初の選択シーンに変更
					obj.GetComponent<Pritevo.Common.SceneManager> ().loadScene (initialScene);
				}
			}
		}
	}
}

/*
 * タイトルシーンのルート。「タッチしてスタート」(ClickToScene) から Press() が呼ばれ、
 * バージョンアップ・メンテナンス・新規プレイヤーの規約を確認してから OutgameScene へ進む
 */
using UnityEngine;
using System.Collections;
using Pritevo.Common;

namespace Pritevo.Ingame
{
	public class TitleScene : SceneRoot
	{
		TitleScreen titleScreen;
		/// <summary>
		/// Set on the first Press and never reset, so later taps are ignored even after _press
		/// stops at a dialogue.
		/// </summary>
		bool isPressed = false;

		void Start()
		{
			titleScreen = GetComponent<TitleScreen>();
			// Falls back to a scene-wide search when TitleScreen is not on this object.
			if (titleScreen == null)
			{
				titleScreen = FindObjectOfType<TitleScreen>();
			}
			// Readiness is set at once in Start, so the loading mask can be removed on the first
			// check.
			isReady = true;
		}

		/// <summary>タッチしてスタート</summary>
		public void Press()
		{
			if (isPressed)
			{
				return;
			}
			isPressed = true;
			StartCoroutine(_press());
		}

		IEnumerator _press()
		{
			if (GameManager.needVersionUp)
			{
				// ストアへ誘導するだけで先へは進まない
				NotEditor.Debug.Log("TitleScene : バージョンアップが必要です。");
				titleScreen.ShowDialogueVersionup();
				yield break;
			}
			if (GameManager.maintenanceMode)
			{
				// OK で BootScene からやり直す
				NotEditor.Debug.Log("TitleScene : メンテナンス中です。");
				titleScreen.ShowDialogueMaintenance();
				yield break;
			}
			if (GetPlayerID.Instance.status == GetPlayerID.kStatus.NewPlayer)
			{
				// 新規プレイヤーは規約を見て閉じてから始める
				titleScreen.JudgeNewPlayerAndShowDialogueTerm();
				// Waits one frame first so that a TermsView opened by the dialogue exists before
				// the loop checks for it; the loop then waits until no TermsView is left.
				yield return null;
				while (FindObjectOfType<TermsView>() != null)
				{
					yield return null;
				}
			}
			SceneManager.Instance.loadScene("OutgameScene");
		}
	}
}

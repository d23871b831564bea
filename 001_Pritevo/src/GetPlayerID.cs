/*
 * Identifies the player at startup. Start loads the saved uuid, id and add, and registers a new
 * player when no uuid is saved. It then trades the uuid for id and add, which writePlayerUuidIdAdd
 * saves. Other code waits on status, which leaves NONE only once a uuid answer arrives.
 */
using UnityEngine;
using System.Collections;
using Pritevo.Utility;

/// <summary>
/// 起動時にプレイヤーを特定する。保存した uuid が無ければ新規登録（regist_new_user）し、
/// uuid から id / add / 暗号化キーを得る（get_player_id）。終わるまで status は NONE
/// </summary>
public class GetPlayerID : SingletonMonoBehaviour<GetPlayerID>
{
	public enum kStatus
	{
		NONE,
		NewPlayer,		// この端末で今登録した
		ExistPlayer,	// 登録済み
	}

	/// <summary>DownloadSceneBeta の書き方（ePlayerIDStatus.NONE）でも NONE を引けるように</summary>
	public static class ePlayerIDStatus
	{
		public const kStatus NONE = kStatus.NONE;
	}

	public kStatus status = kStatus.NONE;

	/// <summary>端末の固有ID</summary>
	public string uuid;
	/// <summary>プレイヤーID（通信で使う）</summary>
	public int id;
	public int add;
	/// <summary>表示用のユーザーID（id + add）</summary>
	public int fake_id;
	/// <summary>get_player_id の err_no（902 他の端末へ移行済み、800 メンテナンス）</summary>
	public int err_no;

	IEnumerator Start()
	{
		uuid = FileController.Load<string>(GameManager.SD_PLAYER_UUID);
		id = FileController.Load<int>(GameManager.SD_PLAYER_ID);
		add = FileController.Load<int>(GameManager.SD_PLAYER_ADD);
		// fake_id is id plus add; for example, id 100 and add 5 give 105.
		fake_id = id + add;

		CorrespondenceManager cm = GetComponent<CorrespondenceManager>();
		if (cm == null)
		{
			cm = gameObject.AddComponent<CorrespondenceManager>();
		}

		bool isNewPlayer = string.IsNullOrEmpty(uuid);
		if (isNewPlayer)
		{
			// 新規登録
			CorrespondenceManager.RegisterPlayer registered = null;
			yield return StartCoroutine(cm.RegisterNewPlayer((CorrespondenceManager.RegisterPlayer res) => { registered = res; }));
			if (registered == null || string.IsNullOrEmpty(registered.uuid))
			{
				NotEditor.Debug.LogWarning("GetPlayerID : 新規プレイヤーを登録できませんでした。");
				// Returning here leaves status at NONE, and nothing in this class tries again.
				yield break;
			}
			uuid = registered.uuid;
			// The new uuid is saved before the id lookup, so if that lookup fails, the next launch
			// skips registration and retries with the same uuid.
			FileController.Save<string>(GameManager.SD_PLAYER_UUID, uuid);
		}

		// uuid → id, add, 暗号化キー
		CorrespondenceManager.UuidToId_rv result = null;
		yield return StartCoroutine(cm.CreateIdFromUuid(new CorrespondenceManager.UuidToId(uuid), (CorrespondenceManager.UuidToId_rv res) => { result = res; }));
		if (result == null)
		{
			NotEditor.Debug.LogWarning("GetPlayerID : プレイヤーIDを取得できませんでした。uuid = " + uuid);
			yield break;
		}
		err_no = result.err_no;
		if (result.err_no == 0)
		{
			writePlayerUuidIdAdd(uuid, result.id, result.add);
		}
		else
		{
			// 902 他の端末へ移行済み：id 0 と err_no でタイトルが知らせる。800 メンテナンス：保存した id のまま（タイトルはメンテナンスを知らせる）
			NotEditor.Debug.LogWarningFormat("GetPlayerID : err_no = {0} {1}", result.err_no, result.err_msg);
			// Errors other than 800 clear id, add and fake_id to 0 but keep uuid; 800 keeps the
			// values loaded from storage.
			if (result.err_no != 800)
			{
				id = 0;
				add = 0;
				fake_id = 0;
			}
		}

		// status is set even after an error, so readers must check err_no as well.
		status = isNewPlayer ? kStatus.NewPlayer : kStatus.ExistPlayer;
		NotEditor.Debug.LogFormat("GetPlayerID : status = {0}, id = {1}, add = {2}", status, id, add);
	}

	/// <summary>uuid, id, add を覚えて保存する（機種変更の後にも呼ばれる）</summary>
	public void writePlayerUuidIdAdd(string _uuid, int _id, int _add)
	{
		uuid = _uuid;
		id = _id;
		add = _add;
		fake_id = id + add;

		FileController.Save<string>(GameManager.SD_PLAYER_UUID, uuid);
		FileController.Save<int>(GameManager.SD_PLAYER_ID, id);
		FileController.Save<int>(GameManager.SD_PLAYER_ADD, add);
	}
}

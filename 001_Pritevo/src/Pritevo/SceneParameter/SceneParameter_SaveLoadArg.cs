/*
 * Persists both scene arguments, the current quest id, a retry counter and a server-response slot
 * through FileController, so a battle result survives a crash. Setting isReqSaveArg to true writes
 * them; load, run from SceneParameter_IngameToOutgame's static constructor, restores them and
 * bumps the counter; clear blanks every slot once the result is handled.
 */
using Newtonsoft.Json;

namespace Pritevo.SceneParameter
{
	/// <summary>
	/// インゲームの結果をアウトゲームが受け取るまで端末に保存する（途中で落ちても次の起動で結果を受け取り直す）。
	/// 結果の処理が終わったら clear() で消す
	/// </summary>
	public static class SceneParameter_SaveLoadArg
	{
		/// <summary>この回数読み直しても処理が終わらない結果は捨てる</summary>
		const int kRetryMax = 3;

		static bool _isReqSaveArg = false;

		/// <summary>true にすると、今のシーン間パラメータを保存する（インゲームの結果が出たところ）</summary>
		public static bool isReqSaveArg
		{
			get { return _isReqSaveArg; }
			set
			{
				_isReqSaveArg = value;
				// Every assignment of true saves again; assigning false only clears the flag and
				// leaves the saved data in place.
				if (value)
				{
					save();
				}
			}
		}

		/// <summary>結果をサーバーへ送った時刻</summary>
		public static float saveTim2;

		static void save()
		{
			FileController.Save<string>(GameManager.SD_SCENEPARAMETER_OUTGAME_TO_INGAME_DATA, JsonConvert.SerializeObject(SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame));
			FileController.Save<string>(GameManager.SD_SCENEPARAMETER_INGAME_TO_OUTGAME_DATA, JsonConvert.SerializeObject(SceneParameter_IngameToOutgame.sceneParameter_ingameToOutgame));
			FileController.Save<int>(GameManager.SD_SCENEPARAMETER_CUR_QUEST_ID, GameManager.curQuestId);
			// A fresh save restarts the retry count and empties the stored server response, so an
			// older reply is not reused for this result.
			FileController.Save<int>(GameManager.SD_SCENEPARAMETER_INGAME_TO_OUTGAME_RETRYCOUNT, 0);
			FileController.Save<string>(GameManager.SD_SCENEPARAMETER_SERERRESPONCE_SEQ_QUEST_CLEAR, string.Empty);
			NotEditor.Debug.Log("SceneParameter_SaveLoadArg : 結果を保存しました。quest_id = " + GameManager.curQuestId);
		}

		/// <summary>保存した結果を消す（結果の処理が終わった）</summary>
		public static void clear()
		{
			_isReqSaveArg = false;
			FileController.Save<string>(GameManager.SD_SCENEPARAMETER_OUTGAME_TO_INGAME_DATA, string.Empty);
			FileController.Save<string>(GameManager.SD_SCENEPARAMETER_INGAME_TO_OUTGAME_DATA, string.Empty);
			FileController.Save<int>(GameManager.SD_SCENEPARAMETER_CUR_QUEST_ID, 0);
			FileController.Save<int>(GameManager.SD_SCENEPARAMETER_INGAME_TO_OUTGAME_RETRYCOUNT, 0);
			FileController.Save<string>(GameManager.SD_SCENEPARAMETER_SERERRESPONCE_SEQ_QUEST_CLEAR, string.Empty);
		}

		/// <summary>受け取られずに残っている結果を読み込む（無ければ null）。クエストIDと引数も元に戻す</summary>
		internal static SceneParameterArg_IngameToOutgame load()
		{
			string inStr = FileController.Load<string>(GameManager.SD_SCENEPARAMETER_INGAME_TO_OUTGAME_DATA);
			if (string.IsNullOrEmpty(inStr))
			{
				return null;
			}

			// Each load counts as one attempt: with kRetryMax 3, the stored count goes 1, 2, 3
			// over three launches, and the fourth launch (retry 4) discards the data.
			int retry = FileController.Load<int>(GameManager.SD_SCENEPARAMETER_INGAME_TO_OUTGAME_RETRYCOUNT) + 1;
			SceneParameterArg_IngameToOutgame arg = TryParseJson.parse<SceneParameterArg_IngameToOutgame>(inStr);
			SceneParameterArg_OutgameToIngame outArg = TryParseJson.parse<SceneParameterArg_OutgameToIngame>(FileController.Load<string>(GameManager.SD_SCENEPARAMETER_OUTGAME_TO_INGAME_DATA));
			// A failure to parse either JSON also discards everything through clear.
			if (retry > kRetryMax || arg == null || outArg == null)
			{
				NotEditor.Debug.LogWarning("SceneParameter_SaveLoadArg : 保存した結果を捨てます。retry = " + retry);
				clear();
				return null;
			}
			// The counter is written before the state is restored, so a crash while the result is
			// being handled still counts as an attempt.
			FileController.Save<int>(GameManager.SD_SCENEPARAMETER_INGAME_TO_OUTGAME_RETRYCOUNT, retry);

			SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame = outArg;
			GameManager.curQuestId = FileController.Load<int>(GameManager.SD_SCENEPARAMETER_CUR_QUEST_ID);
			GameManager.mStoryMode = outArg.is_story;
			// サーバーが結果を受け取って返事をしていたら、それを使う（二重に送らない）
			arg.is_fukki_now = !string.IsNullOrEmpty(FileController.Load<string>(GameManager.SD_SCENEPARAMETER_SERERRESPONCE_SEQ_QUEST_CLEAR));
			NotEditor.Debug.LogWarningFormat("SceneParameter_SaveLoadArg : 前回の結果から復帰します。quest_id = {0}, is_fukki_now = {1}, retry = {2}", GameManager.curQuestId, arg.is_fukki_now, retry);
			return arg;
		}
	}
}

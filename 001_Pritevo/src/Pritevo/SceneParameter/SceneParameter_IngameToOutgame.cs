/*
 * Holds the shared battle result; the static constructor runs load on first access, restoring a
 * result left by a crash.
 */
namespace Pritevo.SceneParameter
{
	/// <summary>インゲーム → アウトゲーム。最初に使う時に、前回落ちて受け取れなかった結果があれば読み込む</summary>
	public static class SceneParameter_IngameToOutgame
	{
		public static SceneParameterArg_IngameToOutgame sceneParameter_ingameToOutgame;

		static SceneParameter_IngameToOutgame()
		{
			sceneParameter_ingameToOutgame = SceneParameter_SaveLoadArg.load();
		}
	}
}

/*
 * Plays a cut-in SpriteStudio animation found under this object and tears it down through
 * callbackAnimeEnd. That teardown bumps UnitManager.cutinAnimeCou, restores the time scale,
 * destroys the object, clears the quit flag and can start a BGM. With isPause, game time is frozen
 * while the animation plays and its end triggers the teardown; a skip path can trigger it early.
 */
namespace Pritevo.Ingame
{
    using Pritevo.Audio;
    using Pritevo.Utility;
    using System;
    using UnityEngine;

    public class Cutin : MonoBehaviour
    {
        public string bgmName = string.Empty;
        private float timeScakeBak;
        private Script_SpriteStudio_PartsRoot r;
        private bool isInit;
        public bool isPause;
        public bool isButtonSkipEnabled;

        private void Update()
        {
            if (this.r == null)
            {
                this.r = base.GetComponentInChildren<Script_SpriteStudio_PartsRoot>();
                if (this.r != null)
                {
                    if (this.isPause)
                    {
                        // Time.timeScale is saved before being set to 0. The end callback is
                        // registered only in this case, so without isPause the cut-in ends only
                        // through the skip path.
                        this.timeScakeBak = Time.timeScale;
                        Time.timeScale = 0f;
                        this.r.FunctionPlayEnd = new Library_SpriteStudio.FunctionCallBackPlayEnd(this.callbackAnimeEnd);
                    }
                    this.r.rateTimePlayOverride = 0.016666668f;
                    this.r.AnimationPlay(-1, 1, -1, 0f, Script_SpriteStudio_PartsRoot.PlayStyle.NO_CHANGE, string.Empty, -2147483648, string.Empty, 0x7fffffff);
                }
            }
            if ((this.isButtonSkipEnabled && SingletonMonoBehaviour_OneScene<UnitManager>.Instance.isEnableCutinQuit) && ((IngameScene.Instance != null) && IngameScene.Instance.isBossTelopQuit))
            {
                // The flag is cleared first, so the teardown runs once even though the conditions
                // can stay true on later frames.
                this.isButtonSkipEnabled = false;
                this.callbackAnimeEnd(base.gameObject);
            }
        }

        public bool callbackAnimeEnd(GameObject obj)
        {
            SingletonMonoBehaviour_OneScene<UnitManager>.Instance.cutinAnimeCou++;
            if (this.isPause)
            {
                // Restores the saved scale only when it was changed at startup.
                Time.timeScale = this.timeScakeBak;
            }
            UnityEngine.Object.Destroy(obj);
            SingletonMonoBehaviour_OneScene<UnitManager>.Instance.isEnableCutinQuit = false;
            if (this.bgmName != string.Empty)
            {
                SingletonMonoBehaviour<AudioManager>.Instance.playBGM(this.bgmName, 0f, 0f);
            }
            return true;
        }
    }
}

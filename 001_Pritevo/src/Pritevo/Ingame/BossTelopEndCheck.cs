/*
 * Counts the end of a boss telop animation in UnitManager.effectTelopEndCou. The count rises
 * either when the SpriteStudio user data emits an 'end' text event, or when a skip is allowed and
 * requested, in which case the object also destroys itself. The parts root is looked up lazily,
 * and the callback is installed once.
 */
namespace Pritevo.Ingame
{
    using Pritevo.Utility;
    using System;
    using UnityEngine;

    public class BossTelopEndCheck : MonoBehaviour
    {
        private Script_SpriteStudio_PartsRoot _scriptPartsRoot;

        private void Update()
        {
            // Skipping needs both UnitManager.isEnableCutinQuit and IngameScene.isBossTelopQuit,
            // and the counter rises in the same frame as the destroy.
            if (SingletonMonoBehaviour_OneScene<UnitManager>.Instance.isEnableCutinQuit && IngameScene.Instance.isBossTelopQuit)
            {
                UnityEngine.Object.Destroy(base.gameObject);
                SingletonMonoBehaviour_OneScene<UnitManager>.Instance.effectTelopEndCou++;
            }
            else if (this._scriptPartsRoot == null)
            {
                this._scriptPartsRoot = base.GetComponentInChildren<Script_SpriteStudio_PartsRoot>();
                if (this._scriptPartsRoot != null)
                {
                    this._scriptPartsRoot.FunctionUserData = (ObjectControl, PartsName, AnimationDataParts, AnimationNo, FrameNoDecode, FrameNoKeyData, Data, FlagWakBack) =>
                    {
                        if (Data.IsText)
                        {
                            // Line breaks are stripped before comparing, so 'end' followed by a
                            // newline still matches.
                            string str = Data.Text.Replace("\n", string.Empty).Replace("\r", string.Empty);
                            Pritevo.Utility.NotEditor.Debug.Log("BossTelopEndCheck : label = " + str);
                            if (str == "end")
                            {
                                SingletonMonoBehaviour_OneScene<UnitManager>.Instance.effectTelopEndCou++;
                            }
                        }
                        else
                        {
                            Pritevo.Utility.NotEditor.Debug.LogWarning("SS5 event data is not Text.");
                        }
                    };
                }
            }
        }
    }
}

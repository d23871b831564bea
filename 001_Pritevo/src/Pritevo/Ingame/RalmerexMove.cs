/*
 * Runs a row of kMax RalmerexOne cards under the "RalmerexRoot" object. Start clears that root,
 * sets isReload and reloadCou, and launches one _load coroutine per slot. Each RalmerexOne calls
 * moveClear when a move finishes, which counts reloadCou down and clears isReload at zero. _load
 * waits for IngameScene, loads the "Ralmerex" prefab, draws an item index from a shuffled box
 * shared by all slots, sets the sprites and calls Init. Update restarts the row once the last
 * slot's card reaches End, and ralmerexShift advances every card and records which one sits at pos
 * 0.
 */
using System.Collections.Generic;
using UnityEngine;
using Pritevo.MasterDataManager;
using Pritevo.Utility;
using Pritevo.SceneParameter;

namespace Pritevo.Ingame
{
    public class RalmerexMove : MonoBehaviour
    {
        public enum Kind
        {
            CostHalf, CostQuart, SpcAll, SpcSuper, SpcTurbo, HealOne, HealAll,
        };

        public int            kMax;
        GameObject[]          ralmerex;
        /// <summary>
        /// boxCou counts the indexes still left in boxGachaMem; 0 means the box must be refilled
        /// before the next draw.
        /// </summary>
        int                   boxCou = 0;
        List<int>             boxGachaMem;
        public RalmerexOne      ralmerexInSlot;
        public int            reloadCou;
        public bool           isReload;
        GameObject            ralmerexRoot;

        void Update()
        {
            // The array is allocated on the first frame where kMax is positive and is then reused.
            if (kMax > 0 && ralmerex == null)
            {
                ralmerex = new GameObject[kMax];
            }
            // Only the last slot is checked; when its card reaches End, Start runs again, which
            // destroys all cards and loads a new set.
            if (ralmerex != null && ralmerex[kMax - 1] != null && ralmerex[kMax - 1].transform.GetComponent<RalmerexOne>() != null && ralmerex[kMax - 1].transform.GetComponent<RalmerexOne>().stat == RalmerexOne.Stat.End)
            {
                Start();
            }
        }

        void Start()
        {
            if (!ralmerexRoot)
            {
                ralmerexRoot = GameObject.Find("RalmerexRoot");
            }
            // Clearing the root first means a restart from Update replaces the old cards instead
            // of adding to them.
            foreach (Transform eachChild in ralmerexRoot.transform)
            {
                Destroy(eachChild.gameObject);
            }
            
            isReload = true;
            reloadCou = 0;
            // After the loop reloadCou equals kMax, and it drops by one each time a card's move
            // calls moveClear.
            for (int i = 0; i < kMax; ++i)
            {
                ++reloadCou;
                NotEditor.Debug.Log("reloadCou = " + reloadCou);
                StartCoroutine(_load(i));
            }
        }

        System.Collections.IEnumerator _load(int slot)
        {
            while (!IngameScene.Instance.isReady)
            {
                yield return null;
            }

            string prefabName = "Ralmerex";

            var loadPrefab = AssetBundleManager.LoadAssetAsync("ingame", prefabName, typeof(GameObject));

            if (loadPrefab == null)
            {
                NotEditor.Debug.LogWarning("AssetBundleLoadAssetOperation '" + prefabName + "' is null");
                yield break;
            }

            yield return StartCoroutine(loadPrefab);

            GameObject prefab   = loadPrefab.GetAsset<GameObject>();
            GameObject ralmerexObj = (GameObject)GameObject.Instantiate(prefab);

            List<int> id = SceneParameter_OutgameToIngame.sceneParameter_outgameToIngame.ralmerex_id;
            // With no item ids, the instantiated object is left without Init, so it never moves or
            // reports back.
            if (id.Count == 0)
            {
                NotEditor.Debug.LogWarning("RalmerexMove::_load() id か kouka が空っぽ");
                yield break;
            }

            // 箱を確保
            if (boxCou == 0)
            {
                // The box holds 0 to kRalmerexMochikomiMax-1 and is mixed by 1000 random swaps.
                // Every slot draws from the same box without repeats, and it is refilled only when
                // emptied.
                boxCou = SceneParameterArg_OutgameToIngame.kRalmerexMochikomiMax;
                boxGachaMem = new List<int>();
                for (int i = 0; i < boxCou; ++i)
                {
                    boxGachaMem.Add(i);
                }

                // 1000回入れ替えてシャッフルする
                for (int n = 0; n < 1000; ++n)
                {
                    int aa = IngameUtil.randomRange(0, boxCou);
                    int bb = IngameUtil.randomRange(0, boxCou);
                    int t = boxGachaMem[aa];
                    boxGachaMem[aa] = boxGachaMem[bb];
                    boxGachaMem[bb] = t;
                }
            }

            // Draws from the end of the list; for example, with a box of 5 the first draw takes
            // boxGachaMem[4] and leaves boxCou at 4.
            int nm = boxGachaMem[boxCou - 1];
            --boxCou;
            // An index at or beyond id.Count gives 0 for all three values, producing an empty
            // card; a box of 5 with 3 ids leaves 2 empty draws.
            int character_id = nm<id.Count? MasterData.item[id[nm]].ralmerex_character_id:0;
            int kouka_id = nm<id.Count? MasterData.item[id[nm]].ralmerex_kouka_id:0;
            int rarity = nm<id.Count? MasterData.item[id[nm]].ralmerex_rarity:0;

            // 変更する所を変更
            UISprite[] uiSpriteArray = ralmerexObj.GetComponentsInChildren<UISprite>();
            foreach (UISprite uiSprite in uiSpriteArray)
            {
                // An empty card (kouka_id 0) hides every sprite except the rarity frame, which is
                // re-enabled below.
                uiSprite.enabled = !(kouka_id == 0);
                // Lower slots get higher depth so they draw on top: slot 0 gains 20, slot 1 gains
                // 17, and slot 5 gains 5.
                uiSprite.depth += (5 - slot) * 3 + 5;
                if (uiSprite.spriteName == "ralmerex_moji1")
                {
                    if (kouka_id != 0)
                    {
                        uiSprite.spriteName = "ralmerex_moji" + kouka_id;
                    }
                }
                else if (uiSprite.spriteName == "ralmerex_001")
                {
                    if (kouka_id != 0)
                    {
                        uiSprite.spriteName = "ralmerex_" + character_id.ToString("000");
                    }
                }
                else if (uiSprite.spriteName == "ralmerex_r")
                {
                    uiSprite.enabled = true;
                    // The frame letter is chosen in order: rarity 5 gives "n", then an empty card
                    // gives "b", then the two gauge kinds give "y", then the three attack kinds
                    // give "r", and anything else gives "g".
                    uiSprite.spriteName = "ralmerex_" + ((rarity == 5) ? "n" : ((kouka_id == 0) ? "b" : ((kouka_id == RalmerexKoukaID.kRalmerexKouka_GaugeAll || kouka_id == RalmerexKoukaID.kRalmerexKouka_GaugeKasoku) ? "y" : ((kouka_id == RalmerexKoukaID.kRalmerexKouka_Hissatsu || kouka_id == RalmerexKoukaID.kRalmerexKouka_Hanni || kouka_id == RalmerexKoukaID.kRalmerexKouka_Iryoku) ? "r" : "g"))));
                }
                uiSprite.MakePixelPerfect();
            }
            // This position is temporary; RalmerexOne.move overwrites localPosition after its
            // first one-second wait.
            ralmerexObj.transform.localPosition = new Vector3(100f, 100f, 0f);

            // 操作するための情報
            ralmerex[slot] = ralmerexObj;
            ralmerex[slot].transform.parent = ralmerexRoot.transform;
            RalmerexOne ralmerexOne = ralmerex[slot].GetComponent<RalmerexOne>();
            ralmerexOne.Init(slot, character_id, kouka_id, this);
        }

        public RalmerexOne ralmerexShift(int button_character_id)
        {
            RalmerexOne nowOn = null;
            bool isNowOn = false;
            for (int i = 0; i < kMax; ++i)
            {
                RalmerexOne test = ralmerex[i].GetComponent<RalmerexOne>();
                if (test != null)
                {
                    // moveNext moves every Load card one place, so the card that returns 0 is the
                    // new front card; for example, positions 0, 1, 2 become Jump, 0, 1.
                    int ret = test.moveNext(button_character_id);
                    if (ret == 0)  // システムがページ中心にいるということ
                    {
                        nowOn = test;
                        isNowOn = true;
                        ralmerexInSlot = test;
                    }
                }
            }
            // If no card returned 0 (for instance, all have jumped), the front reference is
            // cleared.
            if (!isNowOn)
            {
                ralmerexInSlot = null;  // システムがページ中心にいなった
            }
            return nowOn;
        }

        public int ralmerexNowOnSlotCharacterID()
        {
            // 0 means no card is currently at the front.
            if (ralmerexInSlot != null)
            {
                return ralmerexInSlot.character_id;
            }
            else
            {
                return 0;
            }
        }
    }
}

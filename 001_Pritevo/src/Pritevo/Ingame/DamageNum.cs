/*
 * Shows floating damage, heal, critical and miss numbers built from NGUI sprites. Awake starts
 * init, which waits for PrefabManager and then MasterData, fetches the "DamageNum" prefab and sets
 * isInitEnd; until then dispDamageNum does nothing. Each dispDamageNum call builds a root object
 * under addToThis with four "scale" children (two layers times two sprite variants). Each child
 * holds an "ofs" row of character sprites that a DOTween sequence lifts upward. A DamageNumColor
 * on each "scale" copies a tweened colour onto its sprites every frame, and the copy given delObj
 * destroys the whole root once its alpha reaches zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Pritevo.MasterDataManager;
using Pritevo.Utility;
using DG.Tweening;

namespace Pritevo.Ingame
{
    public class DamageNum : SingletonMonoBehaviour_OneScene<DamageNum>
    {
        // ダメージ数値のPrefab
        private GameObject damageNumPrefab;

        // 初期化が終わったかどうか
        public bool isInitEnd = false;

        // サンプル用easeオブジェクト
        public Ease ease = Ease.OutBack;

        void OnDestroy() { _onDestroy(); }

        // 初期化
        public override void Awake()
        {
            base.Awake();

            // init runs as a coroutine so Awake returns at once; isInitEnd stays false until the
            // prefab has been fetched.
            StartCoroutine(init());
        }

        //初期化
        public IEnumerator init()
        {
            // Polls once per frame; searchByName is only started after both PrefabManager and
            // MasterData report ready.
            while (!PrefabManager.Instance.isInitEnd)
            {
                yield return null;
            }

            while (!SingletonMonoBehaviour<MasterData>.Instance.isLoadComplete())
            {
                yield return null;
            }

            // ダメージ数値のPrefab
            {
                var coroutine = PrefabManager.Instance.searchByName("DamageNum", false, "ingame");
                // The search is run as a nested coroutine, and once it finishes, its last yielded
                // value (Current) is cast to the prefab.
                yield return StartCoroutine(coroutine);
                damageNumPrefab = (GameObject)coroutine.Current;
            }

            // 状態変更
            isInitEnd = true;
        }

        // 数字表示
        public void dispDamageNum(GameObject addToThis, GameObject chaseTgtObj, int unitId, int num, int fontSize, int depth, float xo, float yo, int criticalOrMiss = 0, bool isHeal = false)
        {
            if (isInitEnd == false)
            {
                return;
            }

            if (chaseTgtObj == null)
            {
                NotEditor.Debug.Log("hit");
            }

            // criticalOrMiss is 1 for a critical, which adds a critical sprite on the upper layer,
            // and 2 for a miss, which replaces the digits with one miss sprite; any other value
            // draws plain digits.
            if (criticalOrMiss == 2)
            {
                fontSize = 1;  // MISSはサイズ固定
            }

            float maxEffectH = 0f;
            // 仮に数字をひとつ作って、高さを取る
            {
                // A throwaway instance showing the '0' digit for this kind and size (for example
                // "damage30" for fontSize 3) gives maxEffectH, the height used to lift the
                // critical sprite above the row; it is destroyed straight after the lookup.
                GameObject tmpDamageNum = (GameObject)GameObject.Instantiate(damageNumPrefab);

                // ダミー画像から、サイズを取得する
                UISprite damaeNumTmpSprite = tmpDamageNum.GetComponent<UISprite>();
                damaeNumTmpSprite.spriteName = (isHeal ? "heal" : "damage") + fontSize + "0";
                maxEffectH = damaeNumTmpSprite.GetAtlasSprite().height;

                GameObject.Destroy(tmpDamageNum);
            }

            // Heal values get a leading '+', which is drawn with the "plus" sprite further down.
            string numString = (isHeal ? "+" : string.Empty) + num;

            GameObject root = new GameObject();
            // For example, unitId 7, fontSize 2 and num 150 give the name "DamageNum_7_sz2_v150".
            root.name = "DamageNum" + "_" + unitId + "_sz" + fontSize + "_v" + num;
            root.transform.parent = addToThis.transform;
            root.transform.localScale = new Vector3(1f, 1f, 1f);
            root.transform.localPosition = new Vector3(xo, yo, 0f);
            // The layer loop and the variant loop together create four "scale" children; the j ==
            // 1 layer differs from j == 0 only when criticalOrMiss is 1.
            for (int j = 0; j < 2; ++j)  // 0下層、1上層
            {
                {
                    // i == 0 uses the plain sprite names and i == 1 uses the "w"-suffixed ones; i
                    // also selects the fade timing in setColorFade.
                    for (int i = 0; i < 2; ++i)  // 0を先に登録しておかないとシーケンスを省略した時にエラーになる
                    {
                        // 数字を並べる横位置
                        float xp = 0f;

                        // 親オブジェクト
                        GameObject scale = new GameObject();
                        scale.name = "scale";
                        scale.transform.parent = root.transform;
                        scale.transform.localScale = new Vector3(1f, 1f, 1f);
                        scale.transform.localPosition = new Vector3(0f, 0f, 0f);

                        // 距離オブジェクト
                        GameObject ofs = new GameObject();
                        ofs.name = "ofs";
                        ofs.transform.parent = scale.transform;
                        ofs.transform.localScale = new Vector3(1f, 1f, 1f);

                        // ユニットを追っかけるコンポーネントを入れる
                        ChaseToObject ctu = scale.AddComponent<ChaseToObject>();
                        ctu.own = root;
                        ctu.tgt = chaseTgtObj;
                        ctu.xo = 0f;
                        ctu.yo = yo;
                        ctu.Update();  // シーケンスの前に移動してしまう

                        List<GameObject> damageNums = new List<GameObject>();

                        // 配下に数字のオブジェクトを追加
                        bool isCriJump = false;
                        // Characters are laid out right to left from x = 0, and each next one is
                        // placed a sprite width further left; "+12" is placed as '2', then '1',
                        // then "plus".
                        for (int n = numString.Length - 1; n >= 0; --n)
                        {
                            float yp = 0f;

                            bool isMissJump = false;

                            // 数字のPrefab
                            GameObject damageNum = (GameObject)GameObject.Instantiate(damageNumPrefab);
                            damageNum.transform.parent = ofs.transform;

                            UISprite damageNumSprite = damageNum.GetComponent<UISprite>();

                            // The critical and miss branches each write a single sprite and then
                            // break out of the loop, so that row shows only that mark; the
                            // critical sprite sits maxEffectH higher.
                            if (j == 1 && criticalOrMiss == 1)
                            {
                                isCriJump = true;
                                damageNumSprite.spriteName = "damage" + fontSize + "critical" + (i == 0 ? string.Empty : "w");
                                yp = maxEffectH;
                            }
                            else
                            {
                            if (criticalOrMiss == 2)
                            {
                                isMissJump = true;
                                damageNumSprite.spriteName = "damage" + fontSize + "miss" + (i == 0 ? string.Empty : "w");
                            }
                            else
                            {
                                string cString = numString[n] == '+' ? "plus" : numString[n].ToString();
                                damageNumSprite.spriteName = (isHeal ? "heal" : "damage") + fontSize + cString + (i == 0 ? string.Empty : "w");
                            }
                            }

                            damageNumSprite.MakePixelPerfect();
                            damageNumSprite.depth = depth;

                            damageNum.transform.localPosition = new Vector3(xp, yp, 0f);
                            damageNum.transform.localScale = new Vector3(1f, 1f, 1f);

                            // damageNumsに使った数字を放り込む
                            damageNums.Add(damageNum);

                            // 次の数字は横に並べる
                            xp -= damageNumSprite.GetAtlasSprite().width;

                            if (isMissJump || isCriJump)
                            {
                                break;
                            }
                        }

                        // オブジェクトの中心を表示の中心にする
                        ofs.transform.localPosition = new Vector3(-xp / 2f, 0, 0);

                        // シーケンスを作る
                        Sequence jump = DOTween.Sequence();

                        float ylen = 100f;
                        float duration = 1.5f;

                        // Every row rises 100 units over 1.5 s with an OutBack ease.
                        jump.Append(ofs.transform.DOLocalMoveY(ylen, duration).SetEase(Ease.OutBack));

                        // シーケンス再生
                        jump.Play();

                        // The colour component is added after the row's sprites exist, so its
                        // first-frame GetComponentsInChildren finds all of them.
                        DamageNumColor dnc = scale.AddComponent<DamageNumColor>();

                        setColorFade(root, dnc, i);  // 1段目は毎回適用して良い
                    }
                }
            }
        }

        /// <summary>
        /// Receives the inner loop's i as j. The i == 0 copy stays opaque for 1.2 s and then fades
        /// over 0.3 s, finishing with the 1.5 s jump. The i == 1 copy waits 0.2 s and fades over
        /// 0.6 s, so it is gone by 0.8 s.
        /// </summary>
        void setColorFade(GameObject rootObj, DamageNumColor damageNumColor, int j)
        {
            Sequence nameColor = DOTween.Sequence();

            damageNumColor.color = new Color(1f, 1f, 1f, 1f);

            if (j == 0)  //0は消えるのが早い
            {
                nameColor.AppendInterval(1.2f);

                float ftime = 0.3f;
                nameColor.Append(DOTween.ToAlpha(() => damageNumColor.color, x => damageNumColor.color = x, 0, ftime));

                // 終了時に実行
                damageNumColor.delObj = rootObj;
            }
            else
            {
                damageNumColor.color = new Color(1f, 1f, 1f, 1f);
                nameColor.AppendInterval(0.2f);  // 文字が重なって見難いので、一瞬見えなくする

                float ftime = 0.6f;
                nameColor.Append(DOTween.ToAlpha(() => damageNumColor.color, x => damageNumColor.color = x, 0, ftime));
            }

            nameColor.Play();
        }

        // 終了時に実行される関数
        TweenCallback jumpEnd(GameObject delObj)
        {
            Destroy(delObj);
            return null;
        }
    }

    /// <summary>
    /// Pushes its color field onto every UISprite under its object each frame, so a tween driving
    /// color fades the whole row.
    /// </summary>
    class DamageNumColor : MonoBehaviour
    {
        public Color color;
        bool          isInit = false;
        UISprite[]    uiSpriteArray;

        public GameObject delObj;

        void Update()
        {
            if (isInit == false)
            {
                isInit = !isInit;
                // The sprites are gathered once, on the first Update, after dispDamageNum has
                // finished adding the row.
                uiSpriteArray  = GetComponentsInChildren<UISprite>();
            }

            foreach(UISprite uiSprite in uiSpriteArray)
            {
                uiSprite.color = color;				
            }

            // 上層が消えた段階で、下層を削除
            if (delObj != null)
            {
                // Destroying root also destroys this component's own object, because "scale" is a
                // child of root.
                if (color.a == 0)
                {
                    Destroy(delObj);
                }
            }
        }

    }
}

/*
 * Holds static helpers for in-game code: lookups and deletion in object hierarchies, random
 * ranges, string parsing, small Vector3 operations and UI scaling for narrow screens.
 * IngameSorintLayer is a component that setSortingLayer attaches. On its first Update it adds a
 * SortingLayer to each child ParticleSystem and sets the named layer on the whole hierarchy, then
 * does nothing further.
 */
using UnityEngine;
using Pritevo.MasterDataManager;
using Pritevo.Utility;
namespace Pritevo.Ingame
{
    public class IngameUtil : MonoBehaviour
    {
        // 指定した 名前で 子供以下から 子供オブジェクトを探す
        public static GameObject getChildGameObject(GameObject fromGameObject, string withName)
        {
            // The true argument includes inactive objects. The list also contains fromGameObject
            // itself, so the root is returned if its own name matches; otherwise the first match
            // in hierarchy order is returned, or null.
            Transform[] ts = fromGameObject.transform.GetComponentsInChildren<Transform>(true);//true=非アクティブ隠蔽を解除
            foreach (Transform t in ts)
            {
                if (t.gameObject.name == withName)
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        // 指定したオブジェクトにぶら下がっているオブジェクトを消す
        public static void deleteAllChildren(GameObject obj)
        {
            if (obj == null)
            {
                return;
            }
            foreach (Transform eachChild in obj.transform)
            {
                // Object.Destroy is deferred to the end of the frame, so the children stay
                // enumerable during this loop and still exist until then.
                Object.Destroy(eachChild.gameObject);
            }
        }

        public static int randomRangeFull(int min, int max)
        {
            // Unity's int Random.Range excludes max, so adding 1 makes it inclusive: (1, 6)
            // returns 1 to 6.
            return Random.Range(min, max + 1);
        }

        public static int randomRange(int min, int max)
        {
            // max is excluded: (0, 3) returns 0, 1 or 2.
            return Random.Range(min, max);
        }

        public static float random0to100()
        {
            // The float overload includes both ends, so 100.0 itself can be returned.
            return Random.Range(0, 100.0f);
        }

        public static float random0to99()
        {
            return Random.Range(0, 99.0f);
        }

        public static float randomRangeFloat(float min, float max)
        {
            return Random.Range(min, max);
        }

        public static int StringToInt(string s)
        {
            // Null or empty input gives 0; any other text goes to int.Parse, which throws on
            // non-numeric input.
            if (s == null || s == string.Empty)
            {
                return 0;
            }
            return int.Parse(s);
        }

        public static Vector3 copyVector3(Vector3 vec)
        {
            return new Vector3(vec.x, vec.y, vec.z);
        }

        public static Vector3 mulVector3(Vector3 vec, Vector3 ve2)
        {
            // Multiplies component by component: (1, 2, 3) and (4, 5, 6) give (4, 10, 18).
            return new Vector3(vec.x * ve2.x, vec.y * ve2.y, vec.z * ve2.z);
        }

        public static void correctScreenSize()
        {
            float screenw = (float)Screen.width;
            float screenh = (float)Screen.height;
            float screenaspect = screenw / screenh;
            // 1.775 is just under 16:9 (about 1.778). A 1024×768 screen (aspect 1.333) gives a
            // scale of about 0.751 for both UI roots; wider screens are left unchanged.
            const float ponta = 1.775f;

            // 16/9以下なら添削する
            if (screenaspect < ponta)
            {
                float aa = screenaspect / ponta;
                GameObject gg = GameObject.Find("UI_Lower");
                if (gg)
                {
                    gg.transform.localScale = new Vector3(aa, aa, aa);
                }
                GameObject hh = GameObject.Find("UI_hp_gage_Anchor");
                if (hh)
                {
                    hh.transform.localScale = new Vector3(aa, aa, aa);
                }
            }
        }

        // 子の中から名前を探して見つけたらTransformを返す
        public static Transform findNodeInObject(GameObject obj, string nodeName)
        {
            // Unlike getChildGameObject, this uses the default overload, so inactive children are
            // skipped.
            Transform[] children = obj.GetComponentsInChildren<Transform>();
            foreach (Transform child in children)
            {
                if (child.gameObject.name == nodeName)
                {
                    return child;
                }
            }
            return null;
        }

        // ソートレイヤーの設定
        public static void setSortingLayer(GameObject obj, string layerName = "IngameSpriteStudio5")
        {
            // The work is deferred to the component's first Update, so particle systems added to
            // obj after this call are still covered.
            IngameSorintLayer tmp = obj.AddComponent<IngameSorintLayer>();
            tmp.layerName = layerName;
        }

        // 文字列をfloat配列に変換する
        public static float[] getFloatArrayFromString(string s)
        {
            // The result always has 16 slots. Carriage returns and spaces are removed before
            // splitting on commas, and unfilled slots stay 0: "1, 2,3" gives [1, 2, 3, 0, …].
            float[] ret = new float[16];
            if (s != null && s != string.Empty)
            {
                string[] ss = s.Replace("\r", string.Empty).Replace(" ", string.Empty).Split(',');
                for (int i = 0; i < ss.Length; ++i)
                {
                    ret[i] = float.Parse(ss[i]);
                }
            }
            return ret;
        }
    }

    /// <summary>
    /// Applies layerName exactly once, on its first Update, and then becomes a no-op.
    /// </summary>
    public class IngameSorintLayer : MonoBehaviour
    {
        public string layerName;
        private bool isInit = false;

        public void Update()
        {
            if (isInit == false)
            {
                isInit = true;
                {
                    // パーティクルが登録された段階で発動するので、登録を待ってソートレイヤーを設定する
                    // 毎回登録するのは無駄だから初回以降はスキップ
                    ParticleSystem[] pss = transform.GetComponentsInChildren<ParticleSystem>();

                    foreach (ParticleSystem ps in pss)
                    {
                        SortingLayer sl = ps.transform.gameObject.AddComponent<SortingLayer>();
                        sl.LayerName = layerName;
                    }
                }

                // レイヤー(StudioParticle もここで対応できる
                gameObject.layer = LayerMask.NameToLayer(layerName);
                // The object's own layer and every descendant's layer are set;
                // GetComponentsInChildren includes the object itself.
                Transform[] trss = transform.GetComponentsInChildren<Transform>();
                foreach (Transform trs in trss)
                {
                    trs.gameObject.layer = LayerMask.NameToLayer(layerName);
                }
            }
        }
    }
}

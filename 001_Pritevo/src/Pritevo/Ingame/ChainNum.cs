/*
 * Shows a chain count with four SpriteStudio instances: a plate, the word 'chain', the ones digit
 * and the tens digit. Start spawns the prefab copies. Update waits for each copy's parts root and
 * attaches it, stopped and disabled, under its anchor object. dispChainNum plays the matching
 * animations once all four are ready.
 */
namespace Pritevo.Ingame
{
    using System;
    using UnityEngine;

    public class ChainNum : MonoBehaviour
    {
        public GameObject prefab;
        public GameObject chainPlateObj;
        public GameObject chainStrObj;
        public GameObject chainNu0Obj;
        public GameObject chainNu1Obj;
        /// <summary>
        /// The index order (0 plate, 1 word, 2 ones digit, 3 tens digit) matches the anchor array
        /// built in Update.
        /// </summary>
        private GameObject[] chainObj = new GameObject[kObjMax];
        private Script_SpriteStudio_PartsRoot[] chainSS5 = new Script_SpriteStudio_PartsRoot[kObjMax];
        private static int kObjMax = 4;

        private void Start()
        {
            for (int i = 0; i < kObjMax; i++)
            {
                this.chainObj[i] = UnityEngine.Object.Instantiate<GameObject>(this.prefab);
            }
        }

        private void Update()
        {
            GameObject[] local1 = new GameObject[] { this.chainPlateObj, this.chainStrObj, this.chainNu0Obj, this.chainNu1Obj };
            for (int i = 0; i < kObjMax; i++)
            {
                // The parts root is searched only until it is found. If the anchor is null on that
                // frame, the copy stays unparented, because this block does not run again for it.
                if ((this.chainSS5[i] == null) && (this.chainObj[i] != null))
                {
                    this.chainSS5[i] = this.chainObj[i].GetComponentInChildren<Script_SpriteStudio_PartsRoot>();
                    if ((this.chainSS5[i] != null) && (local1[i] != null))
                    {
                        this.chainObj[i].transform.parent = local1[i].transform;
                        this.chainObj[i].transform.localPosition = new Vector3(0f, 0f, 0f);
                        this.chainObj[i].transform.localScale = new Vector3(1f, 1f, 1f);
                        // Each instance gets a play rate override of 1/60 and stays stopped until
                        // dispChainNum enables it.
                        this.chainSS5[i].rateTimePlayOverride = 0.016666668f;
                        this.chainSS5[i].AnimationStop();
                        this.chainSS5[i].enabled = false;
                    }
                }
            }
        }

        public void dispChainNum(int num)
        {
            for (int i = 0; i < kObjMax; i++)
            {
                // Returns without showing anything until every parts root has been found.
                if (this.chainSS5[i] == null)
                {
                    return;
                }
            }
            // num 27 gives ones 7 and tens 2, playing efs_num_7 and efs_num_2 with the plate
            // shifted 24 to the left. num 5 leaves the tens instance disabled and the plate at 0.
            // Above 99, the tens name gets two digits, such as efs_num_12 for 123.
            int index = num % 10;
            int num3 = num / 10;
            // GameObject.Find returns null if no ChainPlateOfs exists, and this line then throws.
            GameObject.Find("ChainPlateOfs").transform.localPosition = new Vector3((float) ((num3 != 0) ? -24 : 0), 0f, 0f);
            for (int i = 0; i < this.chainSS5.Length; i++)
            {
                if ((i == 3) && (num3 == 0))
                {
                    this.chainSS5[i].enabled = false;
                }
                else
                {
                    this.chainSS5[i].enabled = true;
                    this.chainSS5[i].AnimationPlay(this.chainSS5[i].AnimationGetIndexNo((i == 0) ? "efs_plate" : ((i == 1) ? "chain" : ((i == 2) ? ("efs_num_" + index) : ("efs_num_" + num3)))), 1, -1, 0f, Script_SpriteStudio_PartsRoot.PlayStyle.NO_CHANGE, string.Empty, int.MinValue, string.Empty, int.MaxValue);
                }
            }
        }
    }
}

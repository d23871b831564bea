/*
 * Every frame, converts posy_ratio for character_id through
 * UnitManager.Instance.posyYsRatioToPosY, then writes the two results into local Y and Z while
 * keeping the current local X.
 */
using UnityEngine;
using Pritevo.Utility;

namespace Pritevo.Ingame
{
    public class UnitPosYControl : MonoBehaviour
    {
        void Update()
        {
            float x = 0;
            float y = 0;
            UnitManager.Instance.posyYsRatioToPosY(ref x, ref y, posy_ratio, character_id);

            gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x, x, y);
        }
        public float posy_ratio;
        public int character_id;
    }
}

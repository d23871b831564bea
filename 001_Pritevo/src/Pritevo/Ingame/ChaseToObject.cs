/*
 * Places one object each frame at another object's world position scaled by 57, plus x and y
 * offsets, written as its local position.
 */
namespace Pritevo.Ingame
{
    using UnityEngine;

    public class ChaseToObject : MonoBehaviour
    {
        public GameObject tgt;
        public GameObject own;
        public float xo;
        public float yo;

        public void Update()
        {
            calcPosition(this.own, this.tgt, this.xo, this.yo);
        }

        public static void calcPosition(GameObject own, GameObject tgt, float xo, float yo)
        {
            // Does nothing if either object is null; z is scaled but gets no offset.
            if ((own != null) && (tgt != null))
            {
                own.transform.localPosition = new Vector3(tgt.transform.position.x * 57f + xo, tgt.transform.position.y * 57f + yo, tgt.transform.position.z * 57f);
            }
        }
    }
}

/*
 * Raises the render queue to 4000 on the materials of this object and its direct children, so they
 * draw after materials with lower queues.
 */
using UnityEngine;

public class RenderFrontThanNGUI : MonoBehaviour
{
    [SerializeField]
    private int rQueue = 0xfa0;

    private void Start()
    {
        base.GetComponent<Renderer>().material.renderQueue = this.rQueue;
        Transform transform = base.transform;
        for (int i = 0; i < transform.childCount; i++)
        {
            // Each direct child needs a Renderer or this throws; reading material creates a
            // per-renderer copy.
            transform.GetChild(i).gameObject.GetComponent<Renderer>().material.renderQueue = this.rQueue;
        }
    }
}

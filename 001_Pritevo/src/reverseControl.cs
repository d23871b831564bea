/*
 * Turns the object 180 degrees about Y once at Start when pos_type is reverse, which is the enum's
 * only and default value.
 */
using UnityEngine;

public class reverseControl : MonoBehaviour
{
    public posType pos_type;

    private void Start()
    {
        if (this.pos_type == posType.reverse)
        {
            base.transform.Rotate(new Vector3(0f, 180f, 0f));
        }
    }

    private void Update()
    {
    }

    public enum posType
    {
        reverse
    }
}

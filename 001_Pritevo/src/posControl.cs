/*
 * Pins the object every frame to one of three fixed world positions chosen by pos_type, overriding
 * any other movement.
 */
using UnityEngine;

public class posControl : MonoBehaviour
{
    public posType pos_type;

    private void Start()
    {
    }

    private void Update()
    {
        // attack puts it at x -1, reverse at x 1 and hit at x 2.2, all at height 2.2 and z 0.
        switch (this.pos_type)
        {
            case posType.attack:
                base.transform.position = new Vector3(-1f, 2.2f, 0f);
                break;

            case posType.hit:
                base.transform.position = new Vector3(2.2f, 2.2f, 0f);
                break;

            case posType.reverse:
                base.transform.position = new Vector3(1f, 2.2f, 0f);
                break;
        }
    }

    public enum posType
    {
        attack,
        hit,
        reverse
    }
}

/*
 * Places this object on wake at 100 times the world point that the camera maps from screen pixel
 * (0,0), negating x unless reverseX is set and negating y only if reverseY is set.
 */
using UnityEngine;

public class RightBottom : MonoBehaviour
{
    public Camera camreaObj;
    public bool reverseX = false;
    public bool reverseY = false;
    void Awake()
    {
        gameObject.transform.localPosition = new Vector2(getScreenRightBottom().x * 100, getScreenRightBottom().y * 100);
    }

    private Vector3 getScreenRightBottom()
    {
        Camera camera = camreaObj.GetComponent<Camera>();
        Vector3 rb = camreaObj.ScreenToWorldPoint(Vector3.zero);
        rb.Scale(new Vector3(-1 * (reverseX ? -1 : 1), 1 * (reverseY ? -1 : 1), 1));
        return rb;
    }
}

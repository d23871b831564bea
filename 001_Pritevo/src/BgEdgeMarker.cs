/*
 * Tracks where this object sits in the in-game background camera's view, storing its viewport
 * position every frame once that camera is found.
 */
using UnityEngine;

public class BgEdgeMarker : MonoBehaviour
{
    public bool isRight;
    public Camera camera;
    public Vector3 screenPosition;
    public float screenPositionBak;
    public float scrollPosBak;
    public float scrollPosParamX;

    private void Start()
    {
    }

    private void Update()
    {
        // The camera is searched by name each frame until found, so screenPosition is not updated
        // while no Camera_IngameBG object exists.
        if (this.camera == null)
        {
            GameObject bgObject = GameObject.Find("Camera_IngameBG");
            if (bgObject != null) this.camera = bgObject.GetComponent<Camera>();
        }
        if (this.camera != null)
        {
            this.screenPosition = this.camera.WorldToViewportPoint(base.gameObject.transform.position);
        }
    }
}

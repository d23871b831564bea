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
        if (this.camera == null)
        {
            this.camera = GameObject.Find("Camera_IngameBG").GetComponent<Camera>();
        }
        if (this.camera != null)
        {
            this.screenPosition = this.camera.WorldToViewportPoint(base.gameObject.transform.position);
        }
    }
}

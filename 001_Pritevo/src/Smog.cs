/*
 * Shrinks the object to half size on start, punches its scale back out over 1.5 seconds, then
 * fades it to transparent over half a second and destroys it.
 */
using UnityEngine;
using DG.Tweening;

public class Smog : MonoBehaviour {

    void Awake() {
    }

	// Use this for initialization
	void Start () {
        transform.localScale *= 0.5f;
        this.transform.DOPunchScale(transform.localScale*1f, 1.5f, 0, 0f).OnComplete(() => {
            TweenAlpha.Begin(this.gameObject, 0.5f, 0f).AddOnFinished(new EventDelegate.Callback(() =>
            {
                Destroy(this.gameObject);
            }));
        });
	}
	
	// Update is called once per frame
	void Update () {
	}

}

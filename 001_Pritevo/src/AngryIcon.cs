/*
 * Plays a quarter-second scale punch of 25% each time the frame time it adds up passes one second,
 * then starts counting again from zero.
 */
using UnityEngine;
using DG.Tweening;
using Pritevo.Utility;

public class AngryIcon : MonoBehaviour
{
    private float timer = 0f;
    private float AnimInterval = 1.0f;
    
	// Use this for initialization
	void Start ()
    {
	}
	
	// Update is called once per frame
	private void Update ()
    {
        if (timer > AnimInterval)
        {
            timer = 0;
            Scale();
        }
        else
        {
            timer += Time.deltaTime;
        }
	}

    private void Scale()
    {
        transform.DOPunchScale(Vector3.one * 0.25f,0.25f,10,1f);

    }
}

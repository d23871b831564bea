/*
 * Empty component: Start and Update exist but do nothing.
 */
using UnityEngine;

public class ReceiveButton : MonoBehaviour {

	void Start () {
	
	}
	
	void Update () {
	
	}
}

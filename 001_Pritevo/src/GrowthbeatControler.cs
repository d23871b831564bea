/*
 * MonoBehaviour whose Unity Start and Update callbacks run no code.
 */
using UnityEngine;
public class GrowthbeatControler : MonoBehaviour {
	void Start () {
    }

    void Update () {
	}
}

/*
 * Keeps the shadow's local x under the waist bone of ss5Body, measured from ss5Body's parent and
 * scaled by the grandparent's x scale.
 */
using UnityEngine;

/// <summary>
/// ユニットの影の位置、腰を追尾する。
/// </summary>
public class UnitKageMove : MonoBehaviour {

	public GameObject ss5Body;
	public Transform waist;	//追尾する腰。

	void Update () {
		if(ss5Body!=null){
			if(waist==null){
				Transform[] transforms = ss5Body.GetComponentsInChildren<Transform>();
				foreach(Transform t in transforms){
					// Matches when the child's name is a substring of this pattern string.
					if("N_west|weist|waist".IndexOf(t.gameObject.name)!=-1){
						waist=t;
						break;
					}
				}
			}
			if(waist!=null){
				transform.localPosition = new Vector3( (waist.position.x-(ss5Body.transform.parent).transform.position.x)*ss5Body.transform.parent.transform.parent.localScale.x,0,0);
			}
		}
	}
}

/*
 * Sets isMultiple on this gacha button after the base Start runs.
 */
using UnityEngine;

public class MultipleGachaButton : SingleGachaButton {
	protected override void Start(){
		base.Start ();
		isMultiple = true;
	}
}

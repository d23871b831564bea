/*
 * Sets isMultiple on this gold gacha button after the base Start runs.
 */
using UnityEngine;

public class MultipleGoldGachaButton : SingleGoldGachaButton {
	protected override void Start(){
		base.Start ();
		isMultiple = true;
	}
}

/*
 * Slides a background horizontally. MoveAndFit starts it 720 units right of the target and eases
 * it in over half a second, while MoveAndDestroy eases it to x = 720 and then destroys it. The
 * moving flag is set when either slide starts but is cleared only when a fit ends.
 */
using UnityEngine;
using DG.Tweening;

public class MapBG : MonoBehaviour {
	public bool moving = false;
	private float myDuration = 0.5f;// defined through script
	private DG.Tweening.Ease myEase = DG.Tweening.Ease.InOutBack;//defined through script
	private float offsetX = 720;// defined through script

	void Start () {
		moving = false;
	}

	public void MoveAndDestroy(float delay = 0)	{
		moving = true;
		float x = offsetX;
		transform.DOLocalMoveX(x, myDuration, false) .SetDelay(delay)
			.SetEase(myEase)
			.OnComplete(() => { 
				Destroy(gameObject);
			});
	}


	public void MoveAndFit(float delay = 0)
	{
		// Uses the current position as the target, so the object jumps to the right and slides
		// back.
		MoveAndFit (delay, transform.localPosition);
	}

	public void MoveAndFit(float delay, Vector3 targetPos)
	{
		moving = true;
		float x = offsetX;
		transform.localPosition = targetPos + new Vector3 (x, 0, 0);

		transform.DOLocalMove(targetPos, myDuration).SetDelay(delay)
			.SetEase(myEase)
			 .OnComplete(() => {
				moving = false;
			});
	}
}

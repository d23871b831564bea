/*
 * A title widget ("touch to start") that grows and fades away when the title is tapped, then
 * destroys itself.
 */
using UnityEngine;
using DG.Tweening;

public class UIObjectWithAnimation : MonoBehaviour
{
	[SerializeField]
	private float duration = 0.3f;
	[SerializeField]
	private float scale = 1.5f;

	public void ScaleAndDelete()
	{
		TweenAlpha.Begin(gameObject, duration, 0f);
		transform.DOScale(transform.localScale * scale, duration).OnComplete(() => Destroy(gameObject));
	}
}

/*
 * Holder panel of a list view. MoveAndFit slides it in from its place plus offset over duration;
 * MoveAndDestroy slides it out to its place plus offset and destroys it with its view. The bool
 * form with a callback fades the panel out where it stands instead ("teleport"), runs the
 * callback and destroys it; without a callback the bool form slides like the others. A second
 * MoveAndDestroy while leaving is ignored, since the menus call it every frame until the
 * container is gone. NowMoving waits until the current slide or fade has ended.
 */
using System;
using System.Collections;
using UnityEngine;
using DG.Tweening;

public class ViewContainer : MonoBehaviour
{
	[SerializeField]
	private Vector3 offset = new Vector3(720f, 0f, 0f);
	[SerializeField]
	private float duration = 0.4f;

	private bool moving;
	private bool leaving;

	public void SetOffset(Vector3 newOffset)
	{
		offset = newOffset;
	}

	public void SetDuration(float newDuration)
	{
		duration = newDuration;
	}

	/// <summary>
	/// Yields until the container's tween has ended.
	/// </summary>
	public IEnumerator NowMoving()
	{
		while (moving)
			yield return null;
	}

	public void MoveAndFit(float delay = 0)
	{
		leaving = false;
		moving = true;
		Vector3 target = transform.localPosition;
		transform.DOKill();
		transform.localPosition = target + offset;
		transform.DOLocalMove(target, duration).SetDelay(delay).SetEase(Ease.OutQuad).OnComplete(() => moving = false);
	}

	public void MoveAndDestroy()
	{
		MoveAndDestroy(0f);
	}

	public void MoveAndDestroy(float delay)
	{
		Leave(delay, null);
	}

	/// <summary>
	/// teleport with a callback fades out in place; otherwise slides out. cb runs before the
	/// container is destroyed.
	/// </summary>
	public void MoveAndDestroy(bool teleport, Action cb = null)
	{
		if (teleport && cb != null)
		{
			if (leaving)
				return;
			leaving = true;
			moving = true;
			UIPanel panel = GetComponent<UIPanel>();
			transform.DOKill();
			if (panel == null)
			{
				Finish(cb);
				return;
			}
			DOTween.To(() => panel.alpha, a => panel.alpha = a, 0f, duration).OnComplete(() => Finish(cb));
			return;
		}
		Leave(0f, cb);
	}

	private void Leave(float delay, Action cb)
	{
		if (leaving)
			return;
		leaving = true;
		moving = true;
		transform.DOKill();
		transform.DOLocalMove(transform.localPosition + offset, duration).SetDelay(delay).SetEase(Ease.InBack).OnComplete(() => Finish(cb));
	}

	private void Finish(Action cb)
	{
		moving = false;
		if (cb != null)
			cb();
		Destroy(gameObject);
	}
}

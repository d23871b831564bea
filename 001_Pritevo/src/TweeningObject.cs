/*
 * Base of the outgame windows that slide in and out with DOTween. MoveAndFit puts the window at
 * its place plus offset and tweens it back over moveDuration with myEase, then calls
 * OnCompleteFit. MoveAndDestroy tweens it to a target (by default its place plus offset) with
 * myEase2 and calls OnCompleteDestroy, whose default is Remove, which destroys the object.
 * MoveAndHide slides it by offset and keeps it. Subclasses set offset, moveDuration and the eases
 * in their Awake after base.Awake, which restores the defaults through Preset.
 */
using UnityEngine;
using DG.Tweening;

public class TweeningObject : MonoBehaviour
{
	/// <summary>
	/// Distance from the window's place to where it slides in from and out to.
	/// </summary>
	public Vector3 offset = new Vector3(720f, 0f, 0f);
	protected float moveDuration = 0.5f;
	protected Ease myEase = Ease.OutBack;
	protected Ease myEase2 = Ease.InBack;

	/// <summary>
	/// Where the current MoveAndFit ends; OnCompleteFit settles the window there.
	/// </summary>
	private Vector3 fitTarget;
	/// <summary>
	/// Set once MoveAndDestroy has started, so a second call (menus call it every frame until the
	/// window is gone) does not start another tween.
	/// </summary>
	private bool leaving;
	/// <summary>
	/// Time by which the leaving tween must have ended; past it (the tween was killed) Update
	/// finishes the removal itself.
	/// </summary>
	private float leaveEndTime;

	protected virtual void Awake()
	{
		Preset();
	}

	/// <summary>
	/// Nothing to start in the base; the override point for subclasses that call base.Start().
	/// </summary>
	protected virtual void Start()
	{
	}

	protected virtual void Update()
	{
		if (leaving && Time.time > leaveEndTime + 0.5f)
		{
			leaving = false;
			OnCompleteDestroy();
		}
	}

	/// <summary>
	/// Puts the tween settings back to their defaults.
	/// </summary>
	public virtual void Preset()
	{
		moveDuration = 0.5f;
		myEase = Ease.OutBack;
		myEase2 = Ease.InBack;
		leaving = false;
	}

	public void SetOffset(Vector3 newOffset)
	{
		offset = newOffset;
	}

	public virtual void MoveAndFit(float delay = 0)
	{
		MoveAndFit(transform.localPosition, transform.localPosition + offset, delay);
	}

	/// <summary>
	/// Places the window at from and tweens it to target.
	/// </summary>
	public void MoveAndFit(Vector3 target, Vector3 from, float delay = 0)
	{
		leaving = false;
		transform.DOKill();
		fitTarget = target;
		transform.localPosition = from;
		transform.DOLocalMove(target, moveDuration).SetDelay(delay).SetEase(myEase).OnComplete(OnCompleteFit);
	}

	public virtual void MoveAndDestroy(float delay = 0)
	{
		MoveAndDestroy(transform.localPosition + offset, delay);
	}

	/// <summary>
	/// Tweens the window to target, then calls OnCompleteDestroy.
	/// </summary>
	public void MoveAndDestroy(Vector3 target, float delay = 0)
	{
		if (leaving)
			return;
		leaving = true;
		leaveEndTime = Time.time + delay + moveDuration;
		transform.DOKill();
		transform.DOLocalMove(target, moveDuration).SetDelay(delay).SetEase(myEase2).OnComplete(() =>
		{
			if (!leaving)
				return;
			leaving = false;
			OnCompleteDestroy();
		});
	}

	/// <summary>
	/// With immediate, removes the window at once without the tween.
	/// </summary>
	public void MoveAndDestroy(bool immediate)
	{
		if (!immediate)
		{
			MoveAndDestroy(0f);
			return;
		}
		transform.DOKill();
		leaving = false;
		OnCompleteDestroy();
	}

	/// <summary>
	/// Slides the window by offset from where it is now and keeps it.
	/// </summary>
	public virtual void MoveAndHide(float delay = 0)
	{
		transform.DOLocalMove(transform.localPosition + offset, moveDuration).SetDelay(delay).SetEase(myEase2);
	}

	public virtual void Remove()
	{
		Destroy(gameObject);
	}

	protected virtual void OnCompleteFit()
	{
		transform.localPosition = fitTarget;
	}

	protected virtual void OnCompleteDestroy()
	{
		Remove();
	}
}

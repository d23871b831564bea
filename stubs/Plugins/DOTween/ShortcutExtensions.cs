// Stand-in for the DOTween tween engine's shortcut extensions (headless): the DO* tweens on Transform and DOKill on Component.
using System;
using UnityEngine;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		static Tweener Vector(Transform t, float duration, Func<Vector3> get, Action<Vector3> set, Vector3 end, bool snapping)
		{
			return new Tweener(t, duration, () =>
			{
				Vector3 s = get();
				return e => set(Snap(s + (end - s) * e, snapping));
			});
		}

		// One axis (0 x, 1 y) of a vector; the other axes keep their current values.
		static Tweener Axis(Transform t, float duration, Func<Vector3> get, Action<Vector3> set, int axis, float end, bool snapping)
		{
			return new Tweener(t, duration, () =>
			{
				float s = axis == 0 ? get().x : get().y;
				return e =>
				{
					Vector3 v = get();
					float x = s + (end - s) * e;
					if (snapping) x = (float)Math.Round(x);
					if (axis == 0) v.x = x; else v.y = x;
					set(v);
				};
			});
		}

		// A motion around the start value that ends back on it.
		static Tweener Offset(Transform t, float duration, Func<Vector3> get, Action<Vector3> set, Func<float, Vector3> offset, bool snapping)
		{
			return new Tweener(t, duration, () => { Vector3 s = get(); return e => set(Snap(s + offset(e), snapping)); });
		}

		static Vector3 Snap(Vector3 v, bool snapping)
		{
			return snapping ? new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z)) : v;
		}

		static Func<float, Vector3> Punch(Vector3 punch, int vibrato, float elasticity)
		{
			return e =>
			{
				float w = (float)Math.Sin(e * Math.PI * (vibrato + 1));
				if (w < 0f) w *= elasticity;
				return punch * (w * (1f - e));
			};
		}

		public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return Vector(target, duration, () => target.localPosition, v => target.localPosition = v, endValue, snapping);
		}

		public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return Axis(target, duration, () => target.localPosition, v => target.localPosition = v, 0, endValue, snapping);
		}

		public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return Axis(target, duration, () => target.localPosition, v => target.localPosition = v, 1, endValue, snapping);
		}

		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
		{
			return Vector(target, duration, () => target.localScale, v => target.localScale = v, endValue, false);
		}

		public static Tweener DOScale(this Transform target, float endValue, float duration)
		{
			return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
		}

		public static Tweener DOScaleX(this Transform target, float endValue, float duration)
		{
			return Axis(target, duration, () => target.localScale, v => target.localScale = v, 0, endValue, false);
		}

		public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false)
		{
			return Offset(target, duration, () => target.localPosition, v => target.localPosition = v, Punch(punch, vibrato, elasticity), snapping);
		}

		public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
		{
			return Offset(target, duration, () => target.localScale, v => target.localScale = v, Punch(punch, vibrato, elasticity), false);
		}

		// vibrato: how many shakes in all; randomness (0..180): how much each shake's size varies.
		public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f)
		{
			// Here each axis only shrinks by a random share of its strength, the sign flips every
			// step and the shake always fades out, whereas DOTween turns each shake's direction by
			// a random angle of up to randomness degrees and takes snapping and fadeOut arguments.
			int step = -1;
			Vector3 current = Vector3.zero;
			float spread = Math.Min(Math.Abs(randomness), 180f) / 180f;
			Tweener t = Offset(target, duration, () => target.localPosition, v => target.localPosition = v, e =>
			{
				if (e >= 1f) return Vector3.zero;
				int k = (int)(e * Math.Max(vibrato, 1));
				if (k != step)
				{
					step = k;
					Vector3 r = new Vector3(1f - spread * UnityEngine.Random.Range(0f, 1f), 1f - spread * UnityEngine.Random.Range(0f, 1f), 1f - spread * UnityEngine.Random.Range(0f, 1f));
					current = new Vector3(strength.x * r.x, strength.y * r.y, strength.z * r.z) * ((k % 2 == 0 ? 1f : -1f) * (1f - e));
				}
				return current;
			}, false);
			return t.SetEase(Ease.Linear);
		}

		public static int DOKill(this Component target, bool complete = false)
		{
			return DOTween.Kill(target, complete);
		}
	}
}

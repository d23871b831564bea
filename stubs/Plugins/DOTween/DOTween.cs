// Stand-in for the DOTween tween engine's DOTween class (headless): keeps the live tweens and advances them from a hidden component each frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public static class DOTween
	{
		static readonly List<Tween> tweens = new List<Tween>();
		static DOTweenComponent driver;
		internal static bool useSafeMode = true;
		internal static LogBehaviour logBehaviour;

		/// <summary>
		/// recycleAllByDefault is ignored here, unlike DOTween, where it sets whether tweens are
		/// recycled by default.
		/// </summary>
		public static DOTweenInit Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null)
		{
			if (useSafeMode.HasValue) DOTween.useSafeMode = useSafeMode.Value;
			if (logBehaviour.HasValue) DOTween.logBehaviour = logBehaviour.Value;
			return new DOTweenInit();
		}

		public static void SetTweensCapacity(int tweenersCapacity, int sequencesCapacity)
		{
			tweens.Capacity = Math.Max(tweens.Capacity, Math.Max(tweens.Count, tweenersCapacity + sequencesCapacity));
		}

		public static Tweener To(Func<float> getter, Action<float> setter, float endValue, float duration)
		{
			return new Tweener(null, duration, () => { float s = getter(); return e => setter(s + (endValue - s) * e); });
		}

		public static Tweener To(Func<Color> getter, Action<Color> setter, Color endValue, float duration)
		{
			return new Tweener(null, duration, () => { Color s = getter(); return e => setter(s + (endValue - s) * e); });
		}

		public static Tweener To(Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float duration)
		{
			return new Tweener(null, duration, () => { Vector3 s = getter(); return e => setter(s + (endValue - s) * e); });
		}

		// Tweens only the alpha of a colour; its r, g, b are left as they are.
		public static Tweener ToAlpha(Func<Color> getter, Action<Color> setter, float endValue, float duration)
		{
			return new Tweener(null, duration, () =>
			{
				float s = getter().a;
				return e => { Color c = getter(); c.a = s + (endValue - s) * e; setter(c); };
			});
		}

		public static Sequence Sequence() { return new Sequence(); }

		/// <summary>
		/// Only tweens that are playing and whose target equals the argument count here, whereas
		/// DOTween also matches tween ids and, by default, counts paused active tweens too.
		/// </summary>
		public static bool IsTweening(object targetOrId)
		{
			return tweens.Exists(t => t.active && t.playing && !t.completed && t.owner == null && Equals(t.target, targetOrId));
		}

		internal static int Kill(object target, bool complete)
		{
			int n = 0;
			foreach (Tween t in tweens.ToArray())
				if (t.active && t.owner == null && Equals(t.target, target)) { t.Kill(complete); n++; }
			return n;
		}

		internal static void Clear()
		{
			foreach (Tween t in tweens) t.active = false;
			tweens.Clear();
		}

		internal static void Add(Tween t)
		{
			if (driver == null)
			{
				GameObject go = new GameObject("[DOTween]");
				UnityEngine.Object.DontDestroyOnLoad(go);
				driver = go.AddComponent<DOTweenComponent>();
			}
			tweens.Add(t);
		}

		// One frame: every live top-level tween moves by the scaled time, or by the real time with SetUpdate(true).
		internal static void Step(float deltaTime, float unscaledDeltaTime)
		{
			foreach (Tween t in tweens.ToArray())
			{
				if (!t.active || !t.playing || t.completed || t.owner != null) continue;
				if (useSafeMode && t.target is UnityEngine.Object o && o == null) { t.active = false; continue; }
				try { t.Goto(t.position + (t.isIndependentUpdate ? unscaledDeltaTime : deltaTime)); }
				catch (Exception ex) when (useSafeMode)
				{
					if (logBehaviour == LogBehaviour.Verbose) Debug.LogWarning("DOTween: a tween's target or callback failed and the tween was killed: " + ex);
					t.active = false;
				}
			}
			tweens.RemoveAll(t => !t.active || t.owner != null);
		}

		internal static float EaseValue(Ease ease, float t)
		{
			const float c1 = 1.70158f, c2 = c1 * 1.525f, c3 = c1 + 1f;
			switch (ease)
			{
				case Ease.Linear: return t;
				case Ease.InQuart: return t * t * t * t;
				case Ease.InQuint: return t * t * t * t * t;
				case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - (float)Math.Pow(-2f * t + 2f, 3) / 2f;
				case Ease.InOutSine: return -((float)Math.Cos(Math.PI * t) - 1f) / 2f;
				case Ease.InOutCirc: return t < 0.5f ? (1f - (float)Math.Sqrt(1f - 4f * t * t)) / 2f : ((float)Math.Sqrt(1f - (float)Math.Pow(-2f * t + 2f, 2)) + 1f) / 2f;
				case Ease.OutCirc: return (float)Math.Sqrt(1f - (t - 1f) * (t - 1f));
				case Ease.OutExpo: return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10f * t);
				case Ease.InBack: return c3 * t * t * t - c1 * t * t;
				case Ease.OutBack: return 1f + c3 * (t - 1f) * (t - 1f) * (t - 1f) + c1 * (t - 1f) * (t - 1f);
				case Ease.InOutBack:
					return t < 0.5f ? 4f * t * t * ((c2 + 1f) * 2f * t - c2) / 2f
						: ((2f * t - 2f) * (2f * t - 2f) * ((c2 + 1f) * (2f * t - 2f) + c2) + 2f) / 2f;
				// Any ease not handled above falls back to OutQuad here, whereas DOTween computes
				// each of its eases by its own curve.
				default: return -t * (t - 2f); // OutQuad
			}
		}
	}

	public sealed class DOTweenInit
	{
		public DOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity)
		{
			DOTween.SetTweensCapacity(tweenersCapacity, sequencesCapacity);
			return this;
		}
	}

	// The hidden driver on a DontDestroyOnLoad object; DOTween makes it again if it was destroyed, and its tweens die with it.
	sealed class DOTweenComponent : MonoBehaviour
	{
		void Update() { DOTween.Step(Time.deltaTime, Time.unscaledDeltaTime); }

		void OnDestroy() { DOTween.Clear(); }
	}
}

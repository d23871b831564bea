// Stand-in for the DOTween tween engine's tween types (headless): Tween, Tweener, Sequence and their settings, advanced over the engine's frames.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
	/// <summary>
	/// Tweens handed to DOTween.Add on construction: Goto turns a time on a tween's timeline
	/// (delay, then loops, with Yoyo mirroring odd ones) into an eased value and fires OnComplete
	/// once, and a Sequence drives its children from its own time at their offsets.
	/// </summary>
	public delegate void TweenCallback();
	public enum Ease { Linear, OutQuad, InQuart, InQuint, InOutCubic, InOutSine, InOutCirc, OutCirc, OutExpo, InBack, OutBack, InOutBack }
	public enum LoopType { Restart, Yoyo }
	public enum LogBehaviour { Default, Verbose }

	public abstract class Tween
	{
		internal object target;
		internal float delay, duration, position;   // position: time since the tween began, delay included
		internal int loops = 1;                     // -1: forever
		internal LoopType loopType;
		internal Ease ease = Ease.OutQuad;
		internal bool isIndependentUpdate, autoKill = true, active = true, playing = true, started, completed;
		internal TweenCallback onComplete;
		internal Sequence owner;

		protected Tween() { DOTween.Add(this); }

		internal float FullDuration { get { return delay + duration * Math.Max(loops, 1); } }

		// Moves the tween to a time on its own timeline (delay included), applies the value and fires OnComplete once at the end.
		internal virtual void Goto(float pos)
		{
			if (!active || completed) return;
			position = pos;
			if (pos < delay) return;
			if (!started) { started = true; Startup(); }
			float local = pos - delay;
			bool end = loops >= 0 && local >= duration * Math.Max(loops, 1);
			int n = end ? Math.Max(loops, 1) - 1 : (duration > 0f ? (int)(local / duration) : 0);
			float f = end || duration <= 0f ? 1f : (local - n * duration) / duration;
			if (loopType == LoopType.Yoyo && n % 2 == 1) f = 1f - f;
			Evaluate(DOTween.EaseValue(ease, f));
			if (!end) return;
			completed = true;
			if (onComplete != null) onComplete();
			if (autoKill && owner == null) active = false;
		}

		internal virtual void Startup() { }
		internal abstract void Evaluate(float e);

		public void Play() { if (active) playing = true; }

		public void Kill(bool complete = false)
		{
			if (!active) return;
			if (complete) Goto(FullDuration);
			active = false;
		}
	}

	// A tween of one value: the start value is read when the tween begins (after its delay), then each frame sets start→end by the eased time.
	public class Tweener : Tween
	{
		readonly Func<Action<float>> startup;
		Action<float> apply;

		internal Tweener(object target, float duration, Func<Action<float>> startup) { this.target = target; this.duration = duration; this.startup = startup; }

		internal override void Startup() { apply = startup(); }
		internal override void Evaluate(float e) { apply(e); }
	}

	public sealed class Sequence : Tween
	{
		sealed class Item { public float at; public Tween tween; public TweenCallback callback; public bool fired; }
		readonly List<Item> items = new List<Item>();
		float lastStart;

		internal Sequence() { }

		Sequence Add(float at, Tween t, TweenCallback cb)
		{
			if (t != null) { t.owner = this; duration = Math.Max(duration, at + t.FullDuration); }
			items.Add(new Item { at = at, tween = t, callback = cb });
			return this;
		}

		public Sequence Append(Tween t) { lastStart = duration; return Add(duration, t, null); }
		public Sequence Join(Tween t) { return Add(lastStart, t, null); }
		public Sequence AppendCallback(TweenCallback callback) { return Add(duration, null, callback); }
		public Sequence AppendInterval(float interval) { duration += interval; return this; }

		/// <summary>
		/// Loops and ease set on a sequence are not applied in this stub: it runs its items once
		/// and completes, unlike DOTween, where a sequence loops and eases its timeline.
		/// </summary>
		internal override void Goto(float pos)
		{
			if (!active || completed) return;
			position = pos;
			if (pos < delay) return;
			float local = Math.Min(pos - delay, duration);
			foreach (Item i in items.ToArray())
			{
				if (!active) return;
				if (local < i.at) continue;
				if (i.tween != null) i.tween.Goto(local - i.at);
				else if (!i.fired) { i.fired = true; if (i.callback != null) i.callback(); }
			}
			if (pos - delay < duration) return;
			completed = true;
			if (onComplete != null) onComplete();
			if (autoKill) active = false;
		}

		internal override void Evaluate(float e) { }
	}

	public class TweenParams
	{
		internal int loops = 1;
		internal LoopType loopType;
		internal bool autoKill = true;

		public TweenParams SetLoops(int loops, LoopType loopType = LoopType.Restart) { this.loops = loops; this.loopType = loopType; return this; }
		public TweenParams SetAutoKill(bool autoKillOnCompletion = true) { autoKill = autoKillOnCompletion; return this; }
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
		public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween { t.loops = loops; t.loopType = loopType; return t; }
		public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
		public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.isIndependentUpdate = isIndependentUpdate; return t; }
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
		public static T SetAs<T>(this T t, TweenParams tweenParams) where T : Tween
		{
			t.loops = tweenParams.loops; t.loopType = tweenParams.loopType; t.autoKill = tweenParams.autoKill;
			return t;
		}
	}
}

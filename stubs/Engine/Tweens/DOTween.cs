// Stand-in for DOTween (DG.Tweening): the tweens the game starts, run over simulated time on
// EngineLoop.Tick. Tweens start on the frame they are created and read their start value then.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	public enum Ease { Linear, InQuad, OutQuad }

	public class Tween
	{
		internal UnityEngine.Object target;
		internal bool relative, started, done, needsActive;
		internal float duration, delay, time;
		internal int ease = 2, loop; // ease: 0 linear, 1 in, 2 out, 3 in-out quad; loop: 0 none, 1 restart, 2 ping-pong
		internal TweenCallback onComplete;
		internal Action<bool> begin;
		internal Action<float> apply;

		internal bool Dead => (object)target != null && (target == null || needsActive && !((GameObject)target).activeInHierarchy);
		internal virtual void Begin() => begin(relative);
		internal virtual void Set(float f) => apply(f);

		// Moves the tween to t seconds after its creation; true once it has finished.
		internal bool At(float t)
		{
			if (done) return true;
			if (t < delay) return false;
			t -= delay;
			if (!started) { started = true; Begin(); }
			if (loop == 0 && t >= duration - 1e-4f)
			{
				done = true;
				Set(1);
				onComplete?.Invoke();
				return true;
			}
			float f = duration > 0 ? t / duration : 1;
			if (loop > 0) { int c = (int)f; f -= c; if (loop == 2 && c % 2 == 1) f = 1 - f; }
			Set(ease == 1 ? f * f : ease == 2 ? f * (2 - f) : ease == 3 ? (f < .5f ? 2 * f * f : 1 - 2 * (1 - f) * (1 - f)) : f);
			return false;
		}

		public Tween SetEase(Ease e) { ease = (int)e; return this; }
		public Tween OnComplete(TweenCallback c) { onComplete = c; return this; }
		public Tween SetRelative() { relative = true; return this; }
		public Tween Play() => this;
	}

	public class Sequence : Tween
	{
		readonly List<(float at, Tween t)> items = new List<(float, Tween)>();
		float last;

		public Sequence() { ease = 0; }

		public Sequence Insert(float at, Tween t)
		{
			DOTween.running.Remove(t);
			items.Add((last = at, t));
			duration = Math.Max(duration, at + t.duration);
			return this;
		}
		public Sequence Append(Tween t) => Insert(duration, t);
		public Sequence Join(Tween t) => Insert(last, t);

		internal override void Begin() { }   // SetRelative has no effect on a sequence, as in DOTween
		internal override void Set(float f)
		{
			foreach (var i in items)
				if (!i.t.Dead) i.t.At(f * duration - i.at);
		}
	}

	public static class DOTween
	{
		internal static readonly List<Tween> running = new List<Tween>();

		static DOTween() { EngineLoop.Tick += dt => Run(running, dt); }

		internal static void Run(List<Tween> list, float dt)
		{
			foreach (var t in list.ToArray())
				if (list.Contains(t) && (t.Dead || t.At(t.time += dt))) list.Remove(t);
		}

		internal static Tween Add(Tween t) { running.Add(t); return t; }

		// A tween of a Vector3 (floats and Vector2s ride in it) from its value at start to end.
		internal static Tween V(UnityEngine.Object o, Func<Vector3> get, Action<Vector3> set, Vector3 end, float d)
		{
			Vector3 from = default, to = end;
			return Add(new Tween
			{
				target = o, duration = d,
				begin = rel => { from = get(); to = rel ? from + end : end; },
				apply = f => set(from + (to - from) * f)
			});
		}
		internal static Tween F(UnityEngine.Object o, Func<float> get, Action<float> set, float end, float d) =>
			V(o, () => new Vector3(get(), 0, 0), v => set(v.x), new Vector3(end, 0, 0), d);

		public static Tween To(Func<Vector2> getter, Action<Vector2> setter, Vector2 endValue, float duration) =>
			V(null, () => getter(), v => setter(v), endValue, duration);

		public static Sequence Sequence() => (Sequence)Add(new Sequence());

		public static void CompleteAll()
		{
			foreach (var t in running.ToArray())
			{
				running.Remove(t);
				if (!t.Dead) t.At(float.MaxValue);
			}
		}

		public static void Clear() => running.Clear();
	}

	public static class ShortcutExtensions
	{
		/// <summary>
		/// There is no complete argument, so killed tweens stop where they are, as DOTween's DOKill
		/// does with its default complete = false.
		/// </summary>
		public static int DOKill(this Component c) => DOTween.running.RemoveAll(t => t.target == c);
		public static Tween DOFade(this Graphic g, float end, float d) =>
			DOTween.F(g, () => g.color.a, a => { var c = g.color; c.a = a; g.color = c; }, end, d);
		public static Tween DOFade(this CanvasGroup g, float end, float d) =>
			DOTween.F(g, () => g.alpha, a => g.alpha = a, end, d);
		public static Tween DOLocalMoveX(this Transform t, float end, float d) =>
			DOTween.F(t, () => t.localPosition.x, x => { var p = t.localPosition; p.x = x; t.localPosition = p; }, end, d);
		public static Tween DOLocalMoveY(this Transform t, float end, float d) =>
			DOTween.F(t, () => t.localPosition.y, y => { var p = t.localPosition; p.y = y; t.localPosition = p; }, end, d);
		public static Tween DOScale(this Transform t, Vector3 end, float d) =>
			DOTween.V(t, () => t.localScale, s => t.localScale = s, end, d);
		public static Tween DOScale(this Transform t, float end, float d) => t.DOScale(Vector3.one * end, d);
		public static Tween DOAnchorPosX(this RectTransform t, float end, float d) =>
			DOTween.F(t, () => t.anchoredPosition.x, x => { var p = t.anchoredPosition; p.x = x; t.anchoredPosition = p; }, end, d);
		public static Tween DOAnchorPosY(this RectTransform t, float end, float d) =>
			DOTween.F(t, () => t.anchoredPosition.y, y => { var p = t.anchoredPosition; p.y = y; t.anchoredPosition = p; }, end, d);
	}
}

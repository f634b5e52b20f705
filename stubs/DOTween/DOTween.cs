// Stand-in for DOTween's entry points and extension methods (DG.Tweening): tween creation, settings and control.
using System;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	/// <summary>
	/// Only Fast exists in this stub. DOTween also has FastBeyond360, WorldAxisAdd and
	/// LocalAxisAdd.
	/// </summary>
	public enum RotateMode
	{
		Fast
	}

	public static class DOTween
	{
		public static TweenerCore<float> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
		{
			return TweenManager.Add(new TweenerCore<float>(getter, setter, endValue, duration, Lerps.Float, (a, b) => a + b));
		}

		public static TweenerCore<Vector2> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
		{
			return TweenManager.Add(new TweenerCore<Vector2>(getter, setter, endValue, duration, Lerps.Vec2, (a, b) => a + b));
		}

		public static TweenerCore<Vector3> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
		{
			return TweenManager.Add(new TweenerCore<Vector3>(getter, setter, endValue, duration, Lerps.Vec3, (a, b) => a + b));
		}

		public static TweenerCore<Color> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
		{
			return TweenManager.Add(new TweenerCore<Color>(getter, setter, endValue, duration, Lerps.Col, (a, b) => a + b));
		}
	}

	public static class DOVirtual
	{
		public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
		{
			float value = from;
			return DOTween.To(() => value, x =>
			{
				value = x;
				onVirtualUpdate?.Invoke(x);
			}, to, duration);
		}

		public static float EasedValue(float from, float to, float lifetimePercentage, Ease easeType)
		{
			return Lerps.Float(from, to, EaseManager.Evaluate(easeType, lifetimePercentage));
		}

		public static Vector2 EasedValue(Vector2 from, Vector2 to, float lifetimePercentage, Ease easeType)
		{
			return Lerps.Vec2(from, to, EaseManager.Evaluate(easeType, lifetimePercentage));
		}

		public static Vector3 EasedValue(Vector3 from, Vector3 to, float lifetimePercentage, Ease easeType)
		{
			return Lerps.Vec3(from, to, EaseManager.Evaluate(easeType, lifetimePercentage));
		}
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween
		{
			t.ease = ease;
			return t;
		}

		public static T SetDelay<T>(this T t, float delay) where T : Tween
		{
			t.delay = Math.Max(0f, delay);
			if (t.fullPosition <= 0f)
			{
				t.delayLeft = t.delay;
			}
			return t;
		}

		public static T SetLoops<T>(this T t, int loops) where T : Tween
		{
			t.loops = loops == 0 ? 1 : Math.Max(-1, loops);
			return t;
		}

		public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
		{
			t.loopType = loopType;
			return t.SetLoops(loops);
		}

		/// <summary>True: the tween runs on unscaled time (Time.unscaledDeltaTime).</summary>
		public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
		{
			t.unscaled = isIndependentUpdate;
			return t;
		}

		public static T SetTarget<T>(this T t, object target) where T : Tween
		{
			t.target = target;
			return t;
		}

		public static T SetId<T>(this T t, object id) where T : Tween
		{
			t.id = id;
			return t;
		}

		public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween
		{
			t.autoKill = autoKillOnCompletion;
			return t;
		}

		public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween
		{
			t.isRelative = isRelative;
			return t;
		}

		public static TweenerCore<TV> From<TV>(this TweenerCore<TV> t, bool isRelative = false)
		{
			t.SetFrom(isRelative);
			return t;
		}

		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
		{
			t.onComplete = action;
			return t;
		}
	}

	public static class TweenExtensions
	{
		public static bool IsActive(this Tween t) => t != null && t.active;

		public static void Kill(this Tween t, bool complete = false)
		{
			if (t == null || !t.active)
			{
				return;
			}
			if (complete)
			{
				t.Complete();
			}
			Tween.KillNow(t);
		}

		public static void Complete(this Tween t)
		{
			if (t == null || !t.active || t.loops < 0)
			{
				return;
			}
			t.backwards = false;
			t.delayLeft = 0f;
			t.Goto(t.TotalDuration, true);
		}

		public static T Play<T>(this T t) where T : Tween
		{
			if (t != null && t.active && !t.playing)
			{
				t.playing = true;
			}
			return t;
		}

		public static T Pause<T>(this T t) where T : Tween
		{
			if (t != null && t.active && t.playing)
			{
				t.playing = false;
			}
			return t;
		}

		public static void Restart(this Tween t, bool includeDelay = true, float changeDelayTo = -1f)
		{
			if (t == null || !t.active)
			{
				return;
			}
			if (changeDelayTo >= 0f)
			{
				t.delay = changeDelayTo;
			}
			t.DoRewind(includeDelay);
			t.playing = true;
		}

		public static void PlayForward(this Tween t)
		{
			if (t == null || !t.active)
			{
				return;
			}
			t.backwards = false;
			t.Play();
		}

		public static void PlayBackwards(this Tween t)
		{
			if (t == null || !t.active)
			{
				return;
			}
			t.backwards = true;
			t.Play();
		}
	}

	public static class ShortcutExtensions
	{
		public static TweenerCore<Vector3> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			// The snapping argument is ignored here, unlike DOTween, which rounds the tweened
			// values to whole numbers when it is true.
			return DOTween.To(() => target.position, x => target.position = x, endValue, duration).SetTarget(target);
		}

		public static TweenerCore<Vector3> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			// snapping is ignored here too, unlike DOTween.
			return DOTween.To(() => target.localPosition, x => target.localPosition = x, endValue, duration).SetTarget(target);
		}

		public static TweenerCore<Vector3> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			// This stub tweens the Euler angles, and each axis takes its own shortest turn.
			// DOTween instead tweens the rotation as a quaternion.
			TweenerCore<Vector3> tween = DOTween.To(() => target.eulerAngles, x => target.eulerAngles = x, endValue, duration).SetTarget(target);
			if (mode == RotateMode.Fast)
			{
				tween.adjustEnd = Lerps.ShortestEuler;
			}
			return tween;
		}

		public static TweenerCore<Vector3> DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			TweenerCore<Vector3> tween = DOTween.To(() => target.localEulerAngles, x => target.localEulerAngles = x, endValue, duration).SetTarget(target);
			if (mode == RotateMode.Fast)
			{
				tween.adjustEnd = Lerps.ShortestEuler;
			}
			return tween;
		}

		/// <summary>Turns the transform to face a world position, by the shortest way.</summary>
		public static TweenerCore<Vector3> DOLookAt(this Transform target, Vector3 towards, float duration)
		{
			TweenerCore<Vector3> tween = DOTween.To(() => target.eulerAngles, x => target.eulerAngles = x, Vector3.zero, duration).SetTarget(target);
			tween.adjustEnd = (start, end) =>
			{
				Vector3 direction = towards - target.position;
				return direction.sqrMagnitude < 1e-10f ? start : Lerps.ShortestEuler(start, Quaternion.LookRotation(direction).eulerAngles);
			};
			return tween;
		}

		public static TweenerCore<Vector3> DOScale(this Transform target, Vector3 endValue, float duration)
		{
			return DOTween.To(() => target.localScale, x => target.localScale = x, endValue, duration).SetTarget(target);
		}

		public static TweenerCore<Vector3> DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
		{
			return Lerps.Punch(() => target.localPosition, x => target.localPosition = x, punch, duration, vibrato, elasticity).SetTarget(target);
		}

		public static TweenerCore<Vector3> DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
		{
			return Lerps.Punch(() => target.localEulerAngles, x => target.localEulerAngles = x, punch, duration, vibrato, elasticity).SetTarget(target);
		}

		public static TweenerCore<Vector3> DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
		{
			return Lerps.Punch(() => target.localScale, x => target.localScale = x, punch, duration, vibrato, elasticity).SetTarget(target);
		}

		public static TweenerCore<Vector3> DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10)
		{
			// vibrato is ignored and each update picks a fresh random offset. DOTween uses vibrato
			// to set how much the shake vibrates, and its shake also takes randomness and fade-out
			// arguments.
			return Lerps.Shake(() => target.localPosition, x => target.localPosition = x, strength, duration).SetTarget(target);
		}

		public static TweenerCore<Vector3> DOShakeRotation(this Transform target, float duration, Vector3 strength, int vibrato = 10)
		{
			// vibrato is ignored here as well, unlike DOTween.
			return Lerps.Shake(() => target.localEulerAngles, x => target.localEulerAngles = x, strength, duration).SetTarget(target);
		}

		public static TweenerCore<Vector3> DOShakeScale(this Transform target, float duration, Vector3 strength, int vibrato = 10)
		{
			// vibrato is ignored here as well, unlike DOTween.
			return Lerps.Shake(() => target.localScale, x => target.localScale = x, strength, duration).SetTarget(target);
		}

		public static TweenerCore<Vector2> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
		{
			// snapping is ignored here too, unlike DOTween.
			return DOTween.To(() => target.anchoredPosition, x => target.anchoredPosition = x, endValue, duration).SetTarget(target);
		}

		public static TweenerCore<float> DOFade(this CanvasGroup target, float endValue, float duration)
		{
			return DOTween.To(() => target.alpha, x => target.alpha = x, endValue, duration).SetTarget(target);
		}

		public static TweenerCore<float> DOFade(this Graphic target, float endValue, float duration)
		{
			return DOTween.To(() => target.color.a, x =>
			{
				Color color = target.color;
				color.a = x;
				target.color = color;
			}, endValue, duration).SetTarget(target);
		}

		public static TweenerCore<Color> DOColor(this Graphic target, Color endValue, float duration)
		{
			return DOTween.To(() => target.color, x => target.color = x, endValue, duration).SetTarget(target);
		}
	}

	internal static class Lerps
	{
		private static readonly System.Random ShakeRandom = new System.Random();

		internal static float Float(float a, float b, float t) => a + (b - a) * t;

		internal static Vector2 Vec2(Vector2 a, Vector2 b, float t) => new Vector2(Float(a.x, b.x, t), Float(a.y, b.y, t));

		internal static Vector3 Vec3(Vector3 a, Vector3 b, float t) => new Vector3(Float(a.x, b.x, t), Float(a.y, b.y, t), Float(a.z, b.z, t));

		internal static Color Col(Color a, Color b, float t) => new Color(Float(a.r, b.r, t), Float(a.g, b.g, t), Float(a.b, b.b, t), Float(a.a, b.a, t));

		/// <summary>The end angles moved by whole turns so each axis turns by at most 180 degrees.</summary>
		internal static Vector3 ShortestEuler(Vector3 start, Vector3 end)
		{
			return new Vector3(start.x + DeltaAngle(start.x, end.x), start.y + DeltaAngle(start.y, end.y), start.z + DeltaAngle(start.z, end.z));
		}

		private static float DeltaAngle(float from, float to)
		{
			float delta = (to - from) % 360f;
			if (delta > 180f)
			{
				delta -= 360f;
			}
			else if (delta < -180f)
			{
				delta += 360f;
			}
			return delta;
		}

		/// <summary>Swings about the start value by the punch, damped to nothing at the end; swings back are scaled by elasticity.</summary>
		internal static TweenerCore<Vector3> Punch(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 punch, float duration, int vibrato, float elasticity)
		{
			TweenerCore<Vector3> tween = DOTween.To(getter, setter, punch, duration).SetEase(Ease.Linear);
			return tween.SetLerp((start, end, t) =>
			{
				if (t >= 1f)
				{
					return start;
				}
				float wave = (float)Math.Sin(t * Math.PI * Math.Max(1, vibrato));
				if (wave < 0f)
				{
					wave *= Mathf.Clamp01(elasticity);
				}
				return start + end * (wave * (1f - t));
			});
		}

		/// <summary>Random offsets about the start value within the strength, fading to nothing at the end.</summary>
		internal static TweenerCore<Vector3> Shake(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 strength, float duration)
		{
			TweenerCore<Vector3> tween = DOTween.To(getter, setter, strength, duration).SetEase(Ease.Linear);
			return tween.SetLerp((start, end, t) =>
			{
				if (t >= 1f)
				{
					return start;
				}
				float fade = 1f - t;
				return start + new Vector3(Next() * end.x, Next() * end.y, Next() * end.z) * fade;
			});
		}

		private static float Next() => (float)(ShakeRandom.NextDouble() * 2.0 - 1.0);
	}
}

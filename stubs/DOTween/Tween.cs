// Stand-in for DOTween's tweens (DG.Tweening): Tween, Tweener, Sequence, really advanced by the host loop's time.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public abstract class Tween
	{
		public float timeScale = 1f;
		public object id;
		public object target;
		public TweenCallback onUpdate;
		public TweenCallback onComplete;
		public TweenCallback onKill;

		internal float duration;
		internal float delay;
		internal int loops = 1;
		internal LoopType loopType = LoopType.Restart;
		internal Ease ease = Ease.OutQuad;
		internal bool autoKill = true;
		internal bool unscaled;
		internal GameObject link;
		internal bool active = true;
		internal bool playing = true;
		internal bool backwards;
		internal bool started;
		internal bool complete;
		internal bool inSequence;
		internal bool isRelative;
		internal float fullPosition;
		internal float delayLeft;

		internal float TotalDuration => loops < 0 ? float.PositiveInfinity : duration * loops;

		/// <summary>Reads the start values the first time the tween runs.</summary>
		internal abstract void Startup();

		/// <summary>Shows the tween at t (0..1 of one loop, after yoyo); loop counts the completed loops for incremental loops.</summary>
		internal abstract void Apply(float t, int loop);

		internal virtual void OnRestart()
		{
		}

		/// <summary>One step of the host loop for a tween that plays on its own.</summary>
		internal void Advance(float deltaTime)
		{
			if (!active || !playing)
			{
				return;
			}
			deltaTime *= timeScale;
			if (delayLeft > 0f)
			{
				delayLeft -= deltaTime;
				if (delayLeft > 0f)
				{
					return;
				}
				deltaTime = -delayLeft;
				delayLeft = 0f;
			}
			Goto(fullPosition + (backwards ? -deltaTime : deltaTime), true);
		}

		/// <summary>Moves to a position on the whole timeline (all loops), applying the value and raising the events.</summary>
		internal void Goto(float position, bool events)
		{
			if (!active)
			{
				return;
			}
			if (!started)
			{
				started = true;
				Startup();
			}
			float total = TotalDuration;
			bool atEnd = position >= total;
			bool atStart = position <= 0f;
			position = atEnd ? total : Math.Max(0f, position);
			fullPosition = position;
			int loop;
			float local;
			if (duration <= 0f)
			{
				loop = Math.Max(loops, 1) - 1;
				local = 1f;
			}
			else
			{
				loop = (int)Math.Min(position / duration, int.MaxValue - 1);
				local = (position - loop * duration) / duration;
				if (atEnd && loops > 0)
				{
					loop = loops - 1;
					local = 1f;
				}
			}
			float t = loopType == LoopType.Yoyo && loop % 2 == 1 ? 1f - local : local;
			try
			{
				Apply(t, loopType == LoopType.Incremental ? loop : 0);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				KillNow(this);
				return;
			}
			if (!events)
			{
				return;
			}
			onUpdate?.Invoke();
			if (!atEnd)
			{
				complete = false;
			}
			if (atEnd && !backwards && !complete)
			{
				complete = true;
				if (!inSequence)
				{
					playing = false;
				}
				onComplete?.Invoke();
				if (autoKill && !inSequence)
				{
					KillNow(this);
				}
			}
			else if (atStart && backwards && playing && !inSequence)
			{
				playing = false;
			}
		}

		internal static void KillNow(Tween tween)
		{
			if (!tween.active)
			{
				return;
			}
			tween.active = false;
			tween.playing = false;
			tween.onKill?.Invoke();
		}

		internal void DoRewind(bool includeDelay)
		{
			backwards = false;
			complete = false;
			delayLeft = includeDelay ? delay : 0f;
			OnRestart();
			if (started)
			{
				Goto(0f, false);
			}
		}
	}

	public abstract class Tweener : Tween
	{
	}
}

namespace DG.Tweening.Core
{
	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T value);

	/// <summary>A tween of one value from its start to an end value, read and written through a getter and a setter.</summary>
	public sealed class TweenerCore<T> : Tweener
	{
		private readonly DOGetter<T> getter;
		private readonly DOSetter<T> setter;
		private Func<T, T, float, T> lerp;
		private readonly Func<T, T, T> add;
		internal Func<T, T, T> adjustEnd;
		internal T startValue;
		internal T endValue;
		internal bool isFrom;

		internal TweenerCore(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp, Func<T, T, T> add)
		{
			this.getter = getter;
			this.setter = setter;
			this.endValue = endValue;
			this.duration = Math.Max(0f, duration);
			this.lerp = lerp;
			this.add = add;
		}

		internal TweenerCore<T> SetLerp(Func<T, T, float, T> newLerp)
		{
			lerp = newLerp;
			return this;
		}

		internal override void Startup()
		{
			startValue = getter();
			if (isRelative && add != null)
			{
				endValue = add(startValue, endValue);
			}
			if (adjustEnd != null)
			{
				endValue = adjustEnd(startValue, endValue);
			}
		}

		/// <summary>Swaps the ends: the tween runs from the given value to the current one, which it shows at once.</summary>
		internal void SetFrom(bool relative)
		{
			T current = getter();
			T from = relative && add != null ? add(current, endValue) : endValue;
			startValue = from;
			endValue = current;
			isFrom = true;
			started = true;
			setter(from);
		}

		internal override void Apply(float t, int loop)
		{
			setter(lerp(startValue, endValue, EaseManager.Evaluate(ease, t) + loop));
		}
	}

	/// <summary>The hidden behaviour that advances every live tween each frame of the host loop.</summary>
	[AddComponentMenu("")]
	public sealed class DOTweenComponent : MonoBehaviour
	{
		private void Update()
		{
			TweenManager.Update(Time.deltaTime, Time.unscaledDeltaTime);
		}
	}

	internal static class TweenManager
	{
		private static readonly List<Tween> Tweens = new List<Tween>();
		private static DOTweenComponent runner;

		internal static T Add<T>(T tween) where T : Tween
		{
			if (runner == null)
			{
				// No runner: the first tween, or the host was reset (all objects destroyed); old tweens go with it.
				Tweens.Clear();
				GameObject host = new GameObject("[DOTween]");
				runner = host.AddComponent<DOTweenComponent>();
				UnityEngine.Object.DontDestroyOnLoad(host);
			}
			tween.delayLeft = tween.delay;
			Tweens.Add(tween);
			return tween;
		}

		internal static void Update(float deltaTime, float unscaledDeltaTime)
		{
			foreach (Tween tween in Tweens.ToArray())
			{
				if (tween.active && IsGone(tween))
				{
					Tween.KillNow(tween);
				}
				if (tween.active)
				{
					tween.Advance(tween.unscaled ? unscaledDeltaTime : deltaTime);
				}
			}
			Tweens.RemoveAll(tween => !tween.active);
		}

		private static bool IsGone(Tween tween)
		{
			if (!ReferenceEquals(tween.link, null) && tween.link == null)
			{
				return true;
			}
			return tween.target is UnityEngine.Object unityObject && unityObject == null;
		}
	}
}

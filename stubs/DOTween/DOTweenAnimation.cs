// Stand-in for DOTween Pro's DOTweenAnimation component (DG.Tweening): builds one tween from its serialized fields.
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DG.Tweening
{
	public class DOTweenAnimation : MonoBehaviour
	{
		public enum AnimationType
		{
			None,
			Move,
			LocalMove,
			Rotate,
			LocalRotate,
			Scale,
			Color,
			Fade,
			PunchPosition,
			PunchRotation,
			PunchScale,
			ShakePosition,
			ShakeRotation,
			ShakeScale
		}

		public AnimationType animationType;
		/// <summary>The component tweened; none: this object's transform, CanvasGroup or Graphic as the type needs.</summary>
		public Component target;
		public float duration = 1f;
		public float delay;
		public Ease easeType = Ease.OutQuad;
		public int loops = 1;
		public LoopType loopType = LoopType.Restart;
		public string id = string.Empty;
		public bool isRelative;
		public bool isFrom;
		public bool isIndependentUpdate;
		public bool autoGenerate = true;
		public bool autoPlay = true;
		public bool isActive = true;
		public float endValueFloat;
		public Vector3 endValueV3;
		public Color endValueColor = new Color(1f, 1f, 1f, 1f);
		/// <summary>Punch and shake vibrato.</summary>
		public int optionalInt0 = 10;
		/// <summary>Punch elasticity.</summary>
		public float optionalFloat0 = 1f;
		public UnityEvent onComplete = new UnityEvent();

		[System.NonSerialized]
		public Tween tween;

		private void Awake()
		{
			if (isActive && autoGenerate)
			{
				CreateTween(false, autoPlay);
			}
		}

		private void OnDestroy()
		{
			if (tween.IsActive())
			{
				tween.Kill();
			}
			tween = null;
		}

		public void CreateTween(bool regenerateIfExists = false, bool andPlay = true)
		{
			if (tween.IsActive())
			{
				if (!regenerateIfExists)
				{
					return;
				}
				tween.Kill();
			}
			tween = Build();
			if (tween == null)
			{
				return;
			}
			// Auto-kill is always turned off here, unlike DOTween Pro's component, which has an
			// autoKill setting that is on by default.
			tween.SetDelay(delay).SetLoops(loops, loopType).SetEase(easeType).SetAutoKill(false).SetUpdate(isIndependentUpdate)
				.SetId(string.IsNullOrEmpty(id) ? null : id).OnComplete(() => onComplete?.Invoke());
			if (!andPlay)
			{
				tween.Pause();
			}
		}

		/// <summary>Plays the tween again from its start values. The tween is never auto-killed, so it can always be replayed.</summary>
		public void DORestart()
		{
			if (!tween.IsActive())
			{
				CreateTween(true, false);
			}
			tween.Restart();
		}

		private Tween Build()
		{
			Transform targetTransform = target != null ? target.transform : transform;
			switch (animationType)
			{
				case AnimationType.Move:
					if (targetTransform is RectTransform rect)
					{
						return Setup(rect.DOAnchorPos(endValueV3, duration));
					}
					return Setup(targetTransform.DOMove(endValueV3, duration));
				case AnimationType.LocalMove:
					return Setup(targetTransform.DOLocalMove(endValueV3, duration));
				case AnimationType.Rotate:
					return Setup(targetTransform.DORotate(endValueV3, duration));
				case AnimationType.LocalRotate:
					return Setup(targetTransform.DOLocalRotate(endValueV3, duration));
				case AnimationType.Scale:
					return Setup(targetTransform.DOScale(endValueV3, duration));
				case AnimationType.Color:
				{
					Graphic graphic = targetTransform.GetComponent<Graphic>();
					return graphic != null ? Setup(graphic.DOColor(endValueColor, duration)) : Missing();
				}
				case AnimationType.Fade:
				{
					CanvasGroup group = targetTransform.GetComponent<CanvasGroup>();
					if (group != null)
					{
						return Setup(group.DOFade(endValueFloat, duration));
					}
					Graphic graphic = targetTransform.GetComponent<Graphic>();
					return graphic != null ? Setup(graphic.DOFade(endValueFloat, duration)) : Missing();
				}
				case AnimationType.PunchPosition:
					return targetTransform.DOPunchPosition(endValueV3, duration, optionalInt0, optionalFloat0);
				case AnimationType.PunchRotation:
					return targetTransform.DOPunchRotation(endValueV3, duration, optionalInt0, optionalFloat0);
				case AnimationType.PunchScale:
					return targetTransform.DOPunchScale(endValueV3, duration, optionalInt0, optionalFloat0);
				case AnimationType.ShakePosition:
					return targetTransform.DOShakePosition(duration, endValueV3, optionalInt0);
				case AnimationType.ShakeRotation:
					return targetTransform.DOShakeRotation(duration, endValueV3, optionalInt0);
				case AnimationType.ShakeScale:
					return targetTransform.DOShakeScale(duration, endValueV3, optionalInt0);
				case AnimationType.None:
					return null;
				default:
					return Missing();
			}
		}

		private Tween Setup<T>(TweenerCore<T> core)
		{
			core.SetRelative(isRelative);
			if (isFrom)
			{
				core.From(isRelative);
			}
			return core;
		}

		private Tween Missing()
		{
			Debug.LogWarning($"DOTweenAnimation on {name}: nothing to tween for {animationType}.");
			return null;
		}
	}
}

/*
 * Flips through an animation's sprites at a fixed interval and shows each on the object's
 * SpriteRenderer, UI Image, or both. Awake builds a case-insensitive key table from the inspector
 * clips and may start the default animation. Update advances a timer and steps the frame index.
 * When the index leaves the array, the current animation's end behavior decides what happens next.
 * Play resets the timer, index and direction, and transition flags set from outside gate the
 * conditional state change.
 */
using System;
using System.Collections.Generic;
using LMirman.Utilities.UI;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;

namespace ObraNex.ENA4.Rendering
{
	[AddComponentMenu("ENA/Sprite Animator")]
	public class SpriteAnimator : MonoBehaviour
	{
		public enum AnimationEndBehavior
		{
			PlayDefault,
			Restart,
			PingPong,
			PingPongFast,
			HoldLastFrame,
			Destroy,
			Stop,
			GoToNewState,
			GoToNewStateConditional
		}

		[Serializable]
		public class Animation
		{
			[SerializeField, Tooltip("Once this animation passes the final sprite should it start again? If not plays the default animation.")]
			private AnimationEndBehavior endBehavior;

			/// <summary>
			/// GoToNewState is also true for the conditional behavior, so the target state field is
			/// shown for both behaviors.
			/// </summary>
			[ShowIf(nameof(GoToNewState)), SerializeField, AllowNesting]
			private string nextState = string.Empty;

			[ShowIf(nameof(GoToNewStateConditional)), SerializeField, AllowNesting]
			private string nextStateCondition = string.Empty;

			public string NextState => nextState;
			public string NextStateCondition => nextStateCondition;
			public AnimationEndBehavior EndBehavior => endBehavior;

			[Range(0.01f, 2f)]
			[SerializeField]
			private float frameInterval = 0.1f;

			[SerializeField]
			private Sprite[] sprites = new Sprite[1];
			public Sprite[] Sprites => sprites;

			private bool GoToNewState => endBehavior == AnimationEndBehavior.GoToNewState || endBehavior == AnimationEndBehavior.GoToNewStateConditional;
			private bool GoToNewStateConditional => endBehavior == AnimationEndBehavior.GoToNewStateConditional;

			/// <summary>
			/// Time for one pass through the sprites; for example, 0.1 seconds times 8 sprites
			/// gives 0.8.
			/// </summary>
			public float Duration => FrameInterval * sprites.Length;
			public float FrameInterval => Mathf.Max(0.01f, frameInterval);
		}
		
		[Serializable]
		public class SAnimationClip
		{
			public string key;
			public Animation animation;
		}

		[Tooltip("If the timer should be active on awake.")]
		[SerializeField]
		private bool playOnAwake = true;
		[Tooltip("If the animator should play the default animation on start")]
		[SerializeField]
		private bool playDefaultOnAwake = true;
		[Tooltip("If the timer should scale base on Time.timeScale")]
		[SerializeField]
		private bool useUnscaledDelta;
		[Tooltip("The sprite animation to play when no other animation is active. Will loop regardless of the looping value.")]
		[SerializeField]
		private Animation defaultAnimation = new Animation();
		[Tooltip("Animation clips that can be activated by other scripts. Initialized on start - modifying in playmode will do nothing.")]
		[SerializeField]
		private SAnimationClip[] animationClips = System.Array.Empty<SAnimationClip>();

		/// <summary>
		/// Load can add or replace entries after Awake, which the inspector array cannot do.
		/// </summary>
		public Dictionary<string, Animation> Lookup { get; } = new Dictionary<string, Animation>(StringComparer.OrdinalIgnoreCase);

		private SpriteRenderer spriteRenderer;
		private Image image;
		private AspectRatioCalculator contentFitter;

		private Animation current;
		
		private readonly Dictionary<string, bool> transitionFlags = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

		private float timer;
		private int index;
		private int increment = 1;

		/// <summary>
		/// Multiplies the delta added to the timer: 2 plays twice as fast, and 0 freezes on the
		/// current frame.
		/// </summary>
		public float PlaybackSpeed { get; set; } = 1f;
		
		public Animation Current => current;
		public Animation Default => defaultAnimation;
		public bool IsPlaying { get; set; }

		private void Awake()
		{
			foreach (var clip in animationClips)
			{
				if (Lookup.ContainsKey(clip.key) == false)
				{
					Lookup.Add(clip.key, clip.animation);
				}
				else
				{
					Debug.LogError("Duplicate animation key found in "+gameObject.name+": "+clip.key, this);
				}
			}
			
			image = GetComponent<Image>();
			spriteRenderer = GetComponent<SpriteRenderer>();
			contentFitter = GetComponent<AspectRatioCalculator>();
			IsPlaying = playOnAwake;
			if (current == null && playDefaultOnAwake)
			{
				Play(defaultAnimation);
			}
		}

		private void Update()
		{
			if (IsPlaying)
			{
				// Unscaled delta is capped at 0.1 seconds so that a long hitch cannot skip many
				// frames at once; scaled delta has no cap.
				timer += (useUnscaledDelta ? Mathf.Min(Time.unscaledDeltaTime, 0.1f) : Time.deltaTime) * PlaybackSpeed;
			}

			if (current != null)
			{
				// For example, a 0.35 timer with a 0.1 interval steps three times and keeps 0.05.
				while (timer > current.FrameInterval)
				{
					timer -= current.FrameInterval;
					index += increment;
					if (index >= current.Sprites.Length || index < 0)
					{
						switch (current.EndBehavior)
						{
							case AnimationEndBehavior.Restart:
								index = 0;
								break;

							case AnimationEndBehavior.PlayDefault:
								Play(defaultAnimation);
								break;

							case AnimationEndBehavior.PingPong:
								increment *= -1;
								index += increment;
								break;

							case AnimationEndBehavior.PingPongFast:
								increment *= -1;
								index += increment * 2;
								break;

							// Steps back to the last valid index. The timer keeps running, so this
							// repeats every interval and the frame stays put.
							case AnimationEndBehavior.HoldLastFrame:
								index = index - increment;
								break;

							case AnimationEndBehavior.Destroy:
								// Destroy takes effect at the end of the frame, so the last sprite
								// is still set this frame.
								index = index - increment;
								Destroy(gameObject);
								break;

							case AnimationEndBehavior.Stop:
								Stop();
								// Stop clears current, so the loop must return rather than read
								// current again.
								return;
							
							case AnimationEndBehavior.GoToNewState:
								Play(current.NextState);
								break;
							
							case AnimationEndBehavior.GoToNewStateConditional:
								// An empty or whitespace condition always passes; otherwise the
								// flag must be true. Until it is, the last frame is held and
								// checked again every interval.
								if (string.IsNullOrWhiteSpace(current.NextStateCondition) || 
								    (transitionFlags.ContainsKey(current.NextStateCondition) && transitionFlags[current.NextStateCondition]))
								{
									Play(current.NextState);
								}
								else
								{
									index -= increment;
								}
								break;
						}
					}

					SetSprite(current.Sprites[index]);
				}
			}
		}

		public void Play(string key)
		{
			if (Lookup.TryGetValue(key, out var animation))
			{
				Play(animation);
			}
		}

		public void Play(Animation animation)
		{
			current = animation;
			timer = 0f;
			index = 0;
			increment = 1;
			// Shows the first sprite at once instead of waiting one interval.
			SetSprite(animation.Sprites[0]);
		}

		/// <summary>
		/// With no sprite given, the renderer and image are cleared to null.
		/// </summary>
		public void Stop(Sprite sprite = null)
		{
			current = null;
			SetSprite(sprite);
		}

		private void SetSprite(Sprite sprite)
		{
			if (spriteRenderer)
			{
				spriteRenderer.sprite = sprite;
			}
		
			if (image)
			{
				image.sprite = sprite;
			}
			
			if (contentFitter)
			{
				contentFitter.RecalculateAspect();
			}
		}
		
		public void Load(string key, Animation animation)
		{
			Lookup[key] = animation;
		}

		public void PlayDefault()
		{
			Play(defaultAnimation);
		}
		
		/// <summary>
		/// Flags stay set until changed, and the conditional end behavior reads them each time the
		/// animation reaches its end.
		/// </summary>
		public void SetTransitionFlag(string flag, bool value = true)
		{
			transitionFlags[flag] = value;
		}
	}
}

/*
 * Plays keyed, frame-by-frame animations of blend shape weights on the object's
 * SkinnedMeshRenderer. Start builds a case-insensitive table from the inspector clips and plays
 * the clip keyed "default" if there is one. Each clip is wrapped in an ActiveAnimation that holds
 * its own timer, frame index and direction. Every active clip advances in Update, so several can
 * run at once and overwrite each other's weights. PlayAnimation and StopAnimation look clips up in
 * that table, so they need Start to have run first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ObraNex.ENA4.Rendering
{
	[DisallowMultipleComponent]
	[AddComponentMenu("ENA/Shape Key Animator")]
	public class ShapeKeyAnimator : MonoBehaviour
	{
		/// <summary>
		/// Keys compare ignoring case, so "Blink" and "blink" count as duplicates.
		/// </summary>
		private readonly Dictionary<string, ActiveAnimation> animations = new Dictionary<string, ActiveAnimation>(StringComparer.OrdinalIgnoreCase);
		private SkinnedMeshRenderer renderer;

		[Tooltip("If the timer uses unscaledDeltaTime instead of deltaTime.")]
		[SerializeField]

		private bool useUnscaledTime;
		[Tooltip("Animation clips that can be activated by other scripts. Initialized on start - modifying in playmode will do nothing.")]
		public List<SAnimationClip> animationClips;

		/// <summary>
		/// When false, all clips' timers pause without their frames being reset.
		/// </summary>
		public bool IsPlaying { get; set; } = true;

		private void Start()
		{
			animations.Clear();
			foreach (var clip in animationClips)
			{
				// Only the first clip with a given key is kept; later clips with that key are
				// logged and ignored.
				if (animations.ContainsKey(clip.key) == false)
				{
					animations.Add(clip.key, new ActiveAnimation(clip.animation));
				}
				else
				{
					Debug.LogError("Duplicate animation key found in "+gameObject.name+": "+clip.key, this);
				}
			}

			renderer = GetComponent<SkinnedMeshRenderer>();
		
			if (animations.TryGetValue("default", out var aa))
			{
				aa.Play(renderer);
			}
		}

		private void Update()
		{
			if (IsPlaying)
			{
				foreach (var animation in animations.Values)
				{
					animation.Update(renderer, useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
				}
			}
		}

		public void PlayAnimation(string key)
		{
			if (animations.TryGetValue(key, out ActiveAnimation animation))
			{
				animation.Play(renderer);
			}
			else
			{
				Debug.LogError("No shape key animation found: "+key);
			}
		}

		public void StopAnimation(string key)
		{
			if (animations.TryGetValue(key, out ActiveAnimation animation))
			{
				animation.Stop(renderer);
			}
		}

		private class ActiveAnimation
		{
			public readonly Animation animation;

			public bool isActive;
			public float timer;
			public int index;
			public int increment = 1;

			public ActiveAnimation(Animation animation)
			{
				this.animation = animation;
				// A playOnStart clip is active at once, but its first frame is not applied;
				// weights first change when the timer passes one interval.
				isActive = animation.playOnStart;
			}

			public void Play(SkinnedMeshRenderer renderer)
			{
				isActive = true;
				increment = 1;
				index = 0;
				timer = 0;
				
				// The first frame is applied immediately, so the frame list must hold at least one
				// entry.
				foreach (var state in animation.frames[index].states)
				{
					renderer.SetBlendShapeWeight(state.index, state.value);
				}
			}
			
			public void Stop(SkinnedMeshRenderer renderer)
			{
				isActive = false;
				increment = 1;
				index = 0;
				timer = 0;
				
				foreach (var state in animation.stopStates)
				{
					renderer.SetBlendShapeWeight(state.index, state.value);
				}
			}

			public void Update(SkinnedMeshRenderer renderer, float delta)
			{
				if (isActive == false)
					return;

				timer += delta;
				
				// At most one frame is stepped per call. With a 0.5 interval, a 1.2 second delta
				// steps once and carries 0.7 into the timer.
				if (timer > animation.FrameInterval)
				{
					timer -= animation.FrameInterval;
					
					index += increment;
					if (index >= animation.frames.Count || index < 0 )
					{
						switch (animation.endBehavior)
						{
							case AnimationEndBehavior.Restart:
								index = 0;
								break;
							
							case AnimationEndBehavior.Stop:
								Stop(renderer);
								return;
							
							// With 4 frames, stepping to index 4 reverses direction and lands on
							// 3, so the end frame shows twice. At -1 it lands back on 0, so the
							// first frame also repeats.
							case AnimationEndBehavior.PingPong:
								increment *= -1;
								index += increment;
								break;
							
							// Stepping to index 4 reverses direction and lands on 2, which skips
							// the repeated end frame.
							case AnimationEndBehavior.PingPongFast:
								increment *= -1;
								index += increment * 2;
								break;
						}
					}
					
					foreach (var state in animation.frames[index].states)
					{
						renderer.SetBlendShapeWeight(state.index, state.value);
					}
				}
			}
		}
		
		[Serializable]
		public class SAnimationClip
		{
			[Tooltip("The string to play this animation by.")]
			public string key = "key";
			public Animation animation = new Animation();
		}

		[Serializable]
		public class Animation
		{
			public bool playOnStart;
			[Tooltip("Once this animation timer finishes the final frame, what should happen?")]
			public AnimationEndBehavior endBehavior;
			
			/// <summary>
			/// Clamps the interval to at least 0.01 seconds even if the field is set lower from
			/// code.
			/// </summary>
			public float FrameInterval => Mathf.Max(0.01f, frameInterval);
			
			[Range(0.01f, 2f)]
			public float frameInterval = 0.5f;
			
			[Tooltip("Plays this frame when the animation stops. Leave empty to hold the final state the animation left in.")]
			public List<AnimationState> stopStates = new List<AnimationState>();
			
			public List<AnimationFrame> frames = new List<AnimationFrame>();
		}

		[Serializable]
		public class AnimationFrame
		{
			public List<AnimationState> states = new List<AnimationState>();
		}
		
		[Serializable]
		public class AnimationState
		{
			[Tooltip("The shape key index to modify.")]
			public int index;
			[Tooltip("The value to set the shape key to.")]
			[Range(0,100)]
			public float value; 
		}

		public enum AnimationEndBehavior
		{
			Restart,
			PingPong,
			PingPongFast,
			Stop
		}
	}
}

/*
 * Runs a small figure that points when the player enters its trigger and can fade out, optionally
 * destroying itself. The animator gets a direction integer and an opacity float, while the
 * pointing particles are turned to match and faded alongside.
 */
using System;
using DG.Tweening;
using JetBrains.Annotations;
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4.Locations
{
	public class TinyPeopleController : MonoBehaviour
	{
		private static readonly int DirectionAnimInteger = Animator.StringToHash("Direction");
		private static readonly int OpacityAnimID = Animator.StringToHash("Opacity");
		
		/// <summary>
		/// Guards FadeOut so only the first call starts the tween.
		/// </summary>
		private enum FadeState
		{
			Visible,
			FadingOut,
			FinishedFadeOut
		}

		[PublicAPI]
		private enum Direction
		{
			Left,
			Right
		}

		[PublicAPI]
		private enum Mood
		{
			Good,
			Bad
		}

		[SerializeField] private Direction pointDirection;
		[SerializeField] private Mood personMood;
		
		[SerializeField, Required] private Animator animator;
		[SerializeField, Required] private Transform pointParticles;

		private FadeState fadeState;
		private ParticleSystem pointParticleSystem;
		private Color particleColor;
		private Color particleClearColor;
		private ParticleSystem.Particle[] particles;

		private void Awake()
		{
			pointParticleSystem = pointParticles.GetComponentInChildren<ParticleSystem>();
			// The buffer holds maxParticles entries so one GetParticles call can copy every live
			// particle.
			particles = new ParticleSystem.Particle[pointParticleSystem.main.maxParticles];
			particleColor = pointParticleSystem.main.startColor.color; 
			particleClearColor = particleColor;
			particleClearColor.a = 0;
		}
		
		private void Start()
		{
			if (pointDirection == Direction.Right)
			{
				pointParticles.localRotation = Quaternion.Euler(0, 180, 0);
			}
		}

		private void OnTriggerEnter(Collider other)
		{
			if (other.CompareTag("Player"))
			{
				Point();
			}
		}

		public void Point()
		{
			// Left maps to 1 and Right to 2, while a right-pointing good mood uses 3; mood does
			// not change a left point.
			if (pointDirection == Direction.Right && personMood == Mood.Good)
			{
				animator.SetInteger(DirectionAnimInteger, 3);
			}
			else
			{
				animator.SetInteger(DirectionAnimInteger, (int)pointDirection + 1);
			}
		}

		public void FadeOut(bool destroy)
		{
			switch (fadeState)
			{
				case FadeState.FinishedFadeOut:
					FinishFadeOut();
					break;
				case FadeState.Visible:
					fadeState = FadeState.FadingOut;
					
					DOVirtual.Float(1f, 0f, 1f, value =>
						{
							value = Mathf.Clamp01(value);

							animator.SetFloat(OpacityAnimID, value);

							var count = pointParticleSystem.GetParticles(particles);
							// Squaring the value makes alpha drop faster early: at value 0.5 the
							// colour is a quarter of the way from clear to full.
							var lerpColour = Color.Lerp(particleClearColor, particleColor, value * value);
							Color32 colourValue = lerpColour;
							
							for (int i = 0; i < count; i++)
							{
								particles[i].startColor = colourValue;
							}
							
							pointParticleSystem.SetParticles(particles);

							var main = pointParticleSystem.main;
							// Setting the start colour too fades particles emitted during the
							// tween.
							main.startColor = lerpColour;
						})
						.OnComplete(() =>
						{
							fadeState = FadeState.FinishedFadeOut;
							pointParticleSystem.Stop();
							FinishFadeOut();
						});
					break;
				// A call during the fade is ignored, so only the first call's destroy choice is
				// used at completion.
				case FadeState.FadingOut:
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			void FinishFadeOut()
			{
				if (destroy)
				{
					Destroy(gameObject);
				}
			}
		}
	}
}

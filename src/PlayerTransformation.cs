/*
 * Applies and removes player transformations. SetTransformation sets a config override on
 * PlayerCore, spawns the transformation's appearance under the third-person model and emits
 * particles. When given a positive duration, it starts a countdown that calls ClearTransformation
 * at zero. ClearTransformation restores the config and destroys the appearance. CanCommunicate is
 * true whenever no transformation is active.
 */
using UnityEngine;

namespace ObraNex.ENA4
{
	public class PlayerTransformation : MonoBehaviour
	{
		[SerializeField]
		private Transform thirdPersonModel;

		[SerializeField] 
		private ParticleSystem transformParticles;

		private float transformationTimer;
		private bool finiteTransformation;
		private bool canCommunicate;
		private GameObject transformationAppearance;

		private PlayerCore player;

		public bool CanCommunicate => !Active || canCommunicate;
		public bool Active { get; private set; }
		public string TransformationKey { get; private set; }

		private void Awake()
		{
			player = GetComponent<PlayerCore>();
		}

		private void Update()
		{
			UpdateFiniteTransformTimer();
		}

		private void UpdateFiniteTransformTimer()
		{
			if (!finiteTransformation)
			{
				return;
			}

			// Uses scaled time, so a timed transformation does not run out while timeScale is 0.
			transformationTimer = Mathf.MoveTowards(transformationTimer, 0f, Time.deltaTime);
			if (transformationTimer <= 0f)
			{
				ClearTransformation();
			}
		}

		/// <summary>
		/// Changes the transformation state of the player.
		/// </summary>
		/// <param name="transformation">The transformation object to use</param>
		/// <param name="duration">The time to use the transform, or -1 if it should not be timed</param>
		public void SetTransformation(Transformation transformation, float duration = -1f)
		{
			// Removes any previous appearance, so a new transformation replaces the old one
			// instead of stacking.
			if (transformationAppearance)
			{
				Destroy(transformationAppearance);
			}

			Active = true;
			TransformationKey = transformation.Key;
			// Any duration of zero or less, including the default -1, makes the transformation
			// last until ClearTransformation is called.
			finiteTransformation = duration > 0f;
			transformationTimer = duration;
			canCommunicate = transformation.CanCommunicate;
			player.SetConfigOverride(transformation.PlayerConfig);
			transformationAppearance = Instantiate(transformation.TransformationAppearance, thirdPersonModel);
			transformParticles.Emit(64);
		}

		public void ClearTransformation()
		{
			// Particles play only when an active transformation ends, so clearing while idle is
			// silent.
			if (Active)
			{
				transformParticles.Emit(64);
			}

			Active = false;
			TransformationKey = string.Empty;
			finiteTransformation = false;
			canCommunicate = true;
			transformationTimer = 0f;
			player.ClearConfigOverride();
			if (transformationAppearance)
			{
				Destroy(transformationAppearance);
			}
		}
	}
}

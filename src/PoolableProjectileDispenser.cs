/*
 * Spawns pooled projectiles at target transforms on a fixed-rate timer, with each spawn gated by a
 * probability roll, and launches them along the chosen target's forward axis. Targets are drawn
 * from two lists: an available set, and a recently used set that is fed back into it. This gives
 * either round-robin order or random picks that avoid recent repeats.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using LMirman.Utilities.ObjectPool;
using NaughtyAttributes;
using UnityEngine;
using Random = System.Random;

namespace ObraNex.ENA4
{
	[PublicAPI]
	[AddComponentMenu("ENA/ Platforming/Projectile Dispenser")]
	public class PoolableProjectileDispenser : MonoBehaviour
	{
		public enum DispenseType { TransformTargets }
		public enum TransformDistribution { Ordered, Random }

		[Header("Core Properties")]
		[SerializeField]
		private DispenseType type = DispenseType.TransformTargets;

		[SerializeField]
		[NaughtyAttributes.ValidateInput(nameof(GetIsProjectilePoolable), "Projectile prefab must be defined to a game object with `PoolableReturnAfterDelay` and `Rigidbody` script.")]
		private GameObject projectilePrefab;

		[SerializeField, MinMaxSlider(0, 25)]
		private Vector2 velocityRange = new Vector2(5, 12);

		[Header("Transform Targets Properties")]
		[ShowIf(nameof(UsesTransformTargets))]
		[SerializeField]
		private List<Transform> transformTargets;

		[ShowIf(nameof(UsesTransformTargets))]
		[SerializeField]
		private TransformDistribution transformDistribution;

		[Header("Automated Dispensery")]
		[SerializeField]
		private bool activateDispenserOnStart = true;

		[Tooltip("How often, in seconds, the dispenser will attempt to dispense an item")]
		[SerializeField, Range(0.05f, 5f)]
		private float frequency = 1f;

		[Tooltip("The probability from 0-1 that the dispenser will actually dispense an item when attempting to. Value of 1 guarantees dispense attempts")]
		[SerializeField, Range(0.0f, 1f)]
		private float probability = 0.5f;

		[Tooltip("Prevent a random result from occurring again for this many rolls after it is chosen.")]
		[SerializeField]
		[Min(0)]
		private int randomBanishLength = 1;

		#region Private Fields

		private bool isDispenserActive;
		private float timer;

		private List<Transform> transformSetA = new List<Transform>();
		private List<Transform> transformSetB = new List<Transform>();

		private Random random = new Random();

		#endregion

		#region Properties

		private bool UsesTransformTargets => type == DispenseType.TransformTargets;

		#endregion

		private bool GetIsProjectilePoolable(GameObject value)
		{
			// The prefab passes inspector validation only when it carries both a
			// PoolableReturnAfterDelay and a Rigidbody.
			return value != null && value.TryGetComponent<PoolableReturnAfterDelay>(out PoolableReturnAfterDelay poolable) && value.TryGetComponent<Rigidbody>(out Rigidbody rb);
		}

		#region Lifecycle

		private void Start()
		{
			SetDispenserActive(activateDispenserOnStart);

			foreach (Transform target in transformTargets)
				transformSetA.Add(target);
		}

		private void FixedUpdate()
		{
			if (!isDispenserActive) return;

			// In FixedUpdate, Time.deltaTime returns the fixed step, and the modulo keeps the
			// overshoot. With frequency 0.05 and step 0.02 the timer goes 0.02, 0.04, 0.06, then
			// attempts and keeps 0.01. At most one attempt happens per step.
			timer += Time.deltaTime;
			if (timer >= frequency)
			{
				timer %= frequency;
				AttemptDispense();
			}
		}

		#endregion

		public void SetDispenserActive(bool value)
		{
			this.isDispenserActive = value;
		}

		#region Dispense Methods

		public void AttemptDispense()
		{
			// NextDouble lies in [0, 1), so a probability of 1 always dispenses.
			if (random.NextDouble() <= probability)
				Dispense();
		}

		public void Dispense()
		{
			void DispenseByTransform()
			{
				Transform target = GetRandomTransform();

				var instance = ObjectPool.Instantiate(projectilePrefab, target.position, Quaternion.identity, Space.World);

				// Only instances with a Rigidbody are launched, at a speed taken from
				// velocityRange through NextRange.
				if (instance.Poolable.TryGetComponent(out Rigidbody rb))
					rb.velocity = target.forward * random.NextRange(velocityRange.x, velocityRange.y);
			}

			switch (type)
			{
				case DispenseType.TransformTargets:
					DispenseByTransform();
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		[NotNull]
		private Transform GetRandomTransform()
		{
			Transform ret;
			switch (transformDistribution)
			{
				case TransformDistribution.Ordered:
					{
						// Round-robin: the front target is used and moved to the back, so [a, b,
						// c] yields a and becomes [b, c, a]. This needs at least one target.
						ret = transformSetA[0];

						transformSetB.Add(ret);
						transformSetA.RemoveAt(0);

						while (transformSetB.Count > 0)
						{
							transformSetA.Add(transformSetB[0]);
							transformSetB.RemoveAt(0);
						}

						break;
					}
				case TransformDistribution.Random:
					{
						int index = random.Next(0, transformSetA.Count);
						ret = transformSetA[index];

						transformSetB.Add(ret);

						transformSetA.RemoveAt(index);

						// Picked targets stay banished in set B until more than randomBanishLength
						// targets wait there or set A runs empty. With [a, b, c] and length 1,
						// picking b and then a returns b, so the last pick never repeats. With two
						// targets and a larger length, picks alternate.
						while (transformSetB.Count > Mathf.Max(0, randomBanishLength) || (transformSetB.Count > 0 && transformSetA.Count <= 0))
						{
							transformSetA.Add(transformSetB[0]);
							transformSetB.RemoveAt(0);
						}

						break;
					}
				default:
					throw new ArgumentOutOfRangeException();
			}

			return ret;
		}

		#endregion
	}
}

/*
 * Makes the player blink at random while they control the first-person view. Every
 * blinkAttemptRate seconds, Update rolls a static Random seeded from the play-session hash. With a
 * 1-in-blinkChance result it spawns the blink prefab at the origin and unlocks an achievement.
 * ForceBlink skips the roll but keeps the CanBlink check. The "blink" console command skips both
 * the roll and the CanBlink check. Two editor-only properties preview the per-roll chance and the
 * median wait.
 */
using System;
using JetBrains.Annotations;
using LMirman.VespaIO;
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4
{
	[RequireComponent(typeof(PlayerCore))]
	public class PlayerRandomBlink : MonoBehaviour
	{
		private const string BlinkAchievementKey = "ACH_ENA_BLINK";

		[Header("References")]
		[SerializeField]
		private GameObject blinkVisualPrefab;

		/// <summary>
		/// Amount of time, in seconds, between attempts for the player to blink
		/// </summary>
		[Header("Evaluation")]
		[SerializeField]
		[Range(1, 60)]
		[Tooltip("Amount of time, in seconds, between attempts for the player to blink")]
		private int blinkAttemptRate = 30;
		[SerializeField]
		[Range(1, 5000)]
		[Tooltip("The 1 in X chance for a blink to occur")]
		private int blinkChance = 1000;

		private PlayerCore playerCore;
		private float chanceTimer = 1f;
		/// <summary>
		/// Static and created only once, so every instance shares one sequence seeded from the
		/// session hash.
		/// </summary>
		private static System.Random blinkChanceGenerator;

		/// <summary>
		/// For example, blinkChance 1000 gives 0.001 per attempt.
		/// </summary>
		private float BlinkProbability => Mathf.Clamp01(1f / blinkChance);
		private bool CanBlink => playerCore.ControlEnabled && !playerCore.Viewer.UseThirdPerson;

		[ShowNativeProperty, UsedImplicitly]
		private string EditorBlinkChancePreview => $"{BlinkProbability:P}";

		[ShowNativeProperty, UsedImplicitly]
		private string EditorAverageBlinkRate => GetExpectedBlinkRate();

		private void Awake()
		{
			chanceTimer = blinkAttemptRate;
			playerCore = GetComponent<PlayerCore>();
			CreateGeneratorIfNull();
		}

		private void Update()
		{
			if (!CanBlink)
			{
				return;
			}

			// The timer ticks only while CanBlink holds, so time spent in third person or without
			// control does not count.
			chanceTimer -= Time.deltaTime;
			if (chanceTimer <= 0f)
			{
				chanceTimer = blinkAttemptRate;
				AttemptBlink();
			}
		}

		private void AttemptBlink()
		{
			if (!CanBlink)
			{
				return;
			}
			if (blinkChanceGenerator.NextRange(0f, 1f) <= BlinkProbability)
			{
				Blink();
			}
		}

		public void ForceBlink()
		{
			if (CanBlink)
			{
				Blink();
			}
		}

		private void Blink()
		{
			Instantiate(blinkVisualPrefab, Vector3.zero, Quaternion.identity);
			Achievements.UnlockAchievement(BlinkAchievementKey);
		}

		private static void CreateGeneratorIfNull()
		{
			if (blinkChanceGenerator == null)
			{
				blinkChanceGenerator = new System.Random(SaveRandomizerHashes.PlaySessionHash);
			}
		}

		#region Commands

		[VespaCommand("blink")]
		private static void BlinkOnInstance()
		{
			if (PlayerCore.Instance == null || !PlayerCore.Instance.TryGetComponent(out PlayerRandomBlink randomBlink))
			{
				return;
			}
			// Calls Blink directly, so it works even when CanBlink is false.
			randomBlink.Blink();
			DevConsole.Log("Blink!");
		}

		#endregion

		#region Editor Prediction

		/// <summary>
		/// Finds the smallest attempt count whose cumulative chance reaches 50%. At 0.001 per roll
		/// that is about 693 attempts; at 30 seconds each, that shows roughly 5h 46m 30s. If no
		/// count below 1000 reaches half, it returns UNKNOWN; a blinkChance of 5000 does that.
		/// </summary>
		private string GetExpectedBlinkRate()
		{
			for (int trySeconds = 1; trySeconds < 1000; trySeconds++)
			{
				if (CalculateCumulativeProbability(BlinkProbability, trySeconds) >= .5f)
				{
					TimeSpan time = TimeSpan.FromSeconds(trySeconds * blinkAttemptRate);
					return $"{time.Hours}h {time.Minutes}m {time.Seconds}s";
				}
			}
			return "UNKNOWN";
		}

		/// <summary>
		/// Computes 1 - (1 - p)^rolls by repeated multiplication. The early returns cover p at or
		/// beyond 0 and 1.
		/// </summary>
		private static float CalculateCumulativeProbability(float probability, int rolls)
		{
			if (probability >= 1f)
			{
				return 1f;
			}
			if (probability <= 0f)
			{
				return 0f;
			}

			float inverse = 1f - probability;
			float multiplier = inverse;
			for (int i = 1; i < rolls; i++)
			{
				multiplier *= inverse;
			}
			return (1f - multiplier);
		}

		#endregion
	}
}

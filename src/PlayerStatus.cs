/*
 * Runs the player's breath timer and quick-time events. Each frame, Update drains the breath timer
 * at one per second while the head is in water or the body is in poison. On reaching zero, the
 * timer refills and the SuffocationAction components of the most recently entered such region run.
 * Once breathing is possible again, the timer recovers after a delay. A quick-time event exists
 * only between StartQuickTimeAction and ClearQuickTimeAction. Its progress decays each frame and
 * grows with Interact presses, and it clears itself at 100%. Static events report state changes
 * and inputs.
 */
using System;
using UnityEngine;

namespace ObraNex.ENA4
{
	public class PlayerStatus : MonoBehaviour
	{
		/// <summary>
		/// Models mashing: presses spend a budget that refills in 0.2 seconds, so rapid presses
		/// each give less, while progress decays 0.5 per second.
		/// </summary>
		private class QuickTimeAction
		{
			public float Percent => Mathf.Clamp01(progress / goal);

			private float totalSpent;
			private float progress;
			private float budget;
			private readonly float goal;

			private const float BudgetFillTime = 0.2f;
			private const float DecayRate = 0.5f;

			/// <summary>
			/// Goal is at least 0.1. The budget starts at 0.5, reusing DecayRate's value. By
			/// default progress starts at 20% of the goal.
			/// </summary>
			public QuickTimeAction(float weight, float initialProgress = BudgetFillTime)
			{
				weight = Mathf.Max(weight, 0.1f);

				goal = weight;
				budget = DecayRate;
				progress = weight * Mathf.Clamp01(initialProgress);
			}

			public void Update(float delta)
			{
				budget = Mathf.MoveTowards(budget, 1f, delta / BudgetFillTime);
				progress = Mathf.MoveTowards(progress, 0f, delta * DecayRate);
			}

			public void Input()
			{
				float delta = budget * 0.8f;
				budget -= delta;
				// Gain grows with the total spent. The first press from a full budget spends 0.8
				// and adds 0.2 × 0.8 = 0.16; later presses earn more per unit spent.
				progress += (BudgetFillTime + totalSpent * BudgetFillTime / 10f) * delta;
				totalSpent += delta;
			}
		}
		
		private PlayerCore player;

		public bool UseSustain => Config.UseSwimSustainTime;
		/// <summary>
		/// Fraction of breath left, from 1 when full down to 0.
		/// </summary>
		public float SustainPercentage => breathSustainTimer / Config.SwimSustainTime;

		private float breathSustainTimer;
		private float breathSustainDelay;
		/// <summary>
		/// In simplified mode, holding Interact counts as a press every 0.2 seconds.
		/// </summary>
		private float nextSimpleQuickTime = float.MinValue;

		private QuickTimeAction currentQuickTimeAction;

		private bool CanBreath => !player.HeadRegionObserver.InWaterZone && !player.BodyRegionObserver.InPoisonZone;
		private PlayerConfig Config => player.Config;
		
		public bool InQuickTimeEvent => currentQuickTimeAction != null;
		public float QuickTimeProgress => currentQuickTimeAction?.Percent ?? 0f;

		public static event Action QuickTimeStateChange = () => { };
		public static event Action QuickTimeInput = () => { };

		private void Start()
		{
			player = GetComponent<PlayerCore>();
			breathSustainTimer = Config.SwimSustainTime;
		}

		private void Update()
		{
			if (Config.UseSwimSustainTime)
			{
				EvaluateBreathSustain();
			}

			ProcessQuickTime();
		}

		private void ProcessQuickTime()
		{
			if (!InQuickTimeEvent)
			{
				return;
			}

			currentQuickTimeAction.Update(Time.deltaTime);
			
			if (GetUserInput())
			{
				currentQuickTimeAction.Input();
				QuickTimeInput.Invoke();
				// Completion is checked only right after a press, since decay alone can only lower
				// progress.
				if (currentQuickTimeAction.Percent >= 1f)
				{
					ClearQuickTimeAction();
				}
			}

			bool GetUserInput()
			{
				if (Preferences.Current.accessibility.simplifyQuickTimeEvents && Time.time >= nextSimpleQuickTime && player.Input.GetButton(PlayerControls.Player.Interact))
				{
					nextSimpleQuickTime = Time.time + 0.2f;
					return true;
				}
				return player.Input.GetButtonDown(PlayerControls.Player.Interact);
			}
		}

		public void StartQuickTimeAction(float weight, float initialProgress)
		{
			currentQuickTimeAction = new QuickTimeAction(weight, initialProgress);
			QuickTimeStateChange.Invoke();
		}

		public void ClearQuickTimeAction()
		{
			currentQuickTimeAction = null;
			QuickTimeStateChange.Invoke();
		}

		private void EvaluateBreathSustain()
		{
			// Keeps the timer within range if the config's sustain time changes, for example
			// through a config override.
			breathSustainTimer = Mathf.Clamp(breathSustainTimer, 0f, Config.SwimSustainTime);

			if (CanBreath)
			{
				breathSustainDelay = Mathf.MoveTowards(breathSustainDelay, 0f, Time.deltaTime);
				float recoverRate = breathSustainDelay <= 0f ? Time.deltaTime * Config.SwimSustainRecoverRate : 0f;
				breathSustainTimer = Mathf.MoveTowards(breathSustainTimer, Config.SwimSustainTime, recoverRate);
			}
			else
			{
				// Each frame without air resets the delay, so recovery waits the full delay after
				// the last airless frame.
				breathSustainDelay = Config.SwimSustainRecoverDelay;
				breathSustainTimer = Mathf.MoveTowards(breathSustainTimer, 0f, Time.deltaTime);
			}

			if (breathSustainTimer <= 0f)
			{
				//prevent double action :P
				breathSustainTimer = Config.SwimSustainTime;

				// Water at the head takes precedence over poison at the body when both apply.
				if (player.HeadRegionObserver.InWaterZone)
				{
					SuffocateByRegion(player.HeadRegionObserver.water);
				}
				else if (player.BodyRegionObserver.InPoisonZone)
				{
					SuffocateByRegion(player.BodyRegionObserver.poison);
				}
			}
		}
		
		private void SuffocateByRegion(PlayerRegionObserver.Zone<PlayerRegion> zone)
		{
			if (zone.zones.Count > 0)
			{
				// The last entry in the zone list is the most recently entered region, which
				// supplies the suffocation response.
				PlayerRegion mostRecentRegion = zone.zones[^1];
				SuffocationAction[] suffocationActions = mostRecentRegion.GetComponentsInChildren<SuffocationAction>();
                if (suffocationActions.Length == 0)
					Debug.LogError("There were no suffocation actions found for the player. Please attach one to the most recent suffocation zone the player has entered: \"" + mostRecentRegion.name + "\".");
				foreach (SuffocationAction suffocationAction in suffocationActions)
				{
					suffocationAction.OnPlayerSuffocate(player);
				}
			}
		}
	}
}

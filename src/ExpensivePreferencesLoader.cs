/*
 * Persistent component that applies costly preferences (resolution, quality, audio) in batches
 * instead of on every change. Update notifications are OR-ed into a dirty mask. Update flushes
 * that mask through Preferences.EstablishExpensivePreferences after a cooldown of both time and
 * frames. On quit it writes preferences to disk.
 */
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;

namespace ObraNex.ENA4
{
	public class ExpensivePreferencesLoader : MonoBehaviour
	{
		private const float UpdateRateTime = .2f;
		private const int UpdateRateFrames = 20;

		private float updateTimer;
		private int updateFrames;
		private PreferenceCategory dirtyCategories;

		private void Awake() => Preferences.PreferencesUpdated += PreferencesOnPreferencesUpdated;

		/// <summary>
		/// Waits one frame, then applies every category once.
		/// </summary>
		private IEnumerator Start()
		{
			yield return null;
			
			Preferences.EstablishExpensivePreferences(PreferenceCategory.Everything);
		}

		private void OnDestroy() => Preferences.PreferencesUpdated -= PreferencesOnPreferencesUpdated;

		/// <summary>
		/// OR-ing merges bursts of updates, so each category is applied once per flush.
		/// </summary>
		private void PreferencesOnPreferencesUpdated(PreferenceCategory category) => dirtyCategories |= category;

		private void Update()
		{
			// we do this to avoid applying resolution changes potentially dozens of times in that wake of one user action
			updateTimer -= Time.unscaledDeltaTime;
			updateFrames--;
			// Both counters must run out. After a flush, the next one comes at least 0.2 unscaled
			// seconds and 20 frames later. Counters keep falling while idle, so the first change
			// after a pause is applied on the next frame.
			if (updateTimer <= 0 && updateFrames <= 0 && dirtyCategories != PreferenceCategory.Nothing)
			{
				updateTimer = UpdateRateTime;
				updateFrames = UpdateRateFrames;
				Preferences.EstablishExpensivePreferences(dirtyCategories);
				dirtyCategories = PreferenceCategory.Nothing;
			}
		}

		private void OnApplicationQuit() => Preferences.WriteToDisk();
	}
}

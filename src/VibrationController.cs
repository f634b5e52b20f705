/*
 * Drives gamepad rumble for the first Rewired player through static helpers that play a level for
 * a time, hold a level, read the strongest current motor, or stop. Every requested level is
 * clamped and scaled by the accessibility vibration preference before reaching each motor of each
 * joystick the player owns. The static constructor also stops vibration whenever a scene loads.
 */
using JetBrains.Annotations;
using LMirman.Utilities;
using LMirman.VespaIO;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ObraNex.ENA4 {
	public static partial class Vibration {
		static Vibration() {
			SceneManager.sceneLoaded += SceneManagerOnSceneLoaded;
		}

		private static void SceneManagerOnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode) {
			// Exceptions are logged here so a failure does not escape into the scene-load event.
			SafelyStopVibrate();
		}
		
		/// <summary> Safely attempts stopping the vibration while preventing errors from propagating </summary>
		private static void SafelyStopVibrate() {
			try {
				StopVibration();
			}
			catch (System.Exception e) {
				Debug.LogException(e);
			}
		}
		
		public static float GetVibration() {
			// Returns 0 before Rewired is ready; otherwise the highest level across all motors of
			// all joysticks.
			if (!GetCanVibrate(out Player player)) {
				return 0f;
			}
			
			float vibration = 0f;
			foreach (Joystick joystick in player.controllers.Joysticks) {
				int motorCount = joystick.vibrationMotorCount;
				for (int index = 0; index < motorCount; ++index) {
					vibration = Mathf.Max(vibration, joystick.GetVibration(index));
				}
			}

			return vibration;
		}

		[VespaCommand("vibrate_play")] // vibrate_play .5
		public static void PlayVibration(float motorLevel, float duration = 0.35f) {
			if (!GetShouldVibrate(out Player player)) {
				return;
			}
			
			// Duration scales with Time.timeScale and is kept between 0.02 and the requested
			// value: 0.35 at a time scale of 0.5 becomes 0.175, and at a time scale of 0 it
			// becomes 0.02 rather than zero.
			duration = Mathf.Clamp(duration * Time.timeScale, 0.02f, duration);
			foreach (Joystick joystick in player.controllers.Joysticks) {
				int motorCount = joystick.vibrationMotorCount;
				for (int index = 0; index < motorCount; index++) {
					joystick.SetVibration(index, GetPreferenceMotorLevel(motorLevel), duration);
				}
			}
		}
		
		public static void SetVibration(float motorLevel) {
			if (!GetShouldVibrate(out Player player)) {
				return;
			}
			
			foreach (Joystick joystick in player.controllers.Joysticks) {
				int motorCount = joystick.vibrationMotorCount;
				for (int index = 0; index < motorCount; index++) {
					joystick.SetVibration(index, GetPreferenceMotorLevel(motorLevel));
				}
			}
		}

		/// <summary>Converts any motor levels using the master vibration slider</summary>
		[Pure]
		private static float GetPreferenceMotorLevel(float originalMotorLevel) {
			// Example: a request of 1.4 clamps to 1 and, with a vibrationScalar of 0.5, becomes
			// 0.5.
			return Mathf.Clamp01(originalMotorLevel) * (float)Preferences.Current.accessibility.vibrationScalar;
		}

		[VespaCommand("vibrate_stop")] // vibrate_stop
		public static void StopVibration() {
			// Uses the readiness check rather than GetShouldVibrate, so stopping is not held back
			// by the conditions that gate starting.
			if (!GetCanVibrate(out Player player)) return;
			
			player.StopVibration();
		}

		private static bool GetCanVibrate(out Player player) {
			// Don't run if Rewired is not setup properly
			player = null;
			if (!ReInput.isReady) {
				return false;
			}

			// Only player 0 is ever addressed.
			player = ReInput.players.GetPlayer(0);
			
			return true;
		}
	}
}

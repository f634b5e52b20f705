/*
 * Exposes fixed-strength rumble presets as public single-float methods, which UnityEvents can
 * target, each passing its own constant level and the caller's duration to
 * Vibration.PlayVibration.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace ObraNex.ENA4 {
	[PublicAPI]
	[AddComponentMenu("ENA/ Emitters/Vibration Emitter")]
	public class VibrationEmitter : MonoBehaviour {
		[SerializeField, Range(0, 1), Tooltip("The motor level used by specifically the Play(float) method. All other play methods have a const motor level.")]
		private float motorLevel = 0.5f;

		public void Vibrate(float duration) {
			// Only this method uses the serialized motorLevel; every preset is still scaled by the
			// player's vibration preference.
			Vibration.PlayVibration(motorLevel, duration);
		}
		public void VibrateVeryLight(float duration) {
			Vibration.PlayVibration(0.05f, duration);
		}
		public void VibrateLight(float duration) {
			Vibration.PlayVibration(0.125f, duration);
		}
		public void VibrateModerate(float duration) {
			Vibration.PlayVibration(0.2f, duration);
		}
		public void VibrateStrong(float duration) {
			Vibration.PlayVibration(0.35f, duration);
		}
		public void VibrateVeryStrong(float duration) {
			Vibration.PlayVibration(0.5f, duration);
		}
		public void VibrateMaximum(float duration) {
			Vibration.PlayVibration(1f, duration);
		}
		public void Stop() {
			Vibration.StopVibration();
		}
	}
}

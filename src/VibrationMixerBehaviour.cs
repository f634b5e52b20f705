/*
 * Mixes vibration clips on a Timeline track into one motor level per frame, the strongest clip
 * strength times its blend weight, sent through Vibration.SetVibration only when it changes and
 * stopped when the graph stops.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace ObraNex.ENA4 {
	public class VibrationMixerBehaviour : PlayableBehaviour {
		/// <summary>
		/// Starts at 0, so frames that mix to 0 before any clip plays send nothing.
		/// </summary>
		private float lastValue;
		
		public override void ProcessFrame(Playable playable, FrameData info, object playerData) {
			float maxStrength = 0f;
			
			int inputCount = playable.GetInputCount();
			for (int i = 0; i < inputCount; i++) {
				float inputWeight = playable.GetInputWeight(i);
				if (inputWeight < 0.01f) {
					continue;
				}
				
				ScriptPlayable<VibrationPlayableBehaviour> input = (ScriptPlayable<VibrationPlayableBehaviour>)playable.GetInput(i);
				// Example: clips of 0.5 at weight 1 and 0.8 at weight 0.5 give max(0.5, 0.4) =
				// 0.5.
				maxStrength = Mathf.Max(maxStrength, input.GetBehaviour().motorStrength * inputWeight);
			}

			// Only set the vibration if there's a meaningful change
			if (System.Math.Abs(maxStrength - lastValue) < 0.0001f) {
				return;
			}
			
			Vibration.SetVibration(maxStrength);
			lastValue = maxStrength;
		}

		public override void OnGraphStop(Playable playable) {
			Vibration.StopVibration();
		}
	}
}

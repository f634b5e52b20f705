/*
 * Builds the playable for one vibration clip, copying the clip's strength into its behaviour at
 * creation for the mixer to read each frame.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace ObraNex.ENA4 {
	public class VibrationPlayableAsset : PlayableAsset {
		[SerializeField, Range(0, 1)]
		private float strength = 0.5f;

		public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) {
			ScriptPlayable<VibrationPlayableBehaviour> vibrationPlayable = ScriptPlayable<VibrationPlayableBehaviour>.Create(graph);

			VibrationPlayableBehaviour vibrationPlayableBehaviour = vibrationPlayable.GetBehaviour();
			vibrationPlayableBehaviour.motorStrength = strength;

			return vibrationPlayable;
		}
	}
}

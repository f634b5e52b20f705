/*
 * Defines a Timeline track that accepts vibration clips and blends them through
 * VibrationMixerBehaviour, one mixer input per clip.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace ObraNex.ENA4 {
	[TrackClipType(typeof(VibrationPlayableAsset))]
	[TrackColor(0.5f, 0.1f, 0.5f)]
	public class VibrationTrack : TrackAsset {
		public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount) {
			return ScriptPlayable<VibrationMixerBehaviour>.Create(graph, inputCount);
		}
	}
}

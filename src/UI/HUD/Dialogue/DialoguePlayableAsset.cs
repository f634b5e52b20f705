/*
 * Timeline clip asset whose start and end times, written by DialogueTrack when the mixer is built,
 * are copied onto each DialoguePlayableBehaviour it creates so the mixer can read them per input.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace ObraNex.ENA4.UI.HUD.Dialogue
{
	public class DialoguePlayableAsset : PlayableAsset
	{
		public double startTime;
		public double endTime;

		public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
		{
			var playable = ScriptPlayable<DialoguePlayableBehaviour>.Create(graph);
			DialoguePlayableBehaviour behaviour = playable.GetBehaviour();
			behaviour.startTime = startTime;
			behaviour.endTime = endTime;
			return playable;
		}
	}
}

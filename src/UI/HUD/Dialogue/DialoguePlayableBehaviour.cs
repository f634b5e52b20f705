/*
 * Holds one clip's start and end time, which the mixer compares with the playhead.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace ObraNex.ENA4.UI.HUD.Dialogue
{
	public class DialoguePlayableBehaviour : PlayableBehaviour
	{
		public double startTime;
		public double endTime;
	}
}

/*
 * Turns loop teleports into numbered major loops, ignoring teleports within the cooldown of the
 * last major loop, and passes the running count to each listed reactor.
 */
using UnityEngine;

namespace ObraNex.ENA4.Locations
{
	public class OutworldLoopManager : MonoBehaviour
	{
		[SerializeField, Range(0, 120), Tooltip("The minimum amount of time that must elapse between major loops. If a player is teleported before this amount of time it does not invoke a major loop.")]
		private float majorLoopCooldown = 30f;
		
		[SerializeField, Tooltip("The loop reactors to inform every time a major loop occurs")]
		private OutworldLoopReactor[] loopReactors;

		private float lastMajorLoopTime = float.MinValue;
		private int majorLoopCount = 0;

		public void OnLoopTeleport()
		{
			// The float.MinValue start makes the first gap huge, so the first teleport always
			// counts.
			if (Mathf.Abs(lastMajorLoopTime - Time.time) < majorLoopCooldown)
				return;

			majorLoopCount++;
			lastMajorLoopTime = Time.time;
			
			foreach (OutworldLoopReactor loopReactor in loopReactors)
			{
				loopReactor.OnMajorLoop(majorLoopCount);
			}
		}
	}
}

/*
 * Invokes a serialized UnityEvent each time the base reactor decides a major loop qualifies.
 */
using UnityEngine;
using UnityEngine.Events;

namespace ObraNex.ENA4.Locations
{
	public class OutworldLoopUnityEvent : OutworldLoopReactor
	{
		[SerializeField]
		private UnityEvent onLoopReaction;

		protected override void MajorLoopReaction()
		{
			onLoopReaction.Invoke();
		}
	}
}

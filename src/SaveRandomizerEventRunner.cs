/*
 * Evaluates a SaveRandomizerEvent, records the outcome and fires its callbacks. It then applies
 * the positive behaviour: SetActive mirrors the result onto this object, and DontDestroy destroys
 * the object on a negative result.
 */
using UnityEngine;

namespace ObraNex.ENA4
{
	[AddComponentMenu("ENA/ Save Randomizer/Event Runner")]
	public class SaveRandomizerEventRunner : MonoBehaviour
	{
		public SaveRandomizerEvent randomizedEvent;
		public bool runEventOnStart = true;

		public State EventState { get; private set; } = State.Initial;

		public enum State
		{
			Initial,
			PositiveEvent,
			NegativeEvent
		}

		private void Start()
		{
			if (runEventOnStart)
			{
				RunEvent();
			}
		}

		public void RunEvent()
		{
			bool result = randomizedEvent.Evaluate();
			EventState = result ? State.PositiveEvent : State.NegativeEvent;
			randomizedEvent.OnEventRan.Invoke(result);
			(result ? randomizedEvent.OnPositiveEvent : randomizedEvent.OnNegativeEvent).Invoke();
			// The behaviour runs after the callbacks, so listeners fire even when the object is
			// then deactivated or destroyed; None does nothing.
			switch (randomizedEvent.positiveBehavior)
			{
				case SaveRandomizerEvent.Behavior.SetActive:
					gameObject.SetActive(result);
					break;
				case SaveRandomizerEvent.Behavior.DontDestroy:
					if (!result)
					{
						Destroy(gameObject);
					}
					break;
			}
		}
	}
}

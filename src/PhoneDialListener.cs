/*
 * Fires inspector-configured UnityEvents when the player dials a matching identifier, listening to
 * the static PlayerPhoneDial.PlayerDialedEvent only while the component is enabled.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace ObraNex.ENA4
{
	public class PhoneDialListener : MonoBehaviour
	{
		[SerializeField]
		private DialEvent[] dialEvents = new DialEvent[0];

		private void OnEnable()
		{
			PlayerPhoneDial.PlayerDialedEvent += PlayerPhoneDialOnPlayerDialedEvent;
		}

		private void OnDisable()
		{
			PlayerPhoneDial.PlayerDialedEvent -= PlayerPhoneDialOnPlayerDialedEvent;
		}

		private void PlayerPhoneDialOnPlayerDialedEvent(string dialedEventIdentifier)
		{
			// Matching ignores case, and every entry with a matching identifier fires in array
			// order, so each duplicate invokes its own events.
			foreach (var dialEvent in dialEvents.Where(dialEvent => dialEvent.IdentifierEquals(dialedEventIdentifier)))
			{
				dialEvent.Invoke();
			}
		}

		[System.Serializable]
		private class DialEvent
		{
			[SerializeField, LookupTableKey]
			private string onDialEventIdentifier = "dial_id";

			[SerializeField]
			private UnityEvent onDialEvent = new UnityEvent();

			public bool IdentifierEquals(string eventIdentifier)
			{
				return string.Equals(onDialEventIdentifier, eventIdentifier, System.StringComparison.OrdinalIgnoreCase);
			}

			public void Invoke()
			{
				onDialEvent.Invoke();
			}
		}
	}
}

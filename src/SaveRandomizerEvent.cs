using UnityEngine;
using UnityEngine.Events;

namespace ObraNex.ENA4
{
	/// <summary>
	/// A random event that is hash-based on a base hash which can change every time the transform is activated.
	/// </summary>
	[System.Serializable]
	public class SaveRandomizerEvent
	{
		[Tooltip("Determines what circumstances the random event is consistent with.")]
		public SaveRandomizerHashes.HashType hashType;
		
		[Tooltip("The probability of this event happening from 0-100%")]
		[Range(0f, 1f)]
		public float probability = 0.2f;
		
		[Tooltip("What to do when this event occurs, doing the opposite when the event does not occur")]
		public Behavior positiveBehavior;
		
		[Tooltip("Inverts the behavior to do the opposite of what the event test determines." +
		         "\nExample: SetActive with a 10% probability will be active on 10% of the circumstances, inverting this with the same parameters will be active 90% of the circumstances.")]
		public bool invertResult;
		
		[Tooltip("The token that seeds the random chance of this event occuring. Events with the same id occur at the same time.")]
		public string eventID;

		public int BaseHash => SaveRandomizerHashes.GetHashByType(hashType);

		public bool Evaluate()
		{
			// A fixed hash and id always give the same result, so repeated evaluation never
			// re-rolls.
			bool result = SaveRandomizer.GetChance(BaseHash, eventID, probability);
			if (invertResult)
			{
				return !result;
			}
			
			return result;
		}

		/// <summary>
		/// Fires when the event is run
		/// </summary>
		public UnityEvent<bool> OnEventRan = new UnityEvent<bool>();

		/// <summary>
		/// Fires when the event returns a positive state, considering inversion rules
		/// </summary>
		public UnityEvent OnPositiveEvent = new UnityEvent();
		
		/// <summary>
		/// Fires when the event returns a negative state, considering inversion rules
		/// </summary>
		public UnityEvent OnNegativeEvent = new UnityEvent();

		public enum Behavior
		{
			/// <summary>
			/// None means the runner only fires events and leaves the object alone.
			/// </summary>
			None = -1,
			SetActive = 0,
			DontDestroy = 1
		}
	}
}

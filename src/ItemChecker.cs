/*
 * Checks whether the player's inventory holds at least numberOfItems of checkForItem and fires
 * either a success or a fail UnityEvent. Evaluate runs on Start when evaluateOnStart is set, and
 * it can be called again at any time.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;

namespace ObraNex.ENA4
{
	public class ItemChecker : MonoBehaviour
	{
		[Tooltip("Which item needs to be in the player's inventory.")]
		[SerializeField]
		[Required]
		private Item checkForItem;

		[Tooltip("How many items need to be in the player's inventory to be considered a match (Default is 1).")]
		[SerializeField]
		[Min(1)]
		private int numberOfItems = 1;

		[Tooltip("When true will evaluate the inventory on Start()")]
		[SerializeField]
		private bool evaluateOnStart;

		[Tooltip("Invoked every evaluation if the player has at least \"numberOfItems\" of \"checkForItems\"")]
		[SerializeField]
		private UnityEvent onEvaluateSuccess;

		[Tooltip("Invoked every evaluation if the player has less than \"numberOfItems\" of \"checkForItems\"")]
		[SerializeField]
		private UnityEvent onEvaluateFail;

		private void Awake()
		{
			if (!checkForItem)
			{
				Debug.LogWarning("There is no item selected. This inventory check will fail by definition.", gameObject);
			}
		}

		private void Start()
		{
			if (evaluateOnStart)
			{
				Evaluate();
			}
		}

		public void Evaluate()
		{
			// A missing item short-circuits to the fail event. With numberOfItems 3, a count of 2
			// fails and a count of 3 succeeds. Each call fires exactly one of the two events.
			if (checkForItem && Inventory.GetItemCount(checkForItem.Key) >= numberOfItems)
			{
				onEvaluateSuccess.Invoke();
				return;
			}
			
			onEvaluateFail.Invoke();
		}
	}
}

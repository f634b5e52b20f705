/*
 * On entering an animator state, sets an integer parameter to a value that SaveRandomizer picks
 * from the hash type and event ID, so the same base hash and ID always yield the same value.
 */
using ObraNex.ENA4.Rendering;
using UnityEngine;

namespace ObraNex.ENA4
{
	/// <summary>
	/// Picks a random value from the given range as an animation state is entered.
	/// </summary>
	public class SaveRandomizerAnimIntParameter : StateMachineBehaviour
	{
		[Header("Animator")]
		[Tooltip("The *exact* name of the parameter to target on the animator")]
		[SerializeField] private string parameterName;
		[Tooltip("The exclusive max value for the output. The output will be in the range of [0 -> x - 1] where x is this value.")]
		[SerializeField][Min(1)] private int exclusiveMax = 1;
		
		[Header("Save Randomizer Event")]
		[SerializeField] private SaveRandomizerHashes.HashType hashType;
		[SerializeField] private string eventID;

		public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			int nameHash = Animator.StringToHash(parameterName);
			// Only an existing Int parameter with that name is written; otherwise a warning is
			// logged and nothing changes.
			if (!animator.HasParameter(nameHash, AnimatorControllerParameterType.Int))
			{
				Debug.LogWarning("SaveRandomizerIntParameter behavior added to animator \"" + animator.name + "\" on \"" + animator.gameObject.name + "\" but it has an undefined parameterName!");
				return;
			}

			// GetArrayIndex returns 0 when exclusiveMax is 1, so the result always stays between 0
			// and exclusiveMax minus 1.
			int chosenValue = SaveRandomizer.GetArrayIndex(SaveRandomizerHashes.GetHashByType(hashType), eventID,
				exclusiveMax);
			
			animator.SetInteger(nameHash, chosenValue);
		}
	}
}

/*
 * Switches the witch trio between before and after the missingWitch quest on each enable or
 * Evaluate call. Animators get a finished flag, and the interactable and colliders turn off once
 * the quest is complete.
 */
using UnityEngine;

namespace ObraNex.ENA4.Locations
{
    public class WitchTrioAnimatorState : MonoBehaviour
    {
        [SerializeField] private Collider[] colliders;
        [SerializeField] private Animator[] animators;
        [SerializeField, NaughtyAttributes.Required] private Interactable interactable;
        [SerializeField, NaughtyAttributes.Required] private GameObject lastWitch;
        [SerializeField] private Collider lastWitchCollider;
        /// <summary>
        /// Hashed once for the type, so each Evaluate sets the parameter without a string lookup.
        /// </summary>
        private static readonly int HasFinishedAnimID = Animator.StringToHash("WitchQuestFinished");
        private const string QuestID = "missingWitch";

        private void OnEnable()
        {
            Evaluate();
        }

        public void Evaluate()
        {
            bool hasFinishedQuest = Quests.IsQuestCompleted(QuestID);

            // Set animation state
            foreach (Animator witch in animators)
            {
                witch.SetBool(HasFinishedAnimID, hasFinishedQuest);
            }
            
            // Interactable state
            interactable.SetInteractEnabled(!hasFinishedQuest);
            
            // Colliders
            foreach (Collider activeCollider in colliders)
            {
                activeCollider.enabled = !hasFinishedQuest;
            }
            
            // Last witch appearance
            bool lastWitchUnlocked = hasFinishedQuest ||
                                     SaveFile.CurrentSave.GetValue(DataType.Generic, "witchQuest_puzzleSolved", false);
            // The last witch's collider is on only in the middle stage, when the puzzle is solved
            // but the quest is not finished. Before the puzzle she is hidden, and after the quest
            // she stays visible without it.
            lastWitch.SetActive(lastWitchUnlocked);
            
            // Set last witch collider state
            lastWitchCollider.enabled = !hasFinishedQuest && lastWitchUnlocked;
        }
    }
}

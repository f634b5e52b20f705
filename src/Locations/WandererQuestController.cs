/*
 * Shows or hides four groups of wanderer objects based on save values and quest progress. It
 * re-evaluates on enable, on any save mutation, and whenever the ascension controller reports a
 * change. Every group is hidden while ascending; otherwise each group appears once its own
 * condition holds.
 */
using UnityEngine;

namespace ObraNex.ENA4.Locations
{
    // ReSharper disable once InconsistentNaming
    public class WandererQuestController : MonoBehaviour
    {
        // Mayo
        [SerializeField] private GameObject[] mayoWanderers = new GameObject[0];
        
        // Alex & Tiffani
        [SerializeField] private GameObject[] alexWanderers = new GameObject[0];
        
        // Missing Witches
        [SerializeField] private GameObject[] witchWanderers = new GameObject[0];
        
        // Shaman
        [SerializeField] private GameObject[] humanboardWanderers = new GameObject[0];

        [SerializeField, NaughtyAttributes.Required] private AscensionControllerUSBright ascensionController;

        private void OnEnable()
        {
            // Both subscriptions are removed in OnDisable, so a disabled object stops reacting to
            // either source.
            SaveFileUpdated.AnySaveMutated += SaveFileUpdatedOnAnySaveMutated;
            ascensionController.AscensionStateChanged += AscensionControllerOnAscensionStateChanged;
            
            Evaluate();
        }

        private void OnDisable()
        {
            SaveFileUpdated.AnySaveMutated -= SaveFileUpdatedOnAnySaveMutated;
            ascensionController.AscensionStateChanged -= AscensionControllerOnAscensionStateChanged;
        }

        private void AscensionControllerOnAscensionStateChanged()
        {
            Evaluate();
        }

        private void SaveFileUpdatedOnAnySaveMutated(SaveMutationTarget obj)
        {
            // Any save mutation triggers a full re-evaluation, whichever key changed, since the
            // argument is ignored.
            Evaluate();
        }

        private void Evaluate()
        {
            // Ascension is read once and applied to every group, so all four hide together while
            // it is true.
            bool isAscending = ascensionController.IsAscending;
            
            // T1 Mayo
            bool isMayoPurchased = SaveFile.CurrentSave.GetValue(DataType.Generic, "USBright_VendingMachine_MayoPurchased", false);
            foreach (GameObject wanderer in mayoWanderers)
            {
                // With ascension off and the mayo purchase saved, every mayo wanderer becomes
                // active. A missing key counts as not purchased.
                wanderer.SetActive(!isAscending && isMayoPurchased);
            }

            // T2 Alex
            bool hasAlexDied = SaveFile.CurrentSave.GetValue(DataType.Generic, "AlexDead", false);
            foreach (GameObject wanderer in alexWanderers)
            {
                wanderer.SetActive(!isAscending && hasAlexDied);
            }
            
            // T3b Missing Witches
            bool isMissingWitchPuzzleReady = SaveFile.CurrentSave.GetValue(DataType.Generic, "witchQuest_puzzleSolved", false);
            // Either completing the quest or only solving its puzzle is enough, the same rule
            // WitchTrioAnimatorState uses for the last witch.
            bool hasFoundMissingWitches = Quests.IsQuestCompleted("missingWitch") || isMissingWitchPuzzleReady;
            foreach (GameObject wanderer in witchWanderers)
            {
                wanderer.SetActive(!isAscending && hasFoundMissingWitches);
            }

            // T3c Shaman
            bool hasShamanTentBeenDestroyed = SaveFile.CurrentSave.GetValue(DataType.Generic, "USBright_Shaman_Tent_Destroyed", false);
            foreach (GameObject wanderer in humanboardWanderers)
            {
                wanderer.SetActive(!isAscending && hasShamanTentBeenDestroyed);
            }
        }
    }
}

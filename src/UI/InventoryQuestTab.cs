/*
 * Builds the inventory quest list each time the tab is enabled. Saved quest progress is paired
 * with quest assets, sorted by start time and packed into one slot per quest element. Each element
 * then gets its quest, or null for an empty slot, before navigation is refreshed and every column
 * rebuilds its visible entries. That order matters because navigation and column entries depend on
 * the active state and validity that SetAppearance sets.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Cinemachine;
using Febucci.UI.Effects;
using JetBrains.Annotations;
using ObraNex.ENA4.Rendering;
using LMirman.Utilities.UI;
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Color = UnityEngine.Color;

namespace ObraNex.ENA4.UI
{
    /// <summary>
    /// Fills the inventory quest elements from the player's saved quest progress.
    /// </summary>
    public class InventoryQuestTab : MonoBehaviour
    {
        [SerializeField]
        private List<InventoryQuestElement> quests = new List<InventoryQuestElement>();
        [SerializeField]
        private List<InventoryQuestColumn> columns = new List<InventoryQuestColumn>();
        
        /// <summary>
        /// Caps the slots filled by the first placement pass; slots past it are only reached by the
        /// overflow pass below.
        /// </summary>
        [SerializeField, Range(0, 9)]
        private int desiredCount = 6;
        
        private class QuestInstance
        {
            public readonly Quest quest;
            public readonly SaveDataPlayerQuestData.QuestProgress questProgress;

            public QuestInstance(Quest quest, SaveDataPlayerQuestData.QuestProgress questProgress)
            {
                this.quest = quest;
                this.questProgress = questProgress;
            }
        }

        private void OnEnable()
        {
            var playerQuests = SaveFile.CurrentSave.QuestData;
            // Progress entries whose key has no quest in the lookup resolve to null and are
            // dropped, as are quests still Inactive.
            List<QuestInstance> questProgress = playerQuests.AllQuestProgress
                .Select(questProgressPair => new QuestInstance(
                    Quests.Lookup.GetValueOrDefault(questProgressPair.Key),
                    questProgressPair.Value))
                .Where(questInstance =>
                    questInstance.quest != null && 
                    questInstance.questProgress.Stage != SaveDataPlayerQuestData.Stage.Inactive)
                .ToList();
            // Oldest start time first, so earlier quests take the lower slots.
            questProgress.Sort((x, y) => x.questProgress.StartTime.CompareTo(y.questProgress.StartTime));

            QuestInstance[] finalOutput = new QuestInstance[quests.Count];
            void DetermineOutput()
            {
                // Both marks only move forward within one call: completeCandidate past occupied
                // slots seen by the first pass, activeCandidate past slots holding InProgress
                // quests.
                int completeCandidate = 0;
                int activeCandidate = 0;
                foreach (var questInstance in questProgress)
                {
                    bool hasAssigned = false;
                    
                    // Worked case: with 8 elements, desiredCount 6 and eight quests in start
                    // order, the first six fill slots 0 to 5, and the seventh finds them full and
                    // falls through to the overflow pass.
                    for (int i = completeCandidate; i < finalOutput.Length && i < desiredCount; i++)
                    {
                        // This slot is not empty
                        if (finalOutput[i] != null)
                        {
                            // Determine if we should raise the candidate index mark
                            completeCandidate = i + 1;
                            continue;
                        }
				
                        // If the slot is the next happy available space place them there
                        finalOutput[i] = questInstance;
                        hasAssigned = true;
                        break;
                    }
				
                    // If this key went unplaced, its an active quest that exceeds the threshold fixed value
                    // the amount we can actually fit
                    // Backfill active keys though any existing happy complete quest
                    if (!hasAssigned)
                    {
                        // The overflow pass scans every slot and takes the first one that is empty
                        // or holds a quest not InProgress, replacing that quest. If slot 2 is
                        // completed, the seventh quest lands there; if slots 0 to 5 are all
                        // InProgress, it lands in empty slot 6.
                        for (int i = activeCandidate; i < finalOutput.Length; i++)
                        {
                            if (finalOutput[i] != null 
                                && finalOutput[i].questProgress.Stage == SaveDataPlayerQuestData.Stage.InProgress)
                            {
                                activeCandidate = i + 1;
                                continue;
                            }
					
                            finalOutput[i] = questInstance;
                            hasAssigned = true;
                            break;
                        }

                        if (!hasAssigned)
                        {
                            Debug.LogError(
                                "The player save file has too many active quests for the inventory to display!\n" +
                                "This won't break anything but they will be unable to see all of their quests at runtime."
                            );
                            // Returning ends placement, so later quests are left out while the
                            // slots already filled are still shown.
                            return;
                        }
                    }
                }
            }
            DetermineOutput();

            // Write appearance data to the entries
            for (int i = 0; i < quests.Count; i++)
            {
                var questInstance = finalOutput[i];
                // Unfilled slots pass null, which gives the element its fallback appearance.
                quests[i].SetAppearance(questInstance?.quest, questInstance?.questProgress);
            }
            
            foreach (InventoryQuestElement questElement in quests)
            {
                // Runs only after every SetAppearance, because navigation checks whether
                // neighbours are active and SetAppearance toggles that.
                questElement.UpdateSelectableNavigation();
            }
            
            // Find all valid entries for all the columns in the element
            foreach (var column in columns)
            {
                // Columns rebuild from IsValid, which SetAppearance has just set.
                column.FindValidEntries();
            }
        }
    }
}

/*
 * Exposes operations on the static Quests API to event callers. Most methods forward a quest key
 * directly, while objective updates go through ObjectiveAction entries chosen by index.
 */
using JetBrains.Annotations;
using LMirman.Utilities;
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4
{
    /// <summary>
    /// Simple component to emit quest triggers (start, complete, progress changer, etc.)
    /// </summary>
    [PublicAPI, AddComponentMenu("ENA/ Emitters/Quest Emitter")]
    public class QuestEmitter : MonoBehaviour
    {
        [SerializeField, Tooltip(
            "Create objective actions to update quest objectives through SetObjectiveCompletion(int). " +
            "This approach is necessary since unity events are limited to one parameter")]
        private ObjectiveAction[] objectiveActions;
        
        //Called by YS
        public void StartQuest(string questKey) => Quests.ActivateQuest(questKey);
        //Called by UnityEvent
        public void SetObjectiveCompletion(int actionIndex)
        {
            // An index outside objectiveActions is logged with this object as context and ignored;
            // for example, index 3 with three actions.
            if (!actionIndex.InBounds(objectiveActions))
            {
                Debug.LogError($"Could not find an objective action at index {actionIndex} on {gameObject.name}", this);
                return;
            }
            
            objectiveActions[actionIndex].SetValue();
        }
        public void CompleteQuest(string questKey) => Quests.CompleteQuest(questKey);
        public void CompleteQuestIfExists(string questKey)
        {
            // Checks existence first, so unknown keys are skipped without calling CompleteQuest.
            if (Quests.DoesQuestExist(questKey))
                Quests.CompleteQuest(questKey);
        }
        public void FailQuest(string questKey) => Quests.FailQuest(questKey);
        public void RevokeQuest(string questKey) => Quests.RevokeQuest(questKey);

        /// <summary>
        /// Stores the three arguments for Quests.SetObjectiveProgress, so a single int from an
        /// event can select a whole call.
        /// </summary>
        [System.Serializable]
        private class ObjectiveAction
        {
            [SerializeField] private string questKey;
            [SerializeField] private string objectiveKey;
            [SerializeField] private float value;

            public void SetValue()
            {
                Quests.SetObjectiveProgress(questKey, objectiveKey, value);
            }
        }
    }
}

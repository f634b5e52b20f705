/*
 * Fires one of two UnityEvents depending on whether a configured quest is complete. This happens
 * once at Start when evaluateOnStart is set, or whenever something calls Evaluate.
 */
using UnityEngine;
using UnityEngine.Events;

namespace ObraNex.ENA4.Locations
{
    //Triggers events based on a quest, or its absence
    public class NeighbourLobbyShuffle : MonoBehaviour
    {
        [Tooltip("Which quest we're checking the status of.")]
        [NaughtyAttributes.Required, SerializeField]
        private QuestAsset quest;

        private Quest Quest => quest;

        [Tooltip("When true will evaluate the quest status on Start().")]
        [SerializeField]
        private bool evaluateOnStart = false;

        [Space]
        [Tooltip("Invoked every evaluation if \"quest\" is complete.")]
        [SerializeField]
        private UnityEvent onEvaluateQuestComplete;

        [Tooltip("Invoked every evaluation if \"quest\" is not complete.")]
        [SerializeField]
        private UnityEvent onEvaluateQuestIncomplete;

        private void Start()
        {
            if (evaluateOnStart)
            {
                Evaluate();
            }
        }

        /// <summary>
        /// Each call invokes exactly one of the two events and keeps no memory of earlier results,
        /// so repeated calls fire the same event again.
        /// </summary>
        public void Evaluate()
        {
            if (Quests.IsQuestCompleted(Quest.Key))
            {
                onEvaluateQuestComplete.Invoke();
            }
            else
            {
                onEvaluateQuestIncomplete.Invoke();
            }
        }
    }
}

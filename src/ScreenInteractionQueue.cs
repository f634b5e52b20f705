/*
 * A global first-in, first-out queue of screen interactions. Every enqueue, dequeue and
 * active-scene change raises PendingStateChange. Its handler compares the queue head with the last
 * head it saw, calls OnPending on a new head through InteractionNext, and reports the old head
 * through InteractionDequeue. It then sets or lifts a ScreenInteractionPending restriction keyed
 * by the queue itself.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.SceneManagement;

#nullable enable

namespace ObraNex.ENA4
{
    [PublicAPI]
    public static class ScreenInteractionQueue
    {
        /// <summary>
        /// The events start with empty delegates, so they can be invoked without null checks.
        /// </summary>
        public static event Action PendingStateChange = () => { };
        public static event Action<ScreenInteraction> InteractionNext = (_) => { };
        public static event Action<ScreenInteraction> InteractionDequeue = (_) => { };
        private static readonly Queue<ScreenInteraction> PendingInteractions = new Queue<ScreenInteraction>();
        private static ScreenInteraction? lastPending;

        [CanBeNull]
        public static ScreenInteraction? PendingInteraction =>
            HasPendingInteraction ? PendingInteractions.Peek() : null;

        public static bool HasPendingInteraction => PendingInteractions.Count > 0;

        static ScreenInteractionQueue()
        {
            SceneManager.activeSceneChanged += SceneManagerOnActiveSceneChanged;
            PendingStateChange += OnPendingStateChange; 
            InteractionNext += OnInteractionNext; 
        }

        private static void OnInteractionNext(ScreenInteraction interaction)
        {
            interaction.OnPending();
        }

        private static void OnPendingStateChange()
        {
            // Enqueuing B behind A leaves A at the head, so nothing is announced. Executing A
            // makes B the head, so B's OnPending runs before A is reported as dequeued.
            if (lastPending != PendingInteraction)
            {
                if (PendingInteraction != null)
                {
                    InteractionNext(PendingInteraction);
                }
                if (lastPending != null)
                {
                    InteractionDequeue(lastPending);
                }
                lastPending = PendingInteraction;
            }

            if (HasPendingInteraction)
            {
                GameContext.SetRestriction(PendingInteractions, GameContext.RestrictContext.ScreenInteractionPending);
            }
            else
            {
                GameContext.RemoveRestriction(PendingInteractions);
            }
        }

        private static void SceneManagerOnActiveSceneChanged(Scene prev, Scene curr)
        {
            // Cleared interactions never execute; the old head is still reported through
            // InteractionDequeue and the restriction is lifted.
            PendingInteractions.Clear();
            PendingStateChange();
        }

        public static void EnqueueScreenInteraction(ScreenInteraction interaction)
        {
            PendingInteractions.Enqueue(interaction);
            PendingStateChange.Invoke();
        }

        private static ScreenInteraction DequeueScreenInteraction()
        {
            var result = PendingInteractions.Dequeue();
            PendingStateChange();
            return result;
        }

        public static void ExecutePendingInteraction()
        {
            if (PendingInteractions.Count == 0)
            {
                Debug.LogWarning("There was an attempt to execute an screen interaction but the queue was empty.");
                return;
            }

            // The interaction is dequeued before it executes, so the next head's OnPending runs
            // before this interaction's Execute.
            DequeueScreenInteraction().Execute();
        }
    }
}

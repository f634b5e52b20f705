/*
 * Runs a weighted, repeatable lottery over a list of configured events, where at most one entry
 * gets the positive outcome and every other entry runs negatively. The runner takes a seed from
 * SaveRandomizerHashes by its hash type and combines it with the event ID into a roll through
 * SaveRandomizer. It then walks the list once, comparing the roll with running weight fractions.
 * Each instance fires its Unity events and applies its behavior to its target, so the same hash
 * and ID always pick the same winner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;

namespace ObraNex.ENA4 {
    
    [Serializable]
    public class SaveRandomizerMultiEventInstance {
        public enum Behavior {
            None = -1,
            SetActive,
            DontDestroy
        }

        [SerializeField, UsedImplicitly, Tooltip("An optional name for this event. This is only shown in the editor and not used otherwise.")]
        private string name;

        [Tooltip("The game object to target for event behavior. Some behaviors may not use or require a target.")]
        [SerializeField]
        private GameObject target;
        
        [SerializeField, Min(1), Tooltip("The probability weight of this event happening relative to all other events. The odds are calculated as weight divided by the sum of all weights (including this weight).")]
        private int weight = 10;

        /// <summary>
        /// SetActive and DontDestroy act on target; None only fires the Unity events and leaves the
        /// target alone.
        /// </summary>
        [SerializeField, Tooltip("What to do when this event occurs. The positive behavior is what happens when this event is chosen.\n\nIf the event is run when this event was not the one chosen we do the opposite (such as destroying it in DontDestroy or setting it inactive in SetActive).")]
        private Behavior positiveBehavior;
        
        // Events
        
        [SerializeField, Tooltip("Invoked any time this event is run. Executes with a bool value for the positive/negative state.")]
        private UnityEvent<bool> onEventRan = new();
        
        [SerializeField, Tooltip("Invoked only if this event was ran with a positive outcome.")]
        private UnityEvent onEventPositive = new();
        
        [SerializeField, Tooltip("Invoked only if this event was ran with a negative outcome.")]
        private UnityEvent onEventNegative = new();

        public int Weight => weight;
    
        // Routines
        
        public void RunEvent(bool isPositive) {
            // Listeners run before the behavior switch, so they see the target before SetActive
            // changes it or DontDestroy destroys it.
            onEventRan.Invoke(isPositive);
            if (isPositive) {
                onEventPositive.Invoke();
            } else {
                onEventNegative.Invoke();
            }
        
            switch (positiveBehavior) {
                case Behavior.SetActive:
                    target.SetActive(isPositive);
                    break;
                case Behavior.DontDestroy:
                    // The chosen entry keeps its target; only entries that lose are destroyed.
                    if (!isPositive) {
                        UnityEngine.Object.Destroy(target);
                    }
                    
                    break;
                case Behavior.None:
                    break;
                default:
                    Debug.LogError($"Unhandled positive behavior: {positiveBehavior}");
                    break;
            }
        }
    }

    [AddComponentMenu("ENA/ Save Randomizer/Multi-Event Runner")]
    public class SaveRandomizerMultiEventRunner : MonoBehaviour {
        [SerializeField, Header("Event Parameters"), Tooltip("Determines what circumstances the random event is consistent with.")]
        private SaveRandomizerHashes.HashType hashType;
        
        [SerializeField, Tooltip("The token that seeds the random outcome of this event occuring. Events with the same id occur with the same outcome (assuming same hash type).")]
        private string eventID;

        [SerializeField, Header("Evaluate Context"), Tooltip("When true will evaluate the random event when this component runs Start()")]
        private bool runEventOnStart = true;
        
        [SerializeField, Header("Evaluate Events"), Tooltip("A list of events to evaluate. Only one of which will have a positive outcome, all others will have a negative outcome.\n\nProbability of an event is: (weight / sum of all weights)")]
        private List<SaveRandomizerMultiEventInstance> events = new List<SaveRandomizerMultiEventInstance>();

        /// <summary>
        /// Read at evaluation time, so the Scene and SaveFile types reflect the scene and save
        /// current when Evaluate runs.
        /// </summary>
        private int BaseHash => SaveRandomizerHashes.GetHashByType(hashType);

        private void Start() {
            if (runEventOnStart) {
                Evaluate();
            }
        }
        
        // Routines
        
        public void Evaluate() {
            // Thresholds are cumulative: with weights 10, 30 and 60 (sum 100) the entries claim
            // rolls up to 0.1, 0.4 and 1.0, so a roll of 0.25 makes the second entry positive and
            // the first and third negative. hasSelected keeps later entries negative even though
            // their thresholds also exceed the roll, and every entry runs in list order.
            int sumSelected = 0;
            bool hasSelected = false;
            int sum = GetEventWeightSum();
            double selectionValue = SaveRandomizer.GetChanceRollValue(BaseHash, eventID);
            foreach (SaveRandomizerMultiEventInstance eventInstance in events) {
                sumSelected += eventInstance.Weight;
                // The double cast keeps the fraction from integer division, which would give 0 for
                // every entry but the last.
                if (!hasSelected && selectionValue <= sumSelected / (double)sum) {
                    eventInstance.RunEvent(true);
                    hasSelected = true;
                } else {
                    eventInstance.RunEvent(false);
                }
            }
        }

        private int GetEventWeightSum() {
            // The inspector Min attribute keeps each weight at least 1, so a non-empty list gives
            // a positive divisor; with an empty list Evaluate's loop never divides.
            return events.Sum(eventInstance => eventInstance.Weight);
        }
    }
}

/*
 * Maps case-insensitive string keys to UnityEvents set up in the inspector, so dialogue can fire
 * scene actions by name. Awake fills the lookup from the serialized list. If the same object has
 * an Interactable, Awake also hooks its trigger so that interacting makes this runner the HUD
 * dialogue's event runner. TriggerEvent then looks up a key and invokes its event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObraNex.ENA4.UI.HUD.Dialogue;
using UnityEngine;
using UnityEngine.Events;

namespace ObraNex.ENA4
{
    public class DialogueEventRunner : MonoBehaviour
    {
        [Serializable]
        public class DialogueEvent
        {
            [SerializeField]
            private string key;
            [SerializeField]
            private UnityEvent dialogueEvent;

            public string Key => key;
            public UnityEvent Event => dialogueEvent;

            public DialogueEvent(string key, UnityEvent dialogueEvent)
            {
                this.key = key;
                this.dialogueEvent = dialogueEvent;
            }
        }
        
        [SerializeField]
        private DialogueEvent[] events = Array.Empty<DialogueEvent>();

        private Interactable interactable;
        /// <summary>
        /// OrdinalIgnoreCase makes "Open" and "open" the same key, both when loading and in
        /// TriggerEvent.
        /// </summary>
        private readonly Dictionary<string, UnityEvent> eventLookup = new Dictionary<string, UnityEvent>(StringComparer.OrdinalIgnoreCase);

        private void Awake()
        {
            LoadEventList(events);

            // TryGetComponent leaves interactable null when there is no Interactable, so the check
            // in OnDestroy skips the unsubscribe.
            if (TryGetComponent(out interactable))
            {
                interactable.Triggered += Interactable_Triggered;
            }
        }

        private void OnDestroy()
        {
            if (interactable)
            {
                interactable.Triggered -= Interactable_Triggered;
            }
        }

        private void Interactable_Triggered()
        {
            HUDDialogue.Instance.EventRunner = this;
        }

        public void LoadEventList(DialogueEvent[] dialogueEvents)
        {
            foreach (var e in dialogueEvents)
            {
                // Dictionary.Add throws on a key already present, so keys must be unique, ignoring
                // case, across every list loaded into this runner, including the one Awake loads.
                eventLookup.Add(e.Key, e.Event);
            }
        }
                
        public void TriggerEvent(string key)
        {
            if (eventLookup.TryGetValue(key, out var e))
            {
                try
                {
                    // Listener exceptions are logged and not rethrown, so a failing event does not
                    // break the dialogue step that called it.
                    e.Invoke();
                }
                catch (Exception exception)
                {
                    Debug.LogError($"An exception ({exception.GetType().Name}) occurred during Dialogue Event \"{key}\".\n" +
                                   $"Please address this exception.");
                    Debug.LogException(exception);
                }
            }
            else
            {
                // Builds a quoted, space-separated list of the known keys for the warning, e.g.
                // keys open and close give "open" "close" with a trailing space.
                var options = eventLookup.Keys.Aggregate(string.Empty, (current, newKey) => current + $"\"{newKey}\" ");
                
                Debug.LogWarning($"Tried invoking {key} " + 
                                 $"event on {gameObject.name} but there is no event with that name.\n" +
                                 $"Choices are: {options}");
            }
        }
    }
}

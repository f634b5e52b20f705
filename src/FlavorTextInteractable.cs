using JetBrains.Annotations;
using ObraNex.ENA4.Rendering;
using ObraNex.ENA4.UI.HUD.Dialogue;
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4
{
    /// <summary>
    /// [HIGH-LEVEL SERVICE/UTILITY COMPONENT]: 
    /// Container object inheriting from <see cref="Interactable"/>, meaning that
    /// it can be interacted with on a condition.
    ///
    /// This specific component invokes events from using dialogue. Namely, it starts
    /// flavor dialogue that can be interacted to start.
    ///
    /// As flavor text, this uses the same dialogue system as your typical dialogue with specific inline dialogue events.
    /// Additionally, you can make the player look at this object by checking the 'Face Look At' checkbox in the inspector.
    /// </summary>
    public class FlavorTextInteractable : Interactable
    {
        [Header("Flavor Text")]
        [SerializeField] private string startNode = "Start";

        [Header("Text Events")]
        [SerializeField] private DialogueEventRunner.DialogueEvent[] flavorTextEvents = new DialogueEventRunner.DialogueEvent[0];

        [Tooltip("If the player should face the subject of conversation.")]
        [SerializeField] private bool faceLookAt = true;

        [SerializeField, ShowIf(nameof(faceLookAt))] private Transform LookAtOverride;

        private bool subscribed;
        private DialogueEventRunner dialogueEventRunner;

        /// <summary>
        /// Assigned before base.Awake so the default interact sound is in place for this type.
        /// </summary>
        private const string FlavorTextInteractEventRef = "event:/UI/Overlays/HUD/ui_interactor_interact";

        /// <summary>
        /// Stops a new flavour dialogue from starting while one is already running.
        /// </summary>
        public override bool IsReady => base.IsReady && !HUDDialogue.IsRunning;

        protected override void Awake()
        {
            interactEventRef = FlavorTextInteractEventRef;
            base.Awake();

            dialogueEventRunner = GetComponent<DialogueEventRunner>();

            // A runner is only added when events are set, but one already on the object is still
            // picked up either way.
            if (flavorTextEvents.Length > 0)
            {
                if (dialogueEventRunner == null)
                    dialogueEventRunner = gameObject.AddComponent<DialogueEventRunner>();

                dialogueEventRunner.LoadEventList(flavorTextEvents);
            }
        }

        protected override void OnTrigger()
        {
            RunDialogue(startNode);
        }

        /// <summary>
        /// Public entry point that counts a trigger and sets the cooldown without the interact
        /// sound, then starts the given node.
        /// </summary>
        public void StartDialogue(string targetNode)
        {
            NotifyOnTrigger();
            RunDialogue(targetNode);
        }
        
        private void RunDialogue(string targetNode)
        {
            HUDDialogue.StartDialogue(targetNode);
            // No subject when faceLookAt is off; otherwise the override if it is set, else this
            // object.
            HUDDialogue.SetSubject(faceLookAt ? LookAtOverride != null ? LookAtOverride : transform : null);

            // The flag keeps repeat dialogues from adding the end handler twice.
            if (!subscribed)
            {
                HUDDialogue.DialogueEnded += HUDDialogue_DialogueEnded;
                subscribed = true;
            }
        }

        /// <summary>
        /// Removes itself once the dialogue ends, so only this object's own dialogue keeps the
        /// subscription alive.
        /// </summary>
        private void HUDDialogue_DialogueEnded()
        {
            HUDDialogue.DialogueEnded -= HUDDialogue_DialogueEnded;
            subscribed = false;
        }
    }
}

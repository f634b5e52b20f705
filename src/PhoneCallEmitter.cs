/*
 * Queues phone-call dialogue. The public EnqueueDialogue applies optional move and look overrides
 * and queues a FroggyCallScreenInteraction, while EnqueueOutgoingCall waits and then starts
 * passive dialogue directly. Every route checks onlyExecuteOnce against hasEverEnqueued, invokes
 * onExecute and loads npcVariables before proceeding, and sets hasEverEnqueued only after
 * something is queued or started.
 */
using System.Collections;
using JetBrains.Annotations;
using ObraNex.ENA4.UI;
using ObraNex.ENA4.UI.HUD.Dialogue;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;

namespace ObraNex.ENA4
{
    [PublicAPI, AddComponentMenu("ENA/ Emitters/Phone Call Emitter")]
    public class PhoneCallEmitter : MonoBehaviour
    {
        [SerializeField, Tooltip("When true, prevent this emitter from triggering more than once in a single scene session."), 
            BoxGroup("Mechanics")]
        private bool onlyExecuteOnce = true;
        [SerializeField] private GameObject answerScreenEffect;
        [SerializeField] private NPCVariablesAsset npcVariables;

        [SerializeField, BoxGroup("Mechanics")]
        private UnityEvent onExecute;

        [SerializeField, Tooltip("The exact name of the dialogue node to start dialogue in when the player actives the screen interaction"),
            BoxGroup("Dialogue Options")]
        private string startNode = "FroggyCallNodeName";
        [SerializeField, Tooltip("Should the dialogue be active, restricting movement/interaction from the player?"), 
            BoxGroup("Dialogue Options")]
        private bool isActiveDialogue = true;

        [SerializeField, BoxGroup("Dialogue Options")]
        private Transform subjectOverride;
        [SerializeField, BoxGroup("Dialogue Options")]
        private Transform moveToOverride;
        
        [SerializeField, Min(0f), BoxGroup("Special")]
        private float outgoingCallDelay;
        
        /// <summary>
        /// Set after the first successful queue or start, so with onlyExecuteOnce only one call per
        /// component lifetime goes through.
        /// </summary>
        private bool hasEverEnqueued;

        private void OnDestroy()
        {
            // Drops the pending restriction if the object is destroyed during an outgoing call's
            // delay, since the stopped coroutine never reaches its own removal.
            GameContext.RemoveRestriction(this);
        }

        public void EnqueueDialogue()
        {
            // This early return also skips the overrides and event runner below, not just the
            // enqueue.
            if (onlyExecuteOnce && hasEverEnqueued) return;
            // Move and look overrides of a call that will be queued are applied first, so the
            // player is already heading there when the interaction appears.
            if (moveToOverride != null)
            {
                PlayerCore.Instance.Mover.SetMoveTarget(moveToOverride);
            }
            if (subjectOverride != null)
            {
                PlayerCore.Instance.Viewer.SetLookTarget(subjectOverride);
            }
            EnqueueDialogue(startNode, isActiveDialogue);
            // After queuing, this object's DialogueEventRunner, if any, becomes the HUD dialogue's
            // event runner.
            if (GetComponent<DialogueEventRunner>() != null)
            {
                HUDDialogue.Instance.EventRunner = GetComponent<DialogueEventRunner>();
            }
        }
        public void EnqueueActiveDialogue(string node) => EnqueueDialogue(node, true);
        public void EnqueuePassiveDialogue(string node) => EnqueueDialogue(node, false);
        public void EnqueueOutgoingCall(string node) => StartCoroutine(OutgoingCall(node));
        
        private IEnumerator OutgoingCall(string node)
        {
            if (onlyExecuteOnce && hasEverEnqueued)
                yield break;
                
            // The restriction, keyed by this component, signals a pending screen interaction for
            // the whole delay; with outgoingCallDelay 2 it lasts about two seconds.
            GameContext.SetRestriction(this, GameContext.RestrictContext.ScreenInteractionPending);

            if (outgoingCallDelay > 0)
                yield return new WaitForSeconds(outgoingCallDelay);
            
            GameContext.RemoveRestriction(this);
            
            // If dialogue is already running, the call is dropped without setting hasEverEnqueued,
            // so a later attempt can still go through.
            if (HUDDialogue.IsRunning)
                yield break;
            
            onExecute.Invoke();
            NPCVariables.LoadAsset(npcVariables);
            
            // Switches the player to the equipment keyed "empty" before dialogue starts; skipped
            // when no player instance exists.
            if (PlayerCore.Instance)
                PlayerCore.Instance.Equipment.SetActiveEquipmentByKey("empty");
            HUDDialogue.StartDialogue(node, active: false);
            hasEverEnqueued = true;
        }

        private void EnqueueDialogue(string node, bool active)
        {
            if (onlyExecuteOnce && hasEverEnqueued)
                return;
            
            onExecute.Invoke();
            NPCVariables.LoadAsset(npcVariables);
            
            // Determines whether the call should reset player movement/look values on accept. If it was overridden to move to a different target
            // assume it intends to keep them.
            bool resetOnAccept = subjectOverride != null || moveToOverride != null;
            // The call waits in ScreenInteractionQueue rather than opening dialogue now; the node,
            // answer effect and resetOnAccept travel with it.
            ScreenInteractionQueue.EnqueueScreenInteraction(new FroggyCallScreenInteraction(node, answerScreenEffect, resetOnAccept));
            hasEverEnqueued = true;
        }
    }
}

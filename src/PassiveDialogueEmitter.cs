/*
 * Sends dialogue requests to PassiveDialogueQueue.Current. A request is either picked by index
 * from the inspector-defined list or built on the fly from a node name, and each is tagged with
 * the NPCInteractable on this GameObject.
 */
using System;
using UnityEngine;

namespace ObraNex.ENA4
{
    /// <summary>
    /// Component for managing triggering passive dialogue
    /// </summary>
    [AddComponentMenu("ENA/ Emitters/Passive Dialogue Emitter")]
    public class PassiveDialogueEmitter : MonoBehaviour
    {
        [Serializable]
        public class DialogueRequest
        {
            public string startNode;
            public bool isPriorityMessage;
            /// <summary>
            /// Source and EventRunner are properties, so Unity does not serialize them; Awake fills
            /// them in for the inspector entries.
            /// </summary>
            public NPCInteractable Source { get; set; }
            public DialogueEventRunner EventRunner { get; set; }

            public DialogueRequest(string startNode, NPCInteractable source = null, bool isPriorityMessage = false)
            {
                this.startNode = startNode;
                this.isPriorityMessage = isPriorityMessage;
                Source = source;
            }
        }

        [SerializeField] private DialogueRequest[] requests = { new DialogueRequest("Message") };
        private NPCInteractable npcInteractable;
        private DialogueEventRunner dialogueEventRunner;

        private void Awake()
        {
            // GetComponent gives null when the component is absent, and that null is then stored
            // on every request.
            npcInteractable = GetComponent<NPCInteractable>();
            dialogueEventRunner = GetComponent<DialogueEventRunner>();
            foreach (var dialogueRequest in requests)
            {
                dialogueRequest.Source = npcInteractable;
                dialogueRequest.EventRunner = dialogueEventRunner;
            }
        }

        public void EnqueueMessage(int index)
        {
            // A bad index, whether negative or at least requests.Length, is logged instead of
            // thrown; other exceptions from the queue still propagate.
            try { PassiveDialogueQueue.Current.EnqueueMessage(requests[index]); }
            catch (IndexOutOfRangeException)
            {
                Debug.LogError("Tried to enqueue a message but its index was out of range.");
            }
        }

        /// <summary>
        /// Only Source is attached here; EventRunner stays at its default.
        /// </summary>
        public void EnqueueMessage(string nodeName) => PassiveDialogueQueue.Current.EnqueueMessage(new DialogueRequest(nodeName, npcInteractable));
        public void EnqueuePriorityMessage(string nodeName) => PassiveDialogueQueue.Current.EnqueueMessage(new DialogueRequest(nodeName, npcInteractable, isPriorityMessage: true));
    }
}

/*
 * Holds passive dialogue requests in a first-in, first-out queue and starts the next one whenever
 * the HUD dialogue is idle. It checks every frame and again right after each enqueue.
 */
using System.Collections;
using System.Collections.Generic;
using ObraNex.ENA4.UI.HUD.Dialogue;
using UnityEngine;

namespace ObraNex.ENA4
{
	public class PassiveDialogueQueue : MonoBehaviour
	{
		private static PassiveDialogueQueue current;
		public static PassiveDialogueQueue Current
		{
			get
			{
				// Created on first access. Unity's null check also replaces an instance whose
				// object was destroyed.
				if (current == null)
				{
					var newQueueObj = new GameObject("Passive Dialogue Queue");
					current = newQueueObj.AddComponent<PassiveDialogueQueue>();
				}
				return current;
			}
		}
		private readonly Queue<PassiveDialogueEmitter.DialogueRequest> requests = new Queue<PassiveDialogueEmitter.DialogueRequest>();

		private void Update()
		{
			EvaluateStartDialogue();
		}

		private void EvaluateStartDialogue()
		{
			// Starts at most one request per call.
			if (!HUDDialogue.IsRunning && requests.Count > 0)
			{
				RunDialogue(requests.Dequeue());
			}
		}
		
		private static void RunDialogue(PassiveDialogueEmitter.DialogueRequest dialogueRequest)
		{
			if (dialogueRequest.Source != null)
			{
				dialogueRequest.Source.StartDialoguePassive(dialogueRequest.startNode);
			} else 
			{
				// Without a source the HUD is started directly, with the event runner assigned
				// before the start.
				ObraNex.ENA4.UI.HUD.Dialogue.HUDDialogue.Instance.EventRunner = dialogueRequest.EventRunner;
				ObraNex.ENA4.UI.HUD.Dialogue.HUDDialogue.StartDialogue(dialogueRequest.startNode, false);
			}
		}

		public void EnqueueMessage(PassiveDialogueEmitter.DialogueRequest request)
		{
			if (request.isPriorityMessage)
			{
				// A priority request drops all waiting requests and advances the HUD's current
				// lines before taking their place.
				requests.Clear();
				HUDDialogue.Instance.ProgressAllDialogueLines();
			}
			requests.Enqueue(request);
			
			EvaluateStartDialogue();
		}
	}
}

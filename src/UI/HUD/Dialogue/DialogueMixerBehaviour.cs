/*
 * Lets a Timeline track drive a Yarn node in the HUD. Each frame it counts the track's clips that
 * have started and ended at the playhead, starts the node when the first clip begins, advances the
 * HUD one line at a time to keep up, and ends the node once every clip has ended. SetData must run
 * before playback.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace ObraNex.ENA4.UI.HUD.Dialogue
{
	public class DialogueMixerBehaviour : PlayableBehaviour
	{
		string node;

		NPCVariablesAsset npcVariables;

		bool didStartDialogue;
		bool didEndDialogue;
		bool isActiveDialogue;

		bool didSetVisibleState = false;

		public override void OnGraphStart(Playable playable)
		{
			didStartDialogue = false;
			didEndDialogue = false;
		}

		public override void OnGraphStop(Playable playable)
		{
			HUDDialogue instance = HUDDialogue.Instance;
			// If the graph stops before this track started its node, the node is started here.
			// StartDialogue sets didStartDialogue, so the next check can end the node in the same
			// call when the HUD is running it.
			if (Application.isPlaying && instance != null && didStartDialogue == false && instance.IsDialogueRunning == false)
			{
				StartDialogue(instance);
			}
			if (Application.isPlaying && instance != null && didStartDialogue && didEndDialogue == false && instance.IsDialogueRunning && instance.LastNodeStarted == node)
			{
				EndDialogue(instance);
			}
		}

		public override void OnPlayableCreate(Playable playable)
		{
		}

		public override void OnPlayableDestroy(Playable playable)
		{
		}

		public override void ProcessFrame(Playable playable, FrameData info, object playerData)
		{
			double time = playable.GetTime();
			int count = playable.GetInputCount();

			bool canFinishDialogue = true;
			int activeLine = -1;
			int binaryLine = -1;

			// activeLine and binaryLine are counts minus one. For clips spanning 0–1.5, 2–3.5 and
			// 4–5.5, time 3 gives activeLine 1 (two started) and binaryLine 0 (one ended).
			for (int i = 0; i < count; i++)
			{
				ScriptPlayable<DialoguePlayableBehaviour> playerPlayable = (ScriptPlayable<DialoguePlayableBehaviour>)playable.GetInput(i);
				DialoguePlayableBehaviour input = playerPlayable.GetBehaviour();

				if (time >= input.startTime)
				{
					activeLine++;
				}
				if (time >= input.endTime)
				{
					binaryLine++;
				}
				if (time < input.endTime)
				{
					canFinishDialogue = false;
				}
			}
			if (Application.isPlaying)
			{
				var instance = HUDDialogue.Instance;
				if (didStartDialogue == false && instance != null && instance.IsDialogueRunning == false && instance.LastNodeStarted != node && activeLine > -1)
				{
					StartDialogue(instance);
				}
				if (instance == null)
				{
					return;
				}
				// instance is known to exist from here on, for ending, advancing and visibility.
				if (canFinishDialogue && didEndDialogue == false && instance.IsDialogueRunning && instance.LastNodeStarted == node && didStartDialogue)
				{
					EndDialogue(instance);
				}
				else if (instance.IsDialogueRunning && instance.LastNodeStarted == node && instance.LineNumber < activeLine)
				{
					// At most one line is finished per frame, so after a jump of the playhead the
					// HUD catches up over several frames.
					instance.FinishLine();
				}
				// activeLine equal to binaryLine means every started clip has also ended, so the
				// playhead is between clips and the HUD is hidden. It is shown again once the
				// HUD's line number passes the last ended clip, and the flag limits each call to a
				// change.
				if (!didSetVisibleState && instance.IsDialogueRunning && activeLine == binaryLine)
				{
					didSetVisibleState = true;
					HUDDialogue.SetVisibleState(false);
				}
				else if(didSetVisibleState && instance.IsDialogueRunning && instance.LineNumber > binaryLine)
				{
					didSetVisibleState = false;
					HUDDialogue.SetVisibleState(true);
				}
			}
		}

		void StartDialogue(HUDDialogue instance)
		{
			didStartDialogue = true;
			
			NPCVariables.LoadAsset(npcVariables);
			HUDDialogue.StartDialogue(node, isActiveDialogue);
			instance.CurrentAdvanceMode = HUDDialogue.AdvanceMode.Explicit;
			instance.HasDirector = true;
		}
		void EndDialogue(HUDDialogue instance)
		{
			instance.ProgressAllDialogueLines();
			didEndDialogue = true;
		}
		
		public void SetData(string newNode, NPCVariablesAsset variables, bool isActive)
		{
			node = newNode;
			npcVariables = variables;
			isActiveDialogue = isActive;

			var database = HUDDialogueProjectManager.YarnProject;
		}
	}
}

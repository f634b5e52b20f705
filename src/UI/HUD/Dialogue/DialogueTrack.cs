/*
 * Timeline track that ties one Yarn node to its clips. When the mixer is built it hands the node
 * settings to DialogueMixerBehaviour, copies each clip's times onto its asset, and labels each
 * clip with the matching line of the node. In the editor it also warns about commands and variable
 * writes that a skipped cutscene could miss.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Yarn;
using Yarn.Unity;

namespace ObraNex.ENA4.UI.HUD.Dialogue
{
	[TrackClipType(typeof(DialoguePlayableAsset))]
	[TrackColor(0.4f, 0.4f, 0.2f)]
	public class DialogueTrack : TrackAsset
	{
		public string dialogueNode;
		public NPCVariablesAsset variables;
		public bool isActiveDialogue = true;
		/// <summary>
		/// Matches the leading run of non-whitespace, so "item_grant sword 1" yields "item_grant".
		/// </summary>
		private static readonly Regex GetUntilWhiteSpace = new Regex(@"\S*");
		private static readonly HashSet<string> InvalidCommands = new HashSet<string>()
		{
			"invoke",
			"invoke_after_dialogue",
			"view_overlay",
			"quest_start",
			"quest_set_objective",
			"quest_complete",
			"item_grant",
			"item_revoke",
			"item_purge",
			"local_equipment_grant",
			"local_equipment_revoke",
		};

		private static YarnProject YarnProject => HUDDialogueProjectManager.YarnProject;
		
		public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
		{
			var playable = ScriptPlayable<DialogueMixerBehaviour>.Create(graph, inputCount);

			playable.GetBehaviour().SetData(dialogueNode, variables, isActiveDialogue);

			var node = GetNode();

			var nodeLines = new List<string>();
			GetNodeLines(node, nodeLines);
			CheckForInvalidCommands(node);

			// A final label is added so that clips past the node's last line, or all clips when
			// the node is missing, still get text. With two lines and four clips, the last two
			// clips show the end-of-node message.
			nodeLines.Add(node == null ? "** ERROR: NODE NOT FOUND! **" : "** ERROR: END OF YARN NODE REACHED! **");

			int index = 0;
			foreach (var clip in GetClips())
			{
				if (clip.asset is DialoguePlayableAsset asset)
				{
					asset.startTime = clip.start;
					asset.endTime = clip.end;

					// index counts every clip in GetClips order, including other asset types, and
					// the clamp sends any index past the end to the final message.
					clip.displayName = nodeLines[Mathf.Clamp(index, 0, nodeLines.Count - 1)];
				}
				index++;
			}
			return playable;
		}
		private Node GetNode()
		{
			// Returns null when the project has no node by that name.
			return YarnProject.Program.Nodes.GetValueOrDefault(dialogueNode);
		}

		private static void CheckForInvalidCommands(Node node)
		{
			// Warnings are editor-only and need a resolved node.
			if (node == null || Application.isEditor == false)
			{
				return;
			}

			void TryClearInvalidCommand(Instruction instruction)
			{
				var match = GetUntilWhiteSpace.Match(instruction.Operands[0].StringValue);
				if (match.Groups.Count > 0 && InvalidCommands.Contains(match.Groups[0].Value))
				{
					Debug.LogWarning("Dialogue Track contains a YarnCommand \"" + match.Groups[0].Value + "\" which may have major consequences if the timeline does not progress far enough.\nUsing such command is discouraged because Timelines are not guaranteed to run from start to finish because of cutscene skipping.\nPlease consider moving this behavior outside of the timeline such as in Cutscene Begin event or elsewhere.");
				}
			}

			bool TryFilterCommands(Instruction instruction)
			{
				// Only commands and function calls that have an operand are checked, and the first
				// word of operand 0 is compared.
				if (instruction.Operands.Count <= 0) return false;
				switch (instruction.Opcode)
				{
					case Instruction.Types.OpCode.RunCommand:
					case Instruction.Types.OpCode.CallFunc:
						return true;
				}
				return false;
			}

			foreach (var instruction in node.Instructions.Where(TryFilterCommands))
			{
				TryClearInvalidCommand(instruction);
			}

			// One warning is logged per variable-store instruction.
			foreach (var instruction in node.Instructions.Where(x => x.Opcode == Instruction.Types.OpCode.StoreVariable))
			{
				Debug.LogWarning("Dialogue Track contains a StoreVariable request which may not occur due to dialogue skipping.\nPlease consider moving this behavior outside of the timeline unless missing this variable storage is not important\n\n");
			}
		}
		
		private void GetNodeLines(Node node, ICollection<string> nodeLines)
		{
			if (node == null) return;
			foreach (var instruction in node.Instructions.Where(x => x.Opcode == Instruction.Types.OpCode.RunLine))
			{
				// Operand 0 is the line ID, looked up in the en-US localization, so labels follow
				// the node's instruction order.
				var line = YarnProject.GetLocalization("en-US").GetLocalizedString(instruction.Operands[0].StringValue);
				nodeLines.Add(line);
			}
		}
	}
}

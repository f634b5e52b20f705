// Stand-in for Yarn Spinner's DialogueRunner (Yarn.Unity): runs a node's lines, options, commands and jumps through the views.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Yarn.Unity
{
	/// <summary>
	/// A line goes to every active view (RunLine); once all have called back it is dismissed
	/// (DismissLine) and the node goes on. OnViewRequestedInterrupt makes the views still on the
	/// line finish it (InterruptLine). Options go to the views (RunOptions) and the chosen one's
	/// lines run next. A command whose method returns an IEnumerator or Coroutine is waited for.
	/// The end of a node, &lt;&lt;stop&gt;&gt; or Stop() ends the dialogue (DialogueComplete).
	/// </summary>
	public class DialogueRunner : MonoBehaviour
	{
		private enum State
		{
			Idle,
			Running,
			Line,
			Dismissing,
			Options,
			Command
		}

		public YarnProject yarnProject;
		public VariableStorageBehaviour variableStorage;
		public DialogueViewBase[] dialogueViews = new DialogueViewBase[0];
		public StringUnityEvent onNodeStart = new StringUnityEvent();
		public StringUnityEvent onNodeComplete = new StringUnityEvent();
		public UnityEvent onDialogueStart = new UnityEvent();
		public UnityEvent onDialogueComplete = new UnityEvent();

		private readonly List<(string lineId, string label)> pendingOptions = new List<(string, string)>();
		private readonly List<DialogueViewBase> lineViews = new List<DialogueViewBase>();
		private readonly HashSet<DialogueViewBase> finishedViews = new HashSet<DialogueViewBase>();
		private List<string> optionLabels = new List<string>();
		private State state;
		private Node node;
		private int pc;
		private LocalizedLine currentLine;
		private int session;
		private int token;
		private bool stepping;
		private Coroutine commandRoutine;

		public bool IsDialogueRunning { get; private set; }

		public string CurrentNodeName { get; private set; }

		public void SetProject(YarnProject newProject)
		{
			// Only the reference is kept in this stub, whereas Yarn Spinner's SetProject also
			// loads the program into the dialogue and writes the project's declared initial values
			// into the variable storage.
			yarnProject = newProject;
		}

		public bool NodeExists(string nodeName)
		{
			return yarnProject != null && nodeName != null && yarnProject.Program.Nodes.ContainsKey(nodeName);
		}

		/// <summary>The node's tags, or null when there is no such node.</summary>
		public IEnumerable<string> GetTagsForNode(string nodeName)
		{
			return NodeExists(nodeName) ? yarnProject.Program.Nodes[nodeName].Tags : null;
		}

		public void StartDialogue(string startNode)
		{
			if (IsDialogueRunning)
			{
				Debug.LogError($"Can't start dialogue at \"{startNode}\": dialogue is already running ({CurrentNodeName}).");
				return;
			}
			if (!NodeExists(startNode))
			{
				Debug.LogError(yarnProject == null ? "Can't start dialogue: no Yarn project is set." : $"Can't start dialogue: no node named \"{startNode}\".");
				return;
			}
			session++;
			IsDialogueRunning = true;
			int started = session;
			foreach (DialogueViewBase view in Views())
			{
				view.requestInterrupt = OnViewRequestedInterrupt;
				view.DialogueStarted();
			}
			onDialogueStart?.Invoke();
			if (!IsDialogueRunning || session != started)
			{
				return;
			}
			EnterNode(startNode);
			Continue();
		}

		public void Stop()
		{
			if (!IsDialogueRunning)
			{
				return;
			}
			EndDialogue();
		}

		/// <summary>Asks the views still showing the current line to finish it now.</summary>
		public void OnViewRequestedInterrupt()
		{
			if (state != State.Line)
			{
				return;
			}
			int lineToken = token;
			foreach (DialogueViewBase view in lineViews.ToArray())
			{
				if (finishedViews.Contains(view))
				{
					continue;
				}
				DialogueViewBase target = view;
				target.InterruptLine(currentLine, () => ViewFinishedLine(target, lineToken));
				if (token != lineToken || state != State.Line)
				{
					return;
				}
			}
		}

		private List<DialogueViewBase> Views()
		{
			List<DialogueViewBase> views = new List<DialogueViewBase>();
			if (dialogueViews != null)
			{
				foreach (DialogueViewBase view in dialogueViews)
				{
					if (view != null && view.isActiveAndEnabled)
					{
						views.Add(view);
					}
				}
			}
			return views;
		}

		private void EnterNode(string nodeName)
		{
			node = yarnProject.Program.Nodes[nodeName];
			pc = 0;
			pendingOptions.Clear();
			CurrentNodeName = nodeName;
			onNodeStart?.Invoke(nodeName);
		}

		/// <summary>Runs instructions until one waits (a line, options, a command) or the dialogue ends.</summary>
		private void Continue()
		{
			state = State.Running;
			if (stepping)
			{
				return;
			}
			stepping = true;
			try
			{
				while (IsDialogueRunning && state == State.Running)
				{
					Step();
				}
			}
			finally
			{
				stepping = false;
			}
		}

		private void Step()
		{
			if (pc >= node.Instructions.Count)
			{
				onNodeComplete?.Invoke(CurrentNodeName);
				if (IsDialogueRunning && pc >= node.Instructions.Count)
				{
					EndDialogue();
				}
				return;
			}
			Instruction instruction = node.Instructions[pc++];
			switch (instruction.Opcode)
			{
				case Instruction.Types.OpCode.RunLine:
					RunLine(instruction.Operands[0].StringValue);
					break;
				case Instruction.Types.OpCode.RunCommand:
					RunCommand(instruction.Operands[0].StringValue);
					break;
				case Instruction.Types.OpCode.AddOption:
					pendingOptions.Add((instruction.Operands[0].StringValue, instruction.Operands[1].StringValue));
					break;
				case Instruction.Types.OpCode.ShowOptions:
					ShowOptions();
					break;
				case Instruction.Types.OpCode.JumpTo:
					pc = node.Labels[instruction.Operands[0].StringValue];
					break;
				case Instruction.Types.OpCode.RunNode:
					string target = instruction.Operands[0].StringValue;
					// A jump to a node that does not exist logs an error and ends the dialogue in
					// this stub, whereas Yarn Spinner's virtual machine throws when asked to enter
					// an unknown node.
					if (!NodeExists(target))
					{
						Debug.LogError($"Yarn: <<jump {target}>> in \"{CurrentNodeName}\": no such node.");
						EndDialogue();
						return;
					}
					onNodeComplete?.Invoke(CurrentNodeName);
					EnterNode(target);
					break;
				case Instruction.Types.OpCode.StoreVariable:
					Store(instruction.Operands[0].StringValue, instruction.Operands[1]);
					break;
				case Instruction.Types.OpCode.Stop:
					EndDialogue();
					break;
			}
		}

		private void RunLine(string lineId)
		{
			state = State.Line;
			int lineToken = ++token;
			currentLine = yarnProject.GetLocalization(null).GetLine(lineId);
			finishedViews.Clear();
			lineViews.Clear();
			lineViews.AddRange(Views());
			if (lineViews.Count == 0)
			{
				Dismiss(lineToken);
				return;
			}
			foreach (DialogueViewBase view in lineViews.ToArray())
			{
				DialogueViewBase target = view;
				target.RunLine(currentLine, () => ViewFinishedLine(target, lineToken));
				if (token != lineToken || state != State.Line)
				{
					return;
				}
			}
		}

		private void ViewFinishedLine(DialogueViewBase view, int lineToken)
		{
			if (lineToken != token || state != State.Line)
			{
				return;
			}
			finishedViews.Add(view);
			if (finishedViews.Count >= lineViews.Count)
			{
				Dismiss(lineToken);
			}
		}

		private void Dismiss(int lineToken)
		{
			state = State.Dismissing;
			int pending = lineViews.Count;
			if (pending == 0)
			{
				Continue();
				return;
			}
			foreach (DialogueViewBase view in lineViews.ToArray())
			{
				view.DismissLine(() =>
				{
					if (lineToken != token || state != State.Dismissing)
					{
						return;
					}
					pending--;
					if (pending == 0)
					{
						Continue();
					}
				});
				if (lineToken != token || state != State.Dismissing)
				{
					return;
				}
			}
		}

		private void ShowOptions()
		{
			state = State.Options;
			int optionToken = ++token;
			Localization localization = yarnProject.GetLocalization(null);
			DialogueOption[] options = new DialogueOption[pendingOptions.Count];
			optionLabels = new List<string>();
			for (int i = 0; i < options.Length; i++)
			{
				options[i] = new DialogueOption
				{
					DialogueOptionID = i,
					TextID = pendingOptions[i].lineId,
					Line = localization.GetLine(pendingOptions[i].lineId),
					IsAvailable = true
				};
				optionLabels.Add(pendingOptions[i].label);
			}
			pendingOptions.Clear();
			List<DialogueViewBase> views = Views();
			if (views.Count == 0)
			{
				Debug.LogWarning("Yarn: options to show but no dialogue view.");
			}
			foreach (DialogueViewBase view in views)
			{
				view.RunOptions(options, id => OptionSelected(id, optionToken));
				if (token != optionToken || state != State.Options)
				{
					return;
				}
			}
		}

		private void OptionSelected(int optionId, int optionToken)
		{
			if (optionToken != token || state != State.Options)
			{
				return;
			}
			if (optionId < 0 || optionId >= optionLabels.Count)
			{
				Debug.LogError($"Yarn: no option {optionId}.");
				return;
			}
			pc = node.Labels[optionLabels[optionId]];
			Continue();
		}

		private void RunCommand(string commandText)
		{
			int started = session;
			object result = YarnCommands.Run(commandText);
			if (!IsDialogueRunning || session != started || state != State.Running)
			{
				return;
			}
			if (result is IEnumerator || result is Coroutine)
			{
				state = State.Command;
				commandRoutine = StartCoroutine(WaitForCommand(result, started));
			}
		}

		private IEnumerator WaitForCommand(object wait, int started)
		{
			yield return wait;
			commandRoutine = null;
			if (IsDialogueRunning && session == started && state == State.Command)
			{
				Continue();
			}
		}

		private void Store(string variableName, Operand value)
		{
			if (variableStorage == null)
			{
				Debug.LogWarning($"Yarn: no variable storage for {variableName}.");
				return;
			}
			switch (value.ValueCase)
			{
				case Operand.ValueOneofCase.BoolValue:
					variableStorage.SetValue(variableName, value.BoolValue);
					break;
				case Operand.ValueOneofCase.FloatValue:
					variableStorage.SetValue(variableName, value.FloatValue);
					break;
				default:
					variableStorage.SetValue(variableName, value.StringValue);
					break;
			}
		}

		private void EndDialogue()
		{
			IsDialogueRunning = false;
			state = State.Idle;
			token++;
			pendingOptions.Clear();
			if (commandRoutine != null)
			{
				StopCoroutine(commandRoutine);
				commandRoutine = null;
			}
			CurrentNodeName = null;
			node = null;
			foreach (DialogueViewBase view in Views())
			{
				view.DialogueComplete();
			}
			onDialogueComplete?.Invoke();
		}
	}
}

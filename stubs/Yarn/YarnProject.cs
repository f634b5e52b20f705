// Stand-in for Yarn Spinner's YarnProject asset (Yarn.Unity): a JSON list of nodes compiled into plain instructions.
//
// The asset is its serialized fields as JSON (Resources/Addressables load it as any ScriptableObject):
//   {
//     "nodes": [
//       {
//         "title": "NodeName",
//         "tags": ["nolog", "skip_typewriter"],             node tags (optional)
//         "lines": [
//           "Speaker: a line of text #tag1 #tag2",          a line; a leading "Name:" is the speaker, trailing #tags its metadata
//           "A line with no speaker #line:my_id",            #line:ID sets the line id (else "line:NodeName-N")
//           "<<command arg1 \"arg two\">>",                a [YarnCommand("command")] method; arguments split on spaces, quotes group
//           "<<wait 1.5>>",                                   built in: waits (scaled seconds)
//           "<<set $variable to 3>>",                        stores a literal (number, true/false or text) in the variable storage
//           "-> First option #tag",                          options: consecutive "-> text" lines at one indentation
//           "    Speaker: said after the first option",      an option's own lines are indented deeper (spaces, a tab counts 4)
//           "-> Second option",
//           "    <<jump OtherNode>>",                        continues in another node
//           "<<stop>>"                                        ends the dialogue
//         ]
//       }
//     ]
//   }
// A node that reaches its end ends the dialogue. Nothing is evaluated: <<if>> and the like are not
// supported (they run as unknown commands), every option is available, and [YarnFunction]s are never called.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using Yarn.Markup;

namespace Yarn.Unity
{
	/// <summary>One node of the project as written in the asset.</summary>
	[Serializable]
	public class YarnNodeSource
	{
		public string title;
		public List<string> tags = new List<string>();
		public List<string> lines = new List<string>();
	}

	public class YarnProject : ScriptableObject
	{
		public List<YarnNodeSource> nodes = new List<YarnNodeSource>();

		private Program program;
		private Localization localization;
		private object compiledFrom;
		private int compiledCount;

		/// <summary>The compiled nodes (built from the JSON on first use).</summary>
		public Program Program
		{
			get
			{
				Compile();
				return program;
			}
		}

		/// <summary>One string table serves every locale.</summary>
		public Localization GetLocalization(string localeCode)
		{
			Compile();
			return localization;
		}

		private void Compile()
		{
			if (program != null && ReferenceEquals(compiledFrom, nodes) && (nodes == null || nodes.Count == compiledCount))
			{
				return;
			}
			compiledFrom = nodes;
			compiledCount = nodes?.Count ?? 0;
			program = new Program();
			localization = new Localization();
			if (nodes == null)
			{
				return;
			}
			foreach (YarnNodeSource source in nodes)
			{
				if (source == null || string.IsNullOrEmpty(source.title))
				{
					continue;
				}
				Node node = new Node { Name = source.title };
				if (source.tags != null)
				{
					node.Tags.AddRange(source.tags);
				}
				new NodeCompiler(node, localization).Compile(source.lines ?? new List<string>());
				program.Nodes[source.title] = node;
			}
		}

		/// <summary>Turns one node's lines into instructions.</summary>
		private sealed class NodeCompiler
		{
			private static readonly Regex SetPattern = new Regex(@"^set\s+(\$\w+)\s*(?:to|=)\s*(.+)$", RegexOptions.IgnoreCase);

			private readonly Node node;
			private readonly Localization localization;
			private readonly List<(int indent, string text)> lines = new List<(int, string)>();
			private int lineCount;
			private int labelCount;

			public NodeCompiler(Node node, Localization localization)
			{
				this.node = node;
				this.localization = localization;
			}

			public void Compile(List<string> source)
			{
				foreach (string raw in source)
				{
					if (string.IsNullOrWhiteSpace(raw))
					{
						continue;
					}
					int indent = 0;
					int i = 0;
					for (; i < raw.Length && (raw[i] == ' ' || raw[i] == '\t'); i++)
					{
						indent += raw[i] == '\t' ? 4 : 1;
					}
					lines.Add((indent, raw.Substring(i).TrimEnd()));
				}
				int index = 0;
				List<Instruction> compiled = new List<Instruction>();
				Block(ref index, int.MinValue, compiled);
				foreach (Instruction instruction in compiled)
				{
					if (instruction.Opcode == Instruction.Types.OpCode.Pop && instruction.Operands.Count == 1)
					{
						node.Labels[instruction.Operands[0].StringValue] = node.Instructions.Count;
					}
					else
					{
						node.Instructions.Add(instruction);
					}
				}
			}

			/// <summary>Compiles the lines indented at least minIndent, in order.</summary>
			private void Block(ref int index, int minIndent, List<Instruction> output)
			{
				while (index < lines.Count && lines[index].indent >= minIndent)
				{
					(int indent, string text) = lines[index];
					if (!text.StartsWith("->"))
					{
						Line(text, output);
						index++;
						continue;
					}
					List<(Instruction option, List<Instruction> body)> options = new List<(Instruction, List<Instruction>)>();
					while (index < lines.Count && lines[index].indent == indent && lines[index].text.StartsWith("->"))
					{
						string optionText = lines[index].text.Substring(2).Trim();
						index++;
						List<Instruction> body = new List<Instruction>();
						Block(ref index, indent + 1, body);
						string label = "L" + labelCount++;
						options.Add((new Instruction(Instruction.Types.OpCode.AddOption, new Operand(AddString(optionText)), new Operand(label)), body));
					}
					string end = "L" + labelCount++;
					foreach ((Instruction option, List<Instruction> _) in options)
					{
						output.Add(option);
					}
					output.Add(new Instruction(Instruction.Types.OpCode.ShowOptions));
					foreach ((Instruction option, List<Instruction> body) in options)
					{
						output.Add(Label(option.Operands[1].StringValue));
						output.AddRange(body);
						output.Add(new Instruction(Instruction.Types.OpCode.JumpTo, new Operand(end)));
					}
					output.Add(Label(end));
				}
			}

			private void Line(string text, List<Instruction> output)
			{
				if (!(text.StartsWith("<<") && text.EndsWith(">>")))
				{
					output.Add(new Instruction(Instruction.Types.OpCode.RunLine, new Operand(AddString(text))));
					return;
				}
				string command = text.Substring(2, text.Length - 4).Trim();
				string[] words = command.Split(new[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
				string name = words.Length > 0 ? words[0] : string.Empty;
				string rest = words.Length > 1 ? words[1].Trim() : string.Empty;
				Match set = SetPattern.Match(command);
				if (name == "jump")
				{
					output.Add(new Instruction(Instruction.Types.OpCode.RunNode, new Operand(rest)));
				}
				else if (name == "stop")
				{
					output.Add(new Instruction(Instruction.Types.OpCode.Stop));
				}
				else if (set.Success)
				{
					output.Add(new Instruction(Instruction.Types.OpCode.StoreVariable, new Operand(set.Groups[1].Value), Literal(set.Groups[2].Value.Trim())));
				}
				else if (name == "declare")
				{
				}
				else
				{
					output.Add(new Instruction(Instruction.Types.OpCode.RunCommand, new Operand(command)));
				}
			}

			/// <summary>A label marker while compiling; removed at the end, its place kept in Node.Labels.</summary>
			private static Instruction Label(string name)
			{
				return new Instruction(Instruction.Types.OpCode.Pop, new Operand(name));
			}

			private static Operand Literal(string value)
			{
				if (bool.TryParse(value, out bool flag))
				{
					return new Operand(flag);
				}
				if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float number))
				{
					return new Operand(number);
				}
				return new Operand(value.Trim('"'));
			}

			/// <summary>Puts a line (with its #tags) in the string table and returns its id.</summary>
			private string AddString(string text)
			{
				List<string> metadata = new List<string>();
				string id = null;
				string[] words = text.Split(' ');
				int keep = words.Length;
				while (keep > 0 && words[keep - 1].StartsWith("#"))
				{
					keep--;
				}
				for (int i = keep; i < words.Length; i++)
				{
					string tag = words[i].Substring(1);
					if (tag.StartsWith("line:"))
					{
						id = tag;
					}
					else if (tag.Length > 0)
					{
						metadata.Add(tag);
					}
				}
				id ??= $"line:{node.Name}-{lineCount}";
				lineCount++;
				localization.Add(id, string.Join(" ", words, 0, keep).Trim(), metadata.ToArray());
				return id;
			}
		}
	}

	/// <summary>The string table: line id to text and the line's #tags.</summary>
	public class Localization
	{
		private readonly Dictionary<string, string> strings = new Dictionary<string, string>();
		private readonly Dictionary<string, string[]> metadata = new Dictionary<string, string[]>();

		internal void Add(string id, string text, string[] tags)
		{
			strings[id] = text;
			metadata[id] = tags;
		}

		public string GetLocalizedString(string key) => strings.TryGetValue(key, out string text) ? text : null;

		internal string[] GetMetadata(string key) => metadata.TryGetValue(key, out string[] tags) ? tags : Array.Empty<string>();

		/// <summary>Builds the line the views receive: speaker split from the text as Yarn does ("Name: text").</summary>
		internal LocalizedLine GetLine(string id)
		{
			string text = GetLocalizedString(id) ?? string.Empty;
			string speaker = null;
			string withoutSpeaker = text;
			int colon = text.IndexOf(':');
			int bracket = text.IndexOf('[');
			if (colon > 0 && (bracket < 0 || bracket > colon))
			{
				speaker = text.Substring(0, colon).Trim();
				withoutSpeaker = text.Substring(colon + 1).TrimStart();
			}
			return new LocalizedLine
			{
				TextID = id,
				RawText = text,
				Text = new MarkupParseResult(text),
				CharacterName = speaker,
				TextWithoutCharacterName = new MarkupParseResult(withoutSpeaker),
				Metadata = GetMetadata(id)
			};
		}
	}
}

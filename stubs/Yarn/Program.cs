// Stand-in for Yarn Spinner's compiled program (Yarn, Yarn.Markup): nodes as lists of plain instructions.
using System.Collections.Generic;

namespace Yarn
{
	public class Program
	{
		public Dictionary<string, Node> Nodes { get; } = new Dictionary<string, Node>();
	}

	public class Node
	{
		public string Name { get; set; }
		public List<Instruction> Instructions { get; } = new List<Instruction>();
		/// <summary>Label name to instruction index, for option bodies.</summary>
		public Dictionary<string, int> Labels { get; } = new Dictionary<string, int>();
		public List<string> Tags { get; } = new List<string>();
	}

	/// <summary>
	/// The opcodes used here: RunLine (line id), RunCommand (command text), AddOption (line id,
	/// label), ShowOptions, JumpTo (label), RunNode (node name), StoreVariable (name, value), Stop.
	/// </summary>
	public class Instruction
	{
		public static class Types
		{
			public enum OpCode
			{
				JumpTo,
				RunLine,
				RunCommand,
				AddOption,
				ShowOptions,
				Pop,
				CallFunc,
				StoreVariable,
				Stop,
				RunNode
			}
		}

		public Types.OpCode Opcode { get; set; }
		public List<Operand> Operands { get; } = new List<Operand>();

		public Instruction(Types.OpCode opcode, params Operand[] operands)
		{
			Opcode = opcode;
			Operands.AddRange(operands);
		}
	}

	public class Operand
	{
		public enum ValueOneofCase
		{
			StringValue,
			BoolValue,
			FloatValue
		}

		public ValueOneofCase ValueCase { get; }
		public string StringValue { get; } = string.Empty;
		public bool BoolValue { get; }
		public float FloatValue { get; }

		public Operand(string value)
		{
			ValueCase = ValueOneofCase.StringValue;
			StringValue = value ?? string.Empty;
		}

		public Operand(bool value)
		{
			ValueCase = ValueOneofCase.BoolValue;
			BoolValue = value;
		}

		public Operand(float value)
		{
			ValueCase = ValueOneofCase.FloatValue;
			FloatValue = value;
		}
	}
}

namespace Yarn.Markup
{
	/// <summary>A line's text; markup is not parsed here, so the text is the line as written.</summary>
	public struct MarkupParseResult
	{
		public string Text;

		public MarkupParseResult(string text)
		{
			Text = text ?? string.Empty;
		}
	}
}

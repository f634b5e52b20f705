// Stand-in for Yarn Spinner's view side (Yarn.Unity): lines, options, the view base, the variable storage and the attributes.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Yarn.Markup;

namespace Yarn.Unity
{
	public class LocalizedLine
	{
		public string TextID;
		public string RawText;
		public MarkupParseResult Text;
		public MarkupParseResult TextWithoutCharacterName;
		/// <summary>The speaker ("Name: text"), or null.</summary>
		public string CharacterName;
		/// <summary>The line's #tags, without the '#' and without the line id.</summary>
		public string[] Metadata = Array.Empty<string>();
	}

	public class DialogueOption
	{
		public int DialogueOptionID;
		public string TextID;
		public LocalizedLine Line;
		public bool IsAvailable = true;
	}

	/// <summary>
	/// A view the DialogueRunner drives. The default bodies finish at once: RunLine, InterruptLine
	/// and DismissLine call their callback.
	/// </summary>
	public abstract class DialogueViewBase : MonoBehaviour
	{
		/// <summary>Set by the runner: asks it to interrupt the current line.</summary>
		public Action requestInterrupt;

		public virtual void DialogueStarted()
		{
		}

		public virtual void RunLine(LocalizedLine dialogueLine, Action onDialogueLineFinished)
		{
			onDialogueLineFinished?.Invoke();
		}

		public virtual void InterruptLine(LocalizedLine dialogueLine, Action onDialogueLineFinished)
		{
			onDialogueLineFinished?.Invoke();
		}

		public virtual void DismissLine(Action onDismissalComplete)
		{
			onDismissalComplete?.Invoke();
		}

		public virtual void RunOptions(DialogueOption[] dialogueOptions, Action<int> onOptionSelected)
		{
		}

		public virtual void DialogueComplete()
		{
		}
	}

	public abstract class VariableStorageBehaviour : MonoBehaviour
	{
		public abstract bool TryGetValue<T>(string variableName, out T result);

		public abstract void SetValue(string variableName, string stringValue);

		public abstract void SetValue(string variableName, float floatValue);

		public abstract void SetValue(string variableName, bool boolValue);

		public abstract void Clear();

		public abstract bool Contains(string variableName);

		public abstract void SetAllVariables(Dictionary<string, float> floats, Dictionary<string, string> strings, Dictionary<string, bool> bools, bool clear = true);

		public abstract (Dictionary<string, float> floats, Dictionary<string, string> strings, Dictionary<string, bool> bools) GetAllVariables();
	}

	[Serializable]
	public class StringUnityEvent : UnityEvent<string>
	{
	}

	/// <summary>Marks a method that a &lt;&lt;name args&gt;&gt; line calls: static, or on the component of the GameObject named by the first argument.</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class YarnCommandAttribute : Attribute
	{
		public string Name { get; set; }

		public YarnCommandAttribute(string name = null)
		{
			Name = name;
		}
	}

	/// <summary>Marks a function for Yarn expressions; expressions are not evaluated here, so it is never called.</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class YarnFunctionAttribute : Attribute
	{
		public YarnFunctionAttribute(string name = null)
		{
		}
	}
}

// Stand-in for console autofill (LMirman.VespaIO): what an autofill method reads and returns.
using System;
using System.Collections.Generic;
using System.Text;

namespace LMirman.VespaIO
{
	/// <summary>
	/// The typed line split into words (the command is word 0); the relevant word is the last one,
	/// empty when the line ends in a space.
	/// </summary>
	public class AutofillBuilder
	{
		public struct Word
		{
			public string text;
		}

		public AutofillBuilder(IList<string> words, IEnumerable<string> exclusions)
		{
			Words = new Word[words.Count];
			for (int i = 0; i < words.Count; i++)
			{
				Words[i] = new Word { text = words[i] };
			}
			RelevantWordIndex = words.Count - 1;
			Exclusions = new HashSet<string>(exclusions ?? Array.Empty<string>(), StringComparer.OrdinalIgnoreCase);
		}

		public Word[] Words { get; }
		public int RelevantWordIndex { get; }

		/// <summary>The index of the relevant word among the command's parameters.</summary>
		public int RelevantParameterIndex => RelevantWordIndex - 1;

		/// <summary>Values already offered, to skip so that asking again gives the next one.</summary>
		public HashSet<string> Exclusions { get; }

		public string GetRelevantWordText() => Words[RelevantWordIndex].text;

		/// <summary>An autofill that puts <paramref name="newWord"/> in place of the relevant word.</summary>
		public AutofillValue CreateAutofill(string newWord)
		{
			StringBuilder line = new StringBuilder();
			for (int i = 0; i < Words.Length; i++)
			{
				string word = i == RelevantWordIndex ? newWord : Words[i].text;
				if (i > 0)
				{
					line.Append(' ');
				}
				line.Append(word.Length == 0 || word.Contains(" ") ? $"\"{word}\"" : word);
			}
			return new AutofillValue(newWord, line.ToString());
		}
	}

	public class AutofillValue
	{
		public AutofillValue(string word, string line)
		{
			Word = word;
			Line = line;
		}

		/// <summary>The suggested word.</summary>
		public string Word { get; }

		/// <summary>The whole line with the suggestion in place.</summary>
		public string Line { get; }
	}
}

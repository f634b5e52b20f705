/*
 * Keeps a capped, priority-aware log of dialogue entries, each holding a capped list of recorded
 * lines. An entry's effective priority comes from its stored priority and its line count. AddEntry
 * uses that derived value to decide which older entries of the same priority to drop before it
 * enforces the overall cap. Readers get entries and lines newest first, with null entries and
 * empty lines skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using JetBrains.Annotations;

namespace ObraNex.ENA4
{
	[System.Serializable][PublicAPI]
	public class SaveDataDialogueLog {
		public const int MaxEntryCount = 16;
		/// <summary>
		/// Worked values with MaxEntryCount 16: MaxStandardCount is 16 &gt;&gt; 1 = 8 and
		/// MaxMajorCount is (int)(16 * 0.375f) = 6.
		/// </summary>
		public const int MaxStandardCount = MaxEntryCount >> 1;
		public const int MaxMajorCount = (int)(MaxEntryCount * 0.375f);
		/// <summary>
		/// Line-count thresholds used by GetMinimumPriority: fewer than 4 lines gives Standard, 4
		/// to 7 gives Major, and 8 or more gives Critical.
		/// </summary>
		public const int MajorEntryLength = 4;
		public const int CriticalEntryLength = 8;


		[JsonIgnore]
		public int EntryCount => entries.Count;


		[JsonProperty]
		private List<Entry> entries = new(MaxEntryCount);


		public IEnumerable<Entry> GetRecentEntries() {
			for (int i = entries.Count - 1; i >= 0; i--) {
				if (entries[i] != null) {
					yield return entries[i];
				}
			}
		}

		public void AddEntry([NotNull] Entry entry) {
			// Each case makes room for the new entry. A budget of the maximum minus one keeps only
			// the newest 7 Standard or 5 Major entries. Every case then falls into default, which
			// drops the oldest entries until fewer than 16 remain. Critical entries skip the
			// per-priority trim.
			switch (entry.Priority) {
				default:
					while (entries.Count > 0 && entries.Count >= MaxEntryCount) {
						entries.RemoveAt(0);
					}

					break;
				case Priority.Standard:
					RemoveExcessOfPriority(Priority.Standard, MaxStandardCount - 1);
					goto default;
				case Priority.Major:
					RemoveExcessOfPriority(Priority.Major, MaxMajorCount - 1);
					goto default;
			}

			entries.Add(entry);
		}

		private void RemoveExcessOfPriority(Priority priority, int budget) {
			// Walks from newest to oldest so the budget is spent on the most recent matches and
			// the older matches are removed. Removing at i while walking backward leaves the
			// indices still to be visited unchanged. Null slots are dropped along the way.
			for (int i = entries.Count - 1; i >= 0; i--) {
				if (entries[i] == null) {
					entries.RemoveAt(i);
				} else if (entries[i].Priority == priority) {
					if (budget <= 0) {
						entries.RemoveAt(i);
					} else {
						budget--;
					}
				}
			}
		}

		public int GetEntryCountOfPriority(Priority priority) {
			return entries.Where(entry => entry != null).Count(entry => entry.Priority == priority);
		}


		[System.Serializable][PublicAPI]
		public class Entry {
			public const string DefaultEntryName = "Recent Conversation";
			private const int MaxLineCount = 48;
			private const int MaxLineCharLength = 512;


			[JsonIgnore]
			public Priority Priority => (Priority)Math.Max((int)GetMinimumPriority(), (int)priority);

			[JsonProperty]
			private Priority priority = Priority.Standard;

			[JsonIgnore]
			public string EntryName => entryName;

			[JsonIgnore]
			public int LineCount => lines.Count;


			[JsonProperty]
			private List<string> lines = new(MaxLineCount);

			[JsonProperty]
			private string entryName = DefaultEntryName;


			private Entry() { }
			private Entry(string entryName) {
				this.entryName = entryName;
			}

			public Entry(string entryName, Priority priority) {
				this.entryName = entryName;
				this.priority = priority;
			}


			public IEnumerable<string> GetRecentLines() {
				for (int i = lines.Count - 1; i >= 0; i--) {
					if (!string.IsNullOrEmpty(lines[i])) {
						yield return lines[i];
					}
				}
			}

			public void RecordLine(string line) {
				// Drops the oldest lines until fewer than 48 remain, so adding the new line leaves
				// at most 48. The line is cut to its first 512 characters.
				while (lines.Count > 0 && lines.Count >= MaxLineCount) {
					lines.RemoveAt(0);
				}

				lines.Add(LimitString(line, MaxLineCharLength));
			}


			public void SetName(string value) {
				// Null, empty or whitespace-only names fall back to DefaultEntryName.
				entryName = string.IsNullOrWhiteSpace(value) ? DefaultEntryName : value;
			}

			public void SetPriority(Priority value) {
				priority = value;
			}

			public void ClearAllLines() {
				lines.Clear();
			}


			private static string LimitString(string input, int maxLength) {
				if (input.Length <= maxLength) {
					return input;
				}

				return input[0..(maxLength - 0)];
			}

			private Priority GetMinimumPriority() {
				if (lines.Count >= CriticalEntryLength) {
					return Priority.Critical;
				}

				if (lines.Count < MajorEntryLength) {
					return Priority.Standard;
				}

				return Priority.Major;
			}
		}



		[PublicAPI]
		public enum Priority {
			Standard,
			Major,
			Critical
		}
	}
}

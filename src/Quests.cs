using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using JetBrains.Annotations;
using LMirman.Utilities.LookupTable;
using LMirman.VespaIO;
using Yarn.Unity;

namespace ObraNex.ENA4
{
	/// <summary>
	/// Primary system for managing quest save data.
	/// </summary>
	[PublicAPI]
	public static class Quests
	{
		private static readonly LookupTable<Quest> QuestLookup;
		
		/// <summary>
		/// Gets a lookup of all quests registered to the game.
		/// </summary>
		public static Dictionary<string, Quest> Lookup => QuestLookup.Lookup;
		
		/// <summary>
		/// Gets a list of all quests registered to the game.
		/// </summary>
		public static IEnumerable<Quest> QuestList => QuestLookup.List;


		static Quests()
		{
			// Case-insensitive comparer so that console input and save keys match regardless of
			// capitalisation. The table is loaded once, eagerly, on first use of this class.
			QuestLookup = new LookupTable<Quest>(
				"Collections/Quests",
				autoUpdateOnAssetBundleInit: false,
				comparer: StringComparer.OrdinalIgnoreCase
			);
			QuestLookup.ReloadResource();
		}
		
		/// <returns>True when the quest is not stage: Inactive</returns>
		public static bool DoesQuestExist(string questKey)
		{
			var qProgress = GetQuestProgress(questKey);
			// A missing save entry or no loaded save counts as not existing.
			return qProgress != null && qProgress.Stage != SaveDataPlayerQuestData.Stage.Inactive;
		}
		
		/// <returns>True when the quest is stage: Inactive</returns>
		public static bool IsQuestInactive(string questKey)
		{
			var qProgress = GetQuestProgress(questKey);
			// Mirror of DoesQuestExist: missing progress counts as inactive, so exactly one of the
			// two is always true.
			return qProgress == null || qProgress.Stage == SaveDataPlayerQuestData.Stage.Inactive;
		}
		
		/// <returns>True when the quest is stage: InProgress</returns>
		public static bool IsQuestInProgress(string questKey)
		{
			var qProgress = GetQuestProgress(questKey);
			return qProgress is { Stage: SaveDataPlayerQuestData.Stage.InProgress };
		}
		
		/// <returns>True when the quest is stage: Completed</returns>
		public static bool IsQuestCompleted(string questKey)
		{
			var qProgress = GetQuestProgress(questKey);
			return qProgress is { Stage: SaveDataPlayerQuestData.Stage.Completed };
		}
		
		/// <returns>True when the quest is stage: Completed</returns>
		public static bool IsQuestCompleted([CanBeNull] SaveDataPlayerQuestData.QuestProgress questProgress)
			=> questProgress is { Stage: SaveDataPlayerQuestData.Stage.Completed };
		
		/// <returns>True when the quest is stage: Failed</returns>
		public static bool IsQuestFailed(string questKey)
		{
			var qProgress = GetQuestProgress(questKey);
			return qProgress is { Stage: SaveDataPlayerQuestData.Stage.Failed };
		}
		
		/// <returns>True when the quest is stage: Failed</returns>
		public static bool IsQuestFailed([CanBeNull] SaveDataPlayerQuestData.QuestProgress questProgress)
			=> questProgress is { Stage: SaveDataPlayerQuestData.Stage.Failed };
		
		/// <returns>True when the quest is stage: Completed or Failed</returns>
		public static bool IsQuestFinalized(string questKey)
		{
			var qProgress = GetQuestProgress(questKey);
			return qProgress is { Stage: var stage } && MathExtensions.IsFinalizedState(stage);
		}
		
		/// <returns>True when the quest is stage: Completed or Failed</returns>
		public static bool IsQuestFinalized([CanBeNull] SaveDataPlayerQuestData.QuestProgress questProgress)
			=> questProgress is { Stage: var stage } && MathExtensions.IsFinalizedState(stage);

		/// <returns>True when the progress exists and meets the objective completion threshold</returns>
		private static bool IsObjectiveCompleted(Quest.Objective objective, SaveDataPlayerQuestData.ObjectiveProgress progress)
		{
			// No progress entry means the objective is treated as not complete, whatever its goal
			// is.
			return progress?.GetIsCompleted(objective) ?? false;
		}
		
		/// <remarks>
		/// When the quest or objective does not exist, this will be considered incomplete
		/// </remarks>
		/// <returns>True when the progress is greater than (or equal to) the objective completion threshold</returns>
		public static bool IsObjectiveCompleted(string questKey, string objectiveKey)
		{
			Quest.Objective objective = GetObjectiveProperties(questKey, objectiveKey);
			SaveDataPlayerQuestData.ObjectiveProgress progress = GetObjectiveProgress(questKey, objectiveKey);
			// objective may be null here when the quest or key is unknown. The null is passed
			// straight to GetIsCompleted whenever a progress entry exists.
			return progress?.GetIsCompleted(objective) ?? false;
		}
		
		private static Quest GetQuest(string questKey)
			=> Lookup.GetValueOrDefault(questKey);

		private static Quest.Objective GetObjectiveProperties(string questKey, string objectiveKey)
		{
			return Lookup.TryGetValue(questKey, out Quest quest) ? quest.GetObjective(objectiveKey) : null;
		}

		/// <returns>
		/// The current objective (where completion value has not met the target value) or NULL when either:
		/// a) objective doesn't exist (no progress exists)
		/// or
		/// b) quest is complete (no objectives remain).
		/// </returns>
		public static Quest.Objective GetCurrentObjective(string questKey)
		{
			// Get Quest
			var quest = GetQuest(questKey);
			if (quest == null)
			{
				return null;
			}

			// Get Progress
			SaveDataPlayerQuestData.QuestProgress qProgress = GetQuestProgress(quest.Key);
			if (qProgress == null)
			{
				return null;
			}

			return GetCurrentObjective(quest, qProgress);
		}
		
		/// <returns>
		/// The current objective (where completion value has not met the target value) or NULL when quest is complete
		/// (no objectives remain).
		/// </returns>
		public static Quest.Objective GetCurrentObjective(Quest quest, SaveDataPlayerQuestData.QuestProgress questProgress)
		{
			// Completed and failed quests have no current objective, even if some objectives never
			// reached their goal.
			if (questProgress.Stage.IsFinalizedState())
			{
				return null;
			}
			
			// Search for first objective to not fully complete
			foreach (var objective in quest.Objectives)
			{
				SaveDataPlayerQuestData.ObjectiveProgress progress = GetObjectiveProgress(questProgress, objective.Key);
				var isComplete = IsObjectiveCompleted(objective, progress);
					
				if (!isComplete)
				{
					return objective;
				}
			}

			// Also reached by a quest in progress whose objective list is empty.
			return null;
		}
		

		/// <returns>The quest save data associated with either id or name, depending on underlying game mechanics.</returns>
		public static SaveDataPlayerQuestData.QuestProgress GetQuestProgress(string questKey)
		{
			// Returns null when no save is loaded, so every query above reports inactive or
			// incomplete before a save exists.
			return SaveFile.CurrentSave?.QuestData.GetQuestProgress(questKey);
		}

		public static SaveDataPlayerQuestData.ObjectiveProgress GetObjectiveProgress(SaveDataPlayerQuestData.QuestProgress questProgress, string objectiveKey)
		{
			return SaveFile.CurrentSave?.QuestData.GetObjectiveProgress(questProgress, objectiveKey);
		}
		
		public static SaveDataPlayerQuestData.ObjectiveProgress GetObjectiveProgress(string questKey, string objectiveKey)
		{
			return SaveFile.CurrentSave?.QuestData.GetObjectiveProgress(questKey, objectiveKey);
		}

		public static SaveDataPlayerQuestData.Stage GetQuestStage(string questKey)
		{
			// getting the quest stage will return null if the quest doesn't exist
			return GetQuestProgress(questKey)?.Stage ?? SaveDataPlayerQuestData.Stage.Inactive;
		}
		
		/* ========================= */
		// Console Commands
		/* ========================= */
		
		[VespaCommand("quest_start", Cheat = true)]
		public static void ActivateQuest(string key, bool notify = true)
		{
			SaveFile.CurrentSave?.QuestData.ActivateQuest(key, notify);
		}
		
		[VespaCommand("quest_objective", Cheat = true)]
		public static void SetObjectiveProgress(string questKey, string objectiveKey, float completionValue, bool notify = true)
		{
			SaveFile.CurrentSave?.QuestData.SetObjectiveProgress(questKey, objectiveKey, completionValue, notify);
		}
		
		[VespaCommand("quest_complete", Cheat = true)]
		public static void CompleteQuest(string key, bool notify = true)
		{
			SaveFile.CurrentSave?.QuestData.CompleteQuest(key, notify);
		}
		
		[VespaCommand("quest_fail", Cheat = true)]
		public static void FailQuest(string key)
		{
			SaveFile.CurrentSave?.QuestData.FailQuest(key);
		}
		
		[VespaCommand("quest_revoke", Cheat = true)]
		public static void RevokeQuest(string key)
		{
			SaveFile.CurrentSave?.QuestData.RevokeQuest(key);
		}
		
		[CommandAutofill("quest_start")]
		private static AutofillValue GetQuestStartAutofill(AutofillBuilder builder)
		{
			// Autofill is only offered for the quest key; the notify flag gets no suggestion.
			if (builder.RelevantParameterIndex != 0)
			{
				return null; // we don't need to autofill other params other than the first.
			}

			string keyText = builder.GetRelevantWordText();
			
			// Loop through the quests that we have
			foreach (string key in Lookup.Keys)
			{
				// Returns the first key that matches and is not excluded. The builder's exclusions
				// let repeated requests cycle to later matches.
				if(key.StartsWith(keyText, StringComparison.OrdinalIgnoreCase) && !builder.Exclusions.Contains(key))
				{
					return builder.CreateAutofill(key);
				}
			}

			return null;
		}
		
		[CommandAutofill("quest_objective")]
		private static AutofillValue GetQuestObjectiveAutofill(AutofillBuilder builder)
		{
			string keyText = builder.GetRelevantWordText();

			if (builder.RelevantParameterIndex == 0)
			{
				// First show keys of existing (or active) quests, to make things easier to fill out. Active quests are
				// typically anything that the player has had a role in (anything that has seen existence in the game).
				if (SaveFile.CurrentSave != null)
				foreach (var metaProgress in SaveFile.CurrentSave.QuestData.AllQuestProgress)
				{
					// Makes much more sense to modify quests that are already active
					if (metaProgress.Value.Stage.IsFinalizedState())
					{
						continue;
					}
					
					// See if this autofill can be applied to this key
					if(metaProgress.Key.StartsWith(keyText, StringComparison.OrdinalIgnoreCase) && !builder.Exclusions.Contains(metaProgress.Key))
					{
						return builder.CreateAutofill(metaProgress.Key);
					}
				}
				
				// Then show keys for quests that haven't been activated yet
				foreach (string key in Lookup.Keys)
				{
					// See if this autofill can be applied to this key
					if(key.StartsWith(keyText, StringComparison.OrdinalIgnoreCase) && !builder.Exclusions.Contains(key))
					{
						return builder.CreateAutofill(key);
					}
				}
			}
			else if (builder.RelevantParameterIndex == 1)
			{
				// The quest key is the word just before the objective word. Keys are looked up
				// without case sensitivity.
				var questKey = builder.Words[builder.RelevantWordIndex - 1].text;
				var quest = GetQuest(questKey);
				if (quest != null)
				{
					// Autofill for objective keys
					foreach (var objective in quest.Objectives)
					{
						if(objective.Key.StartsWith(keyText, StringComparison.OrdinalIgnoreCase) && !builder.Exclusions.Contains(objective.Key))
						{
							return builder.CreateAutofill(objective.Key);
						}
					}
				}
			}
			else if (builder.RelevantParameterIndex == 2)
			{
				var questKey = builder.Words[builder.RelevantWordIndex - 2].text;
				var objectiveKey = builder.Words[builder.RelevantWordIndex - 1].text;
				var quest = GetQuest(questKey);
				if (quest == null)
				{
					return null;
				}

				var objective = quest.GetObjective(objectiveKey);
				if (objective == null)
				{
					return null;
				}

				// Suggests the value that completes the objective, written with invariant culture
				// so that "1.5" never appears as "1,5" to the parser.
				return builder.CreateAutofill(objective.ProgressGoal.ToString(CultureInfo.InvariantCulture));
			}

			return null;
		}
		
		[CommandAutofill("quest_complete"), CommandAutofill("quest_fail"), CommandAutofill("quest_revoke")]
		private static AutofillValue GetQuestCompleteAutofill(AutofillBuilder builder)
		{
			if (builder.RelevantParameterIndex != 0)
			{
				return null; // no need to autofill for other params if we're only interested in the first one.
			}

			string keyText = builder.GetRelevantWordText();
			
			// First show keys of existing (or active) quests, to make things easier to fill out. Active quests are typically
			// anything that the player has had a role in (anything that has seen existence in the game).
			if (SaveFile.CurrentSave != null)
			foreach (var metaProgress in SaveFile.CurrentSave.QuestData.AllQuestProgress)
			{
				// Hiding finalized quests because attempting to complete or fail them won't do anything.
				if (metaProgress.Value.Stage.IsFinalizedState())
				{
					continue;
				}
				
				// See if this autofill can be applied to this key
				if(metaProgress.Key.StartsWith(keyText, StringComparison.OrdinalIgnoreCase) && !builder.Exclusions.Contains(metaProgress.Key))
				{
					return builder.CreateAutofill(metaProgress.Key);
				}
			}

			// Then show keys strictly keys for quests that haven't been activated yet
			foreach (string key in Lookup.Keys)
			{
				// See if this autofill can be applied to this key
				if(key.StartsWith(keyText, StringComparison.OrdinalIgnoreCase) && !builder.Exclusions.Contains(key))
				{
					return builder.CreateAutofill(key);
				}
			}

			return null;
		}
	}
}

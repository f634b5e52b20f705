/*
 * Stores each quest's stage and timestamps plus per-objective completion values, keyed
 * case-insensitively by quest and objective key. Lookups create missing quest and objective
 * records on demand. Stage changes go through QuestProgress.SetStage, which stamps the start,
 * update and finalized times. ActivateQuest, SetObjectiveProgress and CompleteQuest compare stages
 * and the current objective from Quests to decide whether a quest auto-completes and which HUD
 * notification plays. Stage and completion changes flag the quest part of the save as dirty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObraNex.ENA4.UI.HUD;
using Newtonsoft.Json;
using UnityEngine;

namespace ObraNex.ENA4
{
	[Serializable]
	public class SaveDataPlayerQuestData {
		public enum Stage {
			Failed = -1,
			Inactive = 0,
			InProgress = 1,
			Completed = 2
		}


		[JsonProperty]
		private Dictionary<string, QuestProgress> quests = new(StringComparer.OrdinalIgnoreCase);


		[JsonIgnore]
		public IEnumerable<KeyValuePair<string, QuestProgress>> AllQuestProgress => quests;


		/// <summary>
		/// Adds a progress record for every non-null quest in Quests.QuestList and an objective
		/// record for each non-null objective that lacks one. Existing records are left as they
		/// are.
		/// </summary>
		public void ValidateQuestData() {
			foreach (Quest quest in Quests.QuestList) {
				if (quest == null) {
					continue;
				}

				if (!quests.TryGetValue(quest.Key, out QuestProgress questProgress)) {
					questProgress = new QuestProgress();
					quests.Add(quest.Key, questProgress);
                }

				foreach (var objective in quest.Objectives.Where(objective => objective != null && !questProgress.GetHasObjectiveProgressData(objective.Key))) {
					questProgress.CreateNewObjectiveProgress(objective.Key);
				}
			}
		}

		public QuestProgress GetQuestProgress(string questKey) {
			if (quests.TryGetValue(questKey, out var questProgress)) {
				return questProgress;
			}

			// A missing quest is created in the Inactive stage and returned without flagging the
			// save as dirty.
			quests.Add(questKey, new QuestProgress());
			if (quests.TryGetValue(questKey, out questProgress)) {
				return questProgress;
			}

			return null;
		}

		public ObjectiveProgress GetObjectiveProgress(string questKey, string objectiveKey) {
			QuestProgress questProgress = GetQuestProgress(questKey);
			if (questProgress == null) {
				return null;
			}

			return GetObjectiveProgress(questProgress, objectiveKey);
		}

		public ObjectiveProgress GetObjectiveProgress(QuestProgress questProgress, string objectiveKey) {
			// A missing objective gets a fresh record with completion 0.
			if (!questProgress.TryGetObjectiveProgress(objectiveKey, out var objectiveProgress)) {
				return questProgress.CreateNewObjectiveProgress(objectiveKey);
			}

			return objectiveProgress;
		}

		public void ActivateQuest(string key, bool notify = true) {
			// A new key starts InProgress, and an existing Inactive quest moves to InProgress. A
			// quest already past Inactive keeps its stage and gets no start notification.
			if (!quests.TryGetValue(key, out var progress)) {
				var newQuestProgress = new QuestProgress();
				quests.Add(key, newQuestProgress);
				newQuestProgress.SetStage(Stage.InProgress);
				progress = quests[key];
				SaveFileUpdated.NotifyDirty(SaveMutationTarget.QuestData);
			} else if (progress.Stage == Stage.Inactive) {
				progress.SetStage(Stage.InProgress);
			} else {
				notify = false;
			}


			// If there's no objective it's probably an unfinished quest or a script error. Automatically finish it to prevent it from looking like it's still active.
			if (Quests.GetCurrentObjective(key) == null && !progress.Stage.IsFinalizedState()) {
				CompleteQuest(key, notify);
				notify = false;	// No need to notify twice after completing a quest.
			}

			if (notify) {
				HUDSlotMachineMain.TryPlayNotification("ЗАКАЗ ПРИНЯТ", HUDSlotMachineMain.Style.Spinning, HUDSlotMachineMain.Type.QuestStart);
			}
		}

		public void SetObjectiveProgress(string questKey, string objectiveKey, float completionValue, bool notify = true) {
			try {
				// Find the current objective to be compared if it changed.
				var previousObjective = Quests.GetCurrentObjective(questKey);
				// Creates the quest and objective records if they are missing before storing the
				// value.
				GetObjectiveProgress(questKey, objectiveKey).SetCompletion(completionValue);
				var newObjective = Quests.GetCurrentObjective(questKey);
				var progress = GetQuestProgress(questKey);

				// If there's no objective and the quest has not been completed, consider the quest completed.
				if (previousObjective != newObjective && newObjective == null && progress.Stage == Stage.InProgress) {
					CompleteQuest(questKey, notify);
				} else if (previousObjective != newObjective && progress.Stage == Stage.InProgress) {
					progress.RecordUpdateTime();
				    if (notify) HUDSlotMachineMain.TryPlayNotification("ЗАКАЗ ОБНОВЛЁН", HUDSlotMachineMain.Style.BadRoll, HUDSlotMachineMain.Type.QuestUpdate);
				}
            } catch (Exception e) {
				Debug.LogError(e);
			}
        }

		public void CompleteQuest(string key, bool notify = true) {
			// Unknown keys are created as Completed, and a quest not yet finalized is completed.
			// An already finalized quest keeps its stage and plays no notification.
			if (!quests.TryGetValue(key, out var progress)) {
				var newQuestProgress = new QuestProgress();
				quests.Add(key, newQuestProgress);
				newQuestProgress.SetStage(Stage.Completed);
				SaveFileUpdated.NotifyDirty(SaveMutationTarget.QuestData);
			} else if (!progress.Stage.IsFinalizedState()) {
				progress.SetStage(Stage.Completed);
			} else {
				notify = false;
			}

			if (notify) {
				HUDSlotMachineMain.TryPlayNotification("ЗАКАЗ ВЫПОЛНЕН", HUDSlotMachineMain.Style.GoodRoll, HUDSlotMachineMain.Type.QuestComplete);
			}
		}

		public void FailQuest(string key) {
			// Plays no notification, and a quest already finalized keeps its stage.
			if (!quests.TryGetValue(key, out var progress)) {
				var newQuestProgress = new QuestProgress();
				quests.Add(key, newQuestProgress);
				newQuestProgress.SetStage(Stage.Failed);
				SaveFileUpdated.NotifyDirty(SaveMutationTarget.QuestData);
				return;
			}

			if (!progress.Stage.IsFinalizedState()) {
				progress.SetStage(Stage.Failed);
			}
		}

		public void RevokeQuest(string key) {
			// Marks the save dirty only when a record was actually removed.
			if (quests.Remove(key)) {
				SaveFileUpdated.NotifyDirty(SaveMutationTarget.QuestData);
			}
		}


		[Serializable]
		public class QuestProgress {
			[SerializeField]
			[JsonProperty]
			private Stage stage;

			[SerializeField]
			[JsonProperty]
			private float lastUpdateTime = float.MinValue;

			[SerializeField]
			[JsonProperty]
			private float startTime = float.MinValue;

			[SerializeField]
			[JsonProperty]
			private float finalizedTime = float.MinValue;

			[JsonProperty]
			private Dictionary<string, ObjectiveProgress> objectiveProgress = new(StringComparer.OrdinalIgnoreCase);


			[JsonIgnore]
			public Stage Stage => stage;

			[JsonIgnore]
			public float StartTime => startTime;


			public void RecordUpdateTime() {
				float gameTime = GameTimer.GetTotalGameTime();
				lastUpdateTime = gameTime;
			}

			public void SetStage(Stage newStage) {
				// Example: a new record moving from Inactive to Completed gets startTime set, and
				// finalizedTime too once IsFinalizedState turns true. It gets no lastUpdateTime
				// because the old stage was Inactive.
				if (stage != Stage.Inactive && stage != newStage) {
					float gameTime = GameTimer.GetTotalGameTime();
					lastUpdateTime = gameTime;
				}

				if (stage == Stage.Inactive && newStage != Stage.Inactive) {
					startTime = GameTimer.GetTotalGameTime();
				}

				if (!stage.IsFinalizedState() && newStage.IsFinalizedState()) {
					finalizedTime = GameTimer.GetTotalGameTime();
				}

				stage = newStage;
				SaveFileUpdated.NotifyDirty(SaveMutationTarget.QuestData);
			}

			public bool GetHasObjectiveProgressData(string objectiveKey) {
				return objectiveProgress.ContainsKey(objectiveKey);
			}

			public ObjectiveProgress CreateNewObjectiveProgress(string objectiveKey) {
				var progress = new ObjectiveProgress();
				// Indexer assignment replaces any existing record for that key, resetting its
				// completion to 0.
				objectiveProgress[objectiveKey] = progress;
				return progress;
			}

			public bool TryGetObjectiveProgress(string objectiveKey, out ObjectiveProgress value) {
				return objectiveProgress.TryGetValue(objectiveKey, out value);
			}
		}


		[Serializable]
		public class ObjectiveProgress {
			[SerializeField]
			[JsonProperty]
			private float completion = 0F;

			[JsonIgnore]
			public float Completion => completion;


			public void SetCompletion(float value) {
				completion = value;
				SaveFileUpdated.NotifyDirty(SaveMutationTarget.QuestData);
			}

			public bool GetIsCompleted(float goal) {
				return completion >= goal;
			}

			public bool GetIsCompleted(Quest.Objective objective) {
				// With a null objective the comparison against a null float? is false, so the
				// objective counts as not completed.
				return completion >= objective?.ProgressGoal;
			}
		}
	}
}

/*
 * Holds where the player will resume and which story milestones are done. The SetAt methods each
 * record a scene name plus an entrance flag, mark that an entry was saved and flag the save as
 * dirty. GetDestinationScene reads the name back and falls back to the default scene when the
 * build does not resolve it. Milestones are kept as a bit set in an int.
 */
using System;
using JetBrains.Annotations;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ObraNex.ENA4
{
	[System.Serializable]
	public class SaveDataPlayerGameState {
		private const string DefaultSceneTarget = "Outworld";
		private const string LonelyDoorCompletedAchievementKey = "ACH_D1_COMPLETE";

		[PublicAPI]
		[Flags]
		public enum Milestone {
			LonelyDoor = 1,
			CrowdDoor = 2,
			HorseDoor = 4,
			Finale = 8
		}


		[JsonProperty]
		private bool hasSavedSceneEntry = false;

		[JsonProperty]
		private string savedSceneName = DefaultSceneTarget;

		[JsonProperty]
		private string savedSceneEntrance = string.Empty;

		[JsonProperty]
		private int milestoneProgress = 0;


		[JsonIgnore]
		public bool HasSavedSceneEntry => hasSavedSceneEntry;

		[JsonIgnore]
		public string SavedSceneEntrance => savedSceneEntrance;


		[JsonIgnore]
		public bool HasCompletedGame => GetHasMilestone(Milestone.LonelyDoor);


		public void SetAtSceneName(string sceneName, string entranceFlag = "") {
			hasSavedSceneEntry = true;
			savedSceneName = sceneName;
			savedSceneEntrance = entranceFlag;
			SaveFileUpdated.NotifyDirty(SaveMutationTarget.GameState);
		}

		public void SetAtSceneIndex(int sceneIndex, string entranceFlag = "") {
			string scenePath = SceneUtility.GetScenePathByBuildIndex(sceneIndex);
			if (string.IsNullOrWhiteSpace(scenePath)) {
				Debug.LogError($"Tried to set player at invalid scene index \"{sceneIndex}\"");
				return;
			}

			// Keeps only the file name. A path such as "Assets/Scenes/Outworld.unity" splits on
			// either slash kind, the last part is "Outworld.unity", and dropping ".unity" leaves
			// "Outworld".
			string[] file = scenePath.Split('/', '\\');
			string fileName = file[^1].Replace(".unity", string.Empty);
			if (string.IsNullOrWhiteSpace(fileName)) {
				Debug.LogError($"An error occurred parsing scene path \"{scenePath}\"");
				return;
			}

			hasSavedSceneEntry = true;
			savedSceneName = fileName;
			savedSceneEntrance = entranceFlag;
			SaveFileUpdated.NotifyDirty(SaveMutationTarget.GameState);
		}

		public void SetAtScene(Scene scene, string entranceFlag = "") {
			hasSavedSceneEntry = true;
			savedSceneName = scene.name;
			savedSceneEntrance = entranceFlag;
			SaveFileUpdated.NotifyDirty(SaveMutationTarget.GameState);
		}

		public void SetAtCurrentScene(string entranceFlag = "") {
			var activeScene = SceneManager.GetActiveScene();
			SetAtScene(activeScene, entranceFlag);
		}

		public string GetDestinationScene() {
			// A negative build index means the stored name does not resolve to a scene in the
			// build, so the default target is returned instead.
			if (SceneUtility.GetBuildIndexByScenePath(savedSceneName) < 0) {
				Debug.LogError("Could not find appropriate scene on the save file. This is likely a result of the scene name changing from when the save file was written.\nDefaulting to Outworld as a fail safe.");
				return DefaultSceneTarget;
			}

			return savedSceneName;
		}


		public bool GetHasMilestone(Milestone milestone) {
			return ((Milestone)milestoneProgress).HasFlag(milestone);
		}

		public void SetMilestone(Milestone milestone) {
			// OR-ing keeps earlier milestones, and setting the same one twice leaves the bits
			// unchanged.
			milestoneProgress |= (int)milestone;
			SaveFileUpdated.NotifyDirty(SaveMutationTarget.GameState);
			// True whenever LonelyDoor is among the recorded milestones, so the unlock call also
			// runs on later calls that set other milestones.
			bool unlockPlayerEndgameAchievement = milestone.HasFlag(Milestone.LonelyDoor) || ((Milestone)milestoneProgress).HasFlag(Milestone.LonelyDoor);
			if (unlockPlayerEndgameAchievement) {
				Achievements.UnlockAchievement(LonelyDoorCompletedAchievementKey);
			}
		}
	}
}

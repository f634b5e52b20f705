/*
 * Exercises the save system against a hosted engine and real files under the test data path: slot
 * saves, the meta save, save points, state components, seeded randomizers and the Steam cloud
 * copy. Most tests run inside SaveKit.OnSlot on a numbered slot of their own; J03, J04 and J09 do
 * the same by hand and reload slot 0 in their own finally blocks. The current save, the meta save,
 * the active scene and the engine host are static and shared, so each test must leave slot 0
 * loaded for the next one. Checks drive the game through console commands and direct SaveFile and
 * MetaSaveFile calls, then read slots back from disk with PeekSave.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LMirman.VespaIO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObraNex.ENA4;
using Steamworks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
	/// <summary>Helpers of the save tests: a slot of one's own.</summary>
	internal static class SaveKit
	{
		/// <summary>
		/// Slot file in the global folder, for example index 4 gives DataPath/saves/global/save_4.
		/// J09 shows that slots under a Steam account live under saves/steam/&lt;account&gt;/
		/// instead, so this path is only right with no account active.
		/// </summary>
		public static string SlotPath(int index) => Path.Combine(TestHost.DataPath, "saves/global/save_" + index);

		/// <summary>
		/// Serializes and reparses the object so that two saves can be compared as JSON text, as
		/// FileIsEncryptedAndExportImportRoundTrips does with ToString.
		/// </summary>
		public static JObject Json(object data) => JObject.Parse(JsonConvert.SerializeObject(data));

		/// <summary>A fresh scene and a fresh slot for the body; slot 0 is loaded back after it.</summary>
		public static void OnSlot(int index, Action body)
		{
			// The scene is reset before the slot is touched, so nothing left from an earlier test
			// reacts to the load.
			TestHost.Start();
			// File.Delete is a no-op for a missing file, so the slot always starts empty and
			// LoadSave builds a fresh save for it.
			File.Delete(SlotPath(index));
			SaveFile.LoadSave(index);
			try
			{
				body();
			}
			finally
			{
				// Runs even when an assertion throws, so a failed test does not leave its own slot
				// as the current save for later tests.
				SaveFile.LoadSave(0);
			}
		}
	}

	public class J03_SaveSlotsTests
	{
		[Fact]
		public void J03_SaveSlots()
		{
			TestHost.Start();
			File.Delete(SaveKit.SlotPath(3));
			// Loading a slot records its index in the meta save and creates the slot file, as the
			// next two asserts check.
			DevConsole.ProcessInput("save_load 3");
			try
			{
				Assert.Equal(3, MetaSaveFile.Current.SaveIndex);
				Assert.True(File.Exists(SaveKit.SlotPath(3)));
				SaveFile.CurrentSave.SetStruct(DataType.Generic, "j03_marker", 42);
				DevConsole.ProcessInput("save_write");
				// PeekSave reads the file on disk, not the loaded save, so finding the marker here
				// proves that save_write wrote it, along with the current scene entry.
				SaveFileData peeked = SaveFile.PeekSave(3);
				Assert.Equal(42, peeked.GetValue(DataType.Generic, "j03_marker", 0));
				Assert.True(peeked.GameState.HasSavedSceneEntry);

				// save_reset clears both the loaded save and the file on disk, as the two asserts
				// below show.
				DevConsole.ProcessInput("save_reset");
				Assert.False(SaveFile.CurrentSave.HasKey(DataType.Generic, "j03_marker"));
				Assert.False(SaveFile.PeekSave(3).HasKey(DataType.Generic, "j03_marker"));

				DevConsole.ProcessInput("save_delete 3");
				Assert.False(File.Exists(SaveKit.SlotPath(3)));
				// PeekSave gives null for a missing slot, while LoadSave would create a fresh one.
				Assert.Null(SaveFile.PeekSave(3));
			}
			finally
			{
				SaveFile.LoadSave(0);
			}
		}
	}

	public class J04_MetaSaveTests
	{
		[Fact]
		public void J04_MetaSave()
		{
			// Boot on a folder whose meta save names slot 2: the boot loads that slot.
			TestHost.Start();
			string metaPath = Path.Combine(TestHost.DataPath, "saves/global/save_info");
			// A unique temporary folder per run ("N" gives 32 hex digits with no dashes), removed
			// in the finally block.
			string other = Path.Combine(Path.GetTempPath(), "game-meta-" + Guid.NewGuid().ToString("N"));
			// The current meta save is written and its bytes kept, so the finally block can put
			// this folder's meta save back as it was.
			MetaSaveFile.WriteSave();
			byte[] kept = File.ReadAllBytes(metaPath);
			try
			{
				MetaSaveFile.Current.SetSaveIndex(2);
				MetaSaveFile.Current.SetCollectableFound("j04_collectable");
				DevConsole.ProcessInput("meta_write");
				Directory.CreateDirectory(Path.Combine(other, "saves/global"));
				File.Copy(metaPath, Path.Combine(other, "saves/global/save_info"));
				// A second instance boots on the copied folder; its save_write creating save_2 and
				// no save_0 shows that the boot read the slot index from the copied meta save.
				TestHost.RunExample(other, "save_write\nmeta_export\n");
				Assert.True(File.Exists(Path.Combine(other, "saves/global/save_2")));
				Assert.False(File.Exists(Path.Combine(other, "saves/global/save_0")));
				// meta_export writes a plain JSON copy next to the meta save, with the saveIndex
				// and globalCollectables keys read here.
				JObject exported = JObject.Parse(File.ReadAllText(Path.Combine(other, "saves/global/save_info.json")));
				Assert.Equal(2, (int)exported["saveIndex"]);
				Assert.Contains("j04_collectable", exported["globalCollectables"].Values<string>());

				// A scene load writes the meta save; so does quitting.
				MetaSaveFile.Current.SetCollectableFound("J04_Collectable", false);
				TestHost.Start();
				DevConsole.ProcessInput("meta_export");
				Assert.DoesNotContain("j04_collectable", JObject.Parse(File.ReadAllText(metaPath + ".json"))["globalCollectables"].Values<string>());
				MetaSaveFile.Current.SetCollectableFound("j04_quit");
				Application.Quit();
				// Set back after Quit so the host keeps running for the remaining commands.
				EngineHost.Running = true;
				DevConsole.ProcessInput("meta_export");
				Assert.Contains("j04_quit", JObject.Parse(File.ReadAllText(metaPath + ".json"))["globalCollectables"].Values<string>());

				// Loading reads the file back; a missing file gives a fresh meta save.
				MetaSaveFile.Current.SetCollectableFound("j04_quit", false);
				// Reads the file written on quit, so the collectable cleared only in memory just
				// above comes back; HasCollectable matches it in upper case.
				DevConsole.ProcessInput("meta_load");
				Assert.True(MetaSaveFile.Current.HasCollectable("J04_QUIT"));
				DevConsole.ProcessInput("meta_delete");
				DevConsole.ProcessInput("meta_load");
				Assert.False(MetaSaveFile.Current.HasCollectable("j04_quit"));
				// Loading with no file both gives a fresh meta save and writes a new file.
				Assert.True(File.Exists(metaPath));
			}
			finally
			{
				File.WriteAllBytes(metaPath, kept);
				// Reloads the restored bytes so the in-memory meta save matches the file again.
				MetaSaveFile.LoadSave();
				if (Directory.Exists(other))
				{
					Directory.Delete(other, true);
				}
				SaveFile.LoadSave(0);
			}
		}
	}

	public class J05_SaveDataModelTests
	{
		[Fact]
		public void J05_SaveDataModel()
		{
			SaveKit.OnSlot(4, () =>
			{
				SaveFileData save = SaveFile.CurrentSave;
				save.SetStruct(DataType.Generic, "Door_Open", true);
				// Each DataType is a separate bank; the dialogue bank takes a float here.
				save.SetStruct(DataType.Dialogue, "$visits", 3f);
				save.SetClass(DataType.DialogueLocal, "$local_mood", "calm");
				save.SetStruct(DataType.InputGuide, "guide_jump", true);
				save.NodeHistory.MarkNodeVisit("Start");
				// Node names differ only in case and count as one node, giving a visit count of 2.
				save.NodeHistory.MarkNodeVisit("start");
				// Twenty entries overfill the log: it keeps MaxEntryCount of them, and
				// GetRecentEntries returns the newest, "talk 19", first.
				for (int i = 0; i < 20; i++)
				{
					save.DialogueLog.AddEntry(new SaveDataDialogueLog.Entry("talk " + i, SaveDataDialogueLog.Priority.Critical));
				}
				double before = save.Timer.GetTimeElapsed(SaveDataPlayerTimer.Category.ИгровоеВремя);
				// Ten steps advance the play timer past the value read before.
				TestHost.Step(10);

				// Keys are matched without regard to case: "Door_Open" is read back as
				// "door_open".
				Assert.True(save.GetValue(DataType.Generic, "door_open", false));
				Assert.Equal("calm", save.GetClass<string>(DataType.DialogueLocal, "$LOCAL_MOOD"));
				// The InputGuide key is not visible through the Generic bank.
				Assert.False(save.HasKey(DataType.Generic, "guide_jump"));
				Assert.Equal(2, save.NodeHistory.GetNodeVisitCount("START"));
				Assert.Equal(SaveDataDialogueLog.MaxEntryCount, save.DialogueLog.EntryCount);
				Assert.Equal("talk 19", save.DialogueLog.GetRecentEntries().First().EntryName);
				Assert.True(save.Timer.GetTimeElapsed(SaveDataPlayerTimer.Category.ИгровоеВремя) > before);

				// Written and read back: every bank but the local dialogue one, the history and the log.
				SaveFile.WriteSave();
				SaveFileData read = SaveFile.PeekSave(4);
				Assert.True(read.GetStruct(DataType.Generic, "DOOR_OPEN", false));
				Assert.Equal(3f, read.GetValue(DataType.Dialogue, "$visits", 0f));
				Assert.True(read.GetValue(DataType.InputGuide, "guide_jump", false));
				// The local dialogue bank is the only bank not kept in the file.
				Assert.False(read.HasKey(DataType.DialogueLocal, "$local_mood"));
				Assert.Equal(2, read.NodeHistory.GetNodeVisitCount("Start"));
				Assert.Equal(SaveDataDialogueLog.MaxEntryCount, read.DialogueLog.EntryCount);
				// The saved time read from disk equals the loaded save's, so writing stamps the
				// time on the loaded save as well.
				Assert.Equal(save.Metadata.SavedTime, read.Metadata.SavedTime);
				Assert.True(read.Timer.GetTimeElapsed(SaveDataPlayerTimer.Category.ИгровоеВремя) > before);
				// SaveHash is kept in the file; J08 shows it seeds the randomizers.
				Assert.Equal(save.SaveHash, read.SaveHash);
			});
		}
	}

	public class J06_SavePointsAndContinueTests
	{
		[Fact]
		public void J06_SavePointsAndContinue()
		{
			SaveKit.OnSlot(5, () =>
			{
				SceneManager.LoadScene("Hub");
				TestHost.Step();

				// The player walks into a save point.
				SaveTrigger trigger = TestHost.Add<SaveTrigger>("Save Point").Set("saveKey", "hub_savepoint").Set("entranceFlag", "Fountain").Set("disableOnTrigger", true);
				trigger.gameObject.AddComponent<BoxCollider>().size = new Vector3(4f, 4f, 4f);
				trigger.GetComponent<BoxCollider>().isTrigger = true;
				// At x = 10 the player is outside the 4-unit box, whose half-size is 2, so the
				// first steps save nothing.
				PlayerCore player = TestHost.Player(new Vector3(10f, 0f, 0f));
				TestHost.Step(2);
				Assert.False(SaveFile.CurrentSave.HasKey(DataType.Generic, "hub_savepoint"));
				// Teleporting to the origin puts the player inside the box; two steps later the
				// trigger has switched itself off and the save on disk holds the key, the scene
				// and the entrance flag.
				player.Mover.Teleport(Vector3.zero);
				TestHost.Step(2);
				Assert.False(trigger.gameObject.activeSelf);
				SaveFileData written = SaveFile.PeekSave(5);
				Assert.True(written.GetValue(DataType.Generic, "hub_savepoint", false));
				Assert.Equal("Hub", written.GameState.GetDestinationScene());
				Assert.Equal("Fountain", written.GameState.SavedSceneEntrance);

				// The emitter saves at once; its soft save waits for the save to age.
				SaveGameEmitter emitter = TestHost.Add<SaveGameEmitter>();
				// SaveGame writes straight away, so the new entrance is already on disk.
				emitter.SaveGame("Bench");
				Assert.Equal("Bench", SaveFile.PeekSave(5).GameState.SavedSceneEntrance);
				emitter.SoftSaveGame("Soft");
				Assert.Equal("Bench", SaveFile.PeekSave(5).GameState.SavedSceneEntrance);
				// One step of 61 lets the save age enough that the next soft save writes.
				TestHost.Step(1, 61f);
				emitter.SoftSaveGame("Soft");
				Assert.Equal("Soft", SaveFile.PeekSave(5).GameState.SavedSceneEntrance);

				// Continue from the menu fades back to the saved scene; the player spawns at its entrance.
				SceneManager.LoadScene("Menu");
				TestHost.Step();
				SaveFile.LoadSave(5);
				int used = 0;
				// Builds the Hub contents when Continue loads the scene: a default entrance and
				// one flagged "Soft" at (4, 1, -2) that counts its uses.
				EngineHost.SceneBuilders["Hub"] = _ =>
				{
					TestHost.Add<SceneEntrance>("Default Entrance").Set("defaultCandidate", true);
					SceneEntrance soft = TestHost.Add<SceneEntrance>("Soft Entrance").Set("entranceFlag", "Soft");
					soft.transform.position = new Vector3(4f, 1f, -2f);
					soft.OnEntranceUsed.AddListener(() => used++);
					TestHost.Player(Vector3.zero, settle: false);
				};
				try
				{
					SaveFile.CurrentSave.ContinueGame();
					// Continue runs a fade before the scene change, so the test steps up to 600
					// frames until Hub is active.
					Assert.True(EngineHost.StepUntil(() => SceneManager.GetActiveScene().name == "Hub", 600));
					TestHost.Step();
				}
				finally
				{
					// The builder is removed even on failure, so later loads of Hub are not
					// affected.
					EngineHost.SceneBuilders.Remove("Hub");
				}
				// The saved flag "Soft" chose its entrance over the default one; it fired once,
				// and the player stands at its x and z.
				Assert.Equal("Soft", SceneChanger.ActiveEntranceFlag);
				Assert.Equal(1, used);
				Assert.Equal(new Vector2(4f, -2f), new Vector2(PlayerCore.Instance.transform.position.x, PlayerCore.Instance.transform.position.z));
				Assert.True(EngineHost.StepUntil(() => !SceneChanger.ValidateTransitionActive(), 600));
			});
		}
	}

	public class J07_SaveStateComponentsTests
	{
		/// <summary>
		/// Adds a state component, points it at a bank and key, and attaches a fresh event whose
		/// raised values are appended to the returned list in order; extra fields are then set by
		/// name.
		/// </summary>
		private static (T state, List<bool> seen) Make<T>(DataType type, string key, params (string, object)[] fields) where T : SaveStateComponent
		{
			T state = TestHost.Add<T>();
			List<bool> seen = new List<bool>();
			UnityEvent<bool> stateEvent = new UnityEvent<bool>();
			stateEvent.AddListener(seen.Add);
			state.Set("dataType", type).Set("key", key).Set("StateEvent", stateEvent);
			foreach ((string name, object value) in fields)
			{
				state.Set(name, value);
			}
			return (state, seen);
		}

		[Fact]
		public void J07_SaveStateComponents()
		{
			SaveKit.OnSlot(6, () =>
			{
				SaveFileData save = SaveFile.CurrentSave;
				save.SetStruct(DataType.Dialogue, "$coins", 1);
				var (boolean, boolSeen) = Make<BooleanSaveState>(DataType.Generic, "lamp_lit");
				// The comparison is a non-public nested enum, so it is built from its number with
				// Enum.ToObject; with $coins at 1 and expected 3 the first state is false.
				var (integer, intSeen) = Make<IntegerSaveState>(DataType.Dialogue, "$coins", ("expectedValue", 3), ("comparison", Enum.ToObject(typeof(IntegerSaveState).GetNestedType("IntegerComparison", BindingFlags.NonPublic), 1)));
				// The key is missing, so the default 0.5 is written; it equals the expected value,
				// so the first state is true.
				var (floating, floatSeen) = Make<FloatSaveState>(DataType.InputGuide, "volume", ("expectedValue", 0.5f), ("defaultValue", 0.5f));
				var (text, textSeen) = Make<StringSaveState>(DataType.Generic, "door_word", ("expectedValue", "Open"));
				TestHost.Step();

				// Start: a missing key gets its default written; each shows its first state.
				Assert.False(save.GetValue(DataType.Generic, "lamp_lit", true));
				Assert.Equal(new[] { false }, boolSeen);
				Assert.Equal(new[] { false }, intSeen);
				Assert.Equal(0.5f, save.GetValue(DataType.InputGuide, "volume", 0f));
				Assert.Equal(new[] { true }, floatSeen);
				// The string component writes "default_value", which does not match "Open", so its
				// first state is false.
				Assert.Equal("default_value", save.GetClass<string>(DataType.Generic, "door_word"));
				Assert.Equal(new[] { false }, textSeen);

				// SetState writes the save; the mutation re-runs the comparisons, events only on change.
				boolean.SetState(true);
				integer.SetState(3);
				// "OPEN" matches the expected "Open", so the string comparison ignores case.
				text.SetState("OPEN");
				floating.SetState(0.5f);
				TestHost.Step();
				Assert.Equal(new[] { false, true }, boolSeen);
				Assert.Equal(new[] { false, true }, intSeen);
				Assert.Equal(new[] { false, true }, textSeen);
				// The float value does not change, so no second event is raised.
				Assert.Equal(new[] { true }, floatSeen);
				Assert.True(integer.CurrentState && save.GetValue(DataType.Dialogue, "$coins", 0) == 3);

				// Another writer's change reaches a disabled component when it is enabled again.
				boolean.gameObject.SetActive(false);
				save.SetStruct(DataType.Generic, "LAMP_LIT", false);
				TestHost.Step();
				// While inactive, the component hears no mutation and raises nothing.
				Assert.Equal(new[] { false, true }, boolSeen);
				boolean.gameObject.SetActive(true);
				// Enabling it again rereads the save and raises the changed state at once, with no
				// step needed.
				Assert.Equal(new[] { false, true, false }, boolSeen);
			});
		}
	}

	public class J08_SeededRandomnessTests
	{
		[Fact]
		public void J08_SeededRandomness()
		{
			SaveKit.OnSlot(7, () =>
			{
				// Weighted pick: exactly one target of the multi-event stays active.
				GameObject[] targets = Enumerable.Range(0, 3).Select(i => new GameObject("Target " + i)).ToArray();
				SaveRandomizerMultiEventRunner multi = TestHost.Add<SaveRandomizerMultiEventRunner>();
				List<SaveRandomizerMultiEventInstance> events = targets.Select(t => new SaveRandomizerMultiEventInstance().Set("target", t).Set("weight", 10)).ToList();
				multi.Set("hashType", SaveRandomizerHashes.HashType.SaveFile).Set("eventID", "j08_pick").Set("events", events);

				GameObject placed = new GameObject("Placed");
				// Kept inactive until its fields are set, so the randomizer first runs with the
				// position list in place.
				placed.SetActive(false);
				// The position mode comes from a non-public nested enum, so it is built from its
				// number; the field name is used exactly as the component spells it.
				placed.AddComponent<SaveRandomizerTransform>().Set("eventID", "j08_place").Set("postionType", Enum.ToObject(typeof(SaveRandomizerTransform).GetNestedType("RandomizeType", BindingFlags.NonPublic), 2))
					.Set("positionValues", new[] { new Vector3(1, 0, 0), new Vector3(2, 0, 0), new Vector3(3, 0, 0), new Vector3(4, 0, 0) });
				placed.SetActive(true);

				RuntimeAnimatorController controller = new RuntimeAnimatorController();
				controller.parameters.Add(new AnimatorControllerParameter { name = "Pose", type = AnimatorControllerParameterType.Int });
				// Sets the int parameter Pose when the Idle state is entered; with exclusiveMax 5
				// the values run 0 to 4.
				SaveRandomizerAnimIntParameter behaviour = ScriptableObject.CreateInstance<SaveRandomizerAnimIntParameter>().Set("parameterName", "Pose").Set("exclusiveMax", 5)
					.Set("hashType", SaveRandomizerHashes.HashType.SaveFile).Set("eventID", "j08_pose");
				controller.states.Add(new RuntimeAnimatorController.State { name = "Idle", behaviours = { behaviour } });
				Animator animator = TestHost.Add<Animator>();
				animator.runtimeAnimatorController = controller;
				TestHost.Step(2);

				int chosen = Array.FindIndex(targets, t => t.activeSelf);
				Assert.Single(targets, t => t.activeSelf);
				Assert.Contains(placed.transform.localPosition.x, new[] { 1f, 2f, 3f, 4f });
				Assert.InRange(animator.GetInteger("Pose"), 0, 4);
				var first = (chosen, placed.transform.localPosition, animator.GetInteger("Pose"));

				// The same save read back from disk and the same ids give the same outcomes.
				SaveFile.WriteSave();
				SaveFile.LoadSave(7);
				// All targets are reactivated so that Evaluate must pick again instead of keeping
				// the earlier result.
				foreach (GameObject target in targets)
				{
					target.SetActive(true);
				}
				multi.Evaluate();
				// Pose is reset and Idle replayed so the behaviour sets the parameter afresh.
				animator.SetInteger("Pose", -1);
				animator.Play("Idle");
				placed.transform.localPosition = Vector3.zero;
				// A copy of the reset object runs the randomizer again under the same event id,
				// which must give the same position.
				GameObject again = UnityEngine.Object.Instantiate(placed);
				Assert.Equal(first, (Array.FindIndex(targets, t => t.activeSelf), again.transform.localPosition, animator.GetInteger("Pose")));

				// A soft reset gives the save a new seed.
				int seed = SaveFile.CurrentSave.SaveHash;
				SaveFile.SoftResetGame();
				Assert.NotEqual(seed, SaveFile.CurrentSave.SaveHash);
			});
		}
	}

	public class J09_SteamCloudMirrorTests
	{
		[Fact]
		public void J09_SteamCloudMirror()
		{
			TestHost.Start();
			// Starts a Steam session for the given account, so slot paths move to that account's
			// folder.
			SteamManager.StartStandIn(76561197960287931UL);
			try
			{
				// A save slot under Steam lives in the account's folder and is mirrored on write.
				SaveFile.LoadSave(38);
				string path = "saves/steam/76561197960287931/save_38";
				Assert.True(File.Exists(Path.Combine(TestHost.DataPath, path)));
				SaveFile.CurrentSave.SetStruct(DataType.Generic, "j09_cloud", 2);
				SaveFile.WriteSave();
				Assert.True(SteamRemoteStorage.FileExists(path));

				// A stale local copy: the cloud copy loads over it when the file is opened.
				byte[] stale = File.ReadAllBytes(Path.Combine(TestHost.DataPath, path));
				SaveFile.CurrentSave.SetStruct(DataType.Generic, "j09_cloud", 3);
				SaveFile.WriteSave();
				File.WriteAllBytes(Path.Combine(TestHost.DataPath, path), stale);
				// Opening the file loads the cloud copy and writes it over the local one, so both
				// Data and the file peeked on disk hold 3.
				RemoteGameFile<SaveFileData> opened = new RemoteGameFile<SaveFileData>(path, Encryption.DefaultEncryptor);
				Assert.Equal(3, opened.Data.GetValue(DataType.Generic, "j09_cloud", 0));
				Assert.True(opened.PeekFile(out SaveFileData local) && local.GetValue(DataType.Generic, "j09_cloud", 0) == 3);

				// A damaged cloud copy leaves the good local save as it is.
				SteamRemoteStorage.FileWrite(path, new byte[] { 9, 9, 9 }, 3);
				_ = new RemoteGameFile<SaveFileData>(path, Encryption.DefaultEncryptor);
				Assert.True(opened.PeekFile(out local) && local.GetValue(DataType.Generic, "j09_cloud", 0) == 3);

				// Deleting removes both copies.
				DevConsole.ProcessInput("save_delete 38");
				Assert.False(File.Exists(Path.Combine(TestHost.DataPath, path)));
				Assert.False(SteamRemoteStorage.FileExists(path));
			}
			finally
			{
				SteamManager.StopStandIn();
				SaveFile.LoadSave(0);
			}
		}
	}

	public class SaveRules
	{
		[Fact]
		public void MissingOrCorruptFileBecomesFreshSave()
		{
			SaveKit.OnSlot(10, () =>
			{
				// Right after OnSlot the slot has data and a file, since loading a missing slot
				// creates one.
				Assert.True(SaveFile.HasData);
				Assert.NotNull(SaveFile.PeekSave(10));
				SaveFile.CurrentSave.SetStruct(DataType.Generic, "rule_marker", true);
				SaveFile.WriteSave();
				// Unreadable text in the file; loading it gives a fresh save without the marker
				// and writes a readable file again.
				File.WriteAllText(SaveKit.SlotPath(10), "{ not a save }");
				SaveFile.LoadSave(10);
				Assert.True(SaveFile.HasData);
				Assert.False(SaveFile.CurrentSave.HasKey(DataType.Generic, "rule_marker"));
				Assert.NotNull(SaveFile.PeekSave(10));
			});
		}

		[Fact]
		public void FileIsEncryptedAndExportImportRoundTrips()
		{
			SaveKit.OnSlot(11, () =>
			{
				SaveFile.CurrentSave.SetClass(DataType.Dialogue, "$rule_name", "Marguerite");
				SaveFile.CurrentSave.NodeHistory.MarkNodeVisit("RuleNode");
				SaveFile.WriteSave();
				// JSON snapshot of the save as written, compared after export, delete and import.
				string written = SaveKit.Json(SaveFile.PeekSave(11)).ToString();
				Assert.Equal("Marguerite", SaveFile.PeekSave(11).GetClass<string>(DataType.Dialogue, "$rule_name"));
				// Neither the stored string nor the node name appears in the raw bytes, so the
				// file is not plain text.
				string raw = System.Text.Encoding.UTF8.GetString(File.ReadAllBytes(SaveKit.SlotPath(11)));
				Assert.DoesNotContain("Marguerite", raw);
				Assert.DoesNotContain("RuleNode", raw);

				DevConsole.ProcessInput("save_export 11");
				DevConsole.ProcessInput("save_delete 11");
				// Import restores the slot from the exported copy, giving the same JSON, and loads
				// it as the current save.
				DevConsole.ProcessInput("save_import 11");
				Assert.Equal(written, SaveKit.Json(SaveFile.PeekSave(11)).ToString());
				Assert.Equal("Marguerite", SaveFile.CurrentSave.GetClass<string>(DataType.Dialogue, "$rule_name"));
				Assert.Equal(1, SaveFile.CurrentSave.NodeHistory.GetNodeVisitCount("RuleNode"));
			});
		}

		[Fact]
		public void LoadMinusOneKeepsTheLoadedSlot()
		{
			SaveKit.OnSlot(12, () =>
			{
				SaveFile.CurrentSave.SetStruct(DataType.Generic, "rule_slot", 12);
				SaveFile.WriteSave();
				// An index of -1 keeps the loaded slot; both the meta index and the data still
				// belong to slot 12.
				DevConsole.ProcessInput("save_load -1");
				Assert.Equal(12, MetaSaveFile.Current.SaveIndex);
				Assert.Equal(12, SaveFile.CurrentSave.GetValue(DataType.Generic, "rule_slot", 0));
			});
		}

		[Fact]
		public void MutationEventsFireOncePerFrame()
		{
			List<SaveMutationTarget> any = new List<SaveMutationTarget>();
			Action<SaveMutationTarget> onAny = any.Add;
			// AnySaveMutated is static, so the handler is removed in the finally block to keep it
			// out of later tests.
			SaveFileUpdated.AnySaveMutated += onAny;
			try
			{
				SaveKit.OnSlot(15, () =>
				{
					// One step flushes the mutations left from loading the slot before the list is
					// cleared.
					TestHost.Step();
					any.Clear();
					SaveFile.CurrentSave.SetStruct(DataType.Generic, "rule_a", 1);
					SaveFile.CurrentSave.SetStruct(DataType.Generic, "rule_b", 2);
					SaveFile.CurrentSave.NodeHistory.MarkNodeVisit("rule_node");
					SaveFile.CurrentSave.SetStruct(DataType.Generic, "rule_c", 3, false);
					// Mutations raise nothing at once; they are gathered until a step.
					Assert.Empty(any);
					TestHost.Step(3);
					// Three steps give exactly one event, with the generic and node-visit flags
					// combined.
					Assert.Equal(new[] { SaveMutationTarget.GenericData | SaveMutationTarget.DialogueNodeVisits }, any);
				});
			}
			finally
			{
				SaveFileUpdated.AnySaveMutated -= onAny;
			}
		}
	}
}

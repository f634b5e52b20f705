using System;
using System.Linq;
using System.Reflection;
using Febucci.UI;
using LMirman.VespaIO;
using ObraNex.ENA4;
using ObraNex.ENA4.Rendering;
using ObraNex.ENA4.UI.HUD.Dialogue;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.UI;
using Xunit;
using Yarn.Unity;

namespace Game.Tests
{
	/// <summary>The scene side of dialogue: the HUD from the ContentSpawner, nodes of a test project, a player.</summary>
	internal static class DialogueKit
	{
		/// <summary>A scene's ContentSpawner spawns the HUD; the dialogue runs the given nodes (a node is its title then its lines).</summary>
		public static HUDDialogue Hud(params string[][] nodes)
		{
			TestHost.Start();
			TestHost.SpawnContent(false);
			TestHost.Step();
			return Nodes(nodes);
		}

		/// <summary>As Hud, with the player (set up by the caller before it wakes) in the scene.</summary>
		public static PlayerCore Player(Action<PlayerCore> setup, params string[][] nodes)
		{
			TestHost.Start();
			PlayerCore player = TestHost.Player(Vector3.zero, null, setup);
			Nodes(nodes);
			return player;
		}

		private static HUDDialogue Nodes(string[][] nodes)
		{
			DialogueRunner runner = HUDDialogue.Instance.GetComponent<DialogueRunner>();
			Assert.True(runner.NodeExists("Start"));
			YarnProject project = ScriptableObject.CreateInstance<YarnProject>();
			foreach (string[] node in nodes)
			{
				project.nodes.Add(new YarnNodeSource { title = node[0], lines = node.Skip(1).ToList() });
			}
			runner.SetProject(project);
			return HUDDialogue.Instance;
		}

		public static string Text => HUDDialogue.Instance.GetComponentInChildren<TextMeshProUGUI>(true).text;
	}

	public class J18_DialogueTests
	{
		[Fact]
		public void J18_Dialogue()
		{
			HUDDialogue hud = DialogueKit.Hud(new[] { "S6Flavor", "Ena: Hello there.", "-> Yes", "    Ena: You said yes.", "-> No", "    Ena: You said no." });
			int visits = SaveFile.CurrentSave.NodeHistory.GetNodeVisitCount("S6Flavor");
			FlavorTextInteractable flavor = TestHost.Off<FlavorTextInteractable>("Sign");
			TestHost.Set(flavor, "startNode", "S6Flavor");
			TestHost.Set(flavor, "onTrigger", new UnityEvent());
			flavor.gameObject.SetActive(true);
			TestHost.Step();

			// The interactor's press starts the node: an active dialogue that holds the player.
			GameContext.RestrictContext before = GameContext.Current;
			flavor.KeyDown();
			Assert.True(HUDDialogue.IsActiveDialogueRunning);
			Assert.False(GameContext.CanControlPlayer);
			Assert.False(flavor.IsReady);

			// The line is typed out one character at a time.
			TextAnimator animator = hud.GetComponentInChildren<TextAnimator>();
			TestHost.Step(3);
			Assert.Equal("Ena: Hello there.", DialogueKit.Text);
			Assert.InRange(animator.maxVisibleCharacters, 1, animator.charactersCount - 1);

			// Advancing reaches the options; the second one chosen runs its own line.
			TestHost.AdvanceUntil(() => HUDDialogue.RevealCursor);
			HUDDialogueOptionButton[] options = hud.GetComponentsInChildren<HUDDialogueOptionButton>();
			Assert.Equal(2, options.Length);
			options[1].GetComponent<Button>().onClick.Invoke();
			Assert.False(HUDDialogue.RevealCursor);
			TestHost.Step();
			Assert.Equal("Ena: You said no.", DialogueKit.Text);

			// The end releases the player; the visit and the conversation are in the save.
			TestHost.AdvanceUntil(() => !HUDDialogue.IsRunning);
			Assert.Equal(before, GameContext.Current);
			Assert.Equal(visits + 1, SaveFile.CurrentSave.NodeHistory.GetNodeVisitCount("S6Flavor"));
			Assert.Equal(new[] { "Ena: You said no.", "Ena: Hello there." }, SaveFile.CurrentSave.DialogueLog.GetRecentEntries().First().GetRecentLines());
		}

		[Fact]
		public void J18_NpcDialogueWaitsForPlayerAndRefusesSecondStart()
		{
			PlayerCore player = DialogueKit.Player(null, new[] { "S6Npc", "<<npc_set_visible false>>", "Npc: I am here.", "<<invoke waved>>" }, new[] { "S6Other", "Npc: Another." });
			int waved = 0;
			NPCInteractable npc = TestHost.Off<NPCInteractable>("Npc");
			npc.transform.position = new Vector3(2f, 1.5f, 3f);
			GameObject visual = new GameObject("Visual");
			visual.transform.SetParent(npc.transform);
			TestHost.Set(npc, "startNode", "S6Npc");
			TestHost.Set(npc, "onTrigger", new UnityEvent());
			TestHost.Set(npc, "characterVisual", visual);
			TestHost.Set(npc, "npcEvents", new[] { new DialogueEventRunner.DialogueEvent("waved", TestHost.Event(() => waved++)) });
			npc.gameObject.SetActive(true);
			TestHost.Step();

			// The character dialogue waits for the player to settle, holding the player meanwhile.
			Assert.True(npc.IsReady);
			npc.KeyDown();
			Assert.False(HUDDialogue.IsRunning);
			Assert.True(GameContext.InActiveDialogue);
			TestHost.Step();
			Assert.False(HUDDialogue.IsRunning);
			for (int i = 0; i < 200 && !HUDDialogue.IsRunning; i++)
			{
				TestHost.Step();
			}
			Assert.True(HUDDialogue.IsActiveDialogueRunning);
			Assert.True(player.Viewer.GetAtLookAtTarget(5f));
			Assert.Same(npc, HUDDialogue.Instance.TargetCharacter);
			Assert.False(visual.activeSelf);

			// A running dialogue refuses every second start.
			Assert.False(npc.IsReady);
			HUDDialogue.StartDialogue("S6Other");
			HUDDialogue.StartCharacterDialogue("S6Other");
			TestHost.Step(3);
			Assert.Equal("S6Npc", HUDDialogue.Instance.LastNodeStarted);
			Assert.Equal("Npc: I am here.", DialogueKit.Text);

			// At the end the NPC's event ran and the visual hidden by the node stays hidden.
			TestHost.AdvanceUntil(() => !HUDDialogue.IsRunning);
			Assert.Equal(1, waved);
			Assert.False(visual.activeSelf);
			Assert.False(GameContext.InActiveDialogue);
		}
	}

	public class J19_YarnCommandsAndVariablesTests
	{
		[Fact]
		public void J19_YarnCommandsAndVariables()
		{
			HUDDialogue hud = DialogueKit.Hud(
				new[] { "S6Grant", "<<set $saveData_s6_flag to true>>", "<<set $local_s6_count to 3>>", "<<set $s6_mood to \"calm\">>", "<<quest_start missingWitch>>", "<<item_grant item_chocolates 2>>", "<<save_write>>", "Ena: Granted." },
				new[] { "S6Revoke", "<<quest_revoke missingWitch>>", "<<item_revoke item_chocolates 2>>", "<<save_write>>", "Ena: Revoked." });
			int chocolates = Inventory.GetItemCount("item_chocolates");
			int saves = 0;
			Action saved = () => saves++;
			SaveFile.CurrentFileSaved += saved;
			try
			{
				// The console's dialogue_run_node starts the node; its commands run before its line.
				DevConsole.ProcessInput("dialogue_run_node S6Grant");
				Assert.Equal("S6Grant", hud.LastNodeStarted);
				Assert.True(SaveFile.CurrentSave.TryGetValue(DataType.Generic, "s6_flag", out bool flag) && flag);
				Assert.True(SaveFile.CurrentSave.TryGetValue(DataType.DialogueLocal, "$local_s6_count", out float count) && count == 3f);
				Assert.True(SaveFile.CurrentSave.TryGetValue(DataType.Dialogue, "$s6_mood", out string mood) && mood == "calm");
				Assert.True(hud.TryGetVariable("$saveData_s6_flag", out bool read) && read);
				Assert.True(Quests.IsQuestInProgress("missingWitch"));
				Assert.Equal(chocolates + 2, Inventory.GetItemCount("item_chocolates"));

				// save_write writes once the dialogue is over.
				Assert.Equal(0, saves);
				TestHost.AdvanceUntil(() => !HUDDialogue.IsRunning);
				Assert.Equal(1, saves);

				HUDDialogue.StartDialogue("S6Revoke");
				TestHost.AdvanceUntil(() => !HUDDialogue.IsRunning);
				Assert.False(Quests.IsQuestInProgress("missingWitch"));
				Assert.Equal(chocolates, Inventory.GetItemCount("item_chocolates"));
				Assert.Equal(2, saves);
			}
			finally
			{
				SaveFile.CurrentFileSaved -= saved;
			}
		}

		[Fact]
		public void Cutscene_YieldedCommandWaitsForTheEnd_TrackWaitsForRunningDialogue()
		{
			HUDDialogue hud = DialogueKit.Hud(
				new[] { "S6Watch", "<<cutscene_play_yielded S6Plain>>", "Ena: After the cutscene." },
				new[] { "S6Passive", "Ena: A passive line that lasts a while." },
				new[] { "S6Track", "Ena: First clip.", "Ena: Second clip." });
			TimelineCinematic plain = Cinematic<TrackAsset>("S6Plain", null);
			TimelineCinematic tracked = Cinematic<DialogueTrack>("S6Tracked", track => track.dialogueNode = "S6Track");

			// The yielded command holds the node until the cutscene has ended.
			HUDDialogue.StartDialogue("S6Watch");
			Assert.True(plain.IsActive);
			TestHost.Step(30);
			Assert.NotEqual("Ena: After the cutscene.", DialogueKit.Text);
			TestHost.Step(100);
			Assert.False(plain.IsActive);
			Assert.Equal("Ena: After the cutscene.", DialogueKit.Text);
			TestHost.AdvanceUntil(() => !HUDDialogue.IsRunning);

			// A dialogue track reached while another dialogue runs leaves it alone and starts after it.
			HUDDialogue.StartDialogue("S6Passive", false);
			tracked.PlayCutscene();
			TestHost.Step(5);
			Assert.Equal("S6Passive", hud.LastNodeStarted);
			Assert.False(hud.HasDirector);
			HUDDialogue.KillCurrentDialogue();
			TestHost.Step(2);
			Assert.Equal("S6Track", hud.LastNodeStarted);
			Assert.True(hud.HasDirector);
			TestHost.Step(60);
			Assert.Equal("Ena: Second clip.", DialogueKit.Text);
			TestHost.Step(60);
			Assert.False(HUDDialogue.IsRunning);
		}

		/// <summary>A cutscene of one track with two one-second clips.</summary>
		private static TimelineCinematic Cinematic<T>(string name, Action<T> setUp) where T : TrackAsset, new()
		{
			TimelineAsset timeline = ScriptableObject.CreateInstance<TimelineAsset>();
			T track = timeline.CreateTrack<T>(name);
			setUp?.Invoke(track);
			track.CreateClip<DialoguePlayableAsset>().duration = 1d;
			track.CreateClip<DialoguePlayableAsset>().duration = 1d;
			TimelineCinematic cinematic = TestHost.Off<TimelineCinematic>(name);
			cinematic.gameObject.tag = "Dialogue Target";
			PlayableDirector director = cinematic.GetComponent<PlayableDirector>();
			director.playOnAwake = false;
			director.playableAsset = timeline;
			cinematic.gameObject.SetActive(true);
			return cinematic;
		}
	}

	public class J20_PassiveMessagesAndPhoneTests
	{
		[Fact]
		public void J20_PassiveMessagesAndPhone()
		{
			DialogueKit.Hud(new[] { "S6PassiveA", "<<invoke ping>>", "Ena: First message." }, new[] { "S6PassiveB", "Ena: Second message." });
			int pings = 0;
			PassiveDialogueEmitter emitter = TestHost.Off<PassiveDialogueEmitter>("Radio");
			DialogueEventRunner runner = emitter.gameObject.AddComponent<DialogueEventRunner>();
			TestHost.Set(runner, "events", new[] { new DialogueEventRunner.DialogueEvent("ping", TestHost.Event(() => pings++)) });
			TestHost.Set(emitter, "requests", new[] { new PassiveDialogueEmitter.DialogueRequest("S6PassiveA"), new PassiveDialogueEmitter.DialogueRequest("S6PassiveB") });
			emitter.gameObject.SetActive(true);

			// Both messages are queued; the first runs passively and reaches the emitter's events.
			emitter.EnqueueMessage(0);
			emitter.EnqueueMessage(1);
			// A bad index is caught and queues nothing.
			emitter.EnqueueMessage(5);
			Assert.True(HUDDialogue.IsPassiveDialogueRunning);
			Assert.Equal("S6PassiveA", HUDDialogue.Instance.LastNodeStarted);
			Assert.Equal(1, pings);
			Assert.Equal(GameContext.RestrictContext.AnyDialogue, GameContext.Current & (GameContext.RestrictContext.AnyDialogue | GameContext.RestrictContext.ActiveDialogue));

			// It ends by itself, then the second one runs.
			TestHost.Step(60, 0.1f);
			Assert.Equal("S6PassiveB", HUDDialogue.Instance.LastNodeStarted);
			TestHost.Step(60, 0.1f);
			Assert.False(HUDDialogue.IsRunning);
		}

		[Fact]
		public void Phone_DialedNumberRaisesOnlyItsEntry_CallAnsweredOnce()
		{
			Phonebook phonebook = ScriptableObject.CreateInstance<Phonebook>();
			Phonebook.Number call = new Phonebook.Number();
			TestHost.Set(call, "onDialEventIdentifier", "s6_call");
			TestHost.Set(call, "numberValue", 5550123ul);
			Phonebook.Number other = new Phonebook.Number();
			TestHost.Set(other, "onDialEventIdentifier", "s6_other");
			TestHost.Set(other, "numberValue", 5550199ul);
			TestHost.Set(phonebook, "numbers", new[] { call, other });
			PlayerCore player = DialogueKit.Player(core => core.gameObject.AddComponent<PlayerPhoneDial>().Set("phonebook", phonebook), new[] { "S6Call", "Froggy: Hello?" });

			// The scene's call: a listener for each number, the call emitter moving the player to its spot.
			PhoneCallEmitter emitter = TestHost.Off<PhoneCallEmitter>("Phone");
			Transform spot = new GameObject("Spot").transform;
			spot.position = new Vector3(0f, 0f, 3f);
			TestHost.Set(emitter, "startNode", "S6Call");
			TestHost.Set(emitter, "onExecute", new UnityEvent());
			TestHost.Set(emitter, "moveToOverride", spot);
			int others = 0;
			PhoneDialListener listener = emitter.gameObject.AddComponent<PhoneDialListener>();
			Type dialEvent = typeof(PhoneDialListener).GetNestedType("DialEvent", BindingFlags.NonPublic);
			Array dialEvents = Array.CreateInstance(dialEvent, 2);
			foreach ((int index, string id, UnityEvent unityEvent) in new[] { (0, "s6_call", TestHost.Event(emitter.EnqueueDialogue)), (1, "s6_other", TestHost.Event(() => others++)) })
			{
				object entry = Activator.CreateInstance(dialEvent, true);
				TestHost.Set(entry, "onDialEventIdentifier", id);
				TestHost.Set(entry, "onDialEvent", unityEvent);
				dialEvents.SetValue(entry, index);
			}
			TestHost.Set(listener, "dialEvents", dialEvents);
			emitter.gameObject.SetActive(true);
			TestHost.Step();

			// Seven digits arm the dial; a wrong number raises nothing; the call's number queues the call only.
			Dial("0000000");
			Dial("5550100");
			Assert.False(ScreenInteractionQueue.HasPendingInteraction);
			Dial("5550123");
			Assert.Equal(0, others);
			Assert.IsType<FroggyCallScreenInteraction>(ScreenInteractionQueue.PendingInteraction);
			Assert.Same(spot, player.Mover.LerpTarget);
			Assert.False(GameContext.CanPlayerInteract);

			// Interact answers: the call's dialogue runs and the player is let go of the spot.
			TestHost.Press(5, 0);
			Assert.False(ScreenInteractionQueue.HasPendingInteraction);
			Assert.Equal("S6Call", HUDDialogue.Instance.LastNodeStarted);
			Assert.False(player.Mover.HasLerpTarget);
			TestHost.AdvanceUntil(() => !HUDDialogue.IsRunning);

			// The call runs once: dialing again neither queues it nor moves the player.
			Dial("5550123");
			Assert.False(ScreenInteractionQueue.HasPendingInteraction);
			Assert.False(player.Mover.HasLerpTarget);
		}

		private static void Dial(string digits)
		{
			Keyboard keyboard = ReInput.controllers.Keyboard;
			foreach (char digit in digits)
			{
				KeyCode key = KeyCode.Alpha0 + (digit - '0');
				keyboard.SetKey(key, true);
				TestHost.Step();
				keyboard.SetKey(key, false);
				TestHost.Step();
			}
		}
	}
}

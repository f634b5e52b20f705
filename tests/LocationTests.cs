/*
 * Drives level-event components through a test host. LocationKit builds the objects and private
 * fields each component reads, and the facts in LocationTests call the components' entry points,
 * step frames, and check scene objects, save flags and player control. Each fact opens with
 * Fresh(12), which restarts the host, clears the recorded exceptions and resets and loads save
 * slot 12; the using scope reloads slot 0 when the fact ends. Count turns a UnityEvent field into
 * a readable tally, and Trial, Hinted, Neighbour and Walk navigate the purge trial by reading gate
 * animators and room positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ObraNex.ENA4;
using ObraNex.ENA4.Locations;
using ObraNex.ENA4.Rendering;
using ObraNex.ENA4.UI;
using ObraNex.ENA4.UI.HUD.Dialogue;
using PathCreation;
using PathCreation.Examples;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.Timeline;
using Xunit;
using static Game.Tests.LocationKit;

namespace Game.Tests
{
	/// <summary>Level events as a scene holds them: objects set up as the editor leaves them, saves in slots 12 and 13.</summary>
	internal static class LocationKit
	{
		/// <summary>
		/// Passing false to SetParent keeps the new object's local transform at identity, so it
		/// sits exactly on its parent; pass active false for parts that must start hidden, such as
		/// a gate's fish.
		/// </summary>
		public static GameObject Child(GameObject parent, string name, bool active = true)
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(parent.transform, false);
			go.SetActive(active);
			return go;
		}

		/// <summary>
		/// The closure captures count, so the returned reader gives the number of invocations since
		/// this call, not earlier ones; hook it up before the event can fire, as Trial does before
		/// activating the director.
		/// </summary>
		public static Func<int> Count(object target, string field)
		{
			int count = 0;
			TestHost.Get<UnityEvent>(target, field).AddListener(() => count++);
			return () => count;
		}

		/// <summary>
		/// FixedLength makes the duration the given seconds even though the asset has no tracks, so
		/// a director playing it runs for that long and then reaches its end.
		/// </summary>
		public static TimelineAsset Timeline(float seconds)
		{
			TimelineAsset asset = ScriptableObject.CreateInstance<TimelineAsset>();
			asset.durationMode = TimelineAsset.DurationMode.FixedLength;
			asset.fixedDuration = seconds;
			return asset;
		}

		/// <summary>
		/// The object stays inactive while the director and its timeline are added, so
		/// TimelineCinematic's start-up runs only on the final SetActive(true), when both already
		/// exist; playOnAwake false keeps activation from starting the timeline.
		/// </summary>
		public static TimelineCinematic Cinematic(float seconds)
		{
			GameObject go = new GameObject("Cinematic");
			go.SetActive(false);
			PlayableDirector director = go.AddComponent<PlayableDirector>();
			director.playableAsset = Timeline(seconds);
			director.playOnAwake = false;
			TimelineCinematic cinematic = go.AddComponent<TimelineCinematic>();
			go.SetActive(true);
			return cinematic;
		}

		/// <summary>Nothing thrown in the host loop since Fresh.</summary>
		public static void NoErrors() => Assert.True(EngineHost.Exceptions.Count == 0, string.Join("\n", EngineHost.Exceptions));

		/// <summary>
		/// The reset comes before the load, so the loaded data is the reset slot and not what an
		/// earlier test left there.
		/// </summary>
		public static void FreshSave(int slot)
		{
			SaveFile.ResetSave(slot);
			SaveFile.LoadSave(slot);
		}

		/// <summary>A new scene and a fresh save in the slot for the test's time; slot 0 is loaded again at its end.</summary>
		public static IDisposable Fresh(int slot)
		{
			// Exceptions are cleared after Start, so NoErrors judges only what this test throws
			// from here on.
			TestHost.Start();
			EngineHost.Exceptions.Clear();
			FreshSave(slot);
			return new Restore();
		}

		/// <summary>
		/// Returned by Fresh so that a using declaration reloads slot 0 even when an assertion
		/// throws midway.
		/// </summary>
		private sealed class Restore : IDisposable
		{
			public void Dispose() => SaveFile.LoadSave(0);
		}

		/// <summary>
		/// Each named field gets a child object of the same name, stored in parts under that name
		/// for later checks; every part starts active except parkourBlocker. The taxi is activated
		/// last, after its fields are set.
		/// </summary>
		public static UncannyTaxiStateController Taxi(Dictionary<string, GameObject> parts)
		{
			UncannyTaxiStateController taxi = TestHost.Off<UncannyTaxiStateController>();
			foreach (string f in new[] { "taxiDriverAlive", "taxiDriverHeadless", "operableTaxi", "driverlessTaxi", "destroyedTaxi", "npcFEN", "taxiMusicTrigger", "taxiHeadsItem", "parkourBlocker" })
			{
				// The assignment both records the child in parts and passes it to Set, so the test
				// and the controller hold the same object.
				TestHost.Set(taxi, f, parts[f] = Child(taxi.gameObject, f, f != "parkourBlocker"));
			}
			// The Animator sits on the taxi's own object, which is where J42 later reads
			// IsTaxiCrushed with GetComponent.
			TestHost.Set(taxi, "headAnimators", new List<Animator> { taxi.gameObject.AddComponent<Animator>() });
			taxi.gameObject.SetActive(true);
			return taxi;
		}

		public static BuildingFallEvent Building(out GameObject fallen, out GameObject standing)
		{
			// Fallen starts hidden and Standing starts active, so a test can tell from them which
			// side of the fall the event left the scene on.
			fallen = new GameObject("Fallen");
			fallen.SetActive(false);
			return TestHost.Off<BuildingFallEvent>().Set(("cinematic", Cinematic(2f)), ("buildingFallen", fallen), ("buildingEventParent", standing = new GameObject("Standing"))).On();
		}

		// The purge trial: the director with its room and obstacle templates.
		public static PurgeEventDirector Trial(out Func<int> fishReached)
		{
			// The room and the obstacles hang under this inactive object, so they stay hidden
			// while serving the director as templates.
			GameObject templates = new GameObject("Templates");
			templates.SetActive(false);
			PurgeEventRoom room = TestHost.Off<PurgeEventRoom>("Purge Room", templates.transform);
			PurgeEventRoom.Gates gates = new PurgeEventRoom.Gates();
			// Builds the four gates alike: a collider, a hidden fish, fog, a door with its own
			// animator, and eye and curtain animators, each stored into Gates by its field name.
			foreach (string name in new[] { "forwardGate", "leftGate", "rightGate", "entranceGate" })
			{
				GameObject g = Child(room.gameObject, name);
				PurgeEventRoom.Gate gate = new PurgeEventRoom.Gate();
				TestHost.Set(gate, "collider", Child(g, "Collider"));
				TestHost.Set(gate, "fish", Child(g, "Fish", false));
				TestHost.Set(gate, "fogOfWar", Child(g, "Fog"));
				PurgeEventDoor door = Child(g, "Door").AddComponent<PurgeEventDoor>();
				TestHost.Set(door, "doorAnimator", door.gameObject.AddComponent<Animator>());
				TestHost.Set(gate, "door", door);
				TestHost.Set(gate, "eyeAnimator", Child(g, "Eye").AddComponent<Animator>());
				TestHost.Set(gate, "curtainAnimator", Child(g, "Curtain").AddComponent<Animator>());
				TestHost.Set(gates, name, gate);
			}
			TestHost.Set(room, "gates", gates);
			// The fish gets a follower and two paths, straight and turn; J40 checks that it lies
			// on the path it follows.
			PurgeEventWanderingFish fish = Child(room.gameObject, "Wandering Fish").AddComponent<PurgeEventWanderingFish>();
			TestHost.Set(fish, "follower", fish.gameObject.AddComponent<PathFollower>());
			TestHost.Set(fish, "straight", Child(room.gameObject, "Straight").AddComponent<PathCreator>());
			TestHost.Set(fish, "turn", Child(room.gameObject, "Turn").AddComponent<PathCreator>());
			PurgeEventEntity entity = Child(room.gameObject, "Entity").AddComponent<PurgeEventEntity>();
			// The entity's animator is put on the room object itself, which is why J40 and Walk
			// read the creature Type through room.GetComponent<Animator>().
			TestHost.Set(entity, "animator", room.gameObject.AddComponent<Animator>());
			TestHost.Set(entity, "parameter", Animator.StringToHash("Type"));
			// The room is marked active but stays hidden under Templates; copies of it are active
			// as soon as they have an active parent.
			room.gameObject.SetActive(true);
			PurgeEventDirector director = TestHost.Off<PurgeEventDirector>();
			TestHost.Set(director, "roomTemplate", room.gameObject);
			// Four obstacle templates named "Obstacle 0" to "Obstacle 3"; Walk finds their copies
			// by that name prefix.
			TestHost.Set(director, "obstacleTemplates", Enumerable.Range(0, 4).Select(i => Child(templates, "Obstacle " + i)).ToArray());
			// "Purge Exit" is the scene name that Walk and J40 treat as the end of the trial.
			TestHost.Set(director, "sceneChanger", new SceneChanger("Purge Exit", SceneChanger.NotifyType.NotifyAndSave));
			foreach (string sound in new[] { "purgeWhistleEventRef", "goodDoorEnterEventRef", "badDoorEnterNoStreakEventRef", "streakBrokenEventRef" })
			{
				// Each sound field gets an event path built from the field's own name.
				TestHost.Set(director, sound, FMODUnity.EventReference.Find("event:/Purge/" + sound));
			}
			fishReached = Count(director, "onEndFishReached");
			director.gameObject.SetActive(true);
			// Twenty frames let the director's start-up finish; J40 expects the rooms, the flag
			// and the open doors to be there on return.
			TestHost.Step(20);
			return director;
		}

		/// <summary>
		/// The gate for a direction is looked up in the room's Gates, through its Lookup by
		/// direction.
		/// </summary>
		public static PurgeEventRoom.Gate Gate(PurgeEventRoom room, PurgeDirection direction) => TestHost.Get<PurgeEventRoom.Gates>(room, "gates").Lookup[direction];

		/// <summary>
		/// Entrance is left out, so hints and fish are only searched among the three ways on.
		/// </summary>
		private static readonly PurgeDirection[] Exits = { PurgeDirection.Forward, PurgeDirection.Left, PurgeDirection.Right };

		/// <summary>The exit the hints mark, as the player reads them: the one fast eye with a bouncing curtain.</summary>
		public static PurgeDirection Hinted(PurgeEventRoom room) => Exits.Where(d => Gate(room, d).EyeAnimator.GetFloat("Speed") == 4f || Gate(room, d).CurtainAnimator.GetBool("Bounce")).DefaultIfEmpty(PurgeDirection.Null).Single();

		/// <summary>
		/// Rooms are taken to be 13 units apart: Forward uses the room's forward, Left its negated
		/// right, and any other direction its right. For a room at the origin facing +z, Left gives
		/// (-13, 0, 0). Single throws unless exactly one room lies within 0.01 of that point.
		/// </summary>
		public static PurgeEventRoom Neighbour(PurgeEventRoom room, PurgeDirection direction)
		{
			Transform t = room.transform;
			Vector3 at = t.position + 13f * (direction == PurgeDirection.Forward ? t.forward : direction == PurgeDirection.Left ? -t.right : t.right);
			return UnityEngine.Object.FindObjectsOfType<PurgeEventRoom>().Single(r => Vector3.Distance(r.transform.position, at) < 0.01f);
		}

		/// <summary>Follows the hints (the first goal is always Forward; the last shows its fish) to the end; returns the layout met on the way.</summary>
		public static string Walk(PurgeEventDirector director)
		{
			List<string> layout = new List<string>();
			// Stops after ten rooms even if the exit scene never loads, so a trial that does not
			// end fails on the count rather than looping.
			while (layout.Count < 10 && SceneManager.GetActiveScene().name != "Purge Exit")
			{
				PurgeEventRoom room = director.CurrentRoom;
				PurgeDirection next = Hinted(room);
				// Single throws if more than one exit shows a fish at once.
				PurgeDirection fish = Exits.Where(d => Gate(room, d).Fish.activeSelf).DefaultIfEmpty(PurgeDirection.Null).Single();
				if (fish != PurgeDirection.Null)
				{
					// A fish exit must be free of fog; reaching it raises the end-fish event, and
					// its direction replaces the hint.
					Assert.False(Gate(room, fish).FogofWar.activeSelf);
					room.EndFishReached();
					next = fish;
				}
				// With neither a hint nor a fish, as in the first room, the walk goes Forward.
				next = next == PurgeDirection.Null ? PurgeDirection.Forward : next;
				// An entry records the direction taken, every obstacle copy under a room as name,
				// y rotation and position, and every room's creature Type; J40 uses only the
				// number of entries.
				layout.Add(next + ":" + string.Join(",", UnityEngine.Object.FindObjectsOfType<Transform>().Where(o => o.name.StartsWith("Obstacle") && o.parent != null && o.parent.name.StartsWith("Purge")).Select(o => o.name + o.eulerAngles.y + "@" + o.position))
					+ ":" + string.Join(",", UnityEngine.Object.FindObjectsOfType<PurgeEventRoom>().Select(r => r.GetComponent<Animator>().GetInteger("Type"))));
				// The room is entered by hand and twenty frames are given for the director to
				// grade it and lay out the next rooms.
				Neighbour(room, next).EnterRoom();
				TestHost.Step(20);
				// Skipped after the last room, once the exit scene has loaded.
				if (SceneManager.GetActiveScene().name != "Purge Exit")
				{
					// The room left behind shows no hint any more.
					Assert.Equal(PurgeDirection.Null, Hinted(room));
				}
			}
			// Entries are joined with '|', which J40 splits on to count the rooms.
			return string.Join("|", layout);
		}
	}

	/// <summary>
	/// Every fact works in slot 12 through Fresh, so they share that slot and rely on Fresh
	/// resetting it.
	/// </summary>
	public class LocationTests
	{
		/// <summary>
		/// Builds the trial, checks the first room, enters one wrong room, walks the hints to the
		/// end, then reloads the save to see the hub react.
		/// </summary>
		[Fact]
		public void J40_PurgeTrial()
		{
			using IDisposable slot = Fresh(12);
			PurgeEventDirector director = Trial(out Func<int> fishReached);
			PurgeEventRoom first = director.CurrentRoom;
			// The played flag is set during start-up, before any room is cleared.
			Assert.True(SaveFile.CurrentSave.GetStruct(DataType.Generic, "PurgeEventPlayed", false));
			// FindObjectsOfType skips inactive objects, so the template under Templates is not
			// among the four.
			Assert.Equal(4, UnityEngine.Object.FindObjectsOfType<PurgeEventRoom>().Length);
			// The first room hints nothing; after the delay its exits are open and its entrance shut.
			Assert.Equal(PurgeDirection.Null, Hinted(first));
			// The door's animator is the one set as doorAnimator on the door object, so its open
			// bool shows the left exit was opened.
			Assert.True(Gate(first, PurgeDirection.Left).Door.GetComponent<Animator>().GetBool("open"));
			Assert.False(Gate(first, PurgeDirection.Left).Collider.activeSelf);
			Assert.True(Gate(first, PurgeDirection.Entrance).Collider.activeSelf);

			// Its creatures have their types; its fish swims along one of its paths.
			Assert.InRange(first.GetComponent<Animator>().GetInteger("Type"), 1, 12);
			// Finds the fish of the live room; the template's fish is not under first.
			PathFollower fish = first.GetComponentInChildren<PathFollower>();
			// More than half a unit travelled shows the fish is moving, and a closest point within
			// 0.01 shows it sits on the path it follows.
			Assert.True(fish.distanceTravelled > 0.5f && Vector3.Distance(fish.pathCreator.path.GetClosestPointOnPath(fish.transform.position), fish.transform.position) < 0.01f);

			// A wrong room is graded without advancing: its own gates hint the same goal, Forward.
			Neighbour(first, PurgeDirection.Left).EnterRoom();
			TestHost.Step(20);
			// A new current room shows the wrong room was entered, yet its hint is still Forward,
			// the first goal.
			Assert.NotSame(first, director.CurrentRoom);
			Assert.Equal(PurgeDirection.Forward, Hinted(director.CurrentRoom));

			// Six correct rooms end it; the last gate shows the end fish; the scene changes and the save is written.
			Assert.Equal(6, Walk(director).Split('|').Length);
			Assert.Equal(1, fishReached());
			Assert.Equal("Purge Exit", SceneManager.GetActiveScene().name);
			// PeekSave reads slot 12 as written, so this shows the flag reached the stored save
			// and not only the loaded data.
			Assert.True(SaveFile.PeekSave(12).GetStruct(DataType.Generic, "PurgeEventPlayed", false));

			// Read back on the next load: Kane is gone from the hub once the purge has played.
			SaveFile.LoadSave(12);
			// The hub controller is added only after the reload, so it reads the flag from the
			// loaded slot.
			HubKaneController kane = TestHost.Add<HubKaneController>();
			TestHost.Step();
			Assert.False(kane.gameObject.activeSelf);
			NoErrors();
		}

		/// <summary>
		/// Five major loops reveal the queue one object at a time; the reveal order must match a
		/// shuffle seeded from a fixed save hash.
		/// </summary>
		[Fact]
		public void J41_OutworldLoop()
		{
			using IDisposable slot = Fresh(12);
			// A fixed hash makes the shuffle seed known, so the test can rebuild the expected
			// order below.
			TestHost.Set(SaveFile.CurrentSave, "saveHash", 1212);
			GameObject[] queued = Enumerable.Range(0, 5).Select(i => new GameObject("Queued " + i)).ToArray();
			GameObject listed = new GameObject("Listed");
			OutworldLoopPrefabQueue queue = TestHost.Off<OutworldLoopPrefabQueue>().Set(("targets", queued), ("shuffleQueue", true)).On();
			OutworldLoopPrefabList list = TestHost.Off<OutworldLoopPrefabList>().Set(("targets", new[] { listed }), ("enableProbability", 1f)).On();
			// With offset 1 and frequency 2 the recorded tally rises only at the third and fifth
			// loops, giving 0, 0, 1, 1, 2.
			OutworldLoopUnityEvent odd = TestHost.Off<OutworldLoopUnityEvent>().Set(("reactOffset", 1), ("reactFrequency", 2)).On();
			Func<int> reactions = Count(odd, "onLoopReaction");
			OutworldLoopManager manager = TestHost.Off<OutworldLoopManager>().Set(("majorLoopCooldown", 1f), ("loopReactors", new OutworldLoopReactor[] { queue, list, odd })).On();
			// Nothing is revealed before the first loop.
			Assert.DoesNotContain(queued.Append(listed), g => g.activeSelf);

			// Each major loop reveals the next queued object; a teleport within the cooldown is no loop.
			List<GameObject> revealed = new List<GameObject>();
			List<int> reacted = new List<int>();
			for (int loop = 1; loop <= 5; loop++)
			{
				manager.OnLoopTeleport();
				// The second teleport falls within the one-second cooldown, so each pass reveals
				// one object, as the count check confirms.
				manager.OnLoopTeleport();
				Assert.Equal(loop, queued.Count(g => g.activeSelf));
				revealed.AddRange(queued.Where(g => g.activeSelf && !revealed.Contains(g)));
				reacted.Add(reactions());
				// Four steps of a third of a second pass the one-second cooldown, so the next
				// pass's first teleport counts as a loop.
				TestHost.Step(4, 1f / 3f);
			}
			Assert.Equal(new[] { 0, 0, 1, 1, 2 }, reacted);
			// An enable probability of 1 means the listed object is shown.
			Assert.True(listed.activeSelf);

			// The order is this save's Fisher-Yates shuffle.
			System.Random random = new System.Random(SaveRandomizer.GetRandomSeed(1212, "outworld_loop"));
			for (int i = 0; i < queued.Length; i++)
			{
				int j = random.Next(i, queued.Length);
				(queued[i], queued[j]) = (queued[j], queued[i]);
			}
			// Comparing whole sequences checks the order of reveals as well as their set.
			Assert.Equal(queued, revealed);
			NoErrors();
		}

		/// <summary>
		/// Sets flags, starts the scenery and event components, then fires each event and checks
		/// the scenery and the saved flags.
		/// </summary>
		[Fact]
		public void J42_SaveFlagScenery()
		{
			using IDisposable slot = Fresh(12);
			SaveFileData save = SaveFile.CurrentSave;
			// Both smoke flags are set before the hub is added, so its start-up reads them.
			save.SetStruct(DataType.Generic, "LonelySmokeDisabled", true);
			save.SetStruct(DataType.Generic, "CrowdSmokeDisabled", true);
			HubStateController hub = TestHost.Add<HubStateController>();
			Func<int> bothSmoke = Count(hub, "on2SmokeDisabled");
			Dictionary<string, GameObject> taxiParts = new Dictionary<string, GameObject>();
			UncannyTaxiStateController taxi = Taxi(taxiParts);
			List<bool> crushedBright = new List<bool>();
			// The observer expects the combined Bright Side and Crushed flags; each evaluation
			// appends its result to crushedBright.
			UncannyTaxiStateObserver observer = TestHost.Off<UncannyTaxiStateObserver>().Set(("expectedStates", new[] { UncannyTaxiState.TaxiDriverFlags.BrightSide | UncannyTaxiState.TaxiDriverFlags.Crushed }));
			TestHost.Get<UnityEvent<bool>>(observer, "evaluateEvent").AddListener(crushedBright.Add);
			observer.gameObject.SetActive(true);
			BuildingFallEvent fall = Building(out _, out _);
			GameObject alexWanderer = new GameObject("Alex Wanderer");
			TestHost.Off<WandererQuestController>().Set(("alexWanderers", new[] { alexWanderer }), ("ascensionController", TestHost.Off<AscensionControllerUSBright>())).On();
			// An ascension whose music controller is not in the scene leaves the music alone.
			TestHost.Off<AscensionControllerUSBright>().Set("musicControllerTargeter", TestHost.Add<ObraNex.ENA4.Audio.Components.MusicControllerTargeter>()).On();
			HoarderAlexStateController alex = TestHost.Add<HoarderAlexStateController>();
			// The quest asset is loaded from Resources, so this fact needs that asset present.
			NeighbourLobbyShuffle lobby = TestHost.Off<NeighbourLobbyShuffle>().Set(("quest", Resources.Load<QuestAsset>("Collections/Quests/missingWitch"))).On();
			Func<int> questDone = Count(lobby, "onEvaluateQuestComplete");
			// Two frames let every component run its start-up against the flags.
			TestHost.Step(2);

			// The scenery follows the flags: both smokes out gives hub state 2; no taxi entrance keeps the driverless taxi.
			Assert.Equal(2, save.GetStruct(DataType.Dialogue, "$HubState", 0));
			Assert.Equal(1, bothSmoke());
			Assert.True(taxiParts["driverlessTaxi"].activeSelf && !taxiParts["destroyedTaxi"].activeSelf && !taxiParts["taxiDriverAlive"].activeSelf);
			// The first evaluation, before any crash, is false.
			Assert.Equal(new[] { false }, crushedBright);
			Assert.False(alexWanderer.activeSelf);

			// The events set their flags: the crushed taxi, the driver's flags, the falling building as a cutscene.
			taxi.CrushTaxi();
			// The emitter marks the state crushed, which makes the observer evaluate again, now
			// true.
			TestHost.Add<UncannyTaxiStateEmitter>().SetStateIsCrushed(true);
			Assert.True(taxiParts["destroyedTaxi"].activeSelf && taxiParts["parkourBlocker"].activeSelf && !taxiParts["driverlessTaxi"].activeSelf && !taxiParts["taxiHeadsItem"].activeSelf);
			Assert.True(taxi.GetComponent<Animator>().GetBool("IsTaxiCrushed") && save.GetStruct(DataType.Generic, "USB_TaxiDestroyed", false));
			Assert.Equal(new[] { false, true }, crushedBright);
			fall.Invoke();
			Assert.True(save.GetStruct(DataType.Generic, "uncannyDark_BuildingFall", false));
			// Control is taken while the fall's cinematic runs and given back after the 150
			// frames.
			Assert.False(GameContext.CanControlPlayer);
			TestHost.Step(150);
			Assert.True(GameContext.CanControlPlayer);

			// Alex's death is written with its entrance, and the wanderers follow the save at once.
			alex.AlexExplode();
			TestHost.Step(2);
			Assert.True(alexWanderer.activeSelf);
			// The death flag and the saved entrance are read from the stored slot, so AlexExplode
			// writes the save as well as setting the flag.
			Assert.True(SaveFile.PeekSave(12).GetValue(DataType.Generic, "AlexDead", false));
			Assert.Equal("Medallion", SaveFile.PeekSave(12).GameState.SavedSceneEntrance);

			// The lobby follows the witch quest.
			Quests.CompleteQuest("missingWitch", false);
			// Evaluate is called after the quest completes, and its event fires once.
			lobby.Evaluate();
			Assert.Equal(1, questDone());
			NoErrors();
		}

		/// <summary>
		/// Fires the taxi and building events, writes the save, loads another slot, then reloads
		/// slot 12 in a new scene to check the components read the flags back.
		/// </summary>
		[Fact]
		public void SaveFlag_SetByEvent_ReadBackOnNextLoad()
		{
			using IDisposable slot = Fresh(12);
			Dictionary<string, GameObject> taxiParts = new Dictionary<string, GameObject>();
			UncannyTaxiStateController taxi = Taxi(taxiParts);
			BuildingFallEvent fall = Building(out _, out _);
			TestHost.Step();
			taxi.CrushTaxi();
			fall.Invoke();
			// WriteSave stores the flags in slot 12 so the later reload finds them there.
			SaveFile.WriteSave();

			// Another save, then this one again from its file, in a new scene.
			SaveFile.LoadSave(0);
			TestHost.Start();
			SaveFile.LoadSave(12);
			// The dictionary is reused, and Taxi overwrites each entry with the new scene's part.
			Taxi(taxiParts);
			Building(out GameObject fallen, out GameObject standing);
			GutsWandererNoiseControl noise = TestHost.Off<GutsWandererNoiseControl>();
			// The noise control's own object is its target; the check below expects it hidden once
			// the building has fallen.
			TestHost.Set(noise, "ownObject", noise.gameObject);
			noise.gameObject.SetActive(true);
			TestHost.Step(2);
			Assert.True(taxiParts["destroyedTaxi"].activeSelf && taxiParts["parkourBlocker"].activeSelf && !taxiParts["driverlessTaxi"].activeSelf);
			Assert.True(fallen.activeSelf && !standing.activeSelf && !noise.gameObject.activeSelf);
			// The fall happened in the earlier scene, so loading it brings no cutscene and control
			// stays with the player.
			Assert.True(GameContext.CanControlPlayer);
			NoErrors();
		}

		/// <summary>
		/// Plays several scripted sequences in turn on one player and checks that each takes and
		/// then gives back control, targets, letterbox and save flags.
		/// </summary>
		[Fact]
		public void J43_ScriptedSequences()
		{
			using IDisposable slot = Fresh(12);
			PlayerCore player = TestHost.Player(Vector3.zero);
			// One effect object serves as the screen effect for the intro, the slap and both
			// Theodora effects.
			GameObject effect = TestHost.Add<ScreenSpaceEffect>().gameObject;

			// The core intro holds the player for its lock time; its targets, dizziness and disarm last until Unlock.
			CoreIntro intro = TestHost.Off<CoreIntro>().Set(("screenEffect", effect), ("lookAt", new GameObject("Look").transform), ("moveTo", new GameObject("Move").transform)).On();
			TestHost.Step(2);
			Assert.False(GameContext.CanControlPlayer);
			Assert.True(player.Mover.HasLerpTarget && player.Viewer.HasLookAtTarget && player.Equipment.Disarmed && player.Viewer.DizzyStrength == 5f);
			// Twelve steps of a third of a second, four seconds in all, give control back while
			// targets, dizziness and disarm remain until Unlock.
			TestHost.Step(12, 1f / 3f);
			Assert.True(GameContext.CanControlPlayer);
			intro.Unlock();
			Assert.False(player.Mover.HasLerpTarget || player.Viewer.HasLookAtTarget || player.Equipment.Disarmed || player.Viewer.DizzyStrength != 0f);

			// The credits: a cutscene under letterbox, sped by holding skip, handing over to the next cinematic with the blackout cleared.
			TimelineCinematic finale = Cinematic(1f);
			UnityEngine.UI.Image blackOut = new GameObject("Black Out").AddComponent<UnityEngine.UI.Image>();
			VideoClipBundle video = ScriptableObject.CreateInstance<VideoClipBundle>();
			// The background loop clip is two units long.
			video.SetClips(new UnityEngine.Video.VideoClip { length = 2 }, null);
			D1GreyCreditsSequence credits = TestHost.Off<D1GreyCreditsSequence>().Set(("creditsBackgroundLoop", video), ("scrollTime", 2f),
				("nextCinematic", finale), ("creditsRect", new GameObject("Credits").AddComponent<RectTransform>()), ("creditsMusic", new GameObject("Music").AddComponent<FMODUnity.StudioEventEmitter>()),
				("blackOut", blackOut), ("fadeToBlackCurve", AnimationCurve.Linear(0, 0, 1, 1)), ("skipInputGroup", new GameObject("Skip").AddComponent<CanvasGroup>())).On();
			Func<int> creditsEnded = Count(credits, "onCreditsEnd");
			credits.PlaySequence();
			TestHost.Step(2);
			Assert.True(GameContext.InCutscene && LetterboxFilter.GetIsActive());
			TestHost.Input.SetButton(36, true);
			// The skip input is held for thirty frames and then released.
			TestHost.Step(30);
			TestHost.Input.SetButton(36, false);
			Assert.Equal(1, creditsEnded());
			Assert.True(finale.IsActive && GameContext.InCutscene);
			// After the hand-over the letterbox is off and the blackout is both hidden and fully
			// transparent, while the next cinematic keeps the cutscene on.
			Assert.False(LetterboxFilter.GetIsActive() || blackOut.gameObject.activeSelf);
			Assert.Equal(0f, blackOut.color.a);
			// Seventy frames let the one-second finale end and give control back.
			TestHost.Step(70);
			Assert.True(GameContext.CanControlPlayer);

			// The tetrahedra: asking for more targets than remain pairs the rest and colours the material to its end.
			Material material = new Material((Shader)null);
			TetrahedralAttacher attacher = TestHost.Off<TetrahedralAttacher>().Set(("tetraMaterial", material), ("endColor", Color.red), ("tetrahedras", Enumerable.Range(0, 3).Select(i => new GameObject("Tetrahedron")).ToList()));
			List<ViewmodelTetrahedralTarget> targets = Enumerable.Range(0, 3).Select(i => Child(attacher.gameObject, "Target").AddComponent<ViewmodelTetrahedralTarget>()).ToList();
			// ToList passes a copy, so the test's own targets list is not the one the attacher
			// holds.
			TestHost.Set(attacher, "targets", targets.ToList());
			attacher.gameObject.SetActive(true);
			TestHost.Step();
			// Two calls of two ask for four targets when only three exist; all three end up paired
			// and the material takes the end colour.
			attacher.ActivateSome(2);
			attacher.ActivateSome(2);
			Assert.True(targets.All(t => t.Tetrahedra != null));
			Assert.Equal(Color.red, material.GetColor("_Color"));

			// The smoke machine: led to its spot and held while the player slaps it through the quick-time event, then saved and let go.
			Interactable machine = TestHost.Add<Interactable>();
			// The player is led to the spot while looking at the machine.
			MoveAndLookTargetEmitter spot = TestHost.Off<MoveAndLookTargetEmitter>().Set(("moveTarget", new GameObject("Spot").transform), ("lookTarget", machine.transform)).On();
			SmokeMachineSlap slap = TestHost.Off<SmokeMachineSlap>().Set(("interactable", machine), ("smokeMachineScreenEffect", effect), ("smokeMachineAnim", machine.gameObject.AddComponent<Animator>()),
				("saveState", TestHost.Off<BooleanSaveState>().Set(("key", "s12_slapped")).On()), ("positionTargetEmitter", spot));
			// Added before activation, so the slap's start-up finds a shake emitter on its object.
			slap.gameObject.AddComponent<ScreenShakeEmitter>();
			slap.gameObject.SetActive(true);
			Func<int> smacks = Count(slap, "onSmack");
			TestHost.Step();
			slap.ActivateQTE();
			TestHost.Step(2);
			Assert.True(GameContext.InCutscene && player.Mover.HasLerpTarget && player.Viewer.HasLookAtTarget);
			// Waits up to 300 frames for the quick-time event to begin.
			Assert.True(EngineHost.StepUntil(() => player.Status.InQuickTimeEvent, 300));
			// Presses and releases Interact on alternate frames for at most 600 frames or until
			// the event ends.
			for (int i = 0; i < 600 && player.Status.InQuickTimeEvent; i++)
			{
				TestHost.Input.SetButton(PlayerControls.Player.Interact, i % 2 == 0);
				TestHost.Step();
			}
			TestHost.Input.SetButton(PlayerControls.Player.Interact, false);
			TestHost.Step(2);
			// More than one smack shows repeated presses count, and the flag shows the result was
			// saved.
			Assert.True(smacks() > 1 && SaveFile.CurrentSave.GetStruct(DataType.Generic, "s12_slapped", false));
			Assert.False(GameContext.InCutscene || player.Mover.HasLerpTarget || player.Viewer.HasLookAtTarget);

			// The ascension angels fly their path once a save: shown, moved along it, hidden, and not again.
			Type entryType = typeof(AscensionAngelPath).GetNestedType("Angel", BindingFlags.NonPublic);
			object entry = Activator.CreateInstance(entryType, true);
			Transform angel = new GameObject("Angel").transform;
			TestHost.Set(entry, "transform", angel);
			TestHost.Set(entry, "pathCreator", new GameObject("Angel Path").AddComponent<PathCreator>());
			Array angels = Array.CreateInstance(entryType, 1);
			angels.SetValue(entry, 0);
			AscensionAngelPath flight = TestHost.Off<AscensionAngelPath>().Set(("angels", angels), ("saveKey", "s12_angels"), ("travelTime", 1f)).On();
			// The first Travel shows the angel, moves it and sets the save key; after forty more
			// frames it is hidden again.
			flight.Travel();
			TestHost.Step(30);
			Assert.True(angel.gameObject.activeSelf && angel.position != Vector3.zero && SaveFile.CurrentSave.GetStruct(DataType.Generic, "s12_angels", false));
			TestHost.Step(40);
			Assert.False(angel.gameObject.activeSelf);
			// With the key already set, a second Travel turns the sequence's object off instead.
			flight.Travel();
			Assert.False(flight.gameObject.activeSelf);

			// Broken Theodora: held, framed and turned, her last words, then the next scene with control back.
			SceneChangeEmitter exit = TestHost.Off<SceneChangeEmitter>().Set(("sceneChanger", new SceneChanger("Theodora Exit"))).On();
			// The fade starts a second after the transition and the scene changes a second after
			// that.
			BrokenTheodoraTransition theodora = TestHost.Off<BrokenTheodoraTransition>().Set(("sceneChanger", exit), ("screenEffectFade", effect), ("screenEffectPet", effect),
				("lookTarget", new GameObject("Look").transform), ("moveTarget", new GameObject("Move").transform), ("fadeProperties", new FadeScreenEffect.FadeProperties()), ("startFadeAfter", 1f), ("changeSceneAfter", 1f)).On();
			TestHost.Step();
			theodora.StartTransition();
			TestHost.Step();
			Assert.True(!GameContext.CanControlPlayer && LetterboxFilter.GetIsActive() && player.Mover.HasLerpTarget);
			// Waits up to 400 frames for the dialogue, which must start at the
			// Theodora_TouchMemories node.
			Assert.True(EngineHost.StepUntil(() => HUDDialogue.IsRunning, 400));
			Assert.Equal("Theodora_TouchMemories", HUDDialogue.Instance.LastNodeStarted);
			Assert.True(EngineHost.StepUntil(() => SceneManager.GetActiveScene().name == "Theodora Exit", 400));
			TestHost.Step();
			// One step after the new scene, control is back and the letterbox is off.
			Assert.True(GameContext.CanControlPlayer && !LetterboxFilter.GetIsActive());
			NoErrors();
		}

		/// <summary>
		/// Plays three huts with different end behaviours and checks that each releases the
		/// cutscene, then that checking all huts sets the dialogue flag.
		/// </summary>
		[Fact]
		public void HutCutscene_ReleasesTheRestrictionWhenItEnds()
		{
			using IDisposable slot = Fresh(12);
			LostVillageHutDirector village = TestHost.Off<LostVillageHutDirector>().Set(("specialAnimationsSet", new[] { Timeline(1f) }));
			LostVillageHut[] huts = Enumerable.Range(0, 3).Select(i => Child(village.gameObject, "Hut").AddComponent<LostVillageHut>()).ToArray();
			// None stops at the end, Hold keeps the last frame, and Loop never ends by itself, so
			// the third hut is stopped by hand.
			DirectorWrapMode[] endings = { DirectorWrapMode.None, DirectorWrapMode.Hold, DirectorWrapMode.Loop };
			village.gameObject.SetActive(true);

			// A hut's animation holds the player until it stops at its end, holds its end, or is stopped early.
			for (int i = 0; i < 3; i++)
			{
				TestHost.Set(huts[i], "defaultAnim", Timeline(1f));
				huts[i].GetComponent<PlayableDirector>().extrapolationMode = endings[i];
				huts[i].Interact();
				// Thirty frames in, the one-second animation still holds the cutscene.
				TestHost.Step(30);
				Assert.True(GameContext.InCutscene);
				if (i == 2)
				{
					huts[i].GetComponent<PlayableDirector>().Stop();
				}
				// Forty-five more frames take each case past its end or stop.
				TestHost.Step(45);
				Assert.False(GameContext.InCutscene);
			}
			// Having interacted with all three huts sets the dialogue flag.
			Assert.True(SaveFile.CurrentSave.GetStruct(DataType.Dialogue, "$LV_allHutsChecked", false));
			NoErrors();
		}

		/// <summary>
		/// Checks the mannequin pickers' limb removal and walk ramp, a height-ignoring spawner, and
		/// a chance-based NPC spawner's firing rate.
		/// </summary>
		[Fact]
		public void Faults_WanderersAndSpawners()
		{
			using IDisposable slot = Fresh(12);
			// Mannequins: either limb may be the one removed, and the walk ramps up at the acceleration per second.
			RuntimeAnimatorController controller = new RuntimeAnimatorController();
			// The controller exposes a Speed float for the walk ramp to drive.
			controller.parameters.Add(new AnimatorControllerParameter { name = "Speed", type = AnimatorControllerParameterType.Float });
			WanderWithinBounds.WeightedWanderValues type = new WanderWithinBounds.WeightedWanderValues();
			// A single type of weight 1 with a walking speed of 2 is the only choice, so every
			// picker uses it.
			TestHost.Set(type, "weight", 1f);
			TestHost.Set(type, "mannequinAnimator", controller);
			TestHost.Set(type, "walkingSpeed", 2f);
			WalkableBox area = TestHost.Off<WalkableBox>().Set(("size", new Vector2(20f, 20f))).On();
			List<SkinnedMeshRenderer[]> limbs = new List<SkinnedMeshRenderer[]>();
			// With two limbs each, sixteen pickers make it very likely that at least one removes
			// the second limb if either may be chosen.
			for (int i = 0; i < 16; i++)
			{
				WanderingMannequinPicker picker = TestHost.Off<WanderingMannequinPicker>().Set(("mannequinTypes", new[] { type }));
				TestHost.Set(picker.GetComponent<WanderWithinBounds>(), "walkableBounds", area);
				limbs.Add(new[] { Child(picker.gameObject, "Arm").AddComponent<SkinnedMeshRenderer>(), Child(picker.gameObject, "Arm").AddComponent<SkinnedMeshRenderer>() });
				TestHost.Set(picker, "removableMannequinLimbs", limbs[i]);
				picker.gameObject.SetActive(true);
			}
			TestHost.Step(2);
			// Each picker disables exactly one of its two limbs.
			Assert.All(limbs, pair => Assert.Single(pair, l => !l.enabled));
			Assert.Contains(limbs, pair => !pair[1].enabled);
			Animator walker = limbs[0][0].GetComponentInParent<Animator>();
			// Two frames in, the speed has only started to climb.
			Assert.InRange(walker.GetFloat("Speed"), 0.01f, 0.2f);
			float fastest = 0f;
			// The step runs after each read, so sixty readings cover sixty frames of the ramp.
			for (int i = 0; i < 60; i++, TestHost.Step())
			{
				fastest = Mathf.Max(fastest, walker.GetFloat("Speed"));
			}
			// The peak reaches the walking speed of 2 to three decimals.
			Assert.Equal(2f, fastest, 3);

			// Spawns ignoring y stand level with their box, whatever the spawner's height.
			BoxCollider box = new GameObject("Box").AddComponent<BoxCollider>();
			box.transform.position = new Vector3(0f, 5f, 0f);
			box.size = new Vector3(4f, 4f, 4f);
			SpawnInRandomBounds spawner = TestHost.Off<SpawnInRandomBounds>().Set(("prefabToSpawn", new GameObject("Spawned")), ("bounds", new[] { box }), ("ignoreY", true), ("totalSpawns", 5)).On();
			// The spawner sits at y 3 while the box centre is at y 5, so the check below shows the
			// height comes from the box.
			spawner.transform.position = new Vector3(0f, 3f, 0f);
			spawner.Spawn();
			// Copies are matched by Unity's clone name, which leaves out the template itself.
			Assert.All(UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name == "Spawned(Clone)"), t => Assert.Equal(5f, t.position.y, 3));

			// A floating building NPC with chance 2 fires on about half its ticks, not on every one.
			GameObject npc = new GameObject("Floating Npc");
			npc.AddComponent<Rigidbody>().useGravity = false;
			npc.SetActive(false);
			// Chance 2 with a tick every 0.05 seconds; the NPC is the template the spawner turns
			// on.
			TestHost.Off<FloatingBuildingNPCSpawner>().Set(("npc", npc), ("chance", 2), ("time", 0.05f)).On();
			int fired = 0;
			for (int frame = 0; frame < 240; frame++)
			{
				TestHost.Step();
				// The NPC is hidden again every frame so that each firing shows up on its own.
				fired += npc.activeSelf ? 1 : 0;
				npc.SetActive(false);
			}
			// Firing on all 240 frames would fail this range, which still allows for random
			// spread.
			Assert.InRange(fired, 15, 65);
			NoErrors();
		}

		/// <summary>
		/// Checks that only the player affects the repent zone, that the loop completes on its
		/// tenth increment, and that a stomped key presses once and shows its secret on the tenth
		/// stomp.
		/// </summary>
		[Fact]
		public void Faults_RepentLoopAndKeys()
		{
			using IDisposable slot = Fresh(12);
			// A tagged, gravity-free body with a box collider can enter and leave triggers without
			// falling.
			GameObject Body(string tag)
			{
				GameObject body = new GameObject(tag) { tag = tag };
				body.AddComponent<Rigidbody>().useGravity = false;
				body.AddComponent<BoxCollider>();
				return body;
			}

			// Repenting: only the player leaving resets the wait or ends the zone.
			HGHRepentController zone = TestHost.Off<HGHRepentController>().Set(("timeToWait", 1f));
			// A trigger collider is added while the zone is inactive, so it is in place at
			// start-up.
			zone.gameObject.AddComponent<BoxCollider>().isTrigger = true;
			Func<int> repented = Count(zone, "onTimeComplete");
			Func<int> leftRepented = Count(zone, "onExitRepented");
			zone.gameObject.SetActive(true);
			GameObject player = Body("Player");
			GameObject rock = Body("Untagged");
			TestHost.Step(40);
			// The rock leaving does not reset the wait, so eighty frames in the zone complete it
			// once.
			rock.transform.position = new Vector3(20f, 0f, 0f);
			TestHost.Step(40);
			Assert.Equal(1, repented());
			Assert.True(zone.gameObject.activeSelf);
			// The player leaving raises the exit event and turns the zone off.
			player.transform.position = new Vector3(-20f, 0f, 0f);
			TestHost.Step(2);
			Assert.Equal(1, leftRepented());
			Assert.False(zone.gameObject.activeSelf);

			// The loop completes on its tenth pass with no target set.
			HGHLoopController loop = TestHost.Add<HGHLoopController>();
			Func<int> looped = Count(loop, "onComplete");
			for (int i = 0; i < 10; i++)
			{
				loop.Increment();
			}
			Assert.Equal(1, looped());

			// A key stomped from above presses once and counts every stomp: the tenth shows the secret.
			ParticleSystem secret = new GameObject("Secret").AddComponent<ParticleSystem>();
			TestHost.Set(secret, "playOnAwake", false);
			// The key cap is pressed down by pressDistance, which is why the cap ends at -0.2
			// local y.
			KeyboardAbyssKeyInteractable key = TestHost.Off<KeyboardAbyssKeyInteractable>().Set(("pressDistance", 0.2f), ("secretParticles", secret));
			Transform cap = Child(key.gameObject, "Cap").transform;
			TestHost.Set(key, "key", cap);
			key.gameObject.AddComponent<BoxCollider>();
			Func<int> stomped = Count(key, "OnStomped");
			key.gameObject.SetActive(true);
			for (int i = 0; i < 10; i++)
			{
				Assert.False(secret.isPlaying);
				// Each pass puts the player 1.5 above the key, moving down at 6 units per second.
				player.transform.position = new Vector3(0f, 1.5f, 0f);
				player.GetComponent<Rigidbody>().velocity = new Vector3(0f, -6f, 0f);
				TestHost.Step(30);
			}
			// OnStomped fires once although every stomp counts; the tenth shows the secret.
			Assert.Equal(1, stomped());
			Assert.Equal(-0.2f, cap.localPosition.y, 3);
			Assert.True(secret.isPlaying);
			NoErrors();
		}
	}
}

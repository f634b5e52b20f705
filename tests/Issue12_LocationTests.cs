using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ObraNex.ENA4;
using ObraNex.ENA4.Locations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
	/// <summary>Scene building for the level events: objects set up as the editor leaves them.</summary>
	internal static class Issue12
	{
		public static void Set(object target, string field, object value) => Field(target.GetType(), field).SetValue(target, value);

		public static T Get<T>(object target, string field) => (T)Field(target.GetType(), field).GetValue(target);

		private static FieldInfo Field(Type type, string name)
		{
			for (; type != null; type = type.BaseType)
			{
				FieldInfo info = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
				if (info != null)
				{
					return info;
				}
			}
			throw new MissingFieldException(name);
		}

		/// <summary>Fills the serialized events, arrays and lists left null, as Unity's serializer never leaves them.</summary>
		public static T Editor<T>(T target)
		{
			for (Type type = target.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
			{
				foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.GetValue(target) != null || !(f.IsPublic || f.IsDefined(typeof(SerializeField))))
					{
						continue;
					}
					if (typeof(UnityEventBase).IsAssignableFrom(f.FieldType) || f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>))
					{
						f.SetValue(target, Activator.CreateInstance(f.FieldType));
					}
					else if (f.FieldType.IsArray)
					{
						f.SetValue(target, Array.CreateInstance(f.FieldType.GetElementType(), 0));
					}
				}
			}
			return target;
		}

		/// <summary>A component on an inactive object: set its fields, then activate.</summary>
		public static T Off<T>(string name = null, Transform parent = null) where T : Component
		{
			GameObject go = new GameObject(name ?? typeof(T).Name);
			go.SetActive(false);
			go.transform.SetParent(parent, false);
			return Editor(go.AddComponent<T>());
		}

		public static T On<T>(string name = null) where T : Component
		{
			T component = Off<T>(name);
			component.gameObject.SetActive(true);
			return component;
		}

		public static GameObject Child(GameObject parent, string name, bool active = true)
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(parent.transform, false);
			go.SetActive(active);
			return go;
		}

		/// <summary>A timeline cinematic of the given length, ending by stopping (or holding).</summary>
		public static ObraNex.ENA4.Rendering.TimelineCinematic Cinematic(string name, float seconds, UnityEngine.Playables.DirectorWrapMode wrap = UnityEngine.Playables.DirectorWrapMode.None)
		{
			GameObject go = new GameObject(name);
			go.SetActive(false);
			UnityEngine.Playables.PlayableDirector director = go.AddComponent<UnityEngine.Playables.PlayableDirector>();
			director.playableAsset = Timeline(seconds);
			director.playOnAwake = false;
			director.extrapolationMode = wrap;
			ObraNex.ENA4.Rendering.TimelineCinematic cinematic = go.AddComponent<ObraNex.ENA4.Rendering.TimelineCinematic>();
			go.SetActive(true);
			return cinematic;
		}

		public static UnityEngine.Timeline.TimelineAsset Timeline(float seconds)
		{
			UnityEngine.Timeline.TimelineAsset asset = ScriptableObject.CreateInstance<UnityEngine.Timeline.TimelineAsset>();
			asset.durationMode = UnityEngine.Timeline.TimelineAsset.DurationMode.FixedLength;
			asset.fixedDuration = seconds;
			return asset;
		}

		/// <summary>Loads a fresh save into the slot.</summary>
		public static void FreshSave(int slot)
		{
			SaveFile.ResetSave(slot);
			SaveFile.LoadSave(slot);
		}
	}

	public class J40_PurgeTrial
	{
		private readonly ITestOutputHelper o;
		public J40_PurgeTrial(ITestOutputHelper o) { this.o = o; }

		private static readonly string[] GateNames = { "forwardGate", "leftGate", "rightGate", "entranceGate" };

		private static GameObject RoomTemplate(Transform templates)
		{
			PurgeEventRoom room = Issue12.Off<PurgeEventRoom>("Purge Room", templates);
			PurgeEventRoom.Gates gates = new PurgeEventRoom.Gates();
			foreach (string name in GateNames)
			{
				GameObject g = Issue12.Child(room.gameObject, name);
				PurgeEventRoom.Gate gate = new PurgeEventRoom.Gate();
				Issue12.Set(gate, "collider", Issue12.Child(g, "Collider"));
				Issue12.Set(gate, "fish", Issue12.Child(g, "Fish", false));
				Issue12.Set(gate, "fogOfWar", Issue12.Child(g, "Fog"));
				PurgeEventDoor door = Issue12.Editor(Issue12.Child(g, "Door").AddComponent<PurgeEventDoor>());
				Issue12.Set(door, "doorAnimator", door.gameObject.AddComponent<Animator>());
				Issue12.Set(gate, "door", door);
				Issue12.Set(gate, "eyeAnimator", Issue12.Child(g, "Eye").AddComponent<Animator>());
				Issue12.Set(gate, "curtainAnimator", Issue12.Child(g, "Curtain").AddComponent<Animator>());
				Issue12.Set(gates, name, gate);
			}
			Issue12.Set(room, "gates", gates);
			room.gameObject.SetActive(true);
			return room.gameObject;
		}

		/// <summary>The trial as a scene holds it: the director with its room and obstacle templates.</summary>
		public static PurgeEventDirector Trial(UnityEvent onEndFish = null)
		{
			Transform templates = new GameObject("Templates").transform;
			templates.gameObject.SetActive(false);
			PurgeEventDirector director = Issue12.Off<PurgeEventDirector>();
			Issue12.Set(director, "roomTemplate", RoomTemplate(templates));
			Issue12.Set(director, "obstacleTemplates", Enumerable.Range(0, 4).Select(i => Issue12.Child(templates.gameObject, "Obstacle " + i)).ToArray());
			Issue12.Set(director, "sceneChanger", new SceneChanger("Purge Exit", SceneChanger.NotifyType.NotifyAndSave));
			foreach (string sound in new[] { "purgeWhistleEventRef", "goodDoorEnterEventRef", "badDoorEnterNoStreakEventRef", "streakBrokenEventRef" })
			{
				Issue12.Set(director, sound, FMODUnity.EventReference.Find("event:/Purge/" + sound));
			}
			if (onEndFish != null)
			{
				Issue12.Set(director, "onEndFishReached", onEndFish);
			}
			director.gameObject.SetActive(true);
			TestHost.Step(20);
			return director;
		}

		public static PurgeEventRoom.Gate Gate(PurgeEventRoom room, PurgeDirection direction) => Issue12.Get<PurgeEventRoom.Gates>(room, "gates").Lookup[direction];

		/// <summary>The direction whose gate the hints mark (the fast eye), as the player reads them.</summary>
		public static PurgeDirection Hinted(PurgeEventRoom room)
		{
			PurgeDirection[] hinted = new[] { PurgeDirection.Forward, PurgeDirection.Left, PurgeDirection.Right }.Where(d => Gate(room, d).EyeAnimator.GetFloat("Speed") == 4f).ToArray();
			return hinted.Length == 1 ? hinted[0] : PurgeDirection.Null;
		}

		public static PurgeEventRoom Neighbour(PurgeEventRoom room, PurgeDirection direction)
		{
			Transform t = room.transform;
			Vector3 at = t.position + 13f * (direction == PurgeDirection.Forward ? t.forward : direction == PurgeDirection.Left ? -t.right : t.right);
			return UnityEngine.Object.FindObjectsOfType<PurgeEventRoom>().Single(r => Vector3.Distance(r.transform.position, at) < 0.01f);
		}

		/// <summary>The layout a save gives: each correct direction and the obstacles (with their turns) of the rooms met on the way.</summary>
		public static string Walk(PurgeEventDirector director)
		{
			List<string> layout = new List<string>();
			PurgeDirection next = PurgeDirection.Forward;
			while (SceneManager.GetActiveScene().name != "Purge Exit")
			{
				layout.Add(next + ":" + string.Join(",", UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name.StartsWith("Obstacle") && t.parent != null && t.parent.name.StartsWith("Purge"))
					.Select(t => t.name + t.eulerAngles.y + "@" + t.position)));
				director.CurrentRoom.EnterRoom();
				TestHost.Step(20);
				Assert.True(layout.Count < 10);
				if (SceneManager.GetActiveScene().name != "Purge Exit")
				{
					next = Hinted(director.CurrentRoom);
				}
			}
			return string.Join("|", layout);
		}

		[Fact]
		public void Explore()
		{
			TestHost.Start();
			Issue12.FreshSave(12);
			PurgeEventDirector director = Trial();
			PurgeEventRoom first = director.CurrentRoom;
			o.WriteLine("first hint " + Hinted(first));
			Neighbour(first, PurgeDirection.Forward).EnterRoom();
			TestHost.Step(20);
			int n = 1;
			while (SceneManager.GetActiveScene().name != "Purge Exit" && n < 12)
			{
				PurgeEventRoom room = director.CurrentRoom;
				PurgeDirection d = Hinted(room);
				o.WriteLine($"room {room.transform.position} hint {d} fish {string.Join(",", new[]{PurgeDirection.Forward, PurgeDirection.Left, PurgeDirection.Right}.Select(x => Gate(room, x).Fish.activeSelf))} open {Gate(room, PurgeDirection.Forward).Door.GetComponent<Animator>().GetBool("open")}");
				if (d == PurgeDirection.Null) { d = new[]{PurgeDirection.Forward, PurgeDirection.Left, PurgeDirection.Right}.First(x => Gate(room, x).Fish.activeSelf); room.EndFishReached(); }
				Neighbour(room, d).EnterRoom();
				TestHost.Step(20);
				n++;
			}
			o.WriteLine("scene " + SceneManager.GetActiveScene().name + " n " + n + " played " + SaveFile.PeekSave(12).GetStruct(DataType.Generic, "PurgeEventPlayed", false));
			o.WriteLine(string.Join("\n", EngineHost.Exceptions));
		}
	}

	public class Issue12_Explore
	{
		private readonly ITestOutputHelper o;
		public Issue12_Explore(ITestOutputHelper o) { this.o = o; }

		[Fact]
		public void J41_Explore()
		{
			TestHost.Start();
			Issue12.FreshSave(12);
			Issue12.Set(SaveFile.CurrentSave, "saveHash", 1212);
			GameObject[] queued = Enumerable.Range(0, 5).Select(i => new GameObject("Queued " + i)).ToArray();
			GameObject[] listed = Enumerable.Range(0, 2).Select(i => new GameObject("Listed " + i)).ToArray();
			OutworldLoopPrefabQueue queue = Issue12.Off<OutworldLoopPrefabQueue>();
			Issue12.Set(queue, "targets", queued);
			Issue12.Set(queue, "shuffleQueue", true);
			OutworldLoopPrefabList list = Issue12.Off<OutworldLoopPrefabList>();
			Issue12.Set(list, "targets", listed);
			Issue12.Set(list, "enableProbability", 1f);
			int reactions = 0;
			OutworldLoopUnityEvent every = Issue12.Off<OutworldLoopUnityEvent>();
			Issue12.Set(every, "reactOffset", 1);
			Issue12.Set(every, "reactFrequency", 2);
			every.GetComponent<OutworldLoopUnityEvent>();
			Issue12.Get<UnityEvent>(every, "onLoopReaction").AddListener(() => reactions++);
			OutworldLoopManager manager = Issue12.Off<OutworldLoopManager>();
			Issue12.Set(manager, "majorLoopCooldown", 1f);
			Issue12.Set(manager, "loopReactors", new OutworldLoopReactor[] { queue, list, every });
			foreach (Component c in new Component[] { queue, list, every, manager }) c.gameObject.SetActive(true);
			o.WriteLine("after awake " + string.Join(",", queued.Concat(listed).Select(g => g.activeSelf)));
			List<GameObject> revealed = new List<GameObject>();
			for (int loop = 1; loop <= 5; loop++)
			{
				manager.OnLoopTeleport();
				manager.OnLoopTeleport();
				revealed.AddRange(queued.Where(g => g.activeSelf && !revealed.Contains(g)));
				o.WriteLine($"loop {loop} revealed {revealed.Count} reactions {reactions} listed {listed.Count(g => g.activeSelf)}");
				TestHost.Step(4, 1f / 3f);
			}
			System.Random random = new System.Random(SaveRandomizer.GetRandomSeed(1212, "outworld_loop"));
			List<GameObject> fy = queued.ToList();
			for (int i = 0; i < fy.Count; i++) { int j = random.Next(i, fy.Count); (fy[i], fy[j]) = (fy[j], fy[i]); }
			random = new System.Random(SaveRandomizer.GetRandomSeed(1212, "outworld_loop"));
			List<GameObject> naive = queued.ToList();
			for (int i = 0; i < naive.Count; i++) { int j = random.Next(0, naive.Count); (naive[i], naive[j]) = (naive[j], naive[i]); }
			o.WriteLine("revealed " + string.Join(",", revealed.Select(g => g.name)));
			o.WriteLine("fy       " + string.Join(",", fy.Select(g => g.name)));
			o.WriteLine("naive    " + string.Join(",", naive.Select(g => g.name)));
			o.WriteLine(string.Join("\n", EngineHost.Exceptions));
		}

		private static UncannyTaxiStateController Taxi(Dictionary<string, GameObject> parts)
		{
			UncannyTaxiStateController taxi = Issue12.Off<UncannyTaxiStateController>();
			foreach (string f in new[] { "taxiDriverAlive", "taxiDriverHeadless", "operableTaxi", "driverlessTaxi", "destroyedTaxi", "npcFEN", "taxiMusicTrigger", "taxiHeadsItem", "parkourBlocker" })
			{
				Issue12.Set(taxi, f, parts[f] = Issue12.Child(taxi.gameObject, f, f != "parkourBlocker"));
			}
			Issue12.Set(taxi, "headAnimators", new List<Animator> { taxi.gameObject.AddComponent<Animator>() });
			taxi.gameObject.SetActive(true);
			return taxi;
		}

		private static BuildingFallEvent Building(out GameObject fallen, out GameObject standing)
		{
			BuildingFallEvent fall = Issue12.Off<BuildingFallEvent>();
			Issue12.Set(fall, "cinematic", Issue12.Cinematic("Building Fall", 2f));
			Issue12.Set(fall, "buildingFallen", fallen = Issue12.Child(fall.gameObject, "Fallen", false));
			Issue12.Set(fall, "buildingEventParent", standing = Issue12.Child(fall.gameObject, "Standing"));
			fall.gameObject.SetActive(true);
			return fall;
		}

		[Fact]
		public void J42_Explore()
		{
			TestHost.Start();
			Issue12.FreshSave(12);
			// hub
			SaveFile.CurrentSave.SetStruct(DataType.Generic, "LonelySmokeDisabled", true);
			SaveFile.CurrentSave.SetStruct(DataType.Generic, "CrowdSmokeDisabled", true);
			int twoSmoke = 0;
			HubStateController hub = Issue12.Off<HubStateController>();
			Issue12.Get<UnityEvent>(hub, "on2SmokeDisabled").AddListener(() => twoSmoke++);
			hub.gameObject.SetActive(true);
			HubSuspiciousManController sus = TestHost.Add<HubSuspiciousManController>();
			Dictionary<string, GameObject> parts = new Dictionary<string, GameObject>();
			UncannyTaxiStateController taxi = Taxi(parts);
			List<bool> seen = new List<bool>();
			UncannyTaxiStateObserver observer = Issue12.Off<UncannyTaxiStateObserver>();
			Issue12.Set(observer, "expectedStates", new[] { UncannyTaxiState.TaxiDriverFlags.BrightSide | UncannyTaxiState.TaxiDriverFlags.Crushed });
			Issue12.Get<UnityEvent<bool>>(observer, "evaluateEvent").AddListener(seen.Add);
			observer.gameObject.SetActive(true);
			BuildingFallEvent fall = Building(out GameObject fallen, out GameObject standing);
			GameObject alexWanderer = new GameObject("Alex Wanderer");
			AscensionControllerUSBright ascension = Issue12.Off<AscensionControllerUSBright>();
			WandererQuestController wanderers = Issue12.Off<WandererQuestController>();
			Issue12.Set(wanderers, "alexWanderers", new[] { alexWanderer });
			Issue12.Set(wanderers, "ascensionController", ascension);
			wanderers.gameObject.SetActive(true);
			HoarderAlexStateController alex = Issue12.On<HoarderAlexStateController>();
			TestHost.Step(2);
			o.WriteLine($"hub {SaveFile.CurrentSave.GetStruct(DataType.Dialogue, "$HubState", -1)} events {twoSmoke} sus {sus.gameObject.activeSelf}");
			o.WriteLine("taxi " + string.Join(",", parts.Select(p => p.Key + "=" + p.Value.activeSelf)) + " seen " + string.Join(",", seen));
			o.WriteLine($"alex wanderer {alexWanderer.activeSelf} fallen {fallen.activeSelf}");
			taxi.CrushTaxi();
			new GameObject("E").AddComponent<UncannyTaxiStateEmitter>().SetStateIsCrushed(true);
			fall.Invoke();
			o.WriteLine($"incutscene {GameContext.InCutscene} control {GameContext.CanControlPlayer}");
			alex.AlexExplode();
			TestHost.Step(2);
			o.WriteLine("taxi " + string.Join(",", parts.Select(p => p.Key + "=" + p.Value.activeSelf)) + " seen " + string.Join(",", seen));
			o.WriteLine($"alex wanderer {alexWanderer.activeSelf} disk {SaveFile.PeekSave(12).GetValue(DataType.Generic, "AlexDead", false)} entrance {SaveFile.PeekSave(12).GameState.SavedSceneEntrance}");
			TestHost.Step(150);
			o.WriteLine($"incutscene {GameContext.InCutscene} control {GameContext.CanControlPlayer}");
			SaveFile.WriteSave();
			TestHost.Start();
			SaveFile.LoadSave(12);
			taxi = Taxi(parts);
			Building(out fallen, out standing);
			GutsWandererNoiseControl guts = Issue12.Off<GutsWandererNoiseControl>();
			Issue12.Set(guts, "ownObject", guts.gameObject);
			guts.gameObject.SetActive(true);
			int dead = 0;
			HoarderAlexStateController alex2 = Issue12.Off<HoarderAlexStateController>();
			Issue12.Get<UnityEvent>(alex2, "deadByExplosion").AddListener(() => dead++);
			alex2.gameObject.SetActive(true);
			TestHost.Step(2);
			o.WriteLine("next load taxi " + string.Join(",", parts.Select(p => p.Key + "=" + p.Value.activeSelf)));
			o.WriteLine($"fallen {fallen.activeSelf} standing {standing.activeSelf} guts {guts.gameObject.activeSelf} dead {dead}");
			o.WriteLine(string.Join("\n", EngineHost.Exceptions));
		}
	}
}

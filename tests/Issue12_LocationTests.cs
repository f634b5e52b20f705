using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ObraNex.ENA4;
using ObraNex.ENA4.Locations;
using ObraNex.ENA4.Rendering;
using ObraNex.ENA4.UI;
using ObraNex.ENA4.UI.HUD.Dialogue;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.Timeline;
using Xunit;

namespace Game.Tests
{
	/// <summary>Level events as a scene holds them: objects set up as the editor leaves them, saves in slots 12 and 13.</summary>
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

		/// <summary>A component on an inactive object, its null events, arrays and lists filled as Unity's serializer leaves them.</summary>
		public static T Off<T>(string name = null, Transform parent = null) where T : Component
		{
			GameObject go = new GameObject(name ?? typeof(T).Name);
			go.SetActive(false);
			go.transform.SetParent(parent, false);
			T target = go.AddComponent<T>();
			foreach (Component component in go.GetComponents<Component>())
			{
				for (Type type = component.GetType(); type != typeof(MonoBehaviour) && type != null; type = type.BaseType)
				{
					foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (f.GetValue(component) == null && (f.IsPublic || f.IsDefined(typeof(SerializeField))))
						{
							if (typeof(UnityEventBase).IsAssignableFrom(f.FieldType) || f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>))
							{
								f.SetValue(component, Activator.CreateInstance(f.FieldType));
							}
							else if (f.FieldType.IsArray)
							{
								f.SetValue(component, Array.CreateInstance(f.FieldType.GetElementType(), 0));
							}
						}
					}
				}
			}
			return target;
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

		public static Func<int> Count(object target, string field)
		{
			int count = 0;
			Get<UnityEvent>(target, field).AddListener(() => count++);
			return () => count;
		}

		public static TimelineAsset Timeline(float seconds)
		{
			TimelineAsset asset = ScriptableObject.CreateInstance<TimelineAsset>();
			asset.durationMode = TimelineAsset.DurationMode.FixedLength;
			asset.fixedDuration = seconds;
			return asset;
		}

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

		public static void FreshSave(int slot)
		{
			SaveFile.ResetSave(slot);
			SaveFile.LoadSave(slot);
		}

		public static UncannyTaxiStateController Taxi(Dictionary<string, GameObject> parts)
		{
			UncannyTaxiStateController taxi = Off<UncannyTaxiStateController>();
			foreach (string f in new[] { "taxiDriverAlive", "taxiDriverHeadless", "operableTaxi", "driverlessTaxi", "destroyedTaxi", "npcFEN", "taxiMusicTrigger", "taxiHeadsItem", "parkourBlocker" })
			{
				Set(taxi, f, parts[f] = Child(taxi.gameObject, f, f != "parkourBlocker"));
			}
			Set(taxi, "headAnimators", new List<Animator> { taxi.gameObject.AddComponent<Animator>() });
			taxi.gameObject.SetActive(true);
			return taxi;
		}

		public static BuildingFallEvent Building(out GameObject fallen, out GameObject standing)
		{
			BuildingFallEvent fall = Off<BuildingFallEvent>();
			Set(fall, "cinematic", Cinematic(2f));
			Set(fall, "buildingFallen", fallen = Child(fall.gameObject, "Fallen", false));
			Set(fall, "buildingEventParent", standing = Child(fall.gameObject, "Standing"));
			fall.gameObject.SetActive(true);
			return fall;
		}

		// The purge trial: the director with its room and obstacle templates.
		public static PurgeEventDirector Trial(out Func<int> fishReached)
		{
			GameObject templates = new GameObject("Templates");
			templates.SetActive(false);
			PurgeEventRoom room = Off<PurgeEventRoom>("Purge Room", templates.transform);
			PurgeEventRoom.Gates gates = new PurgeEventRoom.Gates();
			foreach (string name in new[] { "forwardGate", "leftGate", "rightGate", "entranceGate" })
			{
				GameObject g = Child(room.gameObject, name);
				PurgeEventRoom.Gate gate = new PurgeEventRoom.Gate();
				Set(gate, "collider", Child(g, "Collider"));
				Set(gate, "fish", Child(g, "Fish", false));
				Set(gate, "fogOfWar", Child(g, "Fog"));
				PurgeEventDoor door = Off<PurgeEventDoor>("Door", g.transform);
				Set(door, "doorAnimator", door.gameObject.AddComponent<Animator>());
				door.gameObject.SetActive(true);
				Set(gate, "door", door);
				Set(gate, "eyeAnimator", Child(g, "Eye").AddComponent<Animator>());
				Set(gate, "curtainAnimator", Child(g, "Curtain").AddComponent<Animator>());
				Set(gates, name, gate);
			}
			Set(room, "gates", gates);
			room.gameObject.SetActive(true);
			PurgeEventDirector director = Off<PurgeEventDirector>();
			Set(director, "roomTemplate", room.gameObject);
			Set(director, "obstacleTemplates", Enumerable.Range(0, 4).Select(i => Child(templates, "Obstacle " + i)).ToArray());
			Set(director, "sceneChanger", new SceneChanger("Purge Exit", SceneChanger.NotifyType.NotifyAndSave));
			foreach (string sound in new[] { "purgeWhistleEventRef", "goodDoorEnterEventRef", "badDoorEnterNoStreakEventRef", "streakBrokenEventRef" })
			{
				Set(director, sound, FMODUnity.EventReference.Find("event:/Purge/" + sound));
			}
			fishReached = Count(director, "onEndFishReached");
			director.gameObject.SetActive(true);
			TestHost.Step(20);
			return director;
		}

		public static PurgeEventRoom.Gate Gate(PurgeEventRoom room, PurgeDirection direction) => Get<PurgeEventRoom.Gates>(room, "gates").Lookup[direction];

		private static readonly PurgeDirection[] Exits = { PurgeDirection.Forward, PurgeDirection.Left, PurgeDirection.Right };

		/// <summary>The exit the hints mark, as the player reads them: the one fast eye with a bouncing curtain.</summary>
		public static PurgeDirection Hinted(PurgeEventRoom room) => Exits.Where(d => Gate(room, d).EyeAnimator.GetFloat("Speed") == 4f || Gate(room, d).CurtainAnimator.GetBool("Bounce")).DefaultIfEmpty(PurgeDirection.Null).Single();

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
			while (layout.Count < 10 && SceneManager.GetActiveScene().name != "Purge Exit")
			{
				PurgeEventRoom room = director.CurrentRoom;
				PurgeDirection next = Hinted(room);
				PurgeDirection fish = Exits.Where(d => Gate(room, d).Fish.activeSelf).DefaultIfEmpty(PurgeDirection.Null).Single();
				if (fish != PurgeDirection.Null)
				{
					Assert.False(Gate(room, fish).FogofWar.activeSelf);
					room.EndFishReached();
					next = fish;
				}
				next = next == PurgeDirection.Null ? PurgeDirection.Forward : next;
				layout.Add(next + ":" + string.Join(",", UnityEngine.Object.FindObjectsOfType<Transform>().Where(o => o.name.StartsWith("Obstacle") && o.parent != null && o.parent.name.StartsWith("Purge")).Select(o => o.name + o.eulerAngles.y + "@" + o.position)));
				Neighbour(room, next).EnterRoom();
				TestHost.Step(20);
				if (SceneManager.GetActiveScene().name != "Purge Exit")
				{
					// The room left behind shows no hint any more.
					Assert.Equal(PurgeDirection.Null, Hinted(room));
				}
			}
			return string.Join("|", layout);
		}
	}

	public class Issue12_LocationTests
	{
		[Fact]
		public void J40_PurgeTrial()
		{
			TestHost.Start();
			try
			{
				Issue12.FreshSave(12);
				PurgeEventDirector director = Issue12.Trial(out Func<int> fishReached);
				PurgeEventRoom first = director.CurrentRoom;
				Assert.True(SaveFile.CurrentSave.GetStruct(DataType.Generic, "PurgeEventPlayed", false));
				Assert.Equal(4, UnityEngine.Object.FindObjectsOfType<PurgeEventRoom>().Length);
				// The first room hints nothing; after the delay its exits are open and its entrance shut.
				Assert.Equal(PurgeDirection.Null, Issue12.Hinted(first));
				Assert.True(Issue12.Gate(first, PurgeDirection.Left).Door.GetComponent<Animator>().GetBool("open"));
				Assert.False(Issue12.Gate(first, PurgeDirection.Left).Collider.activeSelf);
				Assert.True(Issue12.Gate(first, PurgeDirection.Entrance).Collider.activeSelf);

				// A wrong room is graded without advancing: its own gates hint the same goal, Forward.
				Issue12.Neighbour(first, PurgeDirection.Left).EnterRoom();
				TestHost.Step(20);
				Assert.NotSame(first, director.CurrentRoom);
				Assert.Equal(PurgeDirection.Forward, Issue12.Hinted(director.CurrentRoom));

				// Six correct rooms end the trial; the last gate shows the end fish; the scene changes and the save is written.
				Assert.Equal(6, Issue12.Walk(director).Split('|').Length);
				Assert.Equal(1, fishReached());
				Assert.Equal("Purge Exit", SceneManager.GetActiveScene().name);
				Assert.True(SaveFile.PeekSave(12).GetStruct(DataType.Generic, "PurgeEventPlayed", false));

				// Read back on the next load: Kane is gone from the hub once the purge has played.
				SaveFile.LoadSave(12);
				HubKaneController kane = Issue12.On<HubKaneController>();
				TestHost.Step();
				Assert.False(kane.gameObject.activeSelf);
			}
			finally
			{
				SaveFile.LoadSave(0);
			}
		}

		[Fact]
		public void PurgeLayout_RepeatsForTheSameSave_DiffersForAnother()
		{
			try
			{
				Issue12.FreshSave(13);
				Issue12.FreshSave(12);
				string Layout(int slot)
				{
					TestHost.Start();
					SaveFile.LoadSave(slot);
					string layout = Issue12.Walk(Issue12.Trial(out _));
					Assert.Equal("Purge Exit", SceneManager.GetActiveScene().name);
					return layout;
				}
				string layout12 = Layout(12);
				Assert.Equal(layout12, Layout(12));
				Assert.NotEqual(layout12, Layout(13));
			}
			finally
			{
				SaveFile.LoadSave(0);
			}
		}

		[Fact]
		public void J41_OutworldLoop()
		{
			TestHost.Start();
			try
			{
				Issue12.FreshSave(12);
				Issue12.Set(SaveFile.CurrentSave, "saveHash", 1212);
				GameObject[] queued = Enumerable.Range(0, 5).Select(i => new GameObject("Queued " + i)).ToArray();
				OutworldLoopPrefabQueue queue = Issue12.Off<OutworldLoopPrefabQueue>();
				Issue12.Set(queue, "targets", queued);
				Issue12.Set(queue, "shuffleQueue", true);
				OutworldLoopPrefabList list = Issue12.Off<OutworldLoopPrefabList>();
				Issue12.Set(list, "targets", new[] { new GameObject("Listed") });
				Issue12.Set(list, "enableProbability", 1f);
				OutworldLoopUnityEvent odd = Issue12.Off<OutworldLoopUnityEvent>();
				Issue12.Set(odd, "reactOffset", 1);
				Issue12.Set(odd, "reactFrequency", 2);
				Func<int> reactions = Issue12.Count(odd, "onLoopReaction");
				OutworldLoopManager manager = Issue12.Off<OutworldLoopManager>();
				Issue12.Set(manager, "majorLoopCooldown", 1f);
				Issue12.Set(manager, "loopReactors", new OutworldLoopReactor[] { queue, list, odd });
				foreach (Component c in new Component[] { queue, list, odd, manager })
				{
					c.gameObject.SetActive(true);
				}
				Assert.DoesNotContain(queued.Append(Issue12.Get<GameObject[]>(list, "targets")[0]), g => g.activeSelf);

				// Each major loop reveals the next queued object; a teleport within the cooldown is no loop.
				List<GameObject> revealed = new List<GameObject>();
				List<int> reacted = new List<int>();
				for (int loop = 1; loop <= 5; loop++)
				{
					manager.OnLoopTeleport();
					manager.OnLoopTeleport();
					Assert.Equal(loop, queued.Count(g => g.activeSelf));
					revealed.AddRange(queued.Where(g => g.activeSelf && !revealed.Contains(g)));
					reacted.Add(reactions());
					TestHost.Step(4, 1f / 3f);
				}
				Assert.Equal(new[] { 0, 0, 1, 1, 2 }, reacted);
				Assert.True(Issue12.Get<GameObject[]>(list, "targets")[0].activeSelf);

				// The order is this save's Fisher-Yates shuffle.
				System.Random random = new System.Random(SaveRandomizer.GetRandomSeed(1212, "outworld_loop"));
				List<GameObject> expected = queued.ToList();
				for (int i = 0; i < expected.Count; i++)
				{
					int j = random.Next(i, expected.Count);
					(expected[i], expected[j]) = (expected[j], expected[i]);
				}
				Assert.Equal(expected, revealed);
			}
			finally
			{
				SaveFile.LoadSave(0);
			}
		}

		[Fact]
		public void J42_SaveFlagScenery()
		{
			TestHost.Start();
			try
			{
				Issue12.FreshSave(12);
				SaveFileData save = SaveFile.CurrentSave;
				save.SetStruct(DataType.Generic, "LonelySmokeDisabled", true);
				save.SetStruct(DataType.Generic, "CrowdSmokeDisabled", true);
				HubStateController hub = Issue12.Off<HubStateController>();
				Func<int> bothSmoke = Issue12.Count(hub, "on2SmokeDisabled");
				hub.gameObject.SetActive(true);
				HubSuspiciousManController man = Issue12.On<HubSuspiciousManController>();
				Dictionary<string, GameObject> taxiParts = new Dictionary<string, GameObject>();
				UncannyTaxiStateController taxi = Issue12.Taxi(taxiParts);
				List<bool> crushedBright = new List<bool>();
				UncannyTaxiStateObserver observer = Issue12.Off<UncannyTaxiStateObserver>();
				Issue12.Set(observer, "expectedStates", new[] { UncannyTaxiState.TaxiDriverFlags.BrightSide | UncannyTaxiState.TaxiDriverFlags.Crushed });
				Issue12.Get<UnityEvent<bool>>(observer, "evaluateEvent").AddListener(crushedBright.Add);
				observer.gameObject.SetActive(true);
				BuildingFallEvent fall = Issue12.Building(out _, out _);
				GameObject alexWanderer = new GameObject("Alex Wanderer");
				WandererQuestController wanderers = Issue12.Off<WandererQuestController>();
				Issue12.Set(wanderers, "alexWanderers", new[] { alexWanderer });
				Issue12.Set(wanderers, "ascensionController", Issue12.Off<AscensionControllerUSBright>());
				wanderers.gameObject.SetActive(true);
				HoarderAlexStateController alex = Issue12.On<HoarderAlexStateController>();
				NeighbourLobbyShuffle lobby = Issue12.Off<NeighbourLobbyShuffle>();
				Issue12.Set(lobby, "quest", Resources.Load<QuestAsset>("Collections/Quests/missingWitch"));
				Func<int> questDone = Issue12.Count(lobby, "onEvaluateQuestComplete");
				lobby.gameObject.SetActive(true);
				TestHost.Step(2);

				// The scenery follows the flags: both smokes out gives hub state 2; no taxi entrance keeps the driverless taxi.
				Assert.Equal(2, save.GetStruct(DataType.Dialogue, "$HubState", 0));
				Assert.Equal(1, bothSmoke());
				Assert.False(man.gameObject.activeSelf);
				Assert.True(taxiParts["driverlessTaxi"].activeSelf && !taxiParts["destroyedTaxi"].activeSelf && !taxiParts["taxiDriverAlive"].activeSelf);
				Assert.Equal(new[] { false }, crushedBright);
				Assert.False(alexWanderer.activeSelf);

				// The events set their flags: the crushed taxi, the driver's flags, the falling building as a cutscene.
				taxi.CrushTaxi();
				Issue12.On<UncannyTaxiStateEmitter>().SetStateIsCrushed(true);
				Assert.True(taxiParts["destroyedTaxi"].activeSelf && taxiParts["parkourBlocker"].activeSelf && !taxiParts["driverlessTaxi"].activeSelf && !taxiParts["taxiHeadsItem"].activeSelf);
				Assert.True(taxi.GetComponent<Animator>().GetBool("IsTaxiCrushed"));
				Assert.True(save.GetStruct(DataType.Generic, "USB_TaxiDestroyed", false));
				Assert.Equal(new[] { false, true }, crushedBright);
				fall.Invoke();
				Assert.True(save.GetStruct(DataType.Generic, "uncannyDark_BuildingFall", false));
				Assert.False(GameContext.CanControlPlayer);
				TestHost.Step(150);
				Assert.True(GameContext.CanControlPlayer);

				// Alex's death is written with its entrance, and the wanderers follow the save at once.
				alex.AlexExplode();
				TestHost.Step(2);
				Assert.True(alexWanderer.activeSelf);
				Assert.True(SaveFile.PeekSave(12).GetValue(DataType.Generic, "AlexDead", false));
				Assert.Equal("Medallion", SaveFile.PeekSave(12).GameState.SavedSceneEntrance);

				// The witch quest: the lobby and the trio follow its completion.
				Assert.Equal(0, questDone());
				Quests.CompleteQuest("missingWitch", false);
				lobby.Evaluate();
				Assert.Equal(1, questDone());
			}
			finally
			{
				SaveFile.LoadSave(0);
			}
		}

		[Fact]
		public void SaveFlag_SetByEvent_ReadBackOnNextLoad()
		{
			TestHost.Start();
			try
			{
				Issue12.FreshSave(12);
				Dictionary<string, GameObject> taxiParts = new Dictionary<string, GameObject>();
				UncannyTaxiStateController taxi = Issue12.Taxi(taxiParts);
				BuildingFallEvent fall = Issue12.Building(out _, out _);
				TestHost.Step();
				taxi.CrushTaxi();
				fall.Invoke();
				SaveFile.WriteSave();

				// Another save, then this one again from its file, in a new scene.
				SaveFile.LoadSave(0);
				TestHost.Start();
				SaveFile.LoadSave(12);
				Issue12.Taxi(taxiParts);
				Issue12.Building(out GameObject fallen, out GameObject standing);
				GutsWandererNoiseControl noise = Issue12.Off<GutsWandererNoiseControl>();
				Issue12.Set(noise, "ownObject", noise.gameObject);
				noise.gameObject.SetActive(true);
				TestHost.Step(2);
				Assert.True(taxiParts["destroyedTaxi"].activeSelf && taxiParts["parkourBlocker"].activeSelf && !taxiParts["driverlessTaxi"].activeSelf);
				Assert.True(fallen.activeSelf);
				Assert.False(standing.activeSelf);
				Assert.False(noise.gameObject.activeSelf);
				Assert.True(GameContext.CanControlPlayer);
			}
			finally
			{
				SaveFile.LoadSave(0);
			}
		}

		[Fact]
		public void J43_ScriptedSequences()
		{
			TestHost.Start();
			try
			{
				Issue12.FreshSave(12);
				GameObject spawner = new GameObject("Content Spawner");
				spawner.SetActive(false);
				Issue12.Set(spawner.AddComponent<ContentSpawner>(), "spawnOverlays", false);
				spawner.SetActive(true);
				PlayerCore player = Issue07.Activate(Issue07.Player(Vector3.zero));
				GameObject effect = Issue12.On<ScreenSpaceEffect>("Effect").gameObject;

				// The core intro holds the player for its lock time; its targets, dizziness and disarm last until Unlock.
				CoreIntro intro = Issue12.Off<CoreIntro>();
				Issue12.Set(intro, "screenEffect", effect);
				Issue12.Set(intro, "lookAt", new GameObject("Look").transform);
				Issue12.Set(intro, "moveTo", new GameObject("Move").transform);
				intro.gameObject.SetActive(true);
				TestHost.Step(2);
				Assert.False(GameContext.CanControlPlayer);
				Assert.True(player.Mover.HasLerpTarget && player.Viewer.HasLookAtTarget && player.Equipment.Disarmed && player.Viewer.DizzyStrength == 5f);
				TestHost.Step(12, 1f / 3f);
				Assert.True(GameContext.CanControlPlayer);
				intro.Unlock();
				Assert.False(player.Mover.HasLerpTarget || player.Viewer.HasLookAtTarget || player.Equipment.Disarmed || player.Viewer.DizzyStrength != 0f);

				// The lost village intro: held until its cinematic starts, which holds the player to its end.
				LostVillageIntro village = Issue12.Off<LostVillageIntro>();
				Cinemachine.CinemachineVirtualCamera introCamera = new GameObject("Intro Camera").AddComponent<Cinemachine.CinemachineVirtualCamera>();
				TimelineCinematic villageCinematic = Issue12.Cinematic(1f);
				VideoClipBundle introClip = ScriptableObject.CreateInstance<VideoClipBundle>();
				introClip.SetClips(new UnityEngine.Video.VideoClip { length = 2 }, null);
				Issue12.Set(village, "virtualCamera", introCamera);
				Issue12.Set(village, "timelineCinematic", villageCinematic);
				Issue12.Set(village, "introClipPreload", introClip);
				village.gameObject.SetActive(true);
				Assert.True(GameContext.InCutscene);
				TestHost.Step(5);
				Assert.True(villageCinematic.IsActive && GameContext.InCutscene);
				Assert.Equal(int.MinValue, introCamera.Priority);
				TestHost.Step(70);
				Assert.True(GameContext.CanControlPlayer);

				// The credits: a cutscene under letterbox, sped by holding skip, handing over to the next cinematic with the blackout cleared.
				D1GreyCreditsSequence credits = Issue12.Off<D1GreyCreditsSequence>();
				TimelineCinematic finale = Issue12.Cinematic(1f);
				UnityEngine.UI.Image blackOut = new GameObject("Black Out").AddComponent<UnityEngine.UI.Image>();
				Func<int> creditsEnded = Issue12.Count(credits, "onCreditsEnd");
				Issue12.Set(credits, "creditsBackgroundLoop", introClip);
				Issue12.Set(credits, "scrollTime", 2f);
				Issue12.Set(credits, "nextCinematic", finale);
				Issue12.Set(credits, "creditsRect", new GameObject("Credits").AddComponent<RectTransform>());
				Issue12.Set(credits, "creditsMusic", new GameObject("Music").AddComponent<FMODUnity.StudioEventEmitter>());
				Issue12.Set(credits, "blackOut", blackOut);
				Issue12.Set(credits, "fadeToBlackCurve", AnimationCurve.Linear(0, 0, 1, 1));
				Issue12.Set(credits, "skipInputGroup", new GameObject("Skip").AddComponent<CanvasGroup>());
				credits.gameObject.SetActive(true);
				credits.PlaySequence();
				TestHost.Step(2);
				Assert.True(GameContext.InCutscene && LetterboxFilter.GetIsActive());
				Rewired.ReInput.players.GetPlayer(0).SetButton(36, true);
				TestHost.Step(30);
				Rewired.ReInput.players.GetPlayer(0).SetButton(36, false);
				Assert.Equal(1, creditsEnded());
				Assert.True(finale.IsActive && GameContext.InCutscene);
				Assert.False(LetterboxFilter.GetIsActive() || blackOut.gameObject.activeSelf);
				Assert.Equal(0f, blackOut.color.a);
				TestHost.Step(70);
				Assert.True(GameContext.CanControlPlayer);

				// The tetrahedra: asking for more targets than remain pairs the rest and colours the material to its end.
				TetrahedralAttacher attacher = Issue12.Off<TetrahedralAttacher>();
				Material material = new Material((Shader)null);
				List<GameObject> tetrahedra = Enumerable.Range(0, 3).Select(i => new GameObject("Tetrahedron " + i)).ToList();
				List<ViewmodelTetrahedralTarget> targets = Enumerable.Range(0, 3).Select(i => Issue12.Child(attacher.gameObject, "Target " + i).AddComponent<ViewmodelTetrahedralTarget>()).ToList();
				Issue12.Set(attacher, "tetraMaterial", material);
				Issue12.Set(attacher, "endColor", Color.red);
				Issue12.Set(attacher, "tetrahedras", tetrahedra);
				Issue12.Set(attacher, "targets", targets);
				attacher.gameObject.SetActive(true);
				TestHost.Step();
				attacher.ActivateSome(2);
				attacher.ActivateSome(2);
				Assert.True(targets.All(t => t.Tetrahedra != null));
				Assert.Equal(Color.red, material.GetColor("_Color"));

				// Broken Theodora: held, framed and turned, her last words, then the next scene with control back.
				BrokenTheodoraTransition theodora = Issue12.Off<BrokenTheodoraTransition>();
				SceneChangeEmitter exit = Issue12.Off<SceneChangeEmitter>();
				Issue12.Set(exit, "sceneChanger", new SceneChanger("Theodora Exit"));
				exit.gameObject.SetActive(true);
				Issue12.Set(theodora, "sceneChanger", exit);
				Issue12.Set(theodora, "screenEffectFade", effect);
				Issue12.Set(theodora, "screenEffectPet", effect);
				Issue12.Set(theodora, "lookTarget", new GameObject("Theodora Look").transform);
				Issue12.Set(theodora, "moveTarget", new GameObject("Theodora Move").transform);
				Issue12.Set(theodora, "fadeProperties", new FadeScreenEffect.FadeProperties());
				Issue12.Set(theodora, "startFadeAfter", 1f);
				Issue12.Set(theodora, "changeSceneAfter", 1f);
				theodora.gameObject.SetActive(true);
				TestHost.Step();
				theodora.StartTransition();
				TestHost.Step();
				Assert.True(!GameContext.CanControlPlayer && LetterboxFilter.GetIsActive() && player.Mover.HasLerpTarget);
				Assert.True(EngineHost.StepUntil(() => HUDDialogue.IsRunning, 400));
				Assert.Equal("Theodora_TouchMemories", HUDDialogue.Instance.LastNodeStarted);
				Assert.True(EngineHost.StepUntil(() => SceneManager.GetActiveScene().name == "Theodora Exit", 400));
				TestHost.Step();
				Assert.True(GameContext.CanControlPlayer);
				Assert.False(LetterboxFilter.GetIsActive());
				Issue07.Done();
			}
			finally
			{
				SaveFile.LoadSave(0);
			}
		}

		[Fact]
		public void HutCutscene_ReleasesTheRestrictionWhenItEnds()
		{
			TestHost.Start();
			try
			{
				Issue12.FreshSave(12);
				LostVillageHutDirector village = Issue12.Off<LostVillageHutDirector>();
				Issue12.Set(village, "specialAnimationsSet", new[] { Issue12.Timeline(1f) });
				LostVillageHut[] huts = Enumerable.Range(0, 3).Select(i => Issue12.Child(village.gameObject, "Hut " + i).AddComponent<LostVillageHut>()).ToArray();
				DirectorWrapMode[] endings = { DirectorWrapMode.None, DirectorWrapMode.Hold, DirectorWrapMode.Loop };
				for (int i = 0; i < 3; i++)
				{
					Issue12.Set(huts[i], "defaultAnim", Issue12.Timeline(1f));
					huts[i].GetComponent<PlayableDirector>().extrapolationMode = endings[i];
				}
				village.gameObject.SetActive(true);

				// A hut's animation holds the player until it stops at its end, holds its end, or is stopped early.
				for (int i = 0; i < 3; i++)
				{
					huts[i].Interact();
					TestHost.Step(30);
					Assert.True(GameContext.InCutscene);
					if (i == 2)
					{
						huts[i].GetComponent<PlayableDirector>().Stop();
					}
					TestHost.Step(45);
					Assert.False(GameContext.InCutscene);
				}
				Assert.True(SaveFile.CurrentSave.GetStruct(DataType.Dialogue, "$LV_allHutsChecked", false));
			}
			finally
			{
				SaveFile.LoadSave(0);
			}
		}

		[Fact]
		public void Faults_WanderersAndSpawners()
		{
			TestHost.Start();
			// Mannequins: any limb may be the one removed, and the walk ramps up at the acceleration per second.
			RuntimeAnimatorController controller = new RuntimeAnimatorController();
			controller.parameters.Add(new AnimatorControllerParameter { name = "Speed", type = AnimatorControllerParameterType.Float });
			WanderWithinBounds.WeightedWanderValues type = new WanderWithinBounds.WeightedWanderValues();
			Issue12.Set(type, "weight", 1f);
			Issue12.Set(type, "mannequinAnimator", controller);
			Issue12.Set(type, "walkingSpeed", 2f);
			WalkableBox area = Issue12.On<WalkableBox>();
			Issue12.Set(area, "size", new Vector2(20f, 20f));
			List<SkinnedMeshRenderer[]> limbs = new List<SkinnedMeshRenderer[]>();
			for (int i = 0; i < 16; i++)
			{
				WanderingMannequinPicker picker = Issue12.Off<WanderingMannequinPicker>();
				Issue12.Set(picker.GetComponent<WanderWithinBounds>(), "walkableBounds", area);
				Issue12.Set(picker, "mannequinTypes", new[] { type });
				limbs.Add(new[] { Issue12.Child(picker.gameObject, "Left Arm"), Issue12.Child(picker.gameObject, "Right Arm") }.Select(g => g.AddComponent<SkinnedMeshRenderer>()).ToArray());
				Issue12.Set(picker, "removableMannequinLimbs", limbs[i]);
				picker.gameObject.SetActive(true);
			}
			TestHost.Step(2);
			Assert.All(limbs, pair => Assert.Equal(1, pair.Count(l => !l.enabled)));
			Assert.Contains(limbs, pair => !pair[1].enabled);
			Animator walker = limbs[0][0].GetComponentInParent<Animator>();
			Assert.InRange(walker.GetFloat("Speed"), 0.01f, 0.2f);
			TestHost.Step(60);
			Assert.Equal(2f, walker.GetFloat("Speed"), 3);

			// Spawns ignoring y stand level with their box, whatever the spawner's height.
			SpawnInRandomBounds spawner = Issue12.Off<SpawnInRandomBounds>();
			spawner.transform.position = new Vector3(0f, 3f, 0f);
			BoxCollider box = new GameObject("Box").AddComponent<BoxCollider>();
			box.transform.position = new Vector3(0f, 5f, 0f);
			box.size = new Vector3(4f, 4f, 4f);
			Issue12.Set(spawner, "prefabToSpawn", new GameObject("Spawned"));
			Issue12.Set(spawner, "bounds", new[] { box });
			Issue12.Set(spawner, "ignoreY", true);
			Issue12.Set(spawner, "totalSpawns", 5);
			spawner.gameObject.SetActive(true);
			spawner.Spawn();
			Assert.All(UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name == "Spawned(Clone)"), t => Assert.Equal(5f, t.position.y, 3));

			// A floating building NPC with chance 2 fires on about half its ticks, not on every one.
			FloatingBuildingNPCSpawner floating = Issue12.Off<FloatingBuildingNPCSpawner>();
			GameObject npc = new GameObject("Floating Npc");
			npc.AddComponent<Rigidbody>().useGravity = false;
			npc.SetActive(false);
			Issue12.Set(floating, "npc", npc);
			Issue12.Set(floating, "chance", 2);
			Issue12.Set(floating, "time", 0.05f);
			floating.gameObject.SetActive(true);
			int fired = 0;
			for (int frame = 0; frame < 240; frame++)
			{
				TestHost.Step();
				fired += npc.activeSelf ? 1 : 0;
				npc.SetActive(false);
			}
			Assert.InRange(fired, 15, 65);
		}

		[Fact]
		public void Faults_RepentLoopKeysAndSeaLegs()
		{
			TestHost.Start();
			GameObject Body(string name, string tag, Vector3 at)
			{
				GameObject body = new GameObject(name) { tag = tag };
				body.transform.position = at;
				body.AddComponent<Rigidbody>().useGravity = false;
				body.AddComponent<BoxCollider>();
				return body;
			}

			// Repenting: only the player leaving resets the wait or ends the zone.
			HGHRepentController zone = Issue12.Off<HGHRepentController>();
			zone.gameObject.AddComponent<BoxCollider>().isTrigger = true;
			zone.GetComponent<BoxCollider>().size = new Vector3(4f, 4f, 4f);
			Issue12.Set(zone, "timeToWait", 1f);
			Func<int> repented = Issue12.Count(zone, "onTimeComplete");
			Func<int> leftRepented = Issue12.Count(zone, "onExitRepented");
			zone.gameObject.SetActive(true);
			GameObject player = Body("Player", "Player", Vector3.zero);
			GameObject rock = Body("Rock", "Untagged", Vector3.zero);
			TestHost.Step(40);
			rock.transform.position = new Vector3(20f, 0f, 0f);
			TestHost.Step(40);
			Assert.Equal(1, repented());
			Assert.True(zone.gameObject.activeSelf);
			player.transform.position = new Vector3(-20f, 0f, 0f);
			TestHost.Step(2);
			Assert.Equal(1, leftRepented());
			Assert.False(zone.gameObject.activeSelf);

			// The loop completes on its tenth pass with no target set.
			HGHLoopController loop = Issue12.Off<HGHLoopController>();
			Func<int> looped = Issue12.Count(loop, "onComplete");
			loop.gameObject.SetActive(true);
			for (int i = 0; i < 10; i++)
			{
				loop.Increment();
			}
			Assert.Equal(1, looped());

			// A key stomped from above presses once and counts every stomp: the tenth shows the secret.
			KeyboardAbyssKeyInteractable key = Issue12.Off<KeyboardAbyssKeyInteractable>();
			key.gameObject.AddComponent<BoxCollider>();
			Issue12.Set(key, "key", Issue12.Child(key.gameObject, "Cap").transform);
			Issue12.Set(key, "pressDistance", 0.2f);
			ParticleSystem secret = new GameObject("Secret").AddComponent<ParticleSystem>();
			Issue12.Set(secret, "playOnAwake", false);
			Issue12.Set(key, "secretParticles", secret);
			Func<int> stomped = Issue12.Count(key, "OnStomped");
			key.gameObject.SetActive(true);
			player.transform.position = new Vector3(0f, 30f, 0f);
			for (int i = 0; i < 10; i++)
			{
				Assert.False(secret.isPlaying);
				player.transform.position = new Vector3(0f, 1.5f, 0f);
				player.GetComponent<Rigidbody>().velocity = new Vector3(0f, -6f, 0f);
				TestHost.Step(30);
			}
			Assert.Equal(1, stomped());
			Assert.Equal(-0.2f, Issue12.Get<Transform>(key, "key").localPosition.y, 3);
			Assert.True(secret.isPlaying);

			// Sea legs breach with either breach, or float.
			RuntimeAnimatorController idle = new RuntimeAnimatorController();
			idle.states.Add(new RuntimeAnimatorController.State { name = "Nothing" });
			SeaLegManager sea = Issue12.Off<SeaLegManager>();
			Animator[] legs = Enumerable.Range(0, 40).Select(i => Issue12.Child(sea.gameObject, "Leg " + i).AddComponent<Animator>()).ToArray();
			foreach (Animator leg in legs)
			{
				leg.runtimeAnimatorController = idle;
			}
			sea.gameObject.SetActive(true);
			TestHost.Step(600);
			Assert.Contains(legs, leg => leg.GetCurrentAnimatorStateInfo(0).shortNameHash == Animator.StringToHash("Breach2"));
		}
	}
}

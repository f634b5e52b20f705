using System;
using System.Reflection;
using Cinemachine;
using ObraNex.ENA4;
using ObraNex.ENA4.Rendering;
using Rewired;
using ActionID = RewiredConsts.ActionID;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The player as a scene holds it: a camera rig, ground, and the player object with its components,
	/// their serialized fields set as the editor would, then activated so Awake runs as on scene load.
	/// </summary>
	internal static class Issue07
	{
		public static Rewired.Player Input => ReInput.players.GetPlayer(0);

		public static void Set(object target, string field, object value)
		{
			for (Type type = target.GetType(); type != null; type = type.BaseType)
			{
				FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
				if (info != null)
				{
					info.SetValue(target, value);
					return;
				}
			}
			throw new MissingFieldException(target.GetType().Name, field);
		}

		public static T Get<T>(object target, string field)
		{
			for (Type type = target.GetType(); type != null; type = type.BaseType)
			{
				FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
				if (info != null)
				{
					return (T)info.GetValue(target);
				}
			}
			throw new MissingFieldException(target.GetType().Name, field);
		}

		public static GameObject Ground(Vector3 center, Vector3 size)
		{
			GameObject ground = new GameObject("Ground");
			ground.transform.position = center;
			ground.AddComponent<BoxCollider>().size = size;
			return ground;
		}

		public static T Box<T>(Vector3 center, Vector3 size, bool trigger = true) where T : Component
		{
			GameObject go = new GameObject(typeof(T).Name);
			go.SetActive(false);
			go.transform.position = center;
			BoxCollider box = go.AddComponent<BoxCollider>();
			box.size = size;
			box.isTrigger = trigger;
			return go.AddComponent<T>();
		}

		/// <summary>Builds the camera and the player standing on a floor at y 0; activate with Activate().</summary>
		public static PlayerCore Player(Vector3 position, PlayerEquipmentConfig equipment = null)
		{
			ResetInput();
			errors = EngineHost.Exceptions.Count;
			GameObject cameraObject = new GameObject("Main Camera");
			cameraObject.SetActive(false);
			Camera camera = cameraObject.AddComponent<Camera>();
			cameraObject.AddComponent<CinemachineBrain>();
			CameraController controller = cameraObject.AddComponent<CameraController>();
			Set(controller, "mainCamera", camera);
			Set(controller, "viewModelCamera", new GameObject("View Model Camera").AddComponent<Camera>());
			cameraObject.SetActive(true);

			Ground(new Vector3(0f, -0.5f, 0f), new Vector3(60f, 1f, 60f));
			GameObject spawner = new GameObject("Content Spawner");
			spawner.SetActive(false);
			Set(spawner.AddComponent<ContentSpawner>(), "spawnOverlays", false);
			spawner.SetActive(true);

			GameObject root = new GameObject("Player") { tag = "Player", layer = 8 };
			root.SetActive(false);
			root.transform.position = position;
			root.AddComponent<Rigidbody>();
			CapsuleCollider capsule = root.AddComponent<CapsuleCollider>();
			capsule.height = 1.5f;
			capsule.radius = 0.3f;
			capsule.center = new Vector3(0f, 0.75f, 0f);
			Transform horizontal = new GameObject("Horizontal").transform;
			horizontal.SetParent(root.transform, false);
			Transform view = new GameObject("View").transform;
			view.SetParent(root.transform, false);
			view.localPosition = new Vector3(0f, 1.25f, 0f);
			CinemachineVirtualCamera vcam = new GameObject("First Person Camera").AddComponent<CinemachineVirtualCamera>();
			vcam.transform.SetParent(view, false);
			Transform equipmentTransform = new GameObject("Equipment").transform;
			equipmentTransform.SetParent(view, false);
			Transform model = new GameObject("Third Person Model").transform;
			model.SetParent(root.transform, false);
			PlayerRegionObserver head = new GameObject("Head").AddComponent<PlayerRegionObserver>();
			head.transform.SetParent(view, false);

			root.AddComponent<PlayerRegionObserver>();
			PlayerCore core = root.AddComponent<PlayerCore>();
			Set(core, "viewPoint", view);
			Set(core, "horizontalPoint", horizontal);
			Set(core, "headRegionObserver", head);
			Set(core, "config", ScriptableObject.CreateInstance<PlayerConfig>());
			root.AddComponent<PlayerMover>();
			Set(root.AddComponent<PlayerViewer>(), "firstPersonCamera", vcam);
			root.AddComponent<PlayerInteractor>();
			PlayerEquipment playerEquipment = root.AddComponent<PlayerEquipment>();
			Set(playerEquipment, "equipmentTransform", equipmentTransform);
			Set(playerEquipment, "config", equipment);
			PlayerTransformation transformation = root.AddComponent<PlayerTransformation>();
			Set(transformation, "thirdPersonModel", model);
			Set(transformation, "transformParticles", new GameObject("Transform Particles").AddComponent<ParticleSystem>());
			root.AddComponent<PlayerStatus>();
			return core;
		}

		/// <summary>Turns the player on (Awake/OnEnable as on scene load) and lets it settle on the ground.</summary>
		public static PlayerCore Activate(PlayerCore core, int frames = 40)
		{
			core.gameObject.SetActive(true);
			TestHost.Step(frames);
			return core;
		}

		private static int errors;

		/// <summary>Releases the input and checks that nothing threw since the player was built.</summary>
		public static void Done()
		{
			ResetInput();
			Assert.True(EngineHost.Exceptions.Count == errors, string.Join("\n", EngineHost.Exceptions.GetRange(errors, EngineHost.Exceptions.Count - errors)));
		}

		public static void ResetInput()
		{
			foreach (FieldInfo field in typeof(ActionID).GetFields(BindingFlags.Public | BindingFlags.Static))
			{
				Input.SetAxis((int)field.GetValue(null), 0f);
			}
			TestHost.Step();
		}

		/// <summary>Presses a button for one frame and releases it.</summary>
		public static void Tap(int action, int framesAfter = 1)
		{
			Input.SetButton(action, true);
			TestHost.Step();
			Input.SetButton(action, false);
			TestHost.Step(framesAfter);
		}

		/// <summary>An interactable box at the given point, built as the editor would and switched on.</summary>
		public static T Interactable<T>(Vector3 position, Action<T> setup = null) where T : Interactable
		{
			T interactable = Box<T>(position, Vector3.one * 0.5f, false);
			setup?.Invoke(interactable);
			interactable.gameObject.SetActive(true);
			return interactable;
		}

		public static PlayerRelocator Relocator<T>(Vector3 center, Vector3 size, PlayerRelocator.RelocateType type, Transform destination = null, float delay = 0f, bool maintainVelocity = true) where T : PlayerRelocator
		{
			T relocator = Box<T>(center, size);
			Set(relocator, "relocateType", type);
			Set(relocator, "relocateDestination", destination);
			Set(relocator, "visualProperties", new PlayerRelocator.VisualProperties { relocateDelay = delay, maintainVelocity = maintainVelocity });
			Set(relocator, "onStartRelocate", new UnityEvent());
			Set(relocator, "onRelocate", new UnityEvent());
			return relocator;
		}

		/// <summary>A prefab: an object kept under an inactive root, so only its copies run.</summary>
		public static GameObject Prefab(string name, params Type[] components)
		{
			if (prefabs == null)
			{
				prefabs = new GameObject("Prefabs");
				prefabs.SetActive(false);
				UnityEngine.Object.DontDestroyOnLoad(prefabs);
			}
			GameObject prefab = new GameObject(name);
			prefab.transform.SetParent(prefabs.transform, false);
			foreach (Type component in components)
			{
				prefab.AddComponent(component);
			}
			return prefab;
		}

		private static GameObject prefabs;

		public static PlayerEquipmentConfig Loadout(params (string key, Equipment.ValidateType validate, int group, GameObject prefab)[] entries)
		{
			PlayerEquipmentConfig config = ScriptableObject.CreateInstance<PlayerEquipmentConfig>();
			Set(config, "equipment", Array.ConvertAll(entries, e => New<Equipment>(("key", e.key), ("validateType", e.validate),
				("itemReference", e.key), ("selectionGroup", e.group), ("prefab", e.prefab ?? Prefab(e.key)))));
			return config;
		}

		/// <summary>Gives a built component's empty event fields their event, as the editor's serializer does.</summary>
		public static T Events<T>(T target)
		{
			for (Type type = target.GetType(); type != null; type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (typeof(UnityEventBase).IsAssignableFrom(field.FieldType) && field.GetValue(target) == null)
					{
						field.SetValue(target, Activator.CreateInstance(field.FieldType));
					}
				}
			}
			return target;
		}

		public static T New<T>(params (string field, object value)[] fields) where T : new()
		{
			T value = new T();
			foreach ((string field, object fieldValue) in fields)
			{
				Set(value, field, fieldValue);
			}
			return value;
		}
	}

	public class J21_PlayerBodyAndViewTests
	{
		[Fact]
		public void J21_PlayerBodyAndView()
		{
			TestHost.Start();
			// A scene change carries the entrance flag; the new scene holds a default and a flagged entrance.
			SceneChanger changer = new SceneChanger("Hub");
			changer.SetDestination("Hub", "north");
			changer.GoToDestination();
			TestHost.Step();
			SceneEntrance fallback = TestHost.Add<SceneEntrance>();
			fallback.SetValues(true, string.Empty);
			SceneEntrance north = TestHost.Add<SceneEntrance>();
			north.SetValues(false, "North");
			north.transform.SetPositionAndRotation(new Vector3(5f, 0f, 5f), Quaternion.Euler(0f, 90f, 0f));
			bool used = false;
			north.OnEntranceUsed.AddListener(() => used = true);

			PlayerCore player = Issue07.Activate(Issue07.Player(Vector3.zero));
			Assert.Same(player, PlayerCore.Instance);
			Assert.True(used);
			Assert.Equal(5f, player.Mover.Position.x, 2);
			Assert.Equal(90f, player.Viewer.PlayerRotation, 1);
			Assert.True(player.Mover.OnGround);

			// Forward input walks along the facing (+x) at the config's walk speed; sprint at sprint speed.
			Issue07.Input.SetAxis(ActionID.MoveV, 1f);
			TestHost.Step(40);
			Assert.Equal(player.Config.WalkSpeed, player.Mover.Velocity.x, 1);
			Issue07.Input.SetButton(ActionID.Sprint, true);
			TestHost.Step(40);
			Assert.True(player.Mover.Sprinting);
			Assert.Equal(player.Config.SprintSpeed, player.Mover.Velocity.x, 1);
			Issue07.ResetInput();
			TestHost.Step(30);
			Assert.Equal(0f, player.Mover.Velocity.magnitude, 2);

			// Look input turns the body and pitches the view point.
			Issue07.Input.SetAxis(ActionID.LookH, 1f);
			Issue07.Input.SetAxis(ActionID.LookV, -1f);
			TestHost.Step(10);
			Issue07.ResetInput();
			Assert.True(player.Viewer.PlayerRotation > 95f);
			Assert.True(player.Viewer.CameraAngle > 5f);
			Assert.Equal(player.Viewer.PlayerRotation, player.HorizontalPoint.eulerAngles.y, 1);
			Assert.Equal(player.Viewer.CameraAngle, player.ViewPoint.eulerAngles.x, 1);

			new SceneChanger("Hub").CommitToScene();
			Issue07.Done();
		}
	}

	public class Issue07_BodyRules
	{
		[Fact]
		public void RestrictionsStackAndLiftPerOwner()
		{
			TestHost.Start();
			PlayerCore player = Issue07.Activate(Issue07.Player(Vector3.zero));
			object cutscene = new object(), prompt = new object();
			GameContext.SetRestriction(cutscene, GameContext.RestrictContext.Cutscene);
			GameContext.SetRestriction(prompt, GameContext.RestrictContext.KeepControls);
			Assert.False(GameContext.CanControlPlayer);
			Assert.True(GameContext.InCutscene);

			// Held input does not move a restricted player.
			Issue07.Input.SetAxis(ActionID.MoveV, 1f);
			TestHost.Step(20);
			Assert.Equal(0f, player.Mover.Position.z, 3);

			// Lifting one owner leaves the other's: control returns, interaction and overlays stay blocked.
			GameContext.RemoveRestriction(cutscene);
			Assert.True(GameContext.CanControlPlayer);
			Assert.False(GameContext.CanPlayerInteract);
			Assert.False(GameContext.CanOpenOverlay);
			TestHost.Step(20);
			Assert.True(player.Mover.Position.z > 0.5f);

			// Setting None releases an owner; a destroyed owner never keeps the player locked.
			GameContext.SetRestriction(prompt, GameContext.RestrictContext.None);
			GameObject scripted = new GameObject("Scripted");
			GameContext.SetRestriction(scripted, GameContext.RestrictContext.Generic);
			Assert.False(GameContext.CanUseEquipment);
			UnityEngine.Object.Destroy(scripted);
			TestHost.Step();
			Assert.True(GameContext.CanPlayerInteract && GameContext.CanUseEquipment && GameContext.CanOpenOverlay);
			Issue07.ResetInput();
		}

		[Fact]
		public void EntranceWithoutFlagIsTheDefault()
		{
			TestHost.Start();
			new SceneChanger("Hub").CommitToScene();
			TestHost.Step();
			SceneEntrance fallback = TestHost.Add<SceneEntrance>();
			fallback.SetValues(true, string.Empty);
			fallback.transform.position = new Vector3(-3f, 0f, 2f);
			TestHost.Add<SceneEntrance>().SetValues(false, "north");
			PlayerCore player = Issue07.Activate(Issue07.Player(Vector3.zero));
			Assert.Equal(new Vector3(-3f, 0f, 2f).ToString(), player.Mover.Position.ToString());
		}

		[Fact]
		public void SlowZoneCapsWalkAndSprintSpeeds()
		{
			TestHost.Start();
			PlayerCore player = Issue07.Activate(Issue07.Player(Vector3.zero));
			SlowZone zone = Issue07.Box<SlowZone>(new Vector3(0f, 1f, 0f), new Vector3(4f, 2f, 4f));
			Issue07.Set(zone, "preventJump", true);
			zone.gameObject.SetActive(true);
			Issue07.Input.SetAxis(ActionID.MoveH, 1f);
			TestHost.Step(30);
			Assert.True(player.BodyRegionObserver.InSlowZone);
			Assert.Equal(player.Config.SlowSpeed, player.Mover.Velocity.x, 1);
			Issue07.Tap(ActionID.Jump);
			Assert.True(player.Mover.OnGround);

			// Custom speeds replace the config's slow speeds; sprint takes the slow sprint speed.
			zone.SetSpeedValues(1f, 1.5f);
			Issue07.Input.SetButton(ActionID.Sprint, true);
			TestHost.Step(20);
			Assert.Equal(1.5f, player.Mover.Velocity.x, 1);

			// Leaving the zone restores the config's sprint speed.
			Issue07.Input.SetButton(ActionID.Sprint, true);
			TestHost.Step(90);
			Assert.False(player.BodyRegionObserver.InSlowZone);
			Assert.Equal(player.Config.SprintSpeed, player.Mover.Velocity.x, 1);
			Issue07.ResetInput();
		}

		[Fact]
		public void MoveAndLookTargetsAreReachedAndClearedByTheirOwner()
		{
			TestHost.Start();
			PlayerCore player = Issue07.Activate(Issue07.Player(Vector3.zero));
			Transform spot = new GameObject("Spot").transform;
			spot.position = new Vector3(2f, 0f, 3f);
			Transform subject = new GameObject("Subject").transform;
			subject.position = new Vector3(-5f, 1.25f, 3f);
			MoveAndLookTargetEmitter emitter = TestHost.Add<MoveAndLookTargetEmitter>();
			Issue07.Set(emitter, "moveTarget", spot);
			Issue07.Set(emitter, "lookTarget", subject);
			emitter.SetMoveTarget();
			emitter.SetLookTarget();

			// Input is ignored while carried: the player arrives after 1/speed seconds and faces the subject.
			Issue07.Input.SetAxis(ActionID.MoveV, -1f);
			TestHost.Step(45);
			Assert.True(player.Mover.GetAtLerpTarget(0.05f));
			Assert.True(player.Viewer.GetAtLookAtTarget(2f));
			Assert.InRange(player.Viewer.PlayerRotation, 268f, 272f);

			// Another's target is left alone; the emitter clears only its own.
			player.Mover.ClearMoveTarget(subject);
			Assert.True(player.Mover.HasLerpTarget);
			emitter.ClearMoveTarget();
			emitter.ClearLookTarget();
			Assert.False(player.Mover.HasLerpTarget || player.Viewer.HasLookAtTarget);
			TestHost.Step(20);
			Assert.True(Vector3.Distance(spot.position, player.Mover.Position) > 0.5f);
			Issue07.ResetInput();
		}
	}

	public class J22_InteractionTests
	{
		[Fact]
		public void J22_Interaction()
		{
			TestHost.Start();
			PlayerCore player = Issue07.Activate(Issue07.Player(Vector3.zero));
			int opened = 0;
			Interactable door = Issue07.Interactable<Interactable>(new Vector3(0f, 1.25f, 2f), d => Issue07.Set(d, "onTrigger", new UnityEvent()));
			Issue07.Get<UnityEvent>(door, "onTrigger").AddListener(() => opened++);

			// The marker is pending until the door has been used: an "All" group with no obstructing conditions.
			GameObject marker = new GameObject("Marker");
			marker.SetActive(false);
			InteractionPendingEvaluator evaluator = marker.AddComponent<InteractionPendingEvaluator>();
			InteractionPendingEvaluator.Condition unused = Issue07.New<InteractionPendingEvaluator.Condition>(
				("criteria", InteractionPendingEvaluator.Criteria.InteractableTriggerCountSum), ("interactableTargets", new[] { door }),
				("interactableTriggerCount", 1), ("invertOutput", true));
			Issue07.Set(evaluator, "evaluationGroups", new[]
			{
				Issue07.New<InteractionPendingEvaluator.EvaluationGroup>(("pendingConditions", new[] { unused }),
					("obstructingConditionStyle", InteractionPendingEvaluator.ConditionStyle.All))
			});
			InteractionPendingUnityEventRunner runner = marker.AddComponent<InteractionPendingUnityEventRunner>();
			bool shownPending = false;
			Issue07.Set(runner, "evaluator", evaluator);
			Issue07.Set(runner, "onStateUpdated", new UnityEvent<bool>());
			Issue07.Set(runner, "onPending", new UnityEvent());
			Issue07.Set(runner, "onNotPending", new UnityEvent());
			Issue07.Get<UnityEvent<bool>>(runner, "onStateUpdated").AddListener(value => shownPending = value);
			marker.SetActive(true);
			TestHost.Step(5);
			Assert.True(evaluator.State);
			Assert.True(shownPending);

			// The crosshair finds the door; the interact press triggers it and the marker clears.
			Assert.Same(door, player.Interactor.Target);
			Issue07.Tap(PlayerControls.Player.Interact);
			Assert.Equal(1, opened);
			Assert.Equal(1, door.TriggerCount);
			Assert.False(evaluator.State);
			Assert.False(shownPending);
			Issue07.Done();
		}
	}

	public class Issue07_InteractionRules
	{
		[Fact]
		public void HoldTimeCooldownAndRangeGateTheTrigger()
		{
			TestHost.Start();
			PlayerCore player = Issue07.Activate(Issue07.Player(Vector3.zero));
			Interactable lever = Issue07.Interactable<Interactable>(new Vector3(0f, 1.25f, 3f), l =>
			{
				Issue07.Set(l, "condition", Interactable.TriggerCondition.OnKeyHeld);
				Issue07.Set(l, "timeRequired", 0.5f);
				Issue07.Set(l, "interactionCooldown", 1f);
				Issue07.Set(l, "onTrigger", new UnityEvent());
			});
			TestHost.Step();

			// Held for 0.3 s of 0.5 s: progress shows, nothing fires; a release starts over.
			Issue07.Input.SetButton(ActionID.Interact, true);
			TestHost.Step(18);
			Assert.InRange(lever.GetHeldProgress(), 0.5f, 0.7f);
			Issue07.ResetInput();
			Assert.Equal(0f, lever.GetHeldProgress());
			Assert.Equal(0, lever.TriggerCount);

			// A full hold fires once; holding on through the 1 s cooldown fires again only after it.
			Issue07.Input.SetButton(ActionID.Interact, true);
			TestHost.Step(32);
			Assert.Equal(1, lever.TriggerCount);
			Assert.False(lever.IsReady);
			Issue07.ResetInput();
			Issue07.Input.SetButton(ActionID.Interact, true);
			TestHost.Step(40);
			Assert.Equal(1, lever.TriggerCount);
			TestHost.Step(30);
			Assert.Equal(2, lever.TriggerCount);
			Issue07.ResetInput();

			// Out of its range the crosshair finds nothing and a press does nothing.
			Issue07.Set(lever, "interactionRange", 2f);
			TestHost.Step(2);
			Assert.Null(player.Interactor.Target);
			Issue07.Done();
		}

		[Fact]
		public void SwitchingTargetsResetsTheOldOne()
		{
			TestHost.Start();
			PlayerCore player = Issue07.Activate(Issue07.Player(Vector3.zero));
			Action<Interactable> held = i =>
			{
				Issue07.Set(i, "condition", Interactable.TriggerCondition.OnKeyHeld);
				Issue07.Set(i, "timeRequired", 2f);
				Issue07.Set(i, "onTrigger", new UnityEvent());
			};
			Interactable left = Issue07.Interactable(new Vector3(-1.5f, 1.25f, 1.5f), held);
			Interactable right = Issue07.Interactable(new Vector3(1.5f, 1.25f, 1.5f), held);
			player.Viewer.ImmediatelySetRotation(0f, -45f);
			TestHost.Step(4);
			Assert.Same(left, player.Interactor.Target);
			Issue07.Input.SetButton(ActionID.Interact, true);
			TestHost.Step(30);
			Assert.True(left.InputDown);
			Assert.True(left.GetHeldProgress() > 0.2f);

			// Turning straight onto the other one drops the press and the progress on the first.
			player.Viewer.ImmediatelySetRotation(0f, 45f);
			TestHost.Step(4);
			Assert.Same(right, player.Interactor.Target);
			Assert.False(left.InputDown);
			Assert.Equal(0f, left.GetHeldProgress());
			Assert.False(right.InputDown);
			Issue07.Done();
		}
	}

	public class J23_EquipmentTests
	{
		[Fact]
		public void J23_Equipment()
		{
			TestHost.Start();
			SaveFile.CurrentSave.Inventory.lastEquipmentIndex = 0;
			PlayerCore player = Issue07.Activate(Issue07.Player(Vector3.zero, Issue07.Loadout(
				("empty", Equipment.ValidateType.Innate, 0, null),
				("equip_lantern", Equipment.ValidateType.Inventory, 1, null),
				("equip_board", Equipment.ValidateType.Inventory, 1, null),
				("equip_s7", Equipment.ValidateType.Local, 2, null))));
			PlayerEquipment equipment = player.Equipment;
			Assert.Equal("empty", equipment.GetCurrentEquipment().Key);

			// Owned tools join their key group: the group's key picks its first tool, then the next.
			Inventory.GrantItem("equip_lantern");
			Inventory.GrantItem("equip_board");
			Issue07.Tap(RInput.Equip2);
			Assert.Equal("equip_lantern", equipment.GetCurrentEquipment().Key);
			Assert.True(equipment.GetCurrentEquipment().GameObject.activeInHierarchy);
			Issue07.Tap(RInput.Equip2);
			Assert.Equal("equip_board", equipment.GetCurrentEquipment().Key);
			Assert.False(equipment.Equipment[1].GameObject.activeSelf);

			// A local grant from the console makes its tool selectable; next wraps to the first, previous back.
			Issue07.Tap(RInput.Equip3);
			Assert.Equal("equip_board", equipment.GetCurrentEquipment().Key);
			LMirman.VespaIO.DevConsole.ProcessInput("local_equipment_grant equip_s7");
			Issue07.Tap(RInput.Equip3);
			Assert.Equal("equip_s7", equipment.GetCurrentEquipment().Key);
			Issue07.Tap(RInput.NextEquipment);
			Assert.Equal("empty", equipment.GetCurrentEquipment().Key);
			Issue07.Tap(RInput.PreviousEquipment);
			Assert.Equal("equip_s7", equipment.GetCurrentEquipment().Key);

			// The equipment picker equips its choice only when it closes.
			GameObject overlayObject = new GameObject("Equipment Cycle");
			overlayObject.SetActive(false);
			ObraNex.ENA4.UI.EquipmentCycleSelectOverlay overlay = overlayObject.AddComponent<ObraNex.ENA4.UI.EquipmentCycleSelectOverlay>();
			foreach (FieldInfo field in overlay.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
			{
				if (field.FieldType == typeof(UnityEngine.UI.Image) || field.FieldType == typeof(RectTransform))
				{
					UnityEngine.UI.Image image = new GameObject(field.Name).AddComponent<UnityEngine.UI.Image>();
					field.SetValue(overlay, field.FieldType == typeof(RectTransform) ? (object)image.rectTransform : image);
				}
			}
			overlayObject.SetActive(true);
			overlay.Open();
			Issue07.Tap(RewiredConsts.Action.UIOverlayRight);
			Issue07.Tap(RewiredConsts.Action.UIOverlayRight);
			Assert.Equal("equip_s7", equipment.GetCurrentEquipment().Key);
			overlay.Close();
			Assert.Equal("equip_lantern", equipment.GetCurrentEquipment().Key);
			Issue07.Tap(RInput.Equip3);

			// Disarms stack by owner: the tool returns when the last one lifts (here a timed one).
			object cutscene = new object(), call = new object();
			equipment.SetDisarm(cutscene);
			equipment.SetDisarm(call, 0.5f);
			Assert.True(equipment.Disarmed);
			Assert.Null(equipment.GetCurrentEquipment());
			Assert.False(equipment.Equipment[3].GameObject.activeSelf);
			Assert.True(equipment.GetIsDesiredEquipment("equip_s7"));
			equipment.UnsetDisarm(cutscene);
			Assert.True(equipment.Disarmed);
			TestHost.Step(35);
			Assert.False(equipment.Disarmed);
			Assert.Equal("equip_s7", equipment.GetCurrentEquipment().Key);
			Assert.True(equipment.Equipment[3].GameObject.activeSelf);

			LMirman.VespaIO.DevConsole.ProcessInput("local_equipment_revoke equip_s7");
			Assert.False(equipment.HasLocalEquipment("equip_s7"));
			Inventory.PurgeItem("equip_lantern");
			Inventory.PurgeItem("equip_board");
			SaveFile.CurrentSave.Inventory.lastEquipmentIndex = 0;
			Issue07.Done();
		}
	}

	public class J24_ToolsTests
	{
		[Fact]
		public void J24_Tools()
		{
			TestHost.Start();
			SaveFile.CurrentSave.Inventory.lastEquipmentIndex = 0;
			GameObject thrown = Issue07.Prefab("Lantern Throwable", typeof(Rigidbody), typeof(SphereCollider), typeof(LanternInteractable));
			GameObject lantern = Issue07.Prefab("Lantern", typeof(Animator), typeof(InputGuide), typeof(LanternEquipment));
			Issue07.Set(lantern.GetComponent<LanternEquipment>(), "lanternThrowable", thrown);
			Issue07.Set(lantern.GetComponent<LanternEquipment>(), "fanBlades", new GameObject("Fan"));
			Issue07.Set(lantern.GetComponent<LanternEquipment>(), "fanBladeRenderer", new GameObject("Fan Renderer").AddComponent<MeshRenderer>());
			GameObject board = Issue07.Prefab("Board", typeof(Animator), typeof(InputGuide), typeof(ObraNex.ENA4.Audio.Components.AnimationAudioTrigger), typeof(BoardEquipment));
			Issue07.Set(board.GetComponent<BoardEquipment>(), "animationAudioTrigger", board.GetComponent<ObraNex.ENA4.Audio.Components.AnimationAudioTrigger>());
			Issue07.Set(board.GetComponent<BoardEquipment>(), "itemAnimator", board.GetComponent<Animator>());
			Issue07.Set(board.GetComponent<BoardEquipment>(), "hoverShakeTarget", new GameObject("Shake").transform);
			PlayerCore player = Issue07.Activate(Issue07.Player(Vector3.zero, Issue07.Loadout(
				("equip_lantern", Equipment.ValidateType.Innate, 0, lantern), ("equip_board", Equipment.ValidateType.Innate, 1, board))));

			// Lantern: use toggles its light (kept in the save); secondary charges and throws it, then recalls it.
			Assert.Equal(ObraNex.ENA4.Rendering.LanternLocationType.Equipment, ObraNex.ENA4.Rendering.LanternProperties.Location);
			bool lit = LanternEquipment.EquipmentToggled;
			Issue07.Tap(ActionID.EquipmentUse);
			Assert.Equal(!lit, LanternEquipment.EquipmentToggled);
			Assert.Equal(!lit, SaveFile.CurrentSave.GetValue<bool>(DataType.Generic, "lantern_equipment_toggled", lit));
			Issue07.Input.SetButton(ActionID.EquipmentUseSecondary, true);
			TestHost.Step(30);
			Issue07.ResetInput();
			TestHost.Step(20);
			LanternInteractable flying = LanternInteractable.Current;
			Assert.NotNull(flying);
			Assert.Equal(ObraNex.ENA4.Rendering.LanternLocationType.Interactable, ObraNex.ENA4.Rendering.LanternProperties.Location);
			TestHost.Step(60);
			Assert.True(flying.transform.position.z > 4f);

			// It waits 7.5 s at its goal before coming back by itself; the secondary button calls it back sooner.
			TestHost.Step(60 * 6);
			Assert.Equal(LanternInteractable.State.Thrown, flying.CurrentState);
			Issue07.Tap(ActionID.EquipmentUseSecondary);
			Assert.Equal(LanternInteractable.State.Recalling, flying.CurrentState);
			TestHost.Step(90);
			Assert.True(flying == null);
			Assert.Equal(ObraNex.ENA4.Rendering.LanternLocationType.Equipment, ObraNex.ENA4.Rendering.LanternProperties.Location);

			// Board: looking at a hole, a held use plants the board; a held secondary recalls it.
			GameObject hole = new GameObject("Hole") { layer = 9 };
			hole.SetActive(false);
			hole.transform.position = new Vector3(0f, 0f, 2.5f);
			hole.AddComponent<BoxCollider>().isTrigger = true;
			BoardTarget target = hole.AddComponent<BoardTarget>();
			int placed = 0;
			foreach ((string field, object value) in new (string, object)[]
			{
				("interactable", hole.AddComponent<Interactable>()), ("holeVisual", hole.AddComponent<BoardHoleVisual>()),
				("collider", new GameObject("Platform").AddComponent<BoxCollider>()), ("interactableCollider", hole.GetComponent<BoxCollider>()),
				("animator", hole.AddComponent<Animator>()), ("renderer", hole.AddComponent<SkinnedMeshRenderer>()), ("armature", new GameObject("Armature").transform),
				("bloodParticleSystem", new GameObject("Blood").AddComponent<ParticleSystem>()), ("frozenParticleSystem", new GameObject("Frost").AddComponent<ParticleSystem>()),
				("supportFirstPlantCinematic", false), ("unplacedConfig", new Interactable.InteractableConfig()), ("placedConfig", new Interactable.InteractableConfig())
			})
			{
				Issue07.Set(target, field, value);
			}
			Issue07.Get<UnityEvent>(target, "onBoardPlaced").AddListener(() => placed++);
			Issue07.Set(hole.GetComponent<BoardHoleVisual>(), "dirt", new Renderer[0]);
			Issue07.Set(hole.GetComponent<BoardHoleVisual>(), "renderHole", false);
			Issue07.Set(hole.GetComponent<BoardHoleVisual>(), "projectOntoSurface", false);
			hole.SetActive(true);
			Issue07.Tap(RInput.Equip2);
			player.Viewer.ImmediatelySetRotation(30f, 0f);
			Issue07.Input.SetButton(ActionID.EquipmentUse, true);
			TestHost.Step(60);
			Issue07.ResetInput();
			Assert.Equal(1, placed);
			Assert.True(BoardTarget.IsPlaced);
			Issue07.Input.SetButton(ActionID.EquipmentUseSecondary, true);
			TestHost.Step(100);
			Assert.False(BoardTarget.IsPlaced);
			Issue07.Done();
		}
	}

	public class Issue07_ToolRules
	{
		[Fact]
		public void MagnetHandsTaxesAndKnifeActOnTheirInput()
		{
			TestHost.Start();
			SaveFile.CurrentSave.Inventory.lastEquipmentIndex = 0;
			GameObject hands = Issue07.Prefab("Hands", typeof(Animator), typeof(HandsEquipment));
			Issue07.Set(hands.GetComponent<HandsEquipment>(), "handsAnimator", hands.GetComponent<Animator>());
			GameObject taxes = Issue07.Prefab("Taxes", typeof(TMPro.TextMeshProUGUI), typeof(TaxesEquipment));
			ParticleSystem coinEffect = new GameObject("Coins").AddComponent<ParticleSystem>();
			coinEffect.transform.SetParent(taxes.transform);
			Issue07.Set(taxes.GetComponent<TaxesEquipment>(), "particleSystem", coinEffect);
			GameObject knife = Issue07.Prefab("Knife", typeof(InputGuide), typeof(TMPro.TextMeshProUGUI), typeof(KnifeEquipment));
			Issue07.Set(knife.GetComponent<KnifeEquipment>(), "infoText", knife.GetComponent<TMPro.TextMeshProUGUI>());
			Issue07.Set(knife.GetComponent<KnifeEquipment>(), "sceneChanger", new SceneChanger("Outworld"));
			PlayerCore player = Issue07.Activate(Issue07.Player(Vector3.zero, Issue07.Loadout(("magnet", Equipment.ValidateType.Innate, 0, Issue07.Prefab("Magnet", typeof(MagnetEquipment))),
				("hands", Equipment.ValidateType.Innate, 1, hands), ("taxes", Equipment.ValidateType.Innate, 2, taxes), ("knife", Equipment.ValidateType.Innate, 3, knife))));

			// Magnet: the secondary button pulls the player toward the target in view.
			TestHost.Add<MagnetTarget>().transform.position = new Vector3(0f, 5f, 10f);
			Issue07.Input.SetButton(ActionID.EquipmentUseSecondary, true);
			TestHost.Step(90);
			Issue07.ResetInput();
			Assert.True(player.Mover.Velocity.z > 5f);
			TestHost.Step(120);

			// Hands: the secondary button holds focus mode while down.
			Issue07.Tap(RInput.Equip2);
			Issue07.Input.SetButton(ActionID.EquipmentUseSecondary, true);
			TestHost.Step(2);
			Assert.True(player.Viewer.FocusMode);
			Issue07.ResetInput();
			Assert.False(player.Viewer.FocusMode);

			// Taxes: secondary draws coins from a deposit in front; use spends them.
			Issue07.Tap(RInput.Equip3);
			TaxesTarget deposit = Issue07.Box<TaxesTarget>(player.ViewPoint.position + player.ViewPoint.forward * 2f, Vector3.one, false);
			deposit.gameObject.SetActive(true);
			int coins = SaveFile.CurrentSave.Inventory.TaxesCurrency;
			Issue07.Input.SetButton(ActionID.EquipmentUseSecondary, true);
			TestHost.Step(6);
			Issue07.ResetInput();
			Assert.True(SaveFile.CurrentSave.Inventory.TaxesCurrency > coins);
			Assert.True(deposit.CurrencyPercentage < 1f);
			Issue07.Input.SetButton(ActionID.EquipmentUse, true);
			TestHost.Step(30);
			Issue07.ResetInput();
			Assert.Equal(0, SaveFile.CurrentSave.Inventory.TaxesCurrency);

			// Knife: a full charge is refused inside a knife lock (the blocked line plays), else it changes scene.
			Issue07.Tap(RInput.Equip4);
			PlayerRegionZone lockZone = Issue07.Box<PlayerRegionZone>(player.Mover.Position, Vector3.one * 4f);
			Issue07.Set(lockZone, "regionType", PlayerRegion.RegionType.KnifeLock);
			lockZone.gameObject.SetActive(true);
			Issue07.Input.SetButton(ActionID.EquipmentUse, true);
			TestHost.Step(170);
			Assert.True(player.BodyRegionObserver.IsKnifeLocked);
			Assert.Equal("Knife_Blocked", ObraNex.ENA4.UI.HUD.Dialogue.HUDDialogue.Instance.LastNodeStarted);
			ObraNex.ENA4.UI.HUD.Dialogue.HUDDialogue.KillCurrentDialogue();
			Issue07.ResetInput();
			lockZone.gameObject.SetActive(false);
			Assert.False(player.BodyRegionObserver.IsKnifeLocked);
			Issue07.Input.SetButton(ActionID.EquipmentUse, true);
			TestHost.Step(170);
			Assert.Equal("Outworld", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
			Issue07.Done();
		}
	}

	public class J25_RelocationAndBoundsTests
	{
		[Fact]
		public void J25_RelocationAndBounds()
		{
			TestHost.Start();
			PlayerCore player = Issue07.Activate(Issue07.Player(new Vector3(0f, 0f, 26f)));
			// Out of bounds: a pit volume past the floor's edge hands the player back to the last safe ground.
			PlayerRelocator pit = Issue07.Relocator<PlayerRelocator>(new Vector3(0f, -6f, 40f), new Vector3(20f, 10f, 20f), PlayerRelocator.RelocateType.LastSafePosition, null, 0.2f, false);
			Issue07.Set(pit.gameObject.AddComponent<OOBController>(), "timeTillRelocate", 1f);
			Issue07.Set(pit.GetComponent<OOBController>(), "oobSFXEventRef", FMODUnity.EventReference.Find("event:/SFX/Out of Bounds"));
			OOBTrigger trigger = pit.gameObject.AddComponent<OOBTrigger>();
			Issue07.Set(trigger, "controller", pit.GetComponent<OOBController>());
			pit.gameObject.SetActive(true);
			Issue07.Input.SetAxis(ActionID.MoveV, 1f);
			TestHost.Step(60);
			Issue07.ResetInput();
			TestHost.Step(40);
			Assert.True(player.Mover.Position.y < -1.5f);
			Assert.True(pit.GetComponent<OOBController>().IsOutOfBounds);
			Assert.True(player.Mover.TryGetLastSafePosition(out PlayerMover.SafeLocation safe, true));
			Assert.InRange(safe.position.z, 27f, 30f);
			TestHost.Step(90);
			Assert.Equal(safe.position.ToString(), player.Mover.Position.ToString());
			Assert.Equal(Vector3.zero, player.Mover.Velocity);
			Assert.False(pit.GetComponent<OOBController>().IsOutOfBounds);

			// A relocator trigger sends the player to its destination, facing its forward.
			Transform destination = new GameObject("Destination").transform;
			destination.SetPositionAndRotation(new Vector3(-10f, 0f, 0f), Quaternion.Euler(0f, 180f, 0f));
			Issue07.Relocator<RelocatorTrigger>(safe.position + Vector3.up, Vector3.one * 2f, PlayerRelocator.RelocateType.Destination, destination).gameObject.SetActive(true);
			TestHost.Step(3);
			Assert.Equal(destination.position.ToString(), player.Mover.Position.ToString());
			Assert.Equal(180f, player.Viewer.PlayerRotation, 1);

			// A launch hazard throws the player back to the last safe ground in an arc.
			TestHost.Step(40);
			LaunchRelocator hazard = Issue07.Box<LaunchRelocator>(new Vector3(-10f, 1f, -4f), Vector3.one * 2f);
			hazard.gameObject.SetActive(true);
			Issue07.Input.SetAxis(ActionID.MoveV, 1f);
			TestHost.Step(40);
			Issue07.ResetInput();
			Assert.True(player.Mover.HasLerpTarget);
			Assert.False(GameContext.CanControlPlayer);
			TestHost.Step(180);
			Assert.True(GameContext.CanControlPlayer);
			Assert.True(player.Mover.TryGetLastSafePosition(out PlayerMover.SafeLocation landing, true));
			Assert.Equal(landing.position.ToString(), player.Mover.Position.ToString());
			Assert.InRange(landing.position.z, -3f, -1f);
			Issue07.Done();
		}
	}

	public class Issue07_RelocationRules
	{
		[Fact]
		public void LastSafeGroundRelocationKeepsOrZeroesVelocityAsSet()
		{
			TestHost.Start();
			PlayerCore player = Issue07.Activate(Issue07.Player(Vector3.zero));
			PlayerRelocator keep = Issue07.Relocator<PlayerRelocator>(Vector3.down * 20f, Vector3.one, PlayerRelocator.RelocateType.LastSafePosition);
			PlayerRelocator stop = Issue07.Relocator<PlayerRelocator>(Vector3.down * 20f, Vector3.one, PlayerRelocator.RelocateType.LastSafePosition, null, 0f, false);
			keep.gameObject.SetActive(true);
			stop.gameObject.SetActive(true);
			Issue07.Input.SetAxis(ActionID.MoveV, 1f);
			TestHost.Step(90);
			Assert.True(player.Mover.TryGetLastSafePosition(out PlayerMover.SafeLocation safe, true));
			Assert.True(player.Mover.Position.z - safe.position.z > 0.1f);

			keep.RelocatePlayer();
			Assert.Equal(safe.position.ToString(), player.Mover.Position.ToString());
			Assert.Equal(player.Config.WalkSpeed, player.Mover.Velocity.z, 1);
			TestHost.Step(20);
			Assert.True(player.Mover.TryGetLastSafePosition(out safe, true));
			stop.RelocatePlayer();
			Assert.Equal(safe.position.ToString(), player.Mover.Position.ToString());
			Assert.Equal(Vector3.zero, player.Mover.Velocity);
			Issue07.Done();
		}
	}

	public class J26_StatusAndTransformationTests
	{
		[Fact]
		public void J26_StatusAndTransformation()
		{
			TestHost.Start();
			PlayerCore core = Issue07.Player(Vector3.zero);
			Issue07.Set(core.Config, "swimSustainTime", 1f);
			SphereCollider headCollider = core.HeadRegionObserver.gameObject.AddComponent<SphereCollider>();
			headCollider.radius = 0.2f;
			GameObject poisonEffect = Issue07.Prefab("Poison Effect", typeof(ObraNex.ENA4.UI.ScreenSpaceEffect));
			Issue07.Events(poisonEffect.GetComponent<ObraNex.ENA4.UI.ScreenSpaceEffect>());
			Issue07.Set(poisonEffect.GetComponent<ObraNex.ENA4.UI.ScreenSpaceEffect>(), "initialState", ObraNex.ENA4.UI.ScreenSpaceEffect.State.Inactive);
			Issue07.Set(core.gameObject.AddComponent<PlayerStatusEffects>(), "poisonEffectTemplate", poisonEffect);
			PlayerCore player = Issue07.Activate(core);

			// Quick-time event: the player is held until interact presses fill the meter.
			player.Status.StartQuickTimeAction(1f, 0.2f);
			Assert.False(player.MovementAllowed);
			for (int i = 0; i < 40 && player.Status.InQuickTimeEvent; i++)
			{
				Issue07.Tap(PlayerControls.Player.Interact, 3);
			}
			Assert.False(player.Status.InQuickTimeEvent);
			Assert.True(player.MovementAllowed);

			// Breath: a head under water runs out of air and the water's suffocation action resets the player.
			PlayerRegionZone water = Issue07.Box<PlayerRegionZone>(new Vector3(0f, 1f, 0f), new Vector3(4f, 3f, 4f));
			Transform shore = new GameObject("Shore").transform;
			shore.position = new Vector3(8f, 0f, 0f);
			Issue07.Set(water.gameObject.AddComponent<SuffocationResetPosition>(), "resetLocation", shore);
			water.gameObject.SetActive(true);
			TestHost.Step(30);
			Assert.True(player.HeadRegionObserver.InWaterZone);
			Assert.True(player.Status.SustainPercentage < 0.6f);
			TestHost.Step(40);
			Assert.Equal(shore.position.ToString(), player.Mover.Position.ToString());

			// Poison: the body in a poison zone plays the poison screen effect until it leaves.
			PlayerRegionZone poison = Issue07.Box<PlayerRegionZone>(shore.position, Vector3.one * 3f);
			Issue07.Set(poison, "regionType", PlayerRegion.RegionType.Poison);
			poison.gameObject.SetActive(true);
			TestHost.Step(3);
			ObraNex.ENA4.UI.ScreenSpaceEffect effect = ObraNex.ENA4.UI.ScreenSpaceEffectManager.FindScreenSpaceEffect(poisonEffect);
			Assert.Equal(ObraNex.ENA4.UI.ScreenSpaceEffect.State.Active, effect.CurrentState);
			poison.gameObject.SetActive(false);
			TestHost.Step(2);
			Assert.Equal(ObraNex.ENA4.UI.ScreenSpaceEffect.State.Inactive, effect.CurrentState);

			// Transformation: the emitter puts the form's config and appearance on the player, and takes them off again.
			Transformation form = ScriptableObject.CreateInstance<Transformation>();
			PlayerConfig slow = ScriptableObject.CreateInstance<PlayerConfig>();
			Issue07.Set(slow, "walkSpeed", 2f);
			Issue07.Set(form, "key", "frog");
			Issue07.Set(form, "canCommunicate", false);
			Issue07.Set(form, "playerConfig", slow);
			Issue07.Set(form, "transformationAppearance", Issue07.Prefab("Frog"));
			TransformationEmitter emitter = TestHost.Add<TransformationEmitter>();
			Issue07.Set(emitter, "transformationConfig", form);
			emitter.ApplyTransformation();
			Assert.Equal("frog", player.Transformation.TransformationKey);
			Assert.False(player.Transformation.CanCommunicate);
			Assert.Same(slow, player.Config);
			Issue07.Input.SetAxis(ActionID.MoveV, 1f);
			TestHost.Step(30);
			Assert.Equal(2f, player.Mover.Velocity.z, 1);
			Transform model = Issue07.Get<Transform>(player.Transformation, "thirdPersonModel");
			Assert.Equal("Frog(Clone)", model.GetChild(0).name);
			emitter.ApplyTransformation();
			TestHost.Step(30);
			Assert.False(player.Transformation.Active);
			Assert.Equal(6f, player.Mover.Velocity.z, 1);
			Assert.Equal(0, model.childCount);
			Issue07.Done();
		}
	}

	public class Issue07_TransformationRules
	{
		[Fact]
		public void ATimedFormOverridesConfigAndAppearanceUntilItRunsOut()
		{
			TestHost.Start();
			SaveFile.CurrentSave.Inventory.lastEquipmentIndex = 0;
			PlayerCore player = Issue07.Activate(Issue07.Player(Vector3.zero, Issue07.Loadout(("empty", Equipment.ValidateType.Innate, 0, null))));
			PlayerConfig own = player.Config;
			Transformation[] forms = new Transformation[2];
			for (int i = 0; i < 2; i++)
			{
				forms[i] = ScriptableObject.CreateInstance<Transformation>();
				Issue07.Set(forms[i], "key", "form" + i);
				Issue07.Set(forms[i], "playerConfig", ScriptableObject.CreateInstance<PlayerConfig>());
				Issue07.Set(forms[i], "transformationAppearance", Issue07.Prefab("Form" + i));
			}
			Transform model = Issue07.Get<Transform>(player.Transformation, "thirdPersonModel");

			// A second form replaces the first: its config and only its appearance; tools are put away meanwhile.
			player.Transformation.SetTransformation(forms[0]);
			player.Transformation.SetTransformation(forms[1], 1f);
			TestHost.Step(2);
			Assert.Same(forms[1].PlayerConfig, player.Config);
			Assert.Equal(1, model.childCount);
			Assert.Equal("Form1(Clone)", model.GetChild(0).name);
			Assert.True(player.Equipment.Disarmed);

			// Its time runs out: the player's own config, no appearance, tools back in hand.
			TestHost.Step(60);
			Assert.False(player.Transformation.Active);
			Assert.Same(own, player.Config);
			Assert.Equal(0, model.childCount);
			Assert.Equal("empty", player.Equipment.GetCurrentEquipment().Key);
			Issue07.Done();
		}
	}
}

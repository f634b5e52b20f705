using System;
using System.Reflection;
using LMirman.VespaIO;
using ObraNex.ENA4;
using ObraNex.ENA4.Rendering;
using ObraNex.ENA4.Audio.Components;
using ObraNex.ENA4.UI;
using ObraNex.ENA4.UI.HUD.Dialogue;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;
using ActionID = RewiredConsts.ActionID;
using Image = UnityEngine.UI.Image;

namespace Game.Tests
{
	/// <summary>The player tests' scene parts: boxes, prefabs, loadouts and relocators, their serialized fields set as the editor would.</summary>
	internal static class PlayerKit
	{
		private static int errors;
		private static GameObject prefabs;

		/// <summary>A fresh scene; Done checks that nothing threw from here on.</summary>
		public static void Start()
		{
			TestHost.Start();
			errors = EngineHost.Exceptions.Count;
		}

		public static T New<T>(params (string, object)[] fields) where T : new() => new T().Set(fields);

		/// <summary>A switched-off object with a box collider and the component, its fields set.</summary>
		public static T Box<T>(Vector3 center, Vector3 size, bool trigger = true, params (string, object)[] fields) where T : Component
		{
			T component = TestHost.Off<T>(null, null, typeof(BoxCollider)).Set(fields);
			component.transform.position = center;
			BoxCollider collider = component.GetComponent<BoxCollider>();
			collider.size = size;
			collider.isTrigger = trigger;
			return component;
		}

		/// <summary>Releases the input and checks that nothing threw since Start.</summary>
		public static void Done()
		{
			TestHost.Release();
			Assert.True(EngineHost.Exceptions.Count == errors, string.Join("\n", EngineHost.Exceptions.GetRange(errors, EngineHost.Exceptions.Count - errors)));
		}

		public static void Hold(int action, int frames)
		{
			TestHost.Input.SetButton(action, true);
			TestHost.Step(frames);
			TestHost.Release();
		}

		/// <summary>A prefab: kept under a switched-off root, so only its copies run.</summary>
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
			Array.ForEach(components, type => prefab.AddComponent(type));
			return prefab;
		}

		public static PlayerEquipmentConfig Loadout(params (string key, Equipment.ValidateType validate, int group, GameObject prefab)[] entries)
		{
			SaveFile.CurrentSave.Inventory.lastEquipmentIndex = 0;
			return TestHost.Set(ScriptableObject.CreateInstance<PlayerEquipmentConfig>(), ("equipment", Array.ConvertAll(entries, e => New<Equipment>(("key", e.key),
				("validateType", e.validate), ("itemReference", e.key), ("selectionGroup", e.group), ("prefab", e.prefab ?? Prefab(e.key))))));
		}

		public static T Relocator<T>(Vector3 center, Vector3 size, PlayerRelocator.RelocateType type, Transform destination = null, float delay = 0f, bool keepVelocity = true) where T : PlayerRelocator
		{
			return Box<T>(center, size, true, ("relocateType", type), ("relocateDestination", destination),
				("visualProperties", new PlayerRelocator.VisualProperties { relocateDelay = delay, maintainVelocity = keepVelocity }));
		}

		/// <summary>Wires a listener as the editor does: a persistent call to a public method of an object.</summary>
		public static void Wire(UnityEventBase unityEvent, UnityEngine.Object target, string method, bool? argument = null)
		{
			PersistentCall call = New<PersistentCall>(("m_Target", target), ("m_MethodName", method), ("m_BoolArgument", argument ?? false),
				("m_Mode", argument.HasValue ? PersistentListenerMode.Bool : PersistentListenerMode.Void));
			TestHost.Get<System.Collections.Generic.List<PersistentCall>>(unityEvent, "m_PersistentCalls").Add(call);
		}

		public static GameObject Effect(string name, params Type[] extra)
		{
			GameObject effect = Prefab(name, typeof(ScreenSpaceEffect));
			TestHost.Set(effect.GetComponent<ScreenSpaceEffect>(), ("initialState", ScreenSpaceEffect.State.Inactive));
			Array.ForEach(extra, type => effect.AddComponent(type));
			return effect;
		}
	}

	public class J21_PlayerBodyAndViewTests
	{
		[Fact]
		public void J21_PlayerBodyAndView()
		{
			PlayerKit.Start();
			// A scene change carries the entrance flag; the new scene has a default and a flagged entrance.
			SceneChanger changer = new SceneChanger("Hub");
			changer.SetDestination("Hub", "north");
			changer.GoToDestination();
			TestHost.Step();
			TestHost.Add<SceneEntrance>().SetValues(true, string.Empty);
			SceneEntrance north = TestHost.Add<SceneEntrance>();
			north.SetValues(false, "North");
			north.transform.SetPositionAndRotation(new Vector3(5f, 0f, 5f), Quaternion.Euler(0f, 90f, 0f));
			bool used = false;
			north.OnEntranceUsed.AddListener(() => used = true);
			PlayerCore player = TestHost.Player(Vector3.zero);
			Assert.Same(player, PlayerCore.Instance);
			Assert.True(used && player.Mover.OnGround);
			Assert.Equal(north.transform.position.ToString(), player.Mover.Position.ToString());
			Assert.Equal(90f, player.Viewer.PlayerRotation, 1);

			// Forward input walks along the facing (+x) at the config's walk speed, sprint at sprint speed.
			TestHost.Input.SetAxis(ActionID.MoveV, 1f);
			TestHost.Step(40);
			Assert.Equal(player.Config.WalkSpeed, player.Mover.Velocity.x, 1);
			TestHost.Input.SetButton(ActionID.Sprint, true);
			TestHost.Step(40);
			Assert.Equal(player.Config.SprintSpeed, player.Mover.Velocity.x, 1);
			TestHost.Release();
			TestHost.Step(30);
			Assert.Equal(0f, player.Mover.Velocity.magnitude, 2);

			// Look input turns the body and pitches the view.
			TestHost.Input.SetAxis(ActionID.LookH, 1f);
			TestHost.Input.SetAxis(ActionID.LookV, -1f);
			TestHost.Step(10);
			TestHost.Release();
			Assert.True(player.Viewer.PlayerRotation > 95f && player.Viewer.CameraAngle > 5f);
			Assert.Equal(player.Viewer.PlayerRotation, player.HorizontalPoint.eulerAngles.y, 1);
			Assert.Equal(player.Viewer.CameraAngle, player.ViewPoint.eulerAngles.x, 1);
			new SceneChanger("Hub").CommitToScene();
			PlayerKit.Done();
		}
	}

	public class BodyRules
	{
		[Fact]
		public void RestrictionsStackAndLiftPerOwner()
		{
			PlayerKit.Start();
			PlayerCore player = TestHost.Player(Vector3.zero);
			object cutscene = new object(), prompt = new object();
			GameContext.SetRestriction(cutscene, GameContext.RestrictContext.Cutscene);
			GameContext.SetRestriction(prompt, GameContext.RestrictContext.KeepControls);
			Assert.True(GameContext.InCutscene && !GameContext.CanControlPlayer);
			TestHost.Input.SetAxis(ActionID.MoveV, 1f);
			TestHost.Step(20);
			Assert.Equal(0f, player.Mover.Position.z, 3);

			// Lifting one owner leaves the other's: control returns, interaction and overlays stay blocked.
			GameContext.RemoveRestriction(cutscene);
			Assert.True(GameContext.CanControlPlayer);
			Assert.False(GameContext.CanPlayerInteract || GameContext.CanOpenOverlay);
			TestHost.Step(20);
			Assert.True(player.Mover.Position.z > 0.5f);

			// None releases an owner; a destroyed owner never keeps the player locked.
			GameContext.SetRestriction(prompt, GameContext.RestrictContext.None);
			GameObject scripted = new GameObject("Scripted");
			GameContext.SetRestriction(scripted, GameContext.RestrictContext.Generic);
			Assert.False(GameContext.CanUseEquipment);
			UnityEngine.Object.Destroy(scripted);
			TestHost.Step();
			Assert.True(GameContext.CanPlayerInteract && GameContext.CanUseEquipment && GameContext.CanOpenOverlay);
			PlayerKit.Done();
		}

		[Fact]
		public void SlowZoneCapsWalkAndSprintSpeeds()
		{
			PlayerKit.Start();
			PlayerCore player = TestHost.Player(Vector3.zero);
			SlowZone zone = TestHost.On(PlayerKit.Box<SlowZone>(Vector3.up, new Vector3(4f, 2f, 4f), true, ("preventJump", true)));
			TestHost.Input.SetAxis(ActionID.MoveH, 1f);
			TestHost.Step(30);
			Assert.True(player.BodyRegionObserver.InSlowZone);
			Assert.Equal(player.Config.SlowSpeed, player.Mover.Velocity.x, 1);
			TestHost.Press(ActionID.Jump);
			Assert.True(player.Mover.OnGround);

			// Custom speeds replace the config's slow speeds; leaving gives the config's sprint speed back.
			zone.SetSpeedValues(1f, 1.5f);
			TestHost.Input.SetButton(ActionID.Sprint, true);
			TestHost.Step(20);
			Assert.Equal(1.5f, player.Mover.Velocity.x, 1);
			TestHost.Step(90);
			Assert.False(player.BodyRegionObserver.InSlowZone);
			Assert.Equal(player.Config.SprintSpeed, player.Mover.Velocity.x, 1);
			PlayerKit.Done();
		}

		[Fact]
		public void MoveAndLookTargetsAreReachedAndClearedByTheirOwner()
		{
			PlayerKit.Start();
			PlayerCore player = TestHost.Player(Vector3.zero);
			Transform spot = TestHost.Point(new Vector3(2f, 0f, 3f)), subject = TestHost.Point(new Vector3(-5f, 1.25f, 3f));
			MoveAndLookTargetEmitter emitter = TestHost.Set(TestHost.Add<MoveAndLookTargetEmitter>(), ("moveTarget", spot), ("lookTarget", subject));
			emitter.SetMoveTarget();
			emitter.SetLookTarget();

			// Input is ignored while carried: the player arrives after 1/speed seconds, facing the subject.
			TestHost.Input.SetAxis(ActionID.MoveV, -1f);
			TestHost.Step(45);
			Assert.True(player.Mover.GetAtLerpTarget(0.05f) && player.Viewer.GetAtLookAtTarget(2f));
			Assert.InRange(player.Viewer.PlayerRotation, 268f, 272f);

			// Another's target is left alone; the emitter clears only its own.
			player.Mover.ClearMoveTarget(subject);
			Assert.True(player.Mover.HasLerpTarget);
			emitter.ClearMoveTarget();
			emitter.ClearLookTarget();
			Assert.False(player.Mover.HasLerpTarget || player.Viewer.HasLookAtTarget);
			TestHost.Step(20);
			Assert.True(Vector3.Distance(spot.position, player.Mover.Position) > 0.5f);
			PlayerKit.Done();
		}
	}

	public class J22_InteractionTests
	{
		[Fact]
		public void J22_Interaction()
		{
			PlayerKit.Start();
			PlayerCore player = TestHost.Player(Vector3.zero);
			Interactable door = TestHost.On(PlayerKit.Box<Interactable>(new Vector3(0f, 1.25f, 2f), Vector3.one * 0.5f, false));

			// The marker is pending until the door is used: an "All" group with no obstructing conditions.
			GameObject marker = new GameObject("Marker");
			marker.SetActive(false);
			InteractionPendingEvaluator evaluator = TestHost.Set(marker.AddComponent<InteractionPendingEvaluator>(), ("evaluationGroups", new[]
			{
				PlayerKit.New<InteractionPendingEvaluator.EvaluationGroup>(("obstructingConditionStyle", InteractionPendingEvaluator.ConditionStyle.All),
					("pendingConditions", new[] { PlayerKit.New<InteractionPendingEvaluator.Condition>(("criteria", InteractionPendingEvaluator.Criteria.InteractableTriggerCountSum),
						("interactableTargets", new[] { door }), ("interactableTriggerCount", 1), ("invertOutput", true)) }))
			}));
			InteractionPendingUnityEventRunner runner = TestHost.Set(marker.AddComponent<InteractionPendingUnityEventRunner>(), ("evaluator", evaluator));
			bool shownPending = false;
			TestHost.Get<UnityEvent<bool>>(runner, "onStateUpdated").AddListener(value => shownPending = value);
			marker.SetActive(true);
			TestHost.Step(5);
			Assert.True(evaluator.State && shownPending);

			// The crosshair finds the door; the interact press triggers it and the marker clears.
			Assert.Same(door, player.Interactor.Target);
			TestHost.Press(PlayerControls.Player.Interact);
			Assert.Equal(1, door.TriggerCount);
			Assert.False(evaluator.State || shownPending);

			// A cinematic door that asks first starts its question and turns the player toward its subject.
			Transform subject = TestHost.Point(new Vector3(6f, 1.25f, 4f));
			TestHost.On(PlayerKit.Box<CinematicDoorInteractable>(new Vector3(3f, 1.25f, 0f), Vector3.one * 0.5f, false, ("askBeforeEnter", true), ("askNode", "Start"), ("LookAt", subject)));
			player.Viewer.ImmediatelySetRotation(0f, 90f);
			TestHost.Step(4);
			TestHost.Press(PlayerControls.Player.Interact, 30);
			Assert.True(HUDDialogue.IsRunning && player.Viewer.HasLookAtTarget && player.Viewer.GetAtLookAtTarget(3f));
			HUDDialogue.KillCurrentDialogue();
			player.Viewer.ClearLookTarget();
			PlayerKit.Done();
		}
	}

	public class InteractionRules
	{
		[Fact]
		public void HoldTimeCooldownAndRangeGateTheTrigger()
		{
			PlayerKit.Start();
			PlayerCore player = TestHost.Player(Vector3.zero);
			Interactable lever = TestHost.On(PlayerKit.Box<Interactable>(new Vector3(0f, 1.25f, 3f), Vector3.one * 0.5f, false,
				("condition", Interactable.TriggerCondition.OnKeyHeld), ("timeRequired", 0.5f), ("interactionCooldown", 1f)));
			TestHost.Step();

			// 0.3 s of a 0.5 s hold shows progress and fires nothing; a release starts over.
			TestHost.Input.SetButton(ActionID.Interact, true);
			TestHost.Step(18);
			Assert.InRange(lever.GetHeldProgress(), 0.5f, 0.7f);
			TestHost.Release();
			Assert.Equal(0f, lever.GetHeldProgress());
			Assert.Equal(0, lever.TriggerCount);

			// A full hold fires; holding on through the 1 s cooldown fires again only after it.
			PlayerKit.Hold(ActionID.Interact, 32);
			Assert.Equal(1, lever.TriggerCount);
			Assert.False(lever.IsReady);
			TestHost.Input.SetButton(ActionID.Interact, true);
			TestHost.Step(40);
			Assert.Equal(1, lever.TriggerCount);
			PlayerKit.Hold(ActionID.Interact, 30);
			Assert.Equal(2, lever.TriggerCount);

			// Out of its range the crosshair finds nothing.
			TestHost.Set(lever, ("interactionRange", 2f));
			TestHost.Step(3);
			Assert.Null(player.Interactor.Target);
			PlayerKit.Done();
		}

		[Fact]
		public void SwitchingTargetsResetsTheOldOne()
		{
			PlayerKit.Start();
			PlayerCore player = TestHost.Player(Vector3.zero);
			Interactable[] pair = Array.ConvertAll(new[] { -1.5f, 1.5f }, x => TestHost.On(PlayerKit.Box<Interactable>(new Vector3(x, 1.25f, 1.5f), Vector3.one * 0.5f,
				false, ("condition", Interactable.TriggerCondition.OnKeyHeld), ("timeRequired", 2f))));
			player.Viewer.ImmediatelySetRotation(0f, -45f);
			TestHost.Step(4);
			Assert.Same(pair[0], player.Interactor.Target);
			TestHost.Input.SetButton(ActionID.Interact, true);
			TestHost.Step(30);
			Assert.True(pair[0].InputDown && pair[0].GetHeldProgress() > 0.2f);

			// Turning straight onto the other one drops the press and the progress on the first.
			player.Viewer.ImmediatelySetRotation(0f, 45f);
			TestHost.Step(4);
			Assert.Same(pair[1], player.Interactor.Target);
			Assert.False(pair[0].InputDown || pair[1].InputDown);
			Assert.Equal(0f, pair[0].GetHeldProgress());
			PlayerKit.Done();
		}
	}

	public class J23_EquipmentTests
	{
		[Fact]
		public void J23_Equipment()
		{
			PlayerKit.Start();
			PlayerEquipment equipment = TestHost.Player(Vector3.zero, PlayerKit.Loadout(("empty", Equipment.ValidateType.Innate, 0, null),
				("equip_lantern", Equipment.ValidateType.Inventory, 1, null), ("equip_board", Equipment.ValidateType.Inventory, 1, null),
				("equip_s7", Equipment.ValidateType.Local, 2, null)), overlays: true).Equipment;
			Func<string> current = () => equipment.GetCurrentEquipment()?.Key;
			Assert.Equal("empty", current());

			// Owned tools join their key's group: the key picks the group's first tool, then the next.
			Inventory.GrantItem("equip_lantern");
			Inventory.GrantItem("equip_board");
			TestHost.Step(60, 0.25f); // the item popups play first
			TestHost.Press(RInput.Equip2);
			Assert.Equal("equip_lantern", current());
			Assert.True(equipment.Equipment[1].GameObject.activeInHierarchy);
			TestHost.Press(RInput.Equip2);
			Assert.Equal("equip_board", current());
			Assert.False(equipment.Equipment[1].GameObject.activeSelf);

			// A local grant from the console makes its tool selectable; next wraps to the first, previous back.
			TestHost.Press(RInput.Equip3);
			Assert.Equal("equip_board", current());
			DevConsole.ProcessInput("local_equipment_grant equip_s7");
			TestHost.Press(RInput.Equip3);
			Assert.Equal("equip_s7", current());
			TestHost.Press(RInput.NextEquipment);
			Assert.Equal("empty", current());
			TestHost.Press(RInput.PreviousEquipment);
			Assert.Equal("equip_s7", current());

			// Holding the equipment menu opens the cycle picker; it equips its choice only on release.
			TestHost.Input.SetButton(ActionID.EquipmentMenu, true);
			TestHost.Step();
			Assert.Equal("equipment_cycle", GameOverlays.Instance.ActiveInterface.Key);
			TestHost.Press(RewiredConsts.Action.UIOverlayRight);
			TestHost.Press(RewiredConsts.Action.UIOverlayRight);
			Assert.Equal("equip_s7", current());
			TestHost.Input.SetButton(ActionID.EquipmentMenu, false);
			TestHost.Step();
			Assert.Null(GameOverlays.Instance.ActiveInterface);
			Assert.Equal("equip_lantern", current());
			TestHost.Press(RInput.Equip3);

			// Disarms stack by owner: the tool comes back when the last one lifts (here a timed one).
			object cutscene = new object(), call = new object();
			equipment.SetDisarm(cutscene);
			equipment.SetDisarm(call, 0.5f);
			Assert.True(equipment.Disarmed && equipment.GetIsDesiredEquipment("equip_s7"));
			Assert.Null(current());
			Assert.False(equipment.Equipment[3].GameObject.activeSelf);
			equipment.UnsetDisarm(cutscene);
			Assert.True(equipment.Disarmed);
			TestHost.Step(35);
			Assert.False(equipment.Disarmed);
			Assert.Equal("equip_s7", current());
			Assert.True(equipment.Equipment[3].GameObject.activeSelf);

			DevConsole.ProcessInput("local_equipment_revoke equip_s7");
			Assert.False(equipment.HasLocalEquipment("equip_s7"));
			Inventory.PurgeItem("equip_lantern");
			Inventory.PurgeItem("equip_board");
			SaveFile.CurrentSave.Inventory.lastEquipmentIndex = 0;
			PlayerKit.Done();
		}
	}

	public class J24_ToolsTests
	{
		[Fact]
		public void J24_Tools()
		{
			PlayerKit.Start();
			GameObject lantern = PlayerKit.Prefab("Lantern", typeof(Animator), typeof(InputGuide), typeof(LanternEquipment));
			TestHost.Set(lantern.GetComponent<LanternEquipment>(), ("fanBlades", new GameObject("Fan")), ("fanBladeRenderer", new GameObject("Blades").AddComponent<MeshRenderer>()),
				("lanternThrowable", PlayerKit.Prefab("Thrown Lantern", typeof(Rigidbody), typeof(SphereCollider), typeof(LanternInteractable))));
			GameObject board = PlayerKit.Prefab("Board", typeof(Animator), typeof(InputGuide), typeof(AnimationAudioTrigger), typeof(BoardEquipment));
			TestHost.Set(board.GetComponent<BoardEquipment>(), ("animationAudioTrigger", board.GetComponent<AnimationAudioTrigger>()),
				("itemAnimator", board.GetComponent<Animator>()), ("hoverShakeTarget", new GameObject("Shake").transform));
			PlayerCore player = TestHost.Player(Vector3.zero, PlayerKit.Loadout(("equip_lantern", Equipment.ValidateType.Innate, 0, lantern),
				("equip_board", Equipment.ValidateType.Innate, 1, board)));
			BoxCollider hidden = TestHost.On(PlayerKit.Box<LanternTarget>(new Vector3(0f, 1f, 2f), Vector3.one, false)).GetComponent<BoxCollider>();

			// Lantern: use toggles its light (kept in the save), and the light reveals a lantern target's collider.
			Assert.Equal(LanternLocationType.Equipment, LanternProperties.Location);
			if (LanternEquipment.EquipmentToggled)
			{
				TestHost.Press(ActionID.EquipmentUse);
			}
			TestHost.Step(30);
			Assert.False(LanternProperties.LightActive || hidden.enabled);
			TestHost.Press(ActionID.EquipmentUse, 30);
			Assert.True(LanternProperties.LightActive && hidden.enabled);
			Assert.True(SaveFile.CurrentSave.GetValue(DataType.Generic, "lantern_equipment_toggled", false));

			// Secondary charges and throws it; it waits 7.5 s at its goal before coming back, or is called back sooner.
			PlayerKit.Hold(ActionID.EquipmentUseSecondary, 30);
			TestHost.Step(80);
			LanternInteractable thrown = LanternInteractable.Current;
			Assert.Equal(LanternLocationType.Interactable, LanternProperties.Location);
			Assert.True(thrown.transform.position.z > 4f);
			TestHost.Step(60 * 6);
			Assert.Equal(LanternInteractable.State.Thrown, thrown.CurrentState);
			TestHost.Press(ActionID.EquipmentUseSecondary);
			Assert.Equal(LanternInteractable.State.Recalling, thrown.CurrentState);
			TestHost.Step(90);
			Assert.True(thrown == null);
			Assert.Equal(LanternLocationType.Equipment, LanternProperties.Location);

			// Board: looking at a hole, a held use plants the board; a held secondary recalls it.
			BoardTarget hole = PlayerKit.Box<BoardTarget>(new Vector3(0f, 0f, 2.5f), Vector3.one);
			hole.gameObject.layer = 9;
			int placed = 0;
			TestHost.Set(hole, ("interactable", hole.gameObject.AddComponent<Interactable>()), ("collider", new GameObject("Ramp").AddComponent<BoxCollider>()),
				("holeVisual", TestHost.Set(hole.gameObject.AddComponent<BoardHoleVisual>(), ("renderHole", false), ("projectOntoSurface", false))),
				("interactableCollider", hole.GetComponent<BoxCollider>()), ("animator", hole.gameObject.AddComponent<Animator>()), ("supportFirstPlantCinematic", false),
				("renderer", hole.gameObject.AddComponent<SkinnedMeshRenderer>()), ("armature", TestHost.Point(Vector3.zero)),
				("bloodParticleSystem", new GameObject("Blood").AddComponent<ParticleSystem>()), ("frozenParticleSystem", new GameObject("Frost").AddComponent<ParticleSystem>()));
			TestHost.Get<UnityEvent>(hole, "onBoardPlaced").AddListener(() => placed++);
			TestHost.On(hole);
			TestHost.Press(RInput.Equip2);
			player.Viewer.ImmediatelySetRotation(30f, 0f);
			PlayerKit.Hold(ActionID.EquipmentUse, 60);
			Assert.True(placed == 1 && BoardTarget.IsPlaced);
			PlayerKit.Hold(ActionID.EquipmentUseSecondary, 100);
			Assert.False(BoardTarget.IsPlaced);
			PlayerKit.Done();
		}
	}

	public class ToolRules
	{
		[Fact]
		public void MagnetsHandsTaxesAndKnifeActOnTheirInput()
		{
			PlayerKit.Start();
			GameObject hands = PlayerKit.Prefab("Hands", typeof(Animator), typeof(HandsEquipment));
			TestHost.Set(hands.GetComponent<HandsEquipment>(), ("handsAnimator", hands.GetComponent<Animator>()));
			GameObject crow = PlayerKit.Prefab("Crow", typeof(CrowMagnetEquipment));
			TestHost.Set(crow.GetComponent<CrowMagnetEquipment>(), ("tempVisual", new GameObject("Visual").AddComponent<SpriteRenderer>()));
			GameObject taxes = PlayerKit.Prefab("Taxes", typeof(TMPro.TextMeshProUGUI), typeof(TaxesEquipment));
			ParticleSystem coins = new GameObject("Coins").AddComponent<ParticleSystem>();
			coins.transform.SetParent(taxes.transform);
			TestHost.Set(taxes.GetComponent<TaxesEquipment>(), ("particleSystem", coins));
			GameObject knife = PlayerKit.Prefab("Knife", typeof(InputGuide), typeof(TMPro.TextMeshProUGUI), typeof(KnifeEquipment));
			TestHost.Set(knife.GetComponent<KnifeEquipment>(), ("infoText", knife.GetComponent<TMPro.TextMeshProUGUI>()), ("sceneChanger", new SceneChanger("Outworld")));
			PlayerCore player = TestHost.Player(Vector3.zero, PlayerKit.Loadout(("magnet", Equipment.ValidateType.Innate, 0, PlayerKit.Prefab("Magnet", typeof(MagnetEquipment))),
				("crow", Equipment.ValidateType.Innate, 1, crow), ("hands", Equipment.ValidateType.Innate, 2, hands), ("taxes", Equipment.ValidateType.Innate, 3, taxes),
				("knife", Equipment.ValidateType.Innate, 4, knife)));

			// Magnet: secondary pulls the player toward the target in view.
			TestHost.Add<MagnetTarget>().transform.position = new Vector3(0f, 5f, 10f);
			PlayerKit.Hold(ActionID.EquipmentUseSecondary, 90);
			Assert.True(player.Mover.Velocity.z > 5f);
			TestHost.Step(120);

			// Crow magnet: use pulls the player to the ring of the target in view.
			TestHost.Press(RInput.Equip2);
			Transform perch = TestHost.Point(player.Mover.Position + new Vector3(0f, 1.25f, 6f));
			perch.gameObject.AddComponent<Animator>();
			Vector3 ring = perch.gameObject.AddComponent<CrowMagnetTarget>().GetPositionOnRing(player.Mover.Position);
			TestHost.Step();
			TestHost.Press((int)PlayerKeyAction.CrowMagnet, 32);
			Assert.True(Vector3.Distance(ring, player.Mover.Position) < 0.3f);

			// Hands: secondary holds focus mode while down.
			TestHost.Press(RInput.Equip3);
			TestHost.Input.SetButton(ActionID.EquipmentUseSecondary, true);
			TestHost.Step(2);
			Assert.True(player.Viewer.FocusMode);
			TestHost.Release();
			Assert.False(player.Viewer.FocusMode);

			// Taxes: secondary draws coins from a deposit in front, use spends them.
			TestHost.Press(RInput.Equip4);
			TaxesTarget deposit = TestHost.On(PlayerKit.Box<TaxesTarget>(player.ViewPoint.position + player.ViewPoint.forward * 2f, Vector3.one, false));
			int purse = SaveFile.CurrentSave.Inventory.TaxesCurrency;
			PlayerKit.Hold(ActionID.EquipmentUseSecondary, 6);
			Assert.True(SaveFile.CurrentSave.Inventory.TaxesCurrency > purse && deposit.CurrencyPercentage < 1f);
			PlayerKit.Hold(ActionID.EquipmentUse, 30);
			Assert.Equal(0, SaveFile.CurrentSave.Inventory.TaxesCurrency);

			// Knife: a full charge is refused in a knife lock (the blocked line plays), else it changes the scene.
			TestHost.Press(RInput.Equip5);
			PlayerRegionZone zone = TestHost.On(PlayerKit.Box<PlayerRegionZone>(player.Mover.Position, Vector3.one * 4f, true, ("regionType", PlayerRegion.RegionType.KnifeLock)));
			PlayerKit.Hold(ActionID.EquipmentUse, 170);
			Assert.Equal("Knife_Blocked", HUDDialogue.Instance.LastNodeStarted);
			HUDDialogue.KillCurrentDialogue();
			zone.gameObject.SetActive(false);
			PlayerKit.Hold(ActionID.EquipmentUse, 170);
			Assert.Equal("Outworld", SceneManager.GetActiveScene().name);
			PlayerKit.Done();
		}
	}

	public class J25_RelocationAndBoundsTests
	{
		[Fact]
		public void J25_RelocationAndBounds()
		{
			PlayerKit.Start();
			PlayerCore player = TestHost.Player(new Vector3(0f, 0f, 26f));
			// A pit volume past the floor's edge is out of bounds: after its time the player is back on the last safe ground.
			PlayerRelocator pit = PlayerKit.Relocator<PlayerRelocator>(new Vector3(0f, -6f, 40f), new Vector3(20f, 10f, 20f), PlayerRelocator.RelocateType.LastSafePosition, null, 0.2f, false);
			OOBController bounds = TestHost.Set(pit.gameObject.AddComponent<OOBController>(), ("timeTillRelocate", 1f), ("oobSFXEventRef", FMODUnity.EventReference.Find("event:/SFX/OOB")));
			TestHost.Set(pit.gameObject.AddComponent<OOBTrigger>(), ("controller", bounds));
			TestHost.On(pit);
			TestHost.Input.SetAxis(ActionID.MoveV, 1f);
			TestHost.Step(60);
			TestHost.Release();
			TestHost.Step(40);
			Assert.True(player.Mover.Position.y < -1.5f && bounds.IsOutOfBounds);
			Assert.True(player.Mover.TryGetLastSafePosition(out PlayerMover.SafeLocation safe, true));
			Assert.InRange(safe.position.z, 27f, 30f);
			TestHost.Step(90);
			Assert.Equal(safe.position.ToString(), player.Mover.Position.ToString());
			Assert.Equal(Vector3.zero, player.Mover.Velocity);
			Assert.False(bounds.IsOutOfBounds);

			// A relocator trigger sends the player to its destination, facing its forward.
			Transform destination = TestHost.Point(new Vector3(-10f, 0f, 0f), 180f);
			TestHost.On(PlayerKit.Relocator<RelocatorTrigger>(safe.position + Vector3.up, Vector3.one * 2f, PlayerRelocator.RelocateType.Destination, destination));
			TestHost.Step(3);
			Assert.Equal(destination.position.ToString(), player.Mover.Position.ToString());
			Assert.Equal(180f, player.Viewer.PlayerRotation, 1);

			// A launch hazard throws the player back to the last safe ground in an arc, without control meanwhile.
			TestHost.Step(40);
			TestHost.On(PlayerKit.Box<LaunchRelocator>(new Vector3(-10f, 1f, -4f), Vector3.one * 2f));
			TestHost.Input.SetAxis(ActionID.MoveV, 1f);
			TestHost.Step(40);
			TestHost.Release();
			Assert.True(player.Mover.HasLerpTarget && !GameContext.CanControlPlayer);
			TestHost.Step(180);
			Assert.True(GameContext.CanControlPlayer);
			Assert.True(player.Mover.TryGetLastSafePosition(out PlayerMover.SafeLocation landing, true));
			Assert.Equal(landing.position.ToString(), player.Mover.Position.ToString());
			Assert.InRange(landing.position.z, -3f, -1f);

			// Far below the scene's bounds for 2.5 s, the emergency reset returns the player too.
			TestHost.Set(player.gameObject.AddComponent<PlayerEmergencyReset>(), ("sceneVerticalBounds", new Vector2(-50f, 50f)));
			player.Mover.Teleport(new Vector3(0f, -60f, 0f));
			TestHost.Step(160);
			Assert.Equal(landing.position.ToString(), player.Mover.Position.ToString());
			PlayerKit.Done();
		}
	}

	public class RelocationRules
	{
		[Fact]
		public void LastSafeGroundRelocationKeepsOrZeroesVelocityAsSet()
		{
			PlayerKit.Start();
			PlayerCore player = TestHost.Player(Vector3.zero);
			PlayerRelocator keep = TestHost.On(PlayerKit.Relocator<PlayerRelocator>(Vector3.down * 20f, Vector3.one, PlayerRelocator.RelocateType.LastSafePosition));
			PlayerRelocator stop = TestHost.On(PlayerKit.Relocator<PlayerRelocator>(Vector3.down * 20f, Vector3.one, PlayerRelocator.RelocateType.LastSafePosition, null, 0f, false));
			TestHost.Input.SetAxis(ActionID.MoveV, 1f);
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
			PlayerKit.Done();
		}
	}

	public class J26_StatusAndTransformationTests
	{
		[Fact]
		public void J26_StatusAndTransformation()
		{
			PlayerKit.Start();
			GameObject poisonEffect = PlayerKit.Effect("Poison");
			PlayerCore player = TestHost.Player(Vector3.zero, null, core =>
			{
				TestHost.Set(core.Config, ("swimSustainTime", 1f));
				core.HeadRegionObserver.gameObject.AddComponent<SphereCollider>().radius = 0.2f;
				TestHost.Set(core.gameObject.AddComponent<PlayerStatusEffects>(), ("poisonEffectTemplate", poisonEffect));
			});

			// Quick-time event: the player is held until interact presses fill the meter.
			player.Status.StartQuickTimeAction(1f, 0.2f);
			Assert.False(player.MovementAllowed);
			for (int i = 0; i < 40 && player.Status.InQuickTimeEvent; i++)
			{
				TestHost.Press(PlayerControls.Player.Interact, 3);
			}
			Assert.False(player.Status.InQuickTimeEvent);
			Assert.True(player.MovementAllowed);

			// Breath: a head under water runs out of air, and the water's suffocation action resets the player.
			Transform shore = TestHost.Point(new Vector3(8f, 0f, 0f));
			PlayerRegionZone water = PlayerKit.Box<PlayerRegionZone>(Vector3.up, new Vector3(4f, 3f, 4f));
			TestHost.On(TestHost.Set(water.gameObject.AddComponent<SuffocationResetPosition>(), ("resetLocation", shore)));
			TestHost.Step(30);
			Assert.True(player.HeadRegionObserver.InWaterZone && player.Status.SustainPercentage < 0.6f);
			TestHost.Step(40);
			Assert.Equal(shore.position.ToString(), player.Mover.Position.ToString());

			// Poison: the body in a poison zone plays the poison screen effect until it leaves.
			PlayerRegionZone poison = TestHost.On(PlayerKit.Box<PlayerRegionZone>(shore.position, Vector3.one * 3f, true, ("regionType", PlayerRegion.RegionType.Poison)));
			TestHost.Step(3);
			ScreenSpaceEffect effect = ScreenSpaceEffectManager.FindScreenSpaceEffect(poisonEffect);
			Assert.Equal(ScreenSpaceEffect.State.Active, effect.CurrentState);
			poison.gameObject.SetActive(false);
			TestHost.Step(2);
			Assert.Equal(ScreenSpaceEffect.State.Inactive, effect.CurrentState);

			// Transformation: the emitter puts the form's config and appearance on the player, and takes them off.
			Transformation form = TestHost.Set(ScriptableObject.CreateInstance<Transformation>(), ("key", "frog"), ("canCommunicate", false),
				("playerConfig", TestHost.Set(ScriptableObject.CreateInstance<PlayerConfig>(), ("walkSpeed", 2f))), ("transformationAppearance", PlayerKit.Prefab("Frog")));
			TransformationEmitter emitter = TestHost.Set(TestHost.Add<TransformationEmitter>(), ("transformationConfig", form));
			Transform model = TestHost.Get<Transform>(player.Transformation, "thirdPersonModel");
			emitter.ApplyTransformation();
			Assert.Equal("frog", player.Transformation.TransformationKey);
			Assert.False(player.Transformation.CanCommunicate);
			Assert.Same(form.PlayerConfig, player.Config);
			TestHost.Input.SetAxis(ActionID.MoveV, 1f);
			TestHost.Step(30);
			Assert.Equal(2f, player.Mover.Velocity.z, 1);
			Assert.Equal("Frog(Clone)", model.GetChild(0).name);
			emitter.ApplyTransformation();
			TestHost.Step(30);
			Assert.False(player.Transformation.Active);
			Assert.Equal(6f, player.Mover.Velocity.z, 1);
			Assert.Equal(0, model.childCount);
			PlayerKit.Done();
		}
	}

	public class TransformationRules
	{
		[Fact]
		public void ATimedFormOverridesConfigAndAppearanceUntilItRunsOut()
		{
			PlayerKit.Start();
			PlayerCore player = TestHost.Player(Vector3.zero, PlayerKit.Loadout(("empty", Equipment.ValidateType.Innate, 0, null)));
			PlayerConfig own = player.Config;
			Transformation[] forms = Array.ConvertAll(new[] { "A", "B" }, key => TestHost.Set(ScriptableObject.CreateInstance<Transformation>(), ("key", key),
				("playerConfig", ScriptableObject.CreateInstance<PlayerConfig>()), ("transformationAppearance", PlayerKit.Prefab(key))));
			Transform model = TestHost.Get<Transform>(player.Transformation, "thirdPersonModel");

			// A second form replaces the first, config and appearance; tools are put away meanwhile.
			player.Transformation.SetTransformation(forms[0]);
			player.Transformation.SetTransformation(forms[1], 1f);
			TestHost.Step(2);
			Assert.Same(forms[1].PlayerConfig, player.Config);
			Assert.Equal("B(Clone)", model.GetChild(0).name);
			Assert.Equal(1, model.childCount);
			Assert.True(player.Equipment.Disarmed);

			// When its time runs out: the own config, no appearance, tools back in hand.
			TestHost.Step(60);
			Assert.False(player.Transformation.Active);
			Assert.Same(own, player.Config);
			Assert.Equal(0, model.childCount);
			Assert.Equal("empty", player.Equipment.GetCurrentEquipment().Key);
			PlayerKit.Done();
		}
	}

	public class J27_PlatformsAndTriggersTests
	{
		[Fact]
		public void J27_PlatformsAndTriggers()
		{
			PlayerKit.Start();
			PlayerCore player = TestHost.Player(new Vector3(0f, 0f, -20f));
			Vector3 pad = new Vector3(2f, 0.5f, 2f);

			// A jump pad launches the player to its height; a repulsion pad sets the velocity it gives.
			TestHost.On(PlayerKit.Box<JumpLaunchPlatform>(new Vector3(0f, 0.25f, 0f), pad));
			player.Mover.Teleport(Vector3.zero);
			float top = 0f;
			for (int i = 0; i < 60; i++, top = Mathf.Max(top, player.Mover.Position.y))
			{
				TestHost.Step();
			}
			Assert.InRange(top, 1.8f, 2.2f);
			TestHost.On(PlayerKit.Box<RepulsionPlatform>(new Vector3(6f, 0.25f, 0f), pad, true, ("directionMethod", 2), ("magnitudeMethod", 1)));
			player.Mover.Teleport(new Vector3(6f, 0f, 0f));
			TestHost.Step(2);
			Assert.InRange(player.Mover.Velocity.y, 9.5f, 10f);

			// Wind carries the player while inside.
			TestHost.On(PlayerKit.Box<WindTrigger>(new Vector3(-10f, 1f, 0f), new Vector3(4f, 2f, 4f), true, ("impulseDirection", new Vector3(4f, 0f, 0f))));
			player.Mover.Teleport(new Vector3(-11f, 0f, 0f), true, false);
			TestHost.Step(30);
			Assert.InRange(player.Mover.Position.x, -9.2f, -8.8f);

			// Unstable platforms: touching one drops it and starts the path; the director resets them.
			GameObject path = new GameObject("Path");
			path.SetActive(false);
			UnstablePlatformDirector director = path.AddComponent<UnstablePlatformDirector>();
			UnstablePlatform[] platforms = Array.ConvertAll(new[] { 10f, 13f }, x => PlayerKit.Box<UnstablePlatform>(new Vector3(x, -0.25f, 10f), pad, false));
			foreach (UnstablePlatform platform in platforms)
			{
				platform.gameObject.AddComponent<Animator>();
				platform.transform.SetParent(path.transform, true);
				platform.gameObject.SetActive(true);
			}
			path.SetActive(true);
			player.Mover.Teleport(new Vector3(10f, 0f, 10f));
			TestHost.Step(3);
			Assert.True(director.IsPathActive && TestHost.Get<bool>(platforms[0], "falling"));
			Assert.False(TestHost.Get<bool>(platforms[1], "falling"));
			director.ResetPlatforms();
			Assert.False(director.IsPathActive || TestHost.Get<bool>(platforms[0], "falling"));

			// A generic trigger raises its editor-wired enter, linger and exit listeners for the player.
			GameObject lamp = new GameObject("Lamp");
			lamp.SetActive(false);
			Interactable bell = TestHost.Add<Interactable>();
			GenericTrigger area = PlayerKit.Box<GenericTrigger>(new Vector3(0f, 1f, -10f), Vector3.one * 3f, true, ("lingerInterval", 0.25f));
			PlayerKit.Wire(TestHost.Get<UnityEvent>(area, "OnEnter"), lamp, "SetActive", true);
			PlayerKit.Wire(TestHost.Get<UnityEvent>(area, "OnExit"), lamp, "SetActive", false);
			PlayerKit.Wire(TestHost.Get<UnityEvent>(area, "OnLinger"), bell, "TriggerBehavior");
			TestHost.On(area);
			player.Mover.Teleport(new Vector3(0f, 0f, -10f));
			TestHost.Step(40);
			Assert.True(lamp.activeSelf);
			Assert.InRange(bell.TriggerCount, 2, 3);
			player.Mover.Teleport(new Vector3(0f, 0f, -20f));
			TestHost.Step(3);
			Assert.False(lamp.activeSelf);

			// Look events fire once looked at long enough, in view or within the close range behind the player.
			int seen = 0, reacted = 0;
			player.Viewer.ImmediatelySetRotation(0f, 0f);
			foreach (float z in new[] { -12f, -21f })
			{
				LookEvent look = TestHost.Set(TestHost.Add<LookEvent>(), ("minDistance", 2f), ("requiredLookTime", 0.5f));
				look.transform.position = new Vector3(0f, 1.25f, z);
				TestHost.Get<UnityEvent>(look, "onSeen").AddListener(() => seen++);
			}
			LookReactor reactor = TestHost.Add<LookReactor>();
			reactor.transform.position = new Vector3(1f, 1.25f, -15f);
			TestHost.Get<UnityEvent>(reactor, "OnSeen").AddListener(() => reacted++);
			TestHost.Step(45);
			Assert.Equal(2, seen);
			Assert.Equal(1, reacted);

			// A nightmare looked at long enough plays its effect and takes the player to its scene.
			GameObject nightmare = PlayerKit.Effect("Nightmare", typeof(NightmareScreenSpaceEffect));
			TestHost.Set(nightmare.GetComponent<NightmareScreenSpaceEffect>(), ("image", new GameObject("Image").AddComponent<Image>()));
			TestHost.On(PlayerKit.Box<NightmareTrigger>(new Vector3(0f, 1.25f, -18.5f), Vector3.one * 3f, true, ("nightmarePrefab", nightmare), ("delayTime", 0.5f),
				("commitTime", 0.3f), ("angleCutoff", 30f), ("sceneChanger", new SceneChanger("Outworld"))));
			TestHost.Step(20);
			Assert.Equal(ScreenSpaceEffect.State.Inactive, ScreenSpaceEffectManager.FindScreenSpaceEffect(nightmare).CurrentState);
			TestHost.Step(40);
			Assert.Equal("Outworld", SceneManager.GetActiveScene().name);
			PlayerKit.Done();
		}
	}
}

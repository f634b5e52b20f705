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
			GameObject cameraObject = new GameObject("Main Camera");
			cameraObject.SetActive(false);
			Camera camera = cameraObject.AddComponent<Camera>();
			cameraObject.AddComponent<CinemachineBrain>();
			CameraController controller = cameraObject.AddComponent<CameraController>();
			Set(controller, "mainCamera", camera);
			Set(controller, "viewModelCamera", new GameObject("View Model Camera").AddComponent<Camera>());
			cameraObject.SetActive(true);

			Ground(new Vector3(0f, -0.5f, 0f), new Vector3(60f, 1f, 60f));

			GameObject root = new GameObject("Player") { tag = "Player" };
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

		public static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0f, v.z);
	}

	public class J21_PlayerBodyAndViewTests
	{
		[Fact]
		public void J21_PlayerBodyAndView()
		{
			TestHost.Start();
			PlayerCore player = Issue07.Activate(Issue07.Player(new Vector3(0f, 0.5f, 0f)));
			Assert.Same(player, PlayerCore.Instance);
			Assert.True(player.Mover.OnGround, $"pos {player.Mover.Position} vel {player.Mover.Velocity} ex {string.Join("; ", EngineHost.Exceptions)}");
			Assert.Equal(0f, player.Mover.Position.y, 3);

			// Walking forward with the move axis reaches the config's walk speed along +z.
			Issue07.Input.SetAxis(ActionID.MoveV, 1f);
			TestHost.Step(60);
			Assert.Equal(player.Config.WalkSpeed, player.Mover.Velocity.z, 1);
			Assert.True(player.Mover.Position.z > 3f);
			Issue07.ResetInput();

			// Looking right turns the body's yaw, and the view point with it.
			Issue07.Input.SetAxis(ActionID.LookH, 1f);
			TestHost.Step(10);
			Issue07.ResetInput();
			Assert.True(player.Viewer.PlayerRotation > 1f);
			Assert.Equal(player.Viewer.PlayerRotation, player.ViewPoint.eulerAngles.y, 1);
		}
	}
}

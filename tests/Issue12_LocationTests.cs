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

		public static GameObject Child(GameObject parent, string name, bool active = true)
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(parent.transform, false);
			go.SetActive(active);
			return go;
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

		[Fact]
		public void Explore()
		{
			TestHost.Start();
			Issue12.FreshSave(12);
			Transform templates = new GameObject("Templates").transform;
			templates.gameObject.SetActive(false);
			GameObject[] obstacles = Enumerable.Range(0, 4).Select(i => Issue12.Child(templates.gameObject, "Obstacle " + i)).ToArray();
			PurgeEventDirector director = Issue12.Off<PurgeEventDirector>();
			Issue12.Set(director, "roomTemplate", RoomTemplate(templates));
			Issue12.Set(director, "obstacleTemplates", obstacles);
			Issue12.Set(director, "sceneChanger", new SceneChanger("Purge Exit", SceneChanger.NotifyType.NotifyAndSave));
			director.gameObject.SetActive(true);
			TestHost.Step(20);
			foreach (PurgeEventRoom r in UnityEngine.Object.FindObjectsOfType<PurgeEventRoom>())
			{
				o.WriteLine(r.name + " " + r.transform.position + " " + string.Join(",", r.GetComponentsInChildren<Transform>().Where(t => t.name.StartsWith("Obstacle")).Select(t => t.name + t.eulerAngles)));
			}
			o.WriteLine("current " + director.CurrentRoom.transform.position);
			o.WriteLine(string.Join("\n", EngineHost.Exceptions));
		}
	}
}

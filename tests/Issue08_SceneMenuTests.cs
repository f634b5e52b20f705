using System;
using System.Collections.Generic;
using System.Reflection;
using ObraNex.ENA4;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
	internal static class Issue08
	{
		public static void Set(object target, string field, object value) => Field(target.GetType(), field).SetValue(target, value);

		public static T Get<T>(object target, string field) => (T)Field(target.GetType(), field).GetValue(target);

		private static FieldInfo Field(Type type, string name)
		{
			for (; type != null; type = type.BaseType)
			{
				FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (field != null)
				{
					return field;
				}
			}
			throw new MissingFieldException(name);
		}
	}

	public class J28_SceneChange
	{
		[Fact]
		public void J28_SceneChange_GatewayCarriesEntranceAndSaves()
		{
			TestHost.Start();
			SaveFile.LoadSave(0);
			SceneEntrance north = null;
			EngineHost.SceneBuilders["Hub"] = _ =>
			{
				TestHost.Add<SceneEntrance>("Default").SetValues(true, string.Empty);
				north = TestHost.Add<SceneEntrance>("North");
				north.SetValues(false, "north");
			};
			List<SceneChanger.SceneChangeContext> stages = new List<SceneChanger.SceneChangeContext>();
			Action<SceneChanger.SceneChangeEventArgs> record = args => stages.Add(args.context);
			SceneChanger.SceneChangeEvent += record;
			try
			{
				SceneChanger changer = new SceneChanger("Hub", Color.black, 0.25f, 0.25f, SceneChanger.NotifyType.NotifyAndSave);
				changer.SetDestination("Hub", "north");
				SceneGateway gateway = TestHost.Add<SceneGateway>();
				gateway.gameObject.AddComponent<BoxCollider>().isTrigger = true;
				Issue08.Set(gateway, "sceneChanger", changer);
				Issue08.Set(gateway, "restrictPlayer", true);

				// The player's body walks into the gateway.
				GameObject player = new GameObject("Player");
				player.AddComponent<Rigidbody>();
				player.AddComponent<BoxCollider>();
				player.AddComponent<PlayerRegionObserver>();
				TestHost.Step(2);
				Assert.True(SceneChanger.IsBusy);
				Assert.False(GameContext.CanControlPlayer);
				Assert.NotEqual("Hub", SceneManager.GetActiveScene().name);

				Assert.True(EngineHost.StepUntil(() => stages.Contains(SceneChanger.SceneChangeContext.TransitionComplete), 120));
				Assert.Equal("Hub", SceneManager.GetActiveScene().name);
				Assert.Equal("north", SceneChanger.ActiveEntranceFlag);
				Assert.Same(north, SceneEntrance.FindEntranceWithFlag(SceneChanger.ActiveEntranceFlag));
				Assert.False(SceneChanger.IsBusy);
				Assert.True(GameContext.CanControlPlayer);
				SaveFileData written = SaveFile.PeekSave(0);
				Assert.Equal("Hub", written.GameState.GetDestinationScene());
				Assert.Equal("north", written.GameState.SavedSceneEntrance);
			}
			finally
			{
				SceneChanger.SceneChangeEvent -= record;
				EngineHost.SceneBuilders.Remove("Hub");
				SaveFile.ResetGame();
			}
		}
	}
}

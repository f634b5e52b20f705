using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using LMirman.VespaIO;
using ObraNex.ENA4;
using ObraNex.ENA4.Locations;
using ObraNex.ENA4.Rendering;
using ObraNex.ENA4.UI;
using ObraNex.ENA4.UI.HUD;
using Steamworks;
using UnityEngine;
using UnityEngine.Playables;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
	public class Issue05_Explore
	{
		private readonly ITestOutputHelper o;
		public Issue05_Explore(ITestOutputHelper o) { this.o = o; }

		static void Set(object t, string f, object v) => t.GetType().GetField(f, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.FlattenHierarchy)?.SetValue(t, v);

		[Fact]
		public void J14_Explore()
		{
			TestHost.Start();
			GameObject hud = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("HUD"));
			TestHost.Step(2);
			var main = hud.GetComponentInChildren<HUDSlotMachineMain>(true);
			var q = (ICollection)typeof(HUDSlotMachineMain).GetField("notifications", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(main);
			o.WriteLine("q " + q.Count);
			DevConsole.ProcessInput("quest_start missingWitch");
			o.WriteLine("q " + q.Count + " " + Quests.GetQuestStage("missingWitch"));
			DevConsole.ProcessInput("quest_objective missingWitch witchQuest_puzzleSolved 1");
			o.WriteLine("q " + q.Count + " " + Quests.GetQuestStage("missingWitch"));
			TestHost.Step(60);
			o.WriteLine("q " + q.Count);
			DevConsole.ProcessInput("quest_revoke missingWitch");
			o.WriteLine("stage " + Quests.GetQuestStage("missingWitch"));
			foreach (var l in DevConsole.LogHistory) o.WriteLine("LOG " + l);
		}

		[Fact]
		public void J15_Explore()
		{
			TestHost.Start();
			var ach = TestHost.Add<CoreHumanBoardAchievement>();
			ach.MarkHumanBoardAsPlaced();
			ach.EvaluateAchievement();
			o.WriteLine("state " + Achievements.GetUnlockState("ACH_CORE_CROSS_W_BOARD"));
			SteamManager.StartStandIn();
			TestHost.Step();
			ach.EvaluateAchievement();
			o.WriteLine("state " + Achievements.GetUnlockState("ACH_CORE_CROSS_W_BOARD"));
			Achievements.UnlockAchievement("ACH_NOPE");
			SteamManager.StopStandIn();
		}

		[Fact]
		public void J16_Explore()
		{
			TestHost.Start();
			var go = new GameObject("dog pickup");
			go.SetActive(false);
			var dog = new GameObject("dog");
			dog.AddComponent<Animator>();
			var pick = go.AddComponent<HourglassDogPickup>();
			Set(pick, "saveKey", "hgd_default_value");
			Set(pick, "dog", dog);
			Set(pick, "lookAt", dog.transform);
			go.SetActive(true);
			TestHost.Step();
			o.WriteLine("active " + go.activeSelf + " has " + MetaSaveFile.Current.HasCollectable("hgd_default_value"));
			pick.TriggerBehavior();
			o.WriteLine("has " + MetaSaveFile.Current.HasCollectable("hgd_default_value") + " cine " + TimelineCinematic.AnyCinematicActive);
			DevConsole.ProcessInput("collectable_revoke_all");
			MetaSaveFile.WriteSave();
		}

		[Fact]
		public void J17_Explore()
		{
			TestHost.Start();
			o.WriteLine("owns " + DLCOwnership.OwnsSupporterEdition);
			var loader = TestHost.Add<SupporterContentLoader>();
			TestHost.Step();
			o.WriteLine("set " + SupporterContentLoader.CollectionSet + " " + SupporterContentLoader.CollectionSet?.Collections.Count);
			var c = SupporterContentLoader.CollectionSet.Collections[0];
			o.WriteLine("c " + c.SaveKey + " " + c.HasUnlockAccess + " " + c.Contents.Length + " " + c.Contents[0]);
			SteamManager.StartStandIn();
			SteamApps.StandInGrant(3416090);
			MetaSaveFile.Current.SetCollectableFound("hgd_default_value");
			o.WriteLine("c " + c.HasUnlockAccess);
			MetaSaveFile.Current.SetCollectableFound("hgd_default_value", false);
			SteamManager.StopStandIn();
		}
	}
}

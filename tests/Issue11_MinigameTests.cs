using System;
using System.Reflection;
using LMirman.Utilities.UI;
using ObraNex.ENA4;
using ObraNex.ENA4.UI;
using ObraNex.ENA4.UI.HUD.Dialogue;
using Rewired;
using Steamworks;
using UnityEngine;
using UnityEngine.Events;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
	public class Issue11_Explore
	{
		private readonly ITestOutputHelper o;
		public Issue11_Explore(ITestOutputHelper o) { this.o = o; }

		static FieldInfo F(Type t, string n) { for (; t != null; t = t.BaseType) { var f = t.GetField(n, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public); if (f != null) return f; } throw new MissingFieldException(n); }
		static void Set(object t, string f, object v) => F(t.GetType(), f).SetValue(t, v);
		static T Get<T>(object t, string f) => (T)F(t.GetType(), f).GetValue(t);

		void Move(WitchQuestPuzzleOverlay ov, float x, float y)
		{
			Player p = ReInput.players.GetPlayer(0);
			p.SetAxis(0, x); p.SetAxis(1, y);
			TestHost.Step();
			p.SetAxis(0, 0); p.SetAxis(1, 0);
			EngineHost.StepUntil(() => !Get<bool>(ov, "isBusy"), 600);
			o.WriteLine($"move {x},{y} -> {Get<Vector2Int>(ov, "currentPosition")} busy {Get<bool>(ov, "isBusy")}");
		}

		[Fact]
		public void J38_Explore()
		{
			EngineHost.Exceptions.Clear();
			TestHost.Start();
			var rig = TestHost.Add<ObraNex.ENA4.Rendering.CameraController>();
			Set(rig, "mainCamera", rig.gameObject.AddComponent<Camera>());
			Set(rig, "viewModelCamera", new GameObject("View Model").AddComponent<Camera>());
			Set(rig, "worldInterfaceCamera", new GameObject("World Interface").AddComponent<Camera>());
			TestHost.Add<ContentSpawner>();
			TestHost.Step(2);
			OverlayManager overlays = GameOverlays.Instance;
			SaveFile.CurrentSave.SetStruct(DataType.Dialogue, "$witchSpoken", true);
			var go = new GameObject("Crane"); go.SetActive(false);
			var crane = go.AddComponent<WitchQuestPuzzleInteractable>();
			foreach (var n in new[] { "OnPuzzleNotSolved", "OnPuzzleSolved", "PuzzleSolveEvent", "onTrigger" }) Set(crane, n, new UnityEvent());
			go.SetActive(true);
			int closes = 0, opens = 0;
			var ce = new UnityEvent(); ce.AddListener(() => closes++); Set(crane, "OverlayCloseEvent", ce);
			var oe = new UnityEvent(); oe.AddListener(() => opens++); Set(crane, "OverlayOpenEvent", oe);
			TestHost.Step();
			crane.TriggerBehavior();
			o.WriteLine("running " + HUDDialogue.IsRunning);
			HUDDialogue.InvokeEvent("UseCrane");
			var ov = (WitchQuestPuzzleOverlay)overlays.GetInterface("witch_quest_puzzle");
			o.WriteLine("open " + ov.IsOpen + " active " + overlays.ActiveInterface + " opens " + opens);
			TestHost.Step(120);
			SteamManager.StartStandIn();
			try
			{
				Move(ov, 0, -1); Move(ov, -1, 0); Move(ov, 0, -1); Move(ov, 1, 0);
				var audio = ov.GetComponent<WitchQuestPuzzleAudio>();
				o.WriteLine("travel valid " + Get<FMOD.Studio.EventInstance>(audio, "travelEventInstance").isValid());
				Move(ov, 0, 1); o.WriteLine("guide " + ov.GetComponentInChildren<ObraNex.ENA4.UI.HUD.WitchQuestControlGuide>().GetComponent<Animator>().GetBool("Is Inputting"));
				ov.Close(); ov.Open(); TestHost.Step(120); closes = 0;
				int solved = 0; Action sv = () => solved++; WitchQuestPuzzleOverlay.PuzzleSolved += sv;
				foreach (var (x, y) in new[] { (-1, 0), (0, -1), (1, 0), (0, -1), (1, 0), (0, 1), (-1, 0), (0, -1), (1, 0) }) Move(ov, x, y);
				o.WriteLine($"solved {solved} closes {closes} open {ov.IsOpen} key {SaveFile.CurrentSave.GetValue(DataType.Generic, WitchQuestPuzzleInteractable.WitchQuestPuzzleKey, false)} ach {Achievements.GetIsUnlocked("ACH_USB_CRANE_EXPERT")}");
				TestHost.Step(30);
				o.WriteLine($"solved {solved} closes {closes} open {ov.IsOpen} ctx {GameContext.CanControlPlayer}");
				WitchQuestPuzzleOverlay.PuzzleSolved -= sv;
				foreach (var e in EngineHost.Exceptions) o.WriteLine("EXC " + e);
			}
			finally { SteamManager.StopStandIn(); }
		}
	}
}

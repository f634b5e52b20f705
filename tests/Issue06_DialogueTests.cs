using System;
using System.Collections.Generic;
using System.Reflection;
using ObraNex.ENA4;
using ObraNex.ENA4.UI.HUD.Dialogue;
using Rewired;
using TMPro;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using Yarn.Unity;
using Object = UnityEngine.Object;

namespace Game.Tests
{
	public class J18_DialogueTests
	{
		private readonly ITestOutputHelper output;

		public J18_DialogueTests(ITestOutputHelper output)
		{
			this.output = output;
		}

		[Fact]
		public void J18_Dialogue()
		{
			TestHost.Start();
			GameObject spawnerObject = new GameObject("Content Spawner");
			spawnerObject.SetActive(false);
			ContentSpawner spawner = spawnerObject.AddComponent<ContentSpawner>();
			typeof(ContentSpawner).GetField("spawnOverlays", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(spawner, false);
			spawnerObject.SetActive(true);
			TestHost.Step();
			HUDDialogue hud = HUDDialogue.Instance;
			Assert.NotNull(hud);
			YarnProject project = ScriptableObject.CreateInstance<YarnProject>();
			project.nodes.Add(new YarnNodeSource { title = "Test", lines = new List<string> { "Ena: Hello there.", "-> Yes", "    Ena: You said yes.", "-> No", "    Ena: You said no.", "Ena: Bye." } });
			hud.GetComponent<DialogueRunner>().SetProject(project);
			HUDDialogue.StartDialogue("Test");
			Assert.True(HUDDialogue.IsRunning);
			TMP_Text text = hud.GetComponentInChildren<TMP_Text>();
			TestHost.Step(3);
			output.WriteLine(text.text);
			Player player = ReInput.players.GetPlayer(0);
			for (int i = 0; i < 200 && !HUDDialogue.RevealCursor; i++)
			{
				player.SetButton(2, i % 2 == 0);
				TestHost.Step();
			}
			output.WriteLine("options " + HUDDialogue.RevealCursor);
			var buttons = hud.GetComponentsInChildren<HUDDialogueOptionButton>();
			output.WriteLine("buttons " + buttons.Length);
			buttons[1].GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
			TestHost.Step(2);
			output.WriteLine(text.text);
			for (int i = 0; i < 400 && HUDDialogue.IsRunning; i++)
			{
				player.SetButton(2, i % 2 == 0);
				TestHost.Step();
				if (i % 20 == 0) output.WriteLine(i + " " + text.text);
			}
			output.WriteLine("running " + HUDDialogue.IsRunning + " ctx " + GameContext.Current);
			output.WriteLine(string.Join(",", SaveFile.CurrentSave.DialogueLog.EntryCount));
		}
	}
}

/*
 * Drives the developer console the way its window does and checks what the commands change. One
 * test toggles the console and runs quest, save, load and pause commands. One feeds malformed
 * lines and expects one error each, and one checks autofill of quest keys. Every typed line goes
 * through Type, which listens on DevConsole.Logged only while its own lines run and steps three
 * frames after each line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LMirman.Utilities;
using LMirman.VespaIO;
using LMirman.VespaIO.Console;
using ObraNex.ENA4;
using ObraNex.ENA4.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
	public class J37_DeveloperConsoleTests
	{
		/// <summary>Types the lines as the console window does, a few frames apart; returns what they logged.</summary>
		private static List<(string Text, LogStyling Styling)> Type(params string[] lines)
		{
			List<(string, LogStyling)> logged = new List<(string, LogStyling)>();
			Action<string, LogStyling> onLogged = (text, styling) => logged.Add((text, styling));
			DevConsole.Logged += onLogged;
			try
			{
				foreach (string line in lines)
				{
					DevConsole.ProcessInput(line);
					// Three frames per line let effects that land on a later frame settle before
					// the next line or the assertions.
					TestHost.Step(3);
				}
			}
			finally
			{
				// Unsubscribing in finally keeps a failing line from leaving the handler on the
				// static event, where it would go on collecting later tests' logs.
				DevConsole.Logged -= onLogged;
			}
			return logged;
		}

		private static int Errors(List<(string Text, LogStyling Styling)> logged) => logged.Count(entry => entry.Styling == LogStyling.Error);

		[Fact]
		public void J37_DeveloperConsole()
		{
			TestHost.Start();
			DevConsole.ConsoleActive = true;
			DevConsoleContext context = TestHost.Add<DevConsoleContext>("Dev Console");
			TestHost.Step();
			Assert.False(GameContext.CanControlPlayer);

			// Turned off while open, the console's object gives the menus their input back.
			Rewired.Player.ControllerHelper controllers = Rewired.ReInput.players.GetPlayer(0).controllers;
			Rewired.ControllerMap menus = controllers.maps.GetMap(controllers.Keyboard, RewiredConsts.Category.UI, 0);
			Assert.False(menus.enabled);
			context.gameObject.SetActive(false);
			Assert.True(menus.enabled);
			context.gameObject.SetActive(true);

			// Start a quest, write the save with a quoted entrance, forget both in memory and read them back.
			string quest = Quests.Lookup.Keys.First();
			int index = MetaSaveFile.Current.SaveIndex;
			// The load reads back the file written two commands earlier, so the revoke is undone,
			// and the quoted entrance arrives as one argument without its quotes.
			List<(string, LogStyling)> logged = Type($"quest_start {quest}", "save_write \"North Gate\"", $"quest_revoke {quest}", $"save_load {index}", "time_pause");
			Assert.Equal(0, Errors(logged));
			Assert.Equal("North Gate", SaveFile.CurrentSave.GameState.SavedSceneEntrance);
			Assert.True(Quests.DoesQuestExist(quest));
			Assert.True(TimeManager.IsPaused);

			// Undoes the first block: it resumes time, drops the quest again and writes that to
			// the save.
			Type("time_unpause", $"quest_revoke {quest}", "save_write");
			DevConsole.ConsoleActive = false;
			TestHost.Step();
			Assert.True(GameContext.CanControlPlayer);
			Assert.False(TimeManager.IsPaused);

			Type("menu");
			Assert.Equal("Menu", SceneManager.GetActiveScene().name);
		}

		[Fact]
		public void UnknownCommandOrBadArgumentLogsAnError()
		{
			TestHost.Start();
			int index = MetaSaveFile.Current.SaveIndex;
			// An unknown name, a non-numeric index, a missing index and an extra argument: each
			// must log exactly one error and leave the save index and time scale as they were.
			foreach (string line in new[] { "nosuchcommand", "save_load abc", "save_load", "time_scale 1 2" })
			{
				List<(string Text, LogStyling Styling)> logged = Type(line);
				Assert.Equal(LogStyling.Error, Assert.Single(logged).Styling);
			}
			Assert.Equal(index, MetaSaveFile.Current.SaveIndex);
			Assert.Equal(1f, TimeManager.TimeScalar);
		}

		[Fact]
		public void AutofillOffersTheQuestKeys()
		{
			TestHost.Start();
			Assert.Equal(Quests.Lookup.Keys.OrderBy(key => key), DevConsole.GetAutofillValues("quest_start ").OrderBy(key => key));
			string quest = Quests.Lookup.Keys.First();
			// The typed prefix is the key's first letter in lower case, and the second argument
			// holds the other keys sharing that letter; the expected line is the whole key in its
			// own casing.
			AutofillValue value = DevConsole.GetAutofill("quest_start " + quest.Substring(0, 1).ToLowerInvariant(), Quests.Lookup.Keys.Where(key => key != quest && key.StartsWith(quest.Substring(0, 1), StringComparison.OrdinalIgnoreCase)));
			Assert.Equal($"quest_start {quest}", value.Line);
		}
	}
}

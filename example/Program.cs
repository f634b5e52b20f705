using System;
using LMirman.VespaIO;
using ObraNex.ENA4;
using ObraNex.ENA4.UI;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
	/// <summary>
	/// The host's part: boots the engine stand-in, builds the boot scene as Unity would load it (a
	/// GameObject holding BootDirector) and steps frames until the boot has chosen its scene.
	/// Then it plays the console window: opens it, runs each line of standard input and prints what
	/// the console logs.
	/// </summary>
	public static class Program
	{
		public static void Main()
		{
			EngineHost.Boot();
			string bootScene = SceneManager.GetActiveScene().name;
			new GameObject("Boot Director", typeof(BootDirector));
			EngineHost.StepUntil(() => SceneManager.GetActiveScene().name != bootScene);

			Console.WriteLine($"Active scene: {SceneManager.GetActiveScene().name}");
			Console.WriteLine($"Save folder: {Application.persistentDataPath}");

			// What the typed commands do to the save, and what the console logs.
			SaveFile.CurrentFileSaved += () => Console.WriteLine("Save written.");
			SaveFileUpdated.AnySaveMutated += target => Console.WriteLine($"Save changed: {target}");
			DevConsole.Logged += (text, styling) => Console.WriteLine($"[{styling}] {text}");

			// The console window: open, kept across scenes, its context restricting the game.
			DevConsole.ConsoleActive = true;
			UnityEngine.Object.DontDestroyOnLoad(new GameObject("Dev Console", typeof(DevConsoleContext)));
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				Console.WriteLine($"> {line}");
				DevConsole.ProcessInput(line);
				for (int i = 0; i < 5; i++)
				{
					EngineHost.Step();
				}
			}
		}
	}
}

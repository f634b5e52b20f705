using System;
using ObraNex.ENA4;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
	/// <summary>
	/// The host's part: boots the engine stand-in, builds the boot scene as Unity would load it (a
	/// GameObject holding BootDirector) and steps frames until the boot has chosen its scene.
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
		}
	}
}

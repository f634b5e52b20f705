/*
 * Registers developer console commands through VespaCommand attributes. They cover reloading the
 * scene, returning to the menu, capping the frame rate, pausing and scaling game time, reporting
 * Steamworks status, and granting or revoking collectables in the meta save. CommandAutofill
 * handlers suggest the current time scale and matching collectable keys. Most of these commands
 * are flagged as cheats; pref_target_fps and app_steam_status are not.
 */
using System.Globalization;
using System.Linq;
using LMirman.Utilities;
using LMirman.VespaIO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Console = LMirman.VespaIO.Console;

namespace ObraNex.ENA4
{
	public static class ExtraCommands
	{

		#region Reload Scene

		[VespaCommand("reload", 
			Cheat = true, 
			Name = "Reload Scene", 
			Description = "Reloads the scene immediately.")]
		public static void RestartScene()
		{
			// Loads the active scene again by its build index.
			SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
		}
		
		#endregion

		#region Return to Menu
		
		[VespaCommand("menu", 
			Cheat = true, 
			Name = "Return to Menu", 
			Description = "Return to main menu immediately")]
		public static void ReturnToMenu()
		{
			// Loads the Menu scene by name, without the transition SceneChanger provides
			// elsewhere.
			SceneManager.LoadScene("Menu");
		}
		
		#endregion

		#region Preferences

		[VespaCommand("pref_target_fps")]
		private static void SetFPSLimit(int value = -1)
		{
			// Values below -1 are raised to -1, which Unity treats as the platform's default frame
			// rate.
			value = Mathf.Max(value, -1);
			Application.targetFrameRate = value;
		}
		
		#endregion

		#region Time Management

		[VespaCommand("time_pause", Cheat = true)]
		private static void PauseTimeManager()
		{
			TimeManager.Pause();
			DevConsole.Log("Pausing game time scale...");
		}

		[VespaCommand("time_unpause", Cheat = true)]
		private static void UnpauseTimeManager()
		{
			TimeManager.Unpause();
			DevConsole.Log("Resuming game time scale...");
		}

		[VespaCommand("time_scale", Cheat = true)]
		private static void ViewTimeManagerScalar()
		{
			// Prints the current scalar, followed by a [PAUSED] tag while TimeManager is paused.
			DevConsole.Log($"Time Scale: {TimeManager.TimeScalar} {(TimeManager.IsPaused ? "[PAUSED]" : "")}");
		}

		/// <summary>
		/// Shares the time_scale name with the parameterless view command above; this form takes a
		/// value, applies it, then prints the result.
		/// </summary>
		[VespaCommand("time_scale", Cheat = true)]
		private static void SetTimeManagerScalar(float value)
		{
			// Echoing through ViewTimeManagerScalar shows the value TimeManager actually holds
			// after SetScalar.
			TimeManager.SetScalar(value);
			ViewTimeManagerScalar();
		}

		[CommandAutofill("time_scale")]
		private static AutofillValue GetTimeAutofill(AutofillBuilder builder)
		{
			// Only the first argument gets a suggestion: the current scalar formatted with the
			// invariant culture, so the decimal separator is always a dot.
			if (builder.RelevantParameterIndex != 0) return null;
			return builder.CreateAutofill(TimeManager.TimeScalar.ToString(CultureInfo.InvariantCulture));
		}
		
		#endregion

		#region Steam Status

		[VespaCommand("app_steam_status", Description = "Check if the application has Steamworks integrations")]
		private static void CheckSteamStatus()
		{
			// Prints two status lines between banner lines, colour-tagged for the console's rich
			// text.
			DevConsole.Log($"===== STEAM STATUS =====");
			DevConsole.Log($"Should Initialize: {(SteamManager.ShouldInitialize ? "<color=green>True</color>" : "<color=yellow>False</color>")}");
			// ReSharper disable once AccessToStaticMemberViaDerivedType
			DevConsole.Log($"Is Initialized: {(SteamManager.Initialized ? "<color=green>Active</color>" : "<color=red>Inactive</color>")}");
			DevConsole.Log($"========================");
		}

		#endregion

		#region Collectables

		[VespaCommand("collectable_grant", Cheat = true)]
		private static void GrantCollectable(string key)
		{
			// Keys are passed as typed; this command does not cleanse them.
			MetaSaveFile.Current.SetCollectableFound(key, true);
		}
		
		[VespaCommand("collectable_grant_all", Cheat = true)]
		private static void GrantAllCollectables()
		{
			// Marks every key in CollectableLookup as found.
			foreach (var key in CollectableLookup.Keys)
			{
				MetaSaveFile.Current.SetCollectableFound(key, true);
			}
		}

		[VespaCommand("collectable_revoke", Cheat = true)]
		private static void RevokeCollectable(string key)
		{
			MetaSaveFile.Current.SetCollectableFound(key, false);
		}

		[VespaCommand("collectable_revoke_all", Cheat = true)]
		private static void RevokeAllCollectables()
		{
			// Copies the found keys first, because revoking while looping over the live collection
			// could change it mid-enumeration.
			var collectedKeys = MetaSaveFile.Current.FoundCollectables.ToList();
			foreach (var key in collectedKeys)
			{
				MetaSaveFile.Current.SetCollectableFound(key, false);
			}
		}

		[CommandAutofill("collectable_grant")]
		private static AutofillValue GetCollectableGrantAutofill(AutofillBuilder builder)
		{
			// Returns null for any argument other than the first, so no suggestion is offered
			// there.
			if (builder.RelevantParameterIndex != 0) return null;
			
			string currentWordName = builder.GetRelevantWordText();
			foreach (string collectKey in CollectableLookup.Keys)
			{
				// Suggests the first lookup key that starts with the typed text, ignoring case,
				// and is not in the builder's exclusions. For example, typing "RED" can yield
				// "red_hat".
				if (collectKey.StartsWith(currentWordName, System.StringComparison.OrdinalIgnoreCase) && !builder.Exclusions.Contains(collectKey))
				{
					return builder.CreateAutofill(collectKey);
				}
			}
			return null;
		}

		[CommandAutofill("collectable_revoke")]
		private static AutofillValue GetCollectableRevokeAutofill(AutofillBuilder builder)
		{
			if (builder.RelevantParameterIndex != 0) return null;
			
			string currentWordName = builder.GetRelevantWordText();
			// Unlike the grant autofill, this one only offers keys the meta save already lists as
			// found.
			foreach (string collectKey in MetaSaveFile.Current.FoundCollectables)
			{
				if (collectKey.StartsWith(currentWordName, System.StringComparison.OrdinalIgnoreCase) && !builder.Exclusions.Contains(collectKey))
				{
					return builder.CreateAutofill(collectKey);
				}
			}
			return null;
		}

		#endregion

	}
}

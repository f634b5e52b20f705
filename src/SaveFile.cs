using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using ObraNex.ENA4.UI.HUD.Dialogue;
using LMirman.Utilities;
using LMirman.Utilities.Encryption;
using LMirman.VespaIO;
using LMirman.VespaIO.Console;
using Steamworks;
using UnityEngine;

namespace ObraNex.ENA4
{
	/// <summary>
	/// Represents the main game state file on disk
	/// </summary>
	[PublicAPI]
	public static class SaveFile
	{
		public static event Action CurrentFileSaved = () => {};
		public static event Action CurrentFileLoaded = () => {};
		
		public static SaveFileData CurrentSave => current.Data;

		/// <summary>
		/// The time in seconds since the last save
		/// </summary>
		public static float EngineTimeSinceLastSave => Time.time - current.LastSyncEngineTime;
		public static float LastSyncEngineRealtime => current.LastSyncEngineRealtime;

		public static bool HasData => current is { ValidData: true };

		/// <summary>
		/// The instance of the game file we are currently using to save data.
		/// </summary>
		private static RemoteGameFile<SaveFileData> current;
		
		/// <summary>
		/// The dictionary of game files currently loaded
		/// </summary>
		private static readonly Dictionary<int, RemoteGameFile<SaveFileData>> GameFiles = new Dictionary<int, RemoteGameFile<SaveFileData>>();
		
		#region Utility
		
		/// <summary>
		/// Retrieves the game file at the given index, creating a new one if necessary
		/// </summary>
		private static RemoteGameFile<SaveFileData> GetGameFile(int index)
		{
			// Negative indices resolve to the stored save index, floored at 0.
			index = ClampIndex(index);
			
			if (!GameFiles.ContainsKey(index))
			{
				RemoteGameFile<SaveFileData> newGameFile = new RemoteGameFile<SaveFileData>(GetSaveName(index),
					Encryption.DefaultEncryptor, GameFile<SaveFileData>.FileType.CompleteReadWrite);
				GameFiles.Add(index, newGameFile);
				return newGameFile;
			}

			return GameFiles[index];
		}

		private static string GetSaveName(int index)
		{
			if (Application.isPlaying && SteamManager.Initialized)
			{
				// Under Steam, saves are kept per Steam account; otherwise every user shares the
				// global folder.
				return $"saves/steam/{SteamUser.GetSteamID().m_SteamID}/save_{index}";
			}
			
			return $"saves/global/save_{index}";
		}
		
		private static int ClampIndex(int index)
		{
			return index < 0 ? Mathf.Max(MetaSaveFile.Current.SaveIndex, 0) : index;
		}

		#endregion

		public static void WriteSave()
		{
			// The saved time is stamped before the write so that the new time is stored on disk.
			current.Data.Metadata.SetSavedTimeToNow();
			current.WriteFile();
			CurrentFileSaved.Invoke();
		}

		[VespaCommand("save_write", Cheat = true)]
		public static void WriteSaveWithEntrance(string entranceFlag = "")
		{
			CurrentSave?.GameState.SetAtCurrentScene(entranceFlag);
			WriteSave();
		}

		[VespaCommand("save_continue", Cheat = true)]
		public static void ContinueSave()
		{
			LoadSave(MetaSaveFile.Current.SaveIndex);
			if (CurrentSave == null)
			{
				DevConsole.Log("Unable to continue save file, no file at save index.", LogStyling.Error);
				return;
			}

			if (CurrentSave.GameState.HasCompletedGame)
			{
				DevConsole.Log("Unable to continue save file, the save file has completed all content so far.", LogStyling.Error);
				return;
			}
			
			// Try to caught back the the last scene we were in if we can
			CurrentSave.ContinueGame();
		}

		[VespaCommand("save_load", Cheat = true)]
		public static void LoadSave(int index)
		{
			int idx = ClampIndex(index);
			RemoteGameFile<SaveFileData> newGameFile = GetGameFile(idx);
			bool readResult = newGameFile.ReadFile();
			// A missing or unreadable file is replaced on disk by a fresh save, which overwrites
			// any corrupt data at that index.
			if (newGameFile.Data == null || !readResult)
			{
				ResetSave(idx);
			}
			else
			{
				newGameFile.Data.Validate();
			}
			current = newGameFile;
			
			MetaSaveFile.Current.SetSaveIndex(idx);
			CurrentFileLoaded.Invoke();
		}
		
		#region Save Index / Saves
		
		/// <summary>
		/// Autoload the current save file on startup
		/// </summary>
		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
		private static void InitializeSave()
		{
			// Runs before the first scene loads, so CurrentSave is set before any scene script
			// reads it.
			LoadSave(ClampIndex(MetaSaveFile.Current.SaveIndex));
		}

		[VespaCommand("save_import", Cheat = true)]
		public static void ImportSave(int index)
		{
			// Imported data is reloaded only during play; in the editor it is only written to the
			// file.
			if (GetGameFile(index).ImportJsonToBytes() && Application.isPlaying)
			{
				LoadSave(index);
			}
		}

		[VespaCommand("save_export", Cheat = true)]
		public static void ExportSave()
		{
			current.ExportBytesToJson();
		}

		
		[VespaCommand("save_export", Cheat = true)]
		public static void ExportSave(int index)
		{
			GetGameFile(index).ExportBytesToJson();
		}

		public static SaveFileData PeekSave(int index)
		{
			if (GetGameFile(index).PeekFile(out SaveFileData saveFileData))
			{
				return saveFileData;
			}

			return null;
		}

		/// <summary>
		/// Replaces the current slot with a brand new save and writes it immediately, so the old
		/// progress is overwritten on disk.
		/// </summary>
		public static void ResetSaveFile()
		{
			current.Data = new SaveFileData();
			current.ValidData = true;
			WriteSave();
		}

		[VespaCommand("save_reset", Cheat = true)]
		public static void ResetGame()
		{
			ResetCheats();
			ResetSaveFile();
		}

		/// <summary>
		/// Used exclusively by the save loader to ensure a save gets a valid save file if they requested one that's corrupted
		/// </summary>
		public static void ResetSave(int index)
		{
			RemoteGameFile<SaveFileData> newGameFile = GetGameFile(index);
			newGameFile.Data = new SaveFileData();
			newGameFile.ValidData = true;
			newGameFile.WriteFile();
		}

		private static void ResetCheats()
		{
			TimeManager.SetScalar(1f);
		}

		/// <summary>
		/// Does not write; the soft-reset data reaches disk only on the next WriteSave.
		/// </summary>
		public static void SoftResetGame()
		{
			ResetCheats();
			current.Data.SoftReset();
		}
		
		[VespaCommand("save_delete", Cheat = true, Description = "Deletes the save file on the disk.")]
		public static void DeleteSave(int index)
		{
			// Deletion also removes the cloud copy through the FileDeleted hook when Steam is
			// running.
			GetGameFile(index).DeleteFile();
		}
		
		#endregion
	}
}

/*
 * Keeps a single persistent, encrypted save record for data shared across play-throughs: cold-open
 * progress, save index, found collectables and viewed extras. MetaSaveFile wraps one
 * RemoteGameFile: it loads before the first scene, writes on every scene load and on quit, and
 * exposes cheat console commands to import, export, reset and delete it. MetaSaveFileData owns the
 * actual values and rebuilds its collectable set when it was not loaded with case-insensitive
 * comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using LMirman.Utilities;
using LMirman.VespaIO;
using Newtonsoft.Json;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ObraNex.ENA4
{
	public static class MetaSaveFile
	{
		/// <summary>
		/// The save path is chosen once, during static initialization. If Steam is not initialized
		/// at that moment, the global path is used for the rest of the session.
		/// </summary>
		private static readonly RemoteGameFile<MetaSaveFileData> GameFile = new(GetSaveName(), Encryption.DefaultEncryptor);

		public static MetaSaveFileData Current => GameFile.Data;

		/// <summary>
		/// Subscribing in the static constructor makes the write hooks active as soon as the class
		/// is first used.
		/// </summary>
		static MetaSaveFile()
		{
			Application.quitting += Application_quitting;
			SceneManager.sceneLoaded += SceneManagerOnSceneLoaded;
		}

		private static void SceneManagerOnSceneLoaded(Scene arg0, LoadSceneMode arg1) => WriteSave();


		private static void Application_quitting() => WriteSave();

		private static string GetSaveName()
		{
			// A Steam path holds the numeric user ID, so each Steam account gets a separate meta
			// save.
			if (Application.isPlaying && SteamManager.Initialized)
				return $"saves/steam/{SteamUser.GetSteamID().m_SteamID}/save_info";

			return "saves/global/save_info";
		}

		[VespaCommand("meta_write", Cheat = true)]
		public static void WriteSave()
		{
			// Write failures are logged and swallowed, so scene loads and quitting carry on.
			try
			{
				GameFile.WriteFile();
			}
			catch (Exception exception)
			{
				Debug.LogException(exception);
			}
		}

		[VespaCommand("meta_load", Cheat = true)]
		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
		public static void LoadSave()
		{
			// Missing data, or a read that reports no data, starts a fresh record and writes it
			// back to disk right away.
			bool hadData = GameFile.ReadFile();
			if (GameFile.Data == null || hadData == false)
			{
				ResetSaveFile();
				return;
			}

			GameFile.Data.Validate();
		}
		
		[VespaCommand("meta_import", Cheat = true)]
		public static void ImportSave()
		{
			// Stops when the import reports failure. A successful import is loaded only during
			// play mode.
			if (GameFile.ImportJsonToBytes() == false)
				return;
			
			// Only load if in play mode
			if (Application.isPlaying)
				LoadSave();
		}
		
		[VespaCommand("meta_export", Cheat = true)]
		public static void ExportSave() => GameFile.ExportBytesToJson();

		/// <summary>
		/// Replaces the data and marks it valid before writing, so the write saves the new empty
		/// record.
		/// </summary>
		public static void ResetSaveFile()
		{
			GameFile.Data = new MetaSaveFileData();
			GameFile.ValidData = true;
			WriteSave();
		}

		[VespaCommand("meta_reset", Cheat = true)]
		public static void ResetGame() => ResetSaveFile();

		[VespaCommand("meta_delete", Cheat = true, Description = "Deletes the meta save file on the disk.")]
		public static void DeleteSave()
		{
			GameFile.DeleteFile();
		}
	}

	[Serializable]
	public class MetaSaveFileData
	{
		/// <summary>
		/// Starts as an empty delegate, so it can be invoked without checking for subscribers.
		/// </summary>
		public static event Action ExtraMarkedAsSeen = () => { };

		[JsonProperty] private bool hasClearedColdOpen;
		[JsonProperty] private int saveIndex;
		[JsonProperty] private bool hasDismissSupporterThanksPopup;
		/// <summary>
		/// Keys are matched case-insensitively, so "Key" and "key" are the same collectable.
		/// </summary>
		[JsonProperty] private HashSet<string> globalCollectables = new(StringComparer.OrdinalIgnoreCase);
		[JsonProperty] private HashSet<string> viewedExtras = new(StringComparer.OrdinalIgnoreCase);

		[JsonIgnore] public bool HasDismissSupporterThanksPopup => hasDismissSupporterThanksPopup;
		[JsonIgnore] public bool HasClearedColdOpen => hasClearedColdOpen;
		[JsonIgnore] public int SaveIndex => saveIndex;

		[JsonIgnore] public IEnumerable<string> FoundCollectables => globalCollectables;


		public void Validate()
		{
			if (globalCollectables == null)
			{
				globalCollectables = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			}

			// Rebuilds the set when it has another comparer. Entries that differ only by case
			// merge into one.
			if (Equals(globalCollectables.Comparer, StringComparer.OrdinalIgnoreCase) == false)
			{
				// Refactor into a proper hash set which uses string comparison
				HashSet<string> refactoredCollectables = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
				foreach (string s in globalCollectables)
				{
					refactoredCollectables.Add(s);
				}

				globalCollectables = refactoredCollectables;
			}
		}

		public void SetColdOpenSeen() => hasClearedColdOpen = true;

		public void SetSaveIndex(int value) => saveIndex = value;

		public bool HasCollectable(string key) => globalCollectables.Contains(key);

		/// <summary>
		/// Passing false removes the key. Removing a key that is absent does nothing.
		/// </summary>
		public void SetCollectableFound(string key, bool value = true)
		{
			if (value)
			{
				globalCollectables.Add(key);
			}
			else
			{
				globalCollectables.Remove(key);
			}
		}

		public void SetHasDismissSupporterThanksPopup() => hasDismissSupporterThanksPopup = true;

		public void MarkExtraAsSeen(string saveKey)
		{
			// Do not mark extras as seen if they don't exist
			// Do not strip this check or content will get unintentionally hidden
			if (globalCollectables.Contains(saveKey) == false)
				return;

			viewedExtras.Add(saveKey);
			ExtraMarkedAsSeen();
		}

		public bool GetIsExtraUnseen(string saveKey)
		{
			// You can only have unseen content if you have it unlocked
			// Otherwise you might have missed it by switching editions
			return globalCollectables.Contains(saveKey) && viewedExtras.Contains(saveKey) == false;
		}

		/// <summary>
		/// Returns false for a null set or without the supporter edition. Returns true while the
		/// thanks popup has not been dismissed. Otherwise it checks the collections.
		/// </summary>
		public bool GetHasAnyUnseenSupporterContent([CanBeNull] UI.SupporterContentCollectionSet collectionSet)
		{
			if (collectionSet == null)
				return false;

			// If they don't even have supporter edition, it doesn't matter
			if (DLCOwnership.OwnsSupporterEdition == false)
				return false;

			// If they haven't seen the thanks popup, it doesn't matter
			if (hasDismissSupporterThanksPopup == false)
				return true;

			// Only collections the player can unlock are checked. Any one unlocked and unviewed
			// save key is enough to return true.
			return collectionSet.Collections
				.Where(collection => collection.HasUnlockAccess)
				.Select(collection => collection.SaveKey)
				.Any(GetIsExtraUnseen);
		}
	}
}

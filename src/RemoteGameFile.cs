/*
 * Mirrors a GameFile to Steam Remote Storage at the same path. On construction, any remote copy is
 * loaded and written to the local file. After that, the base class's write and delete events are
 * forwarded to the remote store. All remote work is skipped outside play mode or before Steam is
 * initialized.
 */
using System;
using LMirman.Utilities;
using LMirman.Utilities.Encryption;
using Newtonsoft.Json;
using Steamworks;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace ObraNex.ENA4
{
	public class RemoteGameFile<T> : GameFile<T>
	{
		public RemoteGameFile(string fileName, Encryptor encryptor, FileType fileType = FileType.CompleteReadWrite) : base(fileName, encryptor, fileType)
		{
			// Migration runs before the handlers are attached, so the WriteFile it calls does not
			// send the just-read data back to remote storage.
			MigrateSaveFromRemote();
			
			FileWritten += WriteFileToRemote;
			FileDeleted += DeleteFileOnRemote;
		}

		public void MigrateSaveFromRemote()
		{
			if (!SteamManager.Initialized)
			{
				if (SteamManager.ShouldInitialize)
				{
					Debug.LogError(
						"Tried to load a remote save file before the game was ready! This may likely cause cloud saves to not appear");
				}

				return;
			}

			if (!Application.isPlaying || !SteamRemoteStorage.FileExists(LocalPath))
			{
				return;
			}

			try
			{
				int fileSize = SteamRemoteStorage.GetFileSize(LocalPath);
				byte[] remoteData = new byte[fileSize];
				int compare = SteamRemoteStorage.FileRead(LocalPath, remoteData, fileSize);
				// A short read returns early and leaves the local file untouched instead of
				// loading partial bytes.
				if (compare != fileSize)
				{
					return;
				}

				LoadData(remoteData);
				WriteFile();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		private static void WriteFileToRemote(GameFile<T> gameFile)
		{
			if (!Application.isPlaying)
			{
				return;
			}

			if (!SteamManager.Initialized)
			{
				return;
			}

			byte[] data = gameFile.GetDataAsByteArray();
			SteamRemoteStorage.FileWrite(gameFile.LocalPath, data, data.Length);
		}

		private static void DeleteFileOnRemote(GameFile<T> gameFile)
		{
			if (!Application.isPlaying)
			{
				return;
			}

			if (!SteamManager.Initialized)
			{
				return;
			}

			SteamRemoteStorage.FileDelete(gameFile.LocalPath);
		}
	}
}

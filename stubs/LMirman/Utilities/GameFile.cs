// Stand-in for GameFile (LMirman.Utilities): JSON data kept encrypted in a file under persistentDataPath.
using System;
using System.IO;
using LMirman.Utilities.Encryption;
using Newtonsoft.Json;
using UnityEngine;

namespace LMirman.Utilities
{
	/// <summary>
	/// The file is `persistentDataPath/fileName` (no extension): the Newtonsoft JSON of Data,
	/// encrypted by the given Encryptor. Export/Import use the readable `fileName.json` beside it.
	/// </summary>
	public class GameFile<T>
	{
		public enum FileType
		{
			CompleteReadWrite,
			ReadOnly,
			WriteOnly
		}

		public event Action<GameFile<T>> FileWritten = _ => { };
		public event Action<GameFile<T>> FileDeleted = _ => { };

		private readonly Encryptor encryptor;
		private readonly FileType fileType;

		public GameFile(string fileName, Encryptor encryptor, FileType fileType = FileType.CompleteReadWrite)
		{
			LocalPath = fileName;
			this.encryptor = encryptor;
			this.fileType = fileType;
			Data = CreateFreshData();
		}

		public T Data { get; set; }
		public bool ValidData { get; set; }

		/// <summary>The path relative to the data folder, as given to the constructor.</summary>
		public string LocalPath { get; }

		public string FullPath => Path.Combine(Application.persistentDataPath, LocalPath);
		public string JsonPath => FullPath + ".json";

		public float LastSyncEngineTime { get; private set; }
		public float LastSyncEngineRealtime { get; private set; }

		private static T CreateFreshData() => Activator.CreateInstance<T>();

		private void MarkSynced()
		{
			LastSyncEngineTime = Time.time;
			LastSyncEngineRealtime = Time.realtimeSinceStartup;
		}

		/// <summary>False, with fresh data, when the file is missing or cannot be read.</summary>
		public bool ReadFile()
		{
			if (fileType != FileType.WriteOnly && File.Exists(FullPath) && LoadData(File.ReadAllBytes(FullPath)))
			{
				return true;
			}

			Data = CreateFreshData();
			ValidData = false;
			return false;
		}

		public bool WriteFile()
		{
			if (fileType == FileType.ReadOnly || !ValidData)
			{
				return false;
			}

			byte[] bytes = GetDataAsByteArray();
			Directory.CreateDirectory(Path.GetDirectoryName(FullPath));
			File.WriteAllBytes(FullPath, bytes);
			MarkSynced();
			FileWritten(this);
			return true;
		}

		/// <summary>Reads the file into <paramref name="data"/> without changing Data.</summary>
		public bool PeekFile(out T data)
		{
			data = default;
			return File.Exists(FullPath) && TryDecode(File.ReadAllBytes(FullPath), out data);
		}

		public void DeleteFile()
		{
			if (File.Exists(FullPath))
			{
				File.Delete(FullPath);
			}
			FileDeleted(this);
		}

		/// <summary>Loads encrypted bytes as Data; false (Data unchanged) when they cannot be decoded.</summary>
		public bool LoadData(byte[] bytes)
		{
			if (!TryDecode(bytes, out T data))
			{
				return false;
			}

			Data = data;
			ValidData = true;
			MarkSynced();
			return true;
		}

		public byte[] GetDataAsByteArray()
		{
			return encryptor.EncryptString(JsonConvert.SerializeObject(Data));
		}

		/// <summary>Reads `fileName.json`, makes it Data and writes the encrypted file.</summary>
		public bool ImportJsonToBytes()
		{
			if (!File.Exists(JsonPath))
			{
				Debug.LogError($"No file to import at {JsonPath}");
				return false;
			}

			try
			{
				T data = JsonConvert.DeserializeObject<T>(File.ReadAllText(JsonPath));
				if (data == null)
				{
					return false;
				}

				Data = data;
				ValidData = true;
				return WriteFile();
			}
			catch (Exception exception)
			{
				Debug.LogError($"Could not import {JsonPath}: {exception.Message}");
				return false;
			}
		}

		/// <summary>Writes the file's content (or Data, when there is no file) as readable `fileName.json`.</summary>
		public bool ExportBytesToJson()
		{
			T data = Data;
			if (File.Exists(FullPath) && !TryDecode(File.ReadAllBytes(FullPath), out data))
			{
				Debug.LogError($"Could not read {FullPath} to export it.");
				return false;
			}

			Directory.CreateDirectory(Path.GetDirectoryName(JsonPath));
			File.WriteAllText(JsonPath, JsonConvert.SerializeObject(data, Formatting.Indented));
			return true;
		}

		private bool TryDecode(byte[] bytes, out T data)
		{
			data = default;
			try
			{
				data = JsonConvert.DeserializeObject<T>(encryptor.DecryptString(bytes));
				return data != null;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}

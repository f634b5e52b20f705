// Stand-in for FMODUnity's RuntimeManager, EventReference and RuntimeUtils (FMOD for Unity): events are found by path and kept; nothing is heard.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using FMOD;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
	[Serializable]
	public struct EventReference
	{
		public FMOD.GUID Guid;
		public string Path;

		/// <summary>Neither a GUID nor a path is set (the stand-in also accepts a path alone).</summary>
		public bool IsNull => Guid.IsNull && string.IsNullOrEmpty(Path);

		public static EventReference Find(string path)
		{
			return new EventReference { Path = path, Guid = RuntimeManager.PathToGUID(path) };
		}

		public override string ToString() => string.IsNullOrEmpty(Path) ? Guid.ToString() : Path;
	}

	public class EventNotFoundException : Exception
	{
		public EventNotFoundException(string path) : base("[FMOD] Event not found: \"" + path + "\"")
		{
		}
	}

	public static class RuntimeManager
	{
		private static readonly Dictionary<FMOD.GUID, string> PathsByGuid = new Dictionary<FMOD.GUID, string>();
		private static readonly List<string> LoadedBanks = new List<string>();

		/// <summary>Stand-in (not FMOD API): the paths of the one-shots played so far, oldest first (the last 256).</summary>
		public static readonly List<string> StandInPlayedOneShots = new List<string>();

		public static bool IsInitialized => true;

		public static FMOD.Studio.System StudioSystem => new FMOD.Studio.System(new IntPtr(-1));

		public static FMOD.System CoreSystem => new FMOD.System { handle = new IntPtr(-1) };

		/// <summary>A GUID made from the path's hash, the same for the same path; it maps back to the path.</summary>
		public static FMOD.GUID PathToGUID(string path)
		{
			if (string.IsNullOrEmpty(path)) return default;
			using MD5 md5 = MD5.Create();
			FMOD.GUID guid = new FMOD.GUID(new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(path))));
			PathsByGuid[guid] = path;
			return guid;
		}

		private static string GetPath(FMOD.GUID guid)
		{
			if (guid.IsNull) throw new EventNotFoundException(guid.ToString());
			return PathsByGuid.TryGetValue(guid, out string path) ? path : guid.ToString();
		}

		private static string GetPath(EventReference eventReference)
		{
			if (eventReference.IsNull) throw new EventNotFoundException(eventReference.ToString());
			return string.IsNullOrEmpty(eventReference.Path) ? GetPath(eventReference.Guid) : eventReference.Path;
		}

		/// <summary>
		/// Any non-empty path yields a description here, whereas FMOD for Unity throws
		/// EventNotFoundException for an event that is not in the loaded banks.
		/// </summary>
		public static EventDescription GetEventDescription(string path)
		{
			if (string.IsNullOrEmpty(path)) throw new EventNotFoundException(path);
			StudioSystem.getEvent(path, out EventDescription description);
			return description;
		}

		public static EventDescription GetEventDescription(EventReference eventReference) => GetEventDescription(GetPath(eventReference));

		public static EventInstance CreateInstance(string path)
		{
			GetEventDescription(path).createInstance(out EventInstance instance);
			return instance;
		}

		public static EventInstance CreateInstance(FMOD.GUID guid) => CreateInstance(GetPath(guid));

		public static EventInstance CreateInstance(EventReference eventReference) => CreateInstance(GetPath(eventReference));

		/// <summary>
		/// Plays nothing and ignores the position; it only records the path. FMOD for Unity
		/// creates, places, starts and releases an instance.
		/// </summary>
		public static void PlayOneShot(string path, Vector3 position = new Vector3())
		{
			if (string.IsNullOrEmpty(path)) throw new EventNotFoundException(path);
			StandInPlayedOneShots.Add(path);
			if (StandInPlayedOneShots.Count > 256) StandInPlayedOneShots.RemoveAt(0);
		}

		public static void PlayOneShot(FMOD.GUID guid, Vector3 position = new Vector3()) => PlayOneShot(GetPath(guid), position);

		public static void PlayOneShot(EventReference eventReference, Vector3 position = new Vector3()) => PlayOneShot(GetPath(eventReference), position);

		public static Bus GetBus(string path)
		{
			StudioSystem.getBus(path, out Bus bus);
			return bus;
		}

		/// <summary>
		/// Only the asset's name is recorded and loadSamples is ignored, whereas FMOD for Unity
		/// loads the bank from the asset's bytes.
		/// </summary>
		public static void LoadBank(TextAsset asset, bool loadSamples = false)
		{
			if (asset != null && !LoadedBanks.Contains(asset.name)) LoadedBanks.Add(asset.name);
		}

		public static bool HasBankLoaded(string bankName) => LoadedBanks.Contains(bankName);
	}

	public static class RuntimeUtils
	{
		public static VECTOR ToFMODVector(this Vector3 vector)
		{
			return new VECTOR { x = vector.x, y = vector.y, z = vector.z };
		}

		public static ATTRIBUTES_3D To3DAttributes(this Vector3 position)
		{
			return new ATTRIBUTES_3D
			{
				position = position.ToFMODVector(),
				forward = Vector3.forward.ToFMODVector(),
				up = Vector3.up.ToFMODVector()
			};
		}

		public static ATTRIBUTES_3D To3DAttributes(this Transform transform)
		{
			return new ATTRIBUTES_3D
			{
				position = transform.position.ToFMODVector(),
				forward = transform.forward.ToFMODVector(),
				up = transform.up.ToFMODVector()
			};
		}
	}
}

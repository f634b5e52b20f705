// Stand-in for Steamworks.NET (Steamworks): while the stand-in is not started nothing answers (false / 0); once a test starts it, apps, cloud files, achievements and callbacks are kept in memory.
using System;
using System.Collections.Generic;

namespace Steamworks
{
	public enum EResult
	{
		k_EResultOK = 1
	}

	public enum EOverlayToStoreFlag
	{
		k_EOverlayToStoreFlag_None = 0
	}

	public struct AppId_t : IEquatable<AppId_t>
	{
		public uint m_AppId;

		public AppId_t(uint value)
		{
			m_AppId = value;
		}

		public bool Equals(AppId_t other) => m_AppId == other.m_AppId;

		public override bool Equals(object obj) => obj is AppId_t other && Equals(other);

		public override int GetHashCode() => m_AppId.GetHashCode();

		public override string ToString() => m_AppId.ToString();
	}

	public struct CSteamID : IEquatable<CSteamID>
	{
		public static readonly CSteamID Nil = new CSteamID(0);

		public ulong m_SteamID;

		public CSteamID(ulong id)
		{
			m_SteamID = id;
		}

		public bool Equals(CSteamID other) => m_SteamID == other.m_SteamID;

		public override bool Equals(object obj) => obj is CSteamID other && Equals(other);

		public override int GetHashCode() => m_SteamID.GetHashCode();

		public override string ToString() => m_SteamID.ToString();
	}

	public struct GameOverlayActivated_t
	{
		public byte m_bActive;
		public bool m_bUserInitiated;
		public AppId_t m_nAppID;
	}

	public struct UserStatsReceived_t
	{
		public ulong m_nGameID;
		public EResult m_eResult;
		public CSteamID m_steamIDUser;
	}

	public static class SteamAPI
	{
		private static readonly Queue<Action> Pending = new Queue<Action>();

		internal static ulong SteamId;
		internal static readonly HashSet<uint> OwnedApps = new HashSet<uint>();
		internal static readonly Dictionary<string, byte[]> RemoteFiles = new Dictionary<string, byte[]>();
		internal static readonly Dictionary<string, bool> Achievements = new Dictionary<string, bool>();

		internal static void ResetStandIn(ulong steamId)
		{
			SteamId = steamId;
			Pending.Clear();
			OwnedApps.Clear();
			RemoteFiles.Clear();
			Achievements.Clear();
		}

		internal static void Post<T>(T data)
		{
			Pending.Enqueue(() => Callback<T>.Dispatch(data));
		}

		/// <summary>Delivers the callbacks posted since the last run (the SteamManager does this every frame).</summary>
		public static void RunCallbacks()
		{
			while (Pending.Count > 0)
			{
				Pending.Dequeue()();
			}
		}
	}

	public class Callback<T>
	{
		public delegate void DispatchDelegate(T param);

		private static readonly List<Callback<T>> Registered = new List<Callback<T>>();
		private readonly DispatchDelegate func;

		private Callback(DispatchDelegate func)
		{
			this.func = func;
		}

		public static Callback<T> Create(DispatchDelegate func)
		{
			Callback<T> callback = new Callback<T>(func);
			Registered.Add(callback);
			return callback;
		}

		internal static void Dispatch(T data)
		{
			foreach (Callback<T> callback in Registered.ToArray())
			{
				callback.func(data);
			}
		}
	}

	public static class SteamApps
	{
		public static bool BIsSubscribedApp(AppId_t appID) => SteamManager.Initialized && SteamAPI.OwnedApps.Contains(appID.m_AppId);

		/// <summary>Stand-in (not Steamworks API): a test grants the signed-in user an app or DLC; a session must be started.</summary>
		public static void StandInGrant(uint appId)
		{
			if (SteamManager.Initialized)
			{
				SteamAPI.OwnedApps.Add(appId);
			}
		}
	}

	public static class SteamUser
	{
		public static CSteamID GetSteamID() => SteamManager.Initialized ? new CSteamID(SteamAPI.SteamId) : CSteamID.Nil;
	}

	public static class SteamFriends
	{
		/// <summary>Opens the (pretend) overlay: posts GameOverlayActivated_t with m_bActive 1.</summary>
		public static void ActivateGameOverlayToStore(AppId_t nAppID, EOverlayToStoreFlag eFlag)
		{
			if (SteamManager.Initialized)
			{
				// Only the opening is posted; Steam posts GameOverlayActivated_t again with
				// m_bActive 0 when the overlay closes, which never happens here.
				SteamAPI.Post(new GameOverlayActivated_t { m_bActive = 1, m_bUserInitiated = true, m_nAppID = nAppID });
			}
		}
	}

	public static class SteamRemoteStorage
	{
		public static bool FileExists(string pchFile) => SteamManager.Initialized && SteamAPI.RemoteFiles.ContainsKey(pchFile);

		public static int GetFileSize(string pchFile) => FileExists(pchFile) ? SteamAPI.RemoteFiles[pchFile].Length : 0;

		public static int FileRead(string pchFile, byte[] pvData, int cubDataToRead)
		{
			if (!FileExists(pchFile)) return 0;
			byte[] data = SteamAPI.RemoteFiles[pchFile];
			int count = Math.Min(Math.Min(cubDataToRead, data.Length), pvData.Length);
			Array.Copy(data, pvData, count);
			return count;
		}

		public static bool FileWrite(string pchFile, byte[] pvData, int cubData)
		{
			if (!SteamManager.Initialized || string.IsNullOrEmpty(pchFile) || cubData < 0 || cubData > pvData.Length) return false;
			byte[] copy = new byte[cubData];
			Array.Copy(pvData, copy, cubData);
			SteamAPI.RemoteFiles[pchFile] = copy;
			return true;
		}

		public static bool FileDelete(string pchFile) => SteamManager.Initialized && SteamAPI.RemoteFiles.Remove(pchFile);
	}

	/// <summary>Achievements: every non-empty name exists and starts locked.</summary>
	public static class SteamUserStats
	{
		public static bool RequestCurrentStats()
		{
			if (!SteamManager.Initialized) return false;
			// m_nGameID is 0 here, where Steam fills in the game's id.
			SteamAPI.Post(new UserStatsReceived_t { m_nGameID = 0, m_eResult = EResult.k_EResultOK, m_steamIDUser = new CSteamID(SteamAPI.SteamId) });
			return true;
		}

		/// <summary>
		/// Answers true for any non-empty name, even before a UserStatsReceived_t has been
		/// delivered; Steam answers false for a name the app does not define or while
		/// RequestCurrentStats has not yet completed.
		/// </summary>
		public static bool GetAchievement(string pchName, out bool pbAchieved)
		{
			pbAchieved = false;
			if (!SteamManager.Initialized || string.IsNullOrEmpty(pchName)) return false;
			SteamAPI.Achievements.TryGetValue(pchName, out pbAchieved);
			return true;
		}

		public static bool SetAchievement(string pchName)
		{
			if (!SteamManager.Initialized || string.IsNullOrEmpty(pchName)) return false;
			SteamAPI.Achievements[pchName] = true;
			return true;
		}

		public static bool ClearAchievement(string pchName)
		{
			if (!SteamManager.Initialized || string.IsNullOrEmpty(pchName)) return false;
			SteamAPI.Achievements[pchName] = false;
			return true;
		}

		/// <summary>
		/// Only reports whether a session is started; Steam also uploads the stats and posts
		/// UserStatsStored_t, which is never posted here.
		/// </summary>
		public static bool StoreStats() => SteamManager.Initialized;
	}
}
